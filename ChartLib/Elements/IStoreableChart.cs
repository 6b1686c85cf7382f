/*
 * Contract for a chart that identifies itself by a key and saves and restores named boolean
 * settings.
 */
using System.Collections.Generic;

namespace ChartLib.Elements
{
    public interface IStoreableChart
    {
        string getChartKey();
        void loadChartSettings(Dictionary<string, bool> settings);
        Dictionary<string, bool> getChartSettings();
    }
}
