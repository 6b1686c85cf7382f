/*
 * Turns one MS2 scan into isotope-pattern features. Raw scan arrays go through a peak detector,
 * the peaks are sorted by apex m/z and hashed into buckets, and each peak is tried as the start of
 * an isotope series at every charge from the maximum down to 1. Candidates are then sorted best
 * score first and accepted greedily, and each accepted candidate stamps its peaks' IsotopeIndex so
 * that later candidates reusing any of those peaks are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProteomicsUtil;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// Feature detector designed for "Count MS2 Ions" DDA scans. Assumes no charge beyond isolation window. 
    /// Built for doing MS2-anchored feature detection.
    /// </summary>
    public class DDAMS2FeatureDetector
    {
        /// <summary>
        /// m/z tolerance for isotope matching as a function of m/z; built from ppm as slope m = ppm
        /// / 1,000,000 with intercept 0, so 40 ppm gives m = 0.00004.
        /// </summary>
        private BGSStatistics.Stats.IRegression toleranceRegression;

        public DDAMS2FeatureDetector(double mzTolerancePPM = 40)
        {
            this.toleranceRegression = new BGSStatistics.Stats.LinearRegression(mzTolerancePPM / 1000000, 0);
        }

        public DDAMS2FeatureDetector(BGSStatistics.Stats.IRegression mzToleranceRegression)
        {
            this.toleranceRegression = mzToleranceRegression;
            if (this.toleranceRegression == null)
            {
                // A null regression is replaced by one with slope and intercept both zero rather
                // than kept null, since FindCandidates calls predict on it.
                this.toleranceRegression = new BGSStatistics.Stats.LinearRegression(m: 0, b: 0);
            }
        }

        /// <summary>
        /// Assumes no peaks charge bigger than 'isolationWindowCharge'
        /// </summary>
        public List<MSFeature> detectFeatures(double[,] scan, int precursorCharge, int maxIsotopesFragmented, double? peakDetectionPPM = null)
        {
            // A per-call ppm replaces the stored regression for peak detection only; the field is
            // unchanged, and isotope matching in FindCandidates still uses the stored one. The
            // precursor charge becomes the upper charge bound.
            var toleranceRegression = peakDetectionPPM == null ? this.toleranceRegression :
                new BGSStatistics.Stats.LinearRegression(peakDetectionPPM.Value / 1000000, 0);
            var peakDetector = new DoubleMSPeakDetector(toleranceRegression);//by default DoubleCentroidMSPeakDetector would be kind of the correct thing, but let's not assume our data is Centroidded.
            var msPeaks = peakDetector.detect(scan);
            return detectFeatures(msPeaks, precursorCharge, maxIsotopesFragmented);
        }

        /// <summary>
        /// Assumes no peaks charge bigger than 'isolationWindowCharge'
        /// </summary>
        public List<MSFeature> detectFeatures(float[,] scan, int precursorCharge, int maxIsotopesFragmented, double? peakDetectionPPM = null)
        {
            var toleranceRegression = peakDetectionPPM == null ? this.toleranceRegression :
                new BGSStatistics.Stats.LinearRegression(peakDetectionPPM.Value / 1000000, 0);
            var peakDetector = new FloatMSPeakDetector(toleranceRegression);//by default FloatCentroidMSPeakDetector would be kind of the correct thing, but let's not assume our data is Centroidded.
            var msPeaks = peakDetector.detect(scan);
            return detectFeatures(msPeaks, precursorCharge, maxIsotopesFragmented);
        }

        /// <summary>
        /// Assumes no peaks charge bigger than 'isolationWindowCharge'
        /// </summary>
        public List<MSFeature> detectFeatures(List<MSPeak> msPeaks, int maxCharge, int maxIsotopesFragmented)
        {
            // OrderBy builds a new sorted list, so the caller's list keeps its order.
            msPeaks = msPeaks.OrderBy(x => x.ApexMZ).ToList();

            if (msPeaks.Count > 0)
            {
                var hashBuckets = FeatureDetectionUtil.BuildHashBuckets(msPeaks);
                return this.searchFeatures(msPeaks, hashBuckets, maxCharge, maxIsotopesFragmented);
            }
            else return new List<MSFeature>();
        }

        private List<MSFeature> searchFeatures(List<MSPeak> peaks, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int maxCharge, int maxIsotopesFragmented)
        {
            var features = new List<MSFeature>();
            var allCandidates = new List<PeakFeatureCandidate>();
            foreach (var p in peaks)
            {
                allCandidates.AddRange(this.FindCandidates(p, maxCharge, hashBuckets, maxIsotopesFragmented));
            }
            // CompareTo orders by descending score, so stronger candidates claim their peaks
            // first.
            allCandidates.Sort();

            foreach (var c in allCandidates)
            {
                // A candidate is kept only if no earlier, higher-scoring one stamped any of its
                // peaks and it has at least two entries, nulls included; this relies on incoming
                // peaks having a negative IsotopeIndex.
                if (!c.AnyPeaksPreAssigend() && c.isotopes.Count >= 2)
                {
                    features.Add(new MSFeature(c.isotopes, c.charge));
                    // The index also advances past null entries, so each peak's IsotopeIndex
                    // equals its position in the list, 0 for the first.
                    int monoIndex = 0;
                    foreach (var p in c.isotopes)
                    {
                        if (p != null)
                        {
                            p.IsotopeIndex = (short)monoIndex;
                        }
                        monoIndex++;
                    }
                }
            }

            return features;
        }

        private List<PeakFeatureCandidate> FindCandidates(MSPeak p, int maxCharge, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int maxIsotopesFragmented)
        {
            List<PeakFeatureCandidate> candidates = new List<PeakFeatureCandidate>();

            // Tolerance is taken once at this peak's apex m/z and reused for every charge.
            double peakToleranceAtMz = this.toleranceRegression.predict(p.ApexMZ);
            // A maxCharge below 1 yields no candidates.
            for (int charge = maxCharge; charge >= 1; charge--)
            {
                double[] mzTolerance;
                var isotopes = FeatureDetectionUtil.grabPossibleIsotopes(p, charge, hashBuckets, out mzTolerance, peakToleranceAtMz, 2);

                if (isotopes != null)
                {
                    // Expected isotope intensities come from the mass this peak implies at the
                    // current charge, so they change with each charge tried.
                    var relativeIntensities = FeatureDetectionUtil.getRelativeIntensities(MSUtil.getMass(p.ApexMZ, (ushort)charge));
                    double charge2score, correlation;
                    int last;
                    if (isotopes != null)
                    {
                        isotopes = FeatureDetectionUtil.scoreFeature(isotopes, charge, mzTolerance, out charge2score, out correlation, out last, maxIsotopesFragmented, relativeIntensities);
                        // scoreFeature may return null or a new isotope list; a candidate also
                        // needs last of at least 2, and its sort score is charge2score.
                        if (isotopes != null && last >= 2)
                        {
                            PeakFeatureCandidate candidate = new PeakFeatureCandidate(isotopes, (ushort)charge, charge2score, charge2score);
                            candidates.Add(candidate);
                        }
                    }
                }
            }
            return candidates;
        }
    }
}
