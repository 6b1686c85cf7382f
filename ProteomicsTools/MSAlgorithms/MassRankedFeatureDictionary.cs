using ProteomicsUtil;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// Models the consensus MSFeatures of an experiment.
    /// The analysis in regards to building indexes (hash tables) for mass-features is done in the constructor.
    /// </summary>
    public class MassRankedFeatureDictionary
    {
        /// <summary>
        /// massExperiments[i] is a representation of all features in the mass range of [m, n) at index i, m and n as implication.
        /// </summary>
        private Dictionary<int, List<Scoring.RankedMSFeature>> rankedFeatures;

        /// <summary>
        /// maxObservedCharge[i] is the highest charge observed for the respective mass-range
        /// </summary>        
        private byte[] maxObservedCharge;
        /// <summary>
        /// Fallback charge for masses outside the charge map. It stays 0 until buildChargeMap runs,
        /// and only the shown buildChargeMap raises it.
        /// </summary>
        private byte globalMaxCharge;

        /// <summary>
        /// Smallest M/Z of a feature
        /// </summary>
        public readonly float MinMZ;

        /// <summary>
        /// Largest M/Z of a feature
        /// </summary>
        public readonly float MaxMZ;

        /// <summary>
        /// Constructor that ranks all available features in a dictionary.
        /// </summary>
        /// <param name="allFeatures">all features of the investigated dataset</param>
        public MassRankedFeatureDictionary(Dictionary<int, List<MSFeature>> allFeatures, Scoring.IMSFeatureRanking ranking)
        {
            this.rankedFeatures = ranking.getRankedFeatures(allFeatures);
            buildChargeMap(this.rankedFeatures);
        }

        /// <summary>
        /// Puts the flat feature list under key 0 so it can use the same ranking call as the
        /// dictionary constructor.
        /// </summary>
        public MassRankedFeatureDictionary(List<MSFeature> allFeatures, Scoring.IMSFeatureRanking ranking)
        {
            var a = new Dictionary<int, List<MSFeature>>();
            a[0] = allFeatures;
            this.rankedFeatures = ranking.getRankedFeatures(a);
            buildChargeMap(this.rankedFeatures);
        }

        /// <summary>
        /// mass experiments, experiment F at mass x is accessible under experiments[x]
        /// </summary>
        public Dictionary<int, List<Scoring.RankedMSFeature>> RankedFeatures
        {
            get { return this.rankedFeatures; }
        }        

        /// <summary>
        /// Sizes the map from the largest mass. The +2 leaves room for the minKey + 1 slot that
        /// setMaxCharge writes for the top bucket.
        /// </summary>
        private void buildChargeMap(Dictionary<int, List<Scoring.RankedMSFeature>> allFeatures)
        {
            double maxMass = 0;
            foreach (var key in allFeatures)
            {
                foreach (var msFeat in key.Value)
                {
                    maxMass = Math.Max(msFeat.Mass, maxMass);
                }
            }
            // Buckets are 10 mass units wide, so a max mass of 1234.5 gives bucket 123 and an
            // array length of 125.
            int maxIndex = getMinKey(maxMass) + 2;
            this.maxObservedCharge = new byte[maxIndex];
            foreach (var key in allFeatures)
            {
                foreach (var msFeat in key.Value)
                {
                    setMaxCharge((byte)msFeat.Charge, msFeat.Mass);
                }
            }

        }

        public void Clear()
        {
            rankedFeatures.Clear();
        }

        /// <summary>
        /// Highest charge for a feature nearby the given mass.
        /// Returns a universal high-charge value, if mass is exceeding the
        /// highest reference available.
        /// </summary>
        /// <param name="mass">investigated mass</param>
        /// <returns>highest charge close that mass</returns>
        public ushort getMaxObservedChargeAt(double mass)
        {
            // Looks at the bucket of the mass and the one above it, so masses near a bucket edge
            // still see charges from the next bucket.
            int minKey = getMinKey(mass);
            int maxKey = minKey + 1;

            return Math.Max(getChargeAtIndex(minKey), getChargeAtIndex(maxKey));
        }

        private ushort getChargeAtIndex(int index)
        {
            // Indexes outside the map, including negative masses, fall back to the global maximum
            // charge.
            if (index >= 0 && index < maxObservedCharge.Length)
            {
                return maxObservedCharge[index];
            }
            return globalMaxCharge;
        }

        private void setMaxCharge(byte charge, double mass)
        {
            int minKey = getMinKey(mass);            
            globalMaxCharge = Math.Max(globalMaxCharge, charge);
            // Each charge is recorded in two neighbouring buckets, which smooths the lookup across
            // bucket borders.
            maxObservedCharge[minKey] = Math.Max(maxObservedCharge[minKey], charge);
            maxObservedCharge[minKey + 1] = Math.Max(maxObservedCharge[minKey + 1], charge);
        }

        private static int getMinKey(double mass)
        {
            return (int)Math.Floor(mass / 10);
        }
    }
}
