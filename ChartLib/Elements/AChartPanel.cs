using Telerik.WinControls.UI;
using ZedGraph;

namespace ChartLib.Elements
{
    /// <summary>
    /// Base of every chart panel: a panel whose axis bounds can be set from outside and whose
    /// ZedGraph pane can be handed to exports.
    /// </summary>
    public abstract class AChartPanel : RadPanel, IChartPanel
    {
        public abstract void setMaxX(double max);

        public abstract void setMaxY(double max);

        public abstract void setMinX(double min);

        public abstract void setMinY(double min);

        public abstract GraphPane getGraphPane();

        /// <summary>
        /// Virtual, so that a call through an AChartPanel reference runs the panel's own cleanup
        /// before the control is disposed.
        /// </summary>
        public new virtual void Dispose()
        {
            base.Dispose();
        }
    }
}
