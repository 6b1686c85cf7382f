/*
 * Decides whether a sample in a scan is a local maximum and, if so, builds an MSPeak whose apex
 * m/z is refined between samples. Scans are two-row arrays, with row 0 holding m/z and row 1
 * holding intensity. The Single and Double forms are handled by parallel copies of the same logic.
 * The shared getMZForPeak fits a parabola through the logarithms of the three intensities around
 * the apex. BrukerPeak accepts an apex above either neighbour, while ThermoSciexPeak accepts only
 * one above both; on a tie with a neighbour, the sample two columns away decides.
 */
using System;
using System.Linq;

namespace ProteomicsTools
{
    namespace MSAlgorithms.PeakDefinitions
    {

        public abstract class APeakDefinition : IPeakDefinition
        {
            public abstract MSPeak getPeak(Single[,] scan, Int32 start, Int32 end, Int32 apex);
            public abstract MSPeak getPeak(double[,] scan, Int32 start, Int32 end, Int32 apex);

            /// <summary>
            /// Returns the vertex of the parabola through (m/z, ln intensity) at apex-1, apex and
            /// apex+1, which is the centre of a Gaussian-shaped peak; apex needs a column on each
            /// side. Intensities below 1 are raised to 1, so each logarithm is defined and
            /// non-negative.
            /// </summary>
            public Single getMZForPeak(Double[,] scan, Int32 apex)
            {
                var top = Math.Log(Math.Max(1, scan[1, apex])) - Math.Log(Math.Max(1, scan[1, apex + 1]));
                var middle = Math.Log(Math.Max(1, scan[1, apex + 1])) - Math.Log(Math.Max(1, scan[1, apex - 1]));
                var bottom = Math.Log(Math.Max(1, scan[1, apex - 1])) - Math.Log(Math.Max(1, scan[1, apex]));

                var sIntxMZSq = (top * Math.Pow(scan[0, apex - 1], 2) + middle * Math.Pow(scan[0, apex], 2) + bottom * Math.Pow(scan[0, apex + 1], 2));
                var sInt = top * scan[0, apex - 1];
                sInt += middle * scan[0, apex];
                sInt += bottom * scan[0, apex + 1];

                // For m/z 100, 101, 102 with log intensities 1, 2, 1: top is 1, middle 0 and
                // bottom -1, so sIntxMZSq = 10000 - 10404 = -404, sInt = 100 - 102 = -2, and prec
                // = -404 / -2 * 0.5 = 101.
                var prec = sIntxMZSq / sInt * 0.5;

                // Equal log intensities at all three points make every weight zero, giving NaN or
                // infinity, so the raw apex m/z is returned instead.
                return (double.IsInfinity(prec) || double.IsNaN(prec)) ? (Single)scan[0, apex] : (Single)prec;
            }

            /// <summary>
            /// Same fit for Single scans; the arithmetic still runs in Double before the result is
            /// narrowed.
            /// </summary>
            public Single getMZForPeak(Single[,] scan, Int32 apex)
            {
                var top = Math.Log(Math.Max(1, scan[1, apex])) - Math.Log(Math.Max(1, scan[1, apex + 1]));
                var middle = Math.Log(Math.Max(1, scan[1, apex + 1])) - Math.Log(Math.Max(1, scan[1, apex - 1]));
                var bottom = Math.Log(Math.Max(1, scan[1, apex - 1])) - Math.Log(Math.Max(1, scan[1, apex]));

                var sIntxMZSq = (top * Math.Pow(scan[0, apex - 1], 2) + middle * Math.Pow(scan[0, apex], 2) +
                    bottom * Math.Pow(scan[0, apex + 1], 2));
                var sInt = top * scan[0, apex - 1];
                sInt += middle * scan[0, apex];
                sInt += bottom * scan[0, apex + 1];

                var prec = sIntxMZSq / sInt * 0.5;

                return (double.IsInfinity(prec) || double.IsNaN(prec)) ? scan[0, apex] : (Single)prec;
            }

            protected APeakDefinition()
            {
            }
        }

        /// <summary>
        /// BrukerPeak defines a peak as a point that is higher than at least one of its neighbours.
        /// </summary>
        public class BrukerPeak : APeakDefinition
        {
            #region Public methods
            /// <summary>
            /// getPeak - returns an MSPeak for a given index within an observations array.
            /// </summary>
            public override MSPeak getPeak(Double[,] scan, Int32 start, Int32 end, Int32 apex)
            {
                MSPeak point = null;

                // CompareTo gives a negative value when the neighbour is lower than the apex.
                var preCompare = scan[1, apex - 1].CompareTo(scan[1, apex]);
                var postCompare = scan[1, apex + 1].CompareTo(scan[1, apex]);

                // On a tie, the sample two columns out is compared instead, so a flat top of two
                // equal samples can still count as a peak; if that column lies off the scan, the
                // tie stays 0.
                if (preCompare == 0 && apex - 2 >= 0) preCompare = scan[1, apex - 2].CompareTo(scan[1, apex]);
                if (postCompare == 0 && apex + 2 < scan.GetLength(1)) postCompare = scan[1, apex + 2].CompareTo(scan[1, apex]);

                // One side falling away is enough here, so a point on a rising slope with one
                // lower neighbour also passes; otherwise null is returned.
                if (preCompare < 0 || postCompare < 0)
                {
                    var mz = getMZForPeak(scan, apex);
                    // The peak takes the m/z at start and end, the apex intensity, the apex index
                    // and the refined m/z from getMZForPeak.
                    point = new MSPeak((Single)scan[0, start], (Single)scan[0, end], (Single)scan[1, apex], apex, mz);
                }
                return point;
            }

            /// <summary>
            /// Single version of the same test, passing the scan values without casts.
            /// </summary>
            public override MSPeak getPeak(Single[,] scan, Int32 start, Int32 end, Int32 apex)
            {
                MSPeak point = null;

                var preCompare = scan[1, apex - 1].CompareTo(scan[1, apex]);
                var postCompare = scan[1, apex + 1].CompareTo(scan[1, apex]);

                if (preCompare == 0 && apex - 2 >= 0) preCompare = scan[1, apex - 2].CompareTo(scan[1, apex]);
                if (postCompare == 0 && apex + 2 < scan.GetLength(1)) postCompare = scan[1, apex + 2].CompareTo(scan[1, apex]);

                if (preCompare < 0 || postCompare < 0)
                {
                    point = new MSPeak(scan[0, start], scan[0, end], scan[1, apex],
                                       apex, getMZForPeak(scan, apex));
                }

                return point;
            }
            #endregion
        }

        public class ThermoSciexPeak : APeakDefinition
        {
            #region Public methods
            /// <summary>
            /// getPeak - returns an MSPeak for a given index within an observations array.
            /// </summary>
            public override MSPeak getPeak(Double[,] scan, Int32 start, Int32 end, Int32 apex)
            {
                MSPeak point = null;

                // The apex must have a column on each side, so the first and last samples never
                // qualify and give null.
                if (apex > 0 && apex < scan.GetLength(1) - 1)
                {
                    var preCompare = scan[1, apex - 1].CompareTo(scan[1, apex]);
                    var postCompare = scan[1, apex + 1].CompareTo(scan[1, apex]);

                    if (preCompare == 0 && apex - 2 >= 0) preCompare = scan[1, apex - 2].CompareTo(scan[1, apex]);
                    if (postCompare == 0 && apex + 2 < scan.GetLength(1)) postCompare = scan[1, apex + 2].CompareTo(scan[1, apex]);

                    // Unlike BrukerPeak, both sides must fall away after tie handling, so only
                    // true local maxima are returned.
                    if (preCompare < 0 && postCompare < 0)
                    {
                        var mz = getMZForPeak(scan, apex);
                        point = new MSPeak((Single)scan[0, start], (Single)scan[0, end], (Single)scan[1, apex], apex, mz);
                    }
                }


                return point;
            }

            /// <summary>
            /// Single version of the same bounded, two-sided test.
            /// </summary>
            public override MSPeak getPeak(Single[,] scan, Int32 start, Int32 end, Int32 apex)
            {
                MSPeak point = null;

                if (apex > 0 && apex < scan.GetLength(1) - 1)
                {
                    var preCompare = scan[1, apex - 1].CompareTo(scan[1, apex]);
                    var postCompare = scan[1, apex + 1].CompareTo(scan[1, apex]);

                    if (preCompare == 0 && apex - 2 >= 0) preCompare = scan[1, apex - 2].CompareTo(scan[1, apex]);
                    if (postCompare == 0 && apex + 2 < scan.GetLength(1)) postCompare = scan[1, apex + 2].CompareTo(scan[1, apex]);

                    if (preCompare < 0 && postCompare < 0)
                    {
                        point = new MSPeak(scan[0, start], scan[0, end], scan[1, apex],
                                           apex, getMZForPeak(scan, apex));
                    }
                }

                return point;
            }
            #endregion
        }
    }
}
