using System.Collections.Generic;
using ProteomicsTools.TransferObjects.GOManager;

namespace ProteomicsTools.GOClustering
{
    /// <summary>
    /// A GO term wrapped with the protein count, p-value, graph links and dispensing relations used
    /// during clustering.
    /// </summary>
    public class GOTermWithExtraInfo_Clustering
    {
        #region Properties


        public GOTerm GOTerm { get; set; }

        public int ProteinCount { get; set; }


        public double Pvalue { get; set; }

        public HashSet<string> GOIDsOfParents { get; set; }
        public HashSet<string> GOIDsOfChildren { get; set; }

        public HashSet<GOTermWithExtraInfo_Clustering> Parents { get; set; }
        public HashSet<GOTermWithExtraInfo_Clustering> Children { get; set; }

        public HashSet<GOTermWithExtraInfo_Clustering> DispensesDirectly { get; set; }
        /// <summary>
        /// All terms dispensed also below cluster level under the current GO is in a list. This is not calculated for parents which were not clusters.
        /// Example: HairFollicleMelanocyteDifferentation (GO:0010740) is not a cluster as it is dispensed by its sibling HairFollicleMaturation (GO:0048820).
        /// As a result it is not a representative so dispensed GO terms do not need to be calculated.
        /// </summary>
        public HashSet<GOTermWithExtraInfo_Clustering> DispensesWithCutoffInDispensedSubtree { get; set; }

        /// <summary>
        /// Not used by the code yet
        /// </summary>
        public HashSet<GOTermWithExtraInfo_Clustering> DispensesWithCutoffAmongClusterReps { get; set; }

        /// <summary>
        /// Not used by the code yet
        /// </summary>
        public HashSet<GOTermWithExtraInfo_Clustering> DispensesAmongSuperClusterReps { get; set; }
        public GOTermWithExtraInfo_Clustering DispensedBy { get; set; }

        public double Dispensability { get; set; }
        public bool IsClusterRepresentative { get; set; }

        #endregion

        #region Constructors

        public GOTermWithExtraInfo_Clustering()
        {
        }

      
        public GOTermWithExtraInfo_Clustering(GOTerm goTerm)
        {
            this.GOTerm = goTerm;
            this.GOIDsOfChildren = new HashSet<string>();
            this.GOIDsOfParents = new HashSet<string>();
            this.Parents = new HashSet<GOTermWithExtraInfo_Clustering>();
            this.Children = new HashSet<GOTermWithExtraInfo_Clustering>();
            this.DispensesDirectly = new HashSet<GOTermWithExtraInfo_Clustering>();
            this.DispensesWithCutoffInDispensedSubtree = new HashSet<GOTermWithExtraInfo_Clustering>();
           
        }


        /// <summary>
        /// Shallow copy: the link sets and DispensedBy are shared with the source. Pvalue,
        /// IsClusterRepresentative and the two "AmongReps" sets are not copied.
        /// </summary>
        public GOTermWithExtraInfo_Clustering(GOTermWithExtraInfo_Clustering go)
        {
            this.GOTerm = go.GOTerm;
            this.ProteinCount = go.ProteinCount;
            this.GOIDsOfChildren = go.GOIDsOfChildren;
            this.GOIDsOfParents = go.GOIDsOfParents;
            this.Parents = go.Parents;
            this.Children = go.Children;
            this.DispensesDirectly = go.DispensesDirectly;
            this.DispensedBy = go.DispensedBy;
            this.Dispensability = go.Dispensability;                      
            this.DispensesWithCutoffInDispensedSubtree =go.DispensesWithCutoffInDispensedSubtree;
            
        }

        #endregion

        #region ClusterRepresentative GO Term

       
        /// <summary>
        /// Makes a representative with a new, empty subtree set. The DispensesDirectly set is still
        /// shared with g.
        /// </summary>
        public static GOTermWithExtraInfo_Clustering CreateClusterRepresentative(GOTermWithExtraInfo_Clustering g)
        {
          
            GOTermWithExtraInfo_Clustering go = new GOTermWithExtraInfo_Clustering(g)
            {
                DispensesAmongSuperClusterReps = null,
                DispensesWithCutoffAmongClusterReps = null,
                DispensesWithCutoffInDispensedSubtree = new HashSet<GOTermWithExtraInfo_Clustering>(),
                DispensesDirectly = g.DispensesDirectly,
                DispensedBy = g.DispensedBy
            };

            go.FlagAsClusterRepresentative();
            // Graph links are cut on the copy only. The source term keeps its links.
            go.Parents = null;
            go.Children = null;
            go.GOIDsOfChildren = null;
            go.GOIDsOfParents = null;

            return go;
        }



        public void FlagAsClusterRepresentative()
        {
            this.IsClusterRepresentative = true;

        }

        #endregion

    }
}
