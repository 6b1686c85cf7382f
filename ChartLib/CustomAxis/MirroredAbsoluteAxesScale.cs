/*
 * Prints axis values by magnitude so negative ticks mirror positive ones, for example -2.5 becomes
 * "2.5".
 */
using System;

namespace ChartLib.CustomAxis
{
    public class MirroredAbsoluteAxesScale : ICustomAxisScale
    {
        public string getScaleValue(double originalValue)
        {
            double value = Math.Abs(originalValue);
            // Magnitudes of 10000 or more use two significant digits, for example 25000 gives
            // "2.5E+04".
            if (value < 10000)
            {
                return value.ToString("F1");
            }
            else
            {
                return value.ToString("G2");
            }
        }
    }
}
