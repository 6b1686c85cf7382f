/*
 * Alert outcomes: none, missing or unannotated background or candidate proteins, minor.
 */
namespace ProteomicsTools.GOEnrichment.DataPreparer
{
    public enum AlertSituation { NoAlert, NoBackgroundProteins, NoAnnotatedBackgroundProteins, NoCandidateProteins, NoAnnotatedCandidateProteins, MinorAlerts };
}
