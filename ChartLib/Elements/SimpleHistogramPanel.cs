/*
 * Draws one or more one-dimensional data sets as overlaid or side-by-side histograms on a ZedGraph
 * pane, with an optional x-range selection the user can drag. Callers add sets with addData and
 * then call refreshChart. refreshChart bins every set on one shared grid: the bin count is the
 * largest number the bin strategy suggests for any set, but never below MinimumNrOfBins.
 * processDataSet then turns each set's bucket array into a filled step curve. The selection is
 * kept in the five-point `selection` polygon in data units. SelectionPanel reports drags in
 * pixels, which are mapped back to data x values before the chart is redrawn.
 */
using ChartLib.Elements;
using ChartLib.Elements.Histograms;
using GuiTemplates;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;

namespace ChartLib.Elements
{
    public class SimpleHistogramPanel : AQCChartPanel
    {
        #region Events
        /// <summary>
        /// Raised at the end of refreshChart, after the bars and the selection box are on the pane
        /// and before the axes are reset, so handlers can add their own objects.
        /// </summary>
        public event HistogramBuiltHandler HistogramBuilt;
        /// <summary>
        /// Raised in refreshChart after the curve and object lists are cleared and before any bars
        /// are added.
        /// </summary>
        public event HistogramBuiltHandler HistogramBuilding;
        #endregion

        private bool shifted = true;
        private bool homogenize = true;
        /// <summary>
        /// Sets are binned in ascending order, so each set's dataPoints must be sorted ascending
        /// for the counts to land in the right bins.
        /// </summary>
        protected List<DataSet1D> chartData = new List<DataSet1D>();
        private AHistogramBinStrategy binStrategy = new OMBQuantileHistogramBinStrategy();
        private int minBinNumber = 0;
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
        protected ToolStripMenuItem shiftedItem = new ToolStripMenuItem();
        public GuiTemplates.Coloring.ColorGenerator colorGenerator = new GuiTemplates.Coloring.ColorGenerator();
        /// <summary>
        /// Static, so it applies to every instance; when true, refreshChart writes the bin count in
        /// the top-left corner of the chart.
        /// </summary>
        public static bool SHOW_NR_OF_BUCKETS_IN_PLOT = false;

        /// <summary>
        /// Holds a closed rectangle of five points: row 0 has the x values and row 1 the y values,
        /// and the fifth point repeats the first.
        /// </summary>
        protected DataSet selection = new DataSet(new double[5], new double[5], "", true, true, TemplateColors.TELVOTRO_GREEN, DashStyle.Solid, null, 7.2f, SymbolType.None);
        /// <summary>
        /// Stays null until InitSelectionPanel runs. setSelection, adjust and the resize handler
        /// dereference it, so InitSelectionPanel must be called before them.
        /// </summary>
        private SelectionPanel selectionPanel = null;
        protected bool allowManualSelection = false;
        public SimpleHistogramPanel(bool shifted = false,
                                                     bool homogenize = true)
            : base(null)
        {
            // The parameter default is false, so unless the caller passes true this overrides the
            // field's initial value of true.
            this.shifted = shifted;
            this.homogenize = homogenize;
            setFontSize(12);
            graphControl.ZoomStepFraction = 0;

            shiftedItem.Text = "Use Shifted Bins";
            shiftedItem.Click += shiftedItem_Click;

            // The label is chosen once here; changing Homogenize later changes the bar heights but
            // not this label.
            setYLabel(this.homogenize ? "Frequency" : "Counts");
        }

        #region Histogram specific
        public AHistogramBinStrategy BinStrategy { get { return binStrategy; } set { binStrategy = value; } }

        /// <summary>
        /// Acts as a lower bound on the bin count: if the strategy suggests 8 and this is 12,
        /// refreshChart uses 12 bins.
        /// </summary>
        public int MinimumNrOfBins { get { return minBinNumber; } set { minBinNumber = value; } }
        #endregion

        #region Selection
        /// <summary>
        /// The setter redraws the whole histogram through refreshChart once the pane exists. The
        /// getter reports false when there is no selection object.
        /// </summary>
        public bool ShowSelection { get { if (selection != null) { return selection.visible; } else return false; } set { if (selection != null) { selection.visible = value; if (graphPane != null) { refreshChart(); } } } }

        public event ChartSelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Enables manual selection and adds a hidden SelectionPanel that fills this control and
        /// sits in front of the chart. Removing each handler before adding it keeps one
        /// subscription per handler for those events, but the MouseMove handler is added without
        /// removing it first.
        /// </summary>
        public void InitSelectionPanel()
        {
            allowManualSelection = true;
            selectionPanel = new SelectionPanel();
            selectionPanel.Visible = false;
            selectionPanel.Dock = DockStyle.Fill;

            graphControl.MouseMove += LineChartPanel_MouseMove;

            ShowSelection = false;
            this.Controls.Add(selectionPanel);
            selectionPanel.BringToFront();
            selectionPanel.SelectionChanged -= selectionPanel_SelectionChanged;
            selectionPanel.SelectionChanged += selectionPanel_SelectionChanged;

            this.Resize -= LineChartPanel_Resize;
            this.Resize += LineChartPanel_Resize;
        }

        #region Selection/adjust
        private void selectionPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the x extent of the pixel rectangle is used; the y value returned by
            // ReverseTransform is ignored.
            Rectangle r = e.selection;
            double minX = 0;
            double maxX = 0;
            double helperY = 0;
            //Use reverse mapping to convert pixel coordinates to data coordinates
            graphPane.ReverseTransform(new PointF(r.X, r.Y), out minX, out helperY);
            graphPane.ReverseTransform(new PointF(r.X + r.Width, r.Y), out maxX, out helperY);
            // The x range is narrowed to float before it is stored, but the event below carries
            // the double values.
            setSelection((float)minX, (float)(maxX - minX));
            OnSelectionChanged(new ChartSelectionChangedEventArgs(minX, maxX));
            refreshChart();
        }

        /// <summary>
        /// Stores the x range in the selection polygon and spans the polygon over the full current
        /// Y scale. It freezes Y auto-scaling so that later redraws do not move the box's vertical
        /// extent. Finally it limits the selection panel to the chart rectangle in pixels.
        /// </summary>
        public virtual void setSelection(float x, float width)
        {
            // Recomputes the axis scales first so the Y scale min and max read below are current.
            graphControl.AxisChange();
            //Set selection
            selection.dataPoints[0, 0] = x;
            selection.dataPoints[0, 1] = x;
            selection.dataPoints[0, 2] = x + width;
            selection.dataPoints[0, 3] = x + width;
            selection.dataPoints[0, 4] = selection.dataPoints[0, 0];

            selection.dataPoints[1, 0] = (float)graphPane.YAxis.Scale.Min;
            selection.dataPoints[1, 1] = (float)graphPane.YAxis.Scale.Max;
            selection.dataPoints[1, 2] = (float)graphPane.YAxis.Scale.Max;
            selection.dataPoints[1, 3] = (float)graphPane.YAxis.Scale.Min;
            selection.dataPoints[1, 4] = selection.dataPoints[1, 0];

            graphPane.YAxis.Scale.MaxAuto = false;
            graphPane.YAxis.Scale.MinAuto = false;

            // Maps the chart's bottom-left (X min, Y2 min) and top-right (X max, Y2 max) corners
            // to pixels; screen y grows downward, so max.Y is the top edge.
            PointF min = graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
            PointF max = graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);

            ////Set selection panel boundries - x,y, width and height.
            selectionPanel.setBoundries(
                                                        (int)min.X,
                                                        (int)max.Y - 1,
                                                        (int)max.X,
                                                        (int)min.Y - 1
                                                        );
        }

        protected virtual void OnSelectionChanged(ChartSelectionChangedEventArgs e)
        {
            if (SelectionChanged != null) { SelectionChanged(this, e); }
        }

        /// <summary>
        /// Hovering near the left or right edge of the shown selection opens the selection panel so
        /// those edges can be dragged; this only happens with no mouse button pressed.
        /// </summary>
        private void LineChartPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.None && allowManualSelection == true && ShowSelection == true)
            {
                // In pixels, bottomLeft is the selection's left edge at Y min and topRight its
                // right edge at Y max; because screen y grows downward, bottomLeft.Y is the larger
                // value.
                PointF bottomLeft = graphPane.GeneralTransform(selection.dataPoints[0, 0], graphPane.YAxis.Scale.Min, CoordType.AxisXYScale);
                PointF topRight = graphPane.GeneralTransform(selection.dataPoints[0, 2], graphPane.YAxis.Scale.Max, CoordType.AxisXYScale);

                // The pointer must be within 7 pixels of either vertical edge and between the Y
                // axis limits, and the panel must not be open already.
                if (((e.X >= bottomLeft.X - 7 && e.X <= bottomLeft.X + 7) ||
                    (e.X >= topRight.X - 7 && e.X <= topRight.X + 7))
                        && ((e.Y <= bottomLeft.Y && e.Y >= topRight.Y)) && selectionPanel.Visible == false)
                {
                    adjust(selection.dataPoints[0, 0], selection.dataPoints[0, 2]);
                }
            }
        }

        /// <summary>
        /// Reads back the stored polygon, so width is right x minus left x; after setSelection(3,
        /// 4) this returns x = 3 and width = 4.
        /// </summary>
        public void getSelection(out float x, out float width)
        {
            x = (float)selection.dataPoints[0, 0];
            width = (float)selection.dataPoints[0, 2] - x;
        }

        /// <summary>
        /// Converts the data x range to pixels and sets the panel's bounds to the current chart
        /// rectangle. It then opens the panel with that range in x-axis-only adjustment mode;
        /// height and y are zero because only x is adjusted.
        /// </summary>
        private void adjust(double x1, double x2)
        {
            int X = getX(x1);
            int X2 = getX(x2);
            LineChartPanel_Resize(this, null);
            selectionPanel.setSelection(new Rectangle(X, 0, X2 - X, 0), false, AdjustmentMode.X_Axis);
            selectionPanel.Visible = true;
        }
        /// <summary>
        /// Pixel x for a data x value on the primary axes; the y passed in is irrelevant to the
        /// result.
        /// </summary>
        public int getX(double x)
        {
            return (int)graphPane.GeneralTransform(x, 0, CoordType.AxisXYScale).X;
        }
        /// <summary>
        /// Pixel y for a data value on the secondary Y2 axis, unlike getX, which uses the primary
        /// axes.
        /// </summary>
        public int getY(double y)
        {
            return (int)graphPane.GeneralTransform(0, y, CoordType.AxisXY2Scale).Y;
        }
        /// <summary>
        /// Also called directly by adjust with a null EventArgs, so it must not read e.
        /// </summary>
        public void LineChartPanel_Resize(object sender, EventArgs e)
        {
            //set the selection panel boundries to fit new resized graph
            PointF min = graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
            PointF max = graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);
            selectionPanel.setBoundries(
                                                        (int)min.X,
                                                        (int)max.Y - 1,
                                                        (int)max.X,
                                                        (int)min.Y - 1
                                                        );
        }
        #endregion
        #endregion
        #region Interactor props
        /// <summary>
        /// Takes effect on the next refreshChart, where processDataSet chooses between density and
        /// raw counts.
        /// </summary>
        public bool Homogenize { get { return homogenize; } set { homogenize = value; } }

        /// <summary>
        /// Write-only; the generator is consulted on the next refresh, and only for sets that have
        /// no userColor yet.
        /// </summary>
        public GuiTemplates.Coloring.ColorGenerator ColorGenerator { set { colorGenerator = value; } }
        #endregion

        #region Menus
        /// <summary>
        /// Toggles between side-by-side bars and overlapping full-width bars, keeps the menu check
        /// mark in sync, and rebuilds the chart.
        /// </summary>
        private void shiftedItem_Click(object sender, EventArgs e)
        {
            shifted = !shifted;
            shiftedItem.Checked = shifted;
            refreshChart();
            //Not sure why but it's not refreshing itself.
            resetAxis(false);
        }
        /// <summary>
        /// Builds a new list on each call, with the shifted toggle first and then the custom items,
        /// and syncs its check mark to the current mode.
        /// </summary>
        protected override System.Collections.Generic.List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            List<ToolStripItem> base_lst = new List<ToolStripItem>();
            shiftedItem.Checked = shifted;
            base_lst.Add(shiftedItem);
            base_lst.AddRange(customMenuItems);
            return base_lst;
        }

        /// <summary>
        /// Replaces any earlier custom items; passing null just clears them.
        /// </summary>
        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            customMenuItems.Clear();
            if (items != null)
            {
                customMenuItems.AddRange(items);
            }
        }
        #endregion

        #region Accessors

        /// <summary>
        /// Untyped slots that this class neither reads nor writes.
        /// </summary>
        public object Root { get; set; }
        public object GroupKey { get; set; }

        public override GraphPane getGraphPane()
        {
            return graphPane;
        }

        public ZedGraphControl getGraphControl()
        {
            return graphControl;
        }
        #endregion

        protected override void initGraphPane()
        {
            base.initGraphPane();
            graphPane.IsFontsScaled = false;//Rescaling fonts to axis scale causes issues..
        }

        /// <summary>
        /// Only appends; nothing is drawn until refreshChart runs.
        /// </summary>
        public void addData(DataSet1D data)
        {
            this.chartData.Add(data);
        }

        public void addData(DataSet1D[] data)
        {
            this.chartData.AddRange(data);
        }

        /// <summary>
        /// Any exception from these steps is swallowed, and the steps after a throwing one do not
        /// run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                chartData.Clear();
                graphPane.CurveList.Clear();
                graphControl.Dispose();
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds every curve from chartData. Each set needs at least one point, since LINQ Max
        /// and Min throw on an empty sequence.
        /// </summary>
        public override void refreshChart()
        {
            graphPane.CurveList.Clear();
            double max = double.MinValue;
            double min = double.MaxValue;
            //Aggregate data
            //Calculate bin number and min/max values
            List<double> data = new List<double>();
            int sugested_bin_number = 0;
            //Calculate appropriate color list for datasets
            Color[] lineColors = this.colorGenerator.getColors(chartData.Count, 255);
            int i = 0;
            foreach (DataSet1D set in chartData)
            {
                data.AddRange(set.dataPoints);

                // All sets share one bin grid, so the set with the largest suggested count decides
                // it for everyone.
                sugested_bin_number = Math.Max(sugested_bin_number, binStrategy.getAppropriateBinNr(set.dataPoints));
                max = Math.Max(max, set.dataPoints.Max());
                min = Math.Min(min, set.dataPoints.Min());
                //Assign colors if user defined color not exists
                Color set_color = set.userColor != null ? set.userColor.Value : lineColors[i++];
                set.userColor = set_color;
            }
            //Nr_of_bins
            int nr_of_bins = Math.Max(minBinNumber, sugested_bin_number);
            // Example: min 0, max 30 and 3 bins give bin_width 10 and bins (0,10], (10,20],
            // (20,30].
            double bin_width = (max - min) / (nr_of_bins);
            // In shifted mode each bin is split evenly among the sets: 2 sets with bin_width 10
            // give bars 5 wide.
            double drawingWidth = shifted ? bin_width / chartData.Count : bin_width;

            /////////Draw
            graphPane.GraphObjList.Clear();
            if (SHOW_NR_OF_BUCKETS_IN_PLOT)
                addTextItem("Nr of Buckets: " + nr_of_bins.ToString(), 0.025, 0.075, CoordType.AxisFraction, Color.Gray, 11f, true, AlignH.Left, AlignV.Center);

            int serie_nr = 1;

            if (HistogramBuilding != null)
            {
                HistogramBuilding(this, new HistogramBuiltEventArgs(graphPane, chartData, homogenize));
            }

            // Sets are processed from last to first, so the last set in chartData gets serie_nr 1
            // and the leftmost slot in each bin.
            for (int i2 = chartData.Count - 1; i2 >= 0; i2--)
            {
                DataSet1D set = chartData[i2];
                // Row 0 holds each bucket's x position (a bar center when shifted, the left edge
                // otherwise) and row 1 holds its count.
                double[,] buckets = new double[2, nr_of_bins];
                int bucketCount = 0;
                int currentBucket = 1;
                // Center of this series' slot within the first bin. With width 10 and 2 sets,
                // serie 1 sits at min+2.5 and serie 2 at min+7.5, and each later bucket adds
                // bin_width.
                double shiftWidth = min + ((drawingWidth * serie_nr) - drawingWidth / 2);
                if (shifted == false)
                {
                    shiftWidth = min;
                }
                // Buckets only ever move forward, so a point below the current bucket's top is
                // counted in the current bucket. Points must come in ascending order for the
                // counts to land in the right bins.
                //shift to next bucket
                double currentBucketTop = min + ((currentBucket) * bin_width);
                // Trace for min 0, width 10, 3 bins and points 2, 5, 12, 30: 2 and 5 count in
                // bucket 1. 12 closes bucket 1 with a count of 2 and counts in bucket 2. 30 closes
                // bucket 2 with a count of 1; bucket 3 is the last bucket, so its top becomes 31
                // and 30 counts there.
                for (int i3 = 0; i3 < set.dataPoints.Length; i3++)
                {
                    var point = set.dataPoints[i3];
                    // A gap can cross several empty bins, so this loop may store zero counts for
                    // more than one bucket before the point fits.
                    while (point > currentBucketTop)
                    {
                        buckets[0, currentBucket - 1] = shiftWidth;
                        buckets[1, currentBucket - 1] = bucketCount;
                        bucketCount = 0;
                        currentBucket++;
                        currentBucketTop = min + ((currentBucket) * bin_width);
                        if (currentBucket == buckets.GetLength(1))
                        {
                            ///Bug Prevention - when for eg. 100000 is slightly more than 100000.009999....
                            //Thus shifting to last count bucket (without this it stays one before last!!)
                            //Analog at the end of the fn
                            currentBucketTop = max + 1;
                        }
                        shiftWidth += bin_width;
                    }
                    //count++
                    if (point <= currentBucketTop)
                    {
                        // After the loop the point is at or below the current top, so this always
                        // counts it.
                        bucketCount++;
                    }
                }

                // The bucket the loop ended in is never closed inside the loop, so its count is
                // stored here.
                if (currentBucket <= buckets.GetLength(1))
                {
                    //Same as above - Without the if it is 1 behind
                    //because the loop hasn't been entered the last time..
                    buckets[0, currentBucket - 1] = shiftWidth;
                    buckets[1, currentBucket - 1] = bucketCount;
                }


                // Safe to read .Value because the color loop above gave every set a userColor.
                var col = set.userColor.Value;
                // Shifted bars use alpha 200; overlapping full-width bars use the lighter alpha
                // 160 so the sets behind them stay visible.
                processDataSet(buckets,
                                         drawingWidth,
                                         bin_width,
                                         set.label,
                                         col,
                                         set.dashStyle,
                                         (shifted) ? 200 : 160);

                serie_nr++;
            }

            // Refreshes the selection's y values from the current scale and freezes Y
            // auto-scaling, as setSelection does.
            if (ShowSelection)
            {
                selection.dataPoints[1, 0] = (float)graphPane.YAxis.Scale.Min;
                selection.dataPoints[1, 1] = (float)graphPane.YAxis.Scale.Max;
                selection.dataPoints[1, 2] = (float)graphPane.YAxis.Scale.Max;
                selection.dataPoints[1, 3] = (float)graphPane.YAxis.Scale.Min;
                selection.dataPoints[1, 4] = selection.dataPoints[1, 0];

                graphPane.YAxis.Scale.MaxAuto = false;
                graphPane.YAxis.Scale.MinAuto = false;
                // The box's x range is in data units, while its y and height of 0 and 1 are chart
                // fractions, so it always spans the full plot height whatever the Y scale.
                BoxObj selectionBox = new BoxObj(selection.dataPoints[0, 0],
                    0,
                    selection.dataPoints[0, 2] - selection.dataPoints[0, 0],
                    1,
                    TemplateColors.TELVOTRO_GREEN,
                    Color.FromArgb(13, TemplateColors.TELVOTRO_GREEN));

                selectionBox.Border.Style = DashStyle.Dash;
                selectionBox.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                selectionBox.IsClippedToChartRect = true;
                selectionBox.ZOrder = ZOrder.E_BehindCurves;
                graphPane.GraphObjList.Add(selectionBox);
            }

            //Axis setting
            DefaultZoomLevel = new ZoomSetting(min - bin_width, max + bin_width);
            //Some other external rendering
            if (HistogramBuilt != null)
            {
                // Gets the same pane, data and homogenize flag as HistogramBuilding, but after all
                // bars have been added.
                HistogramBuilt(this, new HistogramBuiltEventArgs(graphPane, chartData, homogenize));
            }

            renderEventTags();
            resetAxis(false);
        }

        private void renderEventTags()
        {
            List<string> labelsT = new List<string>();
            foreach (DataSet1D set in chartData)
            {
                if (set.inlineLabels != null)
                {
                    labelsT.AddRange(set.inlineLabels);
                }
            }
        }


        /// <summary>
        /// Turns one bucket array into a single filled step curve that returns to zero between
        /// bars.
        /// </summary>
        protected virtual void processDataSet(double[,] data, double drawingWidth, double stepWidth, string label, Color lineColor, DashStyle lineStyle = DashStyle.Solid, int alpha = 200)
        {
            PointPairList points = new PointPairList();
            // The total count of the set, used to normalize the bars so their areas sum to 1.
            double order_sum = 0;
            for (int i3 = 0; i3 < data.GetLength(1); i3++)
            {
                order_sum += data[1, i3];
            }
            for (int i3 = 0; i3 < data.GetLength(1); i3++)
            {
                //Normalization (setting area propotional to sample number)
                double value = homogenize ? data[1, i3] / order_sum / stepWidth : data[1, i3];


                // Shifted bars are centered on the bucket x; unshifted bars start at it and extend
                // one full bin to the right.
                if (shifted)
                {
                    points.Add(data[0, i3] - (drawingWidth / 2), 0);
                    points.Add(data[0, i3] - (drawingWidth / 2), value);
                    points.Add(data[0, i3] + (drawingWidth / 2), value);
                    points.Add(data[0, i3] + (drawingWidth / 2), 0);
                }
                else
                {
                    points.Add(data[0, i3], 0);
                    points.Add(data[0, i3], value);
                    points.Add(data[0, i3] + (drawingWidth), value);
                    points.Add(data[0, i3] + (drawingWidth), 0);
                }
            }
            // The curve outline is drawn in black; only the fill and symbol fill use the set's
            // color.
            LineItem line = graphPane.AddCurve(label, points, Color.Black, SymbolType.None);
            line.Line.IsAntiAlias = false;
            line.Line.Style = lineStyle;
            line.Color = Color.Black; //Line is always black
            line.Symbol.Fill = new Fill(lineColor); //Points are of line color provided..
            line.Line.Fill = new Fill(Color.FromArgb(alpha, lineColor)); //Solid color;
        }


        /// <summary>
        /// Empties the data and curves and repaints, but does not call refreshChart, so axes and
        /// other pane objects stay as they were.
        /// </summary>
        public void clear()
        {
            chartData.Clear();
            graphPane.CurveList.Clear();
            repaintMe();
        }

        /// <summary>
        /// Control.Refresh invalidates the control and redraws it at once.
        /// </summary>
        public void repaintMe()
        {
            Refresh();
        }
    }
}
