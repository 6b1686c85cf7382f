using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// Robust line fit: the slope is the median of the slopes between all pairs of points with
    /// different x, the intercept the median of y - slope * x.
    /// </summary>
    public class TheilSenRegression : ARegression
    {
        private readonly double slope;
        private readonly double intercept;

        public TheilSenRegression(double[] x, double[] y)
        {
            xValues = x;
            yValues = y;
            List<double> slopes = new List<double>();
            for (int i = 0; i < x.Length; i++)
            {
                for (int j = i + 1; j < x.Length; j++)
                {
                    if (x[i] != x[j])
                    {
                        slopes.Add((y[j] - y[i]) / (x[j] - x[i]));
                    }
                }
            }
            slope = slopes.Count > 0 ? slopes.Median() : 0;
            intercept = y.Select((v, i) => v - slope * x[i]).Median();
        }

        public override double predict(double x)
        {
            return slope * x + intercept;
        }

        /// <summary>
        /// Coefficient of determination of the fitted line on its points, 1 - SSres / SStot.
        /// </summary>
        public double getRSquared()
        {
            double mean = yValues.Average();
            double ssTot = 0;
            double ssRes = 0;
            for (int i = 0; i < yValues.Length; i++)
            {
                ssTot += (yValues[i] - mean) * (yValues[i] - mean);
                double r = yValues[i] - predict(xValues[i]);
                ssRes += r * r;
            }
            return 1 - ssRes / ssTot;
        }

        public override string ToString()
        {
            return "Theil-Sen: y = " + slope + " * x + " + intercept;
        }
    }
}
