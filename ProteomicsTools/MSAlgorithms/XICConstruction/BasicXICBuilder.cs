/*
 * Builds BasicXIC traces by giving the generic XICBuilder a BasicXICFactory.
 */
using ProteomicsTools.MSAlgorithms.XICConstruction.MassShiftCalculator;
using ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy;
using MassRecalibrationLibrary;
using EnvironmentVariables;
using BGSStatistics.Stats;

namespace ProteomicsTools.MSAlgorithms.XICConstruction {
    public class BasicXICBuilder : XICBuilder<BasicXIC> {
        /// <summary>
        /// Arguments go to the base in its own order, which puts isBackgroundSubtracted before the
        /// mass-shift calculator and isCentroid after it.
        /// </summary>
        public BasicXICBuilder(float[][,] data, float[] rtIndex, bool isCentroid = false, bool isBackgroundSubtracted = true
            , IMassShiftCalculator massShiftCalculator = null
            , float CutoffThreasholdFloat = 2f) : base(data, rtIndex, new BasicXICFactory()
                , isBackgroundSubtracted, massShiftCalculator, isCentroid, CutoffThreasholdFloat) {

        }
    }
}
