/*
 * Draws bar charts of SimpleDataSet objects with ZedGraph. A context-menu item switches between
 * overlaid absolute bars and stacked relative bars. Data is added with addData and drawn by
 * refreshChart, which clears the pane and picks a color per data set. It sends each set to
 * processDataSet when the first set has several x values, or to processSingleRunDataSet otherwise,
 * and frames the axes from the summed heights. setBarChartSettings and
 * getDerivedPlotSpecificMenuItems keep the Relative check mark, the bar type and the y axis title
 * in step, and exportChartData writes the data as a tab separated file.
 */
using EnvironmentVariables;
using GuiTemplates.Coloring;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;

namespace ChartLib.Elements {
    public class SimpleBarChartPanel : AQCChartPanel {
        public Boolean AllowRelative { get; set; }
        protected List<SimpleDataSet> chartData = new List<SimpleDataSet>();
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        private ToolStripMenuItem usePercentage = null;
        private ColorGenerator colorGenerator = new ColorGenerator();
        private double[] gradientBoundaries = null;
        protected double opacity = 1;
        private int maxXLabelLength = 8;
        private ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
        /// <summary>
        /// Y axis title without the "Relative " prefix, captured again from yAxisLabel each time
        /// setBarChartSettings runs.
        /// </summary>
        private String originalYAxis = "";

        public SimpleBarChartPanel(double opacity = 1, BarType barType = BarType.SortedOverlay, Color[] gradientColors = null, double[] gradientBoundaries = null, bool allowRelative = true, string chartKeyName = null) : base(chartKeyName) {
            BarSettings.Type = barType;
            // usePercentage is created in initGraphPane, so that override must have run by this
            // point; the check mark starts on only when the chart opens as a stacked chart.
            usePercentage.Checked = (BarSettings.Type == BarType.Stack);
            // Applies the check mark to the bar type and y title; for a bar type other than Stack
            // or SortedOverlay it sets AllowRelative to false, and the assignment two lines down
            // then sets it from the argument.
            setBarChartSettings();
            // A fraction of full alpha; the process methods multiply it by 255 and clamp the
            // result into 0..255.
            this.opacity = opacity;
            AllowRelative = allowRelative;
            AutoTrimXLabel = true;
        }

        public int MaxXLabelLength {
            set {
                // Values below 1 are stored as 1, while any value up to 0 switches AutoTrimXLabel
                // off; e.g. 0 stores 1 and disables trimming.
                maxXLabelLength = Math.Max(1, value);
                AutoTrimXLabel = value > 0;
            }
        }

        public double Opacity {
            get { return opacity; }
            set { opacity = value; }
        }

        public ColorGenerator ColorGenerator {
            set { colorGenerator = value; }
        }

        public void refreshMe() {
            refreshChart();
        }

        protected override void initGraphPane() {
            base.initGraphPane();
            graphPane.Legend.IsVisible = true;
            // The Relative item is built here, and its click handler is attached each time this
            // method runs.
            usePercentage = new ToolStripMenuItem("Relative");
            usePercentage.Click += usePercentage_Click;
        }

        private void usePercentage_Click(object sender, EventArgs e) {
            // Flips relative mode, rebuilds the bars and then rescales the axes through
            // addEventTagsLegend.
            setUsePercentage(!usePercentage.Checked);
            refreshChart();
            addEventTagsLegend();
        }

        public void setUsePercentage(bool usePercentageValue = true) {
            usePercentage.Checked = usePercentageValue;

            setBarChartSettings();
        }

        private void setBarChartSettings() {
            // yAxisLabel is read each time, so the prefix goes onto the plain label and is not
            // stacked onto a title that already has it.
            originalYAxis = yAxisLabel ?? "";
            // Only these two bar types can switch; e.g. with the item checked, SortedOverlay
            // becomes Stack and a y label "Count" is shown as "Relative Count".
            if (BarSettings.Type == BarType.SortedOverlay || BarSettings.Type == BarType.Stack) {
                if (usePercentage.Checked) {
                    BarSettings.Type = BarType.Stack;
                    graphPane.YAxis.Title.Text = "Relative " + originalYAxis;
                } else {
                    BarSettings.Type = BarType.SortedOverlay;
                    graphPane.YAxis.Title.Text = originalYAxis;
                }
            } else {
                AllowRelative = false;
            }
        }

        public ZedGraphControl getGraphControl() {
            return graphControl;
        }

        public override void refreshChart() {
            // Rebuilding touches the control, so calls from another thread are re-run on the UI
            // thread through Invoke.
            if (InvokeRequired) {
                Invoke((Action)(delegate () { refreshChart(); }));
                return;
            }
            graphPane.CurveList.Clear();
            // Removes only the bar value labels from the object list; other graph objects stay.
            graphPane.GraphObjList.RemoveAll(o => o is BarChartPanel.BarLabel);
            int i = 0;
            // One generated color per data set in list order; a set with userColor ignores its
            // color but still uses up its index i.
            var colors = colorGenerator.getColors(chartData.Count, 255);
            // Nullable because the single-value branch sets them to null, and that null is what
            // framePlot receives for the x range.
            double? minTickX = double.MaxValue;
            double? maxTickX = double.MinValue;
            // Bars rise from 0, so the y frame always holds 0.
            double minTickY = 0;
            double maxTickY = double.MinValue;
            // runs[j] sums the y values at index j across all datasets, with NaN counted as 0.
            // These sums are the stacked heights that set the y frame. The run count comes from
            // the longest dataset. An empty chartData leaves the chart cleared.
            if (chartData.Count == 0) {
                return;
            }
            var runs = new double[chartData.Max(d => d.XDataPoints.Count())];

            // The first data set decides the layout: more than one x value draws each set as a
            // full series, otherwise each set becomes one bar from its first y value.
            if (chartData[0].XDataPoints.Count() > 1) {

                foreach (var d in chartData) {
                    var x_ticks = d.XDataPoints.Where(x => !double.IsNaN(x)).ToArray();
                    // NaN x values are dropped before taking the bounds.
                    minTickX = Math.Min(minTickX.Value, x_ticks.Min());
                    maxTickX = Math.Max(maxTickX.Value, x_ticks.Max());
                    for (var j = 0; j < d.XDataPoints.Length; j++) {
                        // Indexing y by the x count needs each YDataPoints to be at least as long
                        // as its XDataPoints; e.g. A with y [1, 2] and B with y [3, NaN] give runs
                        // [4, 2], so the y frame spans 0 to 4.
                        runs[j] += double.IsNaN(d.YDataPoints[j]) ? 0 : d.YDataPoints[j];
                    }
                    processDataSet(d, d.userColor != null ? d.userColor.Value : colors[i], d.dashStyle);
                    i++;
                }
            } else {
                foreach (var d in chartData) {
                    minTickX = null;
                    maxTickX = null;
                    for (var j = 0; j < d.XDataPoints.Length; j++) {
                        runs[j] += double.IsNaN(d.YDataPoints[j]) ? 0 : d.YDataPoints[j];
                    }
                    // Only the first y value is drawn, under the set's label, as a bar with no x
                    // values.
                    processSingleRunDataSet(d.label, d.YDataPoints[0], d.userColor != null ? d.userColor.Value : colors[i]);
                    i++;
                }
            }
            // A negative summed height pulls the lower y bound below 0.
            minTickY = Math.Min(minTickY, runs.Min());
            maxTickY = Math.Max(maxTickY, runs.Max());

            framePlot(maxTickX, minTickX, maxTickY, minTickY);
        }

        public void addEventTagsLegend() {
            // Drops the stored default zoom so resetAxis rescales to the current bars.
            DefaultZoomLevel = null;
            resetAxis(false);
        }

        protected virtual void processSingleRunDataSet(String label, double y, Color barFillColor, DashStyle lineStyle = DashStyle.Solid) {
            BarItem barItem = graphPane.AddBar(label, null, new double[] { y }, barFillColor);
            // E.g. opacity 0.5 gives (int)127.5 = 127, and 1.5 gives 382, clamped to 255.
            int opacity = Math.Max(Math.Min((int)(255 * this.opacity), 255), 0);
            var fill = new Fill(Color.FromArgb(opacity, barItem.Color));
            fill.SecondaryValueGradientColor = Color.Empty;
            barItem.Bar.Fill = fill;
            // Runs once per data set, so the chart title ends up as the last set's label.
            setTitle(label);
            graphControl.AxisChange();
        }

        protected virtual void processDataSet(SimpleDataSet d, Color barFillColor, DashStyle lineStyle = DashStyle.Solid) {
            double[] yVal = d.YDataPoints;
            double[] xVal = d.XDataPoints;
            String[] pointLabels = d.pointLabels;
            var lineItem = graphPane.AddBar(d.label != null ? d.label : "", xVal, yVal, barFillColor);
            // Recomputes the axis scale now, so the MinorStep read below belongs to a scale that
            // includes this bar.
            graphControl.AxisChange();

            if (showBarLabels) {
                // Labels are drawn only when there is exactly one per y value; each sits a third
                // of the y minor step above the top of its bar.
                if (pointLabels != null && pointLabels.Length == yVal.Length) {
                    for (var i = 0; i < yVal.Length; i++) {
                        double line_offset = (getGraphPane().YAxis.Scale.MinorStep) / 3d;
                        TextObj yvalText = new BarChartPanel.BarLabel(pointLabels[i], lineItem.Points[i].X, lineItem.Points[i].Y + line_offset);
                        yvalText.FontSpec.Border.IsVisible = false;
                        getGraphPane().GraphObjList.Add(yvalText);
                    }
                }
            }

            int opacity = Math.Max(Math.Min((int)(255 * this.opacity), 255), 0);
            var fill = new Fill(Color.FromArgb(opacity, lineItem.Color));
            fill.SecondaryValueGradientColor = Color.Empty;
            lineItem.Bar.Fill = fill;
            lineItem.Bar.Border.Style = lineStyle;

        }

        public Boolean AutoTrimXLabel { get; set; }

        public void clearCustomMenuStripItems() {
            customMenuItems.Clear();
        }

        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items) {
            if (items != null) {
                customMenuItems.AddRange(items);
            }
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
            List<ToolStripItem> items = new List<ToolStripItem>();
            items.Add(saveChartData);
            // Removing before adding keeps exactly one handler attached, however often the menu is
            // built.
            saveChartData.Click -= saveChartData_Click;
            saveChartData.Click += saveChartData_Click;
            if (AllowRelative) {
                if (BarSettings.Type == BarType.SortedOverlay || BarSettings.Type == BarType.Stack) {
                    // Syncs the check mark with the current bar type before the item is shown.
                    usePercentage.Checked = (BarSettings.Type == BarType.Stack);
                }
                items.Add(usePercentage);
            }
            items.AddRange(customMenuItems);
            return items;
        }

        private void saveChartData_Click(object sender, EventArgs e) {
            SaveFileDialog dialog = SmartFileDialog.getSaveFileDialog("BarChartData");
            dialog.Filter = "Tab separated xls File (*.xls)|*.xls";
            dialog.FileName = FileUtil.toValidFileName(getTitle()) + ".xls";
            if (dialog.ShowDialog() == DialogResult.OK) {
                exportChartData(dialog.FileName);
            }
            // The dialog is disposed whether or not a file was written.
            dialog.Dispose();
        }

        public void exportChartData(string dest) {
            // One row per x value up to the longest data set, one y column per data set, as in
            // BarChartPanel.exportChartData.
            using (StreamWriter w = new StreamWriter(dest)) {
                w.WriteLine("XLabel" + string.Concat(chartData.Select(d => "\t" + d.label)));
                int max = chartData.Count > 0 ? chartData.Max(d => d.XDataPoints.Length) : 0;
                for (int i = 0; i < max; ++i) {
                    // Row i takes its x from the first set long enough to have one; e.g. sets of 3
                    // and 2 points give 3 rows, the third with an empty cell for the second set.
                    SimpleDataSet first = chartData.First(d => i < d.XDataPoints.Length);
                    w.WriteLine(first.XDataPoints[i] + string.Concat(chartData.Select(d => "\t" + (i < d.YDataPoints.Length ? d.YDataPoints[i].ToString() : ""))));
                }
            }
        }
        public void addData(IEnumerable<SimpleDataSet> data) {
            chartData.AddRange(data);
        }
        public void addData(SimpleDataSet data) {
            chartData.Add(data);
        }
        public BarSettings BarSettings { get { return graphPane.BarSettings; } }
        /// <summary>
        /// Hides the base clear; all graph objects are removed and Refresh repaints the emptied
        /// pane without calling refreshChart.
        /// </summary>
        public new void clear() {
            chartData.Clear();
            if (graphPane != null) {
                graphPane.CurveList.Clear();
                graphPane.GraphObjList.Clear();
            }
            Refresh();
        }

        /// <summary>
        /// Read by processDataSet to decide whether per-point labels are added above the bars.
        /// </summary>
        public Boolean showBarLabels { get; set; }
    }
}
