using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// Uses the basic Centroided peak detection found in DoubleMSPeakDetector, but it is dedicated to Centroided Data, i.e.,
    /// thrown away all but representative values (from specialized Centroid Detection), which saves space and time.
    /// Only drawback is, that no distinction between high intensity and number of high intensity peaks of a mass is possible
    /// </summary>
    public class DoubleCentroidedMSPeakDetector : DoubleMSPeakDetector
    {
        /// <summary>
        /// Uses a fixed tolerance argument of 40 and the given intensity cutoff, with a default of
        /// 2.
        /// </summary>
        public DoubleCentroidedMSPeakDetector(double cutoffThreshold = 2) : base(40, cutoffThreshold)
        { }

        public DoubleCentroidedMSPeakDetector(DoubleMSPeakDetector peakDetector) : base(peakDetector.peakToleranceRegression, peakDetector.cutoffThreshold, peakDetector.peakDefinition)
        { }

        /// <summary>
        /// Every point at or above the cutoff and inside the optional m/z bounds becomes its own
        /// peak. No neighbouring points are merged.
        /// </summary>
        public override List<MSPeak> detect(double[,] scan, double? startMZ = null, double? endMZ = null)
        {
            List<MSPeak> processedPeaks = new List<MSPeak>();
            for (int j = 0; j < scan.GetLength(1); j++)
            {
                if (scan[1, j] >= cutoffThreshold)
                {
                    if ((!startMZ.HasValue || scan[0, j] >= startMZ.Value) && (!endMZ.HasValue || scan[0, j] <= endMZ.Value))
                    {
                        // The m/z value fills all three m/z fields of the peak, and j is its index
                        // in the scan.
                        processedPeaks.Add(new MSPeak((float)scan[0, j], (float)scan[0, j], (float)scan[1, j], j, (float)scan[0, j]));
                    }
                }
            }
            return processedPeaks;
        }
    }
}
