/*
 * Finds isotope envelopes in a fragment scan. A raw scan is first reduced to peaks by a peak
 * detector, and the peaks are sorted by m/z and bucketed. Every peak is then tried as an envelope
 * start for each charge from the maximum down to 1. FeatureDetectionUtil_Old gathers and scores
 * each trial envelope, and the candidates are accepted greedily from the highest score down,
 * skipping any that AnyPeaksPreAssigend flags. The tolerance regression set at construction sizes
 * the isotope windows, and it also drives peak detection unless a separate ppm value is given.
 */
using System.Collections.Generic;
using System.Linq;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using BGSStatistics.Stats;

namespace ProteomicsTools.MSAlgorithms.Deprecated
{
    public class DDAMS2FeatureDetector_Old
    {

        private BGSStatistics.Stats.IRegression toleranceRegression;
        private bool keepOnlyBestCandidatePerMSPeak;

        /// <summary>
        /// The ppm value is scaled to a fraction before it reaches LinearRegression, so the default
        /// 40 becomes 40 / 1e6 = 4e-5.
        /// </summary>
        public DDAMS2FeatureDetector_Old(double mzTolerancePPM = 40)
        {
            this.toleranceRegression = new LinearRegression(mzTolerancePPM / 1e6);
        }

        public DDAMS2FeatureDetector_Old(BGSStatistics.Stats.IRegression mzToleranceRegression)
        {
            this.toleranceRegression = mzToleranceRegression;
        }


        public List<MSFeature> detectFeatures(double[,] scan, int precursorCharge, int maxIsotopesFragmented, double? peakDetectionPPM = null)
        {
            // A given peakDetectionPPM replaces the feature tolerance only for peak picking; for
            // example, 10 becomes 1e-5. precursorCharge is passed on as the highest charge to try.
            DoubleMSPeakDetector peakDetector = new DoubleMSPeakDetector(peakDetectionPPM == null ? toleranceRegression : new LinearRegression(peakDetectionPPM.Value / 1e6), 2.0);
            return detectFeatures(peakDetector.detect(scan, null, null), precursorCharge, maxIsotopesFragmented);
        }

        public List<MSFeature> detectFeatures(float[,] scan, int precursorCharge, int maxIsotopesFragmented, double? peakDetectionPPM = null)
        {
            FloatMSPeakDetector peakDetector = new FloatMSPeakDetector(peakDetectionPPM == null ? toleranceRegression : new LinearRegression(peakDetectionPPM.Value / 1e6), 2.0);
            return detectFeatures(peakDetector.detect(scan, null, null), precursorCharge, maxIsotopesFragmented);
        }


        public List<MSFeature> detectFeatures(List<MSPeak> msPeaks, int maxCharge, int maxIsotopesFragmented)
        {
            // Sorting works on a new list, so the caller's list keeps its order. An empty input
            // returns an empty list without building any buckets.
            msPeaks = msPeaks.OrderBy(x => x.ApexMZ).ToList();
            if (msPeaks.Count > 0)
            {
                Dictionary<int, FeatureDetectionPeakBucket> hashBuckets = FeatureDetectionUtil_Old.BuildHashBuckets(msPeaks);

                return searchFeatures(msPeaks, hashBuckets, maxCharge, maxIsotopesFragmented);
            }
            else
            {
                return new List<MSFeature>();
            }
        }

        private List<MSFeature> searchFeatures(List<MSPeak> peaks, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int maxCharge, int maxIsotopesFragmented)
        {
            List<MSFeature> results = new List<MSFeature>();

            List<PeakFeatureCandidate> candidates = new List<PeakFeatureCandidate>();

            foreach (MSPeak p in peaks)
            {
                candidates.AddRange(FindCandidates(p, maxCharge, hashBuckets, maxIsotopesFragmented));
            }


            // A candidate is checked with AnyPeaksPreAssigend only after every higher-scoring
            // candidate has been handled, so better-scored envelopes are accepted first.
            candidates = candidates.OrderByDescending(x => x.score).ToList();
            foreach (PeakFeatureCandidate candidate in candidates)
            {
                if (!candidate.AnyPeaksPreAssigend())
                {
                    results.Add(new MSFeature(candidate.isotopes, candidate.charge));

                    int index = 0;
                    foreach (var peak in candidate.isotopes)
                    {
                        if (peak != null)
                        {
                            // Each accepted peak is stamped with its position in the envelope
                            // list. Null gaps still advance the index, so a peak after one missing
                            // isotope gets index 2, not 1.
                            peak.IsotopeIndex = (short)index;
                        }
                        index++;
                    }
                }
            }

            return results;
        }



        private List<PeakFeatureCandidate> FindCandidates(MSPeak p, int maxCharge, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int maxIsotopesFragmented)
        {
            List<PeakFeatureCandidate> candidates = new List<PeakFeatureCandidate>();

            for (int charge = maxCharge; (charge >= 1); charge--)
            {
                // The window depends only on the start peak's apex m/z, so it is the same for
                // every charge tried.
                double mzTolerance = toleranceRegression.predict(p.ApexMZ);

                List<MSPeak> isotopes = FeatureDetectionUtil_Old.grabPossibleIsotopes(p, charge, hashBuckets, mzTolerance, 2, null);

                double finalmatch;
                double finalScore;
                isotopes = FeatureDetectionUtil_Old.scoreFeature(isotopes, charge, out finalmatch, out finalScore, maxIsotopesFragmented);

                // A null result or an envelope with fewer than two peaks after scoring is dropped.
                if (isotopes != null && isotopes.Count >= 2)
                {
                    candidates.Add(new PeakFeatureCandidate(isotopes, (ushort)charge, finalmatch, finalmatch));
                }
            }
            return candidates;
        }
    }
}
