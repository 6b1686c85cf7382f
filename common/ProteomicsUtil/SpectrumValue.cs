namespace ProteomicsUtil
{
    /// <summary>
    /// Row index of a spectrum stored as a [2, n] array.
    /// </summary>
    public enum SpectrumValue
    {
        MZ = 0,
        Intensity = 1
    }
}
