/*
 * Refines a detected peak by asking FWHMCalculator for bounds on every trace around that trace's
 * maximum within the detector's range. Medians across traces become the new start, end and apex.
 * The bounds are widened by 15% of their distance to a median-width trace's apex and scaled by
 * widthCorrectionFactor, then mapped to indices on the first trace. The peak is dropped if the
 * detector's apex falls outside them, and a peak spanning two indices or fewer is widened by one
 * point.
 */
using System;
using System.Collections.Generic;
using BGSStatistics.Stats;
using EnvironmentVariables;
using ProteomicsTools.MSAlgorithms.XICConstruction;

namespace ProteomicsTools.MSAlgorithms.XICPeakDetection.PeakAdjustmentStrategies {
    public class FWHMAdjustmentStrategy : AAdjustmentStrategy {
        private float widthCorrectionFactor = 1f;

        public FWHMAdjustmentStrategy(float widthCorrectionFactor = 1) {
            this.widthCorrectionFactor = widthCorrectionFactor;
        }
        /// <summary>
        /// Pairs one trace's bounds with its apex RT. Ordering by width lets the median-width trace
        /// supply the apex used for widening.
        /// </summary>
        private class RTEntry : IComparable<RTEntry> {
            public readonly float startRT;
            public readonly float endRT;
            public readonly float apexRT;
            public RTEntry(float start, float end, float apexRT) {
                this.startRT = start;
                this.endRT = end;
                this.apexRT = apexRT;
            }
            public int CompareTo(RTEntry b) {
                return this.Width.CompareTo(b.Width);
            }

            public float Width {
                get {
                    return endRT - startRT;
                }
            }
        }

        public override BasicXICPeak adjustPeak(IXIC[] traces, BasicXICPeak peak) {
            // over each trace, apply the FWHM
            // the median startRT, endRT becomes the new peak RT selected
            // the apexRT will be the median apexRT
            // across all traces
            List<RTEntry> startEndRT = new List<RTEntry>();
            var oldDetectorStartRT = peak.StartRT;
            var oldDetectorEndRT = peak.EndRT;
            float[] rt = traces[0].getRawTrace().extractDimension(0);
            int xicStartIndex = XICBuilderUtil.getRTIndex(oldDetectorStartRT, rt);
            int xicEndIndex = XICBuilderUtil.getRTIndex(oldDetectorEndRT, rt);
            List<float> starts = new List<float>(), ends = new List<float>();
            // The search range is widened by one point on each side and clamped to the trace.
            xicStartIndex = Math.Max(0, xicStartIndex - 1);
            xicEndIndex = Math.Min(traces[0].getLength() - 1, xicEndIndex + 1);
            //find local maxima for rt points, 
            List<float> apexList = new List<float>(traces.Length);
            foreach (var trace in traces) {
                var apex = BasicXIC.findMax(trace.getRawTrace(), xicStartIndex, xicEndIndex);
                // Traces with no maximum in range are skipped. A trace whose width calculation
                // throws or gives a NaN or non-positive width still adds its apex RT, but no
                // bounds.
                if (apex >= xicStartIndex && apex <= xicEndIndex) {
                    apexList.Add(trace.getRawTrace()[0, apex]);
                    double startRT = 0.0, endRT = 0.0;
                    var range = trace.getRawTrace();
                    try {
                        var width = FWHMCalculator.calculateFWHM(range, apex,
                            out startRT, out endRT, 0.2,
                            getQuantileIntensity(range, 0.5f), false);
                        if (!double.IsNaN(width) && width > 0) {
                            starts.Add((float)startRT);
                            ends.Add((float)endRT);
                            var entry = new RTEntry((float)startRT, (float)endRT, trace.getRawTrace()[0, apex]);
                            if (entry != null && entry.Width > 0) {
                                startEndRT.Add(entry);
                            }
                        }
                    }
                    catch (Exception) {
                    }
                }
            }
            if (startEndRT.Count > 0) {
                startEndRT.Sort();
                starts.Sort();
                ends.Sort();
                // Count/2 picks the upper middle for even counts, such as index 2 of 4. Starts and
                // ends are sorted separately, so they may come from different traces.
                oldDetectorStartRT = starts[starts.Count / 2];
                oldDetectorEndRT = ends[ends.Count / 2];
                RTEntry width = startEndRT[startEndRT.Count / 2];

                // widen each side by 15% of its distance to the apex
                oldDetectorStartRT = oldDetectorStartRT - (width.apexRT - oldDetectorStartRT) * 0.15f;
                oldDetectorEndRT = oldDetectorEndRT + (oldDetectorEndRT - width.apexRT) * 0.15f;

                // With apex 10.4 and start 10.0, widening gives 10.0 - 0.4*0.15 = 9.94. A factor
                // of 1 keeps 9.94, while 0.5 gives 10.4 - 0.46*0.5 = 10.17.
                peak.StartRT = width.apexRT - (width.apexRT - oldDetectorStartRT) * this.widthCorrectionFactor;
                peak.EndRT = width.apexRT + (oldDetectorEndRT - width.apexRT) * this.widthCorrectionFactor;
            }

            // Falls back to the first trace's RT at the detector apex (or the peak's current apex
            // RT when the detector apex is unset) when no trace yielded an apex.
            var apexRT = peak.ApexIndex >= 0 ? traces[0].getRawTrace()[0, peak.ApexIndex] : (float)peak.ApexRT;
            if (apexList.Count > 0) {
                apexRT = Stats.median(apexList);
            }
            // Indices are recomputed even when no trace gave bounds, in which case the detector's
            // own RT bounds are mapped onto the first trace.
            var startIndex = BasicXIC.findIndex(traces[0].getRawTrace(), peak.StartRT);
            var endIndex = BasicXIC.findIndex(traces[0].getRawTrace(), peak.EndRT);
            peak.ApexRT = apexRT;
            peak.StartIndex = startIndex;
            peak.EndIndex = endIndex;
            // A null return tells AXICPeakDetector.detect to drop the peak.
            if (peak.ApexIndex >= 0 && (peak.ApexIndex < startIndex || peak.ApexIndex > endIndex)) {
                // apex index lies outside the adjusted peak
                return null;
            }

            if (endIndex - startIndex <= 2) {
                peak = fixTooNarrowPeak(peak, traces, startIndex, endIndex);
            }
            return peak;
        }

        /// <summary>
        /// Adds one point on a single side and changes only the RT bounds. The start moves back
        /// when the end is at the last point, or when the gap to the previous point is no larger
        /// than the gap to the next; otherwise the end moves forward. A peak covering the whole
        /// trace keeps both bounds.
        /// </summary>
        private BasicXICPeak fixTooNarrowPeak(BasicXICPeak p, IXIC[] traces, int startIndex, int endIndex) {
            var trace = traces[0].getRawTrace();
            try {
                if (startIndex > 0 && endIndex == trace.GetLength(1) - 1
                    ||
                    (startIndex > 0 && endIndex < trace.GetLength(1) - 1 &&// next most option
                    p.StartRT - trace[0, startIndex - 1] <= trace[0, endIndex + 1] - p.EndRT)
                    ) {
                    p.StartRT = trace[0, startIndex - 1];
                }
                else if ((startIndex == 0 && endIndex < trace.GetLength(1) - 1) // no more lower bound, set end to higher bound
                    ||
                    (startIndex > 0 && endIndex < trace.GetLength(1) - 1 && // case after not being able to add more points
                    p.StartRT - trace[0, startIndex - 1] >= trace[0, endIndex + 1] - p.EndRT)
                    ) {
                    p.EndRT = trace[0, endIndex + 1];
                }
            }
            catch (Exception) {
            }
            return p;
        }

        public float getQuantileIntensity(float[,] data, float quantile = 0.5f) {
            float[] sorted = new float[data.GetLength(1)];
            // Copies row 1, the intensities, because a 2×N float array is stored row by row and
            // row 1 begins N floats in.
            Buffer.BlockCopy(data, data.GetLength(1) * sizeof(float), sorted, 0, data.GetLength(1) * sizeof(float));
            Array.Sort(sorted);
            // Takes the floor of N*quantile, so 10 points at 0.5 gives index 5, and quantile must
            // stay below 1.
            int i = (int)(sorted.Length * quantile);
            return sorted[i];
        }

        public override string ToString() {
            return "FWHM Adjustment";
        }
    }
}
