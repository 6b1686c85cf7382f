/*
 * Splits and rebuilds the delimited protein-group, protein and peptide-position strings used by
 * the parsers. Group strings come in two forms: an OpenSWATH form "count/name/name…" whose leading
 * count must equal the number of names, or a plain form split on ';' and '|'. The public static
 * flags switch which form is recognised and whether '|' splits groups. The combine methods work in
 * the other direction: ushort positions become strings, getInfoPerProtein writes each protein's
 * peptides, proteins are joined with ';', and groups are joined with '|' by
 * getGroupOfGroupsInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using EnvironmentVariables;
using ProteomicsTools.TransferObjects.SearchEngine.Modification;

namespace ProteomicsTools.Parser
{
    public class ParserUtil
    {
        /// <summary>
        /// When false, IsOpenSWATHProteinGroupFormat returns false for every input, so all group
        /// strings take the plain ';' and '|' splitting path.
        /// </summary>
        public static Boolean CHECKFOROPENSWATH_IDS = true;
        /// <summary>
        /// Matches only a leading run of digits followed by '/', the count prefix that
        /// IsOpenSWATHProteinGroupFormat then checks against the entry count.
        /// </summary>
        public static Regex OPENSWATH_PROTEINGROUPS = new Regex(@"^\d+\/", RegexOptions.Compiled);
        public static Regex STRIPPEDSEQUENCE_REGEX = new Regex(@"^[ARNDCEQGHILKMFPSTWYV]*$",RegexOptions.Compiled);
        /// <summary>
        /// '|' separates protein groups inside a group-of-groups string, while ';' separates
        /// proteins within one group.
        /// </summary>
        public static Char PROTEIN_GROUP_SEPARATOR = '|';
        public static Char PROTEIN_SEPARATOR = ';';
        public static Char OPENSWATH_PROTEIN_SEPARATOR = '/';
        public static Char PEPTIDE_CLOSING_SEPARATOR = ')';
        public static Char PEPTIDE_OPENING_SEPARATOR = '(';
        public static Char WITHIN_PEPTIDE_SEPARATOR = ',';
        /// <summary>
        /// When true, parseUniqueProteinGroupIds splits non-OpenSWATH strings on '|' into separate
        /// groups; otherwise the whole string is kept as one group.
        /// </summary>
        public static Boolean EnableSupportForGroupOfGroupParsing = false;

        /// <summary>
        /// Upper-cases first so lower-case letters pass; the pattern allows only the listed
        /// one-letter codes and, being starred, also accepts the empty string.
        /// </summary>
        public static Boolean isStrippedSequence(String sequence)
        {
            sequence = sequence.ToUpper();
            return STRIPPEDSEQUENCE_REGEX.IsMatch(sequence);
        }

        /// <summary>
        /// A string counts as OpenSWATH only when its leading number equals the count of
        /// '/'-separated entries after it, e.g. "2/P1/P2" passes while "3/P1/P2" and "0/" fail; a
        /// prefix too large for Int32 also fails through TryParse.
        /// </summary>
        public static Boolean IsOpenSWATHProteinGroupFormat(String proteinGroup)
        {
            int openSWATHProteinIdentifier = 0;
            if (CHECKFOROPENSWATH_IDS && OPENSWATH_PROTEINGROUPS.IsMatch(proteinGroup))
            {
                String[] entries = proteinGroup.Split(ParserUtil.OPENSWATH_PROTEIN_SEPARATOR);
                return Int32.TryParse(entries[0], out openSWATHProteinIdentifier)
                    && openSWATHProteinIdentifier > 0 && openSWATHProteinIdentifier == (entries.Length - 1);
            }
            return false;
        }

        /// <summary>
        /// Runs each input through the single-string overload and gathers the results into one set,
        /// so duplicates across inputs collapse.
        /// </summary>
        public static HashSet<String> parseUniqueProteinGroupIds(HashSet<String> proteinGroups)
        {
            HashSet<string> uniqueProteinGroups = new HashSet<string>();
            foreach (String proteinGroup in proteinGroups)
            {
                uniqueProteinGroups.AddRange(parseUniqueProteinGroupIds(proteinGroup));
            }
            return uniqueProteinGroups;
        }

        /// <summary>
        /// A null ID yields an empty set; OpenSWATH strings are kept whole because their '/' list
        /// describes one group, not several.
        /// </summary>
        public static HashSet<String> parseUniqueProteinGroupIds(String groupID)
        {
            HashSet<string> uniqueProteinGroups = new HashSet<string>();
            if (groupID != null)
            {
                if (IsOpenSWATHProteinGroupFormat(groupID))
                {
                    uniqueProteinGroups.Add(groupID);
                }
                else if(EnableSupportForGroupOfGroupParsing)
                {
                    foreach (String singleProtGroup in groupID.Split(ParserUtil.PROTEIN_GROUP_SEPARATOR))
                    {
                        uniqueProteinGroups.Add(singleProtGroup);
                    }
                } else
                {
                    uniqueProteinGroups.Add(groupID);
                }
            }
            return uniqueProteinGroups;
        }

        public static HashSet<String> parseUniqueProteinIds(HashSet<String> proteinGroups)
        {
            HashSet<string> uniqueProteins = new HashSet<string>();
            foreach (String proteinIDs in proteinGroups)
            {
                uniqueProteins.AddRange(parseUniqueProteinIds(proteinIDs));
            }
            return uniqueProteins;
        }

        /// <summary>
        /// OpenSWATH strings skip the count at entries[0] and keep the names, so "2/P1/P2" gives
        /// {P1, P2}; other strings split on both ';' and '|', so "A;B|C" gives {A, B, C}, and
        /// doubled separators add an empty string.
        /// </summary>
        public static HashSet<String> parseUniqueProteinIds(String groupID)
        {
            HashSet<string> uniqueProteins = new HashSet<string>();
            if (groupID != null)
            {
                if (IsOpenSWATHProteinGroupFormat(groupID))
                {
                    String[] entries = groupID.Split(ParserUtil.OPENSWATH_PROTEIN_SEPARATOR);
                    for(int i=1; i < entries.Length; i++)
                    {
                        uniqueProteins.Add(entries[i]);
                    }
                }
                else
                {
                    foreach (String proteinID in groupID.Split(PROTEIN_SEPARATOR, PROTEIN_GROUP_SEPARATOR))
                    {
                        uniqueProteins.Add(proteinID);
                    }
                }
            }
            return uniqueProteins;
        }

        /// <summary>
        /// Joins entries with '|' in order, keeping null or empty entries as empty slots so group
        /// positions stay aligned, e.g. ["", "x"] gives "|x"; if every entry is null or empty, or
        /// any exception occurs, the result is String.Empty.
        /// </summary>
        public static string getGroupOfGroupsInformation(IEnumerable<string> proteinGroupInfos)
        {
            List<String> proteinGroups = proteinGroupInfos.ToList();
            try
            {
                StringBuilder sb = new StringBuilder();
                Boolean containsContent = false;
                for (int i = 0, n = proteinGroups.Count; i < n; i++)
                {
                    String s = proteinGroups.ElementAt(i);
                    if (!String.IsNullOrEmpty(s))
                    {
                        containsContent = true;
                    }
                    sb.Append(s);
                    if (i < (n - 1))
                    {
                        sb.Append(ParserUtil.PROTEIN_GROUP_SEPARATOR);
                    }
                }
                if (containsContent)
                {
                    return sb.ToString();
                }
            }
            catch (Exception) { }
            return String.Empty;
        }

        /// <summary>
        /// Each search resumes after the previous hit, so only non-overlapping matches are
        /// returned, e.g. protein "AAAA" with peptide "AA" gives [0, 2], not [0, 1, 2].
        /// </summary>
        public static List<int> allIndexesOf(string protein, string peptide)
        {
            if (String.IsNullOrEmpty(peptide) || String.IsNullOrEmpty(protein))
            {
                return new List<int>();
            }
            List<int> indexes = new List<int>();
            for (int index = 0; ; index += peptide.Length)
            {
                index = protein.IndexOf(peptide, index);
                if (index == -1)
                {
                    return indexes;
                }
                indexes.Add(index);
            }
        }

        /// <summary>
        /// Builds one protein-group string per element and joins them with '|', so a group with no
        /// positions still keeps its slot as an empty segment.
        /// </summary>
        public static String combinePeptidePositionSpecificInformationInGroupOfGroupFormat(IEnumerable<List<List<List<String>>>> peptideSpecificInfoPerProteinGroup)
        {
            return getGroupOfGroupsInformation(peptideSpecificInfoPerProteinGroup.Select(x => combinePeptidePositionSpecificInformationInProteinGroupFormat(x)).ToList());
        }

        /// <summary>
        /// Wraps each ushort as a single-value peptide list, so a protein's positions render one
        /// per parentheses, e.g. [[[3, 7]]] gives "(3)(7)".
        /// </summary>
        public static String combinePeptidePositionSpecificInformationInGroupOfGroupFormat(IEnumerable<IEnumerable<IEnumerable<ushort>>> peptideSpecificInfoPerProteinPerProteinGroup)
        {
            return combinePeptidePositionSpecificInformationInGroupOfGroupFormat(peptideSpecificInfoPerProteinPerProteinGroup.Select(x => x.Select(y => y.Select(z => new List<String> {z.ToString() }).ToList()).ToList()).ToList());
        }

        public static String combinePeptidePositionSpecificInformationPerProteinGroup(IEnumerable<IEnumerable<ushort>> peptideSpecificInfoPerProtein)
        {
            return combinePeptidePositionSpecificInformationInProteinGroupFormat(peptideSpecificInfoPerProtein.Select(x => x.Select(y => new List<String> { y.ToString() }).ToList()).ToList());
        }

        /// <summary>
        /// Proteins are written one after another, each followed by ';', and the length cut then
        /// removes the final ';'. For example, [[["1","2"],["5"]],[["3"]]] gives "(1,2)(5);(3)".
        /// When no peptide holds any string, String.Empty is returned. That guard also stops the
        /// cut from running on an empty builder.
        /// </summary>
        public static String combinePeptidePositionSpecificInformationInProteinGroupFormat(List<List<List<String>>> peptideSpecificPositionInfoPerProtein)
        {
            StringBuilder sb = new StringBuilder();
            if (peptideSpecificPositionInfoPerProtein.Select(x => x.Select(y => y.Count).Sum()).Sum() > 0)
            {
                foreach (List<List<String>> protein in peptideSpecificPositionInfoPerProtein)
                {
                    getInfoPerProtein(ref sb, protein);
                    sb.Append(ParserUtil.PROTEIN_SEPARATOR);
                }
                sb.Length -= 1;
                return sb.ToString();
            }
            return String.Empty;
        }
        /// <summary>
        /// Each peptide is written as '(' followed by its strings, each with a trailing ','. The
        /// length cut drops the last ',' so ')' can close it. For a peptide with no strings, the
        /// cut removes the '(' instead and no ')' is added, so that peptide leaves nothing behind.
        /// </summary>
        private static void getInfoPerProtein(ref StringBuilder stringBuilder, List<List<String>> protein)
        {
            if (protein.Count > 0)
            {
                foreach (List<String> peptidePositionIndices in protein)
                {
                    stringBuilder.Append(PEPTIDE_OPENING_SEPARATOR);
                    foreach (String peptideSpecificPositionIndex in peptidePositionIndices)
                    {
                        stringBuilder.Append(peptideSpecificPositionIndex);
                        stringBuilder.Append(WITHIN_PEPTIDE_SEPARATOR);
                    }
                    stringBuilder.Length -= 1;
                    if (peptidePositionIndices.Count > 0)
                    {
                        stringBuilder.Append(PEPTIDE_CLOSING_SEPARATOR);
                    }
                }
            }
        }
    }
}
