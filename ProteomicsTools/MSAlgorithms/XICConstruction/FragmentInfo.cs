/*
 * Holds one target m/z for ion-trace extraction: the predicted mass, its recalibrated value and a
 * symmetric tolerance window. The window's lower edge (SearchMass) and upper edge (UpperBound)
 * drive the spectrum searches. The window is set at construction and can be recomputed for a
 * retention time through updateSearchMasses. Instances sort by the lower edge, which the binary
 * searches over fragment arrays rely on.
 */
using System;
using MassRecalibrationLibrary;
using ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy;

namespace ProteomicsTools.MSAlgorithms.XICConstruction
{    
    public class FragmentInfo : IComparable<FragmentInfo>
    {
        public readonly int IsotopeIndex;
        public float SearchMass;
        public readonly float PredictedMass;
        public float RecalibratedMass;
        public float SearchWindow;

        public int FragmentIndex;
        public float UpperBound;

        public FragmentInfo(int fragmentIndex, int isotopeIndex, float predictedMass, float recalibratedMass, float searchWindow)
        {
            IsotopeIndex = isotopeIndex;
            // Lower edge of the search window; e.g. recalibrated mass 500.0 with window 0.01 gives
            // 499.99 and an upper bound of 500.01.
            SearchMass = recalibratedMass - searchWindow;
            PredictedMass = predictedMass;
            RecalibratedMass = recalibratedMass;
            SearchWindow = searchWindow;
            FragmentIndex = fragmentIndex;
            UpperBound = recalibratedMass + searchWindow;
        }

        /// <summary>
        /// Recomputes all four window values from PredictedMass at the given retention time;
        /// PredictedMass itself is readonly, so repeated calls start from the same value each time.
        /// </summary>
        public void updateSearchMasses(double rt, AMassRecalibration massRecalibration)
        {
            this.RecalibratedMass = (float)massRecalibration.getRecalibratedMass(this.PredictedMass, rt);
            this.SearchWindow = (float)massRecalibration.getTolerance(this.PredictedMass, rt);
            this.SearchMass = this.RecalibratedMass - this.SearchWindow;
            this.UpperBound = this.RecalibratedMass + this.SearchWindow;
        }

        public int CompareTo(FragmentInfo b)
        {
            return this.SearchMass.CompareTo(b.SearchMass);
        }
    }
}
