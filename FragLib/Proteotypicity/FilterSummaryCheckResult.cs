/*
 * Counts distinct values as peptides are reported: the peptide strings, optionally the protein
 * sequences, and, per selected annotation, the non-empty annotation values. setTypesForHeader must
 * run first, because only annotations registered there are counted. Close then turns the hash-set
 * sizes into a PtpFilterSummary, and FilterSummary stays null until Close has run. Open,
 * AddPeptideNotInDigest and writeSummary do nothing here.
 */
using System;
using System.Collections.Generic;

namespace FragLib.Proteotypicity
{
    public class FilterSummaryCheckResult : IPtpCheckResult
    {
        private PtpFilterSummary _summary = null;
        /// <summary>
        /// Maps each annotation name to the set of distinct values seen for it. The set sizes
        /// become the per-annotation counts.
        /// </summary>
        Dictionary<string, HashSet<string>> counts = new Dictionary<string, HashSet<string>>();
        HashSet<string> uqPeps = new HashSet<string>();
        HashSet<string> uqSeqs = new HashSet<string>();

        bool keepProteinSequences = false;


        public PtpFilterSummary FilterSummary
        {
            get
            {
                return _summary;
            }
        }

        public FilterSummaryCheckResult(bool keepSequences)
        {
            keepProteinSequences = keepSequences;
        }

        public void setTypesForHeader(IEnumerable<string> annotationsToKeep)
        {
            // Calling this again discards every value collected so far for the previous annotation
            // list.
            counts.Clear();
            foreach (var annotation in annotationsToKeep)
            {
                counts.Add(annotation, new HashSet<string>());
            }
        }
        
        public void Open(string linePrefix = "")
        {}

        public void AddPeptideNotInDigest(string peptide, string linePrefix = "")
        {}

        public void AddPeptideInDigest(string qryPepSeq, Dictionary<string, List<string>> annotationSet,  List<string> protSequences, string linePrefix = "")
        {
            foreach (string annotation in counts.Keys)
            {
                List<string> values = null;
                if (annotationSet.TryGetValue(annotation, out values))
                {
                    foreach (var val in values)
                    {
                        // Empty strings are not counted as values.
                        if (val.Length > 0)
                            counts[annotation].Add(string.Intern(val));
                    }
                }
            }
            uqPeps.Add(string.Intern(qryPepSeq));

            // When sequences are not kept, UniqueSequences ends up as 0.
            if (keepProteinSequences)
            {
                foreach (string seq in protSequences)
                {
                    uqSeqs.Add(string.Intern(seq));
                }
            }
        }
        
        public void writeSummary(string summaryFilePath)
        {}

        public void Close()
        {
            // Each call builds a fresh summary from the current set sizes. For example, 3 distinct
            // peptides and 5 distinct values for one annotation give UniquePeptides 3 and that
            // annotation 5.
            _summary = new PtpFilterSummary();
            _summary.UniquePeptides = uqPeps.Count;
            _summary.UniqueSequences = uqSeqs.Count;
            foreach (var annotationResult in counts)
            {
                _summary.AddAnnotationValue(annotationResult.Key, annotationResult.Value.Count);
            }
        }
    }
}
