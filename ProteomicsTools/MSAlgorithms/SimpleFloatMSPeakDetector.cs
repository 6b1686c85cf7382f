/*
 * Float-scan peak detector in which a peak is the intensity-weighted centroid of the points from
 * start to end. An apex is accepted only if no point within the m/z tolerance on either side, as
 * predicted by peakToleranceRegression, is more intense.
 */
using BGSStatistics.Stats;
using MathNet.Numerics.Statistics;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using Optimum.UnitTesting;


namespace ProteomicsTools.MSAlgorithms
{
    public class SimpleFloatMSPeakDetector : FloatMSPeakDetector
    {
        public SimpleFloatMSPeakDetector(double mzTolerancePPM = 40,  double cutoffThreshold = 2, APeakDefinition peakDefinition = null) 
            : base(mzTolerancePPM, cutoffThreshold, peakDefinition)
        {
        }

        public SimpleFloatMSPeakDetector(IRegression peakToleranceRegression, double cutoffThreshold = 2, APeakDefinition peakDefinition = null) 
            : base(peakToleranceRegression, cutoffThreshold, peakDefinition)
        {

        }

        /// <summary>
        /// Sums intensity over start..end inclusive and divides the intensity-weighted m/z sum by
        /// it. For example, points (100.0, 1) and (100.2, 3) give a centroid of 100.15 and
        /// intensity 4. A zero intensity sum gives NaN. start and end are not changed.
        /// </summary>
        public override MSPeak getPeak(float[,] scan, ref int start, ref int end, int apex)
        {
            float intensitySum = 0;
            double weightedMZSum = 0;
            for (int i = start; i <= end; i++)
            {

                intensitySum += scan[1, i];
                weightedMZSum += scan[0, i] * scan[1, i];

            }
            weightedMZSum /= intensitySum;
            
            return new MSPeak(scan[0, start], scan[0, end], intensitySum, apex, (float)weightedMZSum);
        }

      
            

        /// <summary>
        /// Walks outward from the apex while neighbours stay within the tolerance, stopping at the
        /// first strictly more intense point. Equal intensities still count as a local maximum. The
        /// left walk never goes below index 1, and if it fails, the right walk does not run. left
        /// and right end at the last point inspected.
        /// </summary>
        protected override bool isMaxInNeighborhood(float[,] scan, int apex, out int left, out int right)
        {
            double currentMZ = scan[0, apex];
            bool maxInNeighodhood = true;
            double peakTolerance = peakToleranceRegression.predict(currentMZ);
            left = apex;
            right = apex;
          
            while (left > 1 && currentMZ - scan[0, left - 1] < peakTolerance && maxInNeighodhood)
            {
                left--;
                maxInNeighodhood = scan[1, left] <= scan[1, apex];   // left goes to inside looking for the peak with highest local intensity

            }
            while (right < scan.GetLength(1) - 1 && scan[0, right + 1] - currentMZ < peakTolerance && maxInNeighodhood)
            {
                right++;
                maxInNeighodhood = scan[1, right] <= scan[1, apex];  // rigth goes to inside looking for the peak with highest local intensity

            }
            return maxInNeighodhood;
        }
    }
}
