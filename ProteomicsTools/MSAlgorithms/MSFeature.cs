/*
 * Bundles a list of isotope peaks and a charge into one feature, with the first list entry serving
 * as the monoisotope from which m/z, mass and the retention-time bounds are read. Intensity is
 * summed once in the constructor, while setting ScanIndex or RT pushes the value down into every
 * non-null peak. The static comparers sort features by monoisotopic apex RT, apex m/z or mass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProteomicsTools.MSAlgorithms.Interfaces;
using ProteomicsUtil;

namespace ProteomicsTools.MSAlgorithms
{
    public class MSFeature : IFeature
    {
        /// <summary>
        /// Held by reference from the constructor, so the caller's list and this feature share
        /// edits; null entries stand for isotope positions with no peak.
        /// </summary>
        List<MSPeak> isotopes;
        public bool PossibleFeatureShift;


        /// <summary>
        /// NaN and -1 mark values not yet assigned through their properties.
        /// </summary>
        private float rt = float.NaN;
        private int scanIndex = -1;
        private double score = double.NaN;
        private double correlation = double.NaN;

        /// <summary>
        /// Intensity is the sum of all non-null isotope intensities at construction; later changes
        /// to the list do not update it.
        /// </summary>
        public MSFeature(List<MSPeak> isotopes, ushort charge)
        {
            this.isotopes = isotopes;
            Charge = charge;


            foreach (MSPeak p in isotopes)
            {
                if (p != null)
                    Intensity = Intensity + p.Intensity;
            }
        }

        /// <summary>
        /// Counts list slots, nulls included: three entries with two of them null still return
        /// true.
        /// </summary>
        public bool HasAnyHQFeature()
        {
            if (Isotopes != null && Isotopes.Count > 2)
            {
                return true;
            }

            return false;
        }
        

        public ushort Charge { get; set; }

        /// <summary>
        /// Builds a new one-element list on each call, so adding to the result does not change this
        /// feature.
        /// </summary>
        public List<MSFeature> Features { get { return new List<MSFeature> { this }; } }

        public MSPeak MonoIsotopic
        {
            get
            {
                // The first entry is treated as the monoisotope; determineBestFeatures trims the
                // list, but any leading null slots stay in it.
                return isotopes[0];
            }
        }

        public int ScanIndex
        {
            get
            {
                return scanIndex;
            }
            // Propagated to every isotope peak, overwriting their ApexIndex.
            set
            {
                scanIndex = value;

                foreach (MSPeak p in isotopes)
                {
                    if (p != null)
                        p.ApexIndex = value;
                }
            }
        }

        public float RT
        {
            get
            {
                return rt;
            }
            set
            {
                rt = value;
                // Like ScanIndex, this overwrites ApexRT on each non-null isotope peak.
                foreach (MSPeak p in isotopes)
                {
                    if (p != null)
                        p.ApexRT = value;
                }
            }
        }




        public double Score
        {
            get
            {
                return score;
            }
            set
            {
                score = value;
            }
        }

        public double Correlation
        {
            get
            {
                return correlation;
            }
            set
            {
                correlation = value;
            }
        }



        public List<MSPeak> Isotopes
        {
            get
            {
                return isotopes;
            }
            set
            {
                isotopes = value;
            }
        }

        /// <summary>
        /// Counts only non-null slots: [p, null, p] gives 2 while Isotopes.Count is 3.
        /// </summary>
        public int NrOfMatchedIsotopes
        {
            get
            {
                int matches = 0;
                foreach (MSPeak p in isotopes)
                {
                    matches = matches + (p == null ? 0 : 1);
                }

                return matches;
            }
        }

        /// <summary>
        /// Settable independently of the isotope list; the constructor's sum is only its starting
        /// value.
        /// </summary>
        public float Intensity { get; set; }

        public double Mass
        {
            get
            {
                // Derived from the monoisotopic apex m/z and the charge on each read; a null first
                // slot throws here and in MZ.
                return MSUtil.getMass((double)MonoIsotopic.ApexMZ, this.Charge);
            }
        }
        
        public double MZ
        {
            get
            {
                return MonoIsotopic.ApexMZ;
            }
        }

        public float StartRT
        {
            get
            {
                // These RT properties require the monoisotope to be an MS3DPeak; otherwise the
                // cast throws.
                return (this.MonoisotopicPeak).StartRT;
            }
        }

        public float ApexRT
        {
            get
            {
                return (this.MonoisotopicPeak).ApexRT;
            }
        }

        public float EndRT
        {
            get
            {
                return (this.MonoisotopicPeak).EndRT;
            }
        }

        private MS3DPeak MonoisotopicPeak
        {
            get
            {
                return (MS3DPeak)this.MonoIsotopic;
            }
        }

        List<MS3DPeak> FeaturePeaks
        {
            get
            {
                // Null entries pass through the cast, but any non-null peak that is not an
                // MS3DPeak throws InvalidCastException.
                return new List<MS3DPeak>(isotopes.Cast<MS3DPeak>());
            }
        }
        
        /// <summary>
        /// Ascending order for List.Sort; reads ApexRT through the MSPeak base, so no MS3DPeak cast
        /// is needed.
        /// </summary>
        public static Comparison<MSFeature> MonoisotopicApexRTComparer = new Comparison<MSFeature>(delegate (MSFeature f1, MSFeature f2)
        {
            return (f1.MonoIsotopic.ApexRT.CompareTo(f2.MonoIsotopic.ApexRT));
        }
        );
        
        public static Comparison<MSFeature> MonoisotopicApexMZComparer = new Comparison<MSFeature>(delegate (MSFeature f1, MSFeature f2)
        {
            return (f1.MonoIsotopic.ApexMZ.CompareTo(f2.MonoIsotopic.ApexMZ));
        }
        );

        /// <summary>
        /// Recomputes Mass for both features on every comparison during a sort.
        /// </summary>
        public static Comparison<MSFeature> MassComparer = new Comparison<MSFeature>(delegate (MSFeature f1, MSFeature f2) {
            return (f1.Mass.CompareTo(f2.Mass));
        }
);
        
        /**
         * Only for test purposes... Need to override hashcode function if you are to use this on a regular basis.
         * */
        public override bool Equals(object obj)
        {
            if (obj is MSFeature)
            {
                MSFeature f = (MSFeature)obj;
                // Two features match only on equal charge and exactly equal monoisotopic m/z; any
                // other object type is unequal.
                if (this.Charge.Equals(f.Charge))
                {
                    return this.MZ.Equals(f.MZ);
                }
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        public ushort StratificationId
        {
            get; set;
        }

        public override string ToString()
        {
            // The isotope count here includes null slots, unlike NrOfMatchedIsotopes.
            return "ApexMZ:" + MZ + " Num Isotopes:" + Isotopes.Count;
        }
    }
}
