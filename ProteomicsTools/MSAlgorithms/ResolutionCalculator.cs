/*
 * Estimates instrument resolving power from scans whose row 0 holds m/z and row 1 holds intensity.
 * Peaks are detected, each is measured with FWHMCalculator.calculateFWHM and stored as a
 * ResolutionEntry of FWHM, apex m/z and apex intensity. Entries are cut to the best N, by default
 * the most intense, optionally spread across 100-m/z buckets. A Theil-Sen regression of log10
 * resolution on log10 m/z is then evaluated at the requested m/z, and the result is rounded to the
 * nearest 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGSStatistics.Stats;

namespace ProteomicsTools.MSAlgorithms
{
    public class ResolutionCalculator
    {


        /// <summary>
        /// Defaults to false; being protected, only derived classes can switch takeBestN to
        /// per-bucket sampling.
        /// </summary>
        protected   bool homogenizeTrainingSet;

        /// <summary>
        /// Passed to the peak detector as its m/z tolerance in ppm.
        /// </summary>
        protected float mzTolerancePPM = 20;
        public ResolutionCalculator(float mzTolerancePPM = 20)
        {
            this.mzTolerancePPM = mzTolerancePPM ; 
        }

        #region Class Member Definitions
        /// <summary>
        /// One measured peak. Resolution is mz / fwhm and PPM is the width relative to m/z. For
        /// example, fwhm 0.01 at m/z 500 gives resolution 50000, log10 ≈ 4.7, and 20 ppm.
        /// </summary>
        public class ResolutionEntry
        {
            public readonly double fwhm;
            public readonly double mz;
            public readonly double intensity;
            public ResolutionEntry(double fwhm, double mz, double intensity)
            {
                this.fwhm = fwhm;
                this.mz = mz;
                this.intensity = intensity;
            }

            public double LogResolution
            {
                get
                {
                    return Math.Log10(Resolution);
                }
            }
            public double FWHM
            {
                get
                {
                    return fwhm;
                }
            }
            public double PPM
            {
                get
                {
                    return (fwhm / mz) * 1e6;
                }
            }

            public double LogMZ
            {
                get
                {
                    return Math.Log10(mz);
                }
            }

            public double Resolution
            {
                get
                {
                    return mz / fwhm;
                }
            }
        }


        #endregion
        /// <summary>
        /// Peaks whose FWHM calculation throws are skipped by the inner catch. A failure in
        /// detection itself ends the loop, and whatever was collected so far is returned.
        /// </summary>
        public List<ResolutionEntry> getResolutionTrainingSet(float[,] scan)
        {
            List<ResolutionEntry> resolutions = new List<ResolutionEntry>();
            FloatMSPeakDetector peakDetector = new FloatMSPeakDetector(mzTolerancePPM);
            try
            {

                foreach (var peak in peakDetector.detect(scan))
                {
                    try
                    {
                        double low;
                        double high;
                        double fwhm = FWHMCalculator.calculateFWHM(scan, peak.ApexIndex, out low, out high, 0.5, scan[1, 0] * 2f, false);
                        // Uses the m/z and intensity of the apex point itself, not a centroid.
                        resolutions.Add(new ResolutionEntry(fwhm, scan[0, peak.ApexIndex], scan[1, peak.ApexIndex]));
                    }
                    catch
                    {
                        /* this is ok since most peaks will have the wrong shape and not be able to find right intensity*/
                    }
                }
            }
            catch {

            }
         
            return resolutions;
        }

       

        /// <summary>
        /// Same procedure as the float overload, using DoubleMSPeakDetector.
        /// </summary>
        public List<ResolutionEntry> getResolutionTrainingSet(double[,] scan)
        {
            List<ResolutionEntry> resolutions = new List<ResolutionEntry>();
            DoubleMSPeakDetector peakDetector = new DoubleMSPeakDetector(mzTolerancePPM);
            try
            {

                foreach (var peak in peakDetector.detect(scan))
                {
                    try
                    {
                        double low;
                        double high;
                        double fwhm = FWHMCalculator.calculateFWHM(scan, peak.ApexIndex, out low, out high, 0.5, scan[1, 0] * 2d, false);
                        resolutions.Add(new ResolutionEntry(fwhm, scan[0, peak.ApexIndex], scan[1, peak.ApexIndex]));
                    }
                    catch
                    {
                        /* this is ok since most peaks will have the wrong shape and not be able to find right intensity*/
                    }
                }
            }
            catch
            {

            }

            return resolutions;
        }

        /// <summary>
        /// Pools the entries of all scans before selecting, so the top N is chosen across scans,
        /// not per scan.
        /// </summary>
        public List<ResolutionEntry> getResolutionTrainingSet(float[][,] scans, int topN = 2000)
        {
            List<ResolutionEntry> resolutions = new List<ResolutionEntry>();
            foreach (var scan in scans)
            {
                resolutions.AddRange(getResolutionTrainingSet(scan));
            }
            return takeBestN(resolutions, topN);
        }

        /// <summary>
        /// m/z / 100 rounded with .NET's default to-even rounding. For example, 1249 gives 12, 1251
        /// gives 13, and 1250 (12.5) gives 12.
        /// </summary>
        protected static int getKey(double mz)
        {
            return (int)Math.Round(mz/100, 0);
        }

        /// <summary>
        /// Virtual selection order for takeBestN; the default puts the most intense peaks first.
        /// </summary>
        protected virtual IEnumerable<ResolutionEntry> orderForTopN(IEnumerable<ResolutionEntry> resolutions)
        {
            return resolutions.OrderByDescending(x => x.intensity);
        }
        /// <summary>
        /// Without homogenizing, it returns the first bestN in orderForTopN order. With it, a set
        /// smaller than bestN is returned as is, unordered. Otherwise each 100-m/z bucket is capped
        /// at bestN / totalBuckets entries, taken in priority order. For example, keys 1–10 with
        /// bestN 2000 allow 200 per bucket, and sparse buckets leave the result below bestN.
        /// </summary>
        public virtual List<ResolutionEntry> takeBestN(List<ResolutionEntry> resolutions, int bestN = 2000)
        {
            if (!homogenizeTrainingSet)
            {
                return orderForTopN(resolutions).Take(bestN).ToList();
            }
            else
            {

                if (resolutions.Count < bestN)
                {
                    return resolutions;
                }
                int min = int.MaxValue;
                int max = 0;
                foreach (var resolution in resolutions)
                {
                    int f = getKey(resolution.mz);
                    min = Math.Min(f, min);
                    max = Math.Max(f, max);
                }
                int totalBuckets = max - min + 1;
                IEnumerable<ResolutionEntry> entries = orderForTopN(resolutions);

                int[] resultPerRound = new int[max + 1];
                // Integer division. If there are more buckets than bestN, the cap is 0 and no
                // entry is taken.
                int maxPerBucket = bestN / totalBuckets;
                List<ResolutionEntry> betterTrainingSet = new List<ResolutionEntry>(bestN * 2);
                foreach (var entry in entries)
                {
                    int frequencyKey = getKey(entry.mz);
                    // The array is sized max + 1, so any key from 0 to max fits; keys below 0 are
                    // skipped.
                    if (frequencyKey >= 0 && frequencyKey < resultPerRound.Length)
                    {
                        if (resultPerRound[frequencyKey] < maxPerBucket)
                        {
                            betterTrainingSet.Add(entry);
                            resultPerRound[frequencyKey]++;
                        }
                    }

                }
                betterTrainingSet.TrimExcess();
                return betterTrainingSet;
            }
        }


        /// <summary>
        /// Wraps the single scan as a one-element array, so topN defaults to 2000 here too.
        /// </summary>
        public double EstimateResolution(float[,] scan, float atMZ = 250f)
        {
            return EstimateResolution(new float[][,] { scan }, atMZ);
        }

       


        public BGSStatistics.Stats.ARegression getResolutionEstimator(float[,] scan)
        {
            List<ResolutionEntry> trainingSet = getResolutionTrainingSet(scan);
            return getResolutionEstimator(trainingSet);
        }

        /// <summary>
        /// Fits in log-log space so a power-law relation between resolution and m/z becomes a
        /// straight line.
        /// </summary>
        public BGSStatistics.Stats.ARegression getResolutionEstimator(List<ResolutionCalculator.ResolutionEntry> trainingSet)
        {

            var xs = trainingSet.Select(x => x.LogMZ).ToList();
            var ys = trainingSet.Select(x => x.LogResolution).ToList();
            BGSStatistics.Stats.ARegression resolutionCalculator = new TheilSenRegression(xs.ToArray(), ys.ToArray());
            return resolutionCalculator;

        }



        /// <summary>
        /// topN bounds the training set before fitting.
        /// </summary>
        public double EstimateResolution(float[][,] scans, float atMZ = 250f, int topN = 2000)
        {
            List<ResolutionCalculator.ResolutionEntry>  trainingSet = getResolutionTrainingSet(scans, topN: topN);
            return EstimateResolution(trainingSet, atMZ);
        }
        public  double EstimateResolution( List<ResolutionCalculator.ResolutionEntry> trainingSet, float atMZ = 250f)
        {
            BGSStatistics.Stats.ARegression resolutionCalculator = getResolutionEstimator(trainingSet);
            // Predicts log10 resolution at log10(atMZ) and converts back. For example, a
            // prediction of 4.7 gives 10^4.7 ≈ 50119, which divided by 1000 and rounded to one
            // decimal is 50.1, so the result is 50100.
            return Math.Round(Math.Pow(10, resolutionCalculator.predict(Math.Log10(atMZ))) / 1000, 1) * 1000;   // goes to nearest 100

        }


    }
}
