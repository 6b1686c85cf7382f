/*
 * Computes isotope envelopes for a chemical formula, either by exact enumeration or by a fitted
 * shortcut. A static table gives one heavy isotope each for C, H, N, O and S, plus polynomial
 * regressions indexed by peak and sulfur count. CalculateFineStructure turns each element's atom
 * count into binomial odds for 0 to 5 heavy atoms and combines elements by outer products.
 * Probabilities are multiplied, mass and nucleon shifts are added, and the results are converted
 * to m/z and sorted by mass. The average and apex methods bin those combinations by nucleon
 * offset; static wrappers route through one shared instance, whose methods read only static data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TELVOTROStatistics.Stats;
using MathNet.Numerics.Distributions;
using ProteomicsUtil;

namespace ProteomicsTools.Molecule
{

    public class IsotopicFineStructureCalculator
    {

        /// <summary>
        /// Heavy-isotope data keyed by element symbol. CalculateFineStructure looks up each natural
        /// element here, so a formula holding any other element at natural rank 1 makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, IsotopeEntry> isotopes = new Dictionary<string, IsotopeEntry>();
        /// <summary>
        /// Highest heavy-atom count kept per element. Every per-element vector has MAX_BINOM + 1 =
        /// 6 entries, and the default envelope length is 5 * 5 + 1 = 26 bins.
        /// </summary>
        private static readonly int MAX_BINOM = 5;
        /// <summary>
        /// The first index is the isotope peak from 1 to 5 and the second is the sulfur count from
        /// 0 to 5. Row 0 stays null because peak 0 is the monoisotopic m/z itself.
        /// </summary>
        private static PolinomialRegression[][] massHeuristicRegressions = null;
        /// <summary>
        /// Shared by the static wrappers, which create no instance of their own.
        /// </summary>
        private static IsotopicFineStructureCalculator instance = new IsotopicFineStructureCalculator();
        private static readonly OrderTupleCompare OrderComparer = new OrderTupleCompare();

        /// <summary>
        /// Each entry holds the heavy isotope's mass number, abundance and exact mass, plus its
        /// shift from the light isotope: one nucleon for C, H and N, two for O and S.
        /// </summary>
        static IsotopicFineStructureCalculator()
        {
            isotopes["C"] = new IsotopeEntry("C", 13, 1.07e-2, 13.00335484, 1, 1.003355);
            isotopes["H"] = new IsotopeEntry("H", 2, 1.15e-4, 2.0141017784, 1, 1.006277);
            isotopes["N"] = new IsotopeEntry("N", 15, 3.64e-3, 15.0001089, 1, 0.9970349);
            isotopes["O"] = new IsotopeEntry("O", 18, 2.05e-3, 17.999161, 2, 2.004246);
            isotopes["S"] = new IsotopeEntry("S", 34, 4.25e-2, 33.9678669, 2, 1.995796);

            massHeuristicRegressions = new PolinomialRegression[6][];
            // Starts at 1, leaving row 0 null. Each filled row gets six regressions, one per
            // sulfur count from 0 to 5.
            for(int i=1; i<massHeuristicRegressions.Length; i++)
            {
                massHeuristicRegressions[i] = new PolinomialRegression[6];
            }
            //Regression for m/z = x --> ratio m/z of m0/m1
            massHeuristicRegressions[1][0] = new PolinomialRegression(new double[] { 5.54369484834762E-19, -7.41513152799791E-15, 2.57216269292092E-11, -1.77441266768319E-08, 1.00286917907888 });
            massHeuristicRegressions[1][1] = new PolinomialRegression(new double[] { 5.56975413288474E-19, -3.81465021340939E-15, -3.68550649288001E-13, 4.23806865523572E-08, 1.00282271222181 });
            massHeuristicRegressions[1][2] = new PolinomialRegression(new double[] { 3.88749720864468E-18, -4.01882217778103E-14, 1.38781564324873E-10, -1.7194277078178E-07, 1.0029198694054 });
            massHeuristicRegressions[1][3] = new PolinomialRegression(new double[] { -1.24948865223440E-17, 1.42666341785904E-13, -5.85933296153051E-10, 1.03311388116161E-06, 1.00220046037664});
            massHeuristicRegressions[1][4] = new PolinomialRegression(new double[] { 2.70291419691341E-15, -3.69214087864584E-11, 1.53886690943132E-07, 1.00267679309661});
            massHeuristicRegressions[1][5] = new PolinomialRegression(new double[] { -6.26592509128633E-11, 3.83975086368921E-07, 1.00230727241874});

            massHeuristicRegressions[2][0] = new PolinomialRegression(new double[] { -2.69307351431172E-18, 3.20663810558993E-14, -1.70235538372275E-10, 4.75387046766759E-07, 2.00513136037796 });
            massHeuristicRegressions[2][1] = new PolinomialRegression(new double[] { -1.06364153726115E-16, 1.23522176457791E-12, -5.37629715049779E-09, 1.07254043348607E-05, 1.99681162935157 });
            massHeuristicRegressions[2][2] = new PolinomialRegression(new double[] { -6.92733098248159E-17, 9.22670472199089E-13, -4.68817106152605E-09, 1.11372529400158E-05, 1.99449109013929 });
            massHeuristicRegressions[2][3] = new PolinomialRegression(new double[] { -9.34062692665408E-17, 1.213829922875E-12, -6.02169847644768E-09, 1.410381647576E-05, 1.99134264001463 });
            massHeuristicRegressions[2][4] = new PolinomialRegression(new double[] { 1.82237694336859E-13, -2.07981968590505E-09, 8.25581994130017E-06, 1.99347868336005 });
            massHeuristicRegressions[2][5] = new PolinomialRegression(new double[] { -6.61140169930863E-10, 5.11958459313718E-06, 1.99475900926217 });

            massHeuristicRegressions[3][0] = new PolinomialRegression(new double[] { -2.21185560251554E-18, 2.94568892818771E-14, -1.93690637978303E-10, 6.74109981222521E-07, 3.00748656872327 });
            massHeuristicRegressions[3][1] = new PolinomialRegression(new double[] { -7.34733822570748E-17, 9.20821996048117E-13, -4.47767605510486E-09, 1.05034562847168E-05, 2.99744876936478 });
            massHeuristicRegressions[3][2] = new PolinomialRegression(new double[] { -1.46881265106266E-17, 2.97357279298549E-13, -2.23034878579938E-09, 7.79097205688174E-06, 2.99672758348695 });
            massHeuristicRegressions[3][3] = new PolinomialRegression(new double[] { -3.64034427742090E-17, 5.08086529054846E-13, -2.92671889569271E-09, 8.95248874650925E-06, 2.99490159942152 });
            massHeuristicRegressions[3][4] = new PolinomialRegression(new double[] { 8.10167084888216E-14, -1.15465226102487E-09, 6.05057564679202E-06, 2.9957257861455 });
            massHeuristicRegressions[3][5] = new PolinomialRegression(new double[] { -5.78870436139964E-10, 4.97508661909335E-06, 2.99547796291785 });

            massHeuristicRegressions[4][0] = new PolinomialRegression(new double[] { -2.09937108461027E-18, 3.01594393712708E-14, -2.25441130923264E-10, 8.7899963411187E-07, 4.00978538923846 });
            massHeuristicRegressions[4][1] = new PolinomialRegression(new double[] { -4.31871094940581E-17, 5.95164356898426E-13, -3.2967200782357E-09, 9.18153863679284E-06, 3.99924417514742 });
            massHeuristicRegressions[4][2] = new PolinomialRegression(new double[] { -4.78305472374893E-17, 6.86305206069308E-13, -3.96675508844769E-09, 1.1718207645678E-05, 3.99443958600477 });
            massHeuristicRegressions[4][3] = new PolinomialRegression(new double[] { -1.07305966494759E-16, 1.36387259318021E-12, -6.76546067120844E-09, 1.70486119244549E-05, 3.98912513624911 });
            massHeuristicRegressions[4][4] = new PolinomialRegression(new double[] { 1.82589496304912E-13, -2.24742816801433E-09, 1.03096892202469E-05, 3.9911520613383 });
            massHeuristicRegressions[4][5] = new PolinomialRegression(new double[] { -8.77729586582346E-10, 7.45843106472093E-06, 3.99159751700892 });

            massHeuristicRegressions[5][0] = new PolinomialRegression(new double[] { -1.38964747789875E-18, 2.37643423339748E-14, -2.25067881685696E-10, 1.01964515734459E-06, 5.01209015866097 });
            massHeuristicRegressions[5][1] = new PolinomialRegression(new double[] { -1.93214019064869E-17, 3.19858358517662E-13, -2.177703737765E-09, 7.53744610913851E-06, 5.00167306172245 });
            massHeuristicRegressions[5][2] = new PolinomialRegression(new double[] { -4.63880178732191E-17, 6.76987013029791E-13, -4.02515383957605E-09, 1.25092735557362E-05, 4.99436040356536 });
            massHeuristicRegressions[5][3] = new PolinomialRegression(new double[] { -8.83574692539176E-17, 1.14834919765511E-12, -5.9567665986345E-09, 1.63853370416121E-05, 4.98940847728133 });
            massHeuristicRegressions[5][4] = new PolinomialRegression(new double[] { 1.52436686744038E-13, -2.02637717643486E-09, 1.03057683820051E-05, 4.990977329649 });
            massHeuristicRegressions[5][5] = new PolinomialRegression(new double[] { -9.13298552670494E-10, 8.09547364353895E-06, 4.9907668462176 });
        }

        /// <summary>
        /// Adds each combination into the bin given by its nucleon offset from the monoisotopic
        /// value; one 13C plus one 18O gives offset 1 + 2 = 3. The m/z row first collects m/z times
        /// probability and is then divided by the bin's total probability. A bin that no
        /// combination reaches ends as 0 / 0, which is NaN, and offsets at or past arrayLength are
        /// dropped.
        /// </summary>
        public double[,] CalculateAverageIsotopicMasses(ChemicalFormula formula, int charge, int maxEnvelopeLength = -1)
        {
            FineStructureResult tmp = CalculateFineStructure(formula, charge);
            int arrayLength = maxEnvelopeLength > 0 ? maxEnvelopeLength : MAX_BINOM * MAX_BINOM + 1;
            double[,] result = new double[2, arrayLength];
            for (int i = 0; i < tmp.AtomicNumbers.Length; i++)
            {
                int index = (int)(tmp.AtomicNumbers[i] - tmp.MonoAtomicNumber);
                if (index < arrayLength)
                {
                    result[(int)SpectrumValue.MZ, index] += tmp.MZs[i] * tmp.Probabilities[i];
                    // The intensity row keeps the summed probability, not rescaled to any total.
                    result[(int)SpectrumValue.Intensity, index] += tmp.Probabilities[i];
                }
            }
            for(int i=0; i<result.GetLength(1); i++)
            {
                result[(int)SpectrumValue.MZ, i] = result[(int)SpectrumValue.MZ, i] / result[(int)SpectrumValue.Intensity, i];
            }
            return result;
        }

        /// <summary>
        /// Uses the same bins but keeps, per bin, the m/z of the single most probable combination.
        /// A bin with no combination stays at 0 for both m/z and intensity.
        /// </summary>
        public double[,] CalculateApexIsotopicMasses(ChemicalFormula formula, int charge, int maxEnvelopeLength = -1)
        {
            FineStructureResult tmp = CalculateFineStructure(formula, charge);
            int arrayLength = maxEnvelopeLength > 0 ? maxEnvelopeLength : MAX_BINOM * MAX_BINOM + 1;
            double[,] result = new double[2, arrayLength];
            for (int i = 0; i < tmp.AtomicNumbers.Length; i++)
            {
                int index = (int)(tmp.AtomicNumbers[i] - tmp.MonoAtomicNumber);
                if (index < arrayLength)
                {
                    if (result[(int)SpectrumValue.Intensity, index] < tmp.Probabilities[i])
                    {
                        result[(int)SpectrumValue.MZ, index] = tmp.MZs[i];
                        result[(int)SpectrumValue.Intensity, index] = tmp.Probabilities[i];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the formula from the CMID with CanonicalLinearPolyPeptide and passes it to the
        /// shared instance.
        /// </summary>
        public static double[,] CalculateAverageIsotopicMasses(string cmid, int charge, int maxEnvelopeLength = -1) {
            ChemicalFormula formula = new CanonicalLinearPolyPeptide(cmid).getChemicalFormula();
            return instance.CalculateAverageIsotopicMasses(formula, charge, maxEnvelopeLength);
        }

        public static double[,] CalculateApexIsotopicMasses(string cmid, int charge, int maxEnvelopeLength = -1) {
            ChemicalFormula formula = new CanonicalLinearPolyPeptide(cmid).getChemicalFormula();
            return instance.CalculateApexIsotopicMasses(formula, charge, maxEnvelopeLength);
        }

        /// <summary>
        /// Gives the same result as the average variant.
        /// </summary>
        public static double[,] CalculateIsotopicMasses(ChemicalFormula formula, int charge, int maxEnvelopeLength = -1)
        {
            return instance.CalculateAverageIsotopicMasses(formula, charge, maxEnvelopeLength);
        }

        /// <summary>
        /// Heuristic for fast calculation of average isotopic masses.
        /// 
        /// The mass shift for the isotopic isotopic masses (m0 to m5) are calculated using regressions.
        /// The regression depends on the charge-reduced parent mass and in case of the second isotope
        /// the sulfur count of the corresponding peptide. The sulfur count is required because the second
        /// isotope is strongly influenced by the number of sulfur aminoacid residues the peptide contains.
        /// Therefore, if the number of sulfurs is higher than 5 a "5-Regression" is used.
        ///
        /// Measuring the run-times of this method and the exact fine structure calculation shows that using the
        /// regression is faster than doing the exact calculation (of course on the cost of accuracy).
        /// </summary>
        /// <param name="monoMz">Monoisotopic mass</param>
        /// <param name="sulfurCount">Number of S residues in the corresponding peptide.</param>
        /// <param name="charge">Charge.</param>
        /// <param name="maxLength">Maximum length of the solution array.</param>
        public static double[] AverageIsotopicMassesHeuristic(double monoMz, int sulfurCount, int charge, int maxLength = -1)
        {
            // The default length is 6, one value per table row. The table has rows only up to
            // index 5, so lengths up to 6 are covered.
            int arrayLength = maxLength > 0 ? maxLength : massHeuristicRegressions.Length;
            double[] result = new double[arrayLength];
            // The regressions take monoMz times charge: monoMz 500.25 at charge 2 gives 1000.5.
            // The predicted shift is divided by 2 again to land on the m/z scale.
            double reducedParentMass = monoMz * charge;
            result[0] = monoMz;
            for(int i=1; i<arrayLength; i++)
            {
                // Sulfur counts above 5 use the last regression of the row.
                int sNr = Math.Min(massHeuristicRegressions[i].Length - 1, sulfurCount);
                double delta = massHeuristicRegressions[i][sNr].predict(reducedParentMass) / charge;
                result[i] = monoMz + delta;
            }
            return result;
        }

        /// <summary>
        /// Folds in one element at a time, so after e natural elements the vectors hold 6^e
        /// combinations, 7776 for C, H, N, O and S together. Index i names the same combination in
        /// Probabilities, DeltaMassOuter and DeltaAtomicNumberOuter. This holds because all three
        /// are built by the same outer products in the same element order.
        /// </summary>
        public FineStructureResult CalculateFineStructure(ChemicalFormula formula, int charge, bool orderResults = true)
        {
            FineStructureResult result = new FineStructureResult();
            foreach(KeyValuePair<string, IsotopeCount> kvp in formula.IsotopeCountDic)
            {
                string atomSymbol = kvp.Value.PrimaryIsotopeAtomicSymbol;
                if (kvp.Value.NaturalIsotopeRank != 1)
                {
                    // A label isotope such as 13C or 15N is fixed: it adds its own mass and no
                    // natural spread, and leaves the element's entries to its light atoms.
                    result.MonoIsotopicMass += kvp.Value.getMonoisotopicMass().Value;
                    result.MonoAtomicNumber += kvp.Value.Count * kvp.Value.MassNumber;
                    continue;
                }
                IsotopeEntry dummy = isotopes[atomSymbol];
                // Binomial(p, n), with p the heavy abundance and n the atom count, gives the
                // chance of exactly k heavy atoms for k from 0 to 5. Counts above 5 are left out,
                // so the kept probabilities sum to at most 1.
                Binomial binom = new Binomial(dummy.Probability, kvp.Value.Count);
                double[] probabilities = new double[MAX_BINOM + 1];
                for(int i=0; i<probabilities.Length; i++) {
                    probabilities[i] = binom.Probability(i);
                }
                result.RelativeProbabilitiesByElement[atomSymbol] = probabilities;
                if (result.Probabilities == null)
                {
                    result.Probabilities = CopyVector(probabilities);
                }
                else
                {
                    // Outer multiplies every existing combination probability by every probability
                    // of the new element, and AsVector flattens the matrix row by row.
                    result.Probabilities = AsVector(Outer(result.Probabilities, probabilities, new Multiplication()));
                }

                // Mass minus DeltaMass is the light isotope's mass; for C, 13.00335484 - 1.003355
                // = 11.99999984.
                result.MonoIsotopicMass += kvp.Value.Count * (dummy.Mass - dummy.DeltaMass);
                double[] deltaMasses = new double[MAX_BINOM + 1];
                for(int i=0; i<deltaMasses.Length; i++)
                {
                    deltaMasses[i] = i * dummy.DeltaMass;
                }
                result.DeltaMassesByElement[atomSymbol] = deltaMasses;
                if (result.DeltaMassOuter == null)
                {
                    result.DeltaMassOuter = CopyVector(deltaMasses);
                }
                else
                {
                    result.DeltaMassOuter = AsVector(Outer(result.DeltaMassOuter, deltaMasses, new Addition()));
                }

                // The same step in nucleons: 13 - 1 = 12 for C, 18 - 2 = 16 for O.
                result.MonoAtomicNumber += kvp.Value.Count * (dummy.MassNumber - dummy.DeltaMassNumber);
                double[] deltaAtomicnumbers = new double[MAX_BINOM + 1];
                for(int i=0; i<deltaAtomicnumbers.Length; i++)
                {
                    deltaAtomicnumbers[i] = i * dummy.DeltaMassNumber;
                }
                result.DeltaAtomicNumbersByElement[atomSymbol] = deltaAtomicnumbers;
                if (result.DeltaAtomicNumberOuter == null)
                {
                    result.DeltaAtomicNumberOuter = CopyVector(deltaAtomicnumbers);
                }
                else
                {
                    result.DeltaAtomicNumberOuter = AsVector(Outer(result.DeltaAtomicNumberOuter, deltaAtomicnumbers, new Addition()));
                }
            }

            // Needs at least one element at natural rank 1; otherwise the outer vectors are still
            // null here.
            result.Masses = new double[result.DeltaMassOuter.Length];
            result.MZs = new double[result.DeltaMassOuter.Length];
            result.AtomicNumbers = new double[result.DeltaAtomicNumberOuter.Length];
            for(int i=0; i<result.Masses.Length; i++)
            {
                result.Masses[i] = result.DeltaMassOuter[i] + result.MonoIsotopicMass;
                // m/z = (mass + charge * proton mass) / charge for each combination.
                result.MZs[i] = (result.Masses[i] + ProteomicsConstants.MASS_PROTON * charge) / charge;
                result.AtomicNumbers[i] = result.DeltaAtomicNumberOuter[i] + result.MonoAtomicNumber;
            }

            // The same mass-sorted permutation is applied to all four output arrays, so they stay
            // aligned. DeltaMassOuter, DeltaAtomicNumberOuter and the per-element dictionaries
            // keep the unsorted order.
            if (orderResults)
            {
                int[] order = getOrder(result.Masses);
                result.Masses = OrderByPattern(result.Masses, order);
                result.MZs = OrderByPattern(result.MZs, order);
                result.AtomicNumbers = OrderByPattern(result.AtomicNumbers, order);
                result.Probabilities = OrderByPattern(result.Probabilities, order);
            }

            return result;
        }

        /// <summary>
        /// Returns the indexes of v in ascending value order, so {3.0, 1.0, 2.0} gives {1, 2, 0}.
        /// Array.Sort is not stable, so equal masses may come out in any order.
        /// </summary>
        private int[] getOrder(double[] v)
        {
            Tuple<double, int>[] dummy = new Tuple<double, int>[v.Length];
            for(int i=0; i<v.Length; i++)
            {
                dummy[i] = new Tuple<double, int>(v[i], i);
            }
            Array.Sort(dummy, OrderComparer);
            int[] result = new int[dummy.Length];
            for(int i=0; i<dummy.Length; i++)
            {
                result[i] = dummy[i].Item2;
            }
            return result;
        }

        /// <summary>
        /// Compares by value only and ignores the stored index.
        /// </summary>
        internal class OrderTupleCompare : IComparer<Tuple<double, int>>
        {
            public int Compare(Tuple<double, int> a, Tuple<double, int> b)
            {
                return a.Item1.CompareTo(b.Item1);
            }
        }

        /// <summary>
        /// Adds mass or nucleon shifts inside Outer.
        /// </summary>
        internal class Addition : IDoubleOperation { public double calculate(double a, double b) { return a + b; } }
        /// <summary>
        /// Multiplies probabilities inside Outer.
        /// </summary>
        internal class Multiplication : IDoubleOperation { public double calculate(double a, double b) { return a * b; } }
        /// <summary>
        /// Binary operation that Outer applies to each pair of entries.
        /// </summary>
        internal interface IDoubleOperation { double calculate(double a, double b); }

        /// <summary>
        /// Sets result[i, k] = operation(a[i], b[k]). Rows run in parallel, and each row writes
        /// only its own cells.
        /// </summary>
        private double[,] Outer(double[] a, double[] b, IDoubleOperation operation)
        {
            double[,] result = new double[a.Length, b.Length];
            Parallel.For(0, a.Length, delegate (int i)
            {
                for(int k=0; k<b.Length; k++)
                {
                    result[i, k] = operation.calculate(a[i], b[k]);
                }
            });
            return result;
        }

        /// <summary>
        /// Buffer.BlockCopy copies the matrix's row-major memory, so cell [i, k] lands at i *
        /// columns + k; with 6 columns, [2, 3] becomes index 15.
        /// </summary>
        private double[] AsVector(double[,] matrix)
        {
            double[] result = new double[matrix.Length];
            Buffer.BlockCopy(matrix, 0, result, 0, sizeof(double) * matrix.Length);
            return result;
        }

        /// <summary>
        /// Gives the result fields their own array, separate from the one stored in the per-element
        /// dictionary.
        /// </summary>
        private double[] CopyVector(double[] v)
        {
            double[] result = new double[v.Length];
            Buffer.BlockCopy(v, 0, result, 0, sizeof(double) * v.Length);
            return result;
        }

        /// <summary>
        /// Sets result[i] = v[order[i]], so the i-th output is the element that sorted into place
        /// i.
        /// </summary>
        private double[] OrderByPattern(double[] v, int[] order)
        {
            double[] result = new double[v.Length];
            for(int i=0; i < order.Length; i++)
            {
                result[i] = v[order[i]];
            }
            return result;
        }


    }

    /// <summary>
    /// Output of CalculateFineStructure: per-element vectors, combined unsorted vectors and the
    /// combination arrays. Masses, MZs, AtomicNumbers and Probabilities share one index per
    /// combination.
    /// </summary>
    public class FineStructureResult
    {
        public Dictionary<string, double[]> RelativeProbabilitiesByElement = new Dictionary<string, double[]>();
        public double[] Probabilities;

        public Dictionary<string, double[]> DeltaMassesByElement = new Dictionary<string, double[]>();
        public double[] DeltaMassOuter;
        public double[] Masses;
        public double[] MZs;
        public double MonoIsotopicMass;

        public Dictionary<string, double[]> DeltaAtomicNumbersByElement = new Dictionary<string, double[]>();
        public double[] DeltaAtomicNumberOuter;
        public double[] AtomicNumbers;
        public double MonoAtomicNumber;
    }

    /// <summary>
    /// Describes the single heavy isotope of an element. Mass and MassNumber belong to the heavy
    /// isotope, while DeltaMass and DeltaMassNumber give its shift from the light one.
    /// </summary>
    public class IsotopeEntry
    {
        public readonly string ChemicalSymbol;
        public readonly int MassNumber;
        public readonly double Probability;
        public readonly double Mass;
        public readonly int DeltaMassNumber;
        public readonly double DeltaMass;
        

        public IsotopeEntry(string chemicalSymbol, int massNumber, double probability, double mass, int deltaMassNumber, double deltaMass)
        {
            ChemicalSymbol = chemicalSymbol;
            MassNumber = massNumber;
            Probability = probability;
            Mass = mass;
            DeltaMassNumber = deltaMassNumber;
            DeltaMass = deltaMass;
        }
    }

}
