/*
 * Leaves every m/z unchanged and gives a tolerance that grows linearly with the m/z, so the window
 * is wider for heavier ions.
 */
using BGSMSEnums;

namespace MassRecalibrationLibrary
{
    /// <summary>
    /// The default calibration: no mass shift, a tolerance of ppm of the m/z plus an absolute
    /// part in Thomson.
    /// </summary>
    public class NoShiftMassRecalibration : AMassRecalibration
    {
        private readonly double ppmTolerance;
        private readonly double thTolerance;

        /// <summary>
        /// Analyzer and vendor are only exposed to callers; neither the shift nor the tolerance
        /// uses them.
        /// </summary>
        public NoShiftMassRecalibration(MassAnalyzerType analyzer, VendorType vendor, double ppmTolerance, double thTolerance)
        {
            this.Analyzer = analyzer;
            this.Vendor = vendor;
            this.ppmTolerance = ppmTolerance;
            this.thTolerance = thTolerance;
        }

        public MassAnalyzerType Analyzer { get; private set; }
        public VendorType Vendor { get; private set; }

        public override double getRecalibratedMass(double mz, double rt = double.NaN)
        {
            return mz;
        }

        protected override double doGetTolerance(double mz, double rt)
        {
            // For example, the Orbitrap default of 10 ppm and 0 Th at m/z 500 gives 500 × 10 ×
            // 1e-6 = 0.005 Th, while the fallback of 0 ppm and 0.5 Th gives 0.5 Th at any m/z.
            return mz * ppmTolerance * 1e-6 + thTolerance;
        }

        public override bool requiresRTAdjustment()
        {
            return false;
        }
    }
}
