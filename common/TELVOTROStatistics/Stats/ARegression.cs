namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// Base of the regressions: predict, the points the regression was built from (null when it
    /// was built from coefficients) and ToString as the text of a chart legend.
    /// </summary>
    public abstract class ARegression : IRegression
    {
        protected double[] xValues;
        protected double[] yValues;

        public abstract double predict(double x);

        public virtual double[] getXValues()
        {
            return xValues;
        }

        public virtual double[] getYValues()
        {
            return yValues;
        }
    }
}
