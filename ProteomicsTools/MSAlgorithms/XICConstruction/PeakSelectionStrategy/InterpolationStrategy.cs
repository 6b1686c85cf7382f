/*
 * Estimates the intensity exactly at q3 by interpolating between the two spectrum points that
 * bracket it. The nearest point is first found within a window widened by half its width on each
 * side. The returned point carries q3 itself as its m/z, and null comes back when no neighbour
 * exists on the needed side.
 */
using BGSStatistics.Stats;
using EnvironmentVariables;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    public class InterpolationStrategy : NearestMZStrategy
    {
        public override MSDataPoint getDataPoint(float[,] values, int index, float q3, float lowerBound, float upperBound, float offset, bool isNewCentroid)
        {
            float window = upperBound - q3;
            float newLowerBound = lowerBound - window * 0.5f;
            float newUpperBound = upperBound + window * 0.5f;
            int ind = getMZIndex(values, index, q3, newLowerBound, newUpperBound);
            if (ind >= 0)
            {
                // The second point is the left neighbour when q3 is below the nearest point, the
                // right neighbour when q3 is above it, and the same point on an exact match; it is
                // -1 when the nearest point sits at the array edge on q3's side.
                int ind2 = (ind > 0 && q3 < values[0, ind]) ? ind - 1
                    : ((ind < values.GetLength(1) - 1 && q3 > values[0, ind]) ? ind + 1 : (q3 == values[0, ind] ? ind : -1));

                if (ind2 >= 0)
                {
                    // Orders the pair so the interpolation receives the lower m/z first.
                    if (ind > ind2)
                    {
                        EnvironmentVariables.Util.Swap(ref ind, ref ind2);
                    }

                    double value = ind == ind2 ? values[1, ind] :
                          Stats.newtonInterpolation(q3, values[0, ind], values[1, ind], values[0, ind2], values[1, ind2]);
                    return new MSDataPoint(0, q3, (float)value) { index = ind };
                }
            }
            return null;
        }

        public override string ToString()
        {
            return "Interpolation strategy";
        }
    }
}
