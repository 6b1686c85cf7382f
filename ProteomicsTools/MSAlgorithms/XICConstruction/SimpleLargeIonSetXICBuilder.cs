using System;
using System.Collections.Generic;
using ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy;
using MassRecalibrationLibrary;

namespace ProteomicsTools.MSAlgorithms.XICConstruction {
    public class SimpleLargeIonSetXICBuilder {
        private bool isBackgroundSubtracted, isCentroid;
        private float[][,] data;
        private float[] rtIndex;
        private float cutoffThreasholdFloat = 2;
        private IXICFactory<BasicXIC> xicFactory;

        /// <summary>
        /// The cutoff threshold is used both for the cutoff correction and passed to the selection
        /// strategy.
        /// </summary>
        public SimpleLargeIonSetXICBuilder(float[][,] data, float[] rtIndex, bool isBackgroundSubtracted, bool isCentroid = false
            , float CutoffThreasholdFloat = 2f
            ) {
            this.data = data;
            this.rtIndex = rtIndex;
            this.isBackgroundSubtracted = isBackgroundSubtracted;
            this.isCentroid = isCentroid;
            this.cutoffThreasholdFloat = CutoffThreasholdFloat;
            this.xicFactory = new BasicXICFactory();
        }

        /// <summary>
        /// Sorts ions in place unless told they are sorted; returned traces are ordered by sorted
        /// ion, not the caller's order.
        /// </summary>
        public BasicXIC[] extract(float[] ions, int startIndex, int endIndex, AMassRecalibration massCalibration
            , SelectionStrategy selectionStrategy
            , bool fragmentsAlreadySorted = false
            , bool[] positionExclusion = null
            , BasicXIC[] traces = null
            , bool allowNoiseImpute = true
            ) {
            if (!fragmentsAlreadySorted) {
                Array.Sort(ions);
            }

            // Seeding from the scan range makes noise imputation repeat for the same range.
            Random r = new Random(startIndex + endIndex);
            int size = endIndex - startIndex + 1;
            // A supplied exclusion array must have at least endIndex - startIndex + 1 entries;
            // excluded positions keep zero RT and intensity.
            positionExclusion = positionExclusion == null ? new bool[size] : positionExclusion;
            FragmentInfo[] result = new FragmentInfo[ions.Length];
            // Supplied traces are reused only when their count matches the ion count, and their
            // values are overwritten per position.
            bool allocateTraces = traces == null || (traces.Length != result.Length);
            if (allocateTraces) {
                traces = new BasicXIC[result.Length];
            }
            // Cutoff correction is skipped when data are background subtracted or the strategy
            // corrects cutoffs itself.
            var noiseStrategy = isBackgroundSubtracted || selectionStrategy.performsCutoffCorrection() ?
                 new NoIntensityCorrection(r, 1f, allowNoiseImpute) :
                 (IntensityCorrection)new CutoffIntensityCorrection(r, cutoffThreasholdFloat, allowNoiseImpute);
            for (int i = 0; i < result.Length; i++) {
                // normal recalibration can only be done without knowing rt
                result[i] = new FragmentInfo(i, 0, ions[i], (float)massCalibration.getRecalibratedMass(ions[i])
                    , (float)massCalibration.getTolerance(ions[i]));
                if (allocateTraces) {
                    traces[i] = xicFactory.getXIC(new float[2, size]);
                }
                //  changes to the mass shifts should not be done here
            }

            for (int i = startIndex; i <= endIndex; i++) {
                int xicPosition = i - startIndex;
                if (positionExclusion[xicPosition]) {
                    continue;
                }
                this.extractFromScan(i, xicPosition, result, traces, startIndex, massCalibration, selectionStrategy, noiseStrategy);
            }
            return traces;
        }

        private void extractFromScan(int scanIndex, int xicPosition,
            FragmentInfo[] fragments, BasicXIC[] traces, int startIndex,
            AMassRecalibration massCalibration, SelectionStrategy selectionStrategy, IntensityCorrection intensityCorrection) {
            try {
                float rt = this.rtIndex[scanIndex];
                double realRT = this.rtIndex[scanIndex];
                float[,] scan = this.data[scanIndex];
                // recalibrate search masses
                for (int i = 0; i < fragments.Length && massCalibration.requiresRTAdjustment(); ++i) {
                    fragments[i].updateSearchMasses(realRT, massCalibration);
                }

                var extracted = extractAll(fragments, scan, selectionStrategy);
                for (int i = 0; i < fragments.Length; i++) {
                    int id = fragments[i].FragmentIndex;
                    var intensity = intensityCorrection.getIntensity(extracted[i]);
                    traces[id].getRawTrace()[0, xicPosition] = rt;
                    traces[id].getRawTrace()[1, xicPosition] = intensity;
                }
            }
            catch (Exception err) {
                Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// gathers all data points of fragments from input using specified selection strategy
        /// </summary>
        /// <param name="fragments"> Array of fragments </param>
        /// <param name="scan"> Ion data from ms2 </param>
        /// <param name="selectionStrategy"> Mechanism of filtering from ion data </param>
        /// <returns> List of positive data points selected for fragments</returns>
        private MSDataPoint[] extractAll(FragmentInfo[] fragments, float[,] scan,
           SelectionStrategy selectionStrategy) {
            int fragmentIndex = 0;
            MSDataPoint[] results = new MSDataPoint[fragments.Length];
            int ionCount = scan.GetLength(1);
            int bounds = ionCount - 1;

            // can only load when the index of the next starting value is within the bounds of the
            // scan and the ion value is > the ending value, as erroneous points will be thrown to
            // the sides when we find the peak midpoint

            for (int scanPosition = 0; scanPosition < ionCount; scanPosition++) {
                try {
                    float ion = scan[0, scanPosition];
                    bool testNextIon = scanPosition < bounds;

                    for (int i = fragmentIndex; i < fragments.Length; i++) {
                        FragmentInfo fragmentSearch = fragments[i];
                        // Written as a negation so a NaN search mass also breaks out.
                        if (!(ion >= fragmentSearch.SearchMass)) {
                            // 'fragment' mass is too high for the current ion, so we move to next
                            // ion
                            break;
                        }

                        // if we've found a point that we assume encapsulates the global maximum for
                        // a fragment, then we check to see if we should die now or later

                        // is lesser if the NEXT ion is beyond the bounds since we currently still
                        // have proper bounds, but the next won't
                        // this is important as late saves can savage memory
                        else {
                            if (ion <= fragmentSearch.UpperBound) {
                                // When the next ion is past the upper bound, this ion is the last
                                // in the window and is used directly, with NaN as its RT.
                                if (testNextIon && scan[0, scanPosition + 1] > fragmentSearch.UpperBound) {
                                    results[i] = new MSDataPoint(float.NaN, ion, scan[1, scanPosition]);
                                }
                                else {
                                    MSDataPoint vec = selectionStrategy.getDataPoint(scan,
                                        scanPosition,
                                        fragments[i].RecalibratedMass,
                                        fragmentSearch.SearchMass,
                                        fragmentSearch.UpperBound,
                                        this.cutoffThreasholdFloat,
                                        this.isCentroid
                                        );
                                    results[i] = vec;
                                }
                            }
                            // Fragments are consumed once the ion reaches their search mass, even
                            // if it lies beyond the upper bound and no point is stored, leaving
                            // null for that fragment.
                            fragmentIndex++;
                        }
                    }
                }
                catch (Exception err) {
                    Console.WriteLine(err.Message);
                }
            }

            return results;
        }
    }
}
