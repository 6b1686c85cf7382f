/*
 * Contract for a peak that exposes only a read-only m/z value.
 */
namespace ProteomicsTools.MSAlgorithms.Interfaces
{
    public interface I3DPeak
    {
        double MZ { get; }

    }
}
