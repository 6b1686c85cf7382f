/*
 * Declares a peptide check report: header types, opening and closing, one entry per query peptide
 * found or not found in the digest, and a summary file.
 */
using System.Collections.Generic;

namespace FragLib.Proteotypicity
{
    public interface IPtpCheckResult
    {
        void setTypesForHeader(IEnumerable<string> types);
        void Open(string linePrefix = "");
        void AddPeptideNotInDigest(string peptide, string linePrefix = "");
        void AddPeptideInDigest(string qryPepSeq, Dictionary<string, List<string>> annotationSet, List<string> protSequences, string linePrefix = "");
        void writeSummary(string summaryFilePath);
        void Close();
    }
}
