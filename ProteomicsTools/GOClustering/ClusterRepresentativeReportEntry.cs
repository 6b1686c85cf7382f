/*
 * Flattens one clustered GO term into a report row. The constructor copies the namespace, ID and
 * name from the wrapped GOTerm, rounds the dispensability score and joins the terms it dispensed
 * into one string. The DisplayName attributes give the column captions. The static tooltips table
 * is keyed by those same captions, so a grid can fetch help text for a column through
 * TryGetToolTip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProteomicsTools.TransferObjects.GOManager;
using System.ComponentModel;

namespace ProteomicsTools.GOClustering
{
    public class ClusterRepresentativeReportEntry
    {
        [DisplayName("Namespace")]
        public string GONamespace { get; set; }
        [DisplayName("GO Id")]
        public string GOID { get; set; }
        [DisplayName("GO Name")]
        public string GOTermName { get; set; }
        [DisplayName("Dispensability")]
        public double Dispensability { get; set; }
        [DisplayName("Dispensed GO terms")]
        public string DispensedGOTerms { get; set; }
        
        /// <summary>
        /// Shared by all instances and filled once by the static constructor; keys are column
        /// captions, not property names.
        /// </summary>
        private static Dictionary<string, string> tooltips; 

        public ClusterRepresentativeReportEntry() { }

        public ClusterRepresentativeReportEntry(GOTermWithExtraInfo_Clustering go)
        {
            CreateClusterRepresentativeReportEntry(go);
        }
               
        
        private void CreateClusterRepresentativeReportEntry(GOTermWithExtraInfo_Clustering go)
        {
            GONamespace = go.GOTerm.NameSpace.ToString();
            GOID = go.GOTerm.Id;
            GOTermName = go.GOTerm.Name;
            // Rounded to two decimals for display, e.g. 0.4567 becomes 0.46.
            Dispensability = Math.Round(go.Dispensability, 2);
            DispensedGOTerms = ConvertDispensedGOTermsToString(go.DispensesWithCutoffInDispensedSubtree);

        }
        /// <summary>
        /// Builds "Id-Name" pairs separated by ", " in the set's enumeration order, then cuts the
        /// trailing separator; a null or empty set yields an empty string.
        /// </summary>
        private string ConvertDispensedGOTermsToString(HashSet<GOTermWithExtraInfo_Clustering> dispensedGOTerms)
        {
            if (dispensedGOTerms != null && dispensedGOTerms.Count != 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                string delimiter = ", ";

                foreach (GOTermWithExtraInfo_Clustering go in dispensedGOTerms)
                {
                    GOTerm goTerm = go.GOTerm;
                    stringBuilder.Append(goTerm.Id).Append("-").Append(goTerm.Name).Append(delimiter);
                }
                // Drops the final ", " appended after the last pair; the set is non-empty here, so
                // the builder holds at least one pair.
                stringBuilder.Remove(stringBuilder.Length - 2, 2);
                return stringBuilder.ToString();
            }
            return "";
        }

        static  ClusterRepresentativeReportEntry()
        {
            tooltips = new Dictionary<string, string>();
            tooltips["Namespace"] = "The GO term clustering can be performed on three different ontologies: Biological Process, Cellular Component, or Molecular Function.";
            tooltips["GO Id"] = "Gene Ontology ID";
            tooltips["GO Name"] = "Gene Ontology name";
            tooltips["Dispensability"] = "Dispensability score, i.e. at which similarity cutoff the GO term would be dispensed by another term";
            tooltips["Dispensed GO terms"] = "GO terms that were dispensed/clustered by the cluster representative GO term";
        }

       /// <summary>
       /// Lookup must use the caption, e.g. "GO Id" rather than "GOID"; an unknown caption returns
       /// false with tooltip set to null.
       /// </summary>
       public static bool TryGetToolTip(string columnName, out string tooltip)
       {
            return tooltips.TryGetValue(columnName, out tooltip);
        }
    }
}
