/*
 * Follows one isotope envelope through retention time. TryAddMSFeature appends the MSFeature found
 * in each scan to RTcentroids, pads missed scans with nulls, and tracks the strongest entry as the
 * apex through the inherited ApexIndex, ApexRT, Intensity and ApexMZ. Once a feature drops below
 * half the apex intensity, the trace is marked as approaching a valley, and a later rise of more
 * than 5% over the last feature closes it. Close also reports closure when the scan gap grows too
 * large. Charge, m/z, score and isotopes are read from the apex feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELVOTROStatistics.Stats;
using ProteomicsTools.MSAlgorithms.Interfaces;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using ProteomicsUtil;

namespace ProteomicsTools.MSAlgorithms
{
    public class MS3DFeature : MSPeak, IFeature
    {
        /// <summary>
        /// One entry per logical scan since the first, with null for scans where nothing was added.
        /// </summary>
        public List<MSFeature> RTcentroids = new List<MSFeature>();

        public ushort PeakCount { get; set; }
        bool approachingValley;
        public bool IsClone = true;

        public MS3DFeature()
            : base()
        {
            IsotopeIndex = -1;
        }

        public bool HasAnyHQFeature()
        {
            foreach(MSFeature f in Features)
            {
                if (f != null && f.HasAnyHQFeature())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts null entries at the end, stopping at the last non-null feature, or counts all
        /// entries when none is non-null.
        /// </summary>
        public int getEndNullCount()
        {
            int counter = 0;
            for (int i = Features.Count - 1; i >= 0; i--)
            {
                if (Features[i] != null) return counter;
                counter++;
            }

            return counter;
        }

        /// <summary>
        /// Read from the first and last entries, which TryAddMSFeature and Append leave non-null
        /// because nulls are only padded in before a new feature.
        /// </summary>
        public float StartRT
        {
            get { return RTcentroids[0].MonoIsotopic.ApexRT; }
        }

        public float RetentionLength
        {
            get
            {
                return EndRT - StartRT;
            }
        }

        public float EndRT
        {
            get { return RTcentroids[RTcentroids.Count - 1].MonoIsotopic.ApexRT; }
        }

        private bool close;

        /// <summary>
        /// The allowed gap depends on trace length in RT units: above 2.0 no missed scan is
        /// tolerated, otherwise up to two. For example, last scan 10 and contiguousScanNumber 13
        /// give a gap of 2, which closes a longer trace but not a short one.
        /// </summary>
        public bool Close(int contiguousScanNumber)
        {
            int gapSizeForClose = RetentionLength > 2.0 ? 0 : 2;
            return close || getCurrentGap(contiguousScanNumber) > gapSizeForClose;
        }

        private float intensityWeightedMzSum = 0;
        private float sumIntensity = 0;

        /// <summary>
        /// Intensity-weighted mean of monoisotopic apex m/z since the last reset; NaN (0/0) while
        /// nothing has been added.
        /// </summary>
        public float IntensityWightedAverageMz
        {
            get
            {
                return intensityWeightedMzSum / sumIntensity;
            }
        }

        public double MZ
        {
            get { return ApexFeature.MZ; }
        }

        public double Mass
        {
            get
            {
                return MSUtil.getMass((double)this.MonoIsotopic.ApexMZ, this.Charge);
            }
        }

        /// <summary>
        /// Shared by all instances: counts resets across every trace.
        /// </summary>
        public static int resetCount;

        public void resetWeightedIntensity()
        {
            intensityWeightedMzSum = 0;
            sumIntensity = 0;
            resetCount++;
        }

        /// <summary>
        /// Adds a feature without TryAddMSFeature's scan, gap or valley checks, and takes the apex
        /// RT from the feature itself.
        /// </summary>
        public void Append(MSFeature msFeature)
        {
            intensityWeightedMzSum = intensityWeightedMzSum + (msFeature.MonoIsotopic.ApexMZ * msFeature.Intensity);
            sumIntensity = sumIntensity + msFeature.Intensity;

            RTcentroids.Add(msFeature);

            if (RTcentroids.Count == 0 || RTcentroids[ApexIndex].Intensity <= msFeature.Intensity)
            {
                ApexIndex = RTcentroids.Count - 1; //This peak has the strongest signal
                this.ApexRT = msFeature.RT;
                this.Intensity = (float)msFeature.Intensity;
                this.ApexMZ = msFeature.MonoIsotopic.ApexMZ;
            }
        }

        /// <summary>
        /// Returns false and adds nothing for a repeat of the current scan number (0 is exempt) or
        /// after closing on a rise past a valley. reset starts a new weighted m/z average and makes
        /// the incoming feature the apex. Exceptions are written to the console and the call still
        /// returns true.
        /// </summary>
        public bool TryAddMSFeature(MSFeature msFeature, double RT, int logicalScanNumber, bool reset = false)
        {
            if (logicalScanNumber != 0 && logicalScanNumber == this.ScanNumber)
            {
                return false;
            }
            // For example, with a last intensity of 1000, a feature at 1060 closes the trace while
            // one at 1040 is added.
            if (approachingValley && msFeature.Intensity > RTcentroids[RTcentroids.Count - 1].Intensity * 1.05)
            {
                close = true;
                return false; //This feature is no longer allowed to have peaks added (due to the defined gap parameter).
            }

            // Padding keeps one entry per scan; for example, last scan 10 and new scan 13 add two
            // nulls for scans 11 and 12.
            for (int addemptys = this.getCurrentGap(logicalScanNumber); addemptys > 0; addemptys--)
            {
                RTcentroids.Add(null);
            }
            ScanNumber = logicalScanNumber;

            try
            {
                this.PeakCount++;
                
                if (reset)
                {
                    resetWeightedIntensity();
                    // Points the apex at the index the new feature is about to take, so the
                    // comparison below matches it with itself and makes it the apex.
                    this.ApexIndex = RTcentroids.Count;
                }

                intensityWeightedMzSum = intensityWeightedMzSum + msFeature.MonoIsotopic.ApexMZ * msFeature.Intensity;
                sumIntensity = sumIntensity + msFeature.Intensity;

                RTcentroids.Add(
                    msFeature);

                // Stamps this scan's RT onto the feature's monoisotopic peak, which StartRT and
                // EndRT read.
                msFeature.MonoIsotopic.ApexRT = (float)RT;

                // Ties move the apex to the newer feature. Dropping under half the apex intensity
                // arms the valley check above.
                if (RTcentroids[ApexIndex].Intensity <= msFeature.Intensity)
                {
                    ApexIndex = RTcentroids.Count - 1; //This peak has the strongest signal, as of now.. (allows for small awents in the monoisotopic..)
                    this.ApexRT = (float)RT;
                    this.Intensity = (float)msFeature.Intensity;
                    this.ApexMZ = msFeature.MonoIsotopic.ApexMZ;
                }
                else if (msFeature.Intensity < RTcentroids[ApexIndex].Intensity * 0.50)
                {
                    this.approachingValley = true;
                }
            }
            catch (Exception ee)
            {
                Console.Write(ee);
            }
            return true;
        }


        public override string ToString()
        {
            return "@" + ApexMZ + ": " + Intensity;
        }



        

        /// <summary>
        /// Comparisons for List.Sort, ordering by apex RT, end RT and apex feature m/z.
        /// </summary>
        public static Comparison<MS3DFeature> MonoisotopicApexRTComparer = new Comparison<MS3DFeature>(delegate (MS3DFeature f1, MS3DFeature f2)
        {
            return (f1.ApexRT.CompareTo(f2.ApexRT));
        }
        );

        public static Comparison<MS3DFeature> EndRtComparer = new Comparison<MS3DFeature>(delegate (MS3DFeature f1, MS3DFeature f2)
        {
            return (f1.EndRT.CompareTo(f2.EndRT));
        }
        );

        public static Comparison<MS3DFeature> MonoisotopicApexMZComparer = new Comparison<MS3DFeature>(delegate (MS3DFeature f1, MS3DFeature f2)
        {
            return (f1.ApexFeature.MZ.CompareTo(f2.ApexFeature.MZ));
        }
        );

        public double Score
        {
            get
            {
                return ApexFeature.Score;
            }
        }

        /// <summary>
        /// Null while the trace is empty, so the properties that read through it throw until a
        /// feature is added.
        /// </summary>
        public MSFeature ApexFeature
        {
            get
            {
                if (RTcentroids.Count > 0)
                    return RTcentroids[this.ApexIndex];
                else
                    return null;
            }
        }

        public int ApexLogicalScanNumber
        {
            get
            {
                return this.ApexFeature.MonoIsotopic.ScanNumber;
            }
        }

        public MSPeak MonoIsotopic
        {
            get
            {
                return ApexFeature.MonoIsotopic;
            }
        }

        public List<MSPeak> Isotopes
        {
            get
            {
                return ApexFeature.Isotopes;
            }
        }

        public ushort Charge
        {
            get
            {
                return this.ApexFeature.Charge;
            }
        }

        public List<MSFeature> Features
        {
            get
            {
                return RTcentroids;
            }
        }

        public ushort StratificationId
        {
            get; set;
        }

        /// <summary>
        /// Number of scans skipped between the last added scan and logicalScanNumber; for example,
        /// 10 and 11 give 0. Also 0 for an empty trace or a scan not after the last one.
        /// </summary>
        public int getCurrentGap(int logicalScanNumber)
        {
            if (RTcentroids.Count > 0 && ScanNumber < logicalScanNumber)
            {
                return Math.Abs(ScanNumber - (logicalScanNumber - 1));
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Collects each isotope position's intensities across all non-null features. Returns true
        /// when the first two positions have equally many values and their Pearson correlation
        /// exceeds 0.4. Any failure, such as no feature having a second isotope, yields false.
        /// </summary>
        public bool hasGoodCorrelation()
        {
            Dictionary<int, List<float>> isotopeIntensities = new Dictionary<int, List<float>>();
            try
            {
                foreach (MSFeature m in RTcentroids)
                {
                    if (m != null)
                    {
                        int nextIndex = 0;
                        foreach (MSPeak p in m.Isotopes)
                        {
                            List<float> intens;
                            if (!isotopeIntensities.TryGetValue(nextIndex, out intens))
                            {
                                intens = new List<float>();
                                isotopeIntensities[nextIndex] = intens; 
                            }
                            intens.Add(p.Intensity);
                            nextIndex++;
                        }
                    }
                }

                if (isotopeIntensities[0].Count() == isotopeIntensities[1].Count())
                {
                    return Stats.pearsonCorrelation(isotopeIntensities[0].ToArray(), isotopeIntensities[1].ToArray()) > 0.4;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }
    }
}
