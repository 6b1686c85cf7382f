namespace ProteomicsUtil
{
    /// <summary>
    /// Conversion between the neutral mass of a molecule and the m/z of its protonated ion.
    /// </summary>
    public static class MSUtil
    {
        /// <summary>
        /// Neutral mass of an ion with the given m/z and charge: mz * z - z * proton.
        /// </summary>
        public static double getMass(double mz, ushort charge)
        {
            return mz * charge - charge * ProteomicsConstants.MASS_PROTON;
        }

        /// <summary>
        /// m/z of the neutral mass carrying the given number of protons.
        /// </summary>
        public static double applyCharge(this double mass, ushort charge)
        {
            return (mass + charge * ProteomicsConstants.MASS_PROTON) / charge;
        }
    }
}
