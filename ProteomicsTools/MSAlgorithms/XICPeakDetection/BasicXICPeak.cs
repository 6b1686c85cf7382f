/*
 * A detected chromatographic peak with RT bounds, index bounds, apex and score, ordered so that
 * higher scores come first.
 */
using System;

namespace ProteomicsTools.MSAlgorithms.XICPeakDetection {
    public class BasicXICPeak : IComparable<BasicXICPeak> {
        /// <summary>
        /// Only the RT bounds are set here; the indices, apex and score stay zero until assigned.
        /// </summary>
        public BasicXICPeak(float startRT, float endRT) {
            this.startRT = startRT;
            this.endRT = endRT;
        }

        public float Score { get => score; set => score = value; }
        public int ApexIndex { get => apexIndex; set => apexIndex = value; }
        public float ApexRT { get => apexRT; set => apexRT = value; }
        public int StartIndex { get => startIndex; set => startIndex = value; }
        public int EndIndex { get => endIndex; set => endIndex = value; }
        public float StartRT { get => startRT; set => startRT = value; }
        public float EndRT { get => endRT; set => endRT = value; }


        private float startRT;
        private float endRT;
        private float apexRT;
        private int startIndex;
        private int endIndex;
        private int apexIndex;
        private float score;

        public int CompareTo(BasicXICPeak other) {
            // Compares other to this, reversing the natural order so that List.Sort puts the
            // highest score first, which AXICPeakDetector.detect relies on.
            return other.score.CompareTo(this.score);
        }

        public override string ToString() {
            return startRT + " -> " + endRT + " (Apex RT: " + apexRT + "); score: " + score;
        }
    }
}
