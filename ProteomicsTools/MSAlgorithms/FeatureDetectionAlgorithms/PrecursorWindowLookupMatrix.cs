namespace ProteomicsTools.MSAlgorithms.FeatureDetectionAlgorithms
{
    /// <summary>
    /// The lookup of precursor isolation windows that an IFeatureSpace hands out; no member of
    /// it is used yet.
    /// </summary>
    public class PrecursorWindowLookupMatrix
    {
    }
}
