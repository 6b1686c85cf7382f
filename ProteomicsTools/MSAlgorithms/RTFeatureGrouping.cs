/*
 * Links features found in successive scans into retention-time tracks. AddScan hashes each
 * feature's mass at 0.01 resolution and searches that bucket and its two neighbours for tracks
 * whose first m/z lies within the ppm window. It tries to extend each such track, and a feature
 * that extends none starts a new track. The scan index advances once per AddScan call, so scans
 * must be added in retention-time order. getDetectedFeatures reports tracks with at least three
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// Feature rebuilt from another feature's Isotopes and Charge, tagged with the scan index and
    /// retention time it came from.
    /// </summary>
    public class RTFeatureEntry : MSFeature
    {
        public readonly int rtIndex;
        public readonly double RT;
        public RTFeatureEntry(MSFeature feature, int rtIndex, double rt)
            : base(feature.Isotopes, feature.Charge)
        {
            this.rtIndex = rtIndex;
            this.RT = rt;
        }


    }

   
  

    public class RTFeature
    {
        /// <summary>
        /// Index of the entry with the most intense monoisotopic peak so far; it starts at 0, the
        /// first entry.
        /// </summary>
        private int apex;
        private List<RTFeatureEntry> featureAccrossScans = new List<RTFeatureEntry>();
        public RTFeature(MSFeature feature, int rtIndex, double rt)
        {
            featureAccrossScans.Add(new RTFeatureEntry(feature, rtIndex, rt));
        }

        public bool TryAddFeature(MSFeature feature, int rtIndex, double rt)
        {
            // we have at least have 1 feature or more in here
            int lastMatchIndex = featureAccrossScans[featureAccrossScans.Count - 1].rtIndex;
            // Allows a gap of at most one scan. If the last entry is at index 5, index 6 or 7 is
            // accepted, while 5 (the same scan) or 8 is refused.
            if ((lastMatchIndex == rtIndex - 1 || lastMatchIndex == rtIndex - 2))  // we searched over 2 rows
            {
                if (feature.MonoIsotopic.Intensity > featureAccrossScans[apex].MonoIsotopic.Intensity)
                {
                    // FeatureLength is read before the Add, so it equals the index the new entry
                    // will take.
                    apex = this.FeatureLength;
                }
                featureAccrossScans.Add(new RTFeatureEntry(feature, rtIndex, rt));
                return true;
            }
            else
            {
                return false;
            }
        }

        public int LastMatchedIndex
        {
            get
            {
                return featureAccrossScans[this.FeatureLength - 1].rtIndex;
            }
        }
        public override string ToString()
        {
            return "Last RTIndex: " + LastMatchedIndex.ToString();
        }


        /// <summary>
        /// Taken from the first entry, so the matching window stays anchored to where the track
        /// began.
        /// </summary>
        public double MZ
        {
            get
            {
                return featureAccrossScans[0].MZ;
            }
        }

        public ushort Charge
        {
            get
            {
                return featureAccrossScans[0].Charge;
            }
        }




        public int FeatureLength
        {
            get
            {
                return featureAccrossScans.Count;
            }
        }
    }


    public class RTFeatureGrouping
    {

        /// <summary>
        /// Tracks keyed by GetHash of the first feature's mass, so a bucket covers 0.01 mass units.
        /// </summary>
        private Dictionary<int, List<RTFeature>> featureHashBuckets = new Dictionary<int, List<RTFeature>>();
        private double ppmTolerance=5;
        private readonly double mzFactor;
        private int runningRTIndex = 0;
        public RTFeatureGrouping(double ppmTolerance)
        {
            this.ppmTolerance = ppmTolerance;
            // Turns ppm into a relative factor; for example, 5 ppm gives 5e-6.
            mzFactor = (ppmTolerance / 1e6);
        }

        public void AddScan(List<MSFeature> scanFeatures, double rt )
        {
          
            foreach(MSFeature feature in scanFeatures)
            {
                int hash = GetHash(feature.Mass);
                bool addSuccess = false;
                // Absolute m/z window for this feature. For example, m/z 500 at 5 ppm gives
                // 0.0025.
                double deltaMass = feature.MZ * mzFactor;
                // Neighbouring buckets are included so matches just across a 0.01 boundary are not
                // missed.
                for(int i = hash - 1; i <= hash + 1; i++)
                {
                    List<RTFeature> candidates; 
                    if (featureHashBuckets.TryGetValue(i, out candidates)){
                        bool stopSearching = false;
                        // Walks from the newest track backwards. The first m/z-matching track that
                        // refuses the feature because of the scan gap stops the search in this
                        // bucket. A successful add does not stop the loop, so one feature can
                        // extend several tracks.
                        for(int j = candidates.Count-1; j >= 0 && stopSearching == false; j--)    // going backwards
                        {
                            var candidate = candidates[j];
                            if (Math.Abs(feature.MZ - candidate.MZ) < deltaMass)
                            {
                                if(candidate.TryAddFeature(feature, runningRTIndex, rt) == true)
                                {
                                    addSuccess = true;
                                }
                                else
                                {
                                    stopSearching = true;
                                }
                                
                            }
                        }
                    }
                }
                // The new track goes into the bucket of this feature's own hash.
                if (!addSuccess)
                {
                    if (!featureHashBuckets.ContainsKey(hash))
                    {
                        featureHashBuckets[hash] = new List<RTFeature>();
                    }
                    featureHashBuckets[hash].Add(new RTFeature(feature, runningRTIndex,rt));
                }
               

            }
            // Advanced after all features of the scan, so every feature of one scan shares the
            // same index.
            runningRTIndex++;
        }

        /// <summary>
        /// Keeps tracks that already have three entries or whose last match is at most two scans
        /// behind the current index. Buckets left empty are dropped by rebuilding the dictionary.
        /// </summary>
        private void removeFailedFeatures()
        {
            Dictionary<int, List<RTFeature>> tempBuckets = new Dictionary<int, List<RTFeature>>(featureHashBuckets.Count);
            foreach(var hashBucket in featureHashBuckets)
            {
                List<RTFeature> candidates = new List<RTFeature>();                
                foreach(RTFeature candidate in hashBucket.Value)
                {
                    if (candidate.FeatureLength >= 3 || runningRTIndex - candidate.LastMatchedIndex <= 2)
                    {
                        candidates.Add(candidate);
                    }
                }
                if (candidates.Count > 0)
                {
                    tempBuckets[hashBucket.Key] = candidates;
                }
            }
            featureHashBuckets = tempBuckets;
        }

        public List<RTFeature> getDetectedFeatures()
        {
            List<RTFeature> features = new List<RTFeature>();
            foreach(var bucket in featureHashBuckets)
            {
                foreach(RTFeature feature in bucket.Value)
                {
                    if (feature.FeatureLength >= 3)
                    {
                        features.Add(feature);
                    }
                }
            }
            return features;
        }
        /// <summary>
        /// Mass × 100 rounded to an integer; for example, 1234.5678 gives 123457.
        /// </summary>
        private static int GetHash(double mass)
        {
            return (int)Math.Round(mass * 100, 0);
        }
    }
}
