/*
 * Groups MS peaks into isotope-pattern features. detectFeatures sorts the peaks by apex m/z,
 * builds hash buckets with FeatureDetectionUtil, and runs rounds of candidate search. In each
 * round, every peak with a negative IsotopeIndex is tried as a monoisotopic start at each charge
 * from getMaxCharge() down to 1. Isotope spacing is matched within a tolerance predicted from the
 * peak's m/z by featureToleranceRegression, and each isotope set is scored against predicted
 * relative intensities. Each round's candidates go to
 * FeatureDetectionUtil.FindBestFeaturesAndRemoveFromPool, and its returned features are collected
 * until a round yields one or none, or topN is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGSStatistics.Stats;
using MessageLoggerNS;
using ProteomicsUtil;
using System.Diagnostics.Contracts;
using DriftTubeGARTEZAProject.ProcessingLogic;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using Optimum.UnitTesting;

namespace ProteomicsTools.MSAlgorithms
{
    public class MSFeatureDetector_MKIII
    {
        #region members

        /// <summary>
        /// Gives the m/z matching tolerance as a function of a peak's apex m/z. The ppm constructor
        /// passes ppmTolerance / 1e6 and 0 to LinearRegression, so 10 ppm becomes 1e-5.
        /// </summary>
        private IRegression featureToleranceRegression;
        /// <summary>
        /// When true, FindCandidates keeps only the highest-correlation candidate per starting peak
        /// across all charges, and getAllFeatureCandidates also scores shorter intensity prefixes.
        /// </summary>
        private bool pickOnlyBestCandidatePerMonoPeak = true;
        /// <summary>
        /// Defaults to ThermoSciexPeak; the constructors replace it only when a non-null definition
        /// is given.
        /// </summary>
        private APeakDefinition peakDefinition = new ThermoSciexPeak();
        #endregion

     

        /// <summary>
        /// Converts a ppm tolerance into a LinearRegression tolerance model and delegates to the
        /// regression constructor.
        /// </summary>
        public MSFeatureDetector_MKIII(double ppmTolerance, APeakDefinition peakDefinition = null) :
            this(new LinearRegression( ppmTolerance/  1e6, 0),peakDefinition)
        {

        }

        public MSFeatureDetector_MKIII(IRegression featureToleranceRegression, APeakDefinition peakDefinition = null)
        {
            this.featureToleranceRegression = featureToleranceRegression;
            if (peakDefinition != null)
            {
                this.peakDefinition = peakDefinition;
            }
        }



        #region detectFeatures
        /// <summary>
        ///
        ///  Algorithm: perform the expansive search until all peaks are consumed
        ///  Expansive search is a methodology that expand the search radius, until the path is consumed.  Very versitile
        /// </summary>
        /// <param name="msPeaks"></param>
        /// <returns></returns>
        public List<MSFeature> detectFeatures(List<MSPeak> msPeaks, int getTopN = -1, bool loweredTolerance = false)
        {
            // Any exception is logged and falls through to the empty list, so callers get the same
            // result for failure as for empty input.
            try
            {
                // OrderBy with ToList builds a new list, so the caller's list keeps its order; the
                // buckets and the search both rely on this ascending m/z order.
                msPeaks = msPeaks.OrderBy(x => x.ApexMZ).ToList();
                if (msPeaks.Count > 0)
                {

                    Dictionary<int, FeatureDetectionPeakBucket> hashBuckets = FeatureDetectionUtil.BuildHashBuckets(msPeaks);


                    // A getTopN of zero or less means no limit, because the limit is only checked
                    // when topN > 0.
                    var result = ExpansiveSearch(msPeaks, hashBuckets, getTopN, loweredTolerance);
                    // The result list was presized to the peak count, so unused capacity is
                    // released here.
                    result.TrimExcess();
                    return result;
                }
            }
            catch (Exception ex)
            {
                MessageLogger.getInstance().logLine(ex.Message, ErrorLevel.ERROR, MessageType.SYSTEM, ex);
            }
            return new List<MSFeature>();
        }



        private List<MSFeature> ExpansiveSearch(List<MSPeak> msPeaks, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int topN, bool loweredTolerance)
        {
            List<MSFeature> features = new List<MSFeature>(msPeaks.Count);
             // Virtual, so a derived detector can widen or narrow the charge range searched; the
             // default is 6.
             int maxSearchCharge = getMaxCharge();

            features.AddRange(FindCandidates(loweredTolerance, maxSearchCharge, msPeaks, hashBuckets, topN));

            return features;
        }

  


        /// <summary>
        /// Runs search rounds over the same peaks and buckets, with each round re-deriving
        /// candidates from the current state of the peaks and buckets. A round that returns exactly
        /// one feature still ends the loop, because the condition needs more than one. The topN
        /// check happens after a whole round is added, so the result can exceed topN.
        /// </summary>
        private List<MSFeature> FindCandidates(bool lowerTolerance, int maxCharge, List<MSPeak> msPeaks, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int topN)
        {
            List<MSFeature> resultPaths = new List<MSFeature>(hashBuckets.Count);
            int currentPathCount = 0;
            int newPathsCount = 0;
            // Two peaks are enough in lowered-tolerance mode, three otherwise; the same split is
            // used for minimumMatches in the per-peak search.
            int minimumPeaks = lowerTolerance ? 2 : 3;;  // if this is lowered toleranace, we need to change the minimum peaks down to 2
            do
            {

                // Candidates are rebuilt from the full sorted peak list every round, so only peaks
                // still passing the IsotopeIndex filter can start new features.
                List<MSFeature> newPaths = FeatureDetectionUtil.FindBestFeaturesAndRemoveFromPool(FindAllCandidates(msPeaks, hashBuckets, maxCharge, lowerTolerance), hashBuckets, 1, 2, minimumPeaks, topN);


                resultPaths.AddRange(newPaths);
                newPathsCount = newPaths.Count;
                if (topN > 0 && resultPaths.Count >= topN)
                {
                    break;
                }
                currentPathCount++;
            } while (newPathsCount > 1);

            return resultPaths;

        }




        /// <summary>
        /// was using instead of findallcandidates because i needed to return all MS peaks searched
        /// </summary>
        /// <param name="msPeaks"></param>
        /// <param name="hashBuckets"></param>
        /// <param name="maxCharge"></param>
        /// <returns></returns>
        public List<PeakFeatureCandidate> FindAllCandidates(List<MSPeak> msPeaks, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int maxCharge, bool lowerTolerance)
        {
            // Capacity is a size hint only; the list grows as needed.
            List<PeakFeatureCandidate> peakFeatureCandidates = new List<PeakFeatureCandidate>(hashBuckets.Count);  // just intializing for speed purposes
            foreach (MSPeak p in msPeaks)
            {
                // Only peaks whose IsotopeIndex is negative are tried as monoisotopic starting
                // points.
                if (p.IsotopeIndex < 0)
                {
                    peakFeatureCandidates.AddRange(FindCandidates(p, maxCharge, hashBuckets, lowerTolerance));
                }
            }
            return peakFeatureCandidates;
        }

        /// <summary>
        /// Tries every charge from maxCharge down to 1 for one starting peak. grabPossibleIsotopes
        /// returns the isotope peaks and the measured intensities used for scoring. A null
        /// candidate list for a charge is skipped.
        /// </summary>
        private List<PeakFeatureCandidate> FindCandidates(MSPeak p, int maxCharge, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, bool lowerTolerance)
        {
            List<PeakFeatureCandidate> peakFeatureCandidates = new List<PeakFeatureCandidate>(hashBuckets.Count);
            for (int charge = maxCharge; charge >= 1; charge--)
            {

                int minimumMatches = lowerTolerance ? 2 : 3;  //this allows to find more paths, won't grab model peaks immediately
                // Lowered-tolerance mode adds a fixed 0.0109135 to the regression's predicted
                // tolerance, in the same units as that prediction.
                double peakTolerance = lowerTolerance ? this.featureToleranceRegression.predict(p.ApexMZ) + 0.0109135d : this.featureToleranceRegression.predict(p.ApexMZ);
                double[] predictedIntensities;
                List<MSPeak> isotopes = FeatureDetectionUtil.grabPossibleIsotopes(p, charge, hashBuckets, out predictedIntensities, peakTolerance, minimumMatches);
                List<PeakFeatureCandidate> candidates = getAllFeatureCandidates(isotopes, charge, predictedIntensities, minimumMatches, pickOnlyBestCandidatePerMonoPeak);
                if (candidates != null)
                {
                    peakFeatureCandidates.AddRange(candidates);
                }
            }
            if (pickOnlyBestCandidatePerMonoPeak)
            {
                // OrderByDescending is stable, so on equal correlation the candidate from the
                // higher charge, found first, is kept. An empty list stays empty.
                peakFeatureCandidates = peakFeatureCandidates.OrderByDescending(x => x.correlation).Take(1).ToList();
            }
            return peakFeatureCandidates;
        }






        #region General Helper Methods
        /// <summary>
        /// Earlier variant that scores truncated isotope lists taken with GetRange, alongside
        /// truncated intensities. isotopes[2] needs at least three peaks; otherwise the outer catch
        /// returns the empty list.
        /// </summary>
        private List<PeakFeatureCandidate> getAllFeatureCandidates_OLd(List<MSPeak> isotopes, int charge, double[] measuredIntensities, int minMatchLength, bool allSubSets)
        {
            List<PeakFeatureCandidate> candidates = new List<PeakFeatureCandidate>();
            try
            {
                if (isotopes != null)
                {
                    // Predicted intensities come from the mass MSUtil.getMass computes for the
                    // third isotope's apex m/z at this charge.
                    double[] predictedIntensities = FeatureDetectionUtil.getRelativeIntensities(MSUtil.getMass(isotopes[2].ApexMZ, (ushort)charge));
                    if (allSubSets)
                    {
                        // The starting length is (minMatchLength + 1) * 2, so 8 for a minimum of 3
                        // and 6 for a minimum of 2. It is capped at the isotope count and grows by
                        // 2.
                        int toTake = (minMatchLength + 1) * 2;   // take the smallest grouping....If we have found 5 points
                        toTake = Math.Min(toTake, isotopes.Count);

                        while (toTake <= isotopes.Count)
                        {
                            try
                            {

                                List<MSPeak> subIsotopes = isotopes.GetRange(0, toTake);
                                double[] newIntensities = new double[subIsotopes.Count];
                                // Copies the first toTake measured intensities. If the measured
                                // array is shorter, BlockCopy throws and the inner catch skips
                                // that length.
                                Buffer.BlockCopy(measuredIntensities, 0, newIntensities, 0, (sizeof(double) * newIntensities.Length));
                                addCandidate(candidates, getCandidate(subIsotopes, charge, minMatchLength, newIntensities, predictedIntensities));


                            }
                            catch { /* doesn't matter */}
                            // The length advances after the catch, so a length that fails is
                            // not tried again.
                            toTake += 2;
                        }

                        // Check the final one

                        addCandidate(candidates, getCandidate(isotopes, charge, minMatchLength, measuredIntensities, predictedIntensities));
                    }
                    else
                    {
                        addCandidate(candidates, getCandidate(isotopes, charge, minMatchLength, measuredIntensities, predictedIntensities));
                    }
                }
            }
            catch
            {
            }
            return candidates;
        }



        /// <summary>
        /// Returns null when isotopes is null, which FindCandidates checks. Otherwise it returns a
        /// list, empty if scoring throws, because the list is allocated before isotopes[2] is read.
        /// The full isotope list is always passed and only the intensity array is shortened. For
        /// example, with a minimum of 3 and 12 isotopes, intensity lengths 8 and 10 are scored in
        /// the loop, then the full 12 after it. With 7 isotopes the start is capped to 7, so the
        /// loop is skipped and only the full length is scored.
        /// </summary>
        private List<PeakFeatureCandidate> getAllFeatureCandidates(List<MSPeak> isotopes, int charge, double[] measuredIntensities, int minMatchLength, bool allSubSets)
        {
            List<PeakFeatureCandidate> candidates = null;
            try
            {
                if (isotopes != null)
                {
                    candidates = new List<PeakFeatureCandidate>(10);
                    double[] predictedIntensities = FeatureDetectionUtil.getRelativeIntensities(MSUtil.getMass(isotopes[2].ApexMZ, (ushort)charge));
                    if (allSubSets)
                    {
                        int toTake = (minMatchLength + 1) * 2;   // take the smallest grouping....If we have found 5 points
                        toTake = Math.Min(toTake, isotopes.Count);

                        while (toTake < isotopes.Count) {

                            try
                            {

                                double[] newIntensities = new double[toTake];
                                Buffer.BlockCopy(measuredIntensities, 0, newIntensities, 0, (sizeof(double) * newIntensities.Length));
                                addCandidate(candidates, getCandidate(isotopes, charge, minMatchLength, newIntensities, predictedIntensities));


                            }
                            catch { /* doesn't matter */}
                            // The length advances after the catch, so a length that fails is
                            // not tried again.
                            toTake += 2;
                        }

                        // Check the final one

                        addCandidate(candidates, getCandidate(isotopes, charge, minMatchLength, measuredIntensities, predictedIntensities));
                    }
                    else
                    {
                        addCandidate(candidates, getCandidate(isotopes, charge, minMatchLength, measuredIntensities, predictedIntensities));
                    }
                }
            }
            catch
            {
            }
            return candidates;
        }

        /// <summary>
        /// Lets getCandidate's null ("too few matched isotopes") be passed straight in without a
        /// check at every call site.
        /// </summary>
        private void addCandidate(List<PeakFeatureCandidate> candidates, PeakFeatureCandidate candidate)
        {
            if (candidate != null)
            {
                candidates.Add(candidate);
            }
        }
        /// <summary>
        /// Scores the peaks with FeatureDetectionUtil.scoreFeature, which may return a list
        /// containing null entries. The candidate is kept only if the non-null entries reach
        /// minMatchLength. PossibleFeatureShift records whether the first entry of the input list
        /// is non-null.
        /// </summary>
        private PeakFeatureCandidate getCandidate(List<MSPeak> peaks, int charge, int minMatchLength, double[] measuredIntensities, double[] predictedIntensities)
        {
            double correlation = 0;
            double correlationSE = 0;
            int startIndex;
            List<MSPeak> isotopes = FeatureDetectionUtil.scoreFeature(peaks, charge, measuredIntensities, out correlation, out correlationSE, out startIndex, null, predictedIntensities);
            if (isotopes != null)
            {

                if (isotopes.Count(x => x != null) >= minMatchLength)  // used to be -1 to minimimize reductions in mass alignment algorithms
                {   // we want the full length of the peaks cuz it gives the algorithm something to score, otherwise it creates large noise in the mass calibrator
                    // Combines correlation with the base-100 log of its standard error. For
                    // example, correlation 0.9 and SE 0.01 give 0.9 × −1 = −0.9.
                    double deltaMass = correlation * Math.Log(correlationSE, 100);
                    return  new PeakFeatureCandidate(isotopes, (ushort)charge, deltaMass, correlation) { PossibleFeatureShift = peaks[0] != null };
                }
            }
            return null;
        }

        /// <summary>
        /// Works in place and returns the same array. values[0] must stay unchanged until the loop
        /// ends, because every division reads it. For example, [4, 2, 8] becomes [1, 0.5, 2]. A
        /// zero first entry yields infinities or NaN.
        /// </summary>
        private double[] normalizeByFirstEntry(double[] values)
        {
            for (int i = 1; i < values.Length; i++)
            {
                values[i] = values[i] / values[0];
            }
            values[0] = 1;
            return values;
        }


        
        #endregion
        #endregion


        /// <summary>
        /// Highest charge tried per starting peak; derived classes override this to change the
        /// search range.
        /// </summary>
        protected virtual int getMaxCharge()
        {
            return 6;
        }
    }
}
