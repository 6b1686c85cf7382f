/*
 * Keeps separate tolerance settings for the Orbitrap, TOF and ion-trap analyzers and sends each
 * MS1 or MS2 calibration to the settings that match its analyzer. The public methods skip any null
 * calibration. Both public methods pass the other calibration to the private helpers, which may
 * replace it through ref. Any analyzer type other than these three uses the Orbitrap settings.
 */
using BGSMSEnums;
using MassRecalibrationLibrary;
namespace ProteomicsTools.ToleranceStrategies
{
	public class ToleranceParameters
	{
		private PropertiesManagerNS.ObjectProperty thermoOrbitrap;
		private PropertiesManagerNS.ObjectProperty tof;
		private PropertiesManagerNS.ObjectProperty thermoIonTrap;
		/// <summary>
		/// Creates a separate DetectorToleranceSettings for each analyzer, so changing one
		/// analyzer's choices does not affect the others.
		/// </summary>
		public ToleranceParameters()
		{
			this.thermoOrbitrap = new PropertiesManagerNS.ObjectProperty(new DetectorToleranceSettings(), "Thermo Orbitrap", "Tolerance Parameters for Thermo Orbitrap", EnvironmentVariables.SoftwareVersionType.Community, null);
			this.tof = new PropertiesManagerNS.ObjectProperty(new DetectorToleranceSettings(), "TOF", "Tolerance Parameters for TOF", EnvironmentVariables.SoftwareVersionType.Community, null);
			this.thermoIonTrap = new PropertiesManagerNS.ObjectProperty(new DetectorToleranceSettings(), "Thermo IonTrap", "Tolerance Parameters for Thermo IonTrap", EnvironmentVariables.SoftwareVersionType.Community, null);
		}
		/// <summary>
		/// MS1 and MS2 can come from different analyzers, so each is routed by its own type. isMS1
		/// is true for the first and false for the second.
		/// </summary>
		public void doSetCalibrationTolerance(MassAnalyzerType massAnalyzerMS1, MassAnalyzerType massAnalyzerMS2, ref AMassRecalibration MS1, ref AMassRecalibration MS2, bool mainCalibration = false)
		{
			if (MS1 != null)
			{
				this.doSetCalibrationTolerance(massAnalyzerMS1, ref MS1, true, mainCalibration);
			}
			if (MS2 != null)
			{
				this.doSetCalibrationTolerance(massAnalyzerMS2, ref MS2, false, mainCalibration);
			}
		}
		public void doSetMainTolerance(MassAnalyzerType massAnalyzerMS1, MassAnalyzerType massAnalyzerMS2, ref AMassRecalibration MS1, ref AMassRecalibration MS2)
		{
			if (MS1 != null)
			{
				this.doSetMainTolerance(massAnalyzerMS1, ref MS1, true);
			}
			if (MS2 != null)
			{
				this.doSetMainTolerance(massAnalyzerMS2, ref MS2, false);
			}
		}
		/// <summary>
		/// Any analyzer that is not ThermoOrbitrap, TOF or ThermoIonTrap ends up with the Orbitrap
		/// settings.
		/// </summary>
		private void doSetCalibrationTolerance(MassAnalyzerType massAnalyzer, ref AMassRecalibration massCalibration, bool isMS1, bool mainCalibration)
		{
			if (massAnalyzer == MassAnalyzerType.ThermoOrbitrap)
			{
				((DetectorToleranceSettings)this.thermoOrbitrap.get()).doSetCalibrationTolerance(ref massCalibration, isMS1, mainCalibration);
				return;
			}
			if (massAnalyzer == MassAnalyzerType.TOF)
			{
				((DetectorToleranceSettings)this.tof.get()).doSetCalibrationTolerance(ref massCalibration, isMS1, mainCalibration);
				return;
			}
			if (massAnalyzer == MassAnalyzerType.ThermoIonTrap)
			{
				((DetectorToleranceSettings)this.thermoIonTrap.get()).doSetCalibrationTolerance(ref massCalibration, isMS1, mainCalibration);
				return;
			}
			((DetectorToleranceSettings)this.thermoOrbitrap.get()).doSetCalibrationTolerance(ref massCalibration, isMS1, mainCalibration);
		}
		/// <summary>
		/// Uses the same routing and Orbitrap fallback as the calibration version, but calls
		/// doSetMainTolerance.
		/// </summary>
		private void doSetMainTolerance(MassAnalyzerType massAnalyzer, ref AMassRecalibration massCalibration, bool isMS1)
		{
			if (massAnalyzer == MassAnalyzerType.ThermoOrbitrap)
			{
				((DetectorToleranceSettings)this.thermoOrbitrap.get()).doSetMainTolerance(ref massCalibration, isMS1);
				return;
			}
			if (massAnalyzer == MassAnalyzerType.TOF)
			{
				((DetectorToleranceSettings)this.tof.get()).doSetMainTolerance(ref massCalibration, isMS1);
				return;
			}
			if (massAnalyzer == MassAnalyzerType.ThermoIonTrap)
			{
				((DetectorToleranceSettings)this.thermoIonTrap.get()).doSetMainTolerance(ref massCalibration, isMS1);
				return;
			}
			((DetectorToleranceSettings)this.thermoOrbitrap.get()).doSetMainTolerance(ref massCalibration, isMS1);
		}
	}
}
