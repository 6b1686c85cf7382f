using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra.Double;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;

namespace ProteomicsTools.GOClustering
{
    /// <summary>
    /// Reduces a GO term list to cluster representatives by semantic similarity (SimRel). A term's
    /// frequency is its protein count over its is_a subtree divided by that of its namespace root.
    /// Two terms of one namespace are as similar as their most informative common ancestor a makes
    /// them: 2 ln p(a) / (ln p1 + ln p2) * (1 - p(a)); terms of different namespaces have
    /// similarity 0. The most similar pair left dispenses one of its terms, until no pair is
    /// similar at all. A pair above the cutoff links the dispensed term to its cluster; below it,
    /// only the term's dispensability (the similarity at which it goes) is recorded.
    /// </summary>
    public class SemanticSimilarityClusterer_Clustering : IAbortable
    {
        /// <summary>
        /// A term annotated with more than this share of its namespace is too general to
        /// represent a cluster.
        /// </summary>
        public const double MaxFrequencyOfRepresentative = 0.05;

        private bool isAborted;
        private MapCreator_Clustering mapCreator;
        private double similarityCutoff;

        public event ProgressBarEventHandler ProgressChangedInClusterer;
        public delegate void ProgressBarEventHandler(object sender, ProgressBarEventArgs e);

        public SemanticSimilarityClusterer_Clustering(MapCreator_Clustering mapCreator, double similarityCutoff)
        {
            this.mapCreator = mapCreator;
            this.similarityCutoff = similarityCutoff;
        }

        public void abort(object sender, EventArgs e)
        {
            isAborted = true;
        }

        public void abort()
        {
            isAborted = true;
        }

        protected virtual void OnProgressChangedInClusterer(int progress)
        {
            if (ProgressChangedInClusterer != null)
                ProgressChangedInClusterer(this, new ProgressBarEventArgs(progress));
        }

        /// <summary>
        /// Returns one representative per cluster, in input order; progress runs from
        /// currentProgress to 100. An aborted run returns an empty list.
        /// </summary>
        public List<GOTermWithExtraInfo_Clustering> ClusterGOTerms(Dictionary<string, GOTermWithExtraInfo_Clustering> goTerms, int currentProgress)
        {
            List<GOTermWithExtraInfo_Clustering> terms = goTerms.Values.ToList();
            if (isAborted)
                return new List<GOTermWithExtraInfo_Clustering>();

            Dictionary<string, int> counts = mapCreator.GetProteinCountsInWholeTree();
            Dictionary<string, HashSet<string>> ancestors = mapCreator.CreateAncestorsMap();
            int progress = Math.Max(currentProgress, 40);
            OnProgressChangedInClusterer(progress);
            if (isAborted)
                return new List<GOTermWithExtraInfo_Clustering>();

            LinkParentsAndChildren(terms);
            foreach (GOTermWithExtraInfo_Clustering term in terms)
            {
                term.ProteinCount = CountOf(term.GOTerm.Id, counts);
            }

            DenseMatrix similarities = CalculateSimilarities(terms, counts, ancestors);
            OnProgressChangedInClusterer(progress = Math.Max(progress, 80));
            if (isAborted)
                return new List<GOTermWithExtraInfo_Clustering>();

            DispenseTerms(terms, similarities, counts);
            OnProgressChangedInClusterer(progress = Math.Max(progress, 95));
            if (isAborted)
                return new List<GOTermWithExtraInfo_Clustering>();

            List<GOTermWithExtraInfo_Clustering> representatives = new List<GOTermWithExtraInfo_Clustering>();
            foreach (GOTermWithExtraInfo_Clustering term in terms.Where(t => t.DispensedBy == null))
            {
                GOTermWithExtraInfo_Clustering representative = GOTermWithExtraInfo_Clustering.CreateClusterRepresentative(term);
                AddDispensedSubtree(term, representative.DispensesWithCutoffInDispensedSubtree);
                representatives.Add(representative);
            }
            OnProgressChangedInClusterer(100);
            return representatives;
        }

        /// <summary>
        /// Parents and children among the input terms, by direct is_a links.
        /// </summary>
        private void LinkParentsAndChildren(List<GOTermWithExtraInfo_Clustering> terms)
        {
            Dictionary<string, GOTermWithExtraInfo_Clustering> byId = terms.ToDictionary(t => t.GOTerm.Id);
            foreach (GOTermWithExtraInfo_Clustering term in terms)
            {
                foreach (Relation parentRelation in term.GOTerm.getParents_IsA())
                {
                    GOTermWithExtraInfo_Clustering parent;
                    if (byId.TryGetValue(parentRelation.getTerm().Id, out parent))
                    {
                        term.Parents.Add(parent);
                        term.GOIDsOfParents.Add(parent.GOTerm.Id);
                        parent.Children.Add(term);
                        parent.GOIDsOfChildren.Add(term.GOTerm.Id);
                    }
                }
            }
        }

        private DenseMatrix CalculateSimilarities(List<GOTermWithExtraInfo_Clustering> terms, Dictionary<string, int> counts, Dictionary<string, HashSet<string>> ancestors)
        {
            DenseMatrix similarities = new DenseMatrix(terms.Count, terms.Count);
            for (int i = 0; i < terms.Count; i++)
            {
                for (int j = i + 1; j < terms.Count; j++)
                {
                    double similarity = SimRel(terms[i].GOTerm, terms[j].GOTerm, counts, ancestors);
                    similarities[i, j] = similarity;
                    similarities[j, i] = similarity;
                }
            }
            return similarities;
        }

        /// <summary>
        /// 0 across namespaces, for a term without proteins and for a namespace whose root is not
        /// known.
        /// </summary>
        internal double SimRel(GOTerm term1, GOTerm term2, Dictionary<string, int> counts, Dictionary<string, HashSet<string>> ancestors)
        {
            HashSet<string> ancestors1, ancestors2;
            if (term1.NameSpace != term2.NameSpace
                || !ancestors.TryGetValue(term1.Id, out ancestors1) || !ancestors.TryGetValue(term2.Id, out ancestors2))
            {
                return 0;
            }
            double logP1 = Math.Log(Frequency(term1, counts));
            double logP2 = Math.Log(Frequency(term2, counts));
            if (double.IsNaN(logP1 + logP2) || double.IsInfinity(logP1 + logP2) || logP1 + logP2 == 0)
            {
                return 0;
            }
            double similarity = 0;
            foreach (string ancestorID in ancestors1.Where(ancestors2.Contains))
            {
                double p = Frequency(mapCreator.GOTerms[ancestorID], counts);
                similarity = Math.Max(similarity, 2 * Math.Log(p) / (logP1 + logP2) * (1 - p));
            }
            return similarity;
        }

        /// <summary>
        /// Share of the namespace root's subtree count; NaN when the root is unknown or has none.
        /// </summary>
        internal double Frequency(GOTerm term, Dictionary<string, int> counts)
        {
            GOTerm root = term.NameSpace == GONamespace.biological_process ? mapCreator.GeneOntology.BioProcRoot
                : term.NameSpace == GONamespace.molecular_function ? mapCreator.GeneOntology.MolFuncRoot
                : term.NameSpace == GONamespace.cellular_component ? mapCreator.GeneOntology.CelCompRoot : null;
            int rootCount = root == null ? 0 : CountOf(root.Id, counts);
            return rootCount == 0 ? double.NaN : (double)CountOf(term.Id, counts) / rootCount;
        }

        private static int CountOf(string goID, Dictionary<string, int> counts)
        {
            int count;
            return counts.TryGetValue(goID, out count) ? count : 0;
        }

        /// <summary>
        /// Walks the pairs from the most similar down. A pair whose terms are both still in play
        /// dispenses the loser of ChooseDispensed.
        /// </summary>
        private void DispenseTerms(List<GOTermWithExtraInfo_Clustering> terms, DenseMatrix similarities, Dictionary<string, int> counts)
        {
            List<Tuple<double, int, int>> pairs = new List<Tuple<double, int, int>>();
            for (int i = 0; i < terms.Count; i++)
            {
                for (int j = i + 1; j < terms.Count; j++)
                {
                    if (similarities[i, j] > 0)
                    {
                        pairs.Add(Tuple.Create(similarities[i, j], i, j));
                    }
                }
            }
            pairs = pairs.OrderByDescending(p => p.Item1).ThenBy(p => p.Item2).ThenBy(p => p.Item3).ToList();
            bool[] gone = new bool[terms.Count];
            foreach (Tuple<double, int, int> pair in pairs)
            {
                if (gone[pair.Item2] || gone[pair.Item3])
                {
                    continue;
                }
                GOTermWithExtraInfo_Clustering term1 = terms[pair.Item2], term2 = terms[pair.Item3];
                bool dispenseFirst = ChooseDispensed(term1, term2, counts);
                GOTermWithExtraInfo_Clustering dispensed = dispenseFirst ? term1 : term2;
                GOTermWithExtraInfo_Clustering keeper = dispenseFirst ? term2 : term1;
                gone[dispenseFirst ? pair.Item2 : pair.Item3] = true;
                dispensed.Dispensability = pair.Item1;
                if (pair.Item1 > similarityCutoff)
                {
                    dispensed.DispensedBy = keeper;
                    keeper.DispensesDirectly.Add(dispensed);
                }
            }
        }

        /// <summary>
        /// True when term1 is dispensed: a term too general to represent loses; else the higher
        /// p-value loses; else the descendant loses to its ancestor; else the larger GO id loses.
        /// </summary>
        internal bool ChooseDispensed(GOTermWithExtraInfo_Clustering term1, GOTermWithExtraInfo_Clustering term2, Dictionary<string, int> counts)
        {
            bool general1 = Frequency(term1.GOTerm, counts) > MaxFrequencyOfRepresentative;
            bool general2 = Frequency(term2.GOTerm, counts) > MaxFrequencyOfRepresentative;
            if (general1 != general2)
            {
                return general1;
            }
            if (term1.Pvalue != term2.Pvalue)
            {
                return term1.Pvalue > term2.Pvalue;
            }
            Dictionary<string, HashSet<string>> ancestors = mapCreator.CreateAncestorsMap();
            if (ancestors[term1.GOTerm.Id].Contains(term2.GOTerm.Id))
            {
                return true;
            }
            if (ancestors[term2.GOTerm.Id].Contains(term1.GOTerm.Id))
            {
                return false;
            }
            return string.CompareOrdinal(term1.GOTerm.Id, term2.GOTerm.Id) > 0;
        }

        private static void AddDispensedSubtree(GOTermWithExtraInfo_Clustering term, HashSet<GOTermWithExtraInfo_Clustering> subtree)
        {
            foreach (GOTermWithExtraInfo_Clustering dispensed in term.DispensesDirectly)
            {
                if (subtree.Add(dispensed))
                {
                    AddDispensedSubtree(dispensed, subtree);
                }
            }
        }
    }
}
