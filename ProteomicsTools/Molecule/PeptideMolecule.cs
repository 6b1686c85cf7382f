namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// Elemental composition counts plus an optional charge; the counts can be negative after
    /// fragment adjustments.
    /// </summary>
    public class PeptideMolecule
    {
        public static readonly double MASS_H = 1.00782503207;
        public static readonly double MASS_C = 12;
        public static readonly double MASS_N = 14.0030740048;
        public static readonly double MASS_S = 31.972071;
        public static readonly double MASS_O = 15.99491461956;
        /// <summary>
        /// Protons are added per charge on top of the neutral atom masses.
        /// </summary>
        public static readonly double MASS_PROTON = 1.007276466812;
        public readonly int H;

        public readonly int C;

        public readonly int N;

        public readonly int S;

        public readonly int O;
        /// <summary>
        /// charge of a molecule
        /// </summary>
        public readonly int charge;

        /// <summary>
        ///     Initializes a new uncharged PeptideMolecule.
        /// </summary>
        /// <param name="C">number of Carbon</param>
        /// <param name="H">number of Hydrogen</param>
        /// <param name="N">number of Nitrogen</param>
        /// <param name="O">number of Oxygen</param>
        /// <param name="S">number of Sulphur</param>
        public PeptideMolecule(int C, int H, int N, int O, int S)
        {
            this.S = S;
            this.N = N;
            this.C = C;
            this.H = H;
            this.O = O;
        }
        /// <summary>
        ///     Initializes a new PeptideMolecule. The proton mass is only added if charged
        /// </summary>
        /// <param name="C">number of Carbon</param>
        /// <param name="H">number of Hydrogen</param>
        /// <param name="N">number of Nitrogen</param>
        /// <param name="O">number of Oxygen</param>
        /// <param name="S">number of Sulphur</param>
        /// <param name="charge">charge state</param>
        public PeptideMolecule(int C, int H, int N, int O, int S, int charge) : this(C, H, N, O, S)
        {
            this.charge = charge;
        }

        public double getMass()
        {
            // Monoisotopic masses with carbon-12 fixed at exactly 12.
            return H * MASS_H + C * MASS_C + N * MASS_N + S * MASS_S + O * MASS_O + charge * MASS_PROTON;
        }

        public double getMZ()
        {
            // Charge 0, the value the uncharged constructor leaves, gives infinity or NaN.
            return getMass() / charge;
        }

        public override string ToString()
        {
            return ToString("C", C) + ToString("H", H) + ToString("N", N) + ToString("O", O) + ToString("S", S);
        }

        private string ToString(string element, int count)
        {
            // Elements with zero or negative counts are left out, so the formula string does not
            // show negative adjustments.
            if (count <= 0) return "";
            return element + count;
        }
    }
}
