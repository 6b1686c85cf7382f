using System;
using System.Collections.Generic;
using System.Linq;
using TELVOTROStatistics.Stats;
using ProteomicsTools.MSStructures;
using ProteomicsUtil;
using ProteomicsTools.Molecule;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// Isotope-group detector that scores each peak's isotope envelope per charge state and keeps,
    /// for every ungrouped peak, the best-scoring charge.
    /// </summary>
    public class MSFeatureDetector_MKII
    {
        public MSFeatureDetector_MKII(double mzTolerancePPM = 40)
        {
            // The tolerance is linear in m/z with no intercept, so 40 ppm gives 40e-6 * 500 = 0.02
            // at m/z 500.
            peakToleranceRegression = new TELVOTROStatistics.Stats.LinearRegression(mzTolerancePPM / 1e6, 0);
        }
        public MSFeatureDetector_MKII(IRegression peakToleranceRegression)
        {
            this.peakToleranceRegression = peakToleranceRegression;
        }
        private IRegression peakToleranceRegression;
        /// <summary>
        /// Minimum cosine similarity between measured and predicted isotope intensities for a group
        /// to pass isValidFeature.
        /// </summary>
        protected double matchThreshold = 0.7;
        /// <summary>
        /// detect the MS1 features within a given MS1 scan.
        /// </summary>
        /// <param name="scan">the scan as a ms data array, 1st row is mz and 2nd row is intensity.</param>
        /// <param name="startMZ">mz to cut off at - DEFAULT is no cutoff</param>
        /// <param name="endMZ">mz to cut off at - DEFAULT is no cutoff</param>
        /// <param name="peakDetectionPPM">(optional): the mass tolerance in ppm to search for peaks. set to null or do not specify to use the method specific one originally specified.</param>
        /// <returns></returns>
        public List<MSFeature> detectFeatures(double[,] scan, double? startMZ = null, double? endMZ = null, double? peakDetectionPPM = null)
        {
            // A ppm given here replaces the constructor tolerance for this call only; the field
            // itself is left unchanged.
            DoubleMSPeakDetector detector = new DoubleMSPeakDetector(peakDetectionPPM == null ? peakToleranceRegression : new TELVOTROStatistics.Stats.LinearRegression(peakDetectionPPM.Value / 1e6, 0), 2d, null);
            float? fstartMZ = startMZ == null ? (float?)null : (float)startMZ.Value;
            float? fendMZ = endMZ == null ? (float?)null : (float)endMZ.Value;
            // Peaks are detected up to endMZ + 2 so that isotopes of a monoisotopic peak near
            // endMZ are still found, while the group boundary check below uses the uncut endMZ.
            return detectFeatures(detector.detect(scan, startMZ, endMZ == null ? null : endMZ + 2), fstartMZ, fendMZ);
        }
        /// <summary>
        /// detect the MS1 features within a given MS1 scan.
        /// </summary>
        /// <param name="scan">the scan as a ms data array, 1st row is mz and 2nd row is intensity.</param>
        /// <param name="startMZ">mz to cut off at - DEFAULT is no cutoff</param>
        /// <param name="endMZ">mz to cut off at - DEFAULT is no cutoff</param>
        /// <param name="peakDetectionPPM">(optional): the mass tolerance in ppm to search for peaks. set to null or do not specify to use the method specific one originally specified.</param>
        /// <returns></returns>
        public List<MSFeature> detectFeatures(float[,] scan, float? startMZ = null, float? endMZ = null, double? peakDetectionPPM = null)
        {
            FloatMSPeakDetector detector = new FloatMSPeakDetector(peakDetectionPPM == null ? peakToleranceRegression : new TELVOTROStatistics.Stats.LinearRegression(peakDetectionPPM.Value / 1e6, 0), 2d, null);
            // The extra 2 m/z past endMZ is for the same reason as in the double overload: to keep
            // room for the isotopes of peaks near the end.
            return detectFeatures(detector.detect(scan, startMZ, endMZ == null ? null : endMZ + 2), startMZ, endMZ);
        }
        /// <summary>
        /// detect the MS1 features within a given MS1 scan.
        /// </summary>
        /// <param name="msPeaks">The peaks (see MSPeak.cs) to look for features in.</param>
        /// <param name="startMZ"></param>
        /// <param name="endMZ"></param>
        /// <returns></returns>
        public List<MSFeature> detectFeatures(List<MSPeak> msPeaks, float? startMZ = null, float? endMZ = null)
        {
            // Peaks are sorted by apex m/z so the outer loop walks from low to high mass. An empty
            // list gives an empty feature list.
            msPeaks = msPeaks.OrderBy(x => x.ApexMZ).ToList(); //order them first.
            if (msPeaks.Count == 0)
                return new List<MSFeature>();
            var hashBuckets = FeatureDetectionUtil.BuildHashBuckets(msPeaks);
            List<MSFeature> foundFeatures = new List<MSFeature>(msPeaks.Count);
            int maxCharge = getMaxCharge();
            //for each peak...
            foreach (MSPeak p in msPeaks)
            {
                // Only peaks not yet assigned an isotope position start a group. Peaks labelled by
                // an earlier, lower-mass group are skipped, so each peak belongs to at most one
                // reported group.
                if (p.IsotopeIndex < 0)
                {
                    //go over each potential charge, build up potential features.
                    var candidates = new List<PeakFeatureCandidate>();
                    // Charges are tried from high to low. On equal scores the stable descending
                    // sort below keeps the higher charge first.
                    for (int charge = maxCharge; charge >= 1; charge--)
                    {
                        //keep all these different isotope lists, only the highest scoring is used.
                        List<MSPeak> isotopes = grabPossibleIsotopes(p, charge, hashBuckets);
                        // This value is only a placeholder, because
                        // determineBestIsotopeComposition always overwrites it.
                        double bestScore = 0;

                        isotopes = determineBestIsotopeComposition(isotopes, charge, out bestScore);

                        //find possible candidate
                        if (isotopes != null && featureWithinBoundaries(isotopes, startMZ, endMZ))
                        {
                            // The isotope list is stored as returned and may still hold null slots
                            // for missing peaks; these are trimmed below.
                            candidates.Add(new PeakFeatureCandidate(isotopes, (ushort)charge, bestScore));
                        }
                    }
                    //find best set of peaks over all charges, if we have any.
                    if (candidates.Count > 0)
                    {
                        candidates = candidates.OrderByDescending(x => x.score).ToList();
                        var peakSet = candidates[0];
                        int count = -1;

                        //cut the isotopes off at the first missing peak.
                        var iso = peakSet.isotopes;
                        // Once a slot is null, every later slot is also cleared, so a group is
                        // always a run of consecutive isotopes starting at index 0.
                        bool skipRest = false;
                        for (int i = 0; i < iso.Count; i++)
                        {
                            if (iso[i] == null || skipRest)
                            {
                                iso[i] = null;
                                skipRest = true;
                                continue;
                            }
                            // Marking the index here is what makes later peaks in this group skip
                            // at the check above.
                            iso[i].IsotopeIndex = (short)i;
                            count = i;
                        }
                        
                        // count stays -1 only when the first slot is null, and then no group is
                        // made.
                        if (count >=0)
                        {
                            MSFeature mfc = new MSFeature(iso.Take(count + 1).ToList(), peakSet.charge);
                            mfc.Score = peakSet.score;
                            // Score and Correlation both hold the same cosine similarity.
                            mfc.Correlation = peakSet.score;
                            foundFeatures.Add(mfc);
                        }
                    }
                }
            }
            foundFeatures.TrimExcess();
            return foundFeatures;
        }

        private List<MSPeak> determineBestIsotopeComposition(List<MSPeak> isotopes, int charge, out double bestScore)
        {
            List<MSPeak> feature = isotopes;
            // This stays at MinValue when isotopes is null or when no subset is scored.
            bestScore = double.MinValue;
            if (isotopes != null)
            {
                try
                {
                    // The predicted envelope uses the mass of the first peak, so it is not
                    // recomputed for the shifted subsets below.
                    var expectedIntensities = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(MSUtil.getMass(isotopes[0].ApexMZ, (ushort)charge));
                    // At most 3 starting offsets are tried, and fewer when the list is short. Five
                    // peaks allow min(2, 3) = 2 offsets. Three or fewer peaks give zero or a
                    // negative size, and the negative case throws and is swallowed below.
                    int maxNumIsotopes = Math.Min(isotopes.Count - 3, 3);
                    List<MSPeak>[] psets = new List<MSPeak>[maxNumIsotopes];
                    double[][] isotopeIntensities = new double[maxNumIsotopes][];

                    for (int i = 0; i < maxNumIsotopes; i++)
                    {
                        // Subset i drops the first i peaks, which tests whether one of those peaks
                        // was not really the monoisotopic peak.
                        psets[i] = isotopes.GetRange(i, isotopes.Count - i);

                        // A null head means no peak matched that position. That subset is not
                        // scored and leaves no entry in isotopeIntensities.
                        if (psets[i][0] != null) //possible if it was excluded.
                        {
                            //determine similarity score
                            isotopeIntensities[i] = psets[i].Select(x => x == null ? 1.0 : x.Intensity).ToArray(); //.normalize(); - we need to consider relative elution profile intensities too as they were normalized a bit earlier.
                            var c1 = new double[isotopeIntensities[i].Length];
                            // BlockCopy counts bytes, so 8 * length copies that many doubles. If
                            // the prediction is shorter than the subset, it throws and the catch
                            // keeps the last best result.
                            Buffer.BlockCopy(expectedIntensities, 0, c1, 0, 8 * c1.Length);
                            c1 = c1.normalize(false);
                            isotopeIntensities[i] = isotopeIntensities[i].normalize(false);

                            var score = c1.cosineSimilarity(isotopeIntensities[i]);
                            // A new subset has to beat the current best by 10% to replace it.
                            // Starting from MinValue, the first valid subset always wins, because
                            // MinValue * 1.1 is -infinity.
                            if (score > (bestScore * 1.1))
                            {
                                bestScore = score;
                                feature = psets[i];
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return feature;
        }

        private class PeakFeatureCandidate
        {
            public readonly double score;
            public PeakFeatureCandidate(List<MSPeak> peaks, ushort charge, double score)
            {
                this.score = score;
                this.isotopes = peaks;
                this.charge = charge;
            }
            public readonly List<MSPeak> isotopes;
            public readonly ushort charge;
        }

        private bool featureWithinBoundaries(List<MSPeak> feature, float? startMZ, float? endMZ)
        {
            // Only the first, lowest-index peak is tested against the bounds, so later isotopes
            // may fall past endMZ.
            return (startMZ == null || feature[0].ApexMZ >= startMZ) && (endMZ == null || feature[0].ApexMZ <= endMZ);
        }

        private List<MSPeak> grabPossibleIsotopes(MSPeak peak, int charge, Dictionary<int, FeatureDetectionPeakBucket> hashBuckets)
        {
            // The tolerance comes from the starting peak's m/z and is reused for every isotope
            // position.
            double tolerance = peakToleranceRegression.predict(peak.ApexMZ);
            double mass = MSUtil.getMass(peak.ApexMZ, (ushort)charge);

            // Index 0 is always the starting peak itself, and list index i matches isotope i.
            var peaks = new List<MSPeak>(10) { peak };
            double[] isotopicFrequency = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(mass);
            double[] measuredIsotopeIntensities = new double[isotopicFrequency.Length];
            measuredIsotopeIntensities[0] = peak.Intensity;
            for (int i = 1; i < isotopicFrequency.Length; i++)
            {
                //check this mass against our database
                double mz = MSUtil.applyCharge(mass + i * 1.0, (ushort)charge);
                FeatureDetectionUtil.MassToHashIndicesToCheck(mz, tolerance, out int minHash, out int maxHash);

                //get the closest peak to the location, which is within our tolerance window.
                MSPeak closestMatch = null;
                for (int j = minHash; j <= maxHash; j++)
                {
                    // Several hash buckets are scanned so that matches lying across a bucket edge
                    // are still found.
                    if (hashBuckets.TryGetValue(j, out FeatureDetectionPeakBucket peakBucket))
                    {
                        foreach (MSPeak p in peakBucket)
                        {
                            // The closest peak within tolerance is kept.
                            // measuredIsotopeIntensities[i] is only written on a better match, so
                            // it always holds the intensity of the closest peak.
                            if (Math.Abs(p.ApexMZ - mz) < tolerance && (closestMatch == null || Math.Abs(p.ApexMZ - mz) < Math.Abs(closestMatch.ApexMZ - mz)))
                            {
                                measuredIsotopeIntensities[i] = p.Intensity;
                                closestMatch = p;
                            }
                        }
                    }
                }
                // A null closestMatch can pass this check and is then added as a null slot.
                if (!isValidPreCheck(isotopicFrequency[i], closestMatch, i, (ushort)charge))
                {
                    return null;
                }
                peaks.Add(closestMatch);
            }

            // The whole predicted envelope is compared against the measured one, with missing
            // positions set to 0.
            if (!isValidFeature(peaks, charge, measuredIsotopeIntensities, isotopicFrequency))
            {
                return null;
            }
            return peaks;
        }

        private double[] normalizeByFirstEntry(double[] values)
        {
            for (int i = 1; i < values.Length; i++)
                values[i] = values[i] / values[0];
            // The first entry is set last because each division above needs the original
            // values[0]. A zero first entry gives infinity or NaN.
            values[0] = 1;
            return values;
        }
        
        //subclass functions to override
        protected virtual int getMaxCharge()
        {
            return 6;
        }
        protected virtual bool isValidPreCheck(double predictedIntensity, MSPeak closestMath, int isotopeIndex, int charge)
        {
            // The group is rejected only when one of the first three positions (index 0 to 2) has
            // a prediction above 0.05 and no matching peak. Weak or later isotopes may be missing.
            return !(predictedIntensity > 0.05 && closestMath == null && isotopeIndex <= 2);
        }
        protected virtual bool isValidFeature(List<MSPeak> featurePeaks, int charge, double[] measured, double[] predicted)
        {
            predicted = predicted.normalize(false);
            measured = measured.normalize(false);
            return predicted.cosineSimilarity(measured) >= matchThreshold;
        }
    }
}
