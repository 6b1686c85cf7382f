/*
 * Detects isotopic features in a list of mass-spectrum peaks by grouping peaks into 0.1 m/z hash
 * buckets keyed by rounded m/z. BuildHashBuckets fills those buckets. grabPossibleIsotopes walks a
 * peak's envelope at half-isotope steps and pulls the closest peaks from the buckets. scoreFeature
 * compares that envelope with a regression-predicted isotope distribution. determineBestFeatures
 * greedily accepts the highest-scoring candidates that do not reuse a peak already taken, and
 * FindBestFeaturesAndRemoveFromPool then deletes the accepted peaks from the buckets so the next
 * pass cannot pick them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProteomicsUtil;
using ProteomicsTools.Molecule;
using TELVOTROStatistics.Stats;


namespace ProteomicsTools.MSAlgorithms.Deprecated
{
    public class FeatureDetectionUtil_Old
    {

		/// <summary>
		/// Entry i holds the predicted isotope count at mass i*10. It is filled once by the static
		/// constructor and read only through getPredictedEnvelopeLength.
		/// </summary>
		static int[] ENVELOPELENGTH = null;
		/// <summary>
		/// Multiplier applied to m/z before rounding, so each bucket spans 0.1 m/z; for example,
		/// 500.37 becomes key 5004.
		/// </summary>
		static readonly float MASS_HASH_FACTOR = 10f;//number of decimal places to have in our hash buckets
	
		/// <summary>
		/// Samples the regression every 10 mass units, starting at 0, and stops after the first
		/// mass whose envelope has more than 7 isotopes. That mass is included as the array's last
		/// entry.
		/// </summary>
		static FeatureDetectionUtil_Old()
		{
			double mass = 0;
			int totalIsotopes = 0;
			List<int> lengthTracker = new List<int>(10);
			while (totalIsotopes <= 7)
			{
				totalIsotopes = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(mass, 10, 0.01, 3).Length;//eg if totalIsotopes was 0 earlier, set it to 4 at 0 mass. All other masses afterwards would be too
				lengthTracker.Add(totalIsotopes);
				mass += 10;
			}
			ENVELOPELENGTH = lengthTracker.ToArray();
		}

		/// <summary>
		/// Rounds up to the next 10-unit sample and clamps to the table. For example, mass 1234.5
		/// gives index 124, and any mass past the sampled range gets the last entry.
		/// </summary>
		static int getPredictedEnvelopeLength(double mass)
		{
			int ind = (int)Math.Ceiling(mass / 10);
			ind = Math.Max(0, Math.Min(ind, ENVELOPELENGTH.Length - 1));
			return ENVELOPELENGTH[ind];
		}

		/// <summary>
		/// toRemove is keyed by the same hash as set. Keys with no bucket in set are skipped.
		/// </summary>
		public static void removePeaksFromSet(Dictionary<int, FeatureDetectionPeakBucket> set, Dictionary<int, List<MSPeak>> toRemove)
		{
			List<int> bucketsToClean = new List<int>(toRemove.Count);
			foreach (KeyValuePair<int, List<MSPeak>> kvp in toRemove)
			{
				FeatureDetectionPeakBucket bucket = null;
				// A bucket key is scheduled for deletion from set only when the bucket's RemoveAll
				// returns true.
				if (set.TryGetValue(kvp.Key, out bucket) && bucket.RemoveAll(kvp.Value))
					bucketsToClean.Add(kvp.Key);
			}

			//removes empty buckets from hash bucket dictionary
			foreach (int i in bucketsToClean)
				set.Remove(i);
		}

		/// <summary>
		/// Mutates the candidates' isotope lists and the peaks' IsotopeIndex as a side effect of
		/// determineBestFeatures, then shrinks hashBuckets.
		/// </summary>
		public static List<MSFeature> FindBestFeaturesAndRemoveFromPool(List<PeakFeatureCandidate> candidates, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets, int consecutiveClashsAllowed = 2, int totalClashsAllowed = 5, int minFeatureLength = 2, int topN = -1)
		{
			Dictionary<int, List<MSPeak>> explained = null;
			List<MSFeature> bestFeatures = determineBestFeatures(candidates, out explained, consecutiveClashsAllowed, totalClashsAllowed, minFeatureLength, topN);
			removePeaksFromSet(hashBuckets, explained);
			return bestFeatures;
		}

		/// <summary>
		/// allPeaks must be non-empty, because the last element is read for the capacity. That
		/// capacity only fits when the list is sorted by ascending ApexMZ.
		/// </summary>
		public static Dictionary<int, FeatureDetectionPeakBucket> BuildHashBuckets(List<MSPeak> allPeaks)
		{
			Dictionary<int, FeatureDetectionPeakBucket> setOfPeaks = new Dictionary<int, FeatureDetectionPeakBucket>(MassToHash(allPeaks[allPeaks.Count - 1].ApexMZ) + 10);//position assumes 2+ things wouldn't be found above our highest m/z (100 means, hash max should be 50*10=500, so lets make the ditctionary 510)
			foreach (MSPeak p in allPeaks)
			{
				int preHash = MassToHash(p.ApexMZ);
				if (!setOfPeaks.ContainsKey(preHash))
					setOfPeaks[preHash] = new FeatureDetectionPeakBucket();
				setOfPeaks[preHash].Add(p);
			}
			// Each bucket is finalized only after all its peaks are added, so FindClosest later
			// works on the complete set.
			foreach (KeyValuePair<int, FeatureDetectionPeakBucket> kvp in setOfPeaks)
				kvp.Value.FinalizeBucket();

			return setOfPeaks;
		}

		/// <summary>
		/// Greedy selection: a peak can belong to at most one accepted feature. explainedPeaks maps
		/// hash keys to accepted peaks and may also hold empty lists for keys that were only
		/// checked.
		/// </summary>
		public static List<MSFeature> determineBestFeatures(List<PeakFeatureCandidate> candidates, out Dictionary<int, List<MSPeak>> explainedPeaks, int consecutiveClashsAllowed = 2, int totalClashsAllowed = 5, int minFeatureLength = 2, int topN = -1)
		{
			List<MSFeature> bestFeatures = new List<MSFeature>(100);
			explainedPeaks = new Dictionary<int, List<MSPeak>>(200);
			if (candidates.Count > 0)
			{
				// Sorts a new list, so the caller's candidate order is left unchanged.
				candidates = candidates.OrderByDescending(x => x.score).ToList();
				int consecutiveClashs = 0, totalClashs = 0;
				// The search stops once clashes exceed either limit; for example, with the
				// defaults, the third clash in a row ends it.
				for (int ind = 0; ind < candidates.Count && consecutiveClashs <= consecutiveClashsAllowed && totalClashs <= totalClashsAllowed; ind++)
				{
					
					PeakFeatureCandidate candidate = candidates[ind];
					List<MSPeak> isotopes = candidate.isotopes;
					bool reachedEnd = false;
					int lastIso = -1;
					bool noClashes = true;
					int actualLength = 0;
					for (int ind2 = 0; ind2 < isotopes.Count && noClashes; ind2++)
					{
						// Everything from the first null onward is forced to null in the
						// candidate's own list, so only the leading unbroken run of isotopes
						// counts.
						if (isotopes[ind2] == null || reachedEnd)
						{
							isotopes[ind2] = null;
							reachedEnd = true;
							continue;
						}
						actualLength++;
						lastIso = ind2;//want to keep track of the last great isotope, i.e. ignoring things that exist after real data is no longer present
										//check for clashes in the set
										//insted of taking all peaks in set and checking if the ApexMZ is equal, we are going to get a list of peaks in closest expected position and ensure this isn't the same
						int expectedPos = MassToHash(isotopes[ind2].ApexMZ);
						List<MSPeak> expectedSection = null;
						// Creates the list here so that the later Add for accepted isotopes can
						// index explainedPeaks directly without a missing-key error.
						if (!explainedPeaks.TryGetValue(expectedPos, out expectedSection))
						{
							expectedSection = new List<MSPeak>();
							explainedPeaks[expectedPos] = expectedSection;
						}
						// A clash means this very peak object was already claimed, not just a peak
						// with the same m/z.
						foreach (MSPeak p in expectedSection)
							noClashes = noClashes && !ReferenceEquals(p, isotopes[ind2]);
					}
					// A clash found before minFeatureLength isotopes were counted leaves
					// actualLength short, so that candidate is dropped without adding to either
					// clash count.
					if (actualLength >= minFeatureLength)
					{ 
						if (noClashes)
						{
							consecutiveClashs = 0;
							for (int ind2 = 0; ind2 < isotopes.Count; ind2++)
							{
								if (isotopes[ind2] != null)
								{
									isotopes[ind2].IsotopeIndex = (short)ind2;
									int expectedPos = MassToHash(isotopes[ind2].ApexMZ);
									explainedPeaks[expectedPos].Add(isotopes[ind2]);
								}
							}
							// Because trailing entries were already nulled, lastIso + 1 equals
							// actualLength.
							MSFeature bestFeat = new MSFeature(isotopes.Take(lastIso + 1).ToList(), candidate.charge);
							bestFeat.PossibleFeatureShift = candidate.PossibleFeatureShift;
							bestFeat.Score = candidate.score;
							bestFeatures.Add(bestFeat);
						}
						else
						{
							totalClashs++;
							consecutiveClashs++;
						}
					}
					// A topN of zero or less means no limit.
					if (topN > 0 && bestFeatures.Count >= topN)
						break;

				}
			}
			return bestFeatures;
		}

		/// <summary>
		/// Expects the layout from grabPossibleIsotopes: index 2 is the seed peak, and even indices
		/// are whole isotopes. A null at index 2, or a list shorter than 3, throws inside the try,
		/// which prints the error and returns what was gathered so far.
		/// </summary>
		public static List<MSPeak> scoreFeature(List<MSPeak> isotopes, int charge, out double score, out double weightedIntensity, int? maxIsotopes = null)
		{
			List<MSPeak> actualIsotopes = new List<MSPeak>();
			weightedIntensity = 1;
			score = 0;
			if (isotopes != null)
			{

				try
				{
					// Only index 2 sets the mass used for the predicted distribution.
					double mass = MSUtil.getMass(isotopes[2].ApexMZ, (ushort)charge);
					double[] observed;
					if (maxIsotopes != null)
						observed = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(mass, (int)maxIsotopes, 0, 3);
					else
						observed = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(mass);
					double[] actualArray = isotopes.Select(x => (x == null) ? 0.0 : x.Intensity).ToArray();
					double[] expected = new double[actualArray.Length];
					int runner = 0;
					int matchedPeaks = 0;
					// Predicted values go to indices 2, 4, 6 and so on in order. Indices 0, 1 and
					// every odd half-step keep an expected value of 0, so intensity found there
					// lowers the cosine similarity.
					for (int ind = 2; ind < expected.Length; ind++)//ignore index 0 as it will often be null
					{
						if (ind % 2 == 0 && runner < observed.Length)
						{
							expected[ind] = observed[runner++];
							actualIsotopes.Add(isotopes[ind]);
							// weightedIntensity starts at 1 and adds each whole-isotope intensity
							// times its predicted value before normalization.
							weightedIntensity += isotopes[ind] == null ? 0 : isotopes[ind].Intensity * expected[ind];
							matchedPeaks += isotopes[ind] == null ? 0 : 1;
						}
					}
					actualArray = Stats.normalize(actualArray, false);
					expected = Stats.normalize(expected, false);
					score = Stats.cosineSimilarity(actualArray, expected);
					// Bonuses are added to the cosine. For example, a cosine of 0.9 with 4 matched
					// peaks and no null among 4 gives 0.9 + 0.04 + 4/50 = 1.02.
					score += matchedPeaks / 100d;
					
					int firstNull = (actualIsotopes.IndexOf(null) == -1) ? actualIsotopes.Count : actualIsotopes.IndexOf(null);
					score = score + firstNull / 50d;
				}
				catch(Exception e) { Console.WriteLine(e.ToString()); }

			}
			return actualIsotopes;

		}

		/// <summary>
		/// Returns 2*maxLength + 1 slots at half-isotope spacing, starting one isotope below the
		/// seed, so the seed sits at index 2. It returns null when too few whole-isotope slots
		/// match.
		/// </summary>
		public static List<MSPeak> grabPossibleIsotopes(MSPeak peak, int charge, IDictionary<int, FeatureDetectionPeakBucket> hashBuckets, double tolerance, int minMatchLength, int? maxLength = null)
		{
			double peakMass = MSUtil.getMass(peak.ApexMZ, (ushort)charge);

			int maxLength2 = (maxLength == null) ? getPredictedEnvelopeLength(peakMass) : (int)maxLength;
			// Doubling the charge makes a step of 1 mass unit equal to 0.5 at the original charge,
			// which places every odd offset halfway between isotopes.
			charge = charge * 2;
			peakMass = MSUtil.getMass(peak.ApexMZ, (ushort)charge);

			double[] isotopes = new double[maxLength2 * 2 + 1];
			List<MSPeak> result = new List<MSPeak>(isotopes.Length);

			int totalMatches = 0;
			//grabbing peaks that are at every 0.5 massunit above that of the trust isotope (i.e. the recieved MSPeak)
			for (int offset = -2; offset < isotopes.Length - 2; offset++)
			{
				// With maxLength 4 there are 9 slots at offsets -2 to 6. The even offsets -2, 0,
				// 2, 4 and 6 count toward totalMatches.
				double mass = (peakMass + offset * 1).applyCharge((ushort)charge);
				int[] toCheck = MassToHashIndicesToCheck(mass);
				MSPeak bestPeak = null;
				FeatureDetectionPeakBucket hashBucket = null;
				// When both buckets yield a peak within tolerance, the peak from the higher bucket
				// replaces the earlier one.
				foreach (int i in toCheck)
				{
					if (hashBuckets.TryGetValue(i, out hashBucket))
					{
						MSPeak tempPeak = hashBucket.FindClosest((float)mass);
						if ((tempPeak != null) && (Math.Abs(tempPeak.ApexMZ - mass) < tolerance))
						{
							isotopes[offset + 2] = tempPeak.Intensity;
							bestPeak = tempPeak;
						}
					}
				}
				if (offset % 2 == 0 && bestPeak != null)
					totalMatches++;
				result.Add(bestPeak);
			}
			if (totalMatches >= minMatchLength)
				return result;
			else
				return null;
		}

		public static int MassToHash(double mass)
		{
			return (int)(Math.Round(mass * MASS_HASH_FACTOR, 0));
		}

		/// <summary>
		/// Querying floor and floor+1 covers the m/z range from (floor-0.5)/10 to (floor+1.5)/10.
		/// For 500.37 that is 500.25 to 500.45, which always reaches at least 0.05 either side of
		/// the target.
		/// </summary>
		public static int[] MassToHashIndicesToCheck(double mass)
		{
			int basic = (int)(Math.Floor(mass * MASS_HASH_FACTOR));
			int plusOne = basic + 1;
			return new int[] { basic, plusOne }; //previously included a minus one, which was unnecessary. With the new and improved binary search method, it's 50% faster
		}

		/// <summary>
		/// A constructor without arguments marks the result as empty by setting index and mzDelta
		/// to -1.
		/// </summary>
		private class MatchResult
		{
			public int index;
			public double mzDelta;

			public MatchResult(int index, double mzDelta)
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
}
