/*
 * Creates BasicXIC instances from an RT/intensity array and optional mass shifts for the generic
 * XIC builder.
 */
using ProteomicsTools.MSAlgorithms.XICConstruction.MassShiftCalculator;
using MassRecalibrationLibrary;
using EnvironmentVariables;

namespace ProteomicsTools.MSAlgorithms.XICConstruction {
    public class BasicXICFactory : IXICFactory<BasicXIC> {
        public BasicXIC getXIC(float[,] data, float[,] massShifts = null) {
            return new BasicXIC(data, massShifts);
        }
    }
}
