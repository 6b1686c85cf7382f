/*
 * Contract for a peak with read-write m/z bounds, apex index, m/z and RT, scan number, isotope
 * index and intensity.
 */
namespace ProteomicsTools.MSAlgorithms.Interfaces
{
    public interface IPeak
    {
        float StartMz { get; set; }
        float EndMz { get; set; }
        int ApexIndex { get; set; }
        int ScanNumber { get; set; }
        short IsotopeIndex { get; set; }
        float Intensity { get; set; }
        float ApexMZ { get; set; }
        float ApexRT { get; set; }

    }
}
