namespace ProteomicsUtil
{
    /// <summary>
    /// Physical constants of mass spectrometry.
    /// </summary>
    public static class ProteomicsConstants
    {
        public const double MASS_PROTON = 1.007276466812;
    }
}
