namespace BGSMSEnums
{
    /// <summary>
    /// The mass analyzer that recorded a scan; the tolerance settings keep one set per analyzer
    /// and the default mass calibration takes the analyzer's usual tolerance.
    /// </summary>
    public enum MassAnalyzerType
    {
        Any,
        ThermoOrbitrap,
        TOF,
        ThermoIonTrap,
        SCIEX_TOF_TOF_5800
    }
}
