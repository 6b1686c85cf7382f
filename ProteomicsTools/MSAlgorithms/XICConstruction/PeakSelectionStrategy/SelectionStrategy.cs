/*
 * Base for the per-spectrum peak pickers: getMZIndex checks the start index and delegates to each
 * subclass's doGetMZIndex, and getDataPoint turns the chosen index into a data point. When nothing
 * is chosen and recovery is allowed for profile data, a fallback interpolates the intensity at q3
 * from the pair of points bracketing it. toWindowStart moves a start index to the point nearest
 * the lower bound, so the subclasses can scan forward from there.
 */
using System;
using BGSStatistics.Stats;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    public abstract class SelectionStrategy
    {
        protected PolinomialRegression mzTube;

        public bool AllowDatapointRecovery = true;

        public SelectionStrategy() { }

        /// <summary>
        /// Steps right while the next point is strictly closer to lowerBound, then left while the
        /// previous point is at least as close, so ties resolve to the leftmost point. E.g. m/z
        /// 499.98, 499.995 and 500.01 with lowerBound 499.99 end at 499.995.
        /// </summary>
        public virtual int toWindowStart(float[,] values, int index, float q3, float lowerBound, float upperBound)
        {
            int length = values.GetLength(1);
            if (index >= 0 && index < length)
            {
                float original = Math.Abs(values[0, index] - lowerBound);
                while (index < values.GetLength(1) - 1 && Math.Abs(values[0, index + 1] - lowerBound) < original)
                {
                    index++;
                    original = Math.Abs(values[0, index] - lowerBound);
                }
                while (index > 0 && Math.Abs(values[0, index - 1] - lowerBound) <= original)
                {
                    index--;
                    original = Math.Abs(values[0, index] - lowerBound);
                }
                return index;
            }
            return -1;
        }

        public int getMZIndex(float[,] values, int index, float q3, float lowerBound, float upperBound)
        {
            if (index >= 0 && index < values.GetLength(1))
            {
                return doGetMZIndex(values, index, q3, lowerBound, upperBound);
            }
            return -1;
        }

        public virtual MSDataPoint getDataPoint(float[,] values, int index, float q3, float lowerBound, float upperBound, float cutoff, bool isNewCentroid)
        {
            int scan2 = getMZIndex(values, index, q3, lowerBound, upperBound);
            if (scan2 >= 0)
            {
                return new MSDataPoint(0, values[0, scan2], values[1, scan2]) { index = scan2 };
            }
            else if(AllowDatapointRecovery && !isNewCentroid) {
                try
                {
                    return interpolateDataPoint(index,q3,values);
                }
                catch { }
            }
            return null;
        }

        protected abstract int doGetMZIndex(float[,] values, int index, float q3, float lowerBound, float upperBound);

        /// <summary>
        /// Moves from index toward q3 one pair at a time until a pair's m/z values bracket q3,
        /// returning null if it leaves the array, then interpolates the intensity there. The
        /// returned point keeps the pair's lower m/z, not q3.
        /// </summary>
        private MSDataPoint interpolateDataPoint(int index, float q3,float[,] values) {
            if (index >= 0 && index < values.GetLength(1) - 1) {
                int searchDirection = q3 > values[0, index] ? 1 : -1;
                float lb = values[0, index];
                float ub = values[0, index + 1];
                while (!Stats.between<float>(q3, lb, ub)) {
                    index += searchDirection;
                    if (index < 0 || index >= values.GetLength(1) - 1) { return null; }
                    lb = values[0, index];
                    ub = values[0, index + 1];
                }
                float intensity = (float)Stats.newtonInterpolation(q3, values[0, index], values[1, index], values[0, index + 1], values[1, index + 1]);
                return new MSDataPoint(0, values[0, index], intensity) {index = index};
            }
            return null;
        }

        public virtual bool performsCutoffCorrection()
        {
            return false;
        }
    }
}
