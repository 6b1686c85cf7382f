namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// The line y = m * x + b; with b = 0 it turns a relative tolerance m (ppm / 1e6) into Th.
    /// </summary>
    public class LinearRegression : ARegression
    {
        private readonly double m;
        private readonly double b;

        public LinearRegression(double m, double b = 0)
        {
            this.m = m;
            this.b = b;
        }

        public override double predict(double x)
        {
            return m * x + b;
        }

        public override string ToString()
        {
            return "y = " + m + " * x + " + b;
        }
    }
}
