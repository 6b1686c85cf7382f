/*
 * Sums the most intense point in the window with each direct neighbour that lies closer to it in
 * m/z than the window half-width. It reports the intensity-weighted mean m/z of those points, with
 * the sum as the intensity. The strategy reports that it corrects for the cutoff itself, so the
 * builder keeps raw intensities.
 */
namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    public class SumIntensitiesStrategy : MaxIntensityStrategy
    {
        public override MSDataPoint getDataPoint(float[,] values, int index, float q3, float lowerBound, float upperBound, float cutoff, bool isNewCentroid)
        {
            float window = upperBound - q3;
            int scan = getMZIndex(values, index, q3, lowerBound, upperBound);
            if (scan >= 0)
            {
                // Example: window 0.01, with neighbours 0.004 below and 0.02 above the chosen
                // point, gives a sum over the chosen point and its left neighbour only.
                int scanStart = scan > 0 && (values[0, scan] - values[0, scan - 1]) < window ? scan - 1 : -1;
                int scanEnd = scan < values.GetLength(1) - 1 && (values[0, scan + 1] - values[0, scan]) < window ? scan + 1 : -1;

                float sum = 0;
                float sum_x = 0;
                int n = 0;
                foreach (int curScan in new int[] { scanStart, scan, scanEnd })
                {
                    if (curScan >= 0)
                    {
                        float correctIntensity = values[1, curScan];
                        sum += correctIntensity;
                        sum_x += values[0, curScan]*correctIntensity;
                        ++n;
                    }
                }
                // Weighted mean m/z; e.g. points (500.000, 100) and (500.004, 300) give 500.003
                // with intensity 400.
                float m = sum_x / sum;
                float actualIntensity = sum;
                return new MSDataPoint(0, m, actualIntensity) { index = scan };
            }
            return null;
        }

        public override bool performsCutoffCorrection()
        {
            return true;
        }

        public override string ToString()
        {
            return "Sum intensity strategy";
        }
    }
}
