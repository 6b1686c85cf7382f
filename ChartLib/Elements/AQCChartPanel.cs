using System;

namespace ChartLib.Elements
{
    /// <summary>
    /// Base of the QC chart panels: each rebuilds its curves in refreshChart and then frames the
    /// plot to the range of its data.
    /// </summary>
    public abstract class AQCChartPanel : GenericTELVOTROChartPanel
    {
        /// <summary>
        /// Share of the data range added on each side when the plot is framed.
        /// </summary>
        protected double frameMargin = 0.05;

        public AQCChartPanel(string chartKeyName) : base(chartKeyName)
        {
        }

        public abstract void refreshChart();

        /// <summary>
        /// Makes the data range, widened by frameMargin on each side, the default zoom and shows
        /// it. A null x bound leaves that side of the x axis automatic.
        /// </summary>
        public void framePlot(double? maxX, double? minX, double maxY, double minY)
        {
            double yMargin = getMargin(minY, maxY);
            double? xMargin = (minX != null && maxX != null) ? getMargin(minX.Value, maxX.Value) : 0;
            DefaultZoomLevel = new ZoomSetting(minX - xMargin, maxX + xMargin, minY - yMargin, maxY + yMargin);
            resetAxis(false);
        }

        private double getMargin(double min, double max)
        {
            double margin = (max - min) * frameMargin;
            // A single value still gets a visible frame around it.
            return margin > 0 ? margin : Math.Max(Math.Abs(max) * frameMargin, frameMargin);
        }

        /// <summary>
        /// Removes all curves and graph objects from the pane and repaints.
        /// </summary>
        public void clear()
        {
            graphPane.CurveList.Clear();
            graphPane.GraphObjList.Clear();
            Refresh();
        }
    }
}
