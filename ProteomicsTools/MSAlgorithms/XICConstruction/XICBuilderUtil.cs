/*
 * Static helpers shared by the trace builders. They cover a per-spectrum extractor that finds
 * every fragment's data point with narrowing binary searches, isotope-envelope fragment
 * generation, retention-time lookup, a single-peak lookup, and a default recalibration when none
 * is given. The extractor visits fragments in the order from calculateLoadingIndices, alternating
 * between the low and high ends of the sorted fragment array, so each match tightens either the
 * left or the right search limit for the ones after it.
 */
using BGSMSEnums;
using MassRecalibrationLibrary;
using MessageLoggerNS;
using ProteomicsTools.MSAlgorithms.XICConstruction;
using ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy;
using EnvironmentVariables;
using ProteomicsTools.Molecule;
using System;
using System.Linq;

namespace ProteomicsTools.MSAlgorithms.XICConstruction
{
    public class XICBuilderUtil
    {
        /// <summary>
        /// Neutron mass in daltons, used for the isotope one step below the monoisotopic mass.
        /// </summary>
        public static readonly float MASS_NEUTRON = 1.008665f;

        /// <summary>
        /// Number of isotopes requested when no positive length is given.
        /// </summary>
        public static readonly int MAX_ISOTOPE_ENVELOPE_LENGTH = 5;

        /// <summary>
        /// fragments must be sorted by SearchMass, and loadingIndices must hold each of its
        /// positions once; results[k] receives the point for fragments[k] or null. The last flag is
        /// passed to getDataPoint as isNewCentroid, so when it is true no recovery interpolation
        /// runs.
        /// </summary>
        public static void multiBinaryMassExtractorIterative(float rt, float[,] spec, FragmentInfo[] fragments, 
            int[] loadingIndices, MSDataPoint[] results, SelectionStrategy selectionStrategy, float cutoff, bool disablePeakInterpolation)
        {
            int indexLeft = 0;
            int indexRight = spec.GetLength(1) - 1;
            bool isLeft = true;            
            for (int i = 0; i < loadingIndices.Length; i++)
            {
                int index = loadingIndices[i];
                int left = indexLeft;
                int right = indexRight;
                int mid = 0;
                float searchMass = fragments[index].SearchMass;
                float searchMassUpperBound = fragments[index].UpperBound;
                MSDataPoint matchingPeak = null;
                float midMass = 0;
                // Binary search ending at a point whose m/z equals SearchMass or at the first
                // point above it, or at right when all are lower; e.g. m/z 100, 200 and 300 with
                // SearchMass 150 give index 1.
                while (left < right)
                {
                    mid = left + right >> 1;
                    midMass = spec[0, mid];
                    if (midMass < searchMass) { left = mid + 1; }
                    else if (midMass > searchMass) { right = mid; }
                    else { left = mid; break; }
                }
                int firstMatch = left;
                matchingPeak = selectionStrategy.getDataPoint(spec, firstMatch, fragments[index].RecalibratedMass, searchMass, searchMassUpperBound, cutoff, disablePeakInterpolation);
                // A match moves the search limit to the match's index; without a match, the
                // binary-search position is used.
                if (matchingPeak != null)
                {
                    matchingPeak.rt = rt;
                    left = matchingPeak.index;
                }

                // Even steps serve fragments from the low end and raise the left limit, and odd
                // steps serve the high end and lower the right limit, so later searches start
                // within the span between earlier positions.
                if (isLeft)
                {
                    indexLeft = Math.Max(left, indexLeft);
                }
                else
                {
                    indexRight = Math.Min(left, indexRight);
                }
                isLeft = !isLeft;
                results[index] = matchingPeak;
            }
        }


        /// <summary>
        /// Builds one FragmentInfo per isotope of a precursor from heuristic average isotope
        /// masses, all sharing fragmentIndex and the tolerance at mz. Each isotope mass is moved by
        /// one shared shift, mz minus the recalibration's mass shift at mz, to give the
        /// recalibrated mass. E.g. a mass shift of 500.002 at mz 500 gives a shift of -0.002, so
        /// each isotope's recalibrated mass is 0.002 higher than its predicted mass.
        /// </summary>
        public static FragmentInfo[] getIsotopicFragmentsUsingHeuristic(float mz, byte charge, 
            int fragmentIndex, int sulfurCount, AMassRecalibration massRecalibration, bool addMinus1Isotope = false, int length = -1)
        {
            massRecalibration = CheckMassCalibration(massRecalibration);
            float tolerance = (float)massRecalibration.getTolerance(mz, double.NaN);
            double correctMonoIsotopic = mz;
            double monoIsotopicWithError = massRecalibration.getMassShift(mz, double.NaN);
            double shift = (correctMonoIsotopic - monoIsotopicWithError);
            // L is the envelope length requested from the calculator; a positive length also sets
            // the output size, and otherwise the calculator's result length does.
            int L = length > 0 ? length : MAX_ISOTOPE_ENVELOPE_LENGTH;
            double[] isotopics = IsotopicFineStructureCalculator.AverageIsotopicMassesHeuristic(mz, sulfurCount, charge, L);
            FragmentInfo[] fs = new FragmentInfo[(length > 0 ? length:isotopics.Length) + (addMinus1Isotope ? 1 : 0)];

            for (int k = 0; k < fs.Length; k++)
            {
                // With the -1 isotope added, slot 0 holds isotope index -1 and the calculated
                // isotopes move up by one slot.
                int isotopeIndex = addMinus1Isotope  ? k-1: k;
                double trueIsotopeMass = mz;
                double predictedIsotopeMass = mz;
                if (isotopeIndex >= 0){
                    trueIsotopeMass = isotopics[isotopeIndex];
                    predictedIsotopeMass = trueIsotopeMass - shift;
                }
                else {
                    // One neutron below the monoisotopic m/z; e.g. charge 2 at mz 500 gives about
                    // 499.496.
                    double mod = -(MASS_NEUTRON / (double)charge);
                    trueIsotopeMass = correctMonoIsotopic + mod;
                    predictedIsotopeMass = trueIsotopeMass - shift;
                }
                fs[k] = new FragmentInfo(fragmentIndex, isotopeIndex, (float)trueIsotopeMass, (float)predictedIsotopeMass, tolerance);
            }
            return fs;
        }

        /// <summary>
        /// Binary search between index1 and index2 that returns an exact match or the first
        /// position whose m/z is not below value.
        /// </summary>
        private static int findInsertIndex(float[,] spec, float value, int index1, int index2)
        {
            int mid = 0;
            float midMass = 0;
            while (index1 < index2)
            {
                mid = index1 + index2 >> 1;
                midMass = spec[0, mid];
                if (midMass < value) { index1 = mid + 1; }
                else if (midMass > value) { index2 = mid; }
                else { index1 = mid; break; }
            }
            return index1;
        }

        /// <summary>
        /// Estimates a scan position from a linear step size, then walks toward rt while neighbours
        /// get strictly closer, returning the index of the nearest retention time; estimates
        /// outside the array clamp to 0 or the last index. E.g. rts 0 to 4 give a step of 0.8, so
        /// rt 3.9 estimates index 4, whose neighbour 3 is farther away, and 4 is returned.
        /// </summary>
        public static int getRTIndex(float rt, float[] rts)
        {
            float rtStart = rts[0];
            float stepSize = (rts[rts.Length - 1] - rtStart) / rts.Length;
            int estimateTimepoint = (int)((rt-rtStart) / stepSize);
            if (estimateTimepoint >= 0 && estimateTimepoint < rts.Length)
            {
                int sign = (rts[estimateTimepoint] > rt) ? -1 : ((rts[estimateTimepoint] < rt) ? +1 : 0);
                int ct = estimateTimepoint;
                estimateTimepoint += sign;
                while (estimateTimepoint >= 0 && estimateTimepoint < rts.Length && Math.Abs(rts[estimateTimepoint] - rt) < Math.Abs(rts[ct] - rt))
                {
                    ct = estimateTimepoint;
                    estimateTimepoint += sign;
                }
                return ct;
            }
            else {
                if (estimateTimepoint >= 0){
                    if (estimateTimepoint < rts.Length){
                        return estimateTimepoint;
                    } else {
                        return rts.Length-1;
                    }
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Substitutes a default calibration object for the given analyzer and vendor types when
        /// none is supplied.
        /// </summary>
        public static AMassRecalibration CheckMassCalibration(AMassRecalibration recal)
        {
            if (recal == null) { 
                recal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.SCIEX_TOF_TOF_5800, VendorType.ABSCIEX);
            }
            return recal;
        }

        /// <summary>
        /// Finds one data point for a predicted m/z in a scan. It recalibrates the m/z and its
        /// tolerance at rt, binary-searches an index near the window within the optional index
        /// limits, moves that index to the point nearest the window's lower edge, and lets the
        /// strategy pick the point. Here searchMass holds the upper edge and searchMassUpperBound
        /// the lower edge, and they are passed to the strategies in lower-then-upper order.
        /// </summary>
        public static MSDataPoint getPeak(float[,] scan, float q3_predicted, float rt , AMassRecalibration massCalibration = null, SelectionStrategy selectionStrategy = null, 
            int leftIndex=-1, int rightIndex =-1, bool disablePeakInterpolation=false)
        {
            selectionStrategy = selectionStrategy == null ? new MaxIntensityStrategy() : selectionStrategy;
            
            massCalibration = XICBuilderUtil.CheckMassCalibration(massCalibration);
            float recalibratedQ3 = (float)massCalibration.getRecalibratedMass(q3_predicted, rt);
            float tolerance = (float)massCalibration.getTolerance(q3_predicted, rt);
            int left = Math.Max(0, leftIndex);
            int right = rightIndex>=0 ? rightIndex : scan.GetLength(1) - 1;
            int mid = 0;
            float searchMass = (recalibratedQ3 + tolerance);
            float searchMassUpperBound = (recalibratedQ3 - tolerance);
            float midMass = 0;
            // Stops when an index lands inside the window or when the range closes; the result is
            // only a starting point that toWindowStart then adjusts.
            while (left < right)
            {
                mid = (left + right) >> 1;
                midMass = scan[0, mid];
                if (midMass < searchMassUpperBound) { left = mid + 1; }
                else if (midMass > searchMass) { right = mid - 1; }
                else { left = mid; break; }
            }
            MSDataPoint matchingPeak = null;
            int scanOffset = selectionStrategy.toWindowStart(scan, left, recalibratedQ3, searchMassUpperBound, searchMass);
            matchingPeak = selectionStrategy.getDataPoint(scan, scanOffset, recalibratedQ3, searchMassUpperBound, searchMass, 0, disablePeakInterpolation);
            if (matchingPeak != null)
            {
                matchingPeak.rt = rt;
                left = matchingPeak.index;
            }

            return matchingPeak;
        }

        /// <summary>
        /// Alternates between the ends of the array: even steps take positions 0, 1, 2 and so on
        /// from the front, and odd steps take n - 1, n - 2 and so on from the back. E.g. n = 5
        /// gives 0, 4, 1, 3, 2, which covers every position once.
        /// </summary>
        public static int[] calculateLoadingIndices(FragmentInfo[] fragments)
        {
            int[] loadingIndices = new int[fragments.Length];
            for (int i = 0; i < fragments.Length; i++)
            {
                bool forward = (i & 1) == 0;
                int pos = i >> 1;
                if (!forward)
                {
                    // For odd i, i % 2 is 1, so pos becomes n - (i / 2 + 1).
                    pos = fragments.Length - (pos + (i % 2));
                }
                loadingIndices[i] = pos;
            }
            return loadingIndices;
        }
    }
}
