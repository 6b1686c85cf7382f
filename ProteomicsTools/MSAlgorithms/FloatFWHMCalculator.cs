using System;
using System.Linq;

namespace ProteomicsTools.MSAlgorithms
{
    class FloatFWHMCalculator
    {
        /// <summary>
        /// Peak width at the given fraction of the apex intensity. Row 0 of trace holds the time
        /// axis and row 1 the intensity. With the default factor 0.5 this is the full width at half
        /// maximum. Returns 0, with both edges set to the apex time, when no span of at least two
        /// points is found.
        /// </summary>
        internal static double calculateFWHM(float[,] trace, int apex, out double leftValue, out double rightValue, double factor = 0.5, double minValue = 0, bool halfTimeBoundryRule = false)
        {
            // Threshold height, for example an apex of 1000 with factor 0.5 gives 500.
            double fwhm = trace[1, apex] * factor;
            // Upper slice 10% above the apex. A neighbour must stay below it to count as
            // descending, so small jitter does not stop the walk at the top.
            double fm = trace[1, apex] * 1.1;
            int left = apex;
            int right = apex;
            findBoundries(trace, ref left, ref right, fwhm, fm, minValue, halfTimeBoundryRule);
            // Pulls each edge back inward while the neighbour toward the apex is lower, so neither
            // edge sits on a local dip.
            fixBoundriesToLastValidPoint(trace, ref left, ref right);

            // Clamps both indices into the trace, so the left+1 and right-1 reads below stay in
            // range whenever left < right.
            left = Math.Min(Math.Max(left, 0), trace.GetLength(1) - 1);
            right = Math.Max(0, Math.Min(right, trace.GetLength(1) - 1));

            if (left < right)
            {
                // Interpolates at the threshold only when it falls strictly between the edge point
                // and its inner neighbour. Otherwise the edge intensity itself is used.
                double leftY = (fwhm > trace[1,left] && fwhm < trace[1,left+1]) ? fwhm : trace[1,left];
                double rightY = (fwhm > trace[1, right] && fwhm < trace[1, right-1]) ? fwhm : trace[1, right];
                // Equal intensities would make the interpolation divide by zero, so the raw time
                // of the edge point is taken instead.
                leftValue = (trace[1, left] == trace[1, left + 1]) ? trace[0, left] : BGSStatistics.Stats.Stats.newtonInterpolation(leftY, trace[1, left], trace[0, left], trace[1, left + 1], trace[0, left + 1]);
                rightValue = (trace[1, right] == trace[1, right-1]) ? trace[0, right] : BGSStatistics.Stats.Stats.newtonInterpolation(rightY, trace[1, right], trace[0, right], trace[1, right-1], trace[0, right - 1]);                
                return rightValue - leftValue;
            }
            leftValue = trace[0, apex];
            rightValue = leftValue;
            return 0;
        }

        /// <summary>
        /// Calculates the index-boundries of the peak in the trace
        /// </summary>
        /// <param name="trace">array containing chromatography information</param>
        /// <param name="left">starting index of the peak</param>
        /// <param name="right">ending index of the peak</param>
        /// <param name="hm">upper bound of valid values for starting and ending index positions</param>
        /// <param name="fm">lower bound of valid values for starting and ending index positions</param>
        /// <param name="minValue">do not allow values below this value as start and end positions</param>
        internal static void findBoundries(float[,] trace, ref int left, ref int right, double hm, double fm, double minValue, bool halfTimeBoundryRule = false) 
        {
            bool leftOut = false, rightOut = false;            
            // With halfTimeBoundryRule, once a side drops below the midpoint between the threshold
            // and the upper slice, it must stay under lowerSlice to keep walking, a stricter bound
            // than fm.
            double middleSlice = (fm + hm) / 2;
            double lowerSlice = middleSlice + (fm - middleSlice) * 0.2f; //we go a little back down, sometimes jitter in the measurements prevent true upper bound to surface
            bool halfLeft = false, halfRight = false;
            // Each side walks outward one point per iteration until it stops on its own. The loop
            // ends only when both sides are done.
            while (!leftOut | !rightOut)
            {
                if (left > 0 && trace[1, left] > hm)
                {
                    if (((halfLeft) ? trace[1, left] < lowerSlice : trace[1, left] < fm) && trace[1, left] > minValue) //if the peak is decreasing move to the left   
                    {
                        left--;
                        if (halfTimeBoundryRule && trace[1, left] < middleSlice)
                            halfLeft = true;                                                                      
                    }
                    else leftOut = true;
                }
                else leftOut = true;
                if (right < trace.GetLength(1) - 1 && trace[1, right] > hm)
                {
                    if (((halfRight) ? trace[1, right] < lowerSlice : trace[1, right] < fm) && trace[1, right] > minValue) //if the peak is decreasing move to the right
                    {
                        right++;
                        if (halfTimeBoundryRule && trace[1, right] < middleSlice)
                            halfRight = true;                                                
                    }
                    else rightOut = true;
                }
                else rightOut = true;
            }
        }

        /// <summary>
        /// Moves left right and right left while the point inward is lower. The edges are always
        /// kept at least two indices apart.
        /// </summary>
        internal static void fixBoundriesToLastValidPoint(float[,] trace, ref int left, ref int right)
        {
            bool leftOut = false, rightOut = false;
            while (!leftOut | !rightOut)
            {
                if (left < trace.GetLength(1) - 1 && trace[1, left] > trace[1, left + 1] && left < right - 1)
                {
                    left++;
                }
                else leftOut = true;
                if (right > 0 && trace[1, right] > trace[1, right - 1] && right > left + 1)
                {
                    right--;
                }
                else rightOut = true;
            }
        }
    }
}
