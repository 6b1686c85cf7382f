/*
 * Contract for refining a detected peak's bounds from the traces it was found in.
 */
using ProteomicsTools.MSAlgorithms.XICConstruction;

namespace ProteomicsTools.MSAlgorithms.XICPeakDetection.PeakAdjustmentStrategies {
    public abstract class AAdjustmentStrategy {
        public abstract BasicXICPeak adjustPeak(IXIC[] traces, BasicXICPeak peak);
    }
}
