/*
 * Picks the most intense point near the target m/z, then widens a range around it by walking down
 * both flanks of the peak. It returns the intensity-weighted mean m/z, with the trapezoid area as
 * the intensity. The apex search range is first widened by one window width on each side; if
 * nothing is found there, the apex falls back to the neighbour pair that brackets the target.
 * findBoundries walks outward, and a second pass pulls each edge back inward while it still rises
 * away from the apex. The strategy reports that it corrects for the cutoff itself, so the builder
 * keeps raw intensities.
 */
using System;
using System.Linq;
using BGSStatistics.Stats;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    public class FullIntegrationStrategy : MaxIntensityStrategy
    {
        /// <summary>
        /// Fraction of the apex intensity below which the boundary walk stops.
        /// </summary>
        private float factor = 0.25f;

        public override MSDataPoint getDataPoint(float[,] values, int index, float q3, float lowerBound, float upperBound, float offset, bool isNewCentroid)
        {
            // window is the distance from q3 to the upper bound; e.g. q3 500 with bounds 499.99 to
            // 500.01 gives window 0.01, so the apex search runs over llb 499.98 to uup 500.02.
            float window = upperBound - q3;
            double errorWindow = window;
            float llb = lowerBound - (float)errorWindow;
            float uup = upperBound + (float)errorWindow;
            int apexIndex = getMZIndex(values, index, q3, llb, uup);

            // No apex in range: the loop checks only i = index - 1 and i = index, taking the more
            // intense point of a pair whose m/z values straddle q3; if neither pair straddles it,
            // the start index itself is used.
            if (apexIndex < 0)
            {
                apexIndex = index;
                for (int i = apexIndex - 1; i < index + 1; i++)
                {
                    if (i >= 0 && values[0, i] <= q3 && i<values.GetLength(1)-1 && values[0, i + 1] >= q3)
                    {
                        apexIndex = values[1, i] > values[1, i + 1] ? i : i + 1;
                    }
                }
            }

            try
            { 
                if (apexIndex >= 0)
                {
                    int scan2 = apexIndex;
                    float apexIntensity = values[1, scan2];
                    // Apex intensity 1000 gives a stop level of 250 and an upper limit of 1200 for
                    // the walk; the minimum of 20 passed next also ends it.
                    float floatingMaximum = apexIntensity * factor;
                    float fmUp = apexIntensity * 1.2f;
                    int left = scan2 - 1;
                    int right = scan2 + 1;

                    findBoundries(values, ref left, ref right, floatingMaximum, fmUp,20f);
                    fixBoundriesToLastValidPoint(values, ref left, ref right, scan2);

                    // Keeps both edges inside the array before integrating, since the walk starts
                    // one step beyond the apex.
                    left = Math.Min(Math.Max(left, 0), values.GetLength(1) - 1);
                    right = Math.Max(0, Math.Min(right, values.GetLength(1) - 1));

                    double total = 0;
                    double area = 0;
                    double avg_x = 0;
                    int n = 0;
                    for (int i = left; i <= right; i++)
                    {
                        if (i > left)
                        {
                            // Trapezoid rule over m/z between neighbours; e.g. points (500.00,
                            // 100) and (500.01, 300) add 0.01 * 0.5 * 400 = 2.
                            area += (values[0, i] - values[0, i - 1]) * 0.5 * (values[1, i] + values[1, i - 1]);
                        }
                        if (i >= 0)
                        {
                            total += values[1, i];
                            avg_x += values[0, i] * values[1, i];
                            ++n;
                        }
                    }
                    // Intensity-weighted mean m/z; if every intensity in the range is zero, this
                    // is 0/0 and gives NaN.
                    float actualValue = (float)(avg_x / total);
                    // The centroid m/z becomes the measured mass and the area becomes the
                    // intensity, and the apex index is kept so the caller can narrow its next
                    // search.
                    return new MSDataPoint(0, (float)actualValue, (float)area) { index = apexIndex };
                }

            }
            catch (Exception e)
            {
                // Any indexing exception is written to the console and the method returns null.
                Console.WriteLine(e);
            }
            return null;
        }

        public override string ToString()
        {
            return "Full integration strategy";
        }

        /// <summary>
        /// Walks left and right one step per round until both sides stop. A side moves while its
        /// point is above hm and above minValue. Before that side has dipped below the midpoint (fm
        /// - hm) / 2, the point must also be below fm; after the dip, it moves only while the flank
        /// keeps descending outward. Example with hm 250 and fm 1200: the midpoint is 475, so once
        /// a flank reaches 300, it continues only while each next outer point is lower than its
        /// inner neighbour and above 250.
        /// </summary>
        public static void findBoundries(float[,] trace, ref int left, ref int right, float hm, float fm, float minValue)
        {
            bool continueLeft = false;
            bool continueRight = false;
            float halfMaximum = (fm - hm) * 0.5f;
            bool fmTransgressionLeft = false;
            bool fmTransgresstionRight = false;
            while (!(continueLeft && continueRight))
            {
                if (left > 0 && trace[1, left] > hm && 
                    ((!fmTransgressionLeft && trace[1, left] < fm) || 
                     ((fmTransgressionLeft && (trace[1, left] < trace[1, left + 1]))
                     )) && trace[1, left] > minValue)
                {
                    if (trace[1, left] < halfMaximum)
                    {
                        fmTransgressionLeft = true;
                    }
                    --left;
                }
                else
                {
                    continueLeft = true;
                }

                if (right < trace.GetLength(1) - 1 && trace[1, right] > hm && 
                    ((!fmTransgresstionRight && trace[1, right] < fm) || 
                      ((fmTransgresstionRight && (trace[1, right] < trace[1, right-1])))) 
                    && trace[1, right] > minValue
                    )
                {
                    if (trace[1, right] < halfMaximum)
                    {
                        fmTransgresstionRight = true;
                    }
                    ++right;
                }
                else
                {
                    continueRight = true;
                }
            }
        }

        /// <summary>
        /// True makes the builder choose the no-subtraction intensity correction for this strategy.
        /// </summary>
        public override bool performsCutoffCorrection()
        {
            return true;
        }
        /// <summary>
        /// Moves left rightward while its point is higher than its right neighbour and it is still
        /// left of the apex, and moves right leftward by the mirrored rule. Each edge then ends on
        /// a point that does not rise away from the peak.
        /// </summary>
        public static void fixBoundriesToLastValidPoint(float[,] trace, ref int left, ref int right, int apex)
        {
            bool isConverged = false;
            bool isConvergedRight = false;
            left = Math.Max(0, left);
            right = Math.Min(trace.GetLength(1) - 1, right);
            while (!(isConverged && isConvergedRight))
            {
                if (left < trace.GetLength(1) - 1 && trace[1, left] > trace[1, left+1] && left < apex)
                {
                    ++left;
                }
                else
                {
                    isConverged = true;
                }

                if (right > 0 && trace[1, right] > trace[1, right-1] && right > apex)
                {
                    --right;
                }
                else
                {
                    isConvergedRight = true;
                }
            }
        }
    }
}
