/*
 * Returns the point closest in m/z to q3, scanning forward from the start index up to upperBound.
 * The start index is kept when no later point is closer, so for a valid start index this strategy
 * never returns -1.
 */
using System;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    public class NearestMZStrategy : SelectionStrategy
    {
        public NearestMZStrategy() { }

        protected override int doGetMZIndex(float[,] values, int index, float q3, float lowerBound, float upperBound)
        {

            int minIndex = index;
            for (int i = index; i < values.GetLength(1) - 1 && values[0, i] < upperBound; i++)
            {
                if (i > 0)
                {
                    minIndex = Math.Abs(q3 - values[0, i]) < Math.Abs(q3 - values[0, minIndex]) ? i : minIndex;
                }
            }
            return minIndex;
        }

        public override string ToString()
        {
            return "Nearest m/z strategy";
        }
    }
}
