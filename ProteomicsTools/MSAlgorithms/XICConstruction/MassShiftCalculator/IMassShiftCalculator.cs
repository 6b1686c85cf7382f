/*
 * Computes a pair of floats from a spectrum, measured index, predicted and measured m/z, and
 * window.
 */
using System;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.MassShiftCalculator
{
    public interface IMassShiftCalculator
    {
        Tuple<float, float> calculateMassShift(float[,] spectrum, int measuredIndex, float predictedMZ, float meassuredMZ, float massWindow);
    }
}
