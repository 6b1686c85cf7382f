/*
 * Evaluates y = a * e^(b * x) from given coefficients; no points are stored, so getXValues and
 * getYValues return null.
 */
using System;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// The curve y = a * e^(b * x).
    /// </summary>
    public class ExponentialRegression : ARegression
    {
        private readonly double a;
        private readonly double b;

        public ExponentialRegression(double a, double b)
        {
            this.a = a;
            this.b = b;
        }

        public override double predict(double x)
        {
            // With b = 0 the curve is flat at a.
            return a * Math.Exp(b * x);
        }

        public override string ToString()
        {
            return "y = " + a + " * e^(" + b + " * x)";
        }
    }
}
