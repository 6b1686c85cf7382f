/*
 * A ZedGraph chart panel that draws box plots for data entries placed along a numeric x axis, with
 * an optional log scale, outlier marks and mean markers. Callers add entries and then call
 * refreshChart, which clears the pane, rebuilds every graph object and frames the plot to the
 * extents gathered on the way. Besides the per-entry whisker and outlier objects, it draws a grey
 * band from Q3 to Q1 across the valid entries sorted by x, a black median line through them, and,
 * when every mean is a number, red mean diamonds. The log-scale menu item and UseLogScale share
 * one flag, and each entry's BoxPlotItem holds the annotation text returned by getToolTipForIndex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using EnvironmentVariables;
using GuiTemplates;
using GuiTemplates.Coloring;
using ZedGraph;

namespace ChartLib.Elements.BoxPlot
{
    public class SimpleBoxPlotPanel : AQCChartPanel
    {
        /// <summary>
        /// Kept in insertion order, and refreshChart fills plotObjects and the mean arrays in this
        /// same order.
        /// </summary>
        protected List<SimpleBoxPlotDataEntry> chartData = new List<SimpleBoxPlotDataEntry>();
        /// <summary>
        /// Handed to the base panel as extra context menu items, and the log-scale item is added at
        /// the end.
        /// </summary>
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        private bool useLogScale = false;
        protected ToolStripMenuItem useLogScaleItem = new ToolStripMenuItem("Use Log Scale");
        protected double opacity = 1;

        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Runs parallel to chartData, with a null slot for each entry that is not valid.
        /// </summary>
        private BoxPlotItem[] plotObjects = null;
        private bool allowComments = true;
        private bool showOutliers = true;
        private bool showMean = true;

        /// <summary>
        /// Extents start inverted so the first Math.Min or Math.Max takes the first real value, and
        /// refreshChart resets them on every rebuild.
        /// </summary>
        private double maxX = Double.MinValue;
        private double maxY = Double.MinValue;
        private double minX = Double.MaxValue;
        private double minY = Double.MaxValue;

        public SimpleBoxPlotPanel(double opacity = 1, bool allowComments = true) : base(null)
        {
            this.allowComments = allowComments;
            this.opacity = opacity;
            customMenuItems.Add(useLogScaleItem);
        }

        protected override void initGraphPane()
        {
            base.initGraphPane();
            this.graphPane.Title.Text = "";
            this.graphPane.Legend.IsVisible = false;
            this.setFontSize(12);

            // Removing the handler before adding it keeps one subscription even if initGraphPane
            // runs more than once.
            useLogScaleItem.Click -= useLogScaleItem_Click;
            useLogScaleItem.Click += useLogScaleItem_Click;

            toolTip.InitialDelay = 100;
            this.setAllowScrollZooming(true);

            toolTip.ShowAlways = true;
            toolTip.UseAnimation = false;
            toolTip.UseFading = false;
        }

        /// <summary>
        /// The index follows chartData order. The result is empty before the first refresh, when
        /// the index is out of range, and for entries that are not valid.
        /// </summary>
        public string getToolTipForIndex(int index)
        {
            if (plotObjects != null && index >= 0 && index < plotObjects.Length && plotObjects[index] != null)
            {
                return plotObjects[index].Annotation;
            }
            else return "";
        }

        private int maxXAxisLabelLength = 14;

        public int MaxXAxisLabelLength
        {
            get
            {
                return maxXAxisLabelLength;
            }
            set
            {
                this.maxXAxisLabelLength = value;
            }
        }

        /// <summary>
        /// Flips the check mark, copies it into the flag and redraws with the new scale.
        /// </summary>
        private void useLogScaleItem_Click(object sender, EventArgs e)
        {
            this.useLogScaleItem.Checked = !this.useLogScaleItem.Checked;
            this.useLogScale = this.useLogScaleItem.Checked;
            this.refreshChart();
        }

        /// <summary>
        /// Replaces the custom items and puts the log-scale item last. Passing null leaves the list
        /// empty, and that drops the log-scale item as well.
        /// </summary>
        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            customMenuItems.Clear();
            if (items != null)
            {
                customMenuItems.AddRange(items);
                customMenuItems.Add(this.useLogScaleItem);
            }
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            return customMenuItems;
        }

        public bool ShowOutliers
        {
            get { return showOutliers; }
            // Changing the value redraws the chart immediately.
            set
            {
                showOutliers = value;
                this.refreshChart();
            }
        }

        public bool ShowMean
        {
            get { return showMean; }
            set
            {
                showMean = value;
                this.refreshChart();
            }
        }

        /// <summary>
        /// Adding an entry does not redraw, so refreshChart must be called afterwards.
        /// </summary>
        public void addChartData(SimpleBoxPlotDataEntry entry)
        {
            this.chartData.Add(entry);
        }

        public void clear()
        {
            this.chartData.Clear();
        }

        public override void refreshChart()
        {
            this.graphPane.CurveList.Clear();
            this.graphPane.GraphObjList.Clear();

            maxX = Double.MinValue;
            maxY = Double.MinValue;
            minX = Double.MaxValue;
            minY = Double.MaxValue;

            int i = 0;
            ColorGenerator colorGenerator = new ColorGenerator();
            var colors = colorGenerator.getColors(chartData.Count, 255);

            // These three arrays cover every entry, valid or not, whereas the band and the median
            // line below use only the sorted valid entries.
            plotObjects = new BoxPlotItem[chartData.Count];
            double[] means_x = new double[chartData.Count];
            double[] means_y = new double[chartData.Count];
            bool showMeans = this.showMean;

            // Only valid entries, sorted by x, feed the band, the median line and cnt.
            var sortedList = chartData.Where(x => x.IsValid).OrderBy(x => x.x).ToList();
            int cnt = sortedList.Count();
            var xValues = sortedList.Select(x => x.x).ToList();
            // This is the full x span, and a hundredth of it becomes the whisker cap width, so x
            // from 1 to 11 gives caps 0.1 wide.
            double avgWidth = xValues.Count > 0 ? xValues.Max() - xValues.Min() : 0;

            foreach (var entry in chartData)
            {
                plotObjects[i] = this.processDataSet(entry, avgWidth / 100);
                means_x[i] = entry.x;
                means_y[i] = entry.Mean(this.useLogScale);
                // A single NaN mean turns the mean diamonds off for every entry.
                showMeans = showMeans && !Double.IsNaN(means_y[i]);
                i++;
            }

            // The first cnt points walk forward along Q3 and the last cnt walk back along Q1,
            // which outlines a closed band, so x values 1, 2, 3 give curve_x 1, 2, 3, 3, 2, 1.
            double[] curve_x = new double[2 * cnt];
            double[] curve_y = new double[2 * cnt];

            double[] curve_m = new double[cnt];
            for (int j = 0; j < cnt; j++)
            {
                curve_x[j] = sortedList[j].x;
                minX = Math.Min(curve_x[j], minX);
                maxX = Math.Max(curve_x[j], maxX);
                curve_y[j] = sortedList[j].Q3(UseLogScale);

                // The y extents take Q1 and Q3 here, and processDataSet has already widened them
                // with the whisker ends.
                minY = Math.Min(sortedList[j].Q1(UseLogScale), minY);
                maxY = Math.Max(sortedList[j].Q3(UseLogScale), maxY);
                curve_m[j] = sortedList[j].Median(UseLogScale);
            }
            for (int j = cnt - 1; j >= 0; j--)
            {
                // Slot cnt gets the last sorted entry and slot 2*cnt-1 gets the first, which
                // reverses the order.
                curve_x[cnt + j] = sortedList[cnt - 1 - j].x;
                curve_y[cnt + j] = sortedList[cnt - 1 - j].Q1(UseLogScale);
            }

            // The band is drawn behind the grid so it stays under the whiskers and curves.
            var polyObj = addPolynom(curve_x, curve_y, CoordType.AxisXYScale, TemplateColors.BGS_GREY, TemplateColors.BGS_GREY, DashStyle.Solid);
            polyObj.ZOrder = ZOrder.F_BehindGrid;

            // Only the forward half of curve_x goes to the median line, one x for each median.
            var line2 = graphPane.AddCurve("", curve_x.Take(cnt).ToArray(), curve_m, Color.Black, SymbolType.None);
            line2.Line.IsVisible = true;
            line2.Line.Style = System.Drawing.Drawing2D.DashStyle.Solid;
            line2.Line.Width = 1;
            if (showMeans)
            {
                var line3 = graphPane.AddCurve("", means_x, means_y, TemplateColors.BGS_RED, SymbolType.Diamond);
                line3.Symbol.Size = 7.2f;
                line3.Line.IsVisible = false;
            }

            // In log mode the y title becomes "Log10 (label)". An empty yAxisLabel leaves the
            // current title unchanged.
            if (this.useLogScale && !string.IsNullOrEmpty(this.yAxisLabel))
                this.graphPane.YAxis.Title.Text = "Log10 (" + yAxisLabel + ")";
            else if (!string.IsNullOrEmpty(this.yAxisLabel))
                this.graphPane.YAxis.Title.Text = yAxisLabel;

            this.framePlot(maxX, minX, maxY, minY);
        }

        public ZedGraphControl getGraphControl()
        {
            return this.graphControl;
        }

        /// <summary>
        /// Unlike ShowOutliers and ShowMean, setting this value only syncs the menu check and does
        /// not redraw.
        /// </summary>
        public bool UseLogScale
        {
            get { return this.useLogScale; }
            set
            {
                this.useLogScale = value;
                this.useLogScaleItem.Checked = value;
            }
        }

        public bool ShowTrendLine { get; set; }

        public String Title
        {
            get { return graphPane.Title.Text; }
            set { graphPane.Title.Text = value; }
        }

        /// <summary>
        /// Adds the graph objects for one valid entry and returns them as a BoxPlotItem, or null
        /// for an invalid entry. width is the total cap width, centred on the entry's x.
        /// </summary>
        internal BoxPlotItem processDataSet(SimpleBoxPlotDataEntry entry, double width)
        {
            if (entry.IsValid)
            {
                double xPos = entry.x;
                this.minX = Math.Min(minX, xPos);
                this.maxX = Math.Max(maxX, xPos);


                double upperWhiskers = entry.getUpperWhiskers(this.UseLogScale);
                double lowerWhiskers = entry.getLowerWhiskers(this.UseLogScale);

                // NaN or infinite whisker values are skipped so they cannot stretch the plot
                // frame.
                maxY = !(double.IsNaN(upperWhiskers) || double.IsInfinity(upperWhiskers)) ? Math.Max(maxY, upperWhiskers) : maxY;
                minY = !(double.IsNaN(lowerWhiskers) || double.IsInfinity(lowerWhiskers)) ? Math.Min(minY, lowerWhiskers) : minY;

                // The median segment and the 0.8-wide box are created hidden, but they are still
                // added to the pane and kept in the BoxPlotItem.
                LineObj line = new LineObj(entry.BoxBorderColor, xPos, entry.Median(this.UseLogScale), xPos + 0.8, entry.Median(this.UseLogScale));
                line.Line.Width = 2;
                line.IsClippedToChartRect = true;
                line.ZOrder = ZOrder.E_BehindCurves;
                line.IsVisible = false;
                this.graphPane.GraphObjList.Add(line);

                // The box is anchored at Q3 and measures Q3 - Q1 high, so Q1 10 and Q3 25 give a
                // box from 25 down to 10.
                BoxObj box = new BoxObj(xPos, entry.Q3(this.UseLogScale), 0.8, entry.Q3(this.UseLogScale) - entry.Q1(this.UseLogScale), entry.BoxBorderColor, entry.BoxFillColor);
                box.IsClippedToChartRect = true;
                box.ZOrder = ZOrder.E_BehindCurves;
                box.IsVisible = false;

                this.graphPane.GraphObjList.Add(box);

                // Dashed vertical line from the lower to the upper whisker, placed behind the
                // grid.
                LineObj verticalWhisker = new LineObj(xPos, entry.getLowerWhiskers(this.UseLogScale), xPos, entry.getUpperWhiskers(this.UseLogScale));
                verticalWhisker.Line.Style = DashStyle.Dash;
                verticalWhisker.IsClippedToChartRect = true;
                verticalWhisker.ZOrder = ZOrder.F_BehindGrid;
                this.graphPane.GraphObjList.Add(verticalWhisker);

                // Half the width on each side centres the cap on xPos, so a width of 0.1 spans
                // xPos ± 0.05.
                LineObj lowerWhisker = new LineObj(xPos - 0.5 * width, entry.getLowerWhiskers(this.UseLogScale), xPos + 0.5 * width, entry.getLowerWhiskers(this.UseLogScale));
                lowerWhisker.IsClippedToChartRect = true;
                lowerWhisker.ZOrder = ZOrder.E_BehindCurves;
                this.graphPane.GraphObjList.Add(lowerWhisker);

                LineObj upperWhisker = new LineObj(xPos - 0.5 * width, entry.getUpperWhiskers(this.UseLogScale), xPos + 0.5 * width, entry.getUpperWhiskers(this.UseLogScale));
                upperWhisker.IsClippedToChartRect = true;
                upperWhisker.ZOrder = ZOrder.E_BehindCurves;
                this.graphPane.GraphObjList.Add(upperWhisker);

                // Outliers from both ends are drawn as "o" text at the entry's x.
                if (showOutliers)
                {
                    addExtremeValues(entry.getMaxValues(this.UseLogScale), xPos);
                    addExtremeValues(entry.getMinValues(this.UseLogScale), xPos);
                }
                BoxPlotItem item = new BoxPlotItem(box, line, verticalWhisker, lowerWhisker, upperWhisker, entry.Label, entry.Comment);
                // The four statistics are appended, one per line after the first, to the
                // annotation the item already has, and getToolTipForIndex returns the result.
                item.Annotation += "Q1: \t" + EnvironmentVariables.Util.autoDoubleToString(entry.Q1(this.UseLogScale));
                item.Annotation += "\nMedian:\t" + EnvironmentVariables.Util.autoDoubleToString(entry.Median(this.UseLogScale));
                item.Annotation += "\nQ3: \t" + EnvironmentVariables.Util.autoDoubleToString(entry.Q3(this.UseLogScale));
                item.Annotation += "\nMean: \t" + EnvironmentVariables.Util.autoDoubleToString(entry.Mean(this.UseLogScale));
                return item;
            }
            else return null;
        }

        private void addExtremeValues(double[] values, double x)
        {
            // A null or empty array adds nothing.
            if (values != null && values.Length > 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    var outlier = new TextObj("o", x, values[i]);
                    outlier.ZOrder = ZOrder.E_BehindCurves;
                    outlier.IsClippedToChartRect = true;
                    outlier.FontSpec.Family = "Courier New";
                    outlier.FontSpec.Border.IsVisible = false;
                    outlier.FontSpec.Fill.IsVisible = false;
                    this.graphPane.GraphObjList.Add(outlier);
                }
            }
        }
    }
}
