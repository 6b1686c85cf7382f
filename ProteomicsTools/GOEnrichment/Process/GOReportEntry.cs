/*
 * Holds one row of the GO enrichment report, copied from a GOTermResults with some values rounded
 * and log-transformed. Reflection finds every non-image property that has a DisplayName.
 * GetReportHeader and ToReportString both walk that same property list, so header and row columns
 * line up as tab-separated text. Column tooltips are looked up by display name.
 */
using ProteomicsTools.TransferObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text;
using EnvironmentVariables;

namespace ProteomicsTools.GOEnrichment.Process
{
    public class GOReportEntry
    {
        /// <summary>
        /// C# runs the static field initializers before this body, so tooltips already exists when
        /// it is filled here.
        /// </summary>
        static GOReportEntry()
        {
            #region tooltips

            // Tooltip keys must match the DisplayName strings exactly, or TryGetToolTip will not
            // find them; "Selected For GO Clustering" has no entry.
            tooltips["Comparison No."] = "Index represents comparison of two conditions, as set up in experimental conditions.";
            tooltips["Comparison (condition 1 / condition 2)"] = "Conditions used to calculate differential abundance of proteins and determine which candidate proteins are used for GO term analysis.\nThe candidate list is filtered based on default filters or filters chosen in the candidates node or the Volcano plot.";
            tooltips["Namespace"] = "The GO term enrichment analysis can be performed on three different ontologies: Biological Process, Cellular Component, or Molecular Function.";
            tooltips["GO Id"] = "Gene Ontology ID";
            tooltips["GO Name"] = "Gene Ontology name";
            tooltips["Pvalue"] = "Probability for enrichment result if Null hypothesis is true.\nThe Null hypothesis is that the GO term is neither under-, nor overrepresented in the candidate proteins as compared to the background proteome (= cumulatively identified proteins).";
            tooltips["Pvalue Bonferroni"] = "p-value adjusted for multiple testing by Bonferroni correction";
            tooltips["Pvalue Benjamini-Hochberg"] = "p-value adjusted for multiple testing by Benjamini-Hochberg method (FDR)";
            tooltips["Representation"] = "States if GO terms are over- or underrepresented within candidate proteins, or have the same frequency as in background proteome";
            tooltips["Fold Enrichment"] = "= candidate protein count / expected protein count";
            tooltips["Log2 Fold Enrichment"] = "Log2(Fold Enrichment)";
            tooltips["Absolute Log2 Fold Enrichment"] = "Log2(Fold Enrichment) without sign";
            tooltips["Background"] = "Number of proteins associated with the GO term among background proteome (= cumulatively identified proteins)";
            tooltips["Candidates"] = "Number of candidate proteins associated with the GO term";
            tooltips["Expected"] = "Number of expected candidate proteins to be associated with the GO term. = probability in background x total candidate proteins";
            tooltips["Enrichment"] = "This indicator is a visual representation of the enrichment.\nThe size of the dot corresponds inversely to the calculated Pvalue.\nThe color indicates the direction of enrichment between the tested conditions(red = underrepresented, green = overrepresented).";

            #endregion

            Type entryType = typeof(GOReportEntry);

            reportProperties = new List<PropertyInfo>();

            // Only public properties with a DisplayName attribute become report columns.
            foreach (PropertyInfo propertyInfo in entryType.GetProperties())
            {
                // Image-typed properties such as EnrichmentIndicator are skipped, so the image
                // column never appears in the text report.
                if (!propertyInfo.PropertyType.Equals(typeof(Image)))
                {
                    try
                    {
                        var attributes = propertyInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true);

                        if (attributes != null && attributes.Length >= 1 && attributes[0] is DisplayNameAttribute)
                        {
                            reportProperties.Add(propertyInfo);
                        }
                    }
                    catch { }

                }
               
            }
        }

        private static GuiTemplates.RegulationImageGenerator imageGenerator = new GuiTemplates.RegulationImageGenerator(4.0, 0.1);
        static Dictionary<string, string> tooltips = new Dictionary<string, string>();

        [DisplayName("Selected For GO Clustering")]
        public bool SelectedForGOClustering { get; set; }

        [DisplayName("Enrichment")]
        public Image EnrichmentIndicator
        {
            get
            {
                // Fold enrichment 0 gives −∞ here and NaN gives NaN; the image generator receives
                // those values unchanged.
                double logfold = Math.Log(this.FoldEnrichment, 2.0);

                return imageGenerator.getImageFromPool(logfold, Pvalue);
            }
        }

        [DisplayName("Comparison No.")]
        public int ComparisonNo { get; set; }

        [DisplayName("Comparison (condition 1 / condition 2)")]
        public string ComparisonName { get; set; }
        [DisplayName("Namespace")]
        public string GONamespace { get; set; }

        [DisplayName("GO Name")]
        public string GOTermName { get; set; }

        [DisplayName("GO Id")]
        public string GOID { get; set; }

        [DisplayName("Representation")]
        public GOEnrichmentRepresentation Representation { get; set; }

        [DisplayName("Pvalue")]
        public double Pvalue { get; set; }

        [DisplayName("Pvalue Bonferroni")]
        public double Pvalue_Bonferroni { get; set; }

        [DisplayName("Pvalue Benjamini-Hochberg")]
        public double Pvalue_BenjaminiHochberg { get; set; }

        [DisplayName("Fold Enrichment")]
        public double FoldEnrichment { get; set; }


        [DisplayName("Log2 Fold Enrichment")]
        public double Log2FoldEnrichment { get; set; }

        [DisplayName("Absolute Log2 Fold Enrichment")]
        public double AbsLog2FoldEnrichment { get; set; }


        [DisplayName("Background")]
        public int ProteinCountInBGProteome { get; set; }

        [DisplayName("Candidates")]
        public int ProteinCountInCandidates { get; set; }

        [DisplayName("Expected")]
        public double ProteinCountInCandidatesExpected { get; set; }

        #region reporting and formatting

        static readonly List<PropertyInfo> reportProperties;

        /// <summary>
        /// Reads every report property through its getter and joins the values with tabs, with no
        /// leading or trailing separator.
        /// </summary>
        public string ToReportString()
        {
            string seperator = "";
            StringBuilder builder = new StringBuilder();
            foreach (var propInfo in reportProperties)
            {
                object value = propInfo.GetGetMethod().Invoke(this, null);

                // A null value, such as an unset string, becomes an empty cell so the columns stay
                // aligned.
                string valToAdd = value != null ? value.ToCSVCell('\t') : "";

                builder.Append(seperator);
                builder.Append(valToAdd);
                seperator = "\t";
            }
            return builder.ToString();
        }

        /// <summary>
        /// Uses the same property list and order as ToReportString, so each header name sits above
        /// its value.
        /// </summary>
        public static string GetReportHeader()
        {
            string seperator = "";
            StringBuilder builder = new StringBuilder();
            foreach (var propInfo in reportProperties)
            {
                DisplayNameAttribute name = (DisplayNameAttribute)propInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true)[0];
                builder.Append(seperator);
                builder.Append(name.DisplayName);
                seperator = "\t";
            }

            return builder.ToString();
        }

        public static bool TryGetToolTip(string columnName, out string tooltip)
        {
            return tooltips.TryGetValue(columnName, out tooltip);
        }

        #endregion reporting and formatting

        #region Construcotrs

        public GOReportEntry() { }

        public GOReportEntry(
            GOTermResults r)
        {
            this.ComparisonNo = r.ComparisonNo;
            this.ComparisonName = r.ComparisonName;
            this.GOTermName = r.GOTermName;
            this.GOID = r.GOID;
            this.ProteinCountInBGProteome = r.ProteinCountInBGProteome;
            this.ProteinCountInCandidates = r.ProteinCountInCandidates;
            // Expected count and fold enrichment are rounded to two decimals for display; the
            // p-values are copied unrounded.
            this.ProteinCountInCandidatesExpected = Math.Round(r.ProteinCountInCandidatesExpected, 2);
            this.FoldEnrichment = Math.Round(r.FoldEnrichment, 2);
            // The log is taken from the rounded fold, so 1.004 becomes 1.00 and gives 0. A fold of
            // 0 gives −∞, whose absolute value is +∞.
            this.Log2FoldEnrichment = Math.Log(this.FoldEnrichment, 2.0);
            this.AbsLog2FoldEnrichment = Math.Abs(Log2FoldEnrichment);
            this.Pvalue = r.Pvalue;
            this.Pvalue_Bonferroni = r.Pvalue_BonferroniCorrection;
            this.Pvalue_BenjaminiHochberg = r.Pvalue_BenjaminiHochberg;
            this.Representation = r.Representation;
            this.GONamespace = r.GONamespace.ToString();
        }
        #endregion Constructors

    }
}
