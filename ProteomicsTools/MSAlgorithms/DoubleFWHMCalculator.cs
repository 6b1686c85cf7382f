/*
 * Measures the width of a peak in a two-row trace (positions in row 0, intensities in row 1) at a
 * fraction of the apex height, by default half. calculateFWHM walks outward from the apex with
 * findBoundries. It then pulls edges that overshot back inward with fixBoundriesToLastValidPoint,
 * clamps them to the array and interpolates the crossing position on each side. The width is the
 * right position minus the left.
 */
using System;
using System.Linq;
using BGSStatistics.Stats;
namespace ProteomicsTools.MSAlgorithms
{
    class DoubleFWHMCalculator
    {
        /// <param name="trace">1.second dim vlaue, 2. second dim intensity</param>
        internal static double calculateFWHM(double[,] trace,int apex,out double leftValue,out double rightValue, double factor=0.5,double minValue=0,bool halfTimeBoundryRule=false)
        {
            // The walk also stops at any point above 1.1 times the apex, so a higher neighbouring
            // peak is not taken into the width.
            double hm = trace[1, apex] * factor;            
            double fm = trace[1, apex]* 1.1;
            int leftIndex = apex;
            int rightIndex = apex;
                      
            findBoundries(trace, ref leftIndex, ref rightIndex, hm, fm, minValue, halfTimeBoundryRule);
            fixBoundriesToLastValidPoint(trace, ref leftIndex, ref rightIndex);
            leftIndex = Math.Min(Math.Max(leftIndex, 0), trace.GetLength(1) - 1);
            rightIndex = Math.Max(0, Math.Min(rightIndex, trace.GetLength(1) - 1));
            if (leftIndex < rightIndex)
            {
                // The threshold is used only when it lies strictly between the edge and its inner
                // neighbour; otherwise the edge's own intensity is used, so the result stays at
                // the edge point.
                double hmLeft = hm > trace[1, leftIndex] && hm < trace[1, leftIndex+1] ? hm : trace[1, leftIndex];                
                double hmRight = hm > trace[1, rightIndex] && hm < trace[1, rightIndex-1] ? hm : trace[1, rightIndex];
                // Equal intensities give no slope, so the edge position is taken directly.
                leftValue = trace[1, leftIndex] == trace[1, leftIndex + 1] ? trace[0, leftIndex] : Stats.newtonInterpolation(hmLeft, trace[1, leftIndex], trace[0, leftIndex],trace[1, leftIndex+1], trace[0, leftIndex+1]);
                rightValue = trace[1,rightIndex] == trace[1, rightIndex - 1] ? trace[0,rightIndex] : Stats.newtonInterpolation(hmRight, trace[1, rightIndex], trace[0, rightIndex], trace[1,rightIndex - 1], trace[0,rightIndex - 1]);
                return rightValue- leftValue;
            }
            else
            {
                // When the edges do not enclose at least two points the width is zero and both
                // sides report the apex position.
                leftValue = trace[0, apex];
                rightValue = leftValue;
                return 0;
            }

        }




        internal static void findBoundries(double[,] trace, ref int left, ref int right, double hm, double fm, double minValue, bool halfTimeBoundryRule = false)
        {
            bool leftFinished = false;
            bool rightFinished = false;
            // Example with apex 100 and factor 0.5: hm 50, fm 110, qm 80, maxQm 86. Under the
            // half-time rule, a side that steps onto a point below 80 may only continue through
            // points below 86.
            double qm =(fm+hm)/2;
            double maxQm = qm+(fm-qm)*0.20f ;
            bool leftbeyondMaxQm = false;
            bool rightbeyondMaxQm = false;
            // Each pass steps both sides once, and a side stops for good at the array end or at a
            // point not above hm or minValue.
            while (!leftFinished || !rightFinished)
            {
                if (left > 0 && trace[1, left] > hm)
                {
                    if (( leftbeyondMaxQm?trace[1, left] < maxQm:trace[1, left] < fm ) && trace[1, left] > minValue)
                    {
                        left--;
                        if (halfTimeBoundryRule && trace[1, left] < qm)
                            leftbeyondMaxQm = true;
                    }
                    else
                        leftFinished = true;
                }
                else
                    leftFinished = true;
                if (right < trace.GetLength(1) - 1 && trace[1, right] > hm)
                {
                    if ((rightbeyondMaxQm?trace[1, right] < maxQm:trace[1, right] < fm) && trace[1, right] > minValue)
                    {
                        right++;
                        if (halfTimeBoundryRule && trace[1, right] < qm)
                            rightbeyondMaxQm = true;
                    }
                    else
                        rightFinished = true;
                }
                else
                    rightFinished = true;
            }
        }


        internal static void fixBoundriesToLastValidPoint(double[,] trace, ref int left, ref int right)
        {
            bool leftFinished = false;
            bool rightFinished = false;
            while (!leftFinished || !rightFinished)
            {


                // An edge higher than its inner neighbour moves inward repeatedly, but the edges
                // never meet if they started apart.
                if (left < trace.GetLength(1) - 1 && trace[1, left] > trace[1, left + 1] && left < right-1)
                {
                    left++;
                }
                else
                    leftFinished = true;
                if (right > 0 && trace[1, right] > trace[1, right - 1]&& right > left+1)
                {
                    right--;                
                }
                else
                    rightFinished = true;

            }

        }
    }
}
