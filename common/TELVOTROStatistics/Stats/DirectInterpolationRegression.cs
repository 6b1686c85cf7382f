using System;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// Piecewise-linear curve through the given points (taken in order of x, several points at
    /// one x averaged); beyond the first and the last point it continues along the end segment.
    /// </summary>
    public class DirectInterpolationRegression : ARegression
    {
        private readonly double[] xs;
        private readonly double[] ys;

        public DirectInterpolationRegression(double[] x, double[] y)
        {
            xValues = x;
            yValues = y;
            double[] sx = (double[])x.Clone();
            double[] sy = (double[])y.Clone();
            Array.Sort(sx, sy);
            int n = 0;
            for (int i = 0; i < sx.Length; n++)
            {
                int j = i;
                double sum = 0;
                while (j < sx.Length && sx[j] == sx[i])
                {
                    sum += sy[j++];
                }
                sx[n] = sx[i];
                sy[n] = sum / (j - i);
                i = j;
            }
            xs = new double[n];
            ys = new double[n];
            Array.Copy(sx, xs, n);
            Array.Copy(sy, ys, n);
        }

        public override double predict(double x)
        {
            if (xs.Length == 1)
            {
                return ys[0];
            }
            int i = Array.BinarySearch(xs, x);
            if (i >= 0)
            {
                return ys[i];
            }
            // ~i is the first point above x; the segment is clamped to the ends.
            int upper = Math.Min(Math.Max(~i, 1), xs.Length - 1);
            return Stats.newtonInterpolation(x, xs[upper - 1], ys[upper - 1], xs[upper], ys[upper]);
        }

        public override string ToString()
        {
            return "Interpolation through " + xs.Length + " points";
        }
    }
}
