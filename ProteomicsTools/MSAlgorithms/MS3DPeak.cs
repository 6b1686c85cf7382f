/*
 * Traces a single peak through retention time the way MS3DFeature traces an envelope. TryAddMsPeak
 * appends the peak found in each scan to RTcentroids, inserts nulls for missed scans, and keeps
 * the strongest peak as the apex in the inherited ApexIndex, ApexRT, Intensity and ApexMZ. Its
 * limits are fixed: the valley check is armed below 60% of the apex, any rise over the previous
 * peak after that closes the trace, and two or more missed scans close it regardless of trace
 * length.
 */
using System;
using System.Collections.Generic;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using ProteomicsTools;

namespace ProteomicsTools.MSAlgorithms
{
    public class MS3DPeak : MSPeak
    {
        public List<MSPeak> RTcentroids = new List<MSPeak>();
        public ushort PeakCount { get; set; }
        bool approachingValley;

        public MS3DPeak() : base()
        {
            IsotopeIndex = -1;
        }
        
        public float StartRT
        {
            get { return RTcentroids[0].ApexRT; }
        }

        public float EndRT
        {
            get { return RTcentroids[RTcentroids.Count-1].ApexRT; }
        }

        private bool  close;

        /// <summary>
        /// For example, with last scan 10, scan 12 (one missed) keeps the trace open and scan 13
        /// closes it.
        /// </summary>
        public bool Close(int contiguousScanNumber)
        {
            return close || getCurrentGap(contiguousScanNumber) >= 2;
        }

        private float intensityWeightedMzSum = 0;
        private float sumIntensity = 0;

        /// <summary>
        /// Intensity-weighted mean of the added peaks' apex m/z; NaN before any peak is added.
        /// </summary>
        public float IntensityWightedAverageMz
        {
            get
            {
                return intensityWeightedMzSum / sumIntensity;
            }
        }

        /// <summary>
        /// Returns false for a repeat of the current scan number (0 exempt), or after a rise past a
        /// valley, which also sets the close flag. Otherwise the peak is stamped with RT, added and
        /// compared with the apex. True is returned even if an exception was written to the
        /// console.
        /// </summary>
        public bool TryAddMsPeak(MSPeak msPeak, double RT, int logicalScanNumber)
        {
            if (logicalScanNumber != 0 && logicalScanNumber == this.ScanNumber)
            {
                return false;
            }
            if (approachingValley && msPeak.Intensity > RTcentroids[RTcentroids.Count - 1].Intensity)
            {
                close = true;
                return false; //This centroid is no longer allowed to have peaks added (due to the defined gap parameter).
            }

            // Keeps one entry per scan by filling the skipped scans between the last added one and
            // this one with nulls.
            for (int addemptys = this.getCurrentGap(logicalScanNumber); addemptys > 0; addemptys--)
            {
                RTcentroids.Add(null);
            }
            ScanNumber = logicalScanNumber;

            try
            {
                this.PeakCount++;
                intensityWeightedMzSum = intensityWeightedMzSum + (msPeak.ApexMZ * msPeak.Intensity);
                sumIntensity = sumIntensity + msPeak.Intensity;

                RTcentroids.Add(
                    msPeak);

                msPeak.ApexRT = (float)RT;

                if (RTcentroids[ApexIndex].Intensity <= msPeak.Intensity)
                {
                    ApexIndex = RTcentroids.Count-1; //This peak has the strongest signal, as of now..
                    this.ApexRT = (float)RT;
                    this.Intensity = (float)msPeak.Intensity;
                    this.ApexMZ = msPeak.ApexMZ;
                }
                else if (msPeak.Intensity < RTcentroids[ApexIndex].Intensity * 0.6)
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

        public MSPeak ApexMSPeak
        {
            get
            {
                if (RTcentroids.Count > 0)
                    return RTcentroids[this.ApexIndex];
                else
                    return null;
            }
        }

        /// <summary>
        /// Uses the scan number stored on the apex peak itself, not this object's ScanNumber, which
        /// holds the last scan added.
        /// </summary>
        public int ApexLogicalScanNumber
        {
            get
            {
                return this.RTcentroids[ApexIndex].ScanNumber;
            }
        }

        /// <summary>
        /// Scans skipped since the last added one; 0 when the trace is empty or the scan is not
        /// later.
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

        public void Update3DPeakValues()
        {

        }

        public void ExchangeLastPeak(MSPeak peak)
        {
        }
    }
}
