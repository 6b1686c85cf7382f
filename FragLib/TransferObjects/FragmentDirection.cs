namespace FragLib.TransferObjects
{
    /// <summary>
    /// The side of a peptide a loss applies to: LEFT for the N-terminal series (a, b, c), RIGHT for
    /// the C-terminal series (x, y, z), BOTH, and CT for the precursor alone.
    /// </summary>
    public enum FragmentDirection
    {
        LEFT,
        RIGHT,
        BOTH,
        CT
    }
}
