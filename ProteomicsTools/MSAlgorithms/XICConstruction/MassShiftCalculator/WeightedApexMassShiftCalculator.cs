/*
 * Measures how far a matched peak lies from its predicted m/z, relative to three times the mass
 * window. The measured m/z is recomputed from the spectrum around the matched index by the peak
 * definition, so the value the caller passes in is replaced.
 */
using ProteomicsTools.Molecule;
using System;
using ProteomicsTools.MSAlgorithms.PeakDefinitions;
using BGSMSEnums;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.MassShiftCalculator
{
    public class WeightedApexMassShiftCalculator : IMassShiftCalculator
    {
        private ThermoSciexPeak peakDefinition = new ThermoSciexPeak();

        protected float calculateMeasuredMZ(float[,] spectrum, int measuredIndex, float meassuredMZ) {
            meassuredMZ = peakDefinition.getMZForPeak(spectrum, measuredIndex);
            return meassuredMZ;
        }
        
        public Tuple<float, float> calculateMassShift(float[,] spectrum, int measuredIndex, float predictedMZ, float meassuredMZ, float massWindow)
        {
            if (measuredIndex >= 0)
            {
                meassuredMZ = calculateMeasuredMZ(spectrum, measuredIndex, meassuredMZ);
                // Normalised shift; e.g. measured 500.012, predicted 500.000 and window 0.01 give
                // 0.012 / 0.03 = 0.4, while 1 or more, or a negative index, yields a NaN pair.
                float shiftRaw = Math.Abs(meassuredMZ - predictedMZ) / (massWindow * 3);
                if (shiftRaw < 1) {
                    return new Tuple<float, float>(shiftRaw, meassuredMZ);
                }
            }
            return new Tuple<float, float>(float.NaN, float.NaN);
        }
    }
}
