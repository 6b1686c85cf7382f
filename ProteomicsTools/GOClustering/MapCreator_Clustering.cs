/*
 * Computes, for each Gene Ontology term, how many protein annotations fall on that term and
 * everything below it through is_a links. The abstract base loads the terms from an ontology and
 * drops obsolete ones. It also builds cached ancestor and descendant closure maps and turns
 * annotation files into maps from GO id to protein ids. Each subclass first writes a prepared map
 * from a UniProt GOA file with CreateProteinMapAndStoreInFile. Later, GetProteinCountsInWholeTree
 * reads that file back, merges in every user annotation file, and sums counts over DescendantsMap
 * for each remaining term.
 */
using MathNet.Numerics.LinearAlgebra.Double;
using ProteomicsTools.GOManager;
using ProteomicsTools.TransferObjects.GOManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.GOClustering
{
    /// <summary>
    /// Holds the ontology, the user annotation files and the path of the prepared UniProt map, plus
    /// closure maps that are built once and reused while non-empty. Subclasses decide whether
    /// per-term data is kept as protein sets or only as counts.
    /// </summary>
    public abstract class MapCreator_Clustering
    {
        /// <summary>
        /// Implementations read the given GOA file, write the resulting per-term map through
        /// PreparedDataReaderWriter_Clustering and return that writer's string result.
        /// </summary>
        public abstract string CreateProteinMapAndStoreInFile(string goaFile_UniProt);
        /// <summary>
        /// Implementations return a map from each non-obsolete GO id to a total over its descendant
        /// set, which includes the term itself.
        /// </summary>
        public abstract Dictionary<string, int> GetProteinCountsInWholeTree();

        #region Fields and Properties

        public string GeneOntologyFile { get; set; }
        public TransferObjects.ManagedGeneAnnotationFile[] UsersGOAFiles { get; set; }
        public string ProteinAnnotationsMap_UniProt_File { get; set; }
        public TransferObjects.GOManager.GeneOntology GeneOntology { get; set; }
        public Dictionary<string, TransferObjects.GOManager.GOTerm> GOTerms { get; set; }
        public Dictionary<string, HashSet<string>> AncestorsMap { get; set; }
        /// <summary>
        /// Backing store for DescendantsMap. It is filled only by CreateDescendantsMap.
        /// </summary>
        private Dictionary<string, HashSet<string>> descendantsMap { get; set;}
        public Dictionary<string, HashSet<string>> DescendantsMap {
            get {
                // A null or empty map is rebuilt on read, so an ontology with no non-obsolete
                // terms rebuilds the map on every access.
                if (descendantsMap == null || descendantsMap.Count == 0) { CreateDescendantsMap(); }
                return descendantsMap;
            }
            set { descendantsMap = value; }
        }
        /// <summary>
        /// Holds the per-term subtree totals. Each subclass fills it only when it is null or empty,
        /// so a non-empty value is returned unchanged by later calls, even after new annotation
        /// data is loaded.
        /// </summary>
        public Dictionary<string, int> ProteinCountForGOTermAndSubtreeMap { get ; set; }

        #endregion


        #region Constructors

        /// <summary>
        /// Leaves GOTerms null. Callers then need to set GeneOntologyFile and call
        /// GetGOTermsFromGOFile, or assign the properties themselves, before any map is built.
        /// </summary>
        public MapCreator_Clustering() { }

        public MapCreator_Clustering(TransferObjects.GOManager.GeneOntology goGraph, TransferObjects.ManagedGeneAnnotationFile[] userGoaFiles, string proteinAnnotMap_UniProt_File)
        {
            GeneOntology = goGraph;
            UsersGOAFiles = userGoaFiles;
            ProteinAnnotationsMap_UniProt_File = proteinAnnotMap_UniProt_File;
            // Fills GOTerms right away, so goGraph must not be null.
            GetGOTermsFromGeneOntology_APICompatible();
        }

        #endregion


        #region Get GOTerms from GODag/GOFile, Prepare data Maps for calculations

        /// <summary>
        /// Loads the ontology from the path in GeneOntologyFile, replacing any GeneOntology set
        /// earlier, then keeps only non-obsolete terms.
        /// </summary>
        internal virtual void GetGOTermsFromGOFile()
        {
            string goFilePath = GeneOntologyFile;
            GeneOntology = new TransferObjects.GOManager.GeneOntology(goFilePath, false);
            GOTerms = GeneOntology.getAllTerms();
            RemoveObsoleteGOTerms();
        }

        internal virtual void GetGOTermsFromGeneOntology_APICompatible()
        {
            GOTerms = GeneOntology.getAllTerms();
            RemoveObsoleteGOTerms();
        }

        internal void RemoveObsoleteGOTerms()
        {
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            List<string> keysToRemove = new List<string>();
            foreach (KeyValuePair<string, TransferObjects.GOManager.GOTerm> gTerm in GOTerms)
            {
                string goId = gTerm.Key;
                if (GODataPreparer_Clustering.GOTermIsObsolete(gTerm.Value))
                {
                    keysToRemove.Add(goId);
                }
            }
            foreach (String key in keysToRemove)
            {
                GOTerms.Remove(key);
            }
        }

        
        /// <summary>
        /// Maps every term id to itself plus all non-obsolete ancestors reached through is_a
        /// parents. For example, if C is_a B and B is_a A, then C maps to {C, B, A}. The result is
        /// cached in AncestorsMap and returned as-is while non-empty.
        /// </summary>
        internal Dictionary<string, HashSet<string>> CreateAncestorsMap()
        {
            if (AncestorsMap == null || AncestorsMap.Count == 0)
            {
                Dictionary<string, HashSet<string>> tmpAncestors = new Dictionary<string, HashSet<string>>();
                foreach (GOTerm g in GOTerms.Values)
                {
                    // The recursive call already stores this entry. The assignment only rewrites
                    // the same set, or adds an empty set if the term is obsolete.
                    tmpAncestors[g.Id] = GetAncestorsPopulatingAncestorsMap(g, ref tmpAncestors);
                }
                AncestorsMap = tmpAncestors;
            }
            return AncestorsMap;
        }

        /// <summary>
        /// Memoised depth-first walk up the is_a parents. Each term's set is computed once and then
        /// shared by every child that reaches it.
        /// </summary>
        internal HashSet<string> GetAncestorsPopulatingAncestorsMap(GOTerm g, ref Dictionary<string, HashSet<string>> ancestors)
        {
            string goId = g.Id;
            if (!GODataPreparer_Clustering.GOTermIsObsolete(g))
            {
                if (!ancestors.ContainsKey(goId))
                {
                    // The entry is stored before recursing. A cycle back to this term therefore
                    // returns the partly built set instead of recursing without end.
                    ancestors[goId] = new HashSet<string>();
                    ancestors[goId].Add(goId);
                    if (GODataPreparer_Clustering.HasParents(g))
                    {
                        foreach (Relation parentRelation in g.getParents_IsA())
                        {
                            GOTerm parent = parentRelation.getTerm();
                            if (!GODataPreparer_Clustering.GOTermIsObsolete(parent))
                            {
                                // An obsolete parent is not added, and its own recursive call
                                // returns an empty set. Ancestors reachable only through that
                                // parent are therefore left out.
                                ancestors[goId].Add(parent.Id);
                            }
                            HashSet<string> parentsAncestors = GetAncestorsPopulatingAncestorsMap(parent, ref ancestors);
                            ancestors[goId].UnionWith(parentsAncestors);
                        }
                    }
                }
                return ancestors[goId];
            }
            // Obsolete terms get a fresh empty set that is not stored in the map.
            return new HashSet<string>();
        }

        /// <summary>
        /// Mirror of CreateAncestorsMap over is_a children. The result lands in the private field
        /// that DescendantsMap reads.
        /// </summary>
        internal void CreateDescendantsMap()
        {
            if (descendantsMap == null || descendantsMap.Count == 0)
            {
                Dictionary<string, HashSet<string>> tmpDescendantsMap = new Dictionary<string, HashSet<string>>();
                foreach (GOTerm g in GOTerms.Values)
                {
                    GetDescendantsPopulatingDescendantsMap(g, ref tmpDescendantsMap);
                }
                descendantsMap = tmpDescendantsMap;
            }
        }

        /// <summary>
        /// Memoised depth-first walk down the is_a children. For example, if A has children B and
        /// C, and B has child D, then A maps to {A, B, D, C}. Obsolete children and everything
        /// reachable only through them are skipped.
        /// </summary>
        internal HashSet<string> GetDescendantsPopulatingDescendantsMap(GOTerm g, ref Dictionary<string, HashSet<string>> descendants)
        {
            if (GODataPreparer_Clustering.GOTermIsObsolete(g)) { return new HashSet<string>(); }
            string goId = g.Id;
            if (!descendants.ContainsKey(goId))
            {
                // Stored before recursing for the same cycle reason as in the ancestor walk.
                // Shared subtrees are computed once.
                descendants[goId] = new HashSet<string>();
                descendants[goId].Add(goId);
                foreach (Relation r in g.getChildren("is_a"))
                {
                    if (!GODataPreparer_Clustering.GOTermIsObsolete(r.getTerm()))
                    {
                        HashSet<string> desc = GetDescendantsPopulatingDescendantsMap(r.getTerm(), ref descendants);
                        descendants[goId].UnionWith(desc);
                    }
                }
            }
            return descendants[goId];
        }//GetDescendantsPopulatingDescendantsMap()


        /// <summary>
        /// Inverts the per-protein annotations of one file into GO id → set of protein ids. Because
        /// a HashSet is used, a protein annotated to the same term more than once counts once
        /// there. Terms missing from GOTerms can still appear as keys, but only ids reached through
        /// DescendantsMap are counted later.
        /// </summary>
        internal Dictionary<string, HashSet<string>> CreateProteinAnnotationsMap(TransferObjects.ManagedGeneAnnotationFile goaFile)
        {
            Dictionary<string, HashSet<string>> map = new Dictionary<string, HashSet<string>>();
            OntologyAnnotationProvider onProv = new OntologyAnnotationProvider(GeneOntology, goaFile);
            foreach (string proteinID in goaFile.Entries.Keys.ToList())
            {
                foreach (TransferObjects.Interfaces.IGeneAnnotation annotation in onProv.getAnnotation(proteinID, null))
                {
                    TransferObjects.GOManager.GOTerm gTerm = annotation.getGOTerm();
                    HashSet<string> prots;
                    if (!map.TryGetValue(gTerm.Id, out prots))
                    {
                        prots = new HashSet<string>();
                        map[gTerm.Id] = prots;
                    }
                    prots.Add(proteinID);
                }
            }
            return map;
        }

        #endregion

    }// MapCreator_Clustering.cs


    /// <summary>
    /// Keeps only a count per GO id, so merged sources add their counts and no protein identities
    /// are retained.
    /// </summary>
    public class MapCreator_NonUniqueProteinCounts : MapCreator_Clustering
    {
        #region Fields and Properties

        /// <summary>
        /// Per-term annotation counts after the UniProt map and all user files have been merged.
        /// CreateProteinCountsForGOTermAndSubtreeMap reads it.
        /// </summary>
        public Dictionary<string, int> ProteinAnnotationCountsMap { get; set; }

        #endregion

        #region Constructors

        public MapCreator_NonUniqueProteinCounts() { }
        public MapCreator_NonUniqueProteinCounts(TransferObjects.GOManager.GeneOntology goGraph, TransferObjects.ManagedGeneAnnotationFile[] userGoaFiles, string proteinAnnotMap_UniProt_File) : base(goGraph, userGoaFiles, proteinAnnotMap_UniProt_File) { }

        #endregion


        public override string CreateProteinMapAndStoreInFile(string goaFile_UniProt)
        {
            return CreateProteinAnnotationsCountMapAndStoreInFile(goaFile_UniProt);
        }

        /// <summary>
        /// Reads the GOA file, reduces each term's protein set to its size, and hands the counts to
        /// the writer.
        /// </summary>
        public string CreateProteinAnnotationsCountMapAndStoreInFile(string goaFile_UniProt)
        {
            Dictionary<string, int> tmpProteinAnnotationCountsMap = CreateProteinAnnotationCountsMap_ReadingFileLineByLine(goaFile_UniProt);
            PreparedDataReaderWriter_Clustering readerwriter = new PreparedDataReaderWriter_Clustering();
            return readerwriter.WriteProteinAnnotationCountsMapToFile(tmpProteinAnnotationCountsMap);
        }

        internal Dictionary<string, int> CreateProteinAnnotationCountsMap_ReadingFileLineByLine(string goaFilePath)
        {
            Dictionary<string, HashSet<string>> tMap = GOAFileReader_Clustering.ReadGOIdAndProteinIdFromFile_UsingReadLines(goaFilePath);
            Dictionary<string, int> protCountsMap = new Dictionary<string, int>();
            foreach (KeyValuePair<string, HashSet<string>> pair in tMap)
            {
                // Each value is the number of distinct protein ids for that term within this one
                // file.
                protCountsMap[pair.Key] = pair.Value.Count;
            }
            return protCountsMap;
        }

        internal Dictionary<string, int> CreateProteinAnnotationCountsMap_APICompatible(TransferObjects.ManagedGeneAnnotationFile goaFile)
        {
            Dictionary<string, HashSet<string>> tMap = CreateProteinAnnotationsMap(goaFile);
            Dictionary<string, int> proteinCountsMap = new Dictionary<string, int>();
            foreach (KeyValuePair<string, HashSet<string>> pair in tMap)
            {
                proteinCountsMap[pair.Key] = pair.Value.Count;
            }
            return proteinCountsMap;
        }

        #region Protein Counts In Whole Tree - User Annotations + Uniprot Annotations

        public override Dictionary<string, int> GetProteinCountsInWholeTree()
        {
            return GetProteinCountsInWholeTree_FromProteinCounts_APICompatible();
        }

        /// <summary>
        /// Starts from the counts stored in the prepared UniProt file and adds each user file's
        /// per-term counts. For example, if the UniProt map has 5 proteins for term X and a user
        /// file has 3, X becomes 8, even when some of those proteins are the same.
        /// </summary>
        internal Dictionary<string, int> GetProteinCountsInWholeTree_FromProteinCounts_APICompatible()
        {
            PreparedDataReaderWriter_Clustering readerwriter = new PreparedDataReaderWriter_Clustering();
            Dictionary<string, int> protCounts = readerwriter.ReadProteinAnnotationCountsMapFromFile(ProteinAnnotationsMap_UniProt_File);
            foreach (TransferObjects.ManagedGeneAnnotationFile gaf in UsersGOAFiles)
            {
                Dictionary<string, int> goa_Prots = CreateProteinAnnotationCountsMap_APICompatible(gaf);
                MergeSmallMapIntoBigProteinAnnotationCountsMaps(protCounts, goa_Prots);
            }
            ProteinAnnotationCountsMap = protCounts;
            // Must follow the assignment above, because the subtree totals read
            // ProteinAnnotationCountsMap.
            CreateProteinCountsForGOTermAndSubtreeMap();
            return ProteinCountForGOTermAndSubtreeMap;
        }

        /// <summary>
        /// Changes the big map in place. An existing key gets the small count added, and a new key
        /// takes the small count.
        /// </summary>
        internal void MergeSmallMapIntoBigProteinAnnotationCountsMaps(Dictionary<string, int> bigProteinAnnotationCountsMap, Dictionary<string, int> smallProteinAnnotationCountsMap)
        {
            foreach (KeyValuePair<string, int> smallProtAnnotsPair in smallProteinAnnotationCountsMap)
            {
                string goId = smallProtAnnotsPair.Key;
                int count = smallProtAnnotsPair.Value;
                int countInBig;
                if (bigProteinAnnotationCountsMap.TryGetValue(goId, out countInBig))
                {
                    bigProteinAnnotationCountsMap[goId] = countInBig + count;
                }
                else
                {
                    bigProteinAnnotationCountsMap[goId] = count;
                }
            }
        }

        /// <summary>
        /// Walks every term left in GOTerms. Terms that have annotations but are missing from
        /// GOTerms get no entry of their own.
        /// </summary>
        internal void CreateProteinCountsForGOTermAndSubtreeMap()
        {
            if (ProteinCountForGOTermAndSubtreeMap == null || ProteinCountForGOTermAndSubtreeMap.Count == 0)
            {
                Dictionary<string, int> tmpMap = new Dictionary<string, int>();
                foreach (GOTerm g in GOTerms.Values)
                {
                    tmpMap[g.Id] = GetProteinsForGOTermAndSubtree_PopulatesProtAnnotMap_UseNonUniqueProteinCount(g);
                }
                ProteinCountForGOTermAndSubtreeMap = tmpMap;
            }
        }

        /// <summary>
        /// Adds up the stored counts of every id in the term's descendant set. For example, if A's
        /// descendants are {A, B, D} with counts A=2, B=3 and D absent, the total is 5. Ids with no
        /// count add nothing.
        /// </summary>
        internal int GetProteinsForGOTermAndSubtree_PopulatesProtAnnotMap_UseNonUniqueProteinCount(GOTerm g)
        {
            int count = 0;
            foreach (string goId in DescendantsMap[g.Id])
            {
                int proteinCount = 0;
                if (ProteinAnnotationCountsMap.TryGetValue(goId, out proteinCount))
                {
                    count += proteinCount;
                }
            }
            return count;
        }

        #endregion
    }//MapCreator_NonUniqueProteinCounts.cs



    /// <summary>
    /// Keeps the actual protein id sets per GO id, so merging sources unions the ids instead of
    /// adding counts.
    /// </summary>
    public class MapCreator_UniqueProteinCounts : MapCreator_Clustering
    {
        #region Fields and Properties

        /// <summary>
        /// Per-term protein sets after merging, read by the subtree methods below.
        /// </summary>
        public Dictionary<string, HashSet<string>> ProteinAnnotationsMap { get; set; }
        #endregion

        #region Constructors

        public MapCreator_UniqueProteinCounts() { }
        public MapCreator_UniqueProteinCounts(TransferObjects.GOManager.GeneOntology goGraph, TransferObjects.ManagedGeneAnnotationFile[] userGoaFiles, string proteinAnnotMap_UniProt_File) : base(goGraph, userGoaFiles, proteinAnnotMap_UniProt_File) { }

        #endregion


        public override string CreateProteinMapAndStoreInFile(string goaFile_UniProt)
        {
            return CreateProteinAnnotationsMapAndStoreInFile(goaFile_UniProt);
        }

        public string CreateProteinAnnotationsMapAndStoreInFile(string goaFile_UniProt)
        {
            Dictionary<string, HashSet<string>> tmpProteinAnnotationsMap = CreateProteinAnnotationsMap_ReadingFileLineByLine(goaFile_UniProt);
            PreparedDataReaderWriter_Clustering readerwriter = new PreparedDataReaderWriter_Clustering();
            // Writes the full id sets rather than counts, so the prepared file holds protein
            // identities.
            return readerwriter.WriteProteinAnnotationsToFile(tmpProteinAnnotationsMap);
        }

        internal Dictionary<string, HashSet<string>> CreateProteinAnnotationsMap_ReadingFileLineByLine(string goaFilePath)
        {
            return GOAFileReader_Clustering.ReadGOIdAndProteinIdFromFile_UsingReadLines(goaFilePath);
        }

        internal Dictionary<string, HashSet<string>> CreateProteinAnnotationsMap_APICompatible(TransferObjects.ManagedGeneAnnotationFile goaFile)
        {
            return CreateProteinAnnotationsMap(goaFile);
        }
        
        #region Protein Counts In Whole Tree - User Annotations + Uniprot Annotations

        public override Dictionary<string, int> GetProteinCountsInWholeTree()
        {
            return GetProteinCountsInWholeTree_FromProteinAnnotations_APICompatible();
        }

        internal Dictionary<string, int> GetProteinCountsInWholeTree_FromProteinAnnotations_APICompatible()
        {
            PreparedDataReaderWriter_Clustering readerwriter = new PreparedDataReaderWriter_Clustering();
            // Despite its name, protCounts holds protein id sets read from the prepared UniProt
            // file.
            Dictionary<string, HashSet<string>> protCounts = readerwriter.ReadProteinAnnotationsFromFile(ProteinAnnotationsMap_UniProt_File);
            foreach (TransferObjects.ManagedGeneAnnotationFile gaf in UsersGOAFiles)
            {
                Dictionary<string, HashSet<string>> goa_Prots = CreateProteinAnnotationsMap_APICompatible(gaf);
                MergeSmallMapIntoBigProteinAnnotationMaps(protCounts, goa_Prots);
            }
            ProteinAnnotationsMap = protCounts;
            CreateProteinCountsForGOTermAndSubtreeMap();
            return ProteinCountForGOTermAndSubtreeMap;
        }

        /// <summary>
        /// Changes the big map in place. When the key is new, the small map's own HashSet object is
        /// stored, so later unions into that key also change the set still held by the small map.
        /// </summary>
        internal void MergeSmallMapIntoBigProteinAnnotationMaps(Dictionary<string, HashSet<string>> bigProteinAnnotationsMap, Dictionary<string, HashSet<string>> smallProteinAnnotationsMap)
        {
            foreach (KeyValuePair<string, HashSet<string>> smallProtAnnotsPair in smallProteinAnnotationsMap)
            {
                string goId = smallProtAnnotsPair.Key;
                HashSet<string> uniProts = smallProtAnnotsPair.Value;
                HashSet<string> uniProts_big;
                if (bigProteinAnnotationsMap.TryGetValue(goId, out uniProts_big))
                {
                    uniProts_big.UnionWith(uniProts);
                }
                else
                {
                    bigProteinAnnotationsMap[goId] = uniProts;
                }
            }
        }

        /// <summary>
        /// This class's own version of the subtree step, working from ProteinAnnotationsMap instead
        /// of counts. Like the other version, it fills the map only when it is null or empty.
        /// </summary>
        internal void CreateProteinCountsForGOTermAndSubtreeMap()
        {
            if (ProteinCountForGOTermAndSubtreeMap == null || ProteinCountForGOTermAndSubtreeMap.Count == 0)
            {
                Dictionary<string, int> tmpMap = new Dictionary<string, int>();
                foreach (GOTerm g in GOTerms.Values)
                {
                    // Uses the summing variant, so a protein annotated at two terms in the same
                    // subtree adds two to that subtree's total.
                    tmpMap[g.Id] = GetProteinsForGOTermAndSubtree_PopulatesProtAnnotMap_UseNonUniqueProteins(g);
                }
                ProteinCountForGOTermAndSubtreeMap = tmpMap;
            }
        }

        /// <summary>
        /// Unions the protein sets of all descendant ids, giving the distinct proteins in the
        /// subtree. For example, if A has {p1, p2} and its child B has {p2}, the result is {p1,
        /// p2}.
        /// </summary>
        internal HashSet<string> GetProteinsForGOTermAndSubtree_PopulatesProtAnnotMap(GOTerm g)
        {
            HashSet<string> prots = new HashSet<string>();
            foreach (string goId in DescendantsMap[g.Id])
            {
                HashSet<string> childProteins = null;
                if (ProteinAnnotationsMap.TryGetValue(goId, out childProteins))
                {
                    prots.UnionWith(childProteins);
                }
            }
            return prots;
        }

        internal int GetProteinsForGOTermAndSubtree_PopulatesProtAnnotMap_UsingList(GOTerm g)
        {
            List<string> prots = new List<string>();
            foreach (string goId in DescendantsMap[g.Id])
            {
                HashSet<string> childProteins = null;
                if (ProteinAnnotationsMap.TryGetValue(goId, out childProteins))
                {
                    prots.AddRange(childProteins);
                }
            }
            // Distinct() removes repeats before counting, so this gives the same number as the
            // size of the set from the union variant.
            return prots.Distinct().Count();
        }

        internal int GetProteinsForGOTermAndSubtree_PopulatesProtAnnotMap_UsingListAndNonUniqueProteins(GOTerm g)
        {
            List<string> prots = new List<string>();
            foreach (string goId in DescendantsMap[g.Id])
            {
                HashSet<string> childProteins = null;
                if (ProteinAnnotationsMap.TryGetValue(goId, out childProteins))
                {
                    prots.AddRange(childProteins);
                }
            }
            // Counts without removing repeats, which gives the same number as the summing variant
            // below.
            return prots.Count();
        }

        /// <summary>
        /// Adds the set size of each descendant id. With A {p1, p2} and child B {p2}, the result is
        /// 3, where the union variant gives 2.
        /// </summary>
        internal int GetProteinsForGOTermAndSubtree_PopulatesProtAnnotMap_UseNonUniqueProteins(GOTerm g)
        {
            int count = 0;
            foreach (string goId in DescendantsMap[g.Id])
            {
                HashSet<string> childProteins = null;
                if (ProteinAnnotationsMap.TryGetValue(goId, out childProteins))
                {
                    count += childProteins.Count;
                }
            }
            return count;
        }

        #endregion
    }//MapCreator_UniqueProteinCounts.cs

}//GOClustering
