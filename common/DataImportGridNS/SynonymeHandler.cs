using System;
using System.Collections.Generic;

namespace DataImportGridNS
{
    /// <summary>
    /// Maps column headers to keywords: each keyword has a list of synonyms, and a header that equals a
    /// keyword or one of its synonyms (ignoring case and surrounding blanks) stands for that keyword.
    /// </summary>
    public class SynonymeHandler
    {
        protected string[] keywords = new string[0];
        protected string[][] synonymes = new string[0][];

        public string[] getKeywords()
        {
            return (string[])this.keywords.Clone();
        }

        /// <summary>
        /// The keyword that the header stands for, or null when it stands for none. A keyword wins over a
        /// synonym, and the first keyword listed wins among synonyms.
        /// </summary>
        public string parse(string header)
        {
            if (header == null)
            {
                return null;
            }
            string text = header.Trim();
            foreach (string keyword in this.keywords)
            {
                if (string.Equals(keyword, text, StringComparison.OrdinalIgnoreCase))
                {
                    return keyword;
                }
            }
            for (int i = 0; i < this.keywords.Length; i++)
            {
                foreach (string synonyme in this.synonymes[i] ?? new string[0])
                {
                    if (string.Equals(synonyme.Trim(), text, StringComparison.OrdinalIgnoreCase))
                    {
                        return this.keywords[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Whether the header stands for the keyword.
        /// </summary>
        public bool isSynonyme(string header, string keyword)
        {
            return keyword != null && string.Equals(this.parse(header), keyword, StringComparison.OrdinalIgnoreCase);
        }
    }
}
