using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// Descriptive statistics, normalisation and similarity measures on plain arrays and lists.
    /// </summary>
    public static class Stats
    {
        /// <summary>
        /// Median; for an even count the mean of the two middle values.
        /// </summary>
        public static float median(List<float> values)
        {
            return (float)values.Select(v => (double)v).Median();
        }

        /// <summary>
        /// Median; for an even count the mean of the two middle values.
        /// </summary>
        public static double median(List<double> values)
        {
            return values.Median();
        }

        /// <summary>
        /// The q-quantile (0..1) by linear interpolation between the closest ranks (R-7, as R and
        /// spreadsheets compute it): the quartiles of 1..5 are 2 and 4. The list need not be sorted.
        /// </summary>
        public static double quantile(List<double> values, double q)
        {
            return values.QuantileCustom(q, QuantileDefinition.R7);
        }

        /// <summary>
        /// Arithmetic mean; with ignoreNaN false a NaN or infinite value carries into the mean,
        /// with ignoreNaN true NaN values are left out. NaN when nothing is left.
        /// </summary>
        public static double average(IEnumerable<double> values, bool ignoreNaN)
        {
            double sum = 0;
            int n = 0;
            foreach (double v in values)
            {
                if (ignoreNaN && double.IsNaN(v))
                {
                    continue;
                }
                sum += v;
                n++;
            }
            return n == 0 ? double.NaN : sum / n;
        }

        /// <summary>
        /// Scales the values to sum 1. With inPlace false a new array is returned and the given
        /// one stays, with inPlace true the given array is scaled and returned.
        /// </summary>
        public static double[] normalize(this double[] values, bool inPlace = false)
        {
            return normalize(values, values.Sum(), inPlace);
        }

        /// <summary>
        /// Divides each value by the given sum (usually the values' own, already known sum) into a
        /// new array.
        /// </summary>
        public static double[] normalize(double[] values, double sum)
        {
            return normalize(values, sum, false);
        }

        private static double[] normalize(double[] values, double sum, bool inPlace)
        {
            double[] result = inPlace ? values : new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = values[i] / sum;
            }
            return result;
        }

        /// <summary>
        /// Cosine of the angle between two vectors of equal length: 1 for the same shape.
        /// </summary>
        public static double cosineSimilarity(this double[] a, double[] b)
        {
            double dot = 0, normA = 0, normB = 0;
            for (int i = 0; i < a.Length; i++)
            {
                dot += a[i] * b[i];
                normA += a[i] * a[i];
                normB += b[i] * b[i];
            }
            return dot / Math.Sqrt(normA * normB);
        }

        public static double pearsonCorrelation(float[] a, float[] b)
        {
            return Correlation.Pearson(a.Select(v => (double)v), b.Select(v => (double)v));
        }

        public static double euclidianDistance(float[] a, float[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum += (a[i] - b[i]) * (a[i] - b[i]);
            }
            return Math.Sqrt(sum);
        }

        /// <summary>
        /// The y at x on the line through (x1, y1) and (x2, y2) (Newton's form of degree one).
        /// </summary>
        public static double newtonInterpolation(double x, double x1, double y1, double x2, double y2)
        {
            return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }

        /// <summary>
        /// True when lower &lt;= value &lt;= upper (both bounds included).
        /// </summary>
        public static bool between<T>(this T value, T lower, T upper) where T : IComparable<T>
        {
            return value.CompareTo(lower) >= 0 && value.CompareTo(upper) <= 0;
        }
    }
}
