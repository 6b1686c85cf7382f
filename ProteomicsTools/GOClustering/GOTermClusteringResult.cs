/*
 * Plain data holder for one clustered GO term, with every value, including dispensability, kept as
 * a string.
 */
namespace ProteomicsTools.GOClustering
{
    public class GOTermClusteringResult
    {

        public string GOID { get; set; }
        public string GOTermName { get; set; }
        public string GONamespace { get; set; }
        public string DispensedGOTerms { get; set; }
        public string Dispensability { get; set; }

    }
}
