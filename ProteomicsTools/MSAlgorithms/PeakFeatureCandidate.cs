/*
 * Holds one possible isotope feature (peak list, charge, score) and orders candidates best score
 * first, so a sorted list can be accepted greedily; AnyPeaksPreAssigend treats any non-null peak
 * with IsotopeIndex of 0 or more as already taken.
 */
using System;
using System.Collections.Generic;

namespace ProteomicsTools.MSAlgorithms
{
    public class PeakFeatureCandidate : IComparable<PeakFeatureCandidate>
    {
        public readonly double score;
        public readonly double correlation;
        public readonly List<MSPeak> isotopes;
        public readonly ushort charge;
        public bool PossibleFeatureShift;
        public double weightedMeasuredIntensity;

        public PeakFeatureCandidate(List<MSPeak> peaks, ushort charge, double score, double correlation)
        {
            this.score = score;
            this.correlation = correlation;
            this.isotopes = peaks;
            this.charge = charge;
        }

        /// <summary>
        /// if any of the peaks already are candidate peaks for other features, we don't want them
        /// </summary>
        /// <returns>false if none of the peaks are candidate peaks</returns>
        public bool AnyPeaksPreAssigend()
        {
            bool any = false;
            for (int i = 0; i < this.isotopes.Count && !any; i++)
            {
                // Null entries are skipped and the loop stops at the first taken peak; an empty
                // list gives false.
                any = any || (this.isotopes[i] != null && this.isotopes[i].IsotopeIndex >= 0);
            }
            return any;
        }

        public override string ToString()
        {
            return this.isotopes[0].ApexMZ + "mz " + charge + " Score: " + this.score;
        }

        public int CompareTo(PeakFeatureCandidate other)
        {
            // The operands are swapped to sort descending: scores 3 and 5 sort as 5, 3.
            return other.score.CompareTo(this.score);
        }
    }
}
