/*
 * A page in a Telerik page view that shows a LineChartPanel docked to fill it. The first
 * constructor creates its own chart and adds it at once. The second takes a chart shared with
 * other pages and only docks it, so LinkSharedChart must be called to place that chart on this
 * page.
 */
using System;
using System.Collections.Generic;
using Telerik.WinControls.UI;

namespace ChartLib.Elements {
    public class LineChartTabPage : RadPageViewPage {

        public readonly LineChartPanel Chart = new LineChartPanel();

        private Object datasource = null;

        public LineChartTabPage(String title, String xLabel, String yLabel) {
            Chart.setXLabel(xLabel);
            Chart.setYLabel(yLabel);
            Chart.setTitle(title);
            this.Chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(Chart);
        }

        public object DataSouce { get => datasource; set => datasource = value; }

        public LineChartTabPage(LineChartPanel sharedChart) {
            this.Chart = sharedChart;
            this.Chart.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        public void LinkSharedChart() {
            if (Chart.Parent != null && Chart.Parent != this) {
                Chart.Parent.Controls.Remove(Chart);
            }
            // After it is removed from another parent, Parent is null and the chart is added here;
            // if the chart already belongs to this page, nothing changes.
            if (Chart.Parent == null) { this.Controls.Add(Chart); }
        }
    }
}
