using EnvironmentVariables;

namespace ProteomicsTools.TransferObjects.SearchEngine.Modification
{
    /// <summary>
    /// Where a modification may sit. The lower-case names are the MaxQuant position values; the
    /// Unimod position names are aliases of the same values, so a Unimod terminal modification is
    /// terminal for ModificationObject too.
    /// </summary>
    public enum ModificationPositionType
    {
        [EnumPropertyDisplayName("Anywhere")] Anywhere = 0,
        [EnumPropertyDisplayName("Anywhere")] anywhere = 0,
        [EnumPropertyDisplayName("Any N-term")] Any_N_term = 1,
        [EnumPropertyDisplayName("Any N-term")] anynterm = 1,
        [EnumPropertyDisplayName("Any C-term")] Any_C_term = 2,
        [EnumPropertyDisplayName("Any C-term")] anycterm = 2,
        [EnumPropertyDisplayName("Not N-term")] notnterm = 3,
        [EnumPropertyDisplayName("Not C-term")] notcterm = 4,
        [EnumPropertyDisplayName("Any term")] anyterm = 5,
        [EnumPropertyDisplayName("Not term")] notterm = 6,
        [EnumPropertyDisplayName("Protein N-term")] Protein_N_term = 7,
        [EnumPropertyDisplayName("Protein N-term")] proteinnterm = 7,
        [EnumPropertyDisplayName("Protein C-term")] Protein_C_term = 8,
        [EnumPropertyDisplayName("Protein C-term")] proteincterm = 8,
        [EnumPropertyDisplayName("Closest to N-term")] closesttonterm = 9,
        [EnumPropertyDisplayName("Closest to C-term")] closesttocterm = 10
    }

    /// <summary>
    /// The kind of a modification; the lower-case names are the MaxQuant type values. The name
    /// also serves as the modification's category.
    /// </summary>
    public enum ModificationType
    {
        standard,
        label,
        isobariclabel,
        neucodelabel,
        glycan,
        aasubstitution,
        cleavedcrosslink,
        sequencebasedmodifier,
        custom,
        FixedPosition
    }

    /// <summary>
    /// The terminus a modification leaves behind (MaxQuant terminus_type).
    /// </summary>
    public enum TerminusType
    {
        none,
        nterm,
        cterm
    }

    /// <summary>
    /// The definition file a modification was read from.
    /// </summary>
    public enum ModificationSource
    {
        UNIMOD,
        maxquant
    }

    /// <summary>
    /// Versions of the serialised ModificationObject.
    /// </summary>
    public enum ModificationObjectVersion
    {
        V1,
        V2
    }
}
