/*
 * Builds one extracted ion chronogram per target m/z over a range of scans. For each scan it can
 * refresh every fragment's search window for that scan's retention time, then locates each
 * fragment's data point through the extractor in XICBuilderUtil and the chosen selection strategy.
 * It corrects each point's intensity and writes retention time and intensity into the fragment's
 * trace, plus mass-shift rows when monitoring is on. Fragments are sorted by lower window edge
 * before the scan loop, and each result is stored in the trace at its FragmentIndex. A recursive
 * variant splits the spectrum and the fragments together by binary search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGSMSEnums;
using MassRecalibrationLibrary;
using ProteomicsTools.MSAlgorithms.BinarySearch;
using ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy;
using ProteomicsTools.MSAlgorithms.XICConstruction.MassShiftCalculator;
using ProteomicsTools.MSAlgorithms;
using ProteomicsTools.Molecule;
using MessageLoggerNS;

namespace ProteomicsTools.MSAlgorithms.XICConstruction
{
    public class XICBuilder<T> where T:IXIC
    {
        /// <summary>
        /// Default calculator, replaced only when the constructor receives a non-null one.
        /// </summary>
        private IMassShiftCalculator massShiftCalculator = new WindowedMassShiftCalculator();
        private bool isBackgroundSubtracted;
        /// <summary>
        /// Cutoff used by CutoffIntensityCorrection; defaults to 2.
        /// </summary>
        private float cutoffThreasholdFloat = 2;
        private bool isCentroid;
        private IXICFactory<T> xicFactory;
        /// <summary>
        /// One spectrum per scan, with row 0 holding m/z and row 1 intensity, indexed by scan
        /// number like rtIndex.
        /// </summary>
        private float[][,] data;
        private float[] rtIndex;

        public XICBuilder(float[][,] data, float[] rtIndex, IXICFactory<T> xicFactory, bool isBackgroundSubtracted, IMassShiftCalculator massShiftCalculator = null, 
            bool isCentroid=false, float CutoffThreasholdFloat = 2)
        {
            this.isBackgroundSubtracted = isBackgroundSubtracted;

            if (massShiftCalculator != null)
            {
                this.massShiftCalculator = massShiftCalculator;
            }
            this.isCentroid = isCentroid;
            this.data = data;
            this.rtIndex = rtIndex;
            this.cutoffThreasholdFloat = CutoffThreasholdFloat;
            this.xicFactory = xicFactory;
        }

        public IXICFactory<T> XICFactory
        {
            get { return xicFactory; }
            set { xicFactory = value; }
        }

        public float[][,] Data
        {
            get { return data; }
            set { data = value; }
        }

        public float[] RTIndex
        {
            get { return rtIndex; }
            set { rtIndex = value; }
        }

        public bool IsCentroid
        {
            get { return isCentroid; }
            set { isCentroid = value; }
        }

        public float CutoffThreshold
        {
            get { return cutoffThreasholdFloat; }
            set { cutoffThreasholdFloat = value; }
        }

        public bool IsBackgroundSubtracted
        {
            get { return isBackgroundSubtracted; }
            set { isBackgroundSubtracted = value; }
        }

        /// <summary>
        /// Wraps each m/z in a FragmentInfo with isotope index 0 and FragmentIndex equal to its
        /// position, using recalibration and tolerance evaluated at a NaN retention time, then runs
        /// the fragment overload.
        /// </summary>
        public IXIC[] multiIontraceExtraction(float[] mzs, int startIndex, int endIndex, AMassRecalibration massRecalibration, SelectionStrategy selectionStrategy, bool monitorMassShifts, bool allowNoiseImpute=true)
        {
            List<FragmentInfo> fis = new List<FragmentInfo>(mzs.Length);
            int fragId = 0;
            foreach (float mz in mzs) {
                fis.Add(new FragmentInfo(fragId, 0, mz, (float)massRecalibration.getRecalibratedMass(mz,double.NaN), (float)massRecalibration.getTolerance(mz,double.NaN)));
                fragId++;
            }
            return multiIontraceExtraction(fis.ToArray(), startIndex, endIndex, massRecalibration, selectionStrategy, monitorMassShifts, allowNoiseImpute);
        }

        public int getRTIndex(float rt) 
        {
            return XICBuilderUtil.getRTIndex(rt, rtIndex);
        }

        /// <summary>
        /// Every FragmentIndex must lie in 0 to fragments.Length - 1, because it addresses the
        /// output array; the fragments array is sorted in place, so its order changes for the
        /// caller.
        /// </summary>
        public IXIC[] multiIontraceExtraction(FragmentInfo[] fragments, int startIndex, int endIndex, AMassRecalibration massRecalibration, SelectionStrategy selectionStrategy, bool monitorMassShifts, bool allowNoiseImpute=true)
        {
            selectionStrategy = selectionStrategy == null ? new MaxIntensityStrategy() : selectionStrategy;
            Array.Sort(fragments);
            // Seeding with startIndex + endIndex makes imputed noise repeatable for the same scan
            // range.
            System.Random random = new Random(startIndex + endIndex);
            MSDataPoint[] results = new MSDataPoint[fragments.Length];

            // Number of scans in the inclusive range; e.g. scans 10 to 14 give 5 columns per
            // trace.
            int scanEnd = endIndex - startIndex + 1;
            IXIC[] XICs = new IXIC[fragments.Length];

            for (int i = 0; i < XICs.Length; i++) {
                if (monitorMassShifts) {
                    // Rows hold the retention time, the two values returned by the mass-shift
                    // calculator, and the corrected intensity.
                    XICs[i] = this.xicFactory.getXIC(new float[2, scanEnd], new float[4, scanEnd]);
                } else {
                    XICs[i] = this.xicFactory.getXIC(new float[2, scanEnd], null);
                }
            }

            // Raw intensities with cutoff 1 are used when the data is background subtracted or the
            // strategy corrects for the cutoff itself; otherwise the configured cutoff is
            // subtracted.
            IntensityCorrection ic =
                  isBackgroundSubtracted  || selectionStrategy.performsCutoffCorrection()?
                    new NoIntensityCorrection(random, 1, allowNoiseImpute) :
                    new CutoffIntensityCorrection(random, cutoffThreasholdFloat, allowNoiseImpute);

            int[] loadingIndices = XICBuilderUtil.calculateLoadingIndices(fragments);
            // One less than the correction cutoff, floored at 0, is passed on to the strategies;
            // e.g. cutoff 2 gives 1, and the no-correction cutoff of 1 gives 0.
            float lowerLimitForFragmentPeakCenter = Math.Max(0, ic.Cutoff-1);

            for (int scanNr = startIndex; scanNr <= endIndex; scanNr++) {
                // rtIndex and data must both cover every scan from startIndex to endIndex.
                float? rt = this.rtIndex[scanNr];
                double rtd = rt.Value;

                float[,] spec = this.data[scanNr];
                int index = scanNr - startIndex;
                // An exception in one scan is logged and the loop goes on with the next scan;
                // trace columns not yet written for that scan stay at zero.
                try {
                    // Windows are refreshed only for recalibrations that need retention-time
                    // adjustment.
                    for (int j = 0; j < fragments.Length && massRecalibration.requiresRTAdjustment(); j++) {
                        fragments[j].updateSearchMasses(rtd, massRecalibration);
                    }

                    // results is reused for every scan and is filled by sorted position k; every
                    // position is overwritten because the loading indices cover them all.
                    XICBuilderUtil.multiBinaryMassExtractorIterative(rt.Value, spec, fragments, loadingIndices, results, selectionStrategy, lowerLimitForFragmentPeakCenter, isCentroid);

                    for (int k = 0; k < fragments.Length; k++) {
                        int fragmentIndex = fragments[k].FragmentIndex;
                        float mass = ic.getIntensity(results[k]);
                        // matchIndex -1 and a NaN measured mass tell the mass-shift calculator
                        // that no point was found.
                        int matchIndex = results[k] == null ? -1 : results[k].index;
                        float measuredMass = results[k] == null ? float.NaN : results[k].massMeassured;
                        XICs[fragmentIndex].getRawTrace()[0, index] = rt.Value;
                        XICs[fragmentIndex].getRawTrace()[1, index] = mass;
                        if (monitorMassShifts) {
                            Tuple<float, float> massShift = massShiftCalculator.calculateMassShift(spec, matchIndex, fragments[k].RecalibratedMass, measuredMass, fragments[k].SearchWindow);
                            XICs[fragmentIndex].getMassShifts()[0, index] = rt.Value;
                            XICs[fragmentIndex].getMassShifts()[1, index] = massShift.Item1;
                            XICs[fragmentIndex].getMassShifts()[2, index] = massShift.Item2;
                            XICs[fragmentIndex].getMassShifts()[3, index] = mass;
                        }
                    }
                } catch (Exception e) {
                    MessageLogger.getInstance().logLine("Error during XIC construction: "+e.Message, ErrorLevel.ERROR, MessageType.DEVELOPER, e);
                }
            }
            return XICs;
        }


        /// <summary>
        /// Divide-and-conquer extractor: the m/z at the spectrum midpoint splits the sorted
        /// fragments. Fragments whose lower edge is not above it recurse into the spectrum's left
        /// part, and the rest recurse into its right part. Once a spectrum range shrinks to one
        /// point, each remaining fragment is resolved from that point through toWindowStart and
        /// getDataPoint. Fragments must be sorted by SearchMass, with targLeft no greater than
        /// targRight.
        /// </summary>
        public void multiBinaryMassExtractorRecursive(float rt, float[,] spectrum, FragmentInfo[] fragments, int specLeft, int specRight, int targLeft, int targRight, MSDataPoint[] results, SelectionStrategy selectionStrategy)
        {
            if (specLeft < specRight) {
                // Shift binds looser than + and -, so this is the lower-biased midpoint; e.g.
                // specLeft 0 and specRight 9 give 4.
                int specMid = specLeft + specRight - 1 >> 1;
                int targMid = findSplit(fragments, targLeft, targRight, spectrum[0, specMid]);
                if (targMid > targLeft) {
                    multiBinaryMassExtractorRecursive(rt, spectrum, fragments, specLeft, specMid - 1, targLeft, targMid - 1, results, selectionStrategy);
                }
                if (targMid <= targRight) {
                    multiBinaryMassExtractorRecursive(rt, spectrum, fragments, specMid + 1, specRight, targMid, targRight, results, selectionStrategy);
                }
            } else {
                for (int k = targLeft; k <= targRight; k++) {
                    int scan2 = selectionStrategy.toWindowStart(spectrum, specLeft, fragments[k].RecalibratedMass, fragments[k].SearchMass, fragments[k].UpperBound);
                    MSDataPoint dp = selectionStrategy.getDataPoint(spectrum, scan2, fragments[k].RecalibratedMass, fragments[k].SearchMass, fragments[k].UpperBound, 0, isCentroid);
                    if (dp != null) {
                        dp.rt = rt;
                    }
                    results[k] = dp;
                }
            }
        }

        /// <summary>
        /// Binary search among fragments l to r: an exact SearchMass match returns its index;
        /// otherwise, once the range narrows to one element, it returns the first index whose
        /// SearchMass exceeds the separator.
        /// </summary>
        private int findSplitRec(FragmentInfo[] fragments, int l, int r, float seperator)
        {
            if (l < r) {
                int m = l + r >> 1;
                if (seperator < fragments[m].SearchMass) {
                     m--;
                     return findSplitRec(fragments, l, m, seperator);
                } else if (seperator > fragments[m].SearchMass) {
                     m++;
                     return findSplitRec(fragments, m, r, seperator);
                } else {
                    return m;
                }
            } else {
                return (fragments[l].SearchMass > seperator) ? l : (l+1);
            }
        }

        /// <summary>
        /// Separators outside the range are handled first: one above the last lower edge gives r +
        /// 1, and one below the first gives l. E.g. edges 100, 200 and 300 with separator 250
        /// resolve to 2.
        /// </summary>
        private int findSplit(FragmentInfo[] fragments, int l, int r, float seperator)
        {
            if (seperator > fragments[r].SearchMass) {
                return r + 1;
            }
            if (seperator < fragments[l].SearchMass) {
                return l;
            }
            return findSplitRec(fragments, l, r, seperator);
        }
    }
}
