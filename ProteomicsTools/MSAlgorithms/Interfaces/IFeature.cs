/*
 * Contract for a detected feature: monoisotopic and isotope peaks, member features, charge, mass,
 * m/z, an RT range with apex, intensity and score. Intensity and StratificationId are its only
 * settable properties.
 */
using ProteomicsTools.MSAlgorithms.Interfaces;
using System.Collections.Generic;
using ProteomicsTools.MSAlgorithms.Resolution;
using ProteomicsTools.API;

namespace ProteomicsTools.MSAlgorithms.Interfaces
{
    public interface IFeature
    {
        MSPeak MonoIsotopic { get; }
        List<MSPeak> Isotopes { get; }
        List<MSFeature> Features { get; }
        ushort Charge { get; }
        double Mass { get; }
        double MZ { get; }
        float StartRT { get; }
        float EndRT { get; }
        float ApexRT { get; }
        float Intensity { get; set; }
        double Score { get; }
        bool HasAnyHQFeature();

        ushort StratificationId { get; set; }

    }
}
