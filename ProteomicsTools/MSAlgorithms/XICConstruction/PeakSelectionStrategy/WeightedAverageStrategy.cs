/*
 * Finds the hit through the inherited getMZIndex, then pools it with each directly adjacent point
 * closer than the window, giving an intensity-weighted m/z and a per-point intensity.
 */
namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    /// <summary>
    /// Same neighbourhood as the sum strategy, but it reports the mean intensity. For example, 10,
    /// 20 and 30 give 20.
    /// </summary>
    public class WeightedAverageStrategy : MaxIntensityStrategy
    {
        public override MSDataPoint getDataPoint(float[,] values, int index, float q3, float lowerBound, float upperBound, float offset, bool isNewCentroid)
        {
            // The window is the distance from q3 up to upperBound, and a neighbour counts only if
            // its m/z gap to the hit is strictly smaller.
            float window = upperBound - q3;
            int scan = getMZIndex(values, index, q3, lowerBound, upperBound);
            if (scan >= 0)
            {
                // A value of -1 marks a missing neighbour, which the loop skips.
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
                        sum_x += values[0, curScan] * correctIntensity;
                        ++n;
                    }
                }
                float m = sum_x / sum;
                // n is 1 to 3, so points at m/z 100 and 101 with intensities 10 and 30 give m
                // 100.75 and intensity 20.
                float actualIntensity = sum / n;
                return new MSDataPoint(0, m, actualIntensity) { index = scan };
            }
            return null;
        }

        public override string ToString()
        {
            return "Weighted average strategy";
        }
    }
}
