/*
 * Holds a chromatogram trace as a 2×N array, with retention time in row 0 and intensity in row 1,
 * plus optional mass shifts. Static helpers sum traces, find an intensity maximum and map a
 * retention time to its nearest index.
 */
using System;

namespace ProteomicsTools.MSAlgorithms.XICConstruction {
    public class BasicXIC : IXIC {
        protected float[,] data;
        protected float[,] massShifts;

        public BasicXIC(float[,] data) {
            this.data = data;
        }
        public float StartRT {
            get {
                return data[0, 0];
            }
        }

        public float EndRT {
            get {
                return data[0, data.GetLength(1) - 1];
            }
        }
        public BasicXIC(float[,] data, float[,] massShifts) : this(data) {
            this.massShifts = massShifts;
        }


        public float[,] getRawTrace() {
            return this.data;
        }

        public float[,] getMassShifts() {
            return this.massShifts;
        }

        public int getLength() {
            return this.data.GetLength(1);
        }

        public float this[int index1, int index2] {
            get {
                return this.data[index1, index2];
            }
        }


        /// <summary>
        /// The result takes its length from the first trace. Each trace in turn overwrites the RT
        /// row and adds to the intensities; a shorter trace adds only to the leading points, and no
        /// mass shifts are carried over.
        /// </summary>
        public static BasicXIC Sum(BasicXIC[] xics) {
            float[,] data = new float[2, xics[0].getLength()];
            foreach (var xic in xics) {
                for (int i = 0; i < data.GetLength(1) && i < xic.getLength(); i++) {
                    data[0, i] = xic[0, i];
                    data[1, i] += xic[1, i];
                }
            }
            return new BasicXIC(data);
        }


        public static int findMax(float[,] trace, int startIndex, int endIndex) {
            int apex = -1;
            // Both bounds are clamped into [0, N-1], so -3 to 100 on 10 points becomes 0 to 9. If
            // the clamped start exceeds the end, -1 is returned; ties keep the earliest point.
            startIndex = Math.Min(trace.GetLength(1) - 1, Math.Max(startIndex, 0));
            endIndex = Math.Min(trace.GetLength(1) - 1, Math.Max(endIndex, 0));
            for (int i = startIndex; i <= endIndex; i++) {
                if (apex < 0 || trace[1, i] > trace[1, apex]) {
                    apex = i;
                }
            }
            return apex;
        }

        public static int findIndex(float[,] trace, float rt) {
            float startRT = trace[0, 0], endRT = trace[0, trace.GetLength(1) - 1];
            // Guesses the index as if RTs were evenly spaced, then steps back while the guess lies
            // after rt and forward while the next point is strictly closer. For RTs 0..9 and rt
            // 4.2, the unit is 0.9 and the guess is 4; point 5 is farther, so the result is 4.
            float rtUnit = ((endRT - startRT) / trace.GetLength(1));
            int score = (int)((rt - startRT) / rtUnit);
            score = Math.Min(Math.Max(0, score), trace.GetLength(1) - 1);
            while (score > 0 && trace[0, score] > rt) {
                --score;
            }
            for (int i = score + 1; i < trace.GetLength(1); i++) {
                if (Math.Abs(trace[0, i] - rt) < Math.Abs(trace[0, score] - rt)) {
                    score = i;
                }
                else {
                    break;
                }
            }
            return score;
        }
    }
}
