/*
 * Draws line charts of SimpleDataSet objects with ZedGraph, with optional log10 scale and version
 * normalization toggled from the context menu. refreshChart first scans every set to find the
 * frame after those transforms. It then gives generated colors only to sets without userColor and
 * builds one curve per set through processDataSet. A set with a single point is drawn as a bar or
 * a diamond, as OneDataPointBehavior chooses. With regression enabled, addData also records each
 * set's first point, and renderRegressionLine fits a Theil-Sen line through them and prints its
 * R-squared. exportChartData writes the plotted values as tab separated columns.
 */
using TELVOTROStatistics.Stats;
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
    public class SimpleLineChartPanel : AQCChartPanel {
        /// <summary>
        /// Decides how getOneDataPointCurve draws a data set that has exactly one point.
        /// </summary>
        private OneDataPointBehavior oneDataPointBehavior;
        /// <summary>
        /// Emptied together with the pane's object list in ClearGraphObjectList.
        /// </summary>
        protected List<GraphObj> graphElements = new List<GraphObj>();
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        protected List<SimpleDataSet> chartData = new List<SimpleDataSet>();
        private List<string> eventLabels = new List<string>();

        private EventTagDataSet tagData = null;
        protected ColorGenerator colorGenerator = new ColorGenerator();
        private ToolStripMenuItem showPointLabelsMenu = new ToolStripMenuItem("Show Point Labels");
        private ToolStripMenuItem useLogScaleItem = new ToolStripMenuItem("Use Log Scale");
        private ToolStripMenuItem useVersionNormalizationItem = new ToolStripMenuItem("Normalize Across QuiC Versions");
        private ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
        /// <summary>
        /// When on, addData stores each set's first point in the two lists below for
        /// renderRegressionLine.
        /// </summary>
        private Boolean RegressionEnabled = false;
        private List<double> regressedXs = new List<double>();
        private List<double> regressedYs = new List<double>();

        public SimpleLineChartPanel(OneDataPointBehavior oneDataPointBehavior = OneDataPointBehavior.ShowPoint, string chartKeyName = null, Boolean regressionEnabled = false)
            : base(chartKeyName) {
            this.oneDataPointBehavior = oneDataPointBehavior;
            setFontSize(12);

            RegressionEnabled = regressionEnabled;

            // A regression plots y against x, so the x axis and its title are shown.
            if (RegressionEnabled) {
                graphPane.XAxis.Title.IsVisible = true;
                graphPane.XAxis.IsVisible = true;
            }
        }

        public virtual bool UseVersionNormalization {
            get { return useVersionNormalizationItem.Checked; }
            set { useVersionNormalizationItem.Checked = value; }
        }

        public bool UseLogScale {
            get { return useLogScaleItem.Checked; }
            set { useLogScaleItem.Checked = value; }
        }

        public bool AllowLogScale { get; set; }
        public bool AllowVersionNormalization { get; set; }

        public ZedGraphControl getGraphControl() {
            return graphControl;
        }

        public void setCustomMenuStripItems(IEnumerable<ToolStripMenuItem> items) {
            // Replaces any earlier custom items rather than appending to them.
            customMenuItems.Clear();
            if (items != null) {
                customMenuItems.AddRange(items);
            }
        }

        private void saveChartData_Click(object sender, EventArgs e) {
            SaveFileDialog dialog = SmartFileDialog.getSaveFileDialog("LineChartData");
            dialog.Filter = "Tab separated xls File (*.xls)|*.xls";
            dialog.FileName = FileUtil.toValidFileName(getTitle()) + ".xls";
            if (dialog.ShowDialog() == DialogResult.OK) {
                exportChartData(dialog.FileName);
            }
            dialog.Dispose();
        }

        public void exportChartData(string dest) {
            if (chartData != null) {
                // Two columns per data set: even columns hold x, odd columns hold y; e.g. two sets
                // give four columns.
                var header = new string[chartData.Count * 2];
                var body = new List<string[]>();

                for (int datasetIdx = 0; datasetIdx < chartData.Count; datasetIdx++) {
                    var dataset = chartData[datasetIdx];
                    header[datasetIdx * 2] = "(x)" + graphPane.XAxis.Title.Text + "_" + (dataset.label != null ? "[" + dataset.label + "]" : "");
                    header[datasetIdx * 2 + 1] = "(y)" + graphPane.YAxis.Title.Text + "_" + (dataset.label != null ? "[" + dataset.label + "]" : "");
                    for (int i = 0; i < dataset.XDataPoints.Length; i++) {
                        // Rows grow to the longest set; a shorter set leaves null cells, which are
                        // written as empty text.
                        if (!(i < body.Count)) { body.Add(new string[header.Length]); }
                        string[] row = body[i];
                        var position = datasetIdx * 2;
                        var d = new XDate(dataset.XDataPoints[i]);
                        double val = dataset.YDataPoints[i];
                        // Applies normalization and then log10, as the plot does, so the file
                        // holds the values on screen.
                        if (UseVersionNormalization) { val = dataset.VersionNormalizedYDataPoints[i]; }
                        val = UseLogScale ? Math.Log10(val) : val;
                        // X is written as XDate text unless a custom x scale supplies the string.
                        row[position++] = customXAxisScale != null ? customXAxisScale.getScaleValue(dataset.XDataPoints[i]) : d.ToString();
                        row[position] = customYAxisScale != null ? customYAxisScale.getScaleValue(val) : val.ToString();

                    }

                }

                var file = new StreamWriter(dest);
                try {
                    // The header row is written first, then one line per body row, flushed after
                    // each.
                    foreach (string[] row in new List<string[]> { header }.Concat(body)) {
                        string rowData = "";
                        string delim = "";
                        foreach (String colVal in row) {
                            rowData += delim + colVal;
                            delim = "\t";
                        }
                        file.WriteLine(rowData);
                        file.Flush();
                    }
                } catch (IOException) {
                } finally {
                    file.Close();
                }
            }
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
            List<ToolStripItem> items = new List<ToolStripItem>();
            // Removing before adding keeps exactly one handler on each item, however often the
            // menu is built.
            saveChartData.Click -= saveChartData_Click;
            saveChartData.Click += saveChartData_Click;
            useLogScaleItem.Click -= useLogScaleItem_Click;
            useLogScaleItem.Click += useLogScaleItem_Click;
            useVersionNormalizationItem.Click -= useVersionNormalizationItem_Click;
            useVersionNormalizationItem.Click += useVersionNormalizationItem_Click;

            items.Add(showPointLabelsMenu);
            if (AllowLogScale) { items.Add(useLogScaleItem); }
            items.Add(saveChartData);
            if (AllowVersionNormalization) { items.Add(useVersionNormalizationItem); }
            // The separator is added only when there are custom items to separate.
            if (customMenuItems != null && customMenuItems.Count > 0) {
                items.Add(new ToolStripSeparator());
                items.AddRange(customMenuItems);

            }
            return items;
        }

        protected virtual void useLogScaleItem_Click(object sender, EventArgs e) {
            useLogScaleItem.Checked = !useLogScaleItem.Checked;
            // Re-applies the stored plain label so the log10(...) wrapper matches the new state.
            setYLabel(yAxisLabel);
            refreshChart();
            // Runs after refreshChart so the axes are fitted to the newly transformed curves.
            resetAxis(false);
        }

        protected virtual void useVersionNormalizationItem_Click(object sender, EventArgs e) {
            useVersionNormalizationItem.Checked = !useVersionNormalizationItem.Checked;
            refreshChart();
            resetAxis(false);
        }

        public void addData(SimpleDataSet dataSet) {
            chartData.Add(dataSet);
            if (RegressionEnabled) {
                // Each set added here must have at least one point, and its y is logged only if
                // UseLogScale was already on at this moment, so set the scale before adding data.
                regressedXs.Add(dataSet.XDataPoints[0]);
                regressedYs.Add(UseLogScale ? Math.Log10(dataSet.YDataPoints[0]) : dataSet.YDataPoints[0]);
            }
        }

        public override void refreshChart() {
            if (InvokeRequired) {
                Invoke((Action)(delegate () { refreshChart(); }));
                return;
            }

            if (chartData.Count > 0) {
                var minTickX = double.MaxValue;
                var maxTickX = double.MinValue;
                var minTickY = double.MaxValue;
                var maxTickY = double.MinValue;
                // The control is hidden while its curves are rebuilt and shown again at the end.
                Visible = false;
                graphPane.CurveList.Clear();
                graphPane.GraphObjList.Clear();
                var colorablePoints = 0;
                foreach (var s in chartData) {
                    var x_ticks = s.XDataPoints.Where(x => !double.IsNaN(x)).ToArray();
                    // Log10 of 0 gives -Infinity and of a negative gives NaN; such values are
                    // dropped here for framing only and are still passed to processDataSet.
                    var y_ticks = s.YDataPoints.Select((y, i) => UseVersionNormalization ? s.VersionNormalizedYDataPoints[i] : y).Select(y => UseLogScale ? Math.Log10(y) : y).Where(y => !double.IsNaN(y) && !double.IsInfinity(y)).ToArray();
                    // Counts the sets without userColor so exactly that many colors are generated.
                    colorablePoints += s.userColor == null ? 1 : 0;
                    minTickX = Math.Min(minTickX, x_ticks.Min());
                    maxTickX = Math.Max(maxTickX, x_ticks.Max());
                    minTickY = Math.Min(minTickY, y_ticks.Min());
                    maxTickY = Math.Max(maxTickY, y_ticks.Max());
                }
                var colors = colorGenerator.getColors(colorablePoints, 255);
                var colorIterator = 0;
                foreach (var d in chartData) {
                    Color color;
                    // Only sets without userColor advance the iterator; e.g. three sets with the
                    // middle one colored get colors[0] and colors[1].
                    if (d.userColor != null) { color = d.userColor.Value; } else { color = colors[colorIterator++]; }
                    var dashStyle = getDashStyle(d);
                    var symbolType = getSymbolType(d);
                    CurveItem lineItem = processDataSet(d, color, dashStyle, symbolType);
                    graphPane.CurveList.Add(lineItem);
                }
                // The frame is taken from the plotted values, with log scale or normalization
                // applied when on.
                framePlot(maxTickX, minTickX, maxTickY, minTickY);
                Visible = true;
            }
        }

        public void renderRegressionLine() {
            var xs = regressedXs.ToArray();
            var ys = regressedYs.ToArray();
            // A fit needs at least two recorded points; otherwise nothing is drawn.
            if (xs.Length < 2) return;

            var sortedResponse = Util.To2DArray(xs, ys);
            // The line's end x values are read from row 0 of the sorted array, at its first and
            // last column.
            sortedResponse = Util.Sort2D(sortedResponse, 0);

            // The fit uses the recorded xs and ys in their insertion order.
            var regression = new TheilSenRegression(xs, ys);

            // The line joins the predicted y at the two end x values, so it spans only the
            // recorded x range.
            LineItem regLine = new LineItem("", new double[] { sortedResponse[0,0], sortedResponse[0,sortedResponse.GetLength(1) - 1] }, new double[] { regression.predict(sortedResponse[0, 0]), regression.predict(sortedResponse[0, sortedResponse.GetLength(1) - 1]) }, Color.Black, SymbolType.None);
            regLine.Line.Width = 2;
            graphPane.CurveList.Add(regLine);

            // The text is placed at 95% across and 5% down the chart area, right aligned.
            addTextItem("R-squared: " + regression.getRSquared().ToString("0.#####"), .95, .05, CoordType.ChartFraction, Color.Black, 12, false, AlignH.Right, AlignV.Center);

            // Replaces the frame with the bounds of the recorded regression points.
            framePlot(xs.Max(), xs.Min(), ys.Max(), ys.Min());

        }

        protected virtual DashStyle getDashStyle(SimpleDataSet ds) {
            return ds.dashStyle;
        }

        protected virtual SymbolType getSymbolType(SimpleDataSet ds) {
            return ds.symbolType;
        }

        protected virtual CurveItem processDataSet(SimpleDataSet ds, Color lineColor, DashStyle lineStyle = DashStyle.Solid, SymbolType symbolType = SymbolType.None, int alpha = 25) {
            CurveItem lineItem = null;
            PointPairList pairList = new PointPairList();
            for (int i = 0; i < ds.XDataPoints.Length; i++) {
                // Same transform as the framing pass in refreshChart, so points and frame agree.
                var yVal = UseVersionNormalization ? ds.VersionNormalizedYDataPoints[i] : ds.YDataPoints[i];
                pairList.Add(ds.XDataPoints[i], UseLogScale ? Math.Log10(yVal) : yVal);
            }
            // The normalization item is enabled or disabled per set, so after a refresh its state
            // follows the last set drawn.
            if (pairList.Count == 1) {
                useVersionNormalizationItem.Enabled = false;
                lineItem = getOneDataPointCurve(pairList[0].X, pairList[0].Y, ds.label, lineColor);
            } else {
                useVersionNormalizationItem.Enabled = true;
                LineItem line = new LineItem(ds.label, pairList, lineColor, symbolType);
                line.Symbol.IsAntiAlias = true;
                line.Symbol.Border.IsVisible = true;
                line.Symbol.Size = 8;
                line.Symbol.Fill = new Fill(lineColor);
                line.Line.Style = lineStyle;
                line.Line.Width = 2;
                lineItem = line;
            }

            return lineItem;
        }

        private CurveItem getOneDataPointCurve(double x, double y, String label, Color lineColor) {
            if (oneDataPointBehavior == OneDataPointBehavior.ShowBar) {
                // 80 * 255 / 100 in integer arithmetic is 204, so single points are drawn at about
                // 80% alpha.
                int opacity = Math.Max(Math.Min(80 * 255 / 100, 255), 0);
                lineColor = Color.FromArgb(opacity, lineColor);
                BarItem lineItem = new BarItem(label, new double[] { x }, new double[] { y }, lineColor);
                var fill = new Fill(lineColor);
                fill.SecondaryValueGradientColor = Color.Empty;
                lineItem.Bar.Fill = fill;

                return lineItem;
            } else if (oneDataPointBehavior == OneDataPointBehavior.ShowPoint) {
                int opacity = Math.Max(Math.Min(80 * 255 / 100, 255), 0);
                lineColor = Color.FromArgb(opacity, lineColor);
                LineItem lineItem = new LineItem(label, new double[] { x }, new double[] { y }, lineColor, SymbolType.Diamond);
                lineItem.Symbol.Fill = new Fill(lineColor);
                return lineItem;
            }
            // For any other behavior no curve is built and null is returned.
            return null;
        }

        public void clear() {
            chartData.Clear();
            graphPane.CurveList.Clear();
            ClearGraphObjectList();
            // Fresh lists drop every recorded regression point along with the data.
            regressedXs = new List<double>();
            regressedYs = new List<double>();
        }

        public void ClearGraphObjectList() {
            graphPane.GraphObjList.Clear();
            graphElements.Clear();
        }

        public void repaintMe() {
            refreshChart();
            // Rebuilds the curves and then repaints the control.
            Refresh();
        }

        public override void setYLabel(string ylabel) {

            var yval = ylabel;
            if (UseLogScale) {
                // E.g. "Latency" is shown as "log10(Latency)".
                yval = "log10(" + yval + ")";
            }
            base.setYLabel(yval);
            // Stores the unwrapped label afterwards, so a later call from the log toggle wraps the
            // plain name again instead of an already wrapped one.
            yAxisLabel = ylabel;
        }

    }
}
