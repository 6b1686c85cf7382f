/*
 * Implements the three hooks of the enrichment checker so that every GO term present in the
 * background is tested. Candidate counts come from the candidate map, and the background
 * probability is the term's share of the distinct background proteins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProteomicsTools.TransferObjects.GOManager;
using ProteomicsTools.TransferObjects;

namespace ProteomicsTools.GOEnrichment.Process
{
    class GOEnrichmentChecker_AllBackgroundTerms : GOEnrichmentCheckerAbstract
    {
        public GOEnrichmentChecker_AllBackgroundTerms(
            int comparisonNo,
            string comparisonName,
            Dictionary<string, HashSet<string>> candidates,
            Dictionary<string, HashSet<string>> background,
            GeneOntology goGraph) : base(comparisonNo, comparisonName, candidates, background, goGraph)
        {

        }

        public GOEnrichmentChecker_AllBackgroundTerms() : base()
        { }

        /// <summary>
        /// Creates one result per Background GO ID, so candidate-only terms are never tested; all
        /// results share the namespace taken from the first candidate.
        /// </summary>
        protected override void CreateEnrichmentResults()
        {
            GONamespace currentNamespace = GetCurrentNameSpace();

            foreach (KeyValuePair<string, HashSet<string>> entryBG in Background)
            {
                string GOID = entryBG.Key;
                // Throws KeyNotFoundException if a background GO ID is not in the ontology's term
                // dictionary.
                string GOTermName = this.GOTerms[GOID].Name;

                this.EnrichmentResults[GOID] = new GOTermResults(ComparisonNo, ComparisonName, GOID, GOTermName, currentNamespace);
            }
        }

        protected override void CountCandidateProteinsForEachGOTerm()
        {
            foreach (String GOID in EnrichmentResults.Keys)
            {
                HashSet<String> candidateProteinsAssociatedWithGOTerm;
                if (Candidates.TryGetValue(GOID, out candidateProteinsAssociatedWithGOTerm))
                {
                    EnrichmentResults[GOID].ProteinCountInCandidates = candidateProteinsAssociatedWithGOTerm.Count();
                }
                else
                {
                    // A background term with no candidate proteins is still tested, with an
                    // observed count of 0.
                    EnrichmentResults[GOID].ProteinCountInCandidates = 0; // GO terms in Background that are not in candidates
                }
            }
        }

        protected override void CalculateProbabilityForGOTermInBG()
        {
            //Background gets used in calling method, don't change the HashsetCount
            foreach (KeyValuePair<string, HashSet<string>> bgEntry in Background)
            {
                string GOID = bgEntry.Key;
                int numberOfProteinsAssociatedWithThisGOTerm = bgEntry.Value.Count;
                // Example: 50 annotated proteins out of 2000 distinct background proteins gives P
                // = 0.025. The cast forces floating division.
                double P = numberOfProteinsAssociatedWithThisGOTerm / (double)TotalNoOfBackgroundProteins;
                EnrichmentResults[GOID].ProbabilityInBGProteome = P;
            }
        }

    }
}
