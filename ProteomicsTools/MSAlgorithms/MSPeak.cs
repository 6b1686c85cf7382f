/*
 * A single detected peak in a scan, holding its m/z span, apex m/z, intensity, apex index and
 * retention data. It also carries an isotope index that the value constructors set to -1, which
 * feature detection reads as unassigned. Equality and ordering look only at ApexMZ.
 */
using ProteomicsTools.MSAlgorithms.Interfaces;
using System;

namespace ProteomicsTools.MSAlgorithms
{
    public class MSPeak : IPeak, IComparable<MSPeak>
    {
        public MSPeak(float startmz, float endmz, float intensity, int apexIndex, float apexMZ)
        {
            StartMz = startmz;
            EndMz = endmz;
            Intensity = intensity;
            ApexIndex = apexIndex;
            ApexMZ = apexMZ;
            IsotopeIndex = -1;
        }

        /// <summary>
        /// Keeps only the intensity and apex m/z. Span and apex index go to 0, the isotope index to
        /// -1, and ScanNumber and ApexRT stay at their default of 0.
        /// </summary>
        public MSPeak(MSPeak msPeak)
        {
            StartMz = 0;
            EndMz = 0;
            Intensity = msPeak.Intensity;
            ApexIndex = 0;
            ApexMZ = msPeak.ApexMZ;
            IsotopeIndex = -1;
        }

        /// <summary>
        /// Leaves IsotopeIndex at 0 rather than -1, so a peak built this way does not pass an
        /// IsotopeIndex &lt; 0 test.
        /// </summary>
        public MSPeak()
        {
        }

        public float Intensity { get; set; }

        public float ApexMZ { get; set; }

        public float StartMz { get; set; }

        public float EndMz { get; set; }
        public int ApexIndex { get; set; }

        public int ScanNumber { get; set; }

        public float ApexRT { get; set; }

        public short IsotopeIndex { get; set; }

        public override string ToString()
        {
            return "@" + ApexMZ + ": " + Intensity;
        }

        /// <summary>
        /// Two peaks with the same ApexMZ are equal even if their intensities differ, and the float
        /// comparison is exact.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MSPeak)
            {
                return ApexMZ.Equals(((MSPeak)obj).ApexMZ);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sorting gives ascending ApexMZ, consistent with Equals.
        /// </summary>
        public int CompareTo(MSPeak other)
        {
            return ApexMZ.CompareTo(other.ApexMZ);
        }
    }
}
