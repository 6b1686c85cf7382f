namespace MassRecalibrationLibrary
{
    /// <summary>
    /// Keeps the mass shift of an inner calibration and puts a fixed tolerance in place of its
    /// own: ppmTolerance of the m/z plus thTolerance in Thomson.
    /// </summary>
    public class MassCalibrationToleranceOverride : AMassRecalibration
    {
        private readonly AMassRecalibration inner;
        private readonly double ppmTolerance;
        private readonly double thTolerance;

        public MassCalibrationToleranceOverride(AMassRecalibration inner, double ppmTolerance, double thTolerance)
        {
            this.inner = inner;
            this.ppmTolerance = ppmTolerance;
            this.thTolerance = thTolerance;
        }

        public override double getRecalibratedMass(double mz, double rt = double.NaN)
        {
            return inner.getRecalibratedMass(mz, rt);
        }

        public override double getMassShift(double mz, double rt)
        {
            return inner.getMassShift(mz, rt);
        }

        protected override double doGetTolerance(double mz, double rt)
        {
            return mz * ppmTolerance * 1e-6 + thTolerance;
        }

        public override bool requiresRTAdjustment()
        {
            return inner.requiresRTAdjustment();
        }
    }
}
