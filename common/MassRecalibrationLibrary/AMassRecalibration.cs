using BGSMSEnums;
using System;

namespace MassRecalibrationLibrary
{
    /// <summary>
    /// Maps a predicted m/z (and retention time) to the m/z expected in the measured data and
    /// gives the plus/minus tolerance in Thomson around it. The tolerance is scaled by
    /// ToleranceCorrectionFactor.
    /// </summary>
    public abstract class AMassRecalibration
    {
        private double toleranceCorrectionFactor = 1.0;

        /// <summary>
        /// Multiplies every tolerance this calibration returns; 1 keeps it unchanged.
        /// </summary>
        public double ToleranceCorrectionFactor
        {
            get { return toleranceCorrectionFactor; }
            set { toleranceCorrectionFactor = value; }
        }

        /// <summary>
        /// A calibration without mass shift and with the usual tolerance of the analyzer.
        /// </summary>
        public static AMassRecalibration getDefaultCalibrationObject(MassAnalyzerType analyzer, VendorType vendor)
        {
            switch (analyzer)
            {
                case MassAnalyzerType.ThermoOrbitrap:
                    return new NoShiftMassRecalibration(analyzer, vendor, 10.0, 0.0);
                case MassAnalyzerType.TOF:
                    return new NoShiftMassRecalibration(analyzer, vendor, 30.0, 0.0);
                case MassAnalyzerType.SCIEX_TOF_TOF_5800:
                    return new NoShiftMassRecalibration(analyzer, vendor, 50.0, 0.0);
                default:
                    return new NoShiftMassRecalibration(analyzer, vendor, 0.0, 0.5);
            }
        }

        /// <summary>
        /// The m/z at which the given predicted m/z is expected in the measured data.
        /// </summary>
        public abstract double getRecalibratedMass(double mz, double rt = double.NaN);

        /// <summary>
        /// The m/z as measured, i.e. with the mass error of the data added.
        /// </summary>
        public virtual double getMassShift(double mz, double rt)
        {
            return getRecalibratedMass(mz, rt);
        }

        /// <summary>
        /// Half width in Thomson of the window around the expected m/z, scaled by
        /// ToleranceCorrectionFactor.
        /// </summary>
        public double getTolerance(double mz, double rt = double.NaN)
        {
            return doGetTolerance(mz, rt) * toleranceCorrectionFactor;
        }

        protected abstract double doGetTolerance(double mz, double rt);

        /// <summary>
        /// True when the mass shift depends on the retention time, so targets must be
        /// recalibrated scan by scan.
        /// </summary>
        public abstract bool requiresRTAdjustment();
    }
}
