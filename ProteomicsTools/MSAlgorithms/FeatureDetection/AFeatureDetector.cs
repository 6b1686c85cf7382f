/*
 * Holds the shared pieces of isotope-feature detection: an m/z tolerance regression, a peak
 * definition, an m/z range filter, and a static search that looks for the isotope peaks of one
 * peak at every charge up to a limit in one pass. The static constructor precomputes, for each
 * highest charge from 1 to 10, the expected isotope offsets for every charge up to it, sorted by
 * m/z offset. grabAllPossibleIsotopes adds these offsets to a peak's apex m/z and sweeps the
 * bucketed peaks once against the sorted windows. It keeps the nearest peak for each predicted
 * position and then discards charges with too few whole isotopes matched. Isotope positions are
 * counted in half steps starting at -2 and are stored two slots further right.
 */
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using ProteomicsUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using BGSStatistics.Stats;

namespace ProteomicsTools.MSAlgorithms.FeatureDetection
{

    public abstract class AFeatureDetector
    {

        /// <summary>
        /// The ppm value is turned into a fraction for a LinearRegression, so 20 ppm becomes 2e-5.
        /// The peak definition is handled by the other constructor.
        /// </summary>
        public AFeatureDetector(double ppmTolerance, APeakDefinition peakDefinition = null):this(new LinearRegression(ppmTolerance/1e6),peakDefinition)
        {
        }

        /// <summary>
        /// This default stays in place unless the constructor receives a non-null peak definition.
        /// </summary>
        protected APeakDefinition peakDefinition = new ThermoSciexPeak(); // in case nothing is specified.

        protected IRegression featureToleranceRegression;

        protected int topN = -1;

        public AFeatureDetector(IRegression featureToleranceRegression,APeakDefinition peakDefinition = null)
        {
            this.featureToleranceRegression = featureToleranceRegression;
            if (peakDefinition != null)
            {
                this.peakDefinition = peakDefinition;
            }
        }

        /// <summary>
        /// Bounds are inclusive, and a null bound leaves that side open, so minMz 200 keeps a peak
        /// at exactly 200. The result is a new list in input order.
        /// </summary>
        public static List<MSPeak> filterPeaks(List<MSPeak> peaks, float? minMz = null, float? maxMz = null)
        {
            List<MSPeak> retVal = new List<MSPeak>(peaks.Count);
            foreach (var peak in peaks)
            {
                if (minMz == null || peak.ApexMZ >= minMz)
                {
                    if (maxMz == null || peak.ApexMZ <= maxMz)
                    {
                        retVal.Add(peak);
                    }
                }
            }
            return retVal;
        }


        public List<MSFeature> detectFeatures(List<MSPeak> msPeaks, int getTopN = -1, bool loweredTolerance = false)
        {
            return null;
        }

        /// <summary>
        /// One predicted isotope position for one charge, with its m/z window and the nearest peak
        /// found so far. resultIndex is charge - 1 and picks the row in the result arrays.
        /// </summary>
        private class IsotopeSearchEntry : IComparable<IsotopeSearchEntry>
        {
            public readonly int resultIndex;
            public readonly int charge;
            public readonly int isotopeIndex;
            public readonly double mz;
            public readonly double tolerance;
            private double measuredIntensity;
            private bool matched = false;
            private double measuredMz = -1;

            public IsotopeSearchEntry(int index, int charge, int isotopeIndex, double mz, double tolerance)
            {
                this.resultIndex = index;
                this.charge = charge;
                this.isotopeIndex = isotopeIndex;
                this.mz = mz;
                this.tolerance = tolerance;

            }

            public override string ToString()
            {
                return mz.ToString();
            }

            /// <summary>
            /// isotopeIndex counts half isotope steps, so only non-negative even values are whole
            /// isotopes. Index -2 (one mass unit below) and odd half steps are looked up but do not
            /// count toward the match total.
            /// </summary>
            public bool IsProperIsotopeEntry
            {
                get
                {
                    return (isotopeIndex >= 0 && isotopeIndex % 2 == 0);
                }
            }

            public bool Matched
            {
                get
                {
                    return matched;
                }
            }

            /// <summary>
            /// An earlier match may be overwritten; the caller counts only the first match.
            /// </summary>
            public void setMatch(double measuredMz, double measuredIntensity)
            {
                this.matched = true;
                this.measuredMz = measuredMz;
                this.measuredIntensity = measuredIntensity;
            }

            public double LowerRangeMz
            {
                get
                {
                    return mz - tolerance;
                }
            }
            public double UpperRangeMz
            {
                get
                {
                    return mz + tolerance;
                }
            }

            /// <summary>
            /// An unmatched entry reports double.MaxValue, so any peak inside the window counts as
            /// closer and becomes the first match.
            /// </summary>
            public double AbsDeldta
            {
                get
                {
                    if (matched)
                    {
                        return Math.Abs(measuredMz - mz);
                    }
                    return double.MaxValue;
                }
            }

            public int CompareTo(IsotopeSearchEntry other)
            {
                return mz.CompareTo(other.mz);
            }
        }

        /// <summary>
        /// A charge and a half-step isotope index, together with that position's m/z offset from
        /// the monoisotopic peak.
        /// </summary>
        private class IsotopeOrderEntry : IComparable<IsotopeOrderEntry>
        {
            public readonly ushort charge;
            public readonly int isotopeIndex;
            public readonly double deltaMZ;

            public IsotopeOrderEntry(ushort charge, int isoIndex)
            {
                this.charge = charge;
                this.isotopeIndex = isoIndex;

                // The offset is measured at a reference m/z of 100. That m/z is turned into a mass
                // at this charge, isotopeIndex / 2 mass units are added, and the result is turned
                // back into m/z before 100 is subtracted. The search then adds this offset to the
                // apex m/z of whatever peak it starts from.
                double monoIsotopicMass = MSUtil.getMass(100, charge);
                deltaMZ = MSUtil.applyCharge(monoIsotopicMass + (isotopeIndex / 2D), charge) - 100;
            }

            public int CompareTo(IsotopeOrderEntry other)
            {
                return deltaMZ.CompareTo(other.deltaMZ);
            }

            public override string ToString()
            {
                return Math.Round(deltaMZ, 2) + ", " + charge + ", " + isotopeIndex;
            }
        }

        /// <summary>
        /// Entry k holds the sorted offsets for every charge from 1 to k + 1. Callers index it with
        /// maxCharge - 1, so maxCharge must lie between 1 and 10.
        /// </summary>
        private static List<IsotopeOrderEntry>[] chargeBasedGenericIsotopeOrder;

        static AFeatureDetector()
        {
            chargeBasedGenericIsotopeOrder = new List<IsotopeOrderEntry>[10];
            for (int i = 0; i < chargeBasedGenericIsotopeOrder.Length; i++)
            {
                chargeBasedGenericIsotopeOrder[i] = new List<IsotopeOrderEntry>();
            }
            for (int charge = 0; charge < chargeBasedGenericIsotopeOrder.Length; charge++)
            {
                // Indices run from -2 up to 2 × getMaxIsotopeLength(); a length of 5 gives -2 to
                // 10, which is 13 entries per charge. Each entry goes into its own charge's list
                // and into every list for a higher maximum charge.
                for (int i = FeatureDetectionUtil.getMaxIsotopeLength() * 2 + 1, index = -2; (index < i); index++)
                {
                    for (int j = charge; j < chargeBasedGenericIsotopeOrder.Length; j++)
                    {
                        chargeBasedGenericIsotopeOrder[j].Add(new IsotopeOrderEntry((ushort)(charge + 1), index));
                    }
                }
            }
            foreach (List<IsotopeOrderEntry> chargeList in chargeBasedGenericIsotopeOrder)
            {
                // Sorting by offset interleaves the charges, so the predicted windows built from a
                // list come out in ascending m/z.
                chargeList.Sort();
            }
        }

        /**
         * This method does not filter isotopes-fragments.
         */
        public static MSPeak[][] grabAllPossibleIsotopes(MSPeak peak, int maxCharge, IDictionary<int, FeatureDetectionPeakBucket> hashBuckets, out double[][] measured, double tolerance, int minMatchLength, int? maxLength = null)
        {
            // One row per charge: row i is for charge i + 1.
            int maxEntries = maxCharge;
            MSPeak[][] results = new MSPeak[maxEntries][];
            List<IsotopeOrderEntry> isotopeOrders = chargeBasedGenericIsotopeOrder[maxCharge - 1];
            List<IsotopeSearchEntry> isotopeResults = new List<IsotopeSearchEntry>(isotopeOrders.Count);


            measured = new double[maxEntries][];
            for (int i = 0; i < maxCharge; i++)
            {
                double envelopeMass = MSUtil.getMass(peak.ApexMZ, (ushort)(i + 1));
                // The slot count is twice the envelope length plus one. A predicted length of 4
                // gives 9 slots, and with the +2 shift only indices -2 to 6 fit, as checked below.
                int envelopeLength = ((maxLength == null) ? FeatureDetectionUtil.getPredictedEnvelopeLength(envelopeMass) :
                    maxLength.Value) * 2 + 1;
                measured[i] = new double[envelopeLength];
                results[i] = new MSPeak[envelopeLength];
            }


            foreach (IsotopeOrderEntry order in isotopeOrders)
            {
                ushort charge = order.charge;
                if (charge <= maxCharge)
                {
                    int index = charge - 1;

                    int isotopeIndex = order.isotopeIndex;
                    int maxLength2 = measured[index].Length;
                    // The slot is isotopeIndex + 2, so positions beyond this charge's row are
                    // skipped. Rows can differ in length because the predicted length depends on
                    // the mass computed at each charge.
                    if (isotopeIndex + 2 < maxLength2)
                    {
                        float mz2 = (float)(peak.ApexMZ + order.deltaMZ); // This is the predicted m/z
                        isotopeResults.Add(new IsotopeSearchEntry(charge - 1, charge, isotopeIndex, mz2, tolerance));
                    }
                }
            }

            int size = isotopeResults.Count;
            int minIndex;
            int maxIndex;// get possible peak range.
            // The first and last windows are the lowest and highest because the order list is
            // sorted, so this range covers every bucket any window can touch.
            FeatureDetectionUtil.GetMassIndicesRange(isotopeResults[0].LowerRangeMz, isotopeResults[size - 1].UpperRangeMz, out minIndex, out maxIndex);
            int startResult = 0;
            int[] matchesCache = new int[maxEntries];//counts how many isotopes of each envelope were matched so far.
            // for each m/z index in range.
            for (int i = minIndex; i <= maxIndex; i++)
            {
                FeatureDetectionPeakBucket bucket;
                if (hashBuckets.TryGetValue(i, out bucket))
                {
                    int count = bucket.Count;
                    for (int j = 0; j < count; j++)
                    {
                        MSPeak bucketPeak = bucket[j];
                        bool[] assigned = new bool[maxEntries];
                        // startResult only moves forward, so windows whose upper edge lies below
                        // the current peak are skipped for good; this relies on the buckets
                        // yielding peaks in rising m/z. The break stops at the first window that
                        // starts above the peak, because later windows start higher still.
                        for (int k = startResult; k < size; k++)
                        {
                            IsotopeSearchEntry isotopeResult = isotopeResults[k];
                            if (isotopeResult.LowerRangeMz > bucketPeak.ApexMZ)
                            {
                                break;
                            }
                            if (isotopeResult.UpperRangeMz < bucketPeak.ApexMZ)
                            {
                                startResult = k + 1;
                            }
                            else if (Math.Abs(isotopeResult.mz - bucketPeak.ApexMZ) < isotopeResult.AbsDeldta && !assigned[isotopeResult.resultIndex])
                            {
                                // Counting only the first match keeps replacements from inflating
                                // the count. Half steps and index -2 are never counted.
                                if (!isotopeResult.Matched && isotopeResult.IsProperIsotopeEntry)
                                {
                                    matchesCache[isotopeResult.resultIndex]++;
                                }
                                // accept isotope result.
                                isotopeResult.setMatch(bucketPeak.ApexMZ, bucketPeak.Intensity);
                                assigned[isotopeResult.resultIndex] = true;
                                // The +2 shift places index -2 at slot 0. Intensities and peaks go
                                // into parallel arrays at the same slot.
                                measured[isotopeResult.resultIndex][isotopeResult.isotopeIndex + 2] = bucketPeak.Intensity;
                                results[isotopeResult.resultIndex][isotopeResult.isotopeIndex + 2] = bucketPeak;
                            }
                        }
                    }
                }
            }
            // A charge whose whole-isotope count is below minMatchLength loses its peak row, but
            // its measured row stays filled.
            for (int i = 0; i < results.Length; i++)
            {
                if (matchesCache[i] < minMatchLength)
                {
                    results[i] = null;
                }
            }
            return results;
        }
    }
}
