/*
 * Axis scale that swaps exact axis values for labels from a map and otherwise prints the number
 * itself.
 */
using System.Collections.Generic;

namespace ChartLib.CustomAxis
{
    public class BarPlotCustomAxisScale : ICustomAxisScale
    {
        private Dictionary<double, string> axisLabelMap = new Dictionary<double, string>();

        /// <summary>
        /// Entries are copied into a separate dictionary, so later changes to the caller's map have
        /// no effect.
        /// </summary>
        public BarPlotCustomAxisScale(Dictionary<double,string> map)
        {
            foreach (KeyValuePair<double,string> current in map)
            {
                axisLabelMap[current.Key] = current.Value;
            }
        }

        public string getScaleValue(double originalValue)
        {
            string mapValue = null;
            // Lookup needs an exact double match, so 2.0000001 does not find a label stored under
            // 2.
            if (!this.axisLabelMap.TryGetValue(originalValue, out mapValue))
            {
                return originalValue.ToString();
            }
            else return mapValue;
        }
    }
}
