using MathNet.Numerics.Statistics;

namespace TELVOTROStatistics
{
    /// <summary>
    /// Moments of a sample beyond the normal distribution's mean and deviation.
    /// </summary>
    public class ExtendedNormalDistribution
    {
        private readonly double[] values;

        public ExtendedNormalDistribution(double[] values)
        {
            this.values = values;
        }

        /// <summary>
        /// The moment skewness g1 = m3 / m2^1.5 of the sample, the estimate whose standard error
        /// sqrt(6(n - 2) / ((n + 1)(n + 3))) Doane's rule divides by.
        /// </summary>
        public double getSkewness()
        {
            return values.PopulationSkewness();
        }
    }
}
