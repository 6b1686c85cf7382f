using System;
using System.Linq;
using System.Threading.Tasks;
using TELVOTROStatistics.Stats;

namespace ProteomicsTools
{
    namespace MSAlgorithms.XICConstruction.MassShiftCalculator
    {
        /// <summary>
        /// Scores a match as its m/z distance from the prediction in units of massWindow. A match
        /// is accepted only when it lies inside one window.
        /// </summary>
        public class WindowedMassShiftCalculator : IMassShiftCalculator
        {
            public Tuple<float, float> calculateMassShift(float[,] spectrum, int measuredIndex, float predictedMZ,
                                                          float meassuredMZ, float massWindow)
            {
                // A negative index means there is no matched peak, so both the score and the m/z
                // come back as NaN.
                if (measuredIndex < 0) return new Tuple<float, float>(float.NaN, float.NaN);

                // When no measured m/z is given (NaN), the m/z is read from row 0 of the spectrum
                // at the matched index.
                meassuredMZ = !float.IsNaN(meassuredMZ) ? meassuredMZ : spectrum[0, measuredIndex];
                // For example, predicted 500.000, measured 500.002 and window 0.005 give 0.002 /
                // 0.005 = 0.4.
                var dppm = Math.Abs(meassuredMZ - predictedMZ)/massWindow;

                // Only a deviation strictly below 1 is accepted. A distance of exactly one window
                // is rejected as NaN.
                return dppm < 1 ? new Tuple<float, float>(dppm, meassuredMZ) : new Tuple<float, float>(float.NaN, float.NaN);
            }
        }

        public class XcorrelationShiftCalculator : IMassShiftCalculator
        {
            public Tuple<float, float> calculateMassShift(float[,] spectrum, int measuredIndex, float predictedMZ,
                                                          float meassuredMZ, float massWindow)
            {
                // A missing match scores 1, the worst score, rather than NaN, so callers always
                // get a number to combine.
                if (measuredIndex < 0) return new Tuple<float, float>(1, float.NaN);

                var dppm = Math.Abs(spectrum[0, measuredIndex] - predictedMZ)/massWindow;
                // The score is clamped to 1, so any match farther than one window scores like a
                // miss. This variant always reads the m/z from row 0 of the spectrum, and the
                // meassuredMZ argument is not used.
                return new Tuple<float, float>(Math.Min(dppm, 1), spectrum[0, measuredIndex]);
            }

            private float[] buildDistribution(int size, float range)
            {
                var result = new float[size];


                return result;
            }
        }

    }



    namespace MSAlgorithms.XICAlignment
    {

        /// <summary>
        /// This algorithm performs alignment of XICs to maximize their correlation.
        /// </summary>
        public class BasicAlignmentAlgorithm
        {
            /// <summary>
            /// groups[0] is the reference group. alignment[0] keeps its default of 0, and every
            /// other slot holds that group's offset against the reference.
            /// </summary>
            public float[] AlignXICs(XICGroup[] groups)
            {


                var reference = groups[0];
                var alignment = new float[groups.Length];

                /* in parallel */
                Parallel.For(1, alignment.Length, i =>
                                                  {
                                                      // Each iteration writes only its own slot, so the
                                                      // parallel loop shares no mutable state.
                                                      alignment[i] = AlignXICs(reference, groups[i]);
                                                  });

                return alignment;

            }


            public float AlignXICs(XICGroup a, XICGroup b)
            {
                // calculate the offset

                var aCenter = getXStartingOffset(a, b);
                float[,] aXIC = a.XICs[0], bXIC = b.XICs[0];
                var bStart = bXIC.GetLength(1) / 2 + aCenter;
                var shift = (int)calculateXOffset(aXIC, bXIC, bStart);

                // Row 0 of b steps evenly, so the value where b meets a's middle column follows
                // from the starting column; the offset is a's value less b's there.
                var step = (bXIC[0, bXIC.GetLength(1) - 1] - bXIC[0, 0]) / (bXIC.GetLength(1) - 1);
                return aXIC[0, aXIC.GetLength(1) / 2] - (bXIC[0, bStart] + (aXIC.GetLength(1) / 2 + shift - bStart) * step);
            }

            /// <summary>
            /// The shift x of b against a (a's column j meets b's column j + x) whose row 1 has the
            /// highest correlation with a's. Shifts are tried outward from the one that puts b's
            /// column startoffset at a's middle, so of equal correlations the nearest wins.
            /// </summary>
            private float calculateXOffset(float[,] a, float[,] b, int startoffset)
            {

                var bWidth = b.GetLength(1);
                var aWidth = a.GetLength(1);


                var x = startoffset - aWidth / 2;
                var bestShift = x;
                var bestCorrelation = double.NegativeInfinity;
                var aValues = Enumerable.Range(0, aWidth).Select(j => a[1, j]).ToArray();

                for (var i = 0; i < bWidth; i++)
                {
                    var shift = x + (i % 2 == 0 ? i / 2 : -(i + 1) / 2);
                    // columns of b beyond its ends count as 0
                    var bValues = Enumerable.Range(shift, aWidth).Select(k => k >= 0 && k < bWidth ? b[1, k] : 0).ToArray();
                    var correlation = Stats.pearsonCorrelation(aValues, bValues);
                    if (correlation > bestCorrelation)
                    {
                        bestCorrelation = correlation;
                        bestShift = shift;
                    }
                }

                return bestShift;
            }

            private int getXStartingOffset(XICGroup a, XICGroup b)
            {

                // The starting value is row 0 at the middle column of the first XIC in each group.
                var aStartValue = a.XICs[0][0, a.XICs[0].GetLength(1) / 2];
                var bStart = b.XICs[0].GetLength(1) / 2;
                var bStartValue = b.XICs[0][0, bStart];
                // The direction is chosen so that stepping moves b's value toward a's starting
                // value.
                var initialDir = bStartValue > aStartValue ? -1 : 1;

                var distance = Math.Abs(aStartValue - bStartValue);
                var offset = 0;

                var xCounter = 0;
                while (bStart > 0 && bStart < b.XICs[0].GetLength(1) - 1)
                {
                    xCounter += initialDir;
                    bStart += initialDir;
                    bStartValue = b.XICs[0][0, bStart];

                    if (!(Math.Abs(aStartValue - bStartValue) < distance))
                    {
                        // we have found the closest value, finish
                        break;
                    }

                    distance = Math.Abs(aStartValue - bStartValue);
                    offset = xCounter;

                }
                return offset;
            }

        }

        /// <summary>
        /// Holds the array reference it is given. Later changes to that array are visible through
        /// XICs.
        /// </summary>
        public class XICGroup
        {
            /* Fields */
            private float[][,] xics;

            /* Construction */
            /// <summary>
            /// The constructor
            /// </summary>
            public XICGroup(float[][,] xics)
            {
                this.xics = xics;
            }

            /// <summary>
            /// Method returns all XICs
            /// </summary>
            public float[][,] XICs
            {
                get { return xics; }
            }
        }
    }
}
