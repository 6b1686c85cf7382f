/*
 * Computes isotope peak distributions for peptides and their fragment ions in two ways: exactly,
 * by convolving per-element isotope abundances over an atom-count formula, and approximately, from
 * fitted models evaluated at a mass. A sequence becomes a formula through getMolecule, which sums
 * per-residue entries from a letter-indexed table built once by the static constructor.
 * getFragment cuts that formula down to a prefix or suffix and applies an atom adjustment per ion
 * type. The private calcIsotopeFrequency then folds in each atom one at a time, rescaling to the
 * tallest peak and trimming negligible tails after every step. The regression path skips formulas
 * entirely and evaluates the ISOTOPE_REGRESSIONS models at a mass.
 */
using System;
using TELVOTROStatistics.Stats;
using FragLib.TransferObjects;

namespace ProteomicsTools.Molecule
{
    public class IsotopicFrequencyCalculator
    {
        /// <summary>
        /// Relative abundance per isotope of each element. Entry i adds to the peak i positions
        /// above the current one, so oxygen and sulfur spread each atom over three peaks and the
        /// other elements over two.
        /// </summary>
        private static readonly float[] C_ISOTOPES = { 0.9893f, 0.0107f };
        private static readonly float[] N_ISOTOPES = { 0.99636f, 0.00364f };
        private static readonly float[] H_ISOTOPES = { 0.999885f, 0.000115f };
        private static readonly float[] O_ISOTOPES = { 0.99757f, 0.00038f, 0.00205f };
        private static readonly float[] S_ISOTOPES = { 0.9499f, 0.0075f, 0.0425f };
        private static PeptideMolecule[] aminoAcids;

        static IsotopicFrequencyCalculator()
        {
            // Each entry gives C, H, N, O, S counts in that order, at index letter minus 'A'.
            // Twenty-two of the 26 slots are filled; J, U, X and Z stay null.
            aminoAcids = new PeptideMolecule[26];
            aminoAcids['A' - 'A'] = new PeptideMolecule(3, 7, 1, 2, 0);
            aminoAcids['R' - 'A'] = new PeptideMolecule(6, 14, 4, 2, 0);
            aminoAcids['N' - 'A'] = new PeptideMolecule(4, 8, 2, 3, 0);
            aminoAcids['D' - 'A'] = new PeptideMolecule(4, 7, 1, 4, 0);
            aminoAcids['C' - 'A'] = new PeptideMolecule(3, 7, 1, 2, 1);
            aminoAcids['E' - 'A'] = new PeptideMolecule(5, 9, 1, 4, 0);
            aminoAcids['Q' - 'A'] = new PeptideMolecule(5, 10, 2, 3, 0);
            aminoAcids['G' - 'A'] = new PeptideMolecule(2, 5, 1, 2, 0);
            aminoAcids['H' - 'A'] = new PeptideMolecule(6, 9, 3, 2, 0);
            aminoAcids['I' - 'A'] = new PeptideMolecule(6, 13, 1, 2, 0);
            aminoAcids['L' - 'A'] = new PeptideMolecule(6, 13, 1, 2, 0);
            aminoAcids['K' - 'A'] = new PeptideMolecule(6, 14, 2, 2, 0);
            aminoAcids['M' - 'A'] = new PeptideMolecule(5, 11, 1, 2, 1);
            aminoAcids['O' - 'A'] = new PeptideMolecule(5, 11, 1, 3, 1);
            aminoAcids['F' - 'A'] = new PeptideMolecule(9, 11, 1, 2, 0);
            aminoAcids['P' - 'A'] = new PeptideMolecule(5, 9, 1, 2, 0);
            aminoAcids['S' - 'A'] = new PeptideMolecule(3, 7, 1, 3, 0);
            aminoAcids['T' - 'A'] = new PeptideMolecule(4, 9, 1, 3, 0);
            aminoAcids['W' - 'A'] = new PeptideMolecule(11, 12, 2, 2, 0);
            aminoAcids['Y' - 'A'] = new PeptideMolecule(9, 11, 1, 3, 0);
            aminoAcids['V' - 'A'] = new PeptideMolecule(5, 11, 1, 2, 0);
            aminoAcids['B' - 'A'] = new PeptideMolecule(5, 10, 2, 3, 1);
        }

        /// <summary>
        ///     Isotpic distribution calculation
        /// </summary>
        /// <param name="peptide">Peptide sequence in One letter code e.g. AC, PEPTIDE</param>
        /// <returns>Array of the intensity ratios with ranging from M to M+n, index 0 is empty</returns>
        public double[] calcIsotopeFrequency(string peptide)
        {
            // Any failure here falls back to a fixed five-entry array instead of propagating. This
            // path does no upper-casing, so a lower-case letter is one such failure.
            try
            {
                // The charge of 1 is carried on the molecule but never read by the distribution
                // calculation, which uses only atom counts.
                var p = getMolecule(peptide, 1);
                return calcIsotopeFrequency(p);
            }
            catch (Exception)
            {
                return new[] { 0.0, 1.0, 0.4876, 0.1576, 0.03819 };
            }
        }

        /// <summary>
        /// Upper-cases the sequence first, so this entry point accepts lower-case letters. A, B and
        /// C ions are built from the first nr residues and X, Y and Z ions from the last nr; an nr
        /// larger than the sequence makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public PeptideMolecule getFragment(string peptide, FragLib.TransferObjects.IonTypes type, int nr, int charge)
        {
            peptide = peptide.ToUpper();
            switch (type)
            {
                case IonTypes.A_ION:
                    return getAFragment(peptide, nr, charge);
                case IonTypes.B_ION:
                    return getBFragment(peptide, nr, charge);
                case IonTypes.C_ION:
                    return getCFragment(peptide, nr, charge);
                case IonTypes.X_ION:
                    return getXFragment(peptide, nr, charge);
                case IonTypes.Y_ION:
                    return getYFragment(peptide, nr, charge);
                case IonTypes.Z_ION:
                    return getZFragment(peptide, nr, charge);
                default:
                    // Any other ion type yields an all-zero, uncharged formula.
                    return new PeptideMolecule(0, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Relative to the summed prefix formula, adds one hydrogen and one nitrogen and removes
        /// one oxygen.
        /// </summary>
        private PeptideMolecule getCFragment(string peptide, int nr, int charge)
        {
            var p = getMolecule(peptide.Substring(0, nr), charge);
            return new PeptideMolecule(p.C, p.H + 2 - 1, p.N + 1, p.O - 1, p.S, charge);
        }

        /// <summary>
        /// Removes two hydrogens and one oxygen from the prefix formula. For b2 of PEPTIDE, PE sums
        /// to C10H18N2O6, getMolecule drops H2O for the one bond to give C10H16N2O5, and this
        /// method returns C10H14N2O4.
        /// </summary>
        private PeptideMolecule getBFragment(string peptide, int nr, int charge)
        {
            var p = getMolecule(peptide.Substring(0, nr), charge);
            return new PeptideMolecule(p.C, p.H - 1 - 1, p.N, p.O - 1, p.S, charge);
        }

        /// <summary>
        /// Removes one carbon, two hydrogens and two oxygens from the prefix formula.
        /// </summary>
        private PeptideMolecule getAFragment(string peptide, int nr, int charge)
        {
            var p = getMolecule(peptide.Substring(0, nr), charge);
            return new PeptideMolecule(p.C - 1, p.H - 1 - 1, p.N, p.O - 1 - 1, p.S, charge);
        }

        private PeptideMolecule getXFragment(string peptide, int nr, int charge)
        {
            // The length argument simplifies to nr, so this takes the last nr residues.
            var substing = peptide.Substring(peptide.Length - nr, peptide.Length - (peptide.Length - nr));
            var p = getMolecule(substing, charge);
            // Adds one carbon and one oxygen and removes two hydrogens.
            return new PeptideMolecule(p.C + 1, p.H - 1 - 1, p.N, p.O + 1, p.S, charge);
        }

        private PeptideMolecule getYFragment(string peptide, int nr, int charge)
        {
            var substing = peptide.Substring(peptide.Length - nr, peptide.Length - (peptide.Length - nr));
            var p = getMolecule(substing, charge);
            // The +1 and -1 cancel, so the y formula equals the summed suffix formula.
            return new PeptideMolecule(p.C, p.H + 1 - 1, p.N, p.O, p.S, charge);
        }

        private PeptideMolecule getZFragment(string peptide, int nr, int charge)
        {
            var substing = peptide.Substring(peptide.Length - nr, peptide.Length - (peptide.Length - nr));
            var p = getMolecule(substing, charge);
            // Removes three hydrogens and one nitrogen from the suffix formula.
            return new PeptideMolecule(p.C, p.H - 2 - 1, p.N - 1, p.O, p.S, charge);
        }
        /// <summary>
        ///     Isotpic distribution calculation
        /// </summary>
        /// <param name="peptide">Peptide sequence in One letter code e.g. AC, PEPTIDE</param>
        /// <param name="type"> Fragment type</param>
        /// <param name="nr"> Fragment nr</param>
        /// <returns>Array of the intensity ratios with ranging from M to M+n, index 0 is empty</returns>
        public double[] calcIsotopeFrequency(string peptide, IonTypes type, int nr)
        {
            // COMPOUND and non-positive fragment numbers return null before any work. Any
            // exception below also returns null, whereas the sequence-only overload returns a
            // fixed array.
            if (type == IonTypes.COMPOUND || nr <= 0) return null;

            try
            {
                // Charge 0 is enough because the distribution depends only on atom counts.
                var m = getFragment(peptide, type, nr, 0);
                var isotopicFrequency = calcIsotopeFrequency(m);
                return isotopicFrequency;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sums the residue formulas and, for every residue after the first, removes two hydrogens
        /// and one oxygen. For AG, A (C3H7NO2) plus G (C2H5NO2) gives C5H12N2O4, and the one bond
        /// leaves C5H10N2O3. An empty string gives an all-zero formula.
        /// </summary>
        public PeptideMolecule getMolecule(string peptide, int charge)
        {
            var C = 0;
            var H = 0;
            var N = 0;
            var O = 0;
            var S = 0;
            for (var i = 0; i < peptide.Length; i++)
            {
                // Only upper-case letters that have a table entry work. Other characters either
                // index outside the array or hit a null slot, and both throw.
                var l = aminoAcids[peptide[i] - 'A'];
                C += l.C;
                H += l.H;
                N += l.N;
                O += l.O;
                S += l.S;
                if (i > 0)
                {
                    H = H - 2;
                    O--;
                }
            }
            return new PeptideMolecule(C, H, N, O, S, charge);
        }

        /// <summary>
        /// Convolves one atom at a time in element order C, H, O, N, S. peaksOld maps a 1-based
        /// peak index to a relative intensity and starts as a single peak of 1 at index 1; a and b
        /// bound the live index window. For a single carbon, peaks 1 and 2 get 0.9893 and 0.0107,
        /// and after rescaling they become 1 and about 0.0108. Counts of zero or below add nothing,
        /// so an all-zero formula returns {0, 1}.
        /// </summary>
        private double[] calcIsotopeFrequency(PeptideMolecule m)
        {
            var a = 1;
            var b = 1;
            // After each atom, peaks at or below this fraction of the tallest peak are trimmed
            // from both ends of the window.
            var SIGNIFICANT_LOWER_BOUND = 0.000001f;
            var elements = new[] { "C", "H", "O", "N", "S" };
            var peaksOld = new System.Collections.Generic.Dictionary<int, float>();
            peaksOld[1] = 1.0f;
            var peaksNew = new System.Collections.Generic.Dictionary<int, float>();
            for (var i = 0; i < elements.Length; i++)
            {
                var count = getNumber(m, elements[i]);

                for (var c = 0; c < count; c++)
                {
                    peaksNew.Clear();
                    // Each old peak j spreads into j, j+1 and so on, weighted by the element's
                    // abundances. nPeak is the array length plus one, so k - 1 runs over every
                    // abundance entry.
                    for (var j = a; j <= b; j++)
                    {
                        for (var k = 1; k < nPeak(elements[i]); k++)
                        {
                            if (!peaksNew.ContainsKey(j + k - 1))
                                peaksNew[j + k - 1] = 0;
                            peaksNew[j + k - 1] =
                                peaksNew[j + k - 1] +
                                peaksOld[j] * getAbundancy(elements[i], k - 1);
                        }
                    }
                    // The window grows by the array length minus one: one for C, H and N, and two
                    // for O and S.
                    b = b + nPeak(elements[i]) - 2;

                    // Despite its name, sum holds the largest peak. Every step therefore rescales
                    // the tallest peak to exactly 1, which keeps values from shrinking over many
                    // atoms.
                    var sum = 0.0f;
                    for (var j = a; j <= b; j++)
                        sum = Math.Max(peaksNew[j], sum);
                    for (var j = a; j <= b; j++)
                        peaksNew[j] = peaksNew[j] / sum;

                    // Setting j to b ends the loop at the first significant index, moving a up
                    // past a leading run of negligible peaks. One peak is always 1 after
                    // rescaling, so a match exists, and a never moves back down.
                    for (var j = a; j <= b; j++)
                    {
                        if (peaksNew[j] > SIGNIFICANT_LOWER_BOUND)
                        {
                            a = j;
                            j = b;
                        }
                    }
                    // Mirrors the loop above from the high end, pulling b in past trailing
                    // negligible peaks.
                    for (var j = b; j >= a; j--)
                    {
                        if (peaksNew[j] > SIGNIFICANT_LOWER_BOUND)
                        {
                            b = j;
                            j = a;
                        }
                    }
                    // Only the trimmed window is carried forward, so later atoms never revisit
                    // dropped indices.
                    peaksOld.Clear();
                    for (var j = a; j <= b; j++)
                        peaksOld[j] = peaksNew[j];
                }
            }
            // Slot 0 stays 0 and the kept peaks follow from slot 1, filled in ascending index
            // order. If a has moved above 1, slot 1 holds peak a rather than peak 1, because the
            // output keeps no index labels.
            var result = new double[peaksOld.Count + 1];
            result[0] = 0;
            var l = 1;
            foreach (var peak in peaksOld)
                result[l++] = peak.Value;
            return result;
        }

        /// <summary>
        /// Maps an element symbol to its count in the formula. Only the five symbols in
        /// calcIsotopeFrequency's list are passed, so this class never reaches the final return of
        /// 0.
        /// </summary>
        private int getNumber(PeptideMolecule m, string atom)
        {
            switch (atom)
            {
                case "C":
                    return m.C;
                case "H":
                    return m.H;
                case "S":
                    return m.S;
                case "N":
                    return m.N;
                case "O":
                    return m.O;
            }
            return 0;
        }

        /// <summary>
        /// Returns the abundance of the element's index-th isotope. index comes from the loop
        /// bounded by nPeak, so it stays within the array.
        /// </summary>
        private float getAbundancy(string atom, int index)
        {
            switch (atom)
            {
                case "C":
                    return C_ISOTOPES[index];
                case "H":
                    return H_ISOTOPES[index];
                case "S":
                    return S_ISOTOPES[index];

                case "N":
                    return N_ISOTOPES[index];
                case "O":
                    return O_ISOTOPES[index];
            }
            return 0.00f;
        }

        /// <summary>
        /// Returns one more than the element's abundance count, to match the exclusive bound k &lt;
        /// nPeak in the convolution loop.
        /// </summary>
        private int nPeak(string atom)
        {
            switch (atom)
            {
                case "C":
                    return C_ISOTOPES.Length + 1;
                case "H":
                    return H_ISOTOPES.Length + 1;
                case "S":
                    return S_ISOTOPES.Length + 1;

                case "N":
                    return N_ISOTOPES.Length + 1;
                case "O":
                    return O_ISOTOPES.Length + 1;
            }
            return 0;
        }

        /// <summary>
        /// Holds one model per isotope peak: index 0 is exponential and indexes 1 to 8 are
        /// polynomial, each predicting that peak's intensity from a mass. These nine entries cap
        /// the length of every regression result.
        /// </summary>
        public static readonly ARegression[] ISOTOPE_REGRESSIONS =
        {
            new ExponentialRegression(1.0099736013, -0.0005664963),
            new PolinomialRegression(new[]
                {
                    -1.81524036886288e-15, 3.0379198747642e-11, -1.83141670434579e-07, 0.000406929263813662,
                    0.0446413954227045
                }),
            new PolinomialRegression(new[]
                {
                    8.70007054822916e-16, -8.22015676864565e-12, 5.76626892636374e-10, 0.000145770463562876,
                    -0.0393557400373297
                }),
            new PolinomialRegression(new[]
                {
                    7.46648763626986e-16, -1.13140249701965e-11, 5.02868698169947e-08, -1.90429467014709e-05,
                    0.00410677675536419
                }),
            new PolinomialRegression(new[]
                {
                    -3.66378921929557e-17, -1.5979705649541e-12, 1.94211069232692e-08, -2.03012147922314e-05,
                    0.00755020432168811
                }),
            new PolinomialRegression(new[]
                {
                    -2.59261542240485e-16, 2.54938329834932e-12, -2.16973056068712e-09, 9.50101156080798e-07,
                    -0.000183962934011977
                }),
            new PolinomialRegression(new[]
                {
                    -1.27830214375977e-16, 1.58261061525256e-12, -3.73605876588553e-09, 4.02427271233647e-06,
                    -0.00160462673909415
                }),
            new PolinomialRegression(new[]
                {
                    -4.6975137299634e-17, 7.37767049800657e-13, -2.26105348563116e-09, 2.77209014092535e-06,
                    -0.00117814299378285
                }),
            new PolinomialRegression(new[]
                {
                    -7.96129875054014e-18, 1.85692480421708e-13, -6.62898546084275e-10, 8.81708966444568e-07,
                    -0.000392799769416572
                })
        };
        /// <summary>
        /// Calculates the Isotopic elution frequency using mass based linear regression
        /// </summary>
        /// <param name="mass">mass in Da</param>
        /// <returns>The normalized isotopic elution frequency array</returns>
        public static double[] getIsotopicFrequencyByRegression(double mass)
        {
            // Uses all nine models with no intensity cutoff and a minimum of three entries, so
            // finite predictions give all nine entries.
            return getIsotopicFrequencyByRegression(mass, ISOTOPE_REGRESSIONS.Length);
        }
        /// <summary>
        /// Calculates the Isotopic elution frequency using mass based linear regression
        /// </summary>
        /// <param name="mass">mass in Da</param>
        /// <param name="maxNrOfIsotopes">sets the array length</param>
        /// <param name="minIntensity">intensity threshold under which isotopes are removed from the result</param>
        /// <param name="minNrOfIsotopes">prevent removal of isotopes below this index</param>
        /// <returns>The normalized isotopic elution frequency array</returns>
        public static double[] getIsotopicFrequencyByRegression(double mass, int maxNrOfIsotopes, double minIntensity = 0, int minNrOfIsotopes = 3)
        {
            // From minNrOfIsotopes on, entries below minIntensity are left out of the sum and do
            // not extend the result; the negated comparison also drops NaN predictions. The result
            // length is the last kept index plus one, never below minNrOfIsotopes nor above the
            // prediction count. With five models, minIntensity 0.01, 0.02 at index 3 and 0.005 at
            // index 4, max ends at 3 and four entries are returned.
            var prediction = new double[Math.Min(maxNrOfIsotopes, ISOTOPE_REGRESSIONS.Length)];
            var iFreqSum = 0.0d;
            var max = 0;
            for (var i = 0; i < prediction.Length; i++)
            {
                // Negative model outputs are clipped to zero.
                prediction[i] = Math.Max(0, ISOTOPE_REGRESSIONS[i].predict(mass));
                //omit too small intensities
                if (i >= minNrOfIsotopes && !(prediction[i] >= minIntensity))
                    continue;
                max = i;
                iFreqSum += prediction[i];
            }
            var ret = new double[Math.Min(prediction.Length, Math.Max(max + 1, minNrOfIsotopes))];
            // BlockCopy counts bytes, hence 8 per double.
            Buffer.BlockCopy(prediction, 0, ret, 0, 8 * ret.Length);
            // Stats.normalize receives the sum of the entries kept by the loop above.
            return Stats.normalize(ret, iFreqSum);
        }
        /// <summary>
        /// Calculates the Isotopic elution frequency using the peptide mass based linear regression
        /// </summary>
        /// <param name="mz">m/z in Th</param>
        /// <param name="charge">the charge state</param>
        /// <param name="nrOfIsotopes">sets the array length</param>
        /// <returns>The normalized isotopic elution frequency array</returns>
        public static double[] getIsotopicFrequencyByRegression(double mz, int charge, int nrOfIsotopes) 
        {
            // MSUtil.getMass turns the m/z and charge into a mass. nrOfIsotopes then acts as
            // maxNrOfIsotopes, with the default threshold and minimum.
            return getIsotopicFrequencyByRegression(ProteomicsUtil.MSUtil.getMass(mz, (ushort) charge), nrOfIsotopes);
        }
    }
}
