/*
 * Scans are added as float matrices and train takes a factor defaulting to 1. Tolerance at a given
 * m/z comes back in ppm, in absolute m/z, or as a regression.
 */
using BGSStatistics.Stats;
using System.Collections.Generic;
using ProteomicsTools.API;

namespace ProteomicsTools.MSAlgorithms.Resolution
{
	public interface IEmpiricalTolerancePredictor
	{
		void addScan(float[,] scan);
		void addScans(IEnumerable<float[,]> scans);
		IRegression getToleranceRegression();
		double getPPMTolerance(double mz);
		double getMZTolerance(double mz);
		void train(double factor = 1);
	}
}
