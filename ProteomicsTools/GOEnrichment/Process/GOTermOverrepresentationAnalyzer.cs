/*
 * Runs GO term over- and underrepresentation tests for one or more comparisons, each a named set
 * of candidate proteins, against one background protein set. AnalyzeGOTermOverrepresentation is
 * the entry point. It creates DataPreparer, maps the background to GO terms once for each of the
 * three namespaces, and maps every comparison's candidates to terms. Then, for each comparison and
 * each namespace, it runs a checker chosen by Mode and concatenates all returned report entries
 * into one list. The internal methods read DataPreparer, Background and CandidatesAllComparisons,
 * so they only work after the entry point has set those fields.
 */
using ProteomicsTools.GOEnrichment.DataPreparer;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;
using System.Collections.Generic;

namespace ProteomicsTools.GOEnrichment.Process
{
    public class GOTermOverrepresentationAnalyzer
    {
        private Dictionary<string, HashSet<string>> CandidateProteinIDs { get; set; }
        private HashSet<string> BackgroundProteinIDs { get; set; }
        private ManagedGeneAnnotationFile[] GoAnnotations { get; set; }
        private GeneOntology GoGraph { get; set; }

        private AnalysisMode Mode { get; set; }

        public GODataPreparer_ForEnrichment DataPreparer { get; set; }

        /// <summary>
        /// Maps each comparison name to that comparison's candidate proteins grouped by GO term, as
        /// returned by the preparer.
        /// </summary>
        private Dictionary<string, Dictionary<string, HashSet<string>>> CandidatesAllComparisons { get; set; }
        /// <summary>
        /// Maps each of the three namespaces to its background GO terms, each with its annotated
        /// proteins.
        /// </summary>
        private Dictionary<GONamespace, Dictionary<string, HashSet<string>>> Background { get; set; }

        #region ConstructorAndDestructor
        /// <summary>
        /// Leaves every field null, so the inputs have to be supplied some other way before an
        /// analysis can run.
        /// </summary>
        public GOTermOverrepresentationAnalyzer()
        {
        }

        public GOTermOverrepresentationAnalyzer(Dictionary<string, HashSet<string>> candidateProteins_severalComparisons
                                            , HashSet<string> backgroundProteins
                                            , ManagedGeneAnnotationFile[] goAnnotations
                                            , GeneOntology goGraph
                                            , AnalysisMode mode = AnalysisMode.AnalyzeAllBackgroundGOTerms)
        {
            // These are the caller's own dictionary and set, not copies, and Clear empties them.
            this.CandidateProteinIDs = candidateProteins_severalComparisons; // Candidates taken from one result (a LC-MS run) or different results (several LC-MS runs)
            this.BackgroundProteinIDs = backgroundProteins;

            this.GoAnnotations = goAnnotations;
            this.GoGraph = goGraph;
            this.Mode = mode;
        }

        public void Clear()
        {
            if(CandidateProteinIDs != null)
            {
                // Calling Clear empties the caller's collection as well, because the constructor
                // stored the passed reference, so the caller loses those protein IDs too.
                CandidateProteinIDs.Clear();
                CandidateProteinIDs = null;
            }

            if(BackgroundProteinIDs != null)
            {
                BackgroundProteinIDs.Clear();
                BackgroundProteinIDs = null;
            }

            GoAnnotations = null;
            GoGraph = null;
        }
        #endregion


        public List<GOReportEntry> AnalyzeGOTermOverrepresentation()
        {
            //prepare data
            DataPreparer = new GODataPreparer_ForEnrichment(CandidateProteinIDs, BackgroundProteinIDs
                , GoAnnotations, GoGraph);

            // If the background has no proteins, or none of them is annotated, an empty list comes
            // back. In that case Background and CandidatesAllComparisons keep whatever they held
            // before.
            if (DataPreparer.NoBackgroundProteins || DataPreparer.NoAnnotatedBackgroundProteins)
                return new List<GOReportEntry>();

            Background = GetBackground();
            CandidatesAllComparisons = DataPreparer.GetCandidatesForAllComparisons();

            List<GOReportEntry> results = AnalyzeAllComparisons();

            return results;
        }

        internal Dictionary<GONamespace, Dictionary<string, HashSet<string>>> GetBackground()
        {
            Dictionary<GONamespace, Dictionary<string, HashSet<string>>> background = new Dictionary<GONamespace, Dictionary<string, HashSet<string>>>()
            {
                { GONamespace.biological_process, DataPreparer.GetBackgroundGOTermsFor1Ontology(GONamespace.biological_process) },
                { GONamespace.cellular_component, DataPreparer.GetBackgroundGOTermsFor1Ontology(GONamespace.cellular_component) },
                { GONamespace.molecular_function, DataPreparer.GetBackgroundGOTermsFor1Ontology(GONamespace.molecular_function) }
            };

            return background;
        }

        internal List<GOReportEntry> AnalyzeAllComparisons()
        {
            List<GOReportEntry> resultsAllComparisons_AllOntol = new List<GOReportEntry>();

            // Comparison numbers are taken from the raw input keys. Every comparison name the
            // preparer returns must be one of them, or the lookup below throws.
            Dictionary<string, int> comparisonNumbers = CreateComparisonNumbers(CandidateProteinIDs);

            // Entries are appended in the preparer's comparison order, and the number attached to
            // each comes from the input dictionary's order.
            foreach (KeyValuePair<string, Dictionary<string, HashSet<string>>> candidates_1Comparison in CandidatesAllComparisons) 
            {
                int comparisonNo = comparisonNumbers[candidates_1Comparison.Key];

                Analyze1Comparison(comparisonNo, candidates_1Comparison, resultsAllComparisons_AllOntol);
            }

            return resultsAllComparisons_AllOntol;
        }

        internal Dictionary<string, int> CreateComparisonNumbers(Dictionary<string, HashSet<string>> candidateProteinIDs)
        {
            Dictionary<string, int> comparisonNoDict = new Dictionary<string, int>();

            int comparisonNo = 1;
            // Numbers run from 1 in the dictionary's enumeration order. For example, keys "A" and
            // "B" become A = 1 and B = 2.
            foreach (string comparisonName in candidateProteinIDs.Keys)
            {
                comparisonNoDict[comparisonName] = comparisonNo;
                comparisonNo++;
            }

            return comparisonNoDict;
        }

        internal void Analyze1Comparison(int comparisonNo, KeyValuePair<string, Dictionary<string, HashSet<string>>> comparison,
            List<GOReportEntry> resultsAllComparisons_AllOntol)
        {
            string comparisonName = comparison.Key;
            Dictionary<string, HashSet<string>> candidates1Comparison = comparison.Value;

            List<GOReportEntry> resultsProcess = Analyze1Ontology(comparisonNo, comparisonName, candidates1Comparison, GONamespace.biological_process);
            List<GOReportEntry> resultsComponent = Analyze1Ontology(comparisonNo, comparisonName, candidates1Comparison, GONamespace.cellular_component);
            List<GOReportEntry> resultsFunction = Analyze1Ontology(comparisonNo, comparisonName, candidates1Comparison, GONamespace.molecular_function);

            // For each comparison the output order is biological process, then cellular component,
            // then molecular function.
            List<GOReportEntry> allChecks = MergeResultsOfAll3Ontologies(resultsProcess, resultsComponent, resultsFunction);

            resultsAllComparisons_AllOntol.AddRange(allChecks);
        }

        private List<GOReportEntry> Analyze1Ontology(int comparisonNo, string comparisonName, Dictionary<string, HashSet<string>> candidates1Comparison, GONamespace ontology)
        {
            Dictionary<string, HashSet<string>> candidates = DataPreparer.GetCandidateGOTermsFor1Ontology(candidates1Comparison, ontology);

            List<GOReportEntry> results;

            // This lookup cannot miss, because GetBackground always adds all three namespaces.
            Dictionary<string, HashSet<string>> background = Background[ontology];

            // No checker is built when either side is empty, and that namespace then adds nothing
            // to the report.
            if (candidates.Count == 0 || background.Count == 0)
                results = new List<GOReportEntry>();
            else
                results = GetEnrichmentChecker(Mode, comparisonNo, comparisonName, candidates, background, GoGraph).TestGOTermsForOverOrUnderrepresentation();

            return results;
        }

        internal GOEnrichmentCheckerAbstract GetEnrichmentChecker(AnalysisMode mode, int comparisonNo, string comparisonName, Dictionary<string, HashSet<string>> candidates, Dictionary<string, HashSet<string>> background, GeneOntology goGraph)
        {
            GOEnrichmentCheckerAbstract enrichmentChecker;

            switch(mode)
            {
                case AnalysisMode.AnalyzeAllBackgroundGOTerms:
                    enrichmentChecker = new GOEnrichmentChecker_AllBackgroundTerms
                        (comparisonNo, comparisonName, candidates, background, goGraph);
                    break;
                case AnalysisMode.AnalyzeOnlyCandiateGOTerms:
                    enrichmentChecker = new GOEnrichmentChecker_OnlyCandidateTerms
                        (comparisonNo, comparisonName, candidates, background, goGraph);
                    break;
                // Any mode not listed above falls back to testing all background terms, the same
                // as the constructor's default mode.
                default:
                    enrichmentChecker = new GOEnrichmentChecker_AllBackgroundTerms
                        (comparisonNo, comparisonName, candidates, background, goGraph);
                    break;
            }

            return enrichmentChecker;
        }

        private List<GOReportEntry> MergeResultsOfAll3Ontologies(List<GOReportEntry> resultsProcess, List<GOReportEntry> resultsComponent, List<GOReportEntry> resultsFunction)
        {
            List<GOReportEntry> allChecks = new List<GOReportEntry>();
            allChecks.AddRange(resultsProcess);
            allChecks.AddRange(resultsComponent);
            allChecks.AddRange(resultsFunction);

            return allChecks;
        }
    }
}
