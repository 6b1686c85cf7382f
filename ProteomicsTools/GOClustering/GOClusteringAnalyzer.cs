/*
 * Runs GO term clustering end to end and relays progress and cancellation from the components it
 * creates. ClusterGOTerms first has a GODataPreparer_Clustering turn the user's GO IDs and
 * p-values into clustering wrappers. It then passes them to a
 * SemanticSimilarityClusterer_Clustering built on a MapCreator_NonUniqueProteinCounts, and wraps
 * each clustered term as a ClusterRepresentativeReportEntry. One progress counter starts at 1, is
 * advanced by the preparer through a ref parameter and is then handed to the clusterer. abort sets
 * the shared flag and raises the aborted event, to which each component is subscribed as it is
 * created.
 */
using System;
using System.Collections.Generic;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;
using ProteomicsTools.TransferObjects.Interfaces;
using System.Diagnostics;


namespace ProteomicsTools.GOClustering
{
    public class GOClusteringAnalyzer
    {

        private bool isAborted;
        public bool IsAborted
        {
            get { return isAborted; }
            set { isAborted = value; }
        }

        /// <summary>
        /// Raised with the analyzer as sender, both for its own progress and for progress forwarded
        /// from the preparer and the clusterer.
        /// </summary>
        public event ProgressBarEventHandler ProgressChangedInClusteringAnalyzer;

        public event EventHandler aborted;
        public delegate void ProgressBarEventHandler(object sender, ProgressBarEventArgs e);



        /// <summary>
        /// Rejects any value outside 0 to 100 with an ArgumentException before notifying
        /// subscribers, so a forwarded value of 101 stops the run.
        /// </summary>
        protected virtual void OnProgressChangedInClusteringAnalyzer(object sender, ProgressBarEventArgs e)
        {
            if (e.Progress < 0 || e.Progress > 100)
            {
                throw new ArgumentException("Progress is too large or too low.");
            }
            if (ProgressChangedInClusteringAnalyzer != null)
                ProgressChangedInClusteringAnalyzer(this, e);
        }


        /// <summary>
        /// Removing before adding means that calling this twice for the same object still leaves a
        /// single subscription.
        /// </summary>
        private void connectToAbortedEvent(IAbortable o)
        {
            aborted -= o.abort;
            aborted += o.abort;
        }



        public void abort()
        {
            isAborted = true;
            OnAborted(this, EventArgs.Empty);
        }

        private void OnAborted(object sender, EventArgs e)
        {
            if (aborted != null)
                aborted(this, e);
        }




        /// <summary>
        /// Times the creation of the whole-UniProt protein map file, writes the resulting path and
        /// the elapsed hours, minutes and seconds to the console, and returns the path.
        /// </summary>
        public string PrepareProteinMapForWholeUniProt(string goaFile_ForWholeUniProt)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            MapCreator_NonUniqueProteinCounts mapCreator = new MapCreator_NonUniqueProteinCounts();
            string filepath = mapCreator.CreateProteinMapAndStoreInFile(goaFile_ForWholeUniProt);
            stopWatch.Stop();

            TimeSpan ts = stopWatch.Elapsed;
            Console.WriteLine(String.Format("Precalculation completed. File written to: {0}, Time taken: {1}h {2}min {3}sec.",
                                              filepath, ts.Hours, ts.Minutes, ts.Seconds));

            return filepath;
        }


        public List<ClusterRepresentativeReportEntry> ClusterGOTerms(
            string proteinAnnotationCountMapFile_wholeUniProt,
           double similarityCutoff,
           List<Tuple<string, double>> userInputGOTerms,
           GeneOntology goGraph,
           ManagedGeneAnnotationFile[] userGOAFiles)
        {
            // The flag is tested only here; an abort during the run reaches the components through
            // the aborted event instead.
            if (!this.isAborted)
            {
                GODataPreparer_Clustering goDataPreparer = new GODataPreparer_Clustering();
                manageCancellation(goDataPreparer);

                goDataPreparer.ProgressChanged -= OnProgressChangedInClusteringAnalyzer;
                goDataPreparer.ProgressChanged += OnProgressChangedInClusteringAnalyzer;

                // Progress starts at 1; after the preparer returns, the counter carries its
                // advanced value into the clusterer.
                int currentProgress = 1;
                OnProgressChangedInClusteringAnalyzer(this, new ProgressBarEventArgs(currentProgress));
                Dictionary<string, GOTermWithExtraInfo_Clustering> goTermsWithExtraInfo = goDataPreparer.PrepareGODataForClustering_APICompatible(goGraph, userInputGOTerms, ref currentProgress);
                
                SemanticSimilarityClusterer_Clustering similarityClusterer = new SemanticSimilarityClusterer_Clustering(new MapCreator_NonUniqueProteinCounts(goGraph, userGOAFiles, proteinAnnotationCountMapFile_wholeUniProt), similarityCutoff);
                manageCancellation(similarityClusterer);
                similarityClusterer.ProgressChangedInClusterer -= OnProgressChangedInClusteringAnalyzer;
                similarityClusterer.ProgressChangedInClusterer += OnProgressChangedInClusteringAnalyzer;

                List<GOTermWithExtraInfo_Clustering> goTermsClustered = similarityClusterer.ClusterGOTerms(goTermsWithExtraInfo, currentProgress);

                List<ClusterRepresentativeReportEntry> clusterRepresentativeReportEntries = new List<ClusterRepresentativeReportEntry>();
                // One report entry per clustered term, in the order the clusterer returned them.
                foreach(GOTermWithExtraInfo_Clustering go in goTermsClustered)
                {
                    ClusterRepresentativeReportEntry clusterRepResult = new ClusterRepresentativeReportEntry(go);
                    clusterRepresentativeReportEntries.Add(clusterRepResult);
                }

                return clusterRepresentativeReportEntries;
            }//End if not aborted
            else
            {
                return new List<ClusterRepresentativeReportEntry>();
            }

        }

        /// <summary>
        /// A component created after abort was already raised would miss the event, so it is
        /// aborted directly before being subscribed.
        /// </summary>
        private void manageCancellation(IAbortable o)
        {
            if (isAborted)
                o.abort();
            connectToAbortedEvent(o);
        }

    }
}
