/*
 * Formats axis ticks by turning whole-number positions into entries of a label array; fractional
 * or out-of-range positions get an empty string.
 */
using System;

namespace ChartLib
{
    public class StringCustomAxis : ICustomAxisScale
    {
        private string[] labels;

        /// <summary>
        /// Only the distance above the floor is checked, so 2.0000000001 maps to label 2, but
        /// 1.9999999999 returns an empty string.
        /// </summary>
        private readonly double EPS = 1e-9;

        public StringCustomAxis(string[] labels)
        {
            this.labels = labels;
        }

        public string getScaleValue(double index)
        {
            if (index >= 0 && index < labels.Length && Math.Abs(index - Math.Floor(index)) < EPS)
            {
                // Labels longer than 30 characters are cut to their first 30.
                return labels[(int) index].Length < 30 ?labels[(int) index] : labels[(int)index].Substring(0,30);
            }
            else
            {
                return "";
            }
        }
    }
}
