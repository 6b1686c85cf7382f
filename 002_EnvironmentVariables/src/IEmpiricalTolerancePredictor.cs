namespace EnvironmentVariables
{
    /// <summary>
    /// The name under which ResolutionBasedPPMTolerancePredictor implements the tolerance
    /// predictor contract of ProteomicsTools.MSAlgorithms.Resolution.
    /// </summary>
    public interface IEmpiricalTolerancePredictor : ProteomicsTools.MSAlgorithms.Resolution.IEmpiricalTolerancePredictor
    {
    }
}
