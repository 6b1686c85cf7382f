/*
 * Builds one result record per GO term that the candidates of one comparison are annotated with,
 * and ignores background terms that no candidate carries. CreateEnrichmentResults creates the keys
 * of EnrichmentResults from Candidates. The two counting overrides walk those keys, so they find
 * nothing to fill unless it has run first. Each candidate term must also be a key of GOTerms and
 * of Background, otherwise the dictionary indexers throw KeyNotFoundException.
 */
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;
using System.Collections.Generic;

namespace ProteomicsTools.GOEnrichment.Process
{
    class GOEnrichmentChecker_OnlyCandidateTerms : GOEnrichmentCheckerAbstract
    {
        public GOEnrichmentChecker_OnlyCandidateTerms(int comparisonNo, string comparisonName, Dictionary<string, HashSet<string>> candidates, Dictionary<string, HashSet<string>> background, GeneOntology goGraph) : base(comparisonNo, comparisonName, candidates, background, goGraph)
        {
        }

        #region Create results
        protected override void CreateEnrichmentResults()
        {
            // The namespace is read once, and every record built in this pass is tagged with it.
            GONamespace currentGONamespace = this.GetCurrentNameSpace();

            foreach (KeyValuePair<string, HashSet<string>> candidates in Candidates)
            {
                string goTermID = candidates.Key;
                string goTermName = this.GOTerms[goTermID].Name;

                EnrichmentResults[goTermID] = new GOTermResults(ComparisonNo, ComparisonName, goTermID, goTermName, currentGONamespace);
            }
        }
        #endregion

        #region Calculate basic values
        protected override void CountCandidateProteinsForEachGOTerm()
        {
            foreach (string goTermID in EnrichmentResults.Keys)
            {
                // This is the number of distinct candidate proteins annotated with the term,
                // because Candidates maps each term to a set.
                EnrichmentResults[goTermID].ProteinCountInCandidates = Candidates[goTermID].Count;
            }
        }

        protected override void CalculateProbabilityForGOTermInBG()
        {
            foreach (KeyValuePair<string, GOTermResults> results in EnrichmentResults)
            {
                string goTermID = results.Key;

                // The cast keeps this from being integer division. For example, 40 annotated
                // background proteins out of 2000 gives 0.02, where integer division would give 0.
                double probForGOTerm = Background[goTermID].Count / (double)TotalNoOfBackgroundProteins;

                EnrichmentResults[goTermID].ProbabilityInBGProteome = probForGOTerm;
            }
        }
        #endregion
    }
}
