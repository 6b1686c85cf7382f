/*
 * Finds peaks in a log-summed trace by sliding a fixed-size index window along it. The window size
 * is first estimated as the average number of points spanning peakWidth in retention time. Each
 * step advances the window by one point and recentres it on its intensity maximum. When that
 * maximum is a new apex inside the window, a peak spanning the window is recorded and the window
 * jumps to start at the apex.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BGSStatistics.Stats;
using EnvironmentVariables;
using ProteomicsTools.MSAlgorithms.XICConstruction;

namespace ProteomicsTools.MSAlgorithms.XICPeakDetection {
    public class DynamicWindowXICPeakDetector : AXICPeakDetector {

        private int windowSize = -1;

        public DynamicWindowXICPeakDetector(float peakWidth = 0.5f) : base(peakWidth) {

        }

        protected override List<BasicXICPeak> doDetect(float[,] data) {
            List<BasicXICPeak> peaks = new List<BasicXICPeak>();
            // Setting left to minus half the width centres the first window on index 0; a width of
            // 5 gives -2..2.
            int right = this.getWidth(data) / 2;
            int left = -right;
            int lastApex = 0;
            while (right < data.GetLength(1) && left < right) {
                moveWindow(data, ref left, ref right);
                int apex = centerToPeak(data, ref left, ref right);
                    
                if (apex >= 0 && apex != lastApex && lastApex < data.GetLength(1) && apex >= left && apex <= right) {
                    lastApex = apex;

                    right = Math.Min(right, data.GetLength(1) - 1);
                    if (left < right) {
                        addPeak(data, ref left, ref right, apex, peaks);
                    }
                }
            }
            return peaks;
        }

        private void addPeak(float[,] data, ref int left, ref int right, int apex, List<BasicXICPeak> peaks) {
            BasicXICPeak peak = new BasicXICPeak(data[0, Math.Max(0, left)], data[0, Math.Min(right, data.GetLength(1) - 1)]);
            peak.Score = data[1, apex];
            peak.ApexIndex = apex;
            if (peak != null && peak.EndRT > peak.StartRT && peak.Score > 0) {
                peaks.Add(peak);
            }
            int width = right - left;
            // Moving left to the apex makes the next search start at this peak's maximum while
            // keeping the window width.
            left = apex;
            right = left + width;
        }

        private int getWidth(float[,] data) {
            int cnt = 0;
            int sum = 0;
            int left = -1;
            int right = 1;
            while (right < data.GetLength(1) - 1) {
                moveWindowByTime(data, ref left, ref right);
                if (right - left > 2) {
                    sum += right - left;
                    cnt += 1;
                }
            }
            // Averages only windows wider than 2 points, using integer division, with 3 as both
            // fallback and minimum. With RTs 0.1 apart and a peakWidth of 0.5, each window spans 5
            // points, which gives 5.
            this.windowSize = cnt > 0 ? sum / cnt : 3;
            this.windowSize = Math.Max(3, this.windowSize);
            return this.windowSize;
        }

        private int centerToPeak(float[,] data, ref int left, ref int right) {
            if (left == right) {
                return left;
            }
            int apex = -1;
            int mid = (left + right) >> 1;
            int radius = (right - left) >> 1;
            int length = right - left;
            // Shifts the window so the maximum sits at its centre, but always at least one point
            // forward, so the window keeps moving. It stops once the maximum is centred or the
            // window reaches the end, and returns -1 if the search never ran.
            while (right < data.GetLength(1) - 1 && Math.Abs((apex = findMax(data, left, right)) - mid) > 0) {
                int start = apex - radius;
                left = Math.Max(start, left + 1);
                right = left + length;
                mid = (left + right) >> 1;
            }
            right = Math.Min(right, data.GetLength(1));
            left = Math.Min(left, right);
            return apex;
        }

        private void moveWindowByTime(float[,] data, ref int left, ref int right) {
            left += 1;
            right = Math.Max(right, left + 1);
            // Extends right while the next point brings the RT span closer to peakWidth.
            while (right < data.GetLength(1) - 1 && Math.Abs(data[0, right + 1] - data[0, left] - this.peakWidth) < Math.Abs(data[0, right] - data[0, left] - this.peakWidth)) {
                right++;
            }
        }

        private void moveWindow(float[,] data, ref int left, ref int right) {
            if (right < data.GetLength(1) - 1) {
                right += 1;
            }
            if (left < right) {
                left += 1;
            }
        }

        protected int findMax(float[,] data, int left, int right) {
            int apex = left;
            // Only positive values count, so points whose log sum is zero or below are ignored. If
            // no value is positive, the left bound is returned, even when it is negative.
            double maxIntensity = 0;
            for (int i = left; i <= right; i++) {
                if (i >= 0 && i < data.GetLength(1) && data[1, i] > maxIntensity) {
                    apex = i;
                    maxIntensity = data[1, i];
                }
            }
            return apex;
        }

        public override string ToString() {
            return "Dynamic detector";
        }
    }
}
