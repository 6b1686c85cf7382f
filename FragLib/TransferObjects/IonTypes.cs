namespace FragLib.TransferObjects
{
    /// <summary>
    /// Fragment ion series: a, b and c are N-terminal, x, y and z C-terminal, precursor the whole
    /// peptide. The other spellings (A_ION, B, PrecursorIon, ...) are aliases of the same values.
    /// Values run from 0 without gaps, because arrays are sized by Enum.GetValues and indexed by
    /// (int)IonTypes. The members are declared sorted by value, and within one value the order
    /// decides which name Enum.ToString returns under Mono: the lower-case names.
    /// </summary>
    public enum IonTypes
    {
        A_ION = 0,
        a = 0,
        B_ION = 1,
        b = 1,
        B = 1,
        c = 2,
        C_ION = 2,
        X_ION = 3,
        x = 3,
        Y_ION = 4,
        y = 4,
        Y = 4,
        Z_ION = 5,
        z = 5,
        PrecursorIon = 6,
        precursor = 6,
        UNKNOWN = 7,
        COMPOUND = 8
    }
}
