using System.Collections.Generic;
using ProteomicsTools.GOManager;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;
using ProteomicsTools.TransferObjects.Interfaces;

namespace ProteomicsTools.GOEnrichment.DataPreparer
{
    /// <summary>
    /// Resolves the background and candidate accessions to GO terms through an
    /// OntologyAnnotationProvider, so every GO id handed out is a term of the ontology. Only direct
    /// annotations count; they are not passed on to is_a ancestors. Candidates are taken only where
    /// they are also background proteins, so each candidate pair of term and protein is a
    /// background pair too.
    /// </summary>
    public class GODataPreparer_ForEnrichment
    {
        private Dictionary<string, HashSet<string>> candidatesPerComparison;
        private Dictionary<string, List<GOTerm>> termsPerBackgroundProtein = new Dictionary<string, List<GOTerm>>();
        private Dictionary<GONamespace, Dictionary<string, HashSet<string>>> backgroundPerNamespace = new Dictionary<GONamespace, Dictionary<string, HashSet<string>>>();

        public bool NoBackgroundProteins { get; private set; }
        public bool NoAnnotatedBackgroundProteins { get; private set; }

        public GODataPreparer_ForEnrichment(Dictionary<string, HashSet<string>> candidatesPerComparison, HashSet<string> background,
            ManagedGeneAnnotationFile[] goAnnotations, GeneOntology goGraph)
        {
            this.candidatesPerComparison = candidatesPerComparison;
            NoBackgroundProteins = background == null || background.Count == 0;
            if (!NoBackgroundProteins)
            {
                OntologyAnnotationProvider provider = new OntologyAnnotationProvider(goGraph, goAnnotations);
                foreach (string accession in background)
                {
                    List<GOTerm> terms = new List<GOTerm>();
                    foreach (IGeneAnnotation annotation in provider.getAnnotation(accession, null))
                    {
                        GOTerm term = annotation.getGOTerm();
                        if (term != null && IsAnalyzedNamespace(term.NameSpace))
                        {
                            terms.Add(term);
                            AddPair(backgroundPerNamespace, term, accession);
                        }
                    }
                    if (terms.Count > 0)
                    {
                        termsPerBackgroundProtein[accession] = terms;
                    }
                }
            }
            NoAnnotatedBackgroundProteins = termsPerBackgroundProtein.Count == 0;
        }

        /// <summary>
        /// GO id to the background proteins annotated with it, for the terms of one namespace.
        /// </summary>
        public Dictionary<string, HashSet<string>> GetBackgroundGOTermsFor1Ontology(GONamespace ontology)
        {
            Dictionary<string, HashSet<string>> terms;
            if (!backgroundPerNamespace.TryGetValue(ontology, out terms))
            {
                terms = new Dictionary<string, HashSet<string>>();
            }
            return terms;
        }

        /// <summary>
        /// Per comparison name: GO id to candidate proteins, all namespaces together; every
        /// comparison of the input is kept, an unannotated one with an empty map.
        /// </summary>
        public Dictionary<string, Dictionary<string, HashSet<string>>> GetCandidatesForAllComparisons()
        {
            Dictionary<string, Dictionary<string, HashSet<string>>> result = new Dictionary<string, Dictionary<string, HashSet<string>>>();
            foreach (KeyValuePair<string, HashSet<string>> comparison in candidatesPerComparison)
            {
                Dictionary<string, HashSet<string>> termsOfComparison = new Dictionary<string, HashSet<string>>();
                foreach (string accession in comparison.Value)
                {
                    List<GOTerm> terms;
                    if (termsPerBackgroundProtein.TryGetValue(accession, out terms))
                    {
                        foreach (GOTerm term in terms)
                        {
                            AddPair(termsOfComparison, term.Id, accession);
                        }
                    }
                }
                result[comparison.Key] = termsOfComparison;
            }
            return result;
        }

        /// <summary>
        /// The part of one comparison's map (from GetCandidatesForAllComparisons) whose terms
        /// belong to the namespace.
        /// </summary>
        public Dictionary<string, HashSet<string>> GetCandidateGOTermsFor1Ontology(Dictionary<string, HashSet<string>> candidates1Comparison, GONamespace ontology)
        {
            Dictionary<string, HashSet<string>> background = GetBackgroundGOTermsFor1Ontology(ontology);
            Dictionary<string, HashSet<string>> result = new Dictionary<string, HashSet<string>>();
            foreach (KeyValuePair<string, HashSet<string>> term in candidates1Comparison)
            {
                if (background.ContainsKey(term.Key))
                {
                    result[term.Key] = term.Value;
                }
            }
            return result;
        }

        private static bool IsAnalyzedNamespace(GONamespace ns)
        {
            return ns == GONamespace.biological_process || ns == GONamespace.cellular_component || ns == GONamespace.molecular_function;
        }

        private static void AddPair(Dictionary<GONamespace, Dictionary<string, HashSet<string>>> map, GOTerm term, string accession)
        {
            Dictionary<string, HashSet<string>> terms;
            if (!map.TryGetValue(term.NameSpace, out terms))
            {
                terms = new Dictionary<string, HashSet<string>>();
                map[term.NameSpace] = terms;
            }
            AddPair(terms, term.Id, accession);
        }

        private static void AddPair(Dictionary<string, HashSet<string>> map, string goID, string accession)
        {
            HashSet<string> accessions;
            if (!map.TryGetValue(goID, out accessions))
            {
                accessions = new HashSet<string>();
                map[goID] = accessions;
            }
            accessions.Add(accession);
        }
    }
}
