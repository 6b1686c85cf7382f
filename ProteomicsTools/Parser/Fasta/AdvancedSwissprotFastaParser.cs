/*
 * Reads FASTA text and turns each header line into a map from header tokens to the set of kinds
 * each token was recognised as. The tokens are the protein ID, entry name, FASTA ID, gene name and
 * the whole header. getAnnotatedSequences reads a file, joins the sequence lines under each
 * header, and files the header's map under the whitespace-free sequence, merging maps when a
 * sequence repeats. parseProteinIds tries several header patterns in turn and falls back to looser
 * ones only when the stricter ones found nothing. As a side effect it records ID-to-description
 * pairs in FastaId2Desc, which getAnnotatedSequences replaces on each call and
 * getProteinAnnotation only adds to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ProteomicsTools.TransferObjects.Interfaces;

namespace ProteomicsTools.Parser.Fasta
{
    /// <summary>
    /// based on the fasta file header described in http://www.uniprot.org/help/fasta-headers
    /// </summary>
    public class AdvancedSwissprotFastaParser : ISequenceBasedFastaParsing
    {
        #region Fields
        /// <summary>
        /// Kind labels stored in the value sets of the token maps; KEY_NO_KEY marks the numbered
        /// placeholder entry that addSequence creates.
        /// </summary>
        protected const string KEY_GENENAME = "GENENAME";
        protected const string KEY_PROTEIN_ID = "PROTEIN_ID";
        protected const string KEY_ENTRY_NAME = "ENTRY_NAME_SPROT";
        protected const string KEY_FASTA_ID = "FASTA_ID";
        protected const string KEY_FASTA_FILE_ID = "FASTA_FILE_ID";
        protected const string KEY_NO_KEY = "NoKey";
        protected const string KEY_FASTA_HEADER = "FASTA_HEADER";
        /// <summary>
        /// Counter behind the numbered placeholder keys. Neither clear nor getAnnotatedSequences
        /// resets it, so the numbers keep rising over the object's lifetime.
        /// </summary>
        protected int noKeyCount = 0;
        

        /// <summary>
        /// Named-group names used to read matches of the patterns below; each must equal a
        /// (?&lt;name&gt;...) group in those patterns.
        /// </summary>
        protected const string REGEX_KEY = "key";
        protected const string REGEX_VALUE = "value";
        protected const string REGEX_PROTEIN_UNQ_ID = "UNQ_ID";
        protected const string REGEX_PROTEIN_ENTRY_ID = "ENTRY_ID";
        protected const string REGEX_PROTEIN_DESC = "DESC";
        protected const string REGEX_GENENAME = "geneName";

        /// <summary>
        /// Matches a key=value pair preceded by '&gt;' or whitespace: ' OS=Org' gives key OS and
        /// value Org, and the value stops at the first whitespace.
        /// </summary>
        protected static Regex kvpRegex = new Regex("[\\>\\s]+(?<key>\\S+)\\s*=\\s*(?<value>\\S+)", RegexOptions.Compiled);
        //includes ID and entry names in Meta info for use in downstream filtering, etc by asking whether the Meta info contains key "ENTRY_NAME".
        protected static Regex idRegex = new Regex("^\\>.{2}\\|(?<UNQ_ID>[^|]+)\\|(?<ENTRY_ID>[^=\\s]+)\\s+", RegexOptions.Compiled);
        /// <summary>
        /// The ID is the first token after '&gt;', and the description is everything before the
        /// first '=' minus the trailing key name. For example, '&gt;sp|Q1|NAME_ORG Desc text
        /// OS=Org' gives ID 'sp|Q1|NAME_ORG' and description 'Desc text'. A header with no '=' does
        /// not match.
        /// </summary>
        protected static Regex fastaIdAndDescRegex = new Regex("^>\\s*(?<UNQ_ID>[^\\s=]+)\\s+(?<DESC>[^=]+)\\s+[\\w_\\-]+=", RegexOptions.Compiled);
        /// <summary>
        /// Needs only a leading '&gt;': the ID is the first run of non-whitespace characters and
        /// the description is the rest of the line, possibly empty.
        /// </summary>
        protected static Regex backupRegex = new Regex("^\\>(?<UNQ_ID>[^\\s]+)\\s*(?<DESC>.*)", RegexOptions.Compiled);
        /// <summary>
        /// The greedy leading .* makes UNQ_ID the text between the last two pipes: '&gt;a|b|c|d'
        /// gives ID 'c' and description 'd'.
        /// </summary>
        protected static Regex uniprotRegex = new Regex("^\\>.*\\|(?<UNQ_ID>.*)\\|(?<DESC>.*)", RegexOptions.Compiled);
        /// <summary>
        /// The gene name is the non-whitespace run after ' GN='. The required whitespace before GN
        /// stops it from matching inside a longer key.
        /// </summary>
        protected static Regex geneNameRegex = new Regex("\\sGN=(?<geneName>\\S+)", RegexOptions.Compiled);


        /// <summary>
        /// Id to sequence descriptor for readable protein names.
        /// </summary>
        public Dictionary<string, string> FastaId2Desc
        {
            // Returns the live dictionary, not a copy. getAnnotatedSequences swaps in a new one,
            // so a reference obtained earlier stops seeing later results.
            get { return _fastaId2Desc; }
        }

        private Dictionary<string, string> _fastaId2Desc = new Dictionary<string, string>();
        #endregion

        #region Constructors
        public AdvancedSwissprotFastaParser()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// The result is keyed by protein sequence, so identical sequences under different headers
        /// share one entry whose token map holds the tokens of all those headers. Lines before the
        /// first '&gt;' are skipped. A header followed directly by another header or by end of file
        /// adds nothing to the result, though its IDs still land in FastaId2Desc.
        /// </summary>
        public Dictionary<string, Dictionary<string, HashSet<string>>> getAnnotatedSequences(string fastaFile)
        {
            // A fresh description map per file, so descriptions from any previous call are
            // dropped.
            _fastaId2Desc = new Dictionary<string, string>();
            Dictionary<string, Dictionary<string, HashSet<string>>> sequences = new Dictionary<string, Dictionary<string, HashSet<string>>>();
            Dictionary<string, HashSet<string>> entryKvps = new Dictionary<string, HashSet<string>>();
            using (StreamReader reader = new StreamReader(fastaFile))
            {
                string headerLine = reader.ReadLine();
                string proteinSeq = "";
                while (headerLine != null)
                {
                    //add protein sequence record
                    if (headerLine.StartsWith(">"))
                    {
                        entryKvps = getKvpsFromLine(headerLine);
                        headerLine = reader.ReadLine();
                        proteinSeq = "";
                        // Sequence lines are concatenated until the next header or end of file.
                        // headerLine then already holds that next header, so this branch must not
                        // read another line.
                        while (headerLine != null && !headerLine.StartsWith(">"))
                        {
                            proteinSeq += headerLine;
                            headerLine = reader.ReadLine();
                        }
                        if (proteinSeq.Length > 0)
                        {
                            // Trim strips whitespace at both ends and Replace removes inner
                            // spaces, so sequences that differ only in spacing share a key; 'MK
                            // LV' and 'MKLV' merge.
                            addSequence(ref sequences, proteinSeq.Trim().Replace(" ",""), entryKvps);
                        }
                    }
                    else
                    {
                        headerLine = reader.ReadLine();   
                    }
                }
                return sequences;
            }//using
        }

        /// <summary>
        /// Parses a single header with the same rules as file parsing; any descriptions it finds
        /// are added to FastaId2Desc without clearing earlier ones.
        /// </summary>
        public Dictionary<string, HashSet<string>> getProteinAnnotation(string headerLine)
        {
            return getKvpsFromLine(headerLine);
        }

        /// <summary>
        /// Is not static anymore because some subclasses want the protein IDs in a problematic position.
        /// This allows to customize how the kvps are created in subclasses.
        /// </summary>
        /// <param name="headerLine"></param>
        /// <returns></returns>
        protected virtual Dictionary<string, HashSet<string>> getKvpsFromLine(string headerLine)
        {
            Dictionary<string, HashSet<string>> kvps = new Dictionary<string, HashSet<string>>();
            parseProteinIds(ref headerLine, ref kvps);

            return kvps;
        }

        /// <summary>
        /// Header tokens are the dictionary keys, and the values hold their kinds. A FASTA ID or gene
        /// name already present as a key gets its kind added to that key's set; other inserts use Add.
        /// </summary>
        protected void parseProteinIds(ref string headerLine, ref Dictionary<string, HashSet<string>> kvps)
        {
            //first try the sp version of the fasta header
            Match idMatch = idRegex.Match(headerLine);
            // Swiss-Prot style means two characters, a pipe, the accession, a pipe, the entry
            // name, then whitespace. '>sp|Q1|NAME_ORG Desc' gives Q1 as PROTEIN_ID and NAME_ORG as
            // ENTRY_NAME_SPROT. With no whitespace after the entry name, this pattern fails.
            if (idMatch.Success)
            {
                var hs = new HashSet<string>();
                hs.Add(KEY_PROTEIN_ID);
                kvps.Add(idMatch.Groups[REGEX_PROTEIN_UNQ_ID].Value, hs);
                hs = new HashSet<string>();
                hs.Add(KEY_ENTRY_NAME);
                // Uses the indexer rather than Add, so an entry name equal to the accession
                // replaces that key's set instead of throwing.
                kvps[idMatch.Groups[REGEX_PROTEIN_ENTRY_ID].Value] = hs;
            }
            //and then the all second format where first protein identifier is the unq ID.
            Match fastaHeaderMatch = fastaIdAndDescRegex.Match(headerLine);
            // Runs even when the Swiss-Prot pattern matched. In the example above, the FASTA ID is
            // the whole 'sp|Q1|NAME_ORG' token, added as a new key beside the accession and the
            // entry name.
            if (fastaHeaderMatch.Success)
            {
                var hs = new HashSet<string>();
                hs.Add(KEY_FASTA_ID);
                string proteinId = fastaHeaderMatch.Groups[REGEX_PROTEIN_UNQ_ID].Value;
                if (kvps.ContainsKey(proteinId))
                    kvps[proteinId].Add(KEY_FASTA_ID);
                else
                    kvps.Add(proteinId, hs);
                // Indexer assignment, so an ID repeated across headers keeps the last description
                // seen.
                _fastaId2Desc[proteinId] = fastaHeaderMatch.Groups[REGEX_PROTEIN_DESC].Value;
            }
            Match geneMatch = geneNameRegex.Match(headerLine);
            if (geneMatch.Success)
            {
                var hs = new HashSet<string>();
                hs.Add(KEY_GENENAME);
                string geneName = geneMatch.Groups[REGEX_GENENAME].Value;
                if (kvps.ContainsKey(geneName))
                    kvps[geneName].Add(KEY_GENENAME);
                else
                    kvps.Add(geneName, hs);
            }

            // The pipe and backup patterns are fallbacks only; they run solely when none of the
            // three patterns above added a key.
            if (kvps.Count == 0)
            {
                var uniprotMatch = uniprotRegex.Match(headerLine);
                if (uniprotMatch.Success)
                {
                    var hs = new HashSet<string>();
                    hs.Add(KEY_PROTEIN_ID);
                    string proteinId = uniprotMatch.Groups[REGEX_PROTEIN_UNQ_ID].Value;
                    kvps.Add(proteinId, hs);
                    _fastaId2Desc[proteinId] = uniprotMatch.Groups[REGEX_PROTEIN_DESC].Value;
                }
            }
            //if all else failed, simply take the first alphanumeric string after ">" as protein id.
            if (kvps.Count == 0)
            {
                // The token taken runs up to the first whitespace and includes any punctuation.
                Match backupMatch = backupRegex.Match(headerLine);
                if (backupMatch.Success)
                {
                    var hs = new HashSet<string>();
                    hs.Add(KEY_PROTEIN_ID);
                    string proteinId = backupMatch.Groups[REGEX_PROTEIN_UNQ_ID].Value;
                    kvps.Add(proteinId, hs);
                    _fastaId2Desc[proteinId] = backupMatch.Groups[REGEX_PROTEIN_DESC].Value;
                }
            }
            //add fasta Header anyway 
            var hs2 = new HashSet<string>();
            hs2.Add(KEY_FASTA_HEADER);
            // The full header line, '>' included, is always added as its own key, so every map
            // built here has at least one entry.
            kvps.Add(headerLine, hs2);
        }

        /// <summary>
        /// For a repeated sequence, keys new to the stored map are added with their kind sets. For
        /// a key already present, the stored set is kept and the new kinds are not merged in. For a
        /// first-seen sequence, entryKvps itself becomes the stored map.
        /// </summary>
        private void addSequence(ref Dictionary<string, Dictionary<string, HashSet<string>>> sequences,
            string proteinSeq, Dictionary<string, HashSet<string>> entryKvps)
        {
            if (entryKvps == null)
            {
                entryKvps = new Dictionary<string, HashSet<string>>();
            }
            // An empty map gets a numbered placeholder key such as '1' with kind NoKey. This only
            // happens when an overriding getKvpsFromLine returns null or an empty map.
            if (entryKvps.Count == 0)
            {
                var hs = new HashSet<string>();
                hs.Add(KEY_NO_KEY);
                entryKvps.Add((++noKeyCount).ToString(), hs);
            }
            if (sequences.ContainsKey(proteinSeq))
            {
                var existingKvps = sequences[proteinSeq];
                foreach (var newKvp in entryKvps)
                {
                    if (!existingKvps.ContainsKey(newKvp.Key))
                    {
                        existingKvps.Add(newKvp.Key, newKvp.Value);
                    }
                }
            }
            else
            {
                sequences.Add(proteinSeq, entryKvps);
            }
        }

        /// <summary>
        /// Empties the current description map in place, so a reference taken from FastaId2Desc
        /// also sees it cleared; token maps already returned are untouched.
        /// </summary>
        public void clear()
        {
            _fastaId2Desc.Clear();
        }
        #endregion
    }
}
