/*
 * Finds isotope-envelope features in one MS1 scan. A peak detector first turns a raw m/z–intensity
 * array into MSPeak objects, or the caller supplies the peaks. These are sorted, hashed into m/z
 * buckets and searched in two greedy passes, which build candidate isotope series for every
 * remaining peak at every charge from getMaxCharge down to 1. In the default mode, each round
 * keeps the highest-scoring candidate inside the m/z range, hands its peaks to removePeaksFromSet
 * and rebuilds the peak list from the buckets, repeating until a round finds nothing. The hash
 * buckets are the state shared by all rounds and both passes, and IsotopeIndex is written on the
 * peak objects themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELVOTROStatistics.Stats;
using ProteomicsTools.MSStructures;
using ProteomicsUtil;
using TELVOTROStatistics;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// define feature boundaries, iterate over all possible combos of peaks (over charge states and scores) and keep the best scoring one and remove those peaks that create (belong to) that feature. 
    /// </summary>
    public class DDAMS1FeatureDetector
    {
        // [ Configurable, Preset Parameters ]
        private bool newExtensiveMode;
        private bool keepOnlyBestCandidatePerMSPeak;
        //default
        private APeakDefinition peakDefinition = new ThermoSciexPeak();

        // [ Dependencies and References available for the class ]
        private IRegression featureToleranceRegression;

        public DDAMS1FeatureDetector(
            double mzTolerancePPM = 40,
            APeakDefinition peakDefinition = null
            )
        {
            // The ppm value is turned into a fraction before building the regression (40 ppm gives
            // 4e-5, with 0 as the second argument). This regression sets the isotope search window
            // and pads the m/z range in detectFeatures.
            this.featureToleranceRegression = new TELVOTROStatistics.Stats.LinearRegression(mzTolerancePPM / 1e6, 0);

            if(peakDefinition != null)
            {
                this.peakDefinition = peakDefinition;
            }
        }

        /// <summary>
        /// Only this constructor can switch on the extensive mode; the other one leaves
        /// newExtensiveMode false.
        /// </summary>
        public DDAMS1FeatureDetector(
            IRegression featureToleranceRegression, bool useNewExtensiveMode, APeakDefinition peakDefinition = null)
        {
            this.featureToleranceRegression = featureToleranceRegression;
            this.newExtensiveMode = useNewExtensiveMode;

            if (peakDefinition != null)
            {
                this.peakDefinition = peakDefinition;
            }
        }


        public List<MSFeature> detectFeatures(double[,] scan, double startMZ, double endMZ, bool isCentroid, double? peakDetectionPPM = null, double cutoff = 2d)
        {
            // A null peakDetectionPPM reuses the feature tolerance for peak picking; otherwise a
            // separate regression is built the same way as in the first constructor.
            IRegression peakToleranceRegression = peakDetectionPPM == null ? featureToleranceRegression : new TELVOTROStatistics.Stats.LinearRegression(peakDetectionPPM.Value / 1e6, 0);
            // Centroided data only needs the intensity cutoff, so the tolerance and peak
            // definition matter only for profile data.
            DoubleMSPeakDetector detector = isCentroid ? new DoubleCentroidedMSPeakDetector(cutoff) : new DoubleMSPeakDetector(peakToleranceRegression, cutoff, peakDefinition);
            // Peaks are picked from 1 below startMZ to 2 above endMZ so that isotopes of a peak
            // near endMZ are still found. For example, a range of 400–402 picks peaks from 399 to
            // 404, while the feature search keeps the original bounds.
            double? fendMZ = endMZ + 2;
            double? fstartMZ = startMZ - 1;
            List<MSFeature> mf = detectFeatures(detector.detect(scan, fstartMZ, fendMZ), (float)startMZ, (float)endMZ);
            return mf;
        }

        public List<MSFeature> detectFeatures(double[,] scan, double startMZ, double endMZ, bool isCentroid, IRegression peakToleranceRegression = null, double cutoff = 2d)
        {
            // Same flow as the ppm overload, but the caller may pass the peak-picking regression
            // directly; null falls back to the feature tolerance.
            peakToleranceRegression = peakToleranceRegression != null ? peakToleranceRegression : featureToleranceRegression;
            DoubleMSPeakDetector detector = isCentroid ? new DoubleCentroidedMSPeakDetector(cutoff) : new DoubleMSPeakDetector(peakToleranceRegression, cutoff, peakDefinition);
            double? fendMZ = endMZ + 2;
            double? fstartMZ = startMZ - 1;
            List<MSFeature> mf = detectFeatures(detector.detect(scan, fstartMZ, fendMZ), (float)startMZ, (float)endMZ);
            return mf;
        }

        /// <summary>
        /// Float counterpart of the double overload, with the same window padding and detector
        /// choice; the float bounds go straight to the feature search.
        /// </summary>
        public List<MSFeature> detectFeatures(float[,] scan, float startMZ, float endMZ, bool isCentroid, double? peakDetectionPPM = null, float cutoff = 2f)
        {
            IRegression peakToleranceRegression = peakDetectionPPM == null ? featureToleranceRegression : new TELVOTROStatistics.Stats.LinearRegression(peakDetectionPPM.Value / 1e6, 0);
            FloatMSPeakDetector detector = isCentroid ? new FloatCentroidedMSPeakDetector(cutoff) : new FloatMSPeakDetector(peakToleranceRegression, cutoff, peakDefinition);
            float? fendMZ = endMZ + 2;
            float? fstartMZ = startMZ - 1;
            var x = detector.detect(scan, fstartMZ, fendMZ);
            return detectFeatures(x, startMZ, endMZ);
        }

        public List<MSFeature> detectFeatures(float[,] scan, float startMZ, float endMZ, bool isCentroid, IRegression peakToleranceRegression = null, float cutoff = 2f)
        {
            peakToleranceRegression = peakToleranceRegression != null ? peakToleranceRegression : featureToleranceRegression;
            FloatMSPeakDetector detector = isCentroid ? new FloatCentroidedMSPeakDetector(cutoff) : new FloatMSPeakDetector(peakToleranceRegression, cutoff, peakDefinition);
            float? fendMZ = endMZ + 2;
            float? fstartMZ = startMZ - 1;
            var x = detector.detect(scan, fstartMZ, fendMZ);
            return detectFeatures(x, startMZ, endMZ);
        }

        /// <summary>
        /// detect the MS1 features within a given MS1 scan.
        /// </summary>
        /// <param name="msPeaks">The peaks (see MSPeak.cs) to look for features in.</param>
        /// <param name="startMZ"></param>
        /// <param name="endMZ"></param>
        /// <returns></returns>
        public List<MSFeature> detectFeatures(List<MSPeak> msPeaks, float startMZ, float endMZ)
        {
            // Both bounds are widened by the tolerance predicted at that end. This lets
            // featureWithinBoundaries still accept a monoisotopic apex lying just outside the
            // requested range within tolerance.
            startMZ -= (float) featureToleranceRegression.predict(startMZ);
            endMZ += (float)featureToleranceRegression.predict(endMZ);
            // Sorting produces a new list, so the caller's list keeps its order; an empty list
            // skips bucket building and yields an empty result.
            msPeaks = msPeaks.OrderBy(x => x.ApexMZ).ToList(); //order them first.
            if (msPeaks.Count > 0)
            {
                // Build Hashes
                var hashBuckets = FeatureDetectionUtil.BuildHashBuckets(msPeaks);
                var foundFeatures = ExpansiveSearch(msPeaks, hashBuckets, startMZ, endMZ);
                foundFeatures.TrimExcess();
                return foundFeatures;
            }
            return new List<MSFeature>();
        }

        private List<MSFeature> ExpansiveSearch(List<MSPeak> msPeaks, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, float startMZ, float endMZ)
        {
            List<MSFeature> foundFeatures = new List<MSFeature>(msPeaks.Count);
            int maxCharge = getMaxCharge();
            // The strict pass (plain tolerance, match length 3) runs first. The relaxed pass
            // (wider tolerance, match length 2) then works against the same bucket dictionary,
            // after whatever the first pass changed in it.
            foundFeatures.AddRange(FindCandidates(false, maxCharge, msPeaks, hashBuckets, startMZ, endMZ));
            foundFeatures.AddRange(FindCandidates(true, maxCharge, msPeaks, hashBuckets, startMZ, endMZ));
            return foundFeatures;
        }

        private List<MSFeature> FindCandidates(bool lowerTolerance, int maxCharge, List<MSPeak> msPeaks, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, float startMZ, float endMZ)
        {
            List<MSFeature> foundFeatures = new List<MSFeature>(hashBuckets.Count);
            bool foundStuff = false;
            int tolerance = lowerTolerance ? 2 : 3;
            // Each round rebuilds every candidate from the current msPeaks against the current
            // buckets, and the loop ends after the first round that yields no feature.
            do
            {
                foundStuff = false;
                var candidates = new List<PeakFeatureCandidate>(hashBuckets.Count);
                foreach (MSPeak p in msPeaks)
                {
                    candidates.AddRange(FindCandidates(p, maxCharge, startMZ, endMZ, hashBuckets, lowerTolerance));
                }
                //find best set of peaks among the candidates.
                if (newExtensiveMode)
                {
                    var candidatesFound = FeatureDetectionUtil.FindBestFeaturesAndRemoveFromPool(candidates, hashBuckets, 1, 1, tolerance);
                    foreach (MSFeature mf in candidatesFound)
                    {
                        // Extensive-mode features are rescored as correlation times the first
                        // isotope's intensity, without the position factor used in
                        // determineBestFeature.
                        mf.Score = mf.Correlation * mf.Isotopes[0].Intensity;
                    }
                    foundStuff = candidatesFound.Count > 0;
                    foundFeatures.AddRange(candidatesFound);
                }
                else
                {
                    //determine best score.
                    Dictionary<int, List<MSPeak>> explainedPeaks = null;
                    // The default mode accepts at most one feature per round.
                    MSFeature candidate = determineBestFeature(candidates, startMZ, endMZ, tolerance, out explainedPeaks);
                    if (candidate != null)
                    {
                        foundStuff = true;
                        // The feature's peaks go to removePeaksFromSet, and msPeaks is rebuilt
                        // from the buckets, so the next round starts only from what remains there.
                        FeatureDetectionUtil.removePeaksFromSet(hashBuckets, explainedPeaks);
                        msPeaks = resetAllPeaks(hashBuckets);
                        foundFeatures.Add(candidate);
                    }
                }
            }
            while (foundStuff);
            return foundFeatures;
        }

        private List<MSPeak> resetAllPeaks(Dictionary<int, FeatureDetectionPeakBucket> hashBuckets)
        {
            // Flattens every bucket into one list and sets IsotopeIndex back to -1. This clears
            // the marks determineBestFeature writes even on candidates it rejects. The list
            // follows dictionary order, not m/z order.
            List<MSPeak> newV = new List<MSPeak>(1000);
            foreach (var keyvalue in hashBuckets)
            {
                foreach (MSPeak p in keyvalue.Value)
                {
                    p.IsotopeIndex = -1;
                    newV.Add(p);
                }
            }
            return newV;
        }

        /// <summary>
        /// FOLLOWING METHODS RELATED TO THE OLD EXTENSIVE MODE FOR FINDING MS1 FEATURES IN DDA / DIA CONTEXT. REFACTRED TO JUST DO 1 MS1 FEATURE A TIME.
        /// </summary>
        /// <param name="candidates"></param>
        /// <param name="startMZ"></param>
        /// <param name="endMZ"></param>
        /// <param name="minMatchLength"></param>
        /// <param name="explainedPeaks"></param>
        /// <returns></returns>
        private MSFeature determineBestFeature(List<PeakFeatureCandidate> candidates, float startMZ, float endMZ, int minMatchLength, out Dictionary<int, List<MSPeak>> explainedPeaks)
        {
            MSFeature bestFeature = null;
            explainedPeaks = new Dictionary<int, List<MSPeak>>();
            if (candidates.Count > 0)
            {
                // Candidates are tried from the highest score down; the first one that survives
                // trimming and the bounds check wins, and the rest are not examined.
                candidates = candidates.OrderByDescending(x => x.score).ToList();
                for (int c = 0; c < candidates.Count && bestFeature == null; c++)
                {
                    PeakFeatureCandidate peakSet = candidates[c];
                    //cut the isotopes off at the first missing peak.
                    var iso = peakSet.isotopes;
                    bool skipRest = false;
                    int count = -1;
                    // Trimming writes into the candidate's own list and sets IsotopeIndex on the
                    // kept peaks before the candidate is accepted. For example, [a, b, null, d]
                    // becomes [a, b, null, null] with count 1.
                    for (int i = 0; i < iso.Count; i++)
                    {
                        if (iso[i] == null || skipRest)
                        {
                            iso[i] = null;
                            skipRest = true;
                            continue;
                        }
                        iso[i].IsotopeIndex = (short)i;
                        count = i;
                    }
                    // count >= 1 needs the first isotope plus at least one more, and a null first
                    // isotope leaves count at -1, which rejects the candidate.
                    if (count >= 1 && featureWithinBoundaries(iso, startMZ, endMZ))
                    {
                        // The position factor is 1 when the first isotope's apex sits at the
                        // centre of the widened range and falls to 0 at either edge. With bounds
                        // 400 and 402, an apex of 400.5 lies 0.5 from the centre 401 over a
                        // half-width of 1, giving 0.5.
                        double meanMz = (startMZ + endMZ) / 2d;
                        double ppmDiff = Math.Abs(meanMz - iso[0].ApexMZ);
                        double boundsScore = 1 - (ppmDiff / ((endMZ - startMZ) / 2d));
                        bestFeature = new MSFeature(iso.Take(count + 1).ToList(), peakSet.charge);
                        bestFeature.Score = peakSet.correlation * iso[0].Intensity * boundsScore;
                        bestFeature.Correlation = peakSet.correlation;
                        foreach (MSPeak temp in bestFeature.Isotopes)
                        {
                            if (temp != null)
                            {
                                // Kept peaks are grouped by FeatureDetectionUtil.MassToHash of
                                // their apex; the caller passes this map to removePeaksFromSet.
                                int hash = FeatureDetectionUtil.MassToHash(temp.ApexMZ);
                                List<MSPeak> eP = null;
                                if (!explainedPeaks.TryGetValue(hash, out eP))
                                {
                                    eP = new List<MSPeak>();
                                    explainedPeaks[hash] = eP;
                                }
                                eP.Add(temp);
                            }
                        }
                    }
                }
            }
            return bestFeature;
        }
        
        /// <summary>
        /// Find the candidate features of a single peak over all charge states.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="maxCharge"></param>
        /// <param name="startMZ"></param>
        /// <param name="endMZ"></param>
        /// <param name="hashBuckets"></param>
        /// <param name="lowerTolerance"></param>
        /// <returns></returns>
        private List<PeakFeatureCandidate> FindCandidates(MSPeak p, int maxCharge, float startMZ, float endMZ, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, bool lowerTolerance)
        {
            var candidates = new List<PeakFeatureCandidate>(hashBuckets.Count);
            // Each charge that passes adds its own candidate, so one peak can contribute several
            // charge states to the pool.
            for (int charge = maxCharge; charge >= 1; charge--)
            {
                //get possible isotopes
                int tolerance = lowerTolerance ? 2 : 3;
                // The relaxed pass adds a fixed 0.0109135 to the predicted tolerance and also
                // accepts a shorter match length (2 instead of 3).
                double mzTolerance = lowerTolerance ? featureToleranceRegression.predict(p.ApexMZ) + 0.0109135 : featureToleranceRegression.predict(p.ApexMZ);
                double[] measured;
                var isotopes = FeatureDetectionUtil.grabPossibleIsotopes(p, charge, hashBuckets, out measured, mzTolerance, minMatchLength: tolerance);
                isotopes = FeatureDetectionUtil.scoreFeature(isotopes, charge, measured, out double bestScore, out double weightedIntensity, out int isoCount);
                //here we check any matches of length >2 (so not just peak p and one more).
                if (isotopes != null && isotopes.Count > 2)
                {
                    candidates.Add(new PeakFeatureCandidate(isotopes, (ushort)charge, bestScore, bestScore));
                }
            }
            if (keepOnlyBestCandidatePerMSPeak)
            {
                //Keep only 1 candidate if flagged (as false - tends to have more features).
                candidates = candidates.OrderByDescending(x => x.score).Take(1).ToList();
            }
            return candidates;
        }

        private bool featureWithinBoundaries(List<MSPeak> feature, float startMZ, float endMZ)
        {
            // Only the first isotope is checked, inclusive at both ends; later isotopes may lie
            // above endMZ, which the +2 padding of the peak window allows for.
            return feature[0] != null && feature[0].ApexMZ >= startMZ && feature[0] != null && feature[0].ApexMZ <= endMZ;
        }

        private double[] normalizeByFirstEntry(double[] values)
        {
            for (int i = 1; i < values.Length; i++)
                values[i] = values[i] / values[0];
            values[0] = 1;
            return values;
        }

        //subclass functions to implement
        protected virtual int getMaxCharge()
        {
            // Upper bound of the charge loop in the per-peak FindCandidates; subclasses can
            // override it to search a different range of charges.
            return 6;
        }
    }
}
