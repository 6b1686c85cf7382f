/*
 * Strategies that set the mass tolerance on an AMassRecalibration for MS1 or MS2 spectra.
 * setTolerance is the public entry point: it passes a null calibration straight back as null and
 * otherwise hands it to the subclass's doSetTolerance. The Dynamic strategy changes the
 * calibration it is given and returns that same object. The Static and Relative strategies instead
 * wrap it in a MassCalibrationToleranceOverride that holds a fixed width. ToString returns
 * getName, so each strategy shows as "Dynamic", "Static" or "Relative".
 */
using MassRecalibrationLibrary;
using System;
namespace ProteomicsTools.ToleranceStrategies
{
	public abstract class AMassToleranceStrategy
	{
		/// <summary>
		/// Callers must use the return value, because Static and Relative return a new wrapper
		/// object rather than the calibration passed in.
		/// </summary>
		public AMassRecalibration setTolerance(AMassRecalibration cal, bool MS1, bool mainCalibration)
		{
			if (cal != null)
			{
				return this.doSetTolerance(cal, MS1, mainCalibration);
			}
			return null;
		}
		/// <summary>
		/// Called only with a non-null calibration; MS1 selects between the MS1 and MS2 settings.
		/// </summary>
		protected abstract AMassRecalibration doSetTolerance(AMassRecalibration cal, bool MS1, bool mainCalibration);
		protected abstract string getName();
		public override string ToString()
		{
			return this.getName();
		}
	}
	/// <summary>
	/// Keeps the tolerance the calibration works out for itself, scaled by a user factor from 0.01
	/// to 100 that defaults to 1.0.
	/// </summary>
	public class DynamicTolerance : AMassToleranceStrategy
	{
		protected PropertiesManagerNS.DoubleProperty ms1massToleranceCorrectionFactor = new PropertiesManagerNS.DoubleProperty(1.0, "MS1 Correction Factor", "Applies a correction factor to the automatically determined mass tolerance.\nSelecting a correction factor of 10 will result in using 10 times the suggested tolerence,.", EnvironmentVariables.SoftwareVersionType.Community, new double?(0.01), new double?(100.0), null);
		protected PropertiesManagerNS.DoubleProperty ms2massToleranceCorrectionFactor = new PropertiesManagerNS.DoubleProperty(1.0, "MS2 Correction Factor", "Applies a correction factor to the automatically determined mass tolerance.\nSelecting a correction factor of 10 will result in using 10 times the suggested tolerence,.", EnvironmentVariables.SoftwareVersionType.Community, new double?(0.01), new double?(100.0), null);
		protected override AMassRecalibration doSetTolerance(AMassRecalibration cal, bool MS1, bool mainCalibration)
		{
			double num = MS1 ? this.ms1massToleranceCorrectionFactor.get() : this.ms2massToleranceCorrectionFactor.get();
			// When mainCalibration is set, the factor has a floor of 2.0. For example, 0.5 becomes
			// 2.0, while 3.0 stays 3.0.
			cal.ToleranceCorrectionFactor = (mainCalibration ? Math.Max(num, 2.0) : num);
			return cal;
		}
		protected override string getName()
		{
			return "Dynamic";
		}
	}
	/// <summary>
	/// Fixed absolute tolerance in thomson, applied on either side of the calibrated m/z; it
	/// defaults to 5.0 and may not go below 0.
	/// </summary>
	public class StaticTolerance : AMassToleranceStrategy
	{
		protected PropertiesManagerNS.DoubleProperty ms1tolerance = new PropertiesManagerNS.DoubleProperty(5.0, " MS1 Tolerance (Th)", "The mass tolerance in thompson.\nThe selected mass tolerence will be applied +/- the expected (calibrated) m/z value.", EnvironmentVariables.SoftwareVersionType.Community, new double?(0.0), null, null);
		protected PropertiesManagerNS.DoubleProperty ms2tolerance = new PropertiesManagerNS.DoubleProperty(5.0, " MS2 Tolerance (Th)", "The mass tolerance in thompson.\nThe selected mass tolerence will be applied +/- the expected (calibrated) m/z value.", EnvironmentVariables.SoftwareVersionType.Community, new double?(0.0), null, null);
		protected override AMassRecalibration doSetTolerance(AMassRecalibration cal, bool MS1, bool mainCalibration)
		{
			// Puts 0 in the position where RelativeTolerance puts its ppm value, and passes the
			// thomson value in the other position.
			return new MassCalibrationToleranceOverride(cal, 0.0, MS1 ? this.ms1tolerance.get() : this.ms2tolerance.get());
		}
		protected override string getName()
		{
			return "Static";
		}
		/// <summary>
		/// Sets the MS1 and MS2 tolerances to the same value.
		/// </summary>
		public void initialize(double tolerance)
		{
			this.ms1tolerance.set(tolerance);
			this.ms2tolerance.set(tolerance);
		}
	}
	/// <summary>
	/// Tolerance relative to the target mass, in ppm; it defaults to 20 and may not go below 0.
	/// </summary>
	public class RelativeTolerance : AMassToleranceStrategy
	{
		protected PropertiesManagerNS.DoubleProperty ms1tolerance = new PropertiesManagerNS.DoubleProperty(20.0, "MS1 Tolerance (ppm)", "The mass tolerance in ppm.\nThe selected mass tolerence will be applied +/- the expected (calibrated) m/z value.", EnvironmentVariables.SoftwareVersionType.Community, new double?(0.0), null, null);
		protected PropertiesManagerNS.DoubleProperty ms2tolerance = new PropertiesManagerNS.DoubleProperty(20.0, "MS2 Tolerance (ppm)", "The mass tolerance in ppm.\nThe selected mass tolerence will be applied +/- the expected (calibrated) m/z value.", EnvironmentVariables.SoftwareVersionType.Community, new double?(0.0), null, null);
		protected override AMassRecalibration doSetTolerance(AMassRecalibration cal, bool MS1, bool mainCalibration)
		{
			// Puts the ppm value in the position where StaticTolerance puts 0, and passes 0 for
			// the thomson width.
			return new MassCalibrationToleranceOverride(cal, MS1 ? this.ms1tolerance.get() : this.ms2tolerance.get(), 0.0);
		}
		protected override string getName()
		{
			return "Relative";
		}
		public void initialize(double tolerance)
		{
			this.ms1tolerance.set(tolerance);
			this.ms2tolerance.set(tolerance);
		}
	}
}
