/*
 * Base class for XIC peak detectors. detect merges all traces into one log-intensity sum and lets
 * the subclass find candidate peaks on it. It then refines the candidates with
 * FWHMAdjustmentStrategy in descending score order and keeps at most topN.
 */
using System;
using System.Collections.Generic;
using EnvironmentVariables;
using ProteomicsTools.MSAlgorithms.XICConstruction;

namespace ProteomicsTools.MSAlgorithms.XICPeakDetection {
    public abstract class AXICPeakDetector {
        protected float peakWidth = 0.5f;
        private int topN = 5;

        public AXICPeakDetector(float peakWidth = 0.5f, int topN = 5) {
            this.peakWidth = peakWidth;
            this.topN = topN;
        }

        public float PeakWidth {
            get {
                return this.peakWidth;
            }
            set {
                this.peakWidth = value;
            }
        }

        public List<BasicXICPeak> detect(IXIC[] xics) {
            var traces = new float[2, xics[0].getRawTrace().GetLength(1)];
            foreach (var trace in xics) {
                for (int i = 0; i < trace.getRawTrace().GetLength(1); i++) {
                    traces[0, i] = trace.getRawTrace()[0, i];
                    // Intensities are summed as log10 values, so a zero intensity makes that point
                    // negative infinity. The RT row takes each trace's values in turn, and the
                    // length comes from the first trace.
                    traces[1, i] += (float)Math.Log10(trace.getRawTrace()[1, i]);
                }
            }
            var peaks = doDetect(traces);

            var strategy = new PeakAdjustmentStrategies.FWHMAdjustmentStrategy();
            peaks.Sort();
            List<BasicXICPeak> returnPeaks = new List<BasicXICPeak>();
            foreach (var peak in peaks) {
                var adjusted = strategy.adjustPeak(xics, peak);
                if (adjusted != null) {
                    returnPeaks.Add(adjusted);
                    // A topN of zero or less keeps every peak that survives adjustment.
                    if (topN > 0 && returnPeaks.Count >= topN) {
                        break;
                    }
                }
            }
            return returnPeaks;
        }

        protected abstract List<BasicXICPeak> doDetect(float[,] logSum);
    }
}
