namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// A fitted or given function y = f(x), e.g. the m/z tolerance at an m/z.
    /// </summary>
    public interface IRegression
    {
        double predict(double x);
    }
}
