using System;
using System.Collections.Generic;

namespace BGSStatistics.Stats
{
    /// <summary>
    /// TELVOTROStatistics.Stats.Stats under the BGSStatistics name: the members that files importing
    /// BGSStatistics.Stats call, handed on unchanged.
    /// </summary>
    public static class Stats
    {
        public static float median(List<float> values)
        {
            return TELVOTROStatistics.Stats.Stats.median(values);
        }

        public static double quantile(List<double> values, double q)
        {
            return TELVOTROStatistics.Stats.Stats.quantile(values, q);
        }

        public static double newtonInterpolation(double x, double x1, double y1, double x2, double y2)
        {
            return TELVOTROStatistics.Stats.Stats.newtonInterpolation(x, x1, y1, x2, y2);
        }

        public static bool between<T>(T value, T lower, T upper) where T : IComparable<T>
        {
            return TELVOTROStatistics.Stats.Stats.between(value, lower, upper);
        }
    }
}
