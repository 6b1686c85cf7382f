/*
 * Holds the statistics computed for one GO term in one comparison and turns them into one
 * semicolon-separated line. The checkers set the fields one by one: identity from the constructor,
 * counts and background probability, then representation, fold enrichment and the three p-values.
 * GetResults writes 11 fields with no trailing separator. ComparisonNo, ComparisonName and
 * ProbabilityInBGProteome are not part of that line.
 */
using ProteomicsTools.GOEnrichment.DataPreparer;
using ProteomicsTools.TransferObjects;
using System.Text;

namespace ProteomicsTools.GOEnrichment.Process
{
    public class GOTermResults
    {
        public int ComparisonNo { get; set; }
        public string ComparisonName { get; set; }

        public string GOID { get; set; }
        public string GOTermName { get; set; }

        public GONamespace GONamespace { get; set; }
        /// <summary>
        /// This is the share of background proteins annotated with this term, a value between 0 and
        /// 1.
        /// </summary>
        public double ProbabilityInBGProteome { get; set; }

        public int ProteinCountInBGProteome { get; set; }
        public int ProteinCountInCandidates { get; set; }
        /// <summary>
        /// This is a fractional count of how many candidates would carry the term by chance, so it
        /// is a double.
        /// </summary>
        public double ProteinCountInCandidatesExpected { get; set; }

        public GOEnrichmentRepresentation Representation { get; set; }
        public double FoldEnrichment { get; set; }

        public double Pvalue { get; set; }
        public double Pvalue_BonferroniCorrection { get; set; }

        public double Pvalue_BenjaminiHochberg { get; set; }

        public GOTermResults(string goID)
        {
            this.GOTermName = goID;
        }

        public GOTermResults(int comparisonNo, string comparisonName, string goID, string goName, GONamespace goNamespace)
        {
            ComparisonNo = comparisonNo;
            ComparisonName = comparisonName;

            GOID = goID;
            GOTermName = goName;

            GONamespace = goNamespace;
        }

        #region Methods
        /// <summary>
        /// This only forwards to ConvertResultsToString, so the line format is defined in a single
        /// place.
        /// </summary>
        public string GetResults()
        {
            return ConvertResultsToString();
        }
        #endregion

        #region Private methods
        private string ConvertResultsToString()
        {
            StringBuilder sb = new StringBuilder();

            // The field order here is the column order of the output line, so any reader of the
            // line depends on it.
            sb.Append(GOTermName);
            sb.Append(";");
            sb.Append(GOID);
            sb.Append(";");

            sb.Append(GONamespace.ToString());

            sb.Append(";");
            sb.Append(ProteinCountInBGProteome);

            sb.Append(";");
            sb.Append(ProteinCountInCandidates);
            sb.Append(";");
            // Doubles are formatted with the current culture, so the decimal separator can change
            // from one machine to another.
            sb.Append(ProteinCountInCandidatesExpected);

            sb.Append(";");
            // The enum's member name is written, not its numeric value.
            sb.Append(Representation.ToString());

            sb.Append(";");
            sb.Append(FoldEnrichment);

            sb.Append(";");
            sb.Append(Pvalue);
            sb.Append(";");
            sb.Append(Pvalue_BonferroniCorrection);
            sb.Append(";");
            sb.Append(Pvalue_BenjaminiHochberg);

            string repString = sb.ToString();

            return repString;
        }
        #endregion
    }
}
