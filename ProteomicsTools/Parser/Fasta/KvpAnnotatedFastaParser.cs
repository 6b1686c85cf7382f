/*
 * Parses FASTA header lines in the key=value form described by HELP_TEXT. It relies on
 * AdvancedSwissprotFastaParser for everything except getKvpsFromLine, which it overrides.
 */
using System;
using System.Collections.Generic;


namespace ProteomicsTools.Parser.Fasta
{
    public class KvpAnnotatedFastaParser : AdvancedSwissprotFastaParser
    {
        /// <summary>
        /// User-facing description of the header format, with an example.
        /// </summary>
        public const string HELP_TEXT =
            "Key-Value Pair (KVP) Annotated Fasta Files:\n\n" +
            "These files are like regular FASTA files, except that their\nannotation lines contain well-defined key-value pairs.\n" +
            "Key-Value assignments are made using Equals-signs ('='). \n" +
            "Spaces or Tabs are used as separators between KVPs and must\n" +
            "therefore not be used within key- or value-definitions. Also,\n" +
            "a key must not be reused within a single header. If a key\n" +
            "maps to several values, only the first mapping will be kept.\n" +
            "If the header line contains some text without key-value mapping\n" +
            "right after the '>', this text will be parsed as PROTEIN_IDENTIFIER.\n\n" +
            "Example: \n>KEY1=VALUE1 KEY2=VALUE2 KEY3=VALUE_3\nTDFVIPECQKKSPISKSMGT...\n" +
            "AMSFYKHQSSPDLSSEESET...\n>A_PROTEIN_ID KEY1=VALUE1 KEY2=VALUE5 KEY3=VALUE4\n" +
            "SNQELIGKKEYKMSSKAARR...\n...";

        /// <summary>
        /// parseProteinIds receives both the line and the result by reference, so it can seed the
        /// result and change the text that kvpRegex then scans. Each match is filed under its
        /// REGEX_VALUE text, with its REGEX_KEY text added to that entry's set. For example, two
        /// matches sharing value text V with keys A and B give V -&gt; {A, B}. When nothing
        /// matches, the result is whatever parseProteinIds left.
        /// </summary>
        protected override Dictionary<string, HashSet<string>> getKvpsFromLine(String line)
        {
            Dictionary<string, HashSet<string>> ret = new Dictionary<string, HashSet<string>>();
            parseProteinIds(ref line, ref ret);

            var matchCol = kvpRegex.Matches(line);
            if (matchCol != null && matchCol.Count > 0)
            {
                foreach (System.Text.RegularExpressions.Match m in matchCol)
                {
                    System.Text.RegularExpressions.Group keyG = m.Groups[REGEX_KEY];
                    System.Text.RegularExpressions.Group valueG = m.Groups[REGEX_VALUE];

                    // just to be sure ... :-)
                    if (keyG != null && valueG != null)
                    {
                        if (ret.ContainsKey(valueG.Value))
                        {
                            ret[valueG.Value].Add(keyG.Value);
                        }
                        else
                        {
                            HashSet<string> valSet = new HashSet<string>();
                            valSet.Add(keyG.Value);
                            ret.Add(valueG.Value, valSet);
                        }
                    }
                }
            }

            return ret;
        }
    }
}
