/*
 * Builds and queries an m/z-keyed peak index for isotope envelope detection. BuildHashBuckets
 * files each peak under its rounded m/z in a sorted FeatureDetectionPeakBucket.
 * grabPossibleIsotopes probes those buckets at half-isotope steps around a peak to collect an
 * envelope and its intensities, and scoreFeature compares that envelope with a predicted isotope
 * distribution. determineBestFeatures accepts candidates greedily by descending score and refuses
 * any that reuse a peak already taken; FindBestFeaturesAndRemoveFromPool then deletes the accepted
 * peaks from the buckets so later searches cannot reuse them. Predicted patterns and envelope
 * lengths come from tables filled once by the static constructor in 10-unit mass steps.
 */
using System;
using System.Collections.Generic;
using BGSMSEnums;
using System.Linq;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using TELVOTROStatistics.Stats;
using ProteomicsTools.MSAlgorithms.Interfaces;
using ProteomicsTools.Molecule;
using ProteomicsUtil;

namespace ProteomicsTools.MSAlgorithms
{
    public class FeatureDetectionUtil
    {
        /// <summary>
        /// Predicted envelope length per 10-unit mass step: entry k holds the pattern length at
        /// mass 10·k. The table ends with the first length above 7, so its last entry is also its
        /// largest.
        /// </summary>
        private static int[] ENVELOPELENGTH = null;
        /// <summary>
        /// Cached predicted isotope patterns; entry i is computed at mass 10·i + 5.
        /// </summary>
        private static double[][] PRECOMPUTED_INTENSITIES = new double[1000][];

        /// <summary>
        /// Scale applied before rounding m/z to a bucket key; at 1, each bucket spans one m/z unit.
        /// </summary>
        private static readonly float MASS_HASH_FACTOR = 1;

        static FeatureDetectionUtil()
        {
            double averageDist = 0;
            int averageLength = 0;
            List<int> envLengths = new List<int>(10);
            // The probed mass (averageDist) rises by 10 until a pattern longer than 7 entries
            // appears; that length is stored too and ends the table.
            while(averageLength <= 7)
            {
                averageLength = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(averageDist, 10, 0.01, 3).Length;
                envLengths.Add(averageLength);
                averageDist += 10;
            }

            ENVELOPELENGTH = envLengths.ToArray();

            for (int i = 0; i < PRECOMPUTED_INTENSITIES.Length; i++)
            {
                double mass = i * 10 +5;
                PRECOMPUTED_INTENSITIES[i] = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(mass, 10, 0.01, 3);
            }
        }

        /// <summary>
        /// Looks up the cached pattern for the nearest 10-unit bin. For example, mass 1234 gives
        /// index 123, whose entry was computed at 1235. Math.Round rounds halves to even, so 1225
        /// gives 122. Masses outside the table, such as 10,000 and above, are computed on demand
        /// with the calculator's default arguments.
        /// </summary>
        public static double[] getRelativeIntensities(double mass, int? maxNrOfIsotopes = null)
        {
            int index = (int)Math.Round(mass / 10,0);

            double[] intens = null;
            if (index >= 0 && index < PRECOMPUTED_INTENSITIES.Length)
            {
                intens = PRECOMPUTED_INTENSITIES[index];
            }
            else
            {
                intens = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(mass);
            }

            // Truncation copies the first maxNrOfIsotopes values (BlockCopy counts bytes, hence
            // sizeof(double)) and renormalises the shorter array. Otherwise, for in-range masses
            // the cached array itself is returned, so a caller that changes it changes every later
            // lookup in that bin.
            if (maxNrOfIsotopes != null && maxNrOfIsotopes.Value < intens.Length)
            {
                double[] maxIntens = new double[maxNrOfIsotopes.Value];
                Buffer.BlockCopy(intens, 0, maxIntens, 0, sizeof(double) * maxIntens.Length);
                maxIntens = Stats.normalize(maxIntens, false);
                return maxIntens;
            }
            else 
            {
                return intens;
                
            }
        }

        /// <summary>
        /// Rounds up to the next 10-unit step and clamps into the table. For example, mass 23 reads
        /// entry 3 (mass 30), and masses past the table's end get its last, longest length.
        /// </summary>
        public static int getPredictedEnvelopeLength(double mass)
        {
            int index = (int)Math.Ceiling(mass /10);
            index = Math.Max(0, Math.Min(index, ENVELOPELENGTH.Length - 1));
            return ENVELOPELENGTH[index];
        }

        /// <summary>
        /// Largest length in the table, because construction stops at the first length above 7.
        /// </summary>
        public static int getMaxIsotopeLength()
        {
            return ENVELOPELENGTH[ENVELOPELENGTH.Length - 1];
        }

        /// <summary>
        /// Removes the listed peaks bucket by bucket. Keys with no bucket and peaks not found are
        /// ignored, and any bucket left empty is dropped from the map.
        /// </summary>
        public static void removePeaksFromSet(Dictionary<int, FeatureDetectionPeakBucket> set,
            Dictionary<int, List<MSPeak>> toRemove)
        {
            List<int> emptyBuckets = new List<int>(toRemove.Count);
            foreach (KeyValuePair<int, List<MSPeak>> removalkvp in toRemove)
            {
                FeatureDetectionPeakBucket bucket = null;
                if (set.TryGetValue(removalkvp.Key, out bucket))
                {
                    if (bucket.RemoveAll(removalkvp.Value))
                        emptyBuckets.Add(removalkvp.Key);
                }
            }

            foreach (var key in emptyBuckets)
            {
                set.Remove(key);
            }
        }

        /// <summary>
        /// Runs the greedy selection, then deletes every peak of the accepted features from
        /// hashBuckets in place, so later isotope searches over the same buckets no longer find
        /// them.
        /// </summary>
        public static List<MSFeature> FindBestFeaturesAndRemoveFromPool(
            List<PeakFeatureCandidate> candidates,
            Dictionary<int, FeatureDetectionPeakBucket> hashBuckets,
            int consecutiveClashsAllowed = 2,
            int totalClashsAllowed = 5,
            int minFeatureLength = 2,
            int topN = -1)
        {
            Dictionary<int, List<MSPeak>> PeaksToRemoveOfFeatures = null;
            List<MSFeature> result = determineBestFeatures(candidates, out PeaksToRemoveOfFeatures, consecutiveClashsAllowed,
                totalClashsAllowed, minFeatureLength, topN);
            removePeaksFromSet(hashBuckets, PeaksToRemoveOfFeatures);
            return result;
        }
        
        /// <summary>
        /// Groups peaks by MassToHash of their apex m/z; for example, 500.3 and 500.49 share key
        /// 500 while 500.51 goes to 501. Each bucket is then sorted and trimmed.
        /// </summary>
        public static Dictionary<int, FeatureDetectionPeakBucket> BuildHashBuckets(List<MSPeak> allPeaks)
        {
            Dictionary<int, FeatureDetectionPeakBucket> hashBuckets = new Dictionary<int, FeatureDetectionPeakBucket>(allPeaks.Count);

            foreach (MSPeak p in allPeaks)
            {
                int hashIndex = MassToHash(p.ApexMZ);
                if (!hashBuckets.ContainsKey(hashIndex))
                {
                    hashBuckets[hashIndex] = new FeatureDetectionPeakBucket();
                }

                hashBuckets[hashIndex].Add(p);
            }

            // Sorting waits until all peaks are in. BinarySearch in FindClosest expects ascending
            // ApexMZ, so MSPeak's default sort order must give that.
            foreach (KeyValuePair<int, 
    FeatureDetectionPeakBucket> b in hashBuckets)
            {
                b.Value.FinalizeBucket();
            }

            return hashBuckets;
        }

        /// <summary>
        /// Candidates are taken in descending score order from a sorted copy, so the caller's list
        /// order is kept. A candidate is accepted only if it has at least minFeatureLength isotopes
        /// before its first gap and none of them is a peak, by reference, already claimed by an
        /// earlier accepted feature. explainedPeaks returns the claimed peaks keyed by bucket.
        /// </summary>
        public static List<MSFeature> determineBestFeatures(List<PeakFeatureCandidate> candidates, out Dictionary<int, List<MSPeak>> explainedPeaks,
            int consecutiveClashsAllowed = 2,
            int totalClashsAllowed = 5,
            int minFeatureLength = 2, int topN = -1)
        {
            List<MSFeature> resultingFeatures = new List<MSFeature>(100);
            explainedPeaks = new Dictionary<int, List<MSPeak>>(200); //Used to avoid identical isotopes
            if (candidates.Count > 0)
            {
                candidates = candidates.OrderByDescending(x => x.score).ToList();
                int totalClash = 0;
                // The search stops after more than consecutiveClashsAllowed clashes in a row or
                // more than totalClashsAllowed in all; with the default 2, the third clash in a
                // row ends it. A negative limit disables that check. Candidates too short to
                // qualify neither count as clashes nor reset the run.
                for (int currentConsecutiveClash = 0, iCandidate = 0; iCandidate < candidates.Count
                    && (consecutiveClashsAllowed < 0 || currentConsecutiveClash <= consecutiveClashsAllowed)
                    && (totalClashsAllowed < 0 || totalClash <= totalClashsAllowed); iCandidate++)
                {
                    PeakFeatureCandidate candidate = candidates[iCandidate];
                    List<MSPeak> cIsotopes = candidate.isotopes;
                    bool previousWasEmpty = false;
                    int lastMatch = -1;
                    bool noClash = true;
                    int numMatchedIsotopesForCandidate = 0;
                    for (int iIsotope = 0; iIsotope < cIsotopes.Count && noClash; iIsotope++)
                    {
                        // Everything after the first missing isotope is nulled in the candidate's
                        // own list, so the envelope is cut at its first gap; for example, [a, b,
                        // null, d] becomes [a, b, null, null].
                        if (cIsotopes[iIsotope] == null || previousWasEmpty)
                        {
                            cIsotopes[iIsotope] = null;
                            previousWasEmpty = true;
                            continue;
                        }

                        numMatchedIsotopesForCandidate++;
                        lastMatch = iIsotope;
                        int hashIndex = MassToHash(cIsotopes[iIsotope].ApexMZ);
                        List<MSPeak> explainedPeaksForHashIndex = null;
                        // The key is created even for candidates that are later rejected, so
                        // explainedPeaks can hold empty lists; removing those has no effect.
                        if (!explainedPeaks.TryGetValue(hashIndex, out explainedPeaksForHashIndex))
                        {
                            explainedPeaksForHashIndex = new List<MSPeak>();
                            explainedPeaks[hashIndex] = explainedPeaksForHashIndex;
                        }

                        // A clash with a peak already claimed in the same bucket ends the isotope
                        // loop.
                        foreach (MSPeak ep in explainedPeaksForHashIndex)
                        {
                            noClash = noClash && ep != cIsotopes[iIsotope];
                        }
                    }


                    if (numMatchedIsotopesForCandidate >= minFeatureLength)
                    {
                        if (noClash)
                        {
                            //Yay! we found a winner...
                            currentConsecutiveClash = 0;

                            //Mark all the peaks as explained..
                            for (int iIsotope = 0; iIsotope < cIsotopes.Count; iIsotope++)
                            {
                                if (cIsotopes[iIsotope] != null)
                                {
                                    // Claimed peaks record their envelope position as
                                    // IsotopeIndex, which ResetPeaks sets back to -1.
                                    cIsotopes[iIsotope].IsotopeIndex = (short)iIsotope;
                                    int hashIndex = MassToHash(cIsotopes[iIsotope].ApexMZ);
                                    explainedPeaks[hashIndex].Add(cIsotopes[iIsotope]);
                                }
                            }

                            // Since everything after the first gap was nulled, isotopes
                            // 0..lastMatch are all non-null; for example, lastMatch 2 keeps three
                            // peaks.
                            MSFeature f = new MSFeature(cIsotopes.Take(lastMatch + 1).ToList(), candidate.charge);
                            f.PossibleFeatureShift = candidate.PossibleFeatureShift;
                            f.Score = candidate.score;
                            f.Correlation = candidate.correlation;
                            resultingFeatures.Add(f);
                        }
                        else
                        {
                            totalClash++;
                            currentConsecutiveClash++;
                        }
                    }

                    // A topN of 0 or below means no limit.
                    if (topN > 0 && resultingFeatures.Count >= topN)
                    {
                        break;
                    }
                }
            }

            return resultingFeatures;
        }

        /// <summary>
        /// Scores an envelope laid out as grabPossibleIsotopes produces it: slot 2 holds the
        /// starting peak, and even slots from 2 up hold its isotopes. Predicted intensities go only
        /// into those even slots, so intensity measured elsewhere lowers the cosine similarity. The
        /// score is cosine + matches/100 + leading consecutive matches/50; for example, 0.9 with 4
        /// matches, 3 of them consecutive, gives 0.9 + 0.04 + 0.06 = 1.0. Returns the peaks at the
        /// isotope slots, nulls included.
        /// </summary>
        public static List<MSPeak> scoreFeature(List<MSPeak> isotopes, int charge, double[] measuredIntensities, out double score, out double weightedIntensity, out int nrOfConsecutivePeaks, int? maxIsotopes = null,
            double[] predictedIntensities = null)
        {
            List<MSPeak> matched = new List<MSPeak>();
            weightedIntensity = 1.0;
            score = 0.0;
            nrOfConsecutivePeaks = 0;
            int consecutiveMatches = 0;
            // Slot 2 supplies the mass for the prediction. If it is empty, score stays 0 and an
            // empty list is returned.
            if (isotopes != null && isotopes[2] != null)
            {
                // Exceptions inside are swallowed, and score keeps whatever value it had reached.
                try
                {
                    double monoMass = MSUtil.getMass((double)isotopes[2].ApexMZ, (ushort)charge);

                    if (predictedIntensities == null)
                    {
                        if (maxIsotopes != null)
                        {
                            predictedIntensities = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(monoMass, maxIsotopes.Value, 0, 3);
                        }
                        else
                        {
                            predictedIntensities = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(monoMass);
                        }
                    }
                    else if (maxIsotopes != null)
                    {
                        // A supplied prediction is cut to maxIsotopes, or zero-padded if it is
                        // shorter.
                        double[] _predInt = new double[maxIsotopes.Value];
                        Buffer.BlockCopy(predictedIntensities, 0, _predInt, 0, sizeof(double) * Math.Min(maxIsotopes.Value, predictedIntensities.Length));
                        predictedIntensities = _predInt;
                    }

                    double[] measuredIntensityArray = measuredIntensities;
                    double[] predictedIntensityArray = new double[measuredIntensityArray.Length];
                    int iPredIntensities = 0;
                    int iMatches = 0;
                    double measuredSum = 0;
                    double predictedSum = 0;
                    bool hitNull2 = false;
                    // The predicted array keeps zeros in slots 0 and 1 and in every odd slot.
                    for (int iMeasuredInt = 0; iMeasuredInt < predictedIntensityArray.Length; iMeasuredInt++)
                    {

                        // Isotope slots 2, 4, 6, ... take predicted values 0, 1, 2, ... until the
                        // prediction runs out.
                        if (iMeasuredInt > 1 && iMeasuredInt % 2 == 0 && iPredIntensities < predictedIntensities.Length)
                        {
                            predictedIntensityArray[iMeasuredInt] = predictedIntensities[iPredIntensities];
                            matched.Add(isotopes[iMeasuredInt]);
                            if (isotopes[iMeasuredInt] != null)
                            {
                                // weightedIntensity starts at 1.0 and adds measured × predicted
                                // intensity for each isotope found.
                                weightedIntensity = weightedIntensity +
                                                    (isotopes[iMeasuredInt].Intensity * predictedIntensityArray[iMeasuredInt]);
                                iMatches++;
                                // consecutiveMatches stops growing at the first empty isotope
                                // slot.
                                if (hitNull2 == false) consecutiveMatches++;
                            }
                            else
                            {
                                hitNull2 = true;
                            }

                            iPredIntensities++;
                            predictedSum = predictedSum + predictedIntensityArray[iMeasuredInt];
                        }

                        // measuredSum includes every slot, including the lower and half-way ones.
                        measuredSum = measuredSum + measuredIntensityArray[iMeasuredInt];
                    }

                    double[] measuredNormalized = Stats.normalize(measuredIntensityArray, measuredSum);
                    double[] predNormalized = Stats.normalize(predictedIntensityArray, predictedSum);

                    score = Stats.cosineSimilarity(measuredNormalized, predNormalized);
                    score = score + ((iMatches / 100.0));

                    nrOfConsecutivePeaks = consecutiveMatches;
                    score = score + (nrOfConsecutivePeaks / 50.0);
                }
                catch (Exception)
                {
                }
            }

            return matched;
        }

        /// <summary>
        /// Marks peaks as unassigned (IsotopeIndex -1), undoing the index set when
        /// determineBestFeatures accepts a feature. Returns the same list.
        /// </summary>
        public static List<MSPeak> ResetPeaks(List<MSPeak> peaks)
        { 
            foreach(MSPeak p in peaks)
            {
                p.IsotopeIndex = -1;
            }

            return peaks;
        }

        /// <summary>
        /// Doubling the charge makes each one-unit mass step move m/z by half the isotope spacing
        /// at the original charge. Slot k = iCalcMZ + 2 therefore alternates isotope and half-way
        /// positions, starting two slots below the peak. For example, maxLength 4 gives 9 slots,
        /// with the peak and its isotopes in slots 2, 4, 6 and 8. measured gets the closest peak's
        /// intensity per slot. The list is returned only if at least minMatchLength of those
        /// isotope slots are filled; otherwise null.
        /// </summary>
        public static List<MSPeak> grabPossibleIsotopes(MSPeak peak, int charge, IDictionary<int, FeatureDetectionPeakBucket> hashBuckets, out double[] measured,
            double tolerance, int minMatchLength, int? maxLength = null)
        {
            double mass = MSUtil.getMass((double)peak.ApexMZ, (ushort)charge);

            // The envelope length is predicted from the mass at the original charge, before
            // doubling.
            int maxNumberOfIsotopes = (maxLength == null ? getPredictedEnvelopeLength(mass) : maxLength.Value);
            charge *= 2;
            mass = MSUtil.getMass((double)peak.ApexMZ, (ushort)charge);
            measured = new double[maxNumberOfIsotopes * 2 + 1];
            List<MSPeak> foundIsotopes = new List<MSPeak>(measured.Length);

            MSPeak last = null;
            int matchedpeaks = 0;

            for (int iCalcMZ = -2; iCalcMZ < measured.Length - 2; iCalcMZ++)
            {
                double mz = MSUtil.applyCharge(mass + iCalcMZ * 1,
                    (ushort)charge);
                int from;
                int to;
                MassToHashIndicesToCheck(mz, tolerance, out from, out to);

                // Find closest peak:
                MSPeak closest = null;
                FeatureDetectionPeakBucket peakBucket = null;
                // Checks every bucket the tolerance window can reach and keeps the single closest
                // peak within tolerance.
                for (int index = from; index <= to; ++index)
                {
                    if (hashBuckets.TryGetValue(index, out peakBucket))
                    {
                        MSPeak tmp = peakBucket.FindClosest((float)mz);
                        if (tmp != null)
                        {
                            // FindClosest ignores tolerance, so the distance is checked here.
                            double delta = Math.Abs(tmp.ApexMZ - mz);
                            if (delta < tolerance)
                            {
                                if (closest == null || delta < Math.Abs(closest.ApexMZ - mz))
                                {
                                    measured[iCalcMZ+2] = tmp.Intensity;
                                    closest = tmp;
                                }
                            }
                        }
                    }
                }

                
                //Make sure not to assign same peaks for monoisotops.
                if (closest == last)
                {
                    // A peak already used by the previous filled slot is not reused, because
                    // adjacent half-step slots can share the same nearest peak.
                    closest = null;
                }

                // Only slots 2, 4, 6, ... (iCalcMZ 0, 2, 4, ...) count toward minMatchLength.
                if (iCalcMZ >= 0 && iCalcMZ % 2 == 0 && closest != null)
                    matchedpeaks = matchedpeaks + 1;

                foundIsotopes.Add(closest);
                if (closest != null)
                {
                    last = closest;
                }
            }


            if (matchedpeaks >= minMatchLength)
            {
                return foundIsotopes;
            }

            return null;
        }
        
        /// <summary>
        /// Rounds to the nearest integer m/z, with halves going to even; for example, 500.5 gives
        /// 500.
        /// </summary>
        public static int MassToHash(double mass)
        {
            return (int)Math.Round(mass * MASS_HASH_FACTOR, 0);
        }

        /// <summary>
        /// Floor and ceiling cover every key that rounding can produce inside the range.
        /// </summary>
        public static void GetMassIndicesRange(double massFrom, double massTo, out int from, out int to)
        {
            from = (int)Math.Floor(massFrom * MASS_HASH_FACTOR);
            to = (int)Math.Ceiling(massTo * MASS_HASH_FACTOR);
        }

        /// <summary>
        /// The window is widened by tolerance; for example, m/z 500.7 with tolerance 0.02 gives
        /// keys 500 to 501. Because the rounded key lies between floor and ceiling, every bucket
        /// that can hold a peak in the window is listed.
        /// </summary>
        public static void MassToHashIndicesToCheck(double mass, double tolerance, out int from, out int to)
        {
            from = (int)Math.Floor((mass - tolerance) * MASS_HASH_FACTOR);
            to = (int)Math.Ceiling((mass + tolerance) * MASS_HASH_FACTOR);
            
        }


        /// <summary>
        /// Returns floor and floor + 1, one of which is the rounded key of mass.
        /// </summary>
        public static int[] MassToHashIndicesToCheck(double mass)
        {
            int first = (int)Math.Floor(mass * MASS_HASH_FACTOR);
            int second= first + 1;
            return new int[] {first, second };
        }

        /// <summary>
        /// Pairs an index with an m/z difference; the parameterless constructor sets both to -1.
        /// </summary>
        class MatchResult
        {
            public int index;
            public double mzDelta;

            public MatchResult(int index,
                double mzDelta)
            {
                this.index = index;
                this.mzDelta = mzDelta;
            }

            public MatchResult()
            {
                index = -1;
                mzDelta = -1;
            }
        }

        
    }

    /// <summary>
    /// Peaks sharing one bucket key. FinalizeBucket must sort the bucket before FindClosest or
    /// BinarySearch is used.
    /// </summary>
    public class FeatureDetectionPeakBucket : List<MSPeak>
    {
        public FeatureDetectionPeakBucket() : base (20)
        {
            
        }
        /// <summary>
        /// Returns the peak nearest to mz with no distance limit, or null when the bucket is empty.
        /// A single-peak bucket returns that peak directly. Without an exact match, the peaks on
        /// either side of the search position are compared.
        /// </summary>
        public MSPeak FindClosest(float mz)
        {
            if (Count == 1)
            {
                return this[0];
            }

            int index = BinarySearch(mz);

            // The complement gives a position whose predecessor and itself are the two neighbours
            // compared.
            if (index < 0)
            {
                index = ~index;
            }
            else
            {
                return this[index];
            }

            MSPeak closestNeighbor = null;
            if (index > 0)
            {
                closestNeighbor = this[index-1];
            }
            if (index < this.Count)
            {
                MSPeak highMass = this[index];
                if (closestNeighbor == null || Math.Abs(highMass.ApexMZ - mz) < Math.Abs(closestNeighbor.ApexMZ - mz))
                {
                    closestNeighbor = highMass;
                }
            }

            return closestNeighbor;
        }

        /// <summary>
        /// Returns the index of an exact match or the complement of a position. Indices below left
        /// hold smaller m/z, and the last element is never compared, so mz above all peaks gives
        /// ~(Count − 1) rather than ~Count; FindClosest's neighbour comparison still picks the
        /// nearer peak. An empty bucket gives ~0.
        /// </summary>
        public int BinarySearch(float mz)
        {
            int midPoint = 0;
            float val = 0;
            int left = 0;
            int right = this.Count - 1;
            while (left < right)
            {
                midPoint = (left + right) >> 1;
                val = this[midPoint].ApexMZ;
                if (val < mz)
                {
                    left = midPoint + 1;
                }
                else if (val > mz)
                {
                    right = midPoint;
                }
                else
                {
                    return midPoint;
                }
            }
            return ~left;
        }

        /// <summary>
        /// BinarySearch assumes this sort leaves peaks in ascending ApexMZ. TrimExcess releases
        /// spare capacity.
        /// </summary>
        public void FinalizeBucket()
        {
            this.Sort();
            this.TrimExcess();
        }


        /// <summary>
        /// Removes one matching entry per listed peak (List.Remove, by Equals) and returns true
        /// when the bucket is left empty, so the caller can drop it.
        /// </summary>
        public bool RemoveAll(List<MSPeak> peaksToRemove)
        {
            foreach (MSPeak p in peaksToRemove)
            {
                this.Remove(p);
            }

            return (Count == 0);
        }
    }
}
