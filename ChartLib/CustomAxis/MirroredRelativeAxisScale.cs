/*
 * Turns relative axis values into absolute ones by scaling each sign's magnitude by its own
 * maximum, optionally reading values as percent. Ticks then get the absolute scale's two print
 * formats.
 */
using System;

namespace ChartLib.CustomAxis
{
    public class MirroredRelativeAxisScale : ICustomAxisScale
    {
        private float maxPositive = 0.0f;
        private float maxNegative = 0.0f;
        private bool inPercent = false;

        public MirroredRelativeAxisScale(float maxPositive, float maxNegative, bool inPercent)
        {
            this.maxNegative = maxNegative;
            this.maxPositive = maxPositive;
            this.inPercent = inPercent;
        }

        public string getScaleValue(double originalValue)
        {
            double value = calculateScaledValue(originalValue);
            if (value < 10000)
            {
                return value.ToString("F1");
            }
            else
            {
                return value.ToString("G2");
            }
        }

        /// <summary>
        /// With inPercent set, 50 and a maxPositive of 200 give 50 / 100 * 200 = 100, and -25 with
        /// a maxNegative of 80 gives 20. Zero is returned unchanged.
        /// </summary>
        public double calculateScaledValue(double originalValue)
        {
            double value = originalValue;
            if (originalValue < 0f)
            {
                // Math.Abs yields a double, so dividing by the integer 100 still keeps the
                // fraction.
                value = Math.Abs(originalValue) / (inPercent ? 100 : 1) * this.maxNegative;
            }
            else if (originalValue > 0)
            {
                value = Math.Abs(originalValue) / (this.inPercent ? 100.0 : 1.0) * this.maxPositive;
            }
            return value;
        }

        public float MaxPositive
        {
            get
            {
                return maxPositive;
            }
        }

        public float MaxNegative
        {
            get
            {
                return maxNegative;
            }
        }
    }
}
