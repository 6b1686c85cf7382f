/*
 * Holds one detector's two user-chosen tolerance strategies: one for the calibration search and
 * one for the main search. Both default to Dynamic, with Relative and Static as the alternatives.
 * Each method reads the chosen strategy and replaces the caller's calibration through ref with
 * whatever the strategy returns.
 */
using MassRecalibrationLibrary;
namespace ProteomicsTools.ToleranceStrategies
{
	public class DetectorToleranceSettings
	{
		protected PropertiesManagerNS.ChoiceProperty calibrationSearchStrategy = new PropertiesManagerNS.ChoiceProperty(new DynamicTolerance(), "Calibration Search", "Select how mass tolerances for the calibration should be determined.\nDynamic: The ideal tolerance is determined based on the first pass calibration\nRelative: Select a relative mass tolerance in PPM of the targeted ion mass\nStatic: Select a fixed mass tolerance in Thomson", new object[]
		{
			new RelativeTolerance(),
			new StaticTolerance()
		}, EnvironmentVariables.SoftwareVersionType.Community, null);
		protected PropertiesManagerNS.ChoiceProperty mainSearchStrategy = new PropertiesManagerNS.ChoiceProperty(new DynamicTolerance(), "Main Search", "Select how mass tolerances after the calibration should be determined.\nDynamic: The ideal tolerance is determined based on the extensive mass calibration\nRelative: Select a relative mass tolerance in PPM of the targeted ion mass\nStatic: Select a fixed mass tolerance in Thomson", new object[]
		{
			new RelativeTolerance(),
			new StaticTolerance()
		}, EnvironmentVariables.SoftwareVersionType.Community, null);
		/// <summary>
		/// mainCalibration is passed through, so a Dynamic choice here can apply its 2.0 floor. A
		/// null calibration stays null.
		/// </summary>
		public void doSetCalibrationTolerance(ref AMassRecalibration calibration, bool isMS1, bool mainCalibration)
		{
			calibration = ((AMassToleranceStrategy)this.calibrationSearchStrategy.get()).setTolerance(calibration, isMS1, mainCalibration);
		}
		public void doSetMainTolerance(ref AMassRecalibration calibration, bool isMS1)
		{
			// Always passes false for mainCalibration, so the Dynamic floor never applies in the
			// main search.
			calibration = ((AMassToleranceStrategy)this.mainSearchStrategy.get()).setTolerance(calibration, isMS1, false);
		}
	}
}
