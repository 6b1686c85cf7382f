/*
 * Finds peaks in a scan held as a two-row array, where row 0 is m/z and row 1 is intensity, in
 * float and double classes with the same logic. detect picks an index range, then tests each point
 * above the cutoff with isMaxInNeighborhood, which checks that no point within an m/z tolerance
 * window of it is higher. getPeak then widens the bounds over contiguous above-cutoff points
 * inside that window and hands them to the peak definition, which builds the MSPeak. The tolerance
 * comes from a regression evaluated at each apex m/z.
 */
using TELVOTROStatistics.Stats;
using EnvironmentVariables;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using System;
using System.Collections.Generic;

namespace ProteomicsTools.MSAlgorithms
{
    public class FloatMSPeakDetector
    {
        /// <summary>
        /// Maps an apex m/z to the m/z distance searched on each side of it in isMaxInNeighborhood.
        /// </summary>
        protected IRegression peakToleranceRegression = null;
        /// <summary>
        /// A point must strictly exceed this intensity to be tested as an apex or included in a
        /// span. It is also the floor of the neighbourhood stop level.
        /// </summary>
        protected double cutoffThreshold = 2.0;
        /// <summary>
        /// Builds the MSPeak from the left, right and apex indices. This default stays unless a
        /// constructor receives a non-null definition.
        /// </summary>
        protected APeakDefinition peakDefinition = new ThermoSciexPeak();
        private static double mzTolerancePPMDefault = 20.0;

        //Standard cutoff values
        public static double cutoffStandardValue = 2.0;

        /// <summary>
        /// The ppm value becomes a fraction before it reaches LinearRegression; for example, 40
        /// becomes 4e-5.
        /// </summary>
        public FloatMSPeakDetector(double mzTolerancePPM = 40.0, double cutoffThreshold = 2.0, APeakDefinition peakDefinition = null)
        {
            this.peakToleranceRegression = new LinearRegression(mzTolerancePPM / 1000000, 0);
            this.cutoffThreshold = cutoffThreshold;
            if (peakDefinition != null)
                this.peakDefinition = peakDefinition;
        }

        /// <summary>
        /// Uses the supplied regression as is for the tolerance window.
        /// </summary>
        public FloatMSPeakDetector(IRegression peakToleranceRegression, double cutoffThreshold = 2.0, APeakDefinition peakDefinition = null)
        {
            this.peakToleranceRegression = peakToleranceRegression;
            this.cutoffThreshold = cutoffThreshold;
            if (peakDefinition != null)
                this.peakDefinition = peakDefinition;
        }

        public IRegression PeakToleranceRegression { get { return peakToleranceRegression; } }

        /// <summary>
        /// Without bounds, index 1 through the second-to-last index are tested, because endIndex is
        /// exclusive. In a 10-point scan that is indices 1 to 8.
        /// </summary>
        public virtual List<MSPeak> detect(float[,] scan, float? startMZ = null, float? endMZ = null)
        {
            int startIndex = 1;
            int endIndex = scan.GetLength(1) - 1;
            if (startMZ != null)
            {
                startIndex = Util.jaggedBinarySearch(scan, startMZ.Value, 0);
                // A negative search result is complemented into an index, following the
                // Array.BinarySearch insertion-point convention.
                startIndex = startIndex >= 0 ? startIndex : ~startIndex;
                startIndex = Math.Max(startIndex, 0);
            }
            if (endMZ != null)
            {
                endIndex = Util.jaggedBinarySearch(scan, endMZ.Value, 0);
                endIndex = endIndex >= 0 ? endIndex : ~endIndex;
                // Clamping keeps the exclusive bound at or below the last index.
                endIndex = Math.Min(endIndex, scan.GetLength(1) - 1);
            }

            List<MSPeak> results = new List<MSPeak>(scan.GetLength(1));
            // Only the loop variable advances. getPeak's rewriting of left and right does not skip
            // ahead, so every point in the range is tested.
            for (; startIndex < endIndex; startIndex++)
            {
                if (scan[1, startIndex] > cutoffThreshold)
                {
                    int left = startIndex, right = startIndex;
                    // left and right come back as the window edges reached, and they cap how far
                    // getPeak may extend.
                    if (isMaxInNeighborhood(scan, startIndex, out left, out right))
                    {
                        MSPeak peak = getPeak(scan, ref left, ref right, startIndex);
                        if (peak != null)
                        {
                            results.Add(peak);
                        }
                    }
                }
            }

            results.TrimExcess();
            return results;
        }

        protected virtual bool isMaxInNeighborhood(float[,] scan, int apex, out int left, out int right)
        {
            double apexMz = scan[0, apex];
            // The tolerance is computed at this apex's m/z, so with a ppm-based regression the
            // window widens as m/z grows.
            double peakTolerance = peakToleranceRegression.predict(apexMz);

            left = apex;
            right = apex;

            //Check left
            double minValue = System.Math.Max(scan[1, apex] * 0.15, cutoffThreshold);
            // The stop level is 15% of the apex intensity or the cutoff, whichever is larger. With
            // an apex of 100 and a cutoff of 2 it is 15, so a walk ends after stepping onto a
            // point at or below 15.
            bool valid = true;
            // Each side walks outward while the next point lies within tolerance of the apex m/z.
            // A point higher than the apex sets valid to false and ends both walks, while an equal
            // point keeps valid true. The left walk never goes below index 1.
            while (left > 1 && (apexMz - scan[0, left - 1]) < peakTolerance && valid)
            {
                left -= 1;
                valid = scan[1, left] <= scan[1, apex];
                if (scan[1, left] <= minValue)
                    break;
            }
            // valid is part of this condition, so the right walk is skipped once the left walk has
            // found a higher point.
            while (right < (scan.GetLength(1) - 1) && (scan[0, right + 1] - apexMz) < peakTolerance && valid)
            {
                right += 1;
                valid = scan[1, right] <= scan[1, apex];
                if (scan[1, right] <= minValue)
                    break;
            }
            return valid;
        }

        /// <summary>
        /// Extends left and right from the apex while the adjacent point exceeds the cutoff,
        /// bounded by start and end and by the array edges. For example, with apex 10, window
        /// 7..13, points 8 to 12 above the cutoff and points 7 and 13 below it, the span is 8 to
        /// 12.
        /// </summary>
        public virtual MSPeak getPeak(float[,] scan, ref int start, ref int end, int apex)
        {
            int left = apex; int right = apex;
            while (left > start && left > 0 && scan[1, left - 1] > cutoffThreshold)
            {
                left--;
            }

            while (right < end && right < scan.GetLength(1) - 1 && scan[1, right + 1] > cutoffThreshold)
            {
                right++;
            }
            // start and end are both set just past the span, but detect does not read them
            // afterwards.
            start = right + 1;
            end = start;

            // detect drops a null result.
            return peakDefinition.getPeak(scan, left, right, apex);
        }

        private float getMZForPeak(float[,] scan, int apex)
        {
            double a = Math.Log(Math.Max(1f, scan[1, apex])) - Math.Log(Math.Max(1f, scan[1, apex + 1]));
            double b = Math.Log(Math.Max(1f, scan[1, apex + 1])) - Math.Log(Math.Max(1f, scan[1, apex - 1]));
            double c = Math.Log(Math.Max(1f, scan[1, apex - 1])) - Math.Log(Math.Max(1f, scan[1, apex]));

            double numerator = a * Math.Pow(scan[0, apex - 1], 2) + b * Math.Pow(scan[0, apex], 2) + c * Math.Pow(scan[0, apex + 1], 2);
            double denominator = a * scan[0, apex - 1];
            denominator += b * scan[0, apex];
            denominator += c * scan[0, apex + 1];

            return (float)(numerator / denominator * 0.5);
        }
    }

    /// <summary>
    /// Double-typed counterpart of FloatMSPeakDetector with the same steps. Its fields are public,
    /// and only detect is virtual here.
    /// </summary>
    public class DoubleMSPeakDetector
    {
        private static double mzTolerancePPMDefault = 20.0;
        public IRegression peakToleranceRegression = null;
        public double cutoffThreshold = 2.0;
        //Standard cutoff values
        public static double cutoffStandardValue = 2.0;
        public APeakDefinition peakDefinition = new ThermoSciexPeak();

        public DoubleMSPeakDetector(double mzTolerancePPM = 40.0, double cutoffThreshold = 2.0, APeakDefinition peakDefinition = null)
        {
            this.peakToleranceRegression = new LinearRegression(mzTolerancePPM / 1000000, 0);
            this.cutoffThreshold = cutoffThreshold;
            if (peakDefinition != null)
                this.peakDefinition = peakDefinition;
        }

        public DoubleMSPeakDetector(IRegression peakToleranceRegression, double cutoffThreshold = 2.0, APeakDefinition peakDefinition = null)
        {
            this.peakToleranceRegression = peakToleranceRegression;
            this.cutoffThreshold = cutoffThreshold;
            if (peakDefinition != null)
                this.peakDefinition = peakDefinition;
        }

        /// <summary>
        /// An exception anywhere in the scan is rethrown by the inner handler and absorbed by the
        /// outer one. Any failure therefore returns an empty list instead of the peaks found so
        /// far.
        /// </summary>
        public virtual List<MSPeak> detect(double[,] scan, double? startMZ = null, double? endMZ = null)
        {
            try
            {
                int startIndex = 1;
                int endIndex = scan.GetLength(1) - 1;
                if (startMZ != null)
                {
                    startIndex = Util.jaggedBinarySearch(scan, startMZ.Value, 0);
                    startIndex = startIndex >= 0 ? startIndex : ~startIndex;
                    startIndex = Math.Max(startIndex, 0);
                }
                if (endMZ != null)
                {
                    endIndex = Util.jaggedBinarySearch(scan, endMZ.Value, 0);
                    endIndex = endIndex >= 0 ? endIndex : ~endIndex;
                    endIndex = Math.Min(endIndex, scan.GetLength(1) - 1);
                }

                List<MSPeak> results = new List<MSPeak>(scan.GetLength(1));
                for (; startIndex < endIndex; startIndex++)
                {
                    try
                    {
                        if (scan[1, startIndex] > cutoffThreshold)
                        {
                            int left = startIndex, right = startIndex;
                            if (isMaxInNeighborhood(scan, startIndex, out left, out right))
                            {
                                MSPeak peak = getPeak(scan, ref left, ref right, startIndex);
                                if (peak != null)
                                {
                                    results.Add(peak);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                results.TrimExcess();
                return results;
            }
            catch
            {
            }
            return new List<MSPeak>();
        }

        /// <summary>
        /// Same windowed walk as the float version: a higher point within tolerance disqualifies
        /// the apex, and a point at or below the stop level ends that side.
        /// </summary>
        private bool isMaxInNeighborhood(double[,] scan, int apex, out int left, out int right)
        {
            double apexMz = scan[0, apex];
            double peakTolerance = peakToleranceRegression.predict(apexMz);

            left = apex;
            right = apex;

            //Check left
            double minValue = System.Math.Max(scan[1, apex] * .15, cutoffThreshold);
            bool valid = true;
            while (left > 1 && (apexMz - scan[0, left - 1]) < peakTolerance && valid)
            {
                left -= 1;
                valid = scan[1, left] <= scan[1, apex];
                if (scan[1, left] <= minValue)
                    break;
            }
            while (right < (scan.GetLength(1) - 1) && (scan[0, right + 1] - apexMz) < peakTolerance && valid)
            {
                right += 1;
                valid = scan[1, right] <= scan[1, apex];
                if (scan[1, right] <= minValue)
                    break;
            }
            return valid;
        }

        /// <summary>
        /// Same span extension as the float version, clipped to the isMaxInNeighborhood window.
        /// </summary>
        public MSPeak getPeak(double[,] scan, ref int start, ref int end, int apex)
        {
            int left = apex; int right = apex;
            while (left > start && left > 0 && scan[1, left - 1] > cutoffThreshold)
            {
                left--;
            }

            while (right < end && right < scan.GetLength(1) - 1 && scan[1, right + 1] > cutoffThreshold)
            {
                right++;
            }
            start = right + 1;
            end = start;

            return peakDefinition.getPeak(scan, left, right, apex);
        }
    }
}
