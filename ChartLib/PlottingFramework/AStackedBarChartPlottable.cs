/*
 * Specializes the generic plottable for stacked bar charts and adds a "Relative" menu item. The
 * item's checked state alone decides the bar type: checked gives a percent stack, unchecked a
 * series stack. That state is read when the panel is created and again on every click. A click
 * then re-applies the type, redraws and resets the axis.
 */
using System;
using ChartLib.Elements;
using System.Windows.Forms;
using ZedGraph;
using Telerik.WinControls.UI;


namespace ChartLib.PlottingFramework
{
    public abstract class AStackedBarChartPlottable : ABGSGenericChargPlottable<BarChartPanel>
    {

        /// <summary>
        /// A single item per plottable, handed to each new panel instance through
        /// setCustomMenuStripItems.
        /// </summary>
        protected ToolStripMenuItem useRelative = new ToolStripMenuItem("Relative");

        public AStackedBarChartPlottable(ASoftwareContext softwareContext):base(softwareContext)
        {
        }

        /// <summary>
        /// Constructor with specific chart characterization
        /// </summary>
        public AStackedBarChartPlottable(bool relative, string title, string xLabel, string yLabel, ASoftwareContext softwareContext)
            :base(title,xLabel,yLabel,softwareContext)
        {
            this.origianlTitel = title;
            this.originalXLabel = xLabel;
            this.originalYLabel = yLabel;
            useRelative.Checked = relative;
        }


        /// <summary>
        /// Switches the relative property of the chart
        /// </summary>
        private void useRelative_Click(object sender, EventArgs e)
        {
            // The checked state is toggled here in code, and getBarType then reads the new value.
            useRelative.Checked = !useRelative.Checked;
            // Reading chart creates the panel if it does not exist yet.
            if (chart != null)
            {
                chart.BarSettings.Type = getBarType();
                chart.refreshMe();
                chart.resetAxis();
            }
        }
    
        private BarType getBarType()
        {
            // For example, when checked, each stack is scaled to a percentage total; when
            // unchecked, series values are stacked as they are.
            BarType type = useRelative.Checked ? BarType.PercentStack : BarType.SeriesStack;
            return type;
        }

        protected override BarChartPanel doGetNewChartInstance()
        {
            // The panel's own "Relative" item is switched off: this plottable offers its own.
            BarChartPanel chart = new BarChartPanel(getDefaultOpacity(), getBarType(), null, null, false);
            chart.BarSettings.Type = getBarType();
            // Removing the handler before adding it means a new panel instance does not attach a
            // second one; two handlers would each toggle the state on one click and cancel each
            // other out.
            useRelative.Click -= useRelative_Click;
            useRelative.Click += useRelative_Click;
            chart.setCustomMenuStripItems(new ToolStripItem[] { useRelative });
            return chart;
        }

        protected override void clearChart()
        {
            chart.clear();
        }

        /// <summary>
        /// Passed as the first constructor argument of every new BarChartPanel.
        /// </summary>
        protected virtual double getDefaultOpacity()
        {
            return 0.5;
        }
    }
}
