using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataImportGridNS
{
    /// <summary>
    /// A synonym handler whose keywords and built-in synonyms come from the subclass, and whose
    /// user-given synonyms (a header the user assigned to a keyword) are kept in a storage file, one line
    /// per keyword: the keyword, then its user synonyms, separated by tabs.
    /// </summary>
    public abstract class ABasicSynonymeHandlerWithStorage : SynonymeHandler
    {
        private string storageFile;
        private Dictionary<string, List<string>> userSynonymes = new Dictionary<string, List<string>>();

        protected ABasicSynonymeHandlerWithStorage(string storageFile, bool loadUserLabels)
        {
            this.storageFile = storageFile;
            this.initializeKeywordsAndSynonymes();
            if (loadUserLabels && File.Exists(storageFile))
            {
                foreach (string line in File.ReadAllLines(storageFile))
                {
                    string[] parts = line.Split('\t');
                    for (int i = 1; i < parts.Length; i++)
                    {
                        this.addSynonyme(parts[0], parts[i]);
                    }
                }
            }
        }

        protected abstract void initializeKeywordsAndSynonymes();

        public abstract string getShortDisplayDescription();

        public abstract ABasicSynonymeHandlerWithStorage getNewInstance(bool loadWithUserLabels);

        private bool addSynonyme(string keyword, string synonyme)
        {
            int index = Array.IndexOf(this.keywords, keyword);
            if (index < 0 || string.IsNullOrWhiteSpace(synonyme) || this.parse(synonyme) == keyword)
            {
                return false;
            }
            this.synonymes[index] = (this.synonymes[index] ?? new string[0]).Concat(new string[] { synonyme }).ToArray();
            if (!this.userSynonymes.ContainsKey(keyword))
            {
                this.userSynonymes[keyword] = new List<string>();
            }
            this.userSynonymes[keyword].Add(synonyme);
            return true;
        }

        /// <summary>
        /// Makes the header a synonym of the keyword and writes the user synonyms to the storage file.
        /// </summary>
        public void addUserSynonyme(string keyword, string header)
        {
            if (this.addSynonyme(keyword, header))
            {
                File.WriteAllLines(this.storageFile, this.userSynonymes.Select(pair => pair.Key + "\t" + string.Join("\t", pair.Value)));
            }
        }
    }
}
