/*
 * Builds the clusterer's input: a map from GO ID to a GOTermWithExtraInfo_Clustering holding the
 * term and the user's p-value. PrepareGODataForClustering_APICompatible runs its steps in a fixed
 * order through shared properties. It loads all terms from the graph into
 * AllGOTermsInGeneOntology, removes obsolete ones there, wraps each user ID still found into
 * GOTermsWithExtraInfo, and finally prints a notice if the count is large. Because removal comes
 * before lookup, user IDs that are obsolete or absent from the graph are dropped without error.
 * After each step it reports progress by incrementing the caller's counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProteomicsTools.TransferObjects.GOManager;
using ProteomicsTools.TransferObjects.Interfaces;
using System.Text.RegularExpressions;

namespace ProteomicsTools.GOClustering
{
    public class GODataPreparer_Clustering: IAbortable
    {


        #region GODataPreparer properties

        /// <summary>
        /// Set by either abort overload and checked only when preparation starts.
        /// </summary>
        private bool isAborted;

        public GeneOntology GeneOntology { get; set; }
        public Dictionary<string, GOTerm> AllGOTermsInGeneOntology { get; set; }
        private HashSet<string> ProteinIDs { get; set; }
        public Dictionary<string, List<IGeneAnnotation>> Annotations { get; set; }
        public HashSet<GOTerm> GOTermsForClustering { get; set; }
        public Dictionary<string, GOTermWithExtraInfo_Clustering> GOTermsWithExtraInfo { get; set; }


        public string GeneOntologyFile { get; set; }
   
        public string UserGOTermsFile { get; set; }

        public GODataPreparer_Clustering()
        {
            GeneOntology = null;
            AllGOTermsInGeneOntology = new Dictionary<string, GOTerm>();
            Annotations = new Dictionary<string, List<IGeneAnnotation>>();
            GOTermsWithExtraInfo = new Dictionary<string, GOTermWithExtraInfo_Clustering>();

        }

        #endregion


        #region EventMethods

        public event ProgressBarEventHandler ProgressChanged;
        public delegate void ProgressBarEventHandler(object sender, ProgressBarEventArgs e);

        protected virtual void OnProgressChanged(object sender, ProgressBarEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, e);
        }



        #endregion

        #region IAbortable methods

        /// <summary>
        /// The signature matches EventHandler, so the analyzer can subscribe it to its aborted
        /// event; the parameterless overload does the same for direct calls.
        /// </summary>
        public void abort(object sender, EventArgs e)
        {
            isAborted = true;
        }

        public void abort()
        {
            isAborted = true;
        }
  
        #endregion



        public Dictionary<string, GOTermWithExtraInfo_Clustering> PrepareGODataForClustering_APICompatible(ProteomicsTools.TransferObjects.GOManager.GeneOntology goGraph, 
            List<Tuple<string,double>> userInputGOTerms,
          ref int currentProgress)
        {
            if (!this.isAborted)
            {
                GetGOTermsFromGOGraph_APICompatible(goGraph);
                // Each step bumps the caller's counter by one, so the four steps advance it from 1
                // to 5.
                OnProgressChanged(this, new ProgressBarEventArgs(++currentProgress));
                // Must run before CreateGOTermsWithExtraInfo_APICompatible, since that step looks
                // terms up in the collection pruned here.
                RemoveObsoleteGOTerms();
                OnProgressChanged(this, new ProgressBarEventArgs(++currentProgress));

                CreateGOTermsWithExtraInfo_APICompatible(userInputGOTerms);

                OnProgressChanged(this, new ProgressBarEventArgs(++currentProgress));
                // The limit only controls a console notice; it does not cap or reject input.
                CheckIfTooManyInputGOTerms(2000);
                OnProgressChanged(this, new ProgressBarEventArgs(++currentProgress));


                return GOTermsWithExtraInfo;

            }//End if is not aborted
            else
            {
                return new Dictionary<string, GOTermWithExtraInfo_Clustering>();
            }
        }

        /// <summary>
        /// IDs are gathered first and removed in a second loop because removing from a Dictionary
        /// while enumerating it throws InvalidOperationException.
        /// </summary>
        internal void RemoveObsoleteGOTerms()
        {

            List<string> goIDsToBeRemovedFromCollection = new List<string>();
            //Compile a list of GO terms that are obsolete
            foreach (KeyValuePair<string, GOTerm> goIDToGOTermKVPair in AllGOTermsInGeneOntology)
            {
                string goID = goIDToGOTermKVPair.Key;
                GOTerm goTerm = goIDToGOTermKVPair.Value;


                if (GOTermIsObsolete(goTerm))
                {
                    goIDsToBeRemovedFromCollection.Add(goID);
                }
            }

            //Remove all obsolete GO terms from the all terms collection
            foreach (string goID in goIDsToBeRemovedFromCollection)
            {
                AllGOTermsInGeneOntology.Remove(goID);
            }

            // Re-scans the remaining terms with the flag and name tests and throws if any term
            // still matches.
            if (ContainsObsoleteGOTerms())
            {
                throw new Exception("Term is obsolete but not marked as such");
            }


        }


        /// <summary>
        /// A term counts as obsolete if it is flagged or if its name contains "obsolete".
        /// </summary>
        public static bool GOTermIsObsolete(GOTerm goTerm)
        {
            return goTerm.IsObsolete || GONameContainsObsoleteString(goTerm);
        }


        public static bool GONameContainsObsoleteString(GOTerm goTerm)
        {
            // Unanchored and case-sensitive: "obsolete protein binding" matches, but a name
            // containing only "Obsolete" would not.
            var regexObsolete = new Regex("obsolete");
            return regexObsolete.IsMatch(goTerm.Name);
        }



        internal bool ContainsObsoleteGOTerms()
        {

            foreach (KeyValuePair<string, GOTerm> goIDToGOTermKVPair in AllGOTermsInGeneOntology)
            {
                string goID = goIDToGOTermKVPair.Key;
                GOTerm goTerm = goIDToGOTermKVPair.Value;

                if (goTerm.IsObsolete)
                {
                    return true;
                }

                var regexObsolete = new Regex("obsolete");
                if (regexObsolete.IsMatch(goTerm.Name))
                {
                    return true;
                }

            }

            return false;
        }

        internal void CheckIfTooManyInputGOTerms(int maxNoOfGOTermsToBeClustered)
        {
            //List that shold be used: GOTermsWithExtraInfo
            int GOTermsToBeClustered = GOTermsWithExtraInfo.Count;
            // Prints when the count exceeds the limit, e.g. 2001 entries with a limit of 2000;
            // exactly 2000 prints nothing.
            if (maxNoOfGOTermsToBeClustered < GOTermsToBeClustered)
            {
                Console.WriteLine("Many GO terms to be clustered. Calculation will take several minutes.");
            }
        }

        /// <summary>
        /// Entries accumulate in GOTermsWithExtraInfo. An ID seen twice is overwritten, so its
        /// later p-value wins, and an ID missing from the pruned collection is skipped.
        /// </summary>
        internal void CreateGOTermsWithExtraInfo_APICompatible(List<Tuple<string,double>> userInputGOTerms)
        {
            foreach (Tuple<string,double> idPValue in userInputGOTerms)
            {
                string goID = idPValue.Item1;
                double pValue = idPValue.Item2;
                GOTerm goTerm;

                if (AllGOTermsInGeneOntology.TryGetValue(goID, out goTerm))
                {
                    GOTermsWithExtraInfo[goID] = new GOTermWithExtraInfo_Clustering(goTerm);
                    GOTermsWithExtraInfo[goID].Pvalue = pValue;
                }

            }
        }

        /// <summary>
        /// Changes the caller's list and requires GeneOntology to be set, since each ID is looked
        /// up through it. Matches are collected first and removed afterwards because a List cannot
        /// be changed while it is being enumerated.
        /// </summary>
        internal void RemoveObsoleteGOTermsFromUserInput(List<Tuple<string,double>> userInputGOTerms)
        {
            List<Tuple<string, double>> removeObsolete = new List<Tuple<string, double>>();

            foreach (Tuple<string,double> idPValue in userInputGOTerms)
            {
                string goID = idPValue.Item1;
                if (GOTermIsObsolete(GeneOntology.getTermById(goID)))
                {
                    removeObsolete.Add(idPValue);
                }
            }

            foreach (Tuple<string, double> idPValue in removeObsolete)
            {
                userInputGOTerms.Remove(idPValue);
            }
        }

        internal void GetGOTermsFromGOFile()
        {
            string GOFilepath = GeneOntologyFile;
            // Replaces the graph and the term collection with ones loaded from the path in
            // GeneOntologyFile.
            GeneOntology = new GeneOntology(GOFilepath, false);

            AllGOTermsInGeneOntology = GeneOntology.getAllTerms();
        }

        internal void GetGOTermsFromGOGraph_APICompatible(ProteomicsTools.TransferObjects.GOManager.GeneOntology goGraph)
        {
            GeneOntology = goGraph;
            AllGOTermsInGeneOntology = GeneOntology.getAllTerms();
        }

        /// <summary>
        /// True only when the is_a parent collection is non-null and non-empty.
        /// </summary>
        public static bool HasParents(GOTerm g)
        {
            return g.getParents_IsA() != null && g.getParents_IsA().Count != 0;
        }
    }


}
