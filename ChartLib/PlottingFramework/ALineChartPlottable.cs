/*
 * Specializes the generic plottable for line charts. It creates a LineChartPanel that shows a lone
 * data point as a point, attaches optional custom axis scales, and lets subclasses hook selection
 * changes. After the data has been processed, a subclass that returns true from getSelection gets
 * its range applied to the chart. Two further hooks, both defaulting to true, decide whether that
 * range is shown and whether the user may drag it.
 */
using ChartLib.Elements;

namespace ChartLib.PlottingFramework
{
    public abstract class ALineChartPlottable : ABGSGenericChargPlottable<LineChartPanel>
    {
        public ALineChartPlottable(ASoftwareContext softwareContext)
            : base(softwareContext)
        {
        }

        public ALineChartPlottable(string title, string xLabel, string yLabel, ASoftwareContext softwareContext)
            :base(title,xLabel,yLabel,softwareContext)
        {
        }

        protected override LineChartPanel doGetNewChartInstance()
        {
            var chart = new ChartLib.Elements.LineChartPanel(OneDataPointBehavior.ShowPoint, null);

            // The base class caches the chart, so these hooks are read only once per panel
            // instance; values they would return later are not picked up.
            chart.CustomYAxisScale = getCustomYScale();
            chart.CustomXAxisScale = getCustomXScale();
            initSelectionChangeHandler(chart);

            return chart;
        }

        protected override  void customeStuffAfterProcessData(Telerik.WinControls.UI.RadTreeNode node)
        {
            float selectionStart = 0;
            float selectionWidth = 0;

            // Start and width begin at 0 and are passed by ref; a subclass overwrites them and
            // returns true to apply them.
            if (getSelection(ref selectionStart, ref selectionWidth))
            {
                chart.setSelection(selectionStart, selectionWidth);
                chart.ShowSelection = showSelectionBoundaries();
                chart.AllowManualSelection(allowManualChangeOfSelectionBoundaries());
            }
        }

        protected virtual bool showSelectionBoundaries()
        {
            return true;
        }

        protected virtual bool allowManualChangeOfSelectionBoundaries()
        {
                return true;
        }

        protected override  void clearChart()
        {
            // Reading chart creates the panel if none exists yet, so clearing can also instantiate
            // it.
            chart.clear();
        }

        protected virtual void initSelectionChangeHandler(LineChartPanel chart)
        {

        }

        protected virtual bool getSelection(ref float x, ref float width)
        {
            return false;
        }

        protected virtual ICustomAxisScale getCustomYScale()
        {
            return null;
        }

        protected virtual ICustomAxisScale getCustomXScale()
        {
            return null;
        }

    }
}
