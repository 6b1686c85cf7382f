namespace EnvironmentVariables
{
    /// <summary>
    /// The name under which some predictors implement
    /// ProteomicsTools.MSAlgorithms.Resolution.IEmpiricalTolerancePredictor; it adds nothing.
    /// </summary>
    public interface IEmpiricalTolerancePredictor : ProteomicsTools.MSAlgorithms.Resolution.IEmpiricalTolerancePredictor
    {
    }
}
