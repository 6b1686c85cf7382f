/*
 * Turns an already centroided scan into peaks by taking each data point as its own peak, with no
 * peak-shape fitting. The scan is a 2×n array, with row 0 as m/z and row 1 as intensity. Points
 * below cutoffThreshold or outside the optional inclusive m/z bounds are skipped, and each kept
 * peak records its column index.
 */
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using System.Collections.Generic;

namespace ProteomicsTools.MSAlgorithms
{
    public class FloatCentroidedMSPeakDetector : FloatMSPeakDetector
    {
        public FloatCentroidedMSPeakDetector(double cutoffThreshold = 2)
             : base(40, cutoffThreshold, null)
        {  
        }

        public override List<MSPeak> detect(float[,] scan, float? startMZ = null, float? endMZ = null)
        {
            List<MSPeak> resultingMSPeaks = new List<MSPeak>(scan.GetLength(1));
            for (int iScan = 0; iScan < scan.GetLength(1); iScan++)
            {
                if (scan[1, iScan] >= cutoffThreshold)
                {
                    if (startMZ == null || scan[0, iScan] >= startMZ)
                    {
                        if (endMZ == null || scan[0, iScan] <= endMZ)
                        {
                            resultingMSPeaks.Add(
                                 new MSPeak(scan[0, iScan], scan[0, iScan], scan[1, iScan], iScan, scan[0, iScan])
                            );
                        }
                    }
                }

            }
            return resultingMSPeaks;
        }
    }
}
