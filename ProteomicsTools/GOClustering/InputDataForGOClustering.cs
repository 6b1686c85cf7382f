/*
 * Read-only bundle of the arguments that GOClusteringAnalyzer.ClusterGOTerms takes: the similarity
 * cutoff, the user GO terms with p-values, the user annotation files, the GO graph and the path of
 * the whole-UniProt protein count map.
 */
using System;
using System.Collections.Generic;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;

namespace ProteomicsTools.GOClustering
{
    public class InputDataForGOClustering
    {

        private double similarityScoreCutoff;

        private List<Tuple<string, double>> inputGOTerms;
        private ManagedGeneAnnotationFile[] userGOAFiles;

        private GeneOntology geneOntologyGraph;
        private string proteinAnnotationCountMapFile_wholeUniProt;

        public double SimilarityScoreCutoff
        {
            get { return similarityScoreCutoff; }
        }

        public List<Tuple<string, double>> InputGOTerms
        {
            get { return inputGOTerms; }
        }

        public ManagedGeneAnnotationFile[] UserGOAFiles
        {
            get { return userGOAFiles; }
        }

      public GeneOntology GeneOntologyGraph
        {
            get { return geneOntologyGraph; }

        }
        public string ProteinAnnotationCountMapFile_wholeUniProt
        {
            get { return proteinAnnotationCountMapFile_wholeUniProt; }
        }

        /// <summary>
        /// Leaves the cutoff at 0 and every reference null.
        /// </summary>
        public InputDataForGOClustering()
        {
        }

        /// <summary>
        /// Stores the given references as they are, so later changes the caller makes to the list
        /// or array are visible through the properties.
        /// </summary>
        public InputDataForGOClustering(double similarityScore, List<Tuple<string, double>> goTerms, ManagedGeneAnnotationFile[] goaFiles, GeneOntology goGraph, string proteinCountMapFilePath_wholeUniProt)
        {
            similarityScoreCutoff = similarityScore;
            inputGOTerms = goTerms;
            userGOAFiles = goaFiles;
            geneOntologyGraph = goGraph;
            this.proteinAnnotationCountMapFile_wholeUniProt = proteinCountMapFilePath_wholeUniProt;
        }
    }
}
