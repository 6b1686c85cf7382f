using ProteomicsUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using TELVOTROStatistics.Stats;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// Groups centroided peaks into isotope series, trying charges from getMaxCharge() down to 1
    /// and keeping the first charge whose series passes the pre-check, the intensity similarity
    /// test and the m/z window.
    /// </summary>
    public class MSFeatureDetector
    {
        private readonly double mzFactor;
        private double mzTolerancePPM = 20.0;
        protected double matchThreshold = 0.6;

        /// <summary>
        /// The field default of 20 ppm is always overwritten here, so the effective default
        /// tolerance is 40 ppm.
        /// </summary>
        public MSFeatureDetector(double mzTolerancePPM = 40.0)
        {
            this.mzTolerancePPM = mzTolerancePPM;
            // Converts ppm to a relative factor, e.g. 40 ppm gives 4e-5, so a peak at m/z 1000
            // gets a tolerance of 0.04.
            mzFactor = mzTolerancePPM / 1e6;
        }

        public List<MSFeature> detectFeatures(double[,] scan, double? startMZ = null, double? endMZ = null, double? peakDetectionPPM = null)
        {
            DoubleMSPeakDetector peakDetection = new DoubleMSPeakDetector(peakDetectionPPM ?? mzTolerancePPM);
            // Peak picking runs 2 m/z past the end of the window so that isotopes of a
            // monoisotopic peak near endMZ can still be found; the feature window itself is
            // checked against the unextended endMZ.
            return detectFeatures(peakDetection.detect(scan, startMZ, endMZ + 2), (float?)startMZ, (float?)endMZ);
        }

        public List<MSFeature> detectFeatures(float[,] scan, float? startMZ = null, float? endMZ = null, double? peakDetectionPPM = null)
        {
            FloatMSPeakDetector peakDetection = new FloatMSPeakDetector(peakDetectionPPM ?? mzTolerancePPM);
            return detectFeatures(peakDetection.detect(scan, startMZ, endMZ + 2), startMZ, endMZ);
        }

        public List<MSFeature> detectFeatures(List<MSPeak> msPeaks, float? startMZ = null, float? endMZ = null)
        {
            //Order by MZ
            msPeaks = msPeaks.OrderBy(x => x.ApexMZ).ToList();
            // An empty list returns here, before any access to the last peak.
            if (msPeaks.Count == 0)
                return new List<MSFeature>();
            FeatureDetectionUtil.MassToHash(msPeaks[msPeaks.Count - 1].ApexMZ);

            //build hash buckets for fast loop-up (when certain mz is in this ms peaks list)
            Dictionary<int, FeatureDetectionPeakBucket> hashBuckets = FeatureDetectionUtil.BuildHashBuckets(msPeaks);
            List<MSFeature> results = new List<MSFeature>(msPeaks.Count);

            int maxCharge = getMaxCharge();
            //Look through the ms peaks for the peaks with no isotope index
            //and with that peak see if there might be any isotopes that match that peak.
            foreach (MSPeak msPeak in msPeaks)
            {
                // Peaks already assigned to an earlier feature carry an isotope index of 0 or more
                // and are never used as a new monoisotopic start.
                if (msPeak.IsotopeIndex < 0)
                {
                    // Higher charges are tried first because their isotope spacing is smaller; the
                    // first charge that yields a valid feature wins, and lower charges are not
                    // tried for this peak.
                    for (int i = maxCharge; i >= 1; i--)
                    {
                        List<MSPeak> possibleIsotopes = grabPossibleIsotopes(msPeak, i, hashBuckets);
                        possibleIsotopes = determineBestIsotopeComposition(possibleIsotopes, i);
                        if (possibleIsotopes != null && featureWithinBoundaries(possibleIsotopes, startMZ, endMZ))
                        {
                            // Once a gap (null) appears, every later isotope is dropped too, so a
                            // feature is always a contiguous run starting at index 0.
                            bool isolatedIsotope = false;
                            int lastValidIsotopeIndex = -1;
                            for (int x = 0; x < possibleIsotopes.Count; x++)
                            {
                                if (possibleIsotopes[x] == null || isolatedIsotope)
                                {
                                    possibleIsotopes[x] = null;
                                    isolatedIsotope = true;
                                    continue;
                                }

                                // Marking the peak here stops it from later starting its own
                                // feature in the outer loop.
                                possibleIsotopes[x].IsotopeIndex = (short)x;
                                lastValidIsotopeIndex = x;
                            }

                            if (lastValidIsotopeIndex >= 0)
                            {
                                // Only peaks up to the last assigned isotope are kept, trimming
                                // the trailing nulls.
                                results.Add(new MSFeature(possibleIsotopes.Take(lastValidIsotopeIndex + 1).ToList(), (ushort)i));
                                break;
                            }
                        }
                    }
                }
            }

            //Make the results list only as big as it has to be to free some memory.
            results.TrimExcess();
            return results;
        }

        /// <summary>
        /// Tries dropping up to two leading peaks and keeps the shifted series whose intensities
        /// best match the predicted distribution; any exception leaves the input unchanged.
        /// </summary>
        private List<MSPeak> determineBestIsotopeComposition(List<MSPeak> isotopes, int charge)
        {
            List<MSPeak> bestMatch = isotopes;
            if (isotopes != null)
            {
                try
                {
                    //Get predicted mass
                    double[] predictedMass = Molecule.IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(ProteomicsUtil.MSUtil.getMass((double)isotopes[0].ApexMZ, (ushort)charge));

                    //Prepare shift to identify the best matching isotope
                    int shiftVersion = Math.Min(isotopes.Count - 3, 3);

                    //Parse isotopes and pad them on the right side with nulls
                    List<MSPeak>[] isotopeVersions = new List<MSPeak>[shiftVersion];
                    double[][] measuredValues = new double[isotopeVersions.Length][];
                    // A later shift must beat the best similarity so far by more than 10% to
                    // replace it, so the unshifted series is favoured.
                    double highestSimilarity = double.MinValue;
                    for (int i = 0; i < isotopeVersions.Length; i++)
                    {
                        isotopeVersions[i] = isotopes.GetRange(i, isotopes.Count - i);
                        if (isotopeVersions[i][0] != null)
                        {
                            // Missing isotopes count as intensity 1.0 instead of zero so the
                            // vector stays the same length as the series.
                            measuredValues[i] = isotopeVersions[i].Select(x => x == null ? 1.0 : x.Intensity).ToArray();

                            double[] iPredicted = new double[measuredValues[i].Length];
                            Buffer.BlockCopy(predictedMass, 0, iPredicted, 0, sizeof(double) * iPredicted.Length);

                            iPredicted = TELVOTROStatistics.Stats.Stats.normalize(iPredicted);
                            measuredValues[i] = TELVOTROStatistics.Stats.Stats.normalize(measuredValues[i]);
                            double similarity = TELVOTROStatistics.Stats.Stats.cosineSimilarity(iPredicted, measuredValues[i]);
                            if (similarity > highestSimilarity * 1.1)
                            {
                                highestSimilarity = similarity;
                                bestMatch = isotopeVersions[i];
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return bestMatch;
        }

        //Checks to see if the mz of the monoisotopic is in the boundaries,
        //by making sure its apex mz is greater than the start mz and less than the end mz.
        //This is because that is the way it is checked during search.
        private bool featureWithinBoundaries(List<MSPeak> feature, float? startMZ, float? endMZ)
        {
            return (!startMZ.HasValue || feature[0].ApexMZ >= startMZ.Value) && (!endMZ.HasValue || feature[0].ApexMZ <= endMZ.Value);
        }

        /// <summary>
        /// Returns the peak followed by one entry per predicted isotope, each being the closest
        /// peak within tolerance or null, or returns null if the pre-check or similarity test
        /// fails.
        /// </summary>
        private List<MSPeak> grabPossibleIsotopes(MSPeak peak, int charge, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets)
        {
            //Config
            double mzTolerance = peak.ApexMZ * mzFactor;

            double mono = ProteomicsUtil.MSUtil.getMass((double)peak.ApexMZ, (ushort)charge);

            List<MSPeak> results = new List<MSPeak>(10);
            results.Add(peak);

            double[] isotopicFrequency = Molecule.IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(mono);
            double[] abundances = new double[isotopicFrequency.Length];
            abundances[0] = peak.Intensity;

            for (int i = 1; i < isotopicFrequency.Length; i++)
            {
                //get mz for isotopic peak
                double isotopeMZ = ProteomicsUtil.MSUtil.applyCharge(mono + i * 1.0, (ushort)charge);
                // Hash buckets are searched at the expected index and one either side so matches
                // lying just across a bucket edge are not missed.
                int expectedHashIndex = FeatureDetectionUtil.MassToHash(isotopeMZ);

                //get the corresponding feature peaks
                MSPeak target = null;
                FeatureDetectionPeakBucket targetFeatures = null;
                for (int offset = expectedHashIndex - 1; offset <= expectedHashIndex + 1; offset++)
                {
                    if (hashBuckets.TryGetValue(offset, out targetFeatures))
                    {
                        //find the closest peak in the bucket
                        foreach (MSPeak feature in targetFeatures)
                        {
                            // The tolerance comes from the monoisotopic peak's m/z, not from the
                            // isotope's m/z.
                            if (Math.Abs(feature.ApexMZ - isotopeMZ) < mzTolerance)
                            {
                                if (target == null ||
                                    Math.Abs(feature.ApexMZ - isotopeMZ) < Math.Abs(target.ApexMZ - isotopeMZ))
                                {
                                    abundances[i] = feature.Intensity;
                                    target = feature;
                                }
                            }
                        }
                    }
                }

                //Checking to see if the peak is valid.
                //Some features might have a predicted isotope amounts of, say, 20% for the index 2 isotope,
                //but did not find an isotope for either index 2 or 3 and stopped searching. This would cause
                //invalid features to be saved. This is why we must make the below check.
                if (!isValidPreCheck(isotopicFrequency[i], target, i, charge))
                    return null;

                results.Add(target);
            }

            //Check whether the mass distribution and peak intensity distribution correlate
            if (!isValidFeature(results, charge, abundances, isotopicFrequency)) return null;


            return results;
        }

        /// <summary>
        /// Divides in place, with values[0] overwritten last so every other entry is divided by the
        /// original first value; a zero first entry yields infinities or NaN.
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

        protected virtual int getMaxCharge()
        {
            return 6;
        }

        /// <summary>
        /// Rejects the series when isotope 1 or 2 is missing but predicted above 5% of the
        /// distribution; absent later isotopes are tolerated.
        /// </summary>
        protected virtual bool isValidPreCheck(double predictedIntensity, MSPeak closestMath, int isotopeIndex, int charge)
        {
            return !(predictedIntensity > 0.05 && closestMath == null && isotopeIndex <= 2);
        }

        /// <summary>
        /// Cosine similarity of the normalised predicted and measured abundances must reach
        /// matchThreshold, which defaults to 0.6.
        /// </summary>
        protected virtual bool isValidFeature(List<MSPeak> featurePeaks, int charge, double[] measured, double[] predicted)
        {
            predicted = TELVOTROStatistics.Stats.Stats.normalize(predicted);
            measured = TELVOTROStatistics.Stats.Stats.normalize(measured);

            double similarity = TELVOTROStatistics.Stats.Stats.cosineSimilarity(predicted, measured);
            return similarity >= matchThreshold;
        }
    }
}
