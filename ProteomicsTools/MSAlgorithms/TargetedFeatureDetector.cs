/*
 * Finds, for each target m/z and charge, the best-scoring feature among a list of peaks.
 * getBestScoringFeatures sorts the targets by m/z and walks the peak list once, carrying a start
 * index from one target to the next, so it assumes peaks are ordered by ascending ApexMZ. Each
 * peak inside a target's tolerance window is handed with its charge and tolerance to
 * FeatureDetectionUtil, which gathers and scores the candidate peaks. getBestScoringFeature runs
 * the same search for a single target.
 */
using BGSStatistics.Stats;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.MSAlgorithms {
    public class TargetedFeatureDetector {
        private IRegression featureToleranceRegression;

        /// <summary>
        /// Converts ppm to a fraction before building the regression, so 10 ppm becomes 1e-5.
        /// </summary>
        public TargetedFeatureDetector(double ppmTolerance, PeakDefinitions.APeakDefinition peakDefinition = null) : this(new LinearRegression(ppmTolerance / 1e6, 0), peakDefinition) { }

        public TargetedFeatureDetector(IRegression featureToleranceRegression, PeakDefinitions.APeakDefinition peakDefinition = null) {
            this.featureToleranceRegression = featureToleranceRegression;
        }

        public List<MSFeature> getBestScoringFeatures(List<MSPeak> peaks, List<Pair<float, byte>> mzChargePairs) {
            // The sort builds a new list and leaves the caller's list as it was. The result
            // follows ascending target m/z and has no entry for a target that finds no feature, so
            // its positions need not match the input.
            mzChargePairs = mzChargePairs.OrderBy(x => x.First).ToList();
            List<MSFeature> best = new List<MSFeature>(mzChargePairs.Count);
            var hashBuckets = FeatureDetectionUtil.BuildHashBuckets(peaks);

            int startIndex = 0;
            foreach (var mz_charge in mzChargePairs) {
                double tolMz = featureToleranceRegression.predict(mz_charge.First);
                double startMz = mz_charge.First - tolMz;
                double endMz = mz_charge.First + tolMz;

                MSFeature bestFeature = null;
                bool started = false;
                int charge = mz_charge.Second;

                for (int i = startIndex; i < peaks.Count; i++) {
                    MSPeak p = peaks[i];
                    if (p.ApexMZ > endMz) {
                        break;
                    }

                    if (!started) {
                        // Until a peak falls inside this target's window, the start index follows
                        // the scan. The next, higher target therefore resumes at this target's
                        // first matching peak, or where the scan stopped, rather than at zero.
                        startIndex = i;
                    }

                    if (Stats.between(p.ApexMZ, startMz, endMz)) {
                        started = true;
                        double[] logRatios;
                        List<MSPeak> peaksInFeature = FeatureDetectionUtil.grabPossibleIsotopes(p, charge, hashBuckets, out logRatios, tolMz, 2);
                        double score, intensity;
                        int nStrong;
                        peaksInFeature = FeatureDetectionUtil.scoreFeature(peaksInFeature, charge, logRatios, out score, out intensity, out nStrong);
                        // A candidate replaces the current best only on a strictly higher score
                        // and only when scoring counted at least one strong peak. On a tie the
                        // earlier, lower-m/z peak is kept.
                        if (bestFeature == null || score > bestFeature.Score) {
                            if (nStrong >= 1) {
                                bestFeature = new MSFeature(peaksInFeature, (ushort)charge);
                                bestFeature.Score = score;
                                bestFeature.Intensity = (float)intensity;
                            }
                        }
                    }
                }

                if (bestFeature != null) {

                    best.Add(bestFeature);
                }

            }
            return best;
        }

        public MSFeature getBestScoringFeature(List<MSPeak> peaks, double monoIsotopicMz, int charge) {
            List<Pair<float, byte>> mzs = new List<Pair<float, byte>>();
            mzs.Add(new Pair<float, byte>((float)monoIsotopicMz, (byte)charge));
            var result = getBestScoringFeatures(peaks, mzs);
            if (result.Count > 0)
                return result[0];

            else
                return null;

        }
    }
}
