/*
 * Ranks mass spectrometry features by monoisotopic intensity within mass windows, and packs the
 * results for lookup by integer key. Both rankers first merge all input lists, ignoring the input
 * keys. They then group the features into windows and sort each window most intense first. The
 * windows go to the shared rankFeatures, which numbers each window from 1 and files every ranked
 * feature under FeatureDetectionUtil.MassToHash of its mass. MSFeatureRanking uses fixed-width
 * mass windows, while IonDensityBasedFeatureRanking cuts the mass-sorted list into runs limited in
 * both width and count; RankedFeatureMap turns the result into an offset array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools
{
    namespace MSAlgorithms.Scoring
    {
        public class MSFeatureRanking : IMSFeatureRanking
        {
            /// <summary>
            /// Width of a window in mass units; IonDensityBasedFeatureRanking uses it as the widest
            /// mass span one bucket may cover.
            /// </summary>
            protected Double thWidth = 100.0;
            public MSFeatureRanking(Double thWidth)
            {
                this.thWidth = thWidth;
            }

            public MSFeatureRanking()
            {
                thWidth = 100.0;
            }

            /// <summary>
            /// Ranks are relative to the fixed window a feature falls in, so the most intense
            /// feature of each window gets rank 1.
            /// </summary>
            public virtual Dictionary<Int32, List<RankedMSFeature>> getRankedFeatures(Dictionary<Int32, List<MSFeature>> features)
            {
                var fCount = 0;
                // Build 100 th maps
                var th100Map = build100ThMap(features, ref fCount);

                // rank features
                return rankFeatures(th100Map);
            }

            private Dictionary<Int32, List<MSFeature>> build100ThMap(Dictionary<Int32, List<MSFeature>> features, ref Int32 fCount)
            {
                var th100Map = new Dictionary<Int32, List<MSFeature>>();
                foreach (var kvp in features)
                {
                    foreach (var feature in kvp.Value)
                    {
                        // Truncating Mass / thWidth picks the window: with thWidth 100, masses
                        // 1234.5 and 1299.9 both give 12 and so compete for rank, while 1300.0
                        // gives 13.
                        var mapIndex = (Int32)(feature.Mass / thWidth);
                        if (!th100Map.ContainsKey(mapIndex))
                            th100Map[mapIndex] = new List<MSFeature>();

                        th100Map[mapIndex].Add(feature);
                        fCount++;
                    }
                }

                foreach (var mapList in th100Map)
                {
                    // The sorted copy is written back into the same list because a foreach over
                    // the dictionary cannot reassign its values; changing the list contents leaves
                    // the dictionary itself untouched during enumeration.
                    var newList = mapList.Value.OrderByDescending(x => x.MonoIsotopic.Intensity).ToList();
                    mapList.Value.Clear();
                    mapList.Value.AddRange(newList);
                }

                return th100Map;
            }

            /// <summary>
            /// Relies on each input list already being sorted most intense first, since a feature's
            /// rank is its position in that list plus one, restarting at 1 per window. Features
            /// from different windows may share a hash key, so one output list can hold ranks from
            /// several windows.
            /// </summary>
            protected Dictionary<Int32, List<RankedMSFeature>> rankFeatures(Dictionary<Int32, List<MSFeature>> th100Map)
            {
                // and assign ranks
                var rankedFeatures = new Dictionary<Int32, List<RankedMSFeature>>();
                foreach (var kvp in th100Map)
                {
                    var rank = 1;
                    foreach (var feature in kvp.Value)
                    {
                        var hash = FeatureDetectionUtil.MassToHash(feature.Mass);
                        if (!rankedFeatures.ContainsKey(hash))
                            rankedFeatures[hash] = new List<RankedMSFeature>();

                        rankedFeatures[hash].Add(new RankedMSFeature(feature, rank++));
                    }
                }

                return rankedFeatures;
            }
        }

        /// <summary>
        /// Buckets features by local density instead of fixed boundaries: a bucket starts at the
        /// first remaining mass and closes once the next mass lies more than thWidth beyond that
        /// start or the bucket already holds 20 features.
        /// </summary>
        public class IonDensityBasedFeatureRanking : MSFeatureRanking
        {
            public IonDensityBasedFeatureRanking(Double maxThWidth)
                : base(maxThWidth)
            {
            }

            public override Dictionary<Int32, List<RankedMSFeature>> getRankedFeatures(Dictionary<Int32, List<MSFeature>> features)
            {
                // Build 100 Th maps
                var buckets = buildBuckets(features);

                // rank features
                return rankFeatures(buckets);
            }

            private Dictionary<Int32, List<MSFeature>> buildBuckets(Dictionary<Int32, List<MSFeature>> features)
            {
                // First sort all the features in the map by monoisotopic mass
                var preSorted = new List<MSFeature>(features.Count * 2);
                foreach (var kvp in features)
                {
                    preSorted.AddRange(kvp.Value);
                }
                // The bucketing below depends on this mass order, since each bucket is measured
                // from its first feature.
                preSorted.Sort(MSFeature.MassComparer);

                var bucket = 0;
                var features100Th = new List<MSFeature>();
                var buckets = new Dictionary<Int32, List<MSFeature>>();
                var sublistStart = -1.0;

                foreach (var msfeature in preSorted)
                {
                    if (sublistStart < 0)
                        sublistStart = msfeature.Mass;

                    // With width 100 and masses 500, 550, 601, the third gives 601 - 500 = 101 >
                    // 100, so 500 and 550 become bucket 0 and 601 opens bucket 1; 21 features
                    // within 100 split after the 20th.
                    if (msfeature.Mass - sublistStart > thWidth || features100Th.Count >= 20)
                    {
                        buckets[bucket++] = features100Th.OrderByDescending(x => x.MonoIsotopic.Intensity).ToList();

                        features100Th = new List<MSFeature>();
                        sublistStart = msfeature.Mass;
                    }
                    features100Th.Add(msfeature);
                }
                // Emits the last open bucket; with no features at all this yields a single empty
                // bucket 0.
                buckets[bucket++] = features100Th.OrderByDescending(x => x.MonoIsotopic.Intensity).ToList();

                return buckets;
            }
            
        }

        /// <summary>
        /// Pairs a feature with its rank; Mass, MZ and Charge read straight through to the wrapped
        /// feature.
        /// </summary>
        public class RankedMSFeature
        {
            #region Members
            public readonly Int32 Rank;
            public readonly MSFeature Feature;
            #endregion
            #region Construction
            public RankedMSFeature(MSFeature feature, Int32 rank)
            {
                Feature = feature;
                Rank = rank;
            }

            #endregion

            public Double Mass
            {
                get { return Feature.Mass; }
            }

            public Double MZ
            {
                get { return Feature.MZ; }
            }

            public UInt16 Charge
            {
                get { return Feature.Charge; }
            }
        }

        /// <summary>
        /// Stores an integer-keyed dictionary as an array covering minKey to maxKey, so a lookup is
        /// a subtraction and an index. For keys 5 and 8, the offset is 5 and the array has 4 slots,
        /// with slots 1 and 2 left null.
        /// </summary>
        public class RankedFeatureMap
        {
            private List<RankedMSFeature>[] map;
            private Int32 offset;
            private Int32 entryCount;
            private Int32 sublistCount;


            public RankedFeatureMap(Dictionary<Int32, List<RankedMSFeature>> source)
            {
                var minKey = Int32.MaxValue;
                var maxKey = Int32.MinValue;

                foreach (var setSource in source)
                {
                    minKey = Math.Min(setSource.Key, minKey);
                    maxKey = Math.Max(setSource.Key, maxKey);
                }

                offset = minKey;
                var arraySize = maxKey - minKey + 1;

                map = new List<RankedMSFeature>[arraySize];
                foreach (var setSource in source)
                {

                    if (setSource.Value != null)
                    {
                        // Null lists are still stored, but only non-null ones are counted in
                        // EntryCount and summed into FeatureCount.
                        entryCount++;
                        sublistCount += setSource.Value.Count;
                    }
                    this[setSource.Key] = setSource.Value;
                }

            }

            public Int32 EntryCount
            {
                get { return entryCount; }
            }

            public Int32 FeatureCount
            {
                get { return sublistCount; }
            }


            private Int32 internalIndex(Int32 outsideIndex)
            {
                return outsideIndex - offset;
            }

            private List<RankedMSFeature> this[Int32 outsideIndex]
            {
                get { return map[internalIndex(outsideIndex)]; }
                set { map[internalIndex(outsideIndex)] = value; }
            }

            public void Clear()
            {
                map = null;
            }

            public Boolean TryGetValue(Int32 key, out List<RankedMSFeature> list)
            {
                var index = internalIndex(key);
                list = null;
                // Keys outside the stored range and keys falling in gaps both give false with list
                // set to null, instead of throwing.
                if (index >= 0 && index < map.Length)
                {
                    list = map[index];
                }
                return list != null;


            }
        }
    }
}
