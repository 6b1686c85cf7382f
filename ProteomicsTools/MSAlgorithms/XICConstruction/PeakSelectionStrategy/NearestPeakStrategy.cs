/*
 * Selects a local maximum among the points from the start index up to upperBound, tagging each
 * candidate with q3 and ranking candidates with MSDataPoint's own ordering. If no local maximum is
 * found, it returns the most intense point scanned, or -1 when only proper peaks are requested.
 */
using System;
using System.Collections.Generic;
using BGSStatistics.Stats;
using EnvironmentVariables;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    public class NearestPeakStrategy : SelectionStrategy
    {
        bool returnOnlyPeaks;

        public NearestPeakStrategy() : this(false) {}
        public NearestPeakStrategy(bool onlyReturnProperPeaks) {
            returnOnlyPeaks = onlyReturnProperPeaks;
        }

        protected override int doGetMZIndex(float[,] values, int index, float q3, float lowerBound, float upperBound)
        {
            List<MSDataPoint> peaks = new List<MSDataPoint>();
            int maxIndex = index;
            for (int i = index; i >= 0 && i<values.GetLength(1)-1 && values[0, i] < upperBound; i++)
            {
                if (i > 0)
                {
                    maxIndex = values[1, i] > values[1, maxIndex] ? i : maxIndex;
                    // A local maximum is strictly higher than both neighbours; the loop stops
                    // before the last element, so i + 1 is always in range here.
                    if (values[1, i - 1] < values[1, i] && (values[1, i + 1 < values.GetLength(1) ? i+1 : i] < values[1, i]))
                    {
                        MSDataPoint peak = new MSDataPoint(0, values[0, i], values[1, i], (float)q3);
                        peak.index = i;
                        peaks.Add(peak);
                    }
                }
            }
            if (peaks.Count == 0) {
                if (returnOnlyPeaks) {
                    return -1;
                }

                return maxIndex;
            }
            peaks.Sort();

            return peaks[0].index;
        }

        public override string ToString()
        {
            return "Nearest maximum strategy";
        }
    }
}
