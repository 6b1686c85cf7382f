/*
 * Parses pasted text into GO ID and p-value pairs, one "GO ID[, p-value]" per line. It keeps the
 * input order and throws on malformed IDs, unparsable p-values and repeated IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.GOClustering
{
    public class GOTermsFromUserFileReader
    {

        public static List<Tuple<string, double>> ReadGOIdAndPValueFromTextBox(string userGOTerms)
        {
            HashSet<string> goIDsParsed = new HashSet<string>();
            List<Tuple<string, double>> goIDWithPValue = new List<Tuple<string, double>>();
            List<string> idAndPValue = new List<string>();
            // Lines are split on '\n' only; a trailing '\r' from Windows line ends is removed by
            // the Trim calls, and whitespace-only lines are skipped.
            foreach (string goIDAndPValue in userGOTerms.Split(new char[] { '\n' }))
            {
                if (!String.IsNullOrEmpty(goIDAndPValue) && !String.IsNullOrWhiteSpace(goIDAndPValue)) //A GO ID is processed
                {

                    idAndPValue = goIDAndPValue.Split(new char[] { ',' }).ToList();
                    string goID = idAndPValue[0].Trim();
                    //CheckIfGoTermIsSpelledCorrectly
                    if (!GOAFileReader_Clustering.IsGOIdentifier(goID))
                    {
                        throw new Exception(String.Format("{0} is not a GO ID.", goID));
                    }
                    // A missing p-value defaults to 0.0: "GO:0048820" yields (GO:0048820, 0.0),
                    // while "GO:0010740, 0.01" yields 0.01. Columns after the second are ignored,
                    // and parsing uses the current culture's number format.
                    double pValue = 0.0;

                    if ((idAndPValue.Count > 1) && !Double.TryParse(idAndPValue[1].Trim(), out pValue))
                    {
                        throw new Exception(String.Format("Not possible to parse string {0} to double. Are columns shifted in the file?", idAndPValue[1])) ;
                    }

                    // Duplicates are checked after trimming, so "GO:0010740" and " GO:0010740"
                    // count as the same ID.
                    if (goIDsParsed.Contains(goID))
                    {
                        throw new Exception(String.Format("GO ID {0} was already processed.", goID));
                    }

                    goIDsParsed.Add(goID);
                    Tuple<string, double> goIDWithPValueTmp = new Tuple<string, double>(goID, pValue);
                    goIDWithPValue.Add(goIDWithPValueTmp);
                }

            }

            return goIDWithPValue;
        }
    }
}
