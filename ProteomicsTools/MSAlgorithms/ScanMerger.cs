/*
 * Sums several spectra into one by merging points whose m/z agree within a ppm tolerance. Each
 * added point is compared with stored peaks in the hash buckets returned by
 * FeatureDetectionUtil.MassToHashIndicesToCheck. The closest peak within tolerance absorbs the
 * point; otherwise it starts a new peak in its MassToHash bucket. BuildScan emits the merged peaks
 * sorted by m/z and clears the stored state, so the next merge starts empty.
 */
using ProteomicsUtil;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.MSAlgorithms
{
    public class ScanMerger
    {
        private double ppmTolerance =5;

        /// <summary>
        /// Accumulated peak whose m/z is the intensity-weighted mean of everything added. For
        /// example, (500.000, 100) plus (500.002, 300) gives m/z 500.0015 and intensity 400. A zero
        /// total intensity makes MZ NaN.
        /// </summary>
        private class Peak : IComparable<Peak>
        {
            private double mzSum;
            private double intensitySum;
            public Peak(double mz, double intensity)
            {
                Add(mz, intensity);
            }

            public void Add(double mz, double intensity)
            {
                mzSum += mz * intensity;
                intensitySum += intensity;
            }

            public int CompareTo(Peak other)
            {
                return this.MZ.CompareTo(other.MZ);
            }

            public double Intensity
            {
                get
                {
                    return intensitySum;
                }
            }

            public double MZ
            {
                get
                {
                    return mzSum / intensitySum;
                }
            }
        }
        private Dictionary<int, LinkedList<Peak>> ms1ScanSum = new Dictionary<int, LinkedList<Peak>>();

        public ScanMerger(double ppmTolerance = 5)
        {
            this.ppmTolerance = ppmTolerance;
        }
        /// <summary>
        /// convenience method....slower algorithm
        /// </summary>
        /// <param name="mz"></param>
        /// <param name="intensity"></param>
        public void AddValue(double mz, double intensity)
        {
            // Narrows both values to float before merging, so double precision beyond float is
            // lost.
            this.AddValue((float)mz, (float)intensity);
        }
        public void AddValue(float mz, float intensity)
        {
            int[]  hashesToCheck =  FeatureDetectionUtil.MassToHashIndicesToCheck(mz);
            Peak candidate = null;
            foreach (var hash in hashesToCheck)
            {
                LinkedList<Peak> closebyPeaks = null;
                if (ms1ScanSum.TryGetValue(hash, out closebyPeaks))
                {
                    foreach (var oldPeaks in closebyPeaks)
                    {
                        // Distance is measured in ppm of the stored peak's current m/z. The
                        // comparison is strict, so a point exactly at the tolerance starts a new
                        // peak. For example, 500 vs 500.0025 is 5 ppm, which is not merged at the
                        // default of 5.
                        double distancePPM = deltaPPM(oldPeaks.MZ, mz);

                        if (distancePPM < ppmTolerance)   // less than our tolerance...
                        {

                            // The closest match wins; on equal distance, the peak found first is
                            // kept.
                            if (candidate == null || distancePPM < deltaPPM(candidate.MZ, mz))
                            {
                                candidate = oldPeaks;
                            }

                        }
                    }
                }
            }
            if (candidate != null)
            {
                // Adding moves the peak's weighted m/z, but the peak stays in the bucket where it
                // was created.
                candidate.Add(mz, intensity);
            }
            else
            {
                LinkedList<Peak> hashLocation = null;
                int goodHash = FeatureDetectionUtil.MassToHash(mz);
                if (!ms1ScanSum.TryGetValue(goodHash, out hashLocation))
                {
                    hashLocation = new LinkedList<Peak>();
                    ms1ScanSum[goodHash] = hashLocation;
                }
                // New peaks go to the front of their bucket's list.
                hashLocation.AddFirst(new Peak(mz, intensity));
            }
        }

        public void AddScan(float[,] scan)
        {
            // Each column is one point: row 0 is m/z and row 1 is intensity.
            for (int i = 0; i < scan.GetLength(1); i++)
            {
                float mz = scan[0, i];
                float intensity = scan[1, i];
                AddValue(mz, intensity); // slow but works for now
            }
        }

        public float[,] BuildScan()
        {
            List<Peak> peaks = new List<Peak>(ms1ScanSum.Count);
            foreach (var kvp in ms1ScanSum)
            {
                peaks.AddRange(kvp.Value);
            }
            // Sorted through Peak.CompareTo, which orders by weighted m/z.
            peaks.Sort();

            float[,] warpedScan = new float[2, peaks.Count];

            for (int i = 0; i < peaks.Count; i++)
            {
                warpedScan[0, i] = (float)peaks[i].MZ;
                warpedScan[1, i] = (float)peaks[i].Intensity;
            }
            // Clearing makes each BuildScan return only the points added since the previous call.
            ms1ScanSum.Clear();
            return warpedScan;
         
        }

        private static double deltaPPM(double mz1, double mz2)
        {
            // Relative to mz1, the stored peak. For example, 500 and 500.001 give 2 ppm.
            return Math.Abs(mz1 - mz2) / mz1 * 1e6;
        }
    }
}
