/*
 * Decides for each digested peptide whether it is proteotypic and, if it is, adds one table row of
 * counts keyed by the peptide: how many values each kept annotation has, and optionally how many
 * protein sequences matched. The table is created on the first peptide that passes, so it stays
 * null if none pass. The file, summary and not-in-digest methods do nothing.
 */
using System;
using System.Collections.Generic;

namespace FragLib.Proteotypicity
{
    /// <summary>
    /// Would count annotations per proteotypic peptide into a table.
    /// </summary>
    [Obsolete("Class never used - test before using!")]
    public class CountTablePtpCheckResult : IPtpCheckResult, IDisposable
    {
        PtpTable<int> _ptpTable;
        List<string> _ptpFilterAnnotations;
        List<string> _annotationsToKeep;

        public const string COLUMN_PEP_SEQUENCE = "PeptideSequence";
        public const string COLUMN_PROTEIN_SEQUENCE = "ProteinSequence";


        bool _ptpFilterProteinSequence = false;
        bool _keepProteinSequences = false;


        public CountTablePtpCheckResult(List<string> ptpFilterAnnotations, bool ptpFilterProteinSequence, List<string> annotationsToKeep, bool keepProteinSequences = false)
        {
            // Copies the caller's lists, so later changes to them do not alter filtering or
            // columns; a null list makes AddRange throw.
            _ptpFilterAnnotations = new List<string>();
            _ptpFilterAnnotations.AddRange(ptpFilterAnnotations);

            _annotationsToKeep = new List<string>();
            _annotationsToKeep.AddRange(annotationsToKeep);

            _ptpFilterProteinSequence = ptpFilterProteinSequence;
            _keepProteinSequences = keepProteinSequences;
        }

        public void AddPeptideInDigest(string qryPepSeq, Dictionary<string, List<string>> annotationSet, List<string> protSequences, string linePrefix)
        {
            List<int> counts = new List<int>();

            // With the sequence filter off, proteotypic starts true and only the annotation filters
            // decide.
            bool proteotypic = _ptpFilterProteinSequence ? protSequences.Count == 1 : true;

            // Skips the annotation checks when the sequence filter is on and already failed; for
            // example, two protein sequences give false and no row.
            if (!_ptpFilterProteinSequence || proteotypic)
            {
                foreach (string annotation in _ptpFilterAnnotations)
                {
                    // Each filter annotation must be present, non-null and have exactly one value.
                    proteotypic = proteotypic && annotationSet.ContainsKey(annotation) && annotationSet[annotation] != null && annotationSet[annotation].Count == 1;
                }
            }

            if (proteotypic)
            {
                foreach (string column in _annotationsToKeep)
                {
                    List<string> annots = null;
                    // A kept annotation missing from the set counts as 0; one with values
                    // ["a","b"] counts as 2.
                    if (annotationSet.TryGetValue(column, out annots))
                    {
                        counts.Add(annots.Count);
                    }
                    else
                    {
                        counts.Add(0);
                    }
                }
                // The protein count is appended last, matching the column order that writeHeader
                // builds.
                if (_keepProteinSequences)
                {
                    counts.Add(protSequences.Count);
                }

                // _ptpTable is assigned only in writeHeader, which is called here on first use.
                if (_ptpTable == null)
                {
                    writeHeader(linePrefix);
                }
                _ptpTable.AddRow(qryPepSeq, counts);
            }
        }

        private void writeHeader(string linePrefix = "")
        {
            // The peptides are the table's own Peptides list, so only the count columns are named.
            List<string> columns = new List<string>();
            // Column order must match the order in which AddPeptideInDigest fills the counts list.
            columns.AddRange(_annotationsToKeep);
            if (_keepProteinSequences)
            {
                columns.Add(COLUMN_PROTEIN_SEQUENCE);
            }

            _ptpTable = new PtpTable<int>(columns);
        }

        public void Open(string path)
        {}
        
        public void Close()
        {}

        public void Dispose()
        {
            // Dispose only calls Close, which does nothing here.
            Close();
        }


        public void setDigestOptions(FragLib.Digest.DigestOptions options)
        {}

        public void AddPeptideNotInDigest(string peptide, string linePrefix)
        { }

        public void writeSummary(string summaryFilePath)
        {}

        public void setTypesForHeader(IEnumerable<string> types)
        { }
    }
}
