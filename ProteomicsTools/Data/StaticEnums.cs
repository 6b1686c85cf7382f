/*
 * Declares shared enums: assay kinds, manual fragment exclusion state, ion polarity, confidence
 * levels, row selection choices with display texts, and search engines.
 */
using EnvironmentVariables;

namespace ProteomicsTools.Data
{
    public enum AssayTypes
    {
        iRT_Kit,
        HRM_Kit,
        Panel,
        Lock,
        QC,
        External,
        Spectronaut_Library,
        TT_Kit,
        Raw,
        Unknown,
        // the kit files' names of the first three types
        IRT = iRT_Kit,
        HRM = HRM_Kit,
        /// <summary>
        /// Spectronaut_Library is the seventh member and so has value 6, which makes SC the same
        /// value as Spectronaut_Library.
        /// </summary>
        SC = 6
    }

    public enum ManualFragmentExclusionStatus
    {
        INCLUDE,
        EXCLUDE,
        UNKOWN
    }

    public enum Polarity
    {
        Positive,
        Negative
    }

    public enum ProteomeDiscovererConfidenceLevels
    {
        Low,
        Medium,
        High
    }

    public enum RowSelectionType
    {
        [EnumPropertyDisplayName("Sparse Profiles")] SPARSE,
        [EnumPropertyDisplayName("Full Profiles")] FULL,
        [EnumPropertyDisplayName("Significant Precursors")] SIGNIFICANT
    }

    public enum SearchEngine
    {
        None,
        MaxQuant,
        ProteomeDiscoverer,
        ProteinPilot,
        Pulsar,
        BGSGenericSearchFormat,
        Mascot
    }
}
