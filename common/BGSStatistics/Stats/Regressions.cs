using TEL = TELVOTROStatistics.Stats;

namespace BGSStatistics.Stats
{
    // The statistics library is written once, in TELVOTROStatistics.Stats; files that import it as
    // BGSStatistics.Stats reach the same types through the subtypes below, so that a BGS-typed
    // regression goes wherever a TELVOTRO-typed one is expected.

    /// <summary>
    /// TELVOTROStatistics.Stats.IRegression under the BGSStatistics name.
    /// </summary>
    public interface IRegression : TEL.IRegression
    {
    }

    /// <summary>
    /// TELVOTROStatistics.Stats.ARegression under the BGSStatistics name; it hands every call to
    /// the regression that it wraps.
    /// </summary>
    public abstract class ARegression : TEL.ARegression, IRegression
    {
        protected readonly TEL.ARegression regression;

        protected ARegression(TEL.ARegression regression)
        {
            this.regression = regression;
        }

        public override double predict(double x)
        {
            return regression.predict(x);
        }

        public override double[] getXValues()
        {
            return regression.getXValues();
        }

        public override double[] getYValues()
        {
            return regression.getYValues();
        }

        public override string ToString()
        {
            return regression.ToString();
        }
    }

    /// <summary>
    /// TELVOTROStatistics.Stats.LinearRegression under the BGSStatistics name.
    /// </summary>
    public class LinearRegression : ARegression
    {
        public LinearRegression(double m, double b = 0) : base(new TEL.LinearRegression(m, b))
        {
        }
    }

    /// <summary>
    /// TELVOTROStatistics.Stats.TheilSenRegression under the BGSStatistics name.
    /// </summary>
    public class TheilSenRegression : ARegression
    {
        public TheilSenRegression(double[] x, double[] y) : base(new TEL.TheilSenRegression(x, y))
        {
        }

        public double getRSquared()
        {
            return ((TEL.TheilSenRegression)regression).getRSquared();
        }
    }

    /// <summary>
    /// TELVOTROStatistics.Stats.PolinomialRegression under the BGSStatistics name.
    /// </summary>
    public class PolinomialRegression : ARegression
    {
        public PolinomialRegression(double[] coefficients) : base(new TEL.PolinomialRegression(coefficients))
        {
        }
    }

    /// <summary>
    /// TELVOTROStatistics.Stats.DirectInterpolationRegression under the BGSStatistics name.
    /// </summary>
    public class DirectInterpolationRegression : ARegression
    {
        public DirectInterpolationRegression(double[] x, double[] y) : base(new TEL.DirectInterpolationRegression(x, y))
        {
        }
    }
}
