/*
 * Names the four outcomes a mapping check can report.
 */
namespace GuiTemplates.RemapMissingItems
{
    public enum MappingResult { VALID, FILE_NOT_FOUND, NOT_HTRMS, INCOMPATIBLE_RUN }
}
