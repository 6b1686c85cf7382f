/*
 * Draws a list of DataSet objects as ZedGraph bars on a text X axis and keeps the pane in step
 * with that list. Callers add data through addData, which appends to chartData and calls
 * refreshChart. refreshChart rebuilds the curves from chartData, hands each visible set to
 * processDataSet and then adds value annotations. The context menu's Relative, Annotate Data and
 * Save Chart Data items change the bar type, toggle annotations or export chartData as
 * tab-separated text. Bar colors come from a ColorGenerator unless a set carries its own color, or
 * from a value-based gradient once setColorCoding has been given matching arrays.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ZedGraph;
using System.IO;
using EnvironmentVariables;
using GuiTemplates;

using GuiTemplates.Coloring;
using System.Drawing.Drawing2D;

namespace ChartLib.Elements
{
    public class BarChartPanel : GenericTELVOTROChartPanel
    {

        public bool AllowRelative { get; set; }
        /// <summary>
        /// Source for every redraw: refreshChart clears the pane and redraws only what this list
        /// holds, and exportChartData writes it out.
        /// </summary>
        protected List<DataSet> chartData = new List<DataSet>();
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        private ToolStripMenuItem usePercentage = null;
        private ColorGenerator colorGenerator = new ColorGenerator();
        /// <summary>
        /// Set together by setColorCoding, with one more color than boundaries; while
        /// gradientColors is null, processDataSet gives each data set one solid fill.
        /// </summary>
        private Color[] gradientColors = null;
        private double[] gradientBoundaries = null;
        protected double opacity = 1.0;
        /// <summary>
        /// Number of trailing characters kept when AutoTrimXLabel shortens an X label.
        /// </summary>
        private int maxXLabelLength = 8;
        private ToolStripMenuItem annotateData = new ToolStripMenuItem("Annotate Data");
        private ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
        private bool annotationManuallyChecked = false;
        /// <summary>
        /// Y title without the "Relative " prefix, re-read from yAxisLabel on every
        /// setBarChartSettings call.
        /// </summary>
        private string originalYAxis = "";
        public BarChartPanel(double opacity = 1.0, BarType barType = BarType.SortedOverlay, Color[] gradientColors = null, double[] gradientBoundaries = null, bool allowRelative = true, string chartKeyName = null) : base(chartKeyName)
        {
            this.BarSettings.Type = barType;
            // usePercentage is created in initGraphPane, which must have run by this point or this
            // line throws; a Stack type starts with Relative checked.
            usePercentage.Checked = this.BarSettings.Type == BarType.Stack;
            setColorCoding(gradientColors, gradientBoundaries);
            setBarChartSettings();
            this.opacity = opacity;
            this.AllowRelative = allowRelative;
            this.AutoTrimXLabel = true;
        }
        public int MaxXLabelLength
        {
            set
            {
                // At least 1 is stored, but a value of 0 or less also turns trimming off, so 0
                // disables trimming rather than trimming to one character.
                maxXLabelLength = Math.Max(1, value);
                AutoTrimXLabel = value > 0;
            }
        }
        public double Opacity
        {
            get
            {
                return opacity;
            }
            // Only fills built later are affected: processDataSet reads this on the next refresh,
            // while gradient colors keep the alpha computed in setColorCoding.
            set
            {
                opacity = value;
            }
        }
        public ColorGenerator ColorGenerator
        {
            // Asked on each refreshChart for one color per data set.
            set
            {
                colorGenerator = value;
            }
        }
        public void refreshMe()
        {
            refreshChart();
        }
        public void setColorCoding(Color[] gradientColors, double[] gradientBoundaries)
        {
            // Arrays that are null or don't fit are ignored and earlier settings stay. Example:
            // boundaries {10, 20} need three colors, for below 10, below 20 and the rest.
            if (gradientColors != null && gradientBoundaries != null && gradientColors.Length == gradientBoundaries.Length + 1)
            {
                // The caller's array is sorted in place and kept by reference, so later changes to
                // it by the caller reach this panel.
                Array.Sort<double>(gradientBoundaries);
                this.gradientColors = new Color[gradientColors.Length];
                // Opacity becomes an alpha clamped to 0..255, e.g. 0.5 gives 127; the alpha of the
                // given colors is replaced.
                int alpha = Math.Max(Math.Min((int)(255.0 * opacity), 255), 0);
                for (int i = 0; i < gradientColors.Length; i++)
                {
                    this.gradientColors[i] = Color.FromArgb(alpha, gradientColors[i].R, gradientColors[i].G, gradientColors[i].B);
                }
                this.gradientBoundaries = gradientBoundaries;
            }
        }
        protected override void initGraphPane()
        {
            base.initGraphPane();
            // A text axis places bars by position and shows XAxis.Scale.TextLabels under them,
            // which processDataSet fills.
            graphPane.XAxis.Type = AxisType.Text;
            graphPane.Legend.IsVisible = true;
            // The constructor and setBarChartSettings read this item's Checked state, so it has to
            // exist before they run.
            usePercentage = new ToolStripMenuItem("Relative");
            usePercentage.Click += usePercentage_Click;
            Resize += BarChartPanel_Resize;
        }

        private void BarChartPanel_Resize(object sender, EventArgs e)
        {
            // Recomputes the axes whenever the panel is resized.
            resetAxis(false);
        }

        private void usePercentage_Click(object sender, EventArgs e)
        {
            setUsePercentage(!usePercentage.Checked);
            refreshChart();
        }

        private void AnnotateData_Click(object sender, EventArgs e)
        {
            annotateData.Checked = !annotateData.Checked;
            annotationManuallyChecked = true;
            refreshChart();
        }

        public void setUsePercentage(bool usePercentageValue = true)
        {
            usePercentage.Checked = usePercentageValue;
            // Applies the state to the bar type and Y title only; nothing is redrawn here, so
            // callers outside the menu call refreshMe afterwards.
            setBarChartSettings();
        }
        private void setBarChartSettings()
        {
            originalYAxis = yAxisLabel ?? "";
            // Relative mode switches between stacked and sorted-overlay bars; a Cluster type is
            // kept as is and loses the Relative menu item instead.
            if (this.BarSettings.Type != BarType.Cluster)
            {
                if (usePercentage.Checked)
                {
                    this.BarSettings.Type = BarType.Stack;
                    // Because originalYAxis is re-read from yAxisLabel, toggling Relative
                    // repeatedly does not stack prefixes as long as yAxisLabel holds the plain
                    // title.
                    this.graphPane.YAxis.Title.Text = "Relative " + originalYAxis;
                }
                else {
                    this.BarSettings.Type = BarType.SortedOverlay;
                    this.graphPane.YAxis.Title.Text = originalYAxis;
                }
                this.resetAxis(false);
            }
            else
            {
                this.AllowRelative = false;
            }
        }

        public ZedGraphControl getGraphControl()
        {
            return this.graphControl;
        }

        protected virtual void refreshChart()
        {
            // Called from a worker thread, the call is re-run on the UI thread and this call
            // returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(this.refreshChart));
                return;
            }
            // Curves and bar labels are rebuilt from chartData on each call, so repeated refreshes
            // don't duplicate bars.
            graphPane.CurveList.Clear();
            graphPane.GraphObjList.RemoveAll(o => o is BarLabel);
            int i = 0;
            // One color per data set, hidden ones included; i advances for hidden sets too, so a
            // set keeps its color when another set is hidden.
            Color[] colors = colorGenerator.getColors(this.chartData.Count, 255);
            foreach (DataSet d in chartData)
            {
                processDataSet(d, d.userColor.HasValue ? d.userColor.Value : colors[i], d.dashStyle);
                ++i;
            }
            createBarLabels();
            // Pulls the Y minimum down to 0 when it lies above, so bars of positive values rise
            // from zero.
            this.graphPane.YAxis.Scale.Min = Math.Min(0, this.graphPane.YAxis.Scale.Min);
            this.Invalidate();
            this.Refresh();
        }
        protected virtual void processDataSet(DataSet d, Color barFillColor, DashStyle lineStyle = DashStyle.Solid)
        {
            // Hidden sets add no bar, no label and no X labels.
            if (!d.visible)
            {
                return;
            }
            double[] y = d.barPlotYValues;
            string[] l = d.barPlotXValues;
            string[] barLabels = d.pointLabels;
            if (AutoTrimXLabel)
            {
                l = (string[])l.Clone();
                for (int i = 0; i < l.Length; i++)
                {
                    if (l[i].Length > this.maxXLabelLength)
                    {
                        // Keeps the end of long labels, e.g. with length 8 "chromosome_12" becomes
                        // "...osome_12"; only a copy of the data set's array is changed.
                        l[i] = "..." + l[i].Substring(l[i].Length - this.maxXLabelLength);
                    }
                }
            }
            // The set's label is the legend entry, an empty string when it is null; no x values
            // are given because the text axis positions the bars.
            BarItem bi = graphPane.AddBar(d.label == null ? "" : d.label, null, y, barFillColor);
            // AxisChange runs before labels are placed so the MinorStep used for their offset fits
            // the new data.
            this.graphControl.AxisChange();
            if (showBarLabels)
            {
                // Labels are drawn only when there is exactly one per value; otherwise this set
                // shows none.
                if (barLabels != null && barLabels.Length == y.Length)
                {
                    for (int i = 0; i < y.Length; i++)
                    {
                        // Each label sits a third of the Y axis minor step above the top of its
                        // bar.
                        double offset = this.getGraphPane().YAxis.Scale.MinorStep / 3.0;
                        TextObj text = new BarLabel(barLabels[i], bi.Points[i].X, bi.Points[i].Y + offset);
                        text.FontSpec.Border.IsVisible = false;
                        this.getGraphPane().GraphObjList.Add(text);
                    }
                }
            }
            double[] gradientIndex = new double[y.Length];
            if (gradientColors != null)
            {
                for (int i = 0; i < y.Length; i++)
                {
                    bi[i].ColorValue = 1.0;
                    // Scanning from the highest boundary down, the last match is the lowest
                    // boundary above the value, so ColorValue becomes that boundary's index over
                    // the boundary count, or stays 1.0 when none is above. Example with boundaries
                    // {10, 20}: 5 gives 0, 15 gives 0.5 and 25 gives 1.0.
                    for (int j = gradientBoundaries.Length - 1; j >= 0; j--)
                        if (y[i] < gradientBoundaries[j])
                        {
                            bi[i].ColorValue = j / (float)gradientBoundaries.Length;
                        }

                    gradientIndex[i] = bi[i].ColorValue;
                }
                // The gradient fill derives each bar's color from the ColorValue set above.
                Fill f = new Fill(gradientColors);
                f.Type = FillType.GradientByColorValue;
                f.SecondaryValueGradientColor = Color.Empty;
                bi.Bar.Fill = f;
            }
            else
            {
                // Solid fill with the opacity alpha; sets without fillArea get a third of it, e.g.
                // opacity 1.0 gives 255 and then 85.
                int alpha = Math.Max(Math.Min((int)(255.0 * opacity), 255), 0);
                if (!d.fillArea)
                {
                    alpha /= 3;
                }
                Fill f = new Fill(Color.FromArgb(alpha, bi.Color));
                f.SecondaryValueGradientColor = Color.Empty;
                bi.Bar.Fill = f;
            }
            bi.Bar.Border.Style = lineStyle;
            bi.Bar.Border.Width = d.lineWidth;
            // A width of 0 or less hides the border.
            bi.Bar.Border.IsVisible = d.lineWidth > 0;
            // The axis holds a single label array, so with several data sets the last visible one
            // decides the X labels.
            graphPane.XAxis.Scale.TextLabels = l;
        }

        private void createBarLabels()
        {
            // Only earlier value annotations are removed here; refreshChart removes the bar labels.
            this.graphPane.GraphObjList.RemoveAll(o => o is BarAnnotation);
            if (annotateData.Checked)
            {

                // The tallest value over all bars, never below 0, sets the gap between a bar top
                // and its annotation: 5% of it, e.g. 2.0 when the tallest bar is 40.
                double maxHeight = 0.0;
                double numBarItems = 0.0;
                foreach (CurveItem c in graphPane.CurveList)
                {
                    if (c is BarItem)
                    {
                        BarItem bi = (BarItem)c;
                        for (int j = 0; j < bi.Points.Count; j++)
                        {
                            maxHeight = Math.Max(bi.Points[j].Y, maxHeight);
                        }
                        ++numBarItems;
                    }
                }
                double yMargin = maxHeight * 0.05;

                double nBarIndex = 0;
                // Recomputes ZedGraph's cluster width for the current pane before bar positions
                // are worked out below.
                BarSettings.CalcClusterScaleWidth();
                double minBarGap = BarSettings.MinBarGap;
                double clusterScaleWidth = BarSettings.ClusterScaleWidth;
                ValueHandler valueHandler = new ValueHandler(this.graphPane, true);
                foreach (CurveItem c in graphPane.CurveList)
                {
                    if (c is BarItem)
                    {
                        BarItem bi = (BarItem)c;
                        for (int j = 0; j < bi.Points.Count; j++)
                        {
                            PointPair p = bi.Points[j];
                            double xCen = p.X;
                            // Clustered bars stand side by side, so this bar's center comes from
                            // its position among the BarItems (nBarIndex); other types center the
                            // text on the point's X.
                            if (BarSettings.Type == BarType.Cluster)
                            {
                                xCen = valueHandler.BarCenterValue(bi, bi.GetBarWidth(this.graphPane), j, xCen, (int)nBarIndex);
                            }
                            // The text is the value rounded to one decimal, e.g. 12.34 shows as
                            // 12.3, centered just above the bar.
                            BarAnnotation t = new BarAnnotation(Math.Round(p.Y, 1).ToString(), xCen, p.Y + yMargin);
                            t.FontSpec.Border.IsVisible = false;
                            this.graphPane.GraphObjList.Add(t);
                        }
                        ++nBarIndex;
                    }
                }
            }
        }
        public bool AutoTrimXLabel { get; set; }
        public void clearCustomMenuStripItems()
        {
            this.customMenuItems.Clear();
        }
        /// <summary>
        /// Appends to the items already held; call clearCustomMenuStripItems first to replace them.
        /// </summary>
        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            if(items != null)
            {
                this.customMenuItems.AddRange(items);
            }
        }
        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            List<ToolStripItem> items = new List<ToolStripItem>();
            items.Add(saveChartData);
            // Removing before adding keeps exactly one handler on each item even when this method
            // runs more than once.
            saveChartData.Click -= saveChartData_Click;
            saveChartData.Click += saveChartData_Click;
            annotateData.Click -= AnnotateData_Click;
            annotateData.Click += AnnotateData_Click;
            if (AllowRelative)
            {
                // Brings the check mark in line with the current bar type, which may have been
                // changed since; other types leave it as it is.
                if (BarSettings.Type == BarType.SortedOverlay || BarSettings.Type == BarType.Stack)
                {
                    usePercentage.Checked = BarSettings.Type == BarType.Stack;
                }
                items.Add(usePercentage);
            }
            items.Add(annotateData);
            items.AddRange(customMenuItems);
            return items;
        }

        private void saveChartData_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = SmartFileDialog.getSaveFileDialog("BarChartData");
            // The file is plain tab-separated text given an .xls extension, in the layout
            // exportChartData writes.
            sfd.Filter = "Tab separated xls File (*.xls)|*.xls";
            sfd.FileName = FileUtil.toValidFileName(getTitle()) + ".xls";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                exportChartData(sfd.FileName);
            }
            sfd.Dispose();
        }
        public void exportChartData(string dest)
        {
            if(chartData != null)
            {
                StreamWriter w = new StreamWriter(dest);
                // Rows follow the longest data set: sets with 3 and 2 bars give 3 rows, and the
                // second set's cell in row 3 is empty.
                int max = 0;
                string header = "XLabel";
                foreach(DataSet d in this.chartData)
                {
                    max = Math.Max(d.barPlotXValues.Length, max);
                    header += "\t" + d.label;
                }
                w.WriteLine(header);
                for (int i = 0; i < max; ++i)
                {
                    string xLabel = null;
                    string yLabels = "";
                    foreach(DataSet d in this.chartData)
                    {
                        string yy = "";
                        if(i < d.barPlotXValues.Length)
                        {
                            // A row's X label comes from the first data set long enough to have
                            // that index.
                            if(xLabel == null)
                            xLabel = d.barPlotXValues[i];
                            // Y values are read at the same index as the X labels, so each set
                            // needs at least as many Y values as X labels; numbers are written in
                            // the current culture's format.
                            yy = d.barPlotYValues[i].ToString();
                        }
                        yLabels += "\t" + yy;
                    }
                    w.WriteLine(xLabel + yLabels);
                }
                w.Close();
            }
        }
        /// <summary>
        /// Appends and redraws the whole chart from chartData.
        /// </summary>
        public void addData(IEnumerable<DataSet> data)
        {
            this.chartData.AddRange(data);
            this.refreshChart();
        }

        public void addData(DataSet data)
        {
            this.chartData.Add(data);
            this.refreshChart();
        }
        public BarSettings BarSettings { get { return this.graphPane.BarSettings; } }
        public void clear()
        {
            // Removes the data and every graph object on the pane, bar labels and annotations
            // included.
            this.chartData.Clear();
            if (this.graphPane != null)
            {
                this.graphPane.CurveList.Clear();
                this.graphPane.GraphObjList.Clear();
            }
            this.Refresh();
        }
        /// <summary>
        /// Separate subclasses let refreshChart and createBarLabels remove their own text objects
        /// by type without touching others on the pane.
        /// </summary>
        internal class BarLabel : TextObj
        {
            public BarLabel(string text, double x, double y) : base(text, x, y)
            {
            }
        }
        private class BarAnnotation : TextObj
        {
            /// <summary>
            /// Placed in axis scale coordinates and centered on the point, so the annotation
            /// follows the axis.
            /// </summary>
            public BarAnnotation(string text, double x, double y) : base(text, x, y, CoordType.AxisXYScale, AlignH.Center, AlignV.Center)
            {
            }
        }
        /// <summary>
        /// Read in processDataSet, so a change shows only after the next refresh.
        /// </summary>
        public bool showBarLabels { get; set; }
    }
}
