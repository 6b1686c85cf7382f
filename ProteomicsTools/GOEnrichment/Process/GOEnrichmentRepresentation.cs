/*
 * Signed values: over is 1, under is -1, same is 0, undefined is 2.
 */
namespace ProteomicsTools.GOEnrichment.Process
{
    public enum GOEnrichmentRepresentation { Same = 0, OverRepresentation =1, UnderRepresentation = -1, Undefined =2}
}
