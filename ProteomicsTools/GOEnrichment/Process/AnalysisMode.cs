/*
 * Chooses whether all background GO terms or only candidate terms are analyzed.
 */
namespace ProteomicsTools.GOEnrichment.Process
{
    public enum AnalysisMode { AnalyzeAllBackgroundGOTerms, AnalyzeOnlyCandiateGOTerms }
}
