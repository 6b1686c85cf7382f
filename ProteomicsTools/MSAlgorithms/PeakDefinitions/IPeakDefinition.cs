/*
 * Builds an MSPeak from start, end and apex indices into a double or float scan matrix.
 */
namespace ProteomicsTools.MSAlgorithms.PeakDefinitions
{
	interface IPeakDefinition
	{
		MSPeak getPeak(double[,] scan, int start, int end, int apex);
		MSPeak getPeak(float[,] scan, int start, int end, int apex);
	}
}
