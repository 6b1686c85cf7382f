/*
 * Plots log2 fold change against -log10 p-value, splitting points into a red candidate curve and a
 * grey remainder by two thresholds that are drawn as dashed lines. Hovering near a threshold line
 * shows the overlaid SelectionPanel. Dragging it fires SelectionChanged, which converts pixels
 * back to a threshold, saves both thresholds to Settings, raises FilterChanged and rebuilds the
 * plot through setData from the stored arrays. The menu's reset and annotate items rebuild the
 * plot the same way, and the label arrays kept by setData feed the hover headers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TELVOTROStatistics.Stats;
using ChartLib.Properties;
using GuiTemplates;
using GuiTemplates.Coloring;
using ZedGraph;


namespace ChartLib.Elements
{
    public class VolcanoPlotPanel : GenericTELVOTROChartPanel
    {
        /// <summary>
        /// Starts from the thresholds saved by saveThresholds; the chained constructor overwrites
        /// the 1.5 and 0.01 initializers.
        /// </summary>
        public VolcanoPlotPanel() : this(Settings.Default.VolcanoFoldChange, Settings.Default.VolcanoPValue) { }

        private double log2RatioThreshold = 1.5;
        private double pValueThreshold = 0.01;
        
        /// <summary>
        /// Hidden overlay that appears over the plot area when the mouse nears a threshold line and
        /// lets the user drag that threshold.
        /// </summary>
        private SelectionPanel selectionPanel = new SelectionPanel();
        private ToolStripItem resetThresholdsItem = new ToolStripMenuItem("Reset Thresholds");
        private ToolStripMenuItem annotateCandidates = new ToolStripMenuItem("Annotate Candidates");

        /// <summary>
        /// Added through AddCustomMenuItem and listed after the two built-in items.
        /// </summary>
        private List<ToolStripItem> customToolStripItems = new List<ToolStripItem>();

        /// <summary>
        /// Raised only after a drag changes a threshold; a reset or setFilter does not raise it.
        /// </summary>
        public SlimEventHandler FilterChanged = new SlimEventHandler();

        /// <summary>
        /// Last inputs to setData, kept so the menu and drag handlers can redraw with new
        /// thresholds.
        /// </summary>
        private double[] log2Ratios;
        private double[] pValues;
        private string[] labels;
        private LineItem candidates = null;
        private LineItem other = null;
        /// <summary>
        /// Parallel to the points of the candidates and other curves, so a hovered point index maps
        /// straight to its label.
        /// </summary>
        private string[] candidatesLabels = null;
        private string[] otherLabels = null;

        public VolcanoPlotPanel(double log2RatioThreshold, double pValueThreshold, bool annotateCandidates = true)
        {
            this.log2RatioThreshold = log2RatioThreshold;
            this.pValueThreshold = pValueThreshold;
            this.annotateCandidates.Checked = annotateCandidates;

            selectionPanel.Visible = false;
            selectionPanel.Dock = DockStyle.Fill;

            graphControl.MouseMove += LineChartPanel_MouseMove;
            resetThresholdsItem.Click += resetThresholdsItem_Click;
            this.annotateCandidates.Click += AnnotateCandidates_Click;

            Controls.Add(selectionPanel);
            selectionPanel.BringToFront();
            // Removing the handler before adding it keeps it from being attached twice.
            selectionPanel.SelectionChanged -= selectionPanel_SelectionChanged;
            selectionPanel.SelectionChanged += selectionPanel_SelectionChanged;

            Resize += VolcanoPlotPanel_Resize;

            setXLabel("Log2 Fold Change");
            setYLabel("-Log10 Pvalue");

            setTitle("");
            showPointValues(true);
        }

        private void AnnotateCandidates_Click(object sender, EventArgs e)
        {
            annotateCandidates.Checked = !annotateCandidates.Checked;
            // Rebuilds the plot from the last data, if setData has been called before.
            if (log2Ratios != null && pValues != null)
                setData(log2Ratios, pValues, labels);
        }

        public void clear()
        {
            graphControl.MouseMove -= LineChartPanel_MouseMove;
            resetThresholdsItem.Click -= resetThresholdsItem_Click;
            selectionPanel.SelectionChanged -= selectionPanel_SelectionChanged;
            Resize -= VolcanoPlotPanel_Resize;
            FilterChanged.Clear();
        }

        /// <summary>
        /// A null value becomes 0. Nothing is redrawn or saved here, so the new thresholds show
        /// only on the next setData.
        /// </summary>
        public void setFilter(double? pvalue, double? foldChange)
        {
            pValueThreshold = pvalue == null ? 0 : pvalue.Value;
            log2RatioThreshold = foldChange == null ? 0 : foldChange.Value;
        }

        /// <summary>
        /// Bounds the selection panel to the plotted area in pixels, using the X and Y2 axis
        /// scales. Screen y grows downward, so the top edge comes from the maximum scale value.
        /// </summary>
        private void VolcanoPlotPanel_Resize(object sender, EventArgs e)
        {
            PointF min = graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
            PointF max =  graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);

            selectionPanel.setBoundries(
                (int) min.X,
                (int) max.Y - 1,
                (int)max.X,
                (int) min.Y - 1);
        }

        /// <summary>
        /// pValues must be at least as long as log2Ratios. Labels are used only when their count
        /// equals the ratio count; otherwise no annotations or hover labels are produced.
        /// </summary>
        public void setData(double[] log2Ratios, double[] pValues, string[] labels = null)
        {
            this.log2Ratios = log2Ratios;
            this.pValues = pValues;
            this.labels = labels;


            List<double> allNotAffectedXValues = new List<double>();
            List<double> allNotAffectedYValues = new List<double>();

            List<double> candidatesXValues = new List<double>();
            List<double> candidatesYValues = new List<double>();

            graphPane.CurveList.Clear();
            graphPane.GraphObjList.Clear();

            bool useLabels = false;

            // Largest absolute ratio, starting at 0; it sets a symmetric x zoom, e.g. a maximum of
            // 4 gives -4.4 to 4.4.
            double maxLogValue = 0;

            if (labels != null && labels.Length == log2Ratios.Length)
                useLabels = true;

            List<string> otherLabels = new List<string>();
            List<string> candidatesLabels = new List<string>();

            for (int i = 0; i < log2Ratios.Length; i++)
            {
                double Log2Ratio = log2Ratios[i];
                double PValue = pValues[i];
                // A p-value of 0 gives positive infinity here.
                double log = -Math.Log10(PValue);

                maxLogValue = Math.Max(maxLogValue, Math.Abs(Log2Ratio));

                // A candidate needs a ratio that is not between the negative and positive
                // threshold and a p-value at most pValueThreshold. With 1.5 and 0.01, ratio 2 with
                // p 0.001 is a candidate at y=3, while ratio 2 with p 0.02 is not.
                if (!((Log2Ratio).between(-log2RatioThreshold, log2RatioThreshold) || PValue > pValueThreshold))
                {
                    candidatesXValues.Add(Log2Ratio);
                    candidatesYValues.Add(log);

                    if (useLabels)
                        candidatesLabels.Add(labels[i]);
                }
                else
                {
                    allNotAffectedXValues.Add(Log2Ratio);
                    allNotAffectedYValues.Add(log);

                    if (useLabels)
                        otherLabels.Add(labels[i]);
                }
            }

            // Runs only when labels are in use and Annotate Candidates is checked; the leading
            // spaces push each text off its marker.
            for (int i = 0; i < candidatesXValues.Count && useLabels && this.annotateCandidates.Checked; i++)
            {
                addTextItem("  " + candidatesLabels[i], candidatesXValues[i], candidatesYValues[i], CoordType.AxisXYScale, Color.Black, 9, false);
            }


            this.otherLabels = otherLabels.ToArray();
            this.candidatesLabels = candidatesLabels.ToArray();

            candidates = graphPane.AddCurve("Candidates", candidatesXValues.ToArray(), candidatesYValues.ToArray(), Color.FromArgb(150, TemplateColors.TELVOTRO_RED), SymbolType.Circle);
            other = graphPane.AddCurve("Non-Candidates", allNotAffectedXValues.ToArray(), allNotAffectedYValues.ToArray(), Color.FromArgb(100, Color.Gray), SymbolType.Circle);

            candidates.Line.IsVisible = false;
            other.Line.IsVisible = false;

            // Fill takes the border colour so each point is a solid dot, with candidates at alpha
            // 150 and the rest at alpha 100.
            candidates.Symbol.Fill.Color = candidates.Symbol.Border.Color;
            other.Symbol.Fill.Color = other.Symbol.Border.Color;

            candidates.Symbol.Fill.IsVisible = true;
            other.Symbol.Fill.IsVisible = true;

            candidates.Symbol.Fill.Type = FillType.Solid;
            other.Symbol.Fill.Type = FillType.Solid;


            // Vertical dashed lines at minus and plus the fold threshold, spanning the chart
            // height as a fraction from 0 to 1.
            addLineItem(
                    -log2RatioThreshold, 0,
                    -log2RatioThreshold, 1,
                    CoordType.XScaleYChartFraction,
                    Color.LightGray,
                    DashStyle.Dash,
                    DataSet.DEFAULT_LINESTRENGHT);

            addLineItem(
                log2RatioThreshold, 0,
                log2RatioThreshold, 1,
                CoordType.XScaleYChartFraction,
                Color.LightGray,
                DashStyle.Dash,
                DataSet.DEFAULT_LINESTRENGHT);

            // Horizontal dashed line at -log10 of the p threshold across the chart width, e.g.
            // 0.01 gives 2.
            addLineItem(
                0, -Math.Log10(pValueThreshold),
                1, -Math.Log10(pValueThreshold),
                CoordType.XChartFractionYScale,
                Color.LightGray,
                DashStyle.Dash,
                DataSet.DEFAULT_LINESTRENGHT);

            DefaultZoomLevel = new ZoomSetting(-(maxLogValue *1.1), (maxLogValue * 1.1), null, null);

            // The axes may have changed, so the selection panel bounds are recomputed.
            VolcanoPlotPanel_Resize(null, null);
            Invalidate();
            Refresh();
        }

        /// <summary>
        /// Returns the stored label for a point on either curve, and defers to the base header for
        /// other curves or out-of-range indexes.
        /// </summary>
        protected override string getDataPointHoverHeader(CurveItem hoveredItem, int hoveredIndex)
        {
            if(hoveredItem == candidates  && candidatesLabels != null &&  hoveredIndex >= 0 &&  hoveredIndex < candidatesLabels.Length)
                return candidatesLabels[hoveredIndex];
            else if (hoveredItem == other && otherLabels != null && hoveredIndex >= 0 && hoveredIndex <  otherLabels.Length)
                return otherLabels[hoveredIndex];

            return base.getDataPointHoverHeader(hoveredItem, hoveredIndex);
        }

        /// <summary>
        /// Acts only while no button is pressed and the overlay is hidden. Within 7 pixels of
        /// either vertical threshold line, inside the y-axis range, it opens an x-axis drag. Within
        /// 7 pixels of the p-value line or the y=0 line, inside the x-axis range, it opens a y-axis
        /// drag.
        /// </summary>
        private void LineChartPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.None)
            {
                PointF minLogValue = graphPane.GeneralTransform(-log2RatioThreshold, graphPane.YAxis.Scale.Min, CoordType.AxisXYScale);
                PointF maxLogValue = graphPane.GeneralTransform(log2RatioThreshold, graphPane.YAxis.Scale.Max, CoordType.AxisXYScale);

              
                double value = -Math.Log10(pValueThreshold);
                PointF minPvalue = graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, value, CoordType.AxisXY2Scale);
                PointF maxPValue = graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, 0, CoordType.AxisXY2Scale);

                if ((((e.X >= minLogValue.X-7) && (e.X <= minLogValue.X+7) ||
                     (e.X >= maxLogValue.X-7) && (e.X <= maxLogValue.X+7)) &&
                        (e.Y <= minLogValue.Y) && (e.Y >= maxLogValue.Y)&& !selectionPanel.Visible ))
                {
                    adjust(-log2RatioThreshold, log2RatioThreshold);
                }
                else if ((((e.Y >= minPvalue.Y- 7) && (e.Y <= minPvalue.Y+ 7) ||
                         (e.Y >= maxPValue.Y- 7) && (e.Y <= maxPValue.Y+ 7))) &&
                         ((e.X >= minPvalue.X&&
                           e.X <= maxPValue.X)&& !selectionPanel.Visible))
                {
                    adjust(value);
                }

            }
        }


        
        /// <summary>
        /// Converts both rectangle corners to scale values. An x drag sets the fold threshold to
        /// the larger x, and a y drag sets the p threshold to 10^-(larger y), so y=2 gives 0.01.
        /// </summary>
        private void selectionPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Rectangle selection = e.selection;


            double x1 = 0, x2 = 0, y1 = 0, y2 = 0;
            graphPane. ReverseTransform(new PointF(selection.X,selection.Y), out x1, out y1);
            graphPane.ReverseTransform(new PointF(selection.X + selection.Width, selection.Y + selection.Height), out x2, out y2);
            if (e.adjustmentMode == AdjustmentMode.X_Axis)
            {
                log2RatioThreshold = Math.Max(x1, x2);
            }
            else
            {
                double logValue = Math.Max(y1, y2);
                pValueThreshold = Math.Pow(10, -logValue);
            }
            saveThresholds();

            FilterChanged.Call(this);

            if (log2Ratios != null && pValues != null)
                setData(log2Ratios, pValues, labels);
        }

        public double FoldChangeFilter { get { return (log2RatioThreshold); } }
        public double PValueFilter { get { return (pValueThreshold); } }



        /// <summary>
        /// Restores 0.58 and 0.05 (or a derived class's defaults), saves them and redraws.
        /// </summary>
        private void resetThresholdsItem_Click(object sender, EventArgs e)
        {
            log2RatioThreshold = getLogRatioDefaultThreshold();
            pValueThreshold = getSignificanceDefaultThreshold();

            saveThresholds();

            if (log2Ratios != null && pValues != null)
                setData(log2Ratios, pValues, labels);
        }


        protected virtual double getLogRatioDefaultThreshold() { return 0.58; }
        protected virtual double getSignificanceDefaultThreshold() { return 0.05; }


        /// <summary>
        /// Persists both thresholds so that the next panel built with the default constructor
        /// starts from them.
        /// </summary>
        private void saveThresholds()
        {
            Settings.Default.VolcanoFoldChange = log2RatioThreshold;
            Settings.Default.VolcanoPValue = pValueThreshold;
            Settings.Default.Save();
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            // Reset is enabled only when a threshold differs from its default by exact equality.
            resetThresholdsItem.Enabled = !(getLogRatioDefaultThreshold().Equals(log2RatioThreshold) &&
                                           getSignificanceDefaultThreshold().Equals(pValueThreshold));
            List<ToolStripItem> items = new List<ToolStripItem>();
            items.Add(resetThresholdsItem);
            items.Add(this.annotateCandidates);
            items.AddRange(customToolStripItems);

            return items;
        }

        public void AddCustomMenuItem(ToolStripItem item)
        {
            customToolStripItems.Add(item);
        }

        /// <summary>
        /// Shows the overlay in x-axis mode, spanning the pixel positions of the two vertical
        /// threshold lines with zero height.
        /// </summary>
        private void adjust(double x1, double x2)
        {
            int minX = getX(x1);
            int maxX = getX(x2);

            selectionPanel.setSelection(new Rectangle(minX, 0, maxX - minX, 0), true, AdjustmentMode.X_Axis);
            selectionPanel.Visible = true;
        }

        /// <summary>
        /// Shows the overlay in y-axis mode from the threshold line's pixel row down to the y=0
        /// row, with the height inclusive of both rows.
        /// </summary>
        private void adjust(double y)
        {
            int minY = getY(y);
            int maxY = getY(0);

            selectionPanel.setSelection(new Rectangle(0, minY, 0, maxY - minY + 1), false, AdjustmentMode.Y_Axis);
            selectionPanel.Visible = true;
        }


        /// <summary>
        /// Pixel column of a value on the X axis, truncated to an integer.
        /// </summary>
        public int getX(double x)
        {
            return (int)graphPane.GeneralTransform(x, 0, CoordType.AxisXYScale).X;
        }

        /// <summary>
        /// Uses the Y2 axis, matching the p-value line and the resize bounds.
        /// </summary>
        public int getY(double y)
        {
            return (int)graphPane.GeneralTransform(0, y, CoordType.AxisXY2Scale).Y;
        }
    }
}
