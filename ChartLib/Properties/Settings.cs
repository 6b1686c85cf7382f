namespace ChartLib.Properties
{
    /// <summary>
    /// User settings of the chart library: the volcano plot's last thresholds.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.58")]
        public double VolcanoFoldChange
        {
            get { return ((double)(this["VolcanoFoldChange"])); }
            set { this["VolcanoFoldChange"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.05")]
        public double VolcanoPValue
        {
            get { return ((double)(this["VolcanoPValue"])); }
            set { this["VolcanoPValue"] = value; }
        }
    }
}
