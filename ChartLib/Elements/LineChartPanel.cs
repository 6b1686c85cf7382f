/*
 * Draws a list of datasets as ZedGraph curves on a WinForms panel, with optional log-scaled y
 * values, per-point text labels, error bars, a shaded x-range selection and clickable data points.
 * Datasets accumulate in chartData, and every refreshChart rebuilds the pane from scratch: it
 * clears curves and objects, re-adds the kept graphElements, hands out generated colors, converts
 * each dataset through processDataSet and redraws labels and the selection box. The selection is
 * held twice: in data units as a five-point outline in the selection dataset, and in pixels by a
 * SelectionPanel overlay. Hovering near the selection edges shows the overlay, and the overlay's
 * SelectionChanged converts its pixels back into x values. The context menu toggles labels and log
 * scale, exports the data as tab-separated text and appends caller-supplied items.
 */
namespace ChartLib.Elements
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using TELVOTROStatistics.Stats;
    using EnvironmentVariables;
    using GuiTemplates;
    using GuiTemplates.Coloring;
    using ZedGraph;

    /// <summary>
    /// 
    /// </summary>
    public class LineChartPanel : GenericTELVOTROChartPanel
    {


        /// <summary>
        /// Every dataset added so far, in drawing order. refreshChart rebuilds all curves from this
        /// list, so it is the only copy of the data that survives a refresh.
        /// </summary>
        protected List<DataSet> chartData = new List<DataSet>();
        /// <summary>
        /// Objects added through the add*Item overrides or addGraphObject. refreshChart clears the
        /// pane's object list on each rebuild and then copies these back, so only objects kept here
        /// outlast a refresh.
        /// </summary>
        protected List<GraphObj> graphElements = new List<GraphObj>();

        /// <summary>
        /// Caller-supplied menu entries, appended after a separator each time the context menu
        /// items are built.
        /// </summary>
        private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();

        private OneDataPointBehavior oneDataPointBehavior;
        private bool allowDataPointClick = false;
        /// <summary>
        /// Pixel radius for hover and click hit tests. TryGetClosestPoint compares with a strict
        /// less-than, so a point exactly 10 pixels away does not count.
        /// </summary>
        private static readonly float CLICKINGDISTANCE = 10;

        /*
         * This is related to manual selection.
         */
        protected bool allowManualSelection = false;
        private SelectionPanel selectionPanel = new SelectionPanel();
        /// <summary>
        /// Five-point closed outline of the selection. Row 0 holds x values (left, left, right,
        /// right, left) and row 1 holds y values (min, max, max, min, min), both filled by
        /// setSelection. Its visible flag is what ShowSelection reads and writes.
        /// </summary>
        protected DataSet selection = new DataSet(new double[5], new double[5], "",
                                                 true, true, TemplateColors.TELVOTRO_GREEN, DashStyle.Solid, null, 7.2F, ZedGraph.SymbolType.None);
        protected ColorGenerator colorGenerator = new ColorGenerator(); // By default use TELVOTRO color space.
        /// <summary>
        /// Alpha passed to processDataSet as the opacity of area fills under curves with fillArea
        /// set.
        /// </summary>
        protected int alphaChannel = 25; // means 10%



        private ToolStripMenuItem showPointLabelsMenu = new ToolStripMenuItem("Show Point Labels");
        protected ToolStripMenuItem useLogScaleItem = new ToolStripMenuItem("Use Log Scale");
        private ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
        

        /// <summary>
        /// Read once per panel, both as the field initializer and in the constructor. Changing it
        /// afterwards only affects panels created later.
        /// </summary>
        public static bool DEFAULTAREAANDLINECLIPPNIG = false;
        /// <summary>
        /// Raised on a left click within CLICKINGDISTANCE pixels of a plotted point, and only while
        /// AllowDataPointClick is true. The tuple holds the curve and the point's index within that
        /// curve.
        /// </summary>
        public event EventHandler<Tuple<CurveItem, int>> DataPointClicked;
        private bool _useAreaAndLineClipping = DEFAULTAREAANDLINECLIPPNIG;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="onedataPointBehavior"></param>
        /// <param name="chartKeyName"></param>
        public LineChartPanel(OneDataPointBehavior onedataPointBehavior = OneDataPointBehavior.ShowPoint, string chartKeyName = null)
            : base(chartKeyName)
        {
            // Consulted by getOneDataPoinCurve whenever a visible dataset has exactly one point.
            this.oneDataPointBehavior = onedataPointBehavior;
            this.setFontSize(12);
            this._useAreaAndLineClipping = DEFAULTAREAANDLINECLIPPNIG;
        }

        /// <summary>
        /// 
        /// </summary>
        public bool UseAreaAndLineClipping
        {
            get { return _useAreaAndLineClipping; }
            set { _useAreaAndLineClipping = value; }
        }

        /// <summary>
        /// Sets the transparency for any colors generated. 
        /// </summary>
        /// <param name="n"></param>
        public void setAlphaChannel(int n)
        {
            this.alphaChannel = n;
        }

        /// <summary>
        /// Replaces the whole custom list. Null entries are dropped, and a null argument leaves the
        /// list empty.
        /// </summary>
        public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items)
        {
            this.customMenuItems.Clear();
            
            if (items != null)
            {
                this.customMenuItems.AddRange( items.Where(x => x != null) );
            }
        }


        /// <summary>
        /// Returns the live list, so edits show up the next time the menu items are built.
        /// </summary>
        public List<ToolStripItem> getCustomMenuStripItems()
        {
            return this.customMenuItems;
        }

        /// <summary>
        /// applies to all
        /// </summary>
        /// <returns></returns>
        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems()
        {
            // A new list is built on each call. The enabled state of the labels item is recomputed
            // from the current data at the same time.
            List<ToolStripItem> items = new List<ToolStripItem>();

            // Each handler is removed before it is added, so building the menu many times still
            // leaves exactly one subscription per item.
            this.showPointLabelsMenu.Click -= showPointLabelsMenu_Click;
            this.showPointLabelsMenu.Click += showPointLabelsMenu_Click;

            this.saveChartData.Click -= this.saveChartData_Click;
            this.saveChartData.Click += this.saveChartData_Click;

            this.useLogScaleItem.Click -= this.useLogScaleItem_Click;
            this.useLogScaleItem.Click += this.useLogScaleItem_Click;

            /*
             * Adding to Menu Item to the context menu
             */
            items.Add(this.showPointLabelsMenu);
            

            // The log scale item is offered only while AllowLogScale is true; initGraphPane sets
            // it to true.
            if (this.AllowLogScale)
                items.Add(this.useLogScaleItem);

            items.Add(this.saveChartData);

            if (this.customMenuItems != null && customMenuItems.Count > 0)
            {
                items.Add(new ToolStripSeparator());
                items.AddRange(this.customMenuItems);
            }

            // if no points have labels than disable the option to turn them on.
            Boolean havPointLabels = false;
            // The labels item is enabled if at least one dataset carries a pointLabels array.
            foreach (DataSet ds in this.chartData)
            {
                if (ds.pointLabels != null)
                {
                    havPointLabels = true;
                    break;
                }
            }

            this.showPointLabelsMenu.Enabled = havPointLabels;

            return items;
        }

        /// <summary>
        /// The order matters. The label must be rewritten after the toggle because setYLabel reads
        /// UseLogScale, and the chart must be rebuilt because processDataSet takes Log10 of the y
        /// values only while the item is checked. setLogScale calls this with null arguments.
        /// </summary>
        protected virtual void useLogScaleItem_Click(object sender, EventArgs e)
        {
            this.useLogScaleItem.Checked = !this.useLogScaleItem.Checked;
            this.setYLabel(this.yAxisLabel);
            this.refreshChart();
            this.resetAxis(false);
              
        }
       

        public bool AllowLogScale
        {
            get; set;
        }



        /// <summary>
        /// The displayed title gets the log wrapper, but yAxisLabel keeps the plain text. Toggling
        /// log scale therefore wraps the title once instead of nesting. Example: "Intensity" is
        /// shown as "Log10 (Intensity)", while yAxisLabel still holds "Intensity".
        /// </summary>
        public override void setYLabel(string ylabel)
        {
            var updated = ylabel;
            if (UseLogScale)
                updated = "Log10 (" + updated + ")";

            base.setYLabel(updated);
            this.yAxisLabel = ylabel;
        }


        /// <summary>
        /// Turns n points into a stick plot: each x gets three vertices, (x,0), (x,y) and (x,0), so
        /// a line drawn through them rises to y and drops back. Example: x={1,2}, y={5,3} gives
        /// xOut starting 1,1,1,2,2,2 and yOut starting 0,5,0,0,3,0.
        /// </summary>
        public static void ToSticks(double[] x, double[] y, out double[] xOut, out double[] yOut)
        {
            int j = x.Length * 3 + 1;
            xOut = new double[j];
            yOut = new double[j];

            int p = 0;
            for (int oo = x.Length, i = 0; i < oo; i++)
            {
                xOut[p] = (float)(x[i]);
                yOut[p++] = 0;

                xOut[p] = (float)(x[i]);
                yOut[p++] = (float)(y[i]);

                xOut[p] = (float)(x[i]);
                yOut[p++] = 0;
            }
        }

        /// <summary>
        /// Toggles the menu check mark and then goes through the ShowPointLabels setter, which
        /// triggers the rebuild.
        /// </summary>
        private void showPointLabelsMenu_Click(object sender, EventArgs e)
        {
            ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
            this.ShowPointLabels = ((ToolStripMenuItem)sender).Checked;
        }

        /// <summary>
        /// Save all the chart data as an Excel sheet. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveChartData_Click(object sender, EventArgs e)
        {
            // Opens a save dialog with the chart title turned into a file name. The export runs
            // only if the user confirms, and the dialog is disposed either way.
            SaveFileDialog save = SmartFileDialog.getSaveFileDialog("LineChartData");
            save.Filter = "Tab separated xls File (*.xls)|*.xls";
            save.FileName = FileUtil.toValidFileName( this.getTitle() ) + ".xls";

            if (save.ShowDialog() == DialogResult.OK)
            {
                this.exportChartData(save.FileName);
            }

            save.Dispose();
        }
        /// <summary>
        /// The menu item's check mark is the only storage for this flag. Setting it rebuilds the
        /// chart, because labels are created during refreshChart.
        /// </summary>
        public bool ShowPointLabels
        {
            get { return showPointLabelsMenu.Checked; }
            set { showPointLabelsMenu.Checked = value;
                this.refreshChart();
            }
        }

        /// <summary>
        /// Writes one pair of tab-separated columns (x, y) per dataset, a header row first and then
        /// one row per point index. Datasets with no points are skipped so they add no empty
        /// columns. Shorter datasets leave null cells, and string concatenation writes those as
        /// empty text. Example: datasets with 3 and 2 points give 4 columns and 3 data rows, and
        /// the last row's second pair is blank.
        /// </summary>
        public void exportChartData( string dest )
        {
            if (this.chartData != null)
            {
                List<DataSet> toExprt = this.chartData.Where(x => x.dataPoints.GetLength(1) > 0).ToList();

                string[] header = new string[toExprt.Count * 2];
                List<string[]> lines = new List<string[]>();

                for (int i = 0; i < toExprt.Count; i++)
                {
                    DataSet ds = toExprt[i];
                    // Header names combine the current axis titles with the dataset label in
                    // brackets when one exists.
                    header[i * 2] = "(x)" + this.graphPane.XAxis.Title.Text + "_" + (ds.label != null ? "[" + ds.label + "]" : ""); 
                    header[i * 2 + 1] = "(y)" + this.graphPane.YAxis.Title.Text + "_" + (ds.label != null ? "[" + ds.label + "]" : ""); 

                    for (int j = 0; j < ds.dataPoints.GetLength(1); j++)
                    {
                        // Rows are created on demand, so the row count ends up equal to the
                        // longest dataset.
                        if (!(j < lines.Count))
                            lines.Add(new string[header.Length]);

                        var line = lines[j];
                        int p = i * 2;
                        // When a custom axis scale is set, values are written as that scale's text
                        // rather than as raw numbers.
                        line[p++] = this.customXAxisScale != null ? this.customXAxisScale.getScaleValue(ds.dataPoints[0, j]) : ds.dataPoints[0, j].ToString();
                        line[p] = this.customYAxisScale != null ? this.customYAxisScale.getScaleValue(ds.dataPoints[1, j]) : ds.dataPoints[1, j].ToString();
                    }                        
                }

                StreamWriter output = new StreamWriter(dest);
                string[] line2 = header;
                int idx = -1;
                // The header goes out on the first pass. idx then walks lines, and the loop stops
                // once it runs past the last row.
                do
                {
                    string textLine = "";
                    string delim = "";
                    for (int word = 0; word < line2.Length; word++)
                    {
                        textLine += delim + line2[word];
                        delim = "\t";
                    }
                    output.WriteLine(textLine);
                    output.Flush();
                    idx++;
                    line2 = (idx < lines.Count) ? lines[idx] : null;
                }
                while (line2 != null);

                output.Close();
            }
        }
        public override ZedGraph.TextObj addTextItem(string text, double x, double y,
            ZedGraph.CoordType coordType, Color c, float fontSize = 12, bool border = false, 
            AlignH alignH = AlignH.Left, AlignV alignV = AlignV.Center)
        {
            // Each add*Item override records the new object in graphElements so that refreshChart
            // re-adds it after clearing the pane.
            TextObj textObj = base.addTextItem(text, x, y, coordType, c, fontSize, border, alignH, alignV);
            this.graphElements.Add(textObj);
            return textObj;
        }

        public override ZedGraph.BoxObj addBoxItem(double x, double y, double width, double height, 
            CoordType coordType, Color lineColor, Color fillColor, DashStyle dashStyle)
        {
            BoxObj obj = base.addBoxItem(x, y, width, height, coordType, lineColor, fillColor, dashStyle);
            this.graphElements.Add(obj);
            return obj;
        }

        public override ZedGraph.ImageObj addImageItem(Image img, double x, double y, double width, double height, CoordType coordType)
        {
            ImageObj obj = base.addImageItem(img, x, y, width, height, coordType);
            this.graphElements.Add(obj);
            return obj;
        }

        public override ZedGraph.LineObj addLineItem(double xFrom, double yFrom, double xTo, double yTo, 
            CoordType coordType, Color c, DashStyle dashStyle, float width)
        {
            LineObj obj = base.addLineItem(xFrom, yFrom, xTo, yTo, coordType, c, dashStyle, width);
            this.graphElements.Add(obj);
            return obj;
        }

        /// <summary>
        /// Registers an object built elsewhere so that it is re-added on every refresh.
        /// </summary>
        public void addGraphObject(GraphObj obj)
        {
            this.graphElements.Add(obj);
        }



        /// <summary>
        /// Mouse handlers are attached here and detached in flushGraphControl, so a replaced
        /// control keeps no subscriptions from this panel.
        /// </summary>
        protected override void initializeGraphControl(ZedGraphControl graphControl)
        {
            base.initializeGraphControl(graphControl);

            graphControl.MouseMove += LineChartPanel_MouseMove;
            graphControl.MouseClick += GraphControl_MouseClick;
        }

        protected override void flushGraphControl(ZedGraphControl graphControl)
        {
            base.flushGraphControl(graphControl);

            graphControl.MouseMove -= LineChartPanel_MouseMove;
            graphControl.MouseClick -= GraphControl_MouseClick;
        }

        /// <summary>
        /// The selection overlay fills the panel and sits on top, but stays hidden until the mouse
        /// hovers near a selection edge. Setting ShowSelection to false here also triggers a
        /// refresh, since graphPane already exists after base.initGraphPane.
        /// </summary>
        protected override void initGraphPane()
        {
            base.initGraphPane();

            this.AllowLogScale = true;

            // Resize recomputes the overlay's pixel bounds. The handler is removed before being
            // added so repeated initialisation keeps a single subscription.
            this.Resize -= new EventHandler(LineChartPanel_Resize);
            this.Resize += new EventHandler(LineChartPanel_Resize);

            selectionPanel.Visible = false;
            selectionPanel.Dock = DockStyle.Fill;
            this.ShowSelection = false;


            this.Controls.Add(selectionPanel);
            selectionPanel.BringToFront();

            selectionPanel.SelectionChanged -= new SelectionChangedEventHandler(selectionPanel_SelectionChanged);
            selectionPanel.SelectionChanged += new SelectionChangedEventHandler(selectionPanel_SelectionChanged);
        }

        private void GraphControl_MouseClick(object sender, MouseEventArgs e)
        {
            // Only left clicks with point clicking enabled are checked against the nearest point.
            if (this.allowDataPointClick && e.Button == MouseButtons.Left)
            {
                CurveItem curveItem;
                int index;

                if (TryGetClosestPoint(e.Location, CLICKINGDISTANCE, out curveItem, out index))
                {
                    this.OnDataPointClicked(curveItem, index);
                }
            }
        }

        private void OnDataPointClicked(CurveItem item, int index)
        {
            // The delegate is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            EventHandler<Tuple<CurveItem, int>> handler = this.DataPointClicked;
            if (handler != null)
                handler.Invoke(this, new Tuple<CurveItem, int>(item, index));
        }

        public bool AllowDataPointClick
        {
            get { return allowDataPointClick; }
            set { allowDataPointClick = value; }
        }

        /// <summary>
        /// Sets the background color for this chart panel.
        /// </summary>
        public Color ChartBackColor
        {
            // Reads and writes the pane's fill color directly.
            get { return this.graphPane.Fill.Color; }
            set { this.graphPane.Fill.Color = value; }
        }

       

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showLegendMenu_Click(object sender, EventArgs e)
        {
            ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
            this.showLegend(((ToolStripMenuItem)sender).Checked);
        }

        /// <summary>
        /// The number of Datasets in this chart panel.
        /// </summary>
        public int Count
        {
            get { return this.chartData.Count; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LineChartPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // green selection line.
            // check to see if we are within 7 pixels of the mouse

            if (e.Button == MouseButtons.None && ((this.allowManualSelection && this.ShowSelection) || this.allowDataPointClick))
            {
                // dataPoints[0,0] is the starting x value for the selection
                PointF real01 = this.graphPane.GeneralTransform(this.selection.dataPoints[0, 0], this.graphPane.YAxis.Scale.Min, CoordType.AxisXYScale);
                // real01 is the pixel position of the selection's left x at the Y minimum (the
                // lower edge), and real02 is the right x at the Y maximum (the upper edge). Screen
                // y grows downward, so real01.Y is at least real02.Y.
                PointF real02 = this.graphPane.GeneralTransform(this.selection.dataPoints[0, 2], this.graphPane.YAxis.Scale.Max, CoordType.AxisXYScale);

                bool change = false;

                if (allowDataPointClick)
                {
                    CurveItem curveItem;
                    int index;
                    if (this.TryGetClosestPoint(e.Location, CLICKINGDISTANCE, out curveItem, out index))
                    {
                        change = true;
                        this.graphControl.Cursor = Cursors.Hand;
                    }
                }
                
                // A pointer within 7 pixels of either vertical selection edge, and vertically
                // between the axis limits, shows the overlay at the current selection so the user
                // can drag it. If the overlay is already visible, nothing changes.
                if (!change && 
                    ((e.X >= real01.X - 7 && e.X <= real01.X + 7) || (e.X >= real02.X - 7 && e.X <= real02.X + 7))
                    && e.Y <= real01.Y && e.Y >= real02.Y)
                {
                    if (!this.selectionPanel.Visible)
                    {
                        adjust(this.selection.dataPoints[0, 0], this.selection.dataPoints[0, 2]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the closest point to the specified position.
        /// The point returned is always within the specified tolerance, even if that is not
        /// the closest point to the position specified.  If there is no point within
        /// the specified tolerance, the function returns false.  This function searches visible
        /// curves only, as defined by the <see cref="CurveItem.IsVisible" /> property.
        /// Any NaN/Infinity/Missing value points in a curve are skipped and not included
        /// in the search.
        /// </summary>
        /// <param name="mousePosition">The point in pixel coordinates to be searched.</param>
        /// <param name="tolerance">A maximum screen pixel distance to include in the search.</param>
        /// <returns></returns>
        private bool TryGetClosestPoint(PointF mousePosition, float tolerance, out CurveItem curve, out int index)
        {
            // FindNearestPoint only yields a candidate. The distance is then measured again in
            // screen pixels against the tolerance. Example: a point drawn at (100,50) with the
            // mouse at (106,58) is exactly 10 pixels away and fails the strict test for a
            // tolerance of 10.
            if (this.graphPane.FindNearestPoint(mousePosition, out curve, out index))
            {
                var x = curve[index].X;
                var y = curve[index].Y;

                PointF screenPoint = this.graphPane.GeneralTransform(x, y, CoordType.AxisXYScale);
                var screenDistance = Stats.euclidianDistance(
                    new[] { screenPoint.X, screenPoint.Y },
                    new[] { mousePosition.X, mousePosition.Y });
                if (screenDistance < tolerance)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectionPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // new selection
            // reverse selection panel into data points.

            Rectangle selection = e.selection;

            // Only the x values matter. y1 is written twice and never used, because the selection
            // always spans the full chart height.
            double x1, x2, y1;
            // The rectangle's left and right pixel edges are converted back into x scale values.
            this.graphPane.ReverseTransform(new PointF(selection.X, selection.Y), out x1, out y1);
            this.graphPane.ReverseTransform(new PointF(selection.X + selection.Width, selection.Y), out x2, out y1);

            // The data-space selection is stored first, then listeners are told, then the chart is
            // rebuilt so the shaded box matches.
            this.setSelection((float)x1, (float)(x2 - x1));
            this.OnSelectionChanged(new ChartSelectionChangedEventArgs(x1, x2));
            this.refreshChart();

        }
        public event ChartSelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionChanged(ChartSelectionChangedEventArgs e)
        {
            // Raised only from selectionPanel_SelectionChanged, that is, after the user changes
            // the overlay; setSelection does not raise it.
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, e);
            }
        }

        /// <summary>
        /// If you do not call this method no manual selection mechanism will be available.
        /// To disable it call this method with false once more.
        /// </summary>
        /// <param name="enable"></param>
        public virtual void AllowManualSelection(bool enable)
        {
            // Only stores the flag. Hover detection in LineChartPanel_MouseMove also requires
            // ShowSelection to be true.
            this.allowManualSelection = enable;
        }

        /// <summary>
        /// Returns true if manual selection is allowed or not.
        /// </summary>
        public bool DoAllowManualSelection
        {
            get { return this.allowManualSelection; }
        }

        /// <summary>
        /// Maps the current X and Y2 scale limits to pixels and hands the plotting rectangle to the
        /// overlay. With a non-reversed Y2 axis, pbr.Y (the Y2 maximum) is the upper pixel edge and
        /// ptl.Y the lower one, which is why they are passed as top and bottom.
        /// </summary>
        public void LineChartPanel_Resize(object sender, EventArgs e)
        {
            PointF ptl = this.graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale); // top left
            PointF pbr = this.graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale); // bottom right
            selectionPanel.setBoundries((int)ptl.X, (int)pbr.Y - 1, (int)pbr.X, (int)ptl.Y - 1);
        }

        /// <summary>
        /// The click handler toggles the state, so it is called only when the requested state
        /// differs. Calling this twice with the same value leaves the chart unchanged.
        /// </summary>
        public void setLogScale(bool useLogScale)
        {
            if (useLogScale && !this.useLogScaleItem.Checked)
            {
                this.useLogScaleItem_Click(null, null);
	        }
            else if (!useLogScale && this.useLogScaleItem.Checked)
            {
                this.useLogScaleItem_Click(null, null);
	        }
        }

        public bool isLegendVisible()
        {
            return this.graphPane.Legend.IsVisible;
        }

        /// <summary>
        /// Add data to the line chart panel.
        /// </summary>
        /// <param name="data"></param>
        public void addData(params DataSet[] data)
        {
            // Appends to the existing datasets instead of replacing them, then rebuilds.
            this.chartData.AddRange(data);
            this.refreshChart();
        }
        /// <summary>
        /// Add data to the line chart panel.
        /// </summary>
        /// <param name="data"></param>
        public void addData(List<DataSet> data)
        {
            this.chartData.AddRange(data);
            this.refreshChart();
        }

        /// <summary>
        /// Use Point Labels if these exist -- This feature can be turned on/off using the menu item in the context menu.
        /// </summary>
        /// <param name="indx"></param>
        /// <param name="color"></param>
        /// <param name="labels"></param>
        /// <param name="curve"></param>
        public void processDataPointLabels(int indx, Color color, string[] labels, CurveItem curve)
        {
            // Labels are matched to curve points by index, so labels must have at least as many
            // entries as the curve has points; null entries are skipped. Labels go straight into
            // the pane's object list and not into graphElements, so each refresh clears them and
            // creates them again.
            if (labels != null && labels.Length > 0 && this.ShowPointLabels)
            {
                GraphPane graphPane = this.getGraphPane();
                for (int i = 0; i < curve.Points.Count; i++)
                {
                    if (labels[i] != null)
                    {
                        PointPair pp = curve.Points[i];
                        // The label sits 5% above the point's y value. Example: y=20 gives 21. A
                        // negative y moves the label down instead, so y=-20 gives -21.
                        TextObj text = new TextObj(labels[i], pp.X, pp.Y + pp.Y * 0.05, CoordType.AxisXYScale, AlignH.Left, AlignV.Center);
                        text.FontSpec.FontColor = color;
                        text.ZOrder = ZOrder.H_BehindAll;
                        text.FontSpec.Border.IsVisible = false;
                        text.FontSpec.Fill.IsVisible = false;
                        text.FontSpec.Size = 12;
                        text.IsClippedToChartRect = true;
                        graphPane.GraphObjList.Add(text);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the chart on screen.
        /// </summary>
        public void buildChart()
        {
            this.repaintMe();
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual void refreshChart()
        {
            // The pane is rebuilt only on the UI thread; calls from other threads are marshalled
            // across with Invoke.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(this.refreshChart));
            }
            else
            {

                // With no datasets nothing is rebuilt, and whatever the pane holds stays as it is.
                if (chartData.Count > 0)
                {
                    // The panel is hidden while curves and objects are rebuilt and shown again at
                    // the end.
                    this.Visible = false;
                    this.graphPane.CurveList.Clear();
                    // reset state
                    this.graphPane.GraphObjList.Clear();


                    // custom left over objects
                    this.graphPane.GraphObjList.AddRange(this.graphElements);

                    /*
                     * In the case where colors are not set from the outside, they are taken from
                     * the color generator.
                     */

                    // require additional color
                    int required = 0;
                    // Only datasets without a userColor use generated colors. Example: with three
                    // datasets where only the middle one has a userColor, two colors are
                    // requested; the first dataset gets BGSCOLORS[0] and the third gets
                    // BGSCOLORS[1].
                    foreach (DataSet ds in chartData)
                        required += ds.userColor.HasValue ? 0 : 1;

                    Color[] BGSCOLORS = this.colorGenerator.getColors(required, 255);

                    // Adds a 10% margin above and below the data range when the Y axis autoscales.
                    this.graphPane.YAxis.Scale.MaxGrace = 0.1;
                    this.graphPane.YAxis.Scale.MinGrace = 0.1;

                    int j = 0;
                    int n = 0;
                    List<CurveItem> curves = new List<CurveItem>();
                    foreach (DataSet d in this.chartData)
                    {
                        Color lineColor;
                        if (d.userColor != null)
                        {
                            lineColor = d.userColor.Value;
                        }
                        else
                        {
                            lineColor = BGSCOLORS[n++];
                        }

                        // Each dataset is built inside its own try, so a failing dataset is
                        // skipped and the rest are still drawn. j advances only for datasets that
                        // did not throw.
                        try
                        {
                            DashStyle lineStyle = d.dashStyle;
                            SymbolType symbolType = d.symbolType;

                            CurveItem curve = this.processDataSet(d, lineColor, lineStyle, symbolType, this.alphaChannel);

                            if (curve != null)
                            {
                                // Clipping is applied per curve from the panel-wide setting at
                                // rebuild time, so changing UseAreaAndLineClipping takes effect on
                                // the next refresh.
                                curve.ClipAndInterpolateToChartArea = this.UseAreaAndLineClipping;
                                curves.Add(curve);
                                this.processDataPointLabels(j, lineColor, d.pointLabels, curve);
                            }
                            
                            j++;
                        }
                        catch (Exception e)
                        {
                            /*
                             * Exceptions thrown from a curve will not stop other curves from building
                             */
                        }
                    }
                    this.graphPane.CurveList.AddRange(curves);

                    // Vertical panning is turned off on every rebuild.
                    this.graphControl.IsEnableVPan = false;

                    // just in case
                    if (this.ShowSelection) // if it was already in use must redo it....
                    {
                        // The selection's y corners are reset to the new axis limits. Y
                        // autoscaling is then turned off so the axis does not move away from the
                        // box.
                        this.selection.dataPoints[1, 0] = (float)this.graphPane.YAxis.Scale.Min;
                        this.selection.dataPoints[1, 1] = (float)this.graphPane.YAxis.Scale.Max;
                        this.selection.dataPoints[1, 2] = (float)this.graphPane.YAxis.Scale.Max;
                        this.selection.dataPoints[1, 3] = (float)this.graphPane.YAxis.Scale.Min;
                        this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];

                        this.graphPane.YAxis.Scale.MaxAuto = false;
                        this.graphPane.YAxis.Scale.MinAuto = false;

                        // The box spans the stored selection x range and, through the
                        // XScaleYChartFraction frame, the full chart height from fraction 0 to 1.
                        // It is drawn dashed behind the curves with a fill of alpha 13.
                        BoxObj selectionBox = new BoxObj(this.selection.dataPoints[0,0],
                            0d,
                            this.selection.dataPoints[0,2]-this.selection.dataPoints[0,0],1d, GuiTemplates.TemplateColors.TELVOTRO_GREEN, Color.FromArgb(13, GuiTemplates.TemplateColors.TELVOTRO_GREEN));
                        selectionBox.Border.Style = DashStyle.Dash;
                        selectionBox.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                        selectionBox.IsClippedToChartRect = true;
                        selectionBox.ZOrder = ZOrder.E_BehindCurves;

                        this.graphPane.GraphObjList.Add(selectionBox);
                    }

                    this.graphControl.AxisChange();
                    this.Invalidate();
                    this.Refresh();

                    // The last argument is the smaller of zero and the current Y minimum. Example:
                    // a Y minimum of 3 gives 0, while -5 stays -5.
                    setZoom(null, null, Math.Min(0, this.graphPane.YAxis.Scale.Min));

                    this.Visible = true;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool ShowSelection
        {
            // Backed by the selection dataset's visible flag; with no selection dataset it reads
            // false and writes are ignored.
            get
            {
                if (this.selection != null)
                {
                    return selection.visible;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                if (this.selection != null)
                {
                    selection.visible = value;
                    // The rebuild is skipped while graphPane is still null, so the property can be
                    // set before the pane exists.
                    if (this.graphPane != null)
                    {
                        this.refreshChart();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a dataset marked invisible. Otherwise it returns a single bar for
        /// one-point data when oneDataPointBehavior asks for it, and a LineItem in every other
        /// case. It may also add an error bar curve straight to the pane.
        /// </summary>
        protected virtual CurveItem processDataSet(DataSet d, Color lineColor,
            DashStyle lineStyle = DashStyle.Solid, SymbolType symbolType = ZedGraph.SymbolType.None, int alpha = 25)
        {
            CurveItem item = null;
            if (d.visible)
            {
                double[] xValues = new double[d.dataPoints.GetLength(1)];
                double[] yValues = new double[d.dataPoints.GetLength(1)];

                bool useSameYBase = false;

                // Error bars are drawn only when there is exactly one hiLowBaseValues entry per
                // point.
                if (d.hiLowBaseValues.Count() == d.dataPoints.GetLength(1))
                {
                    useSameYBase = true;
                }

                if (this.UseLogScale)
                {
                    for (int i = 0; i < d.dataPoints.GetLength(1); i++)
                    {
                        xValues[i] = d.dataPoints[0, i];
                        // Log scale is applied to y values only. Math.Log10 returns negative
                        // infinity for 0 and NaN for negative values.
                        yValues[i] = Math.Log10(d.dataPoints[1, i]);
                    }
                }
                else
                {
                    xValues = new double[d.dataPoints.GetLength(1)];
                    yValues = new double[d.dataPoints.GetLength(1)];

                    // The 2-D array is stored row by row, so row 0 (x) fills the first 8*n bytes
                    // and row 1 (y) starts right after it. Each copy moves n 8-byte doubles.
                    Buffer.BlockCopy(d.dataPoints, 0, xValues, 0, 8 * xValues.Length);
                    Buffer.BlockCopy(d.dataPoints, 8 * yValues.Length, yValues, 0, 8 * yValues.Length);
                }

                PointPairList list2 = new PointPairList();
                if (useSameYBase)
                {
                    for (int i = 0; i < d.dataPoints.GetLength(1); i++)
                    {
                        // Each bar runs from y minus to y plus the point's base value. Example:
                        // y=10 with base 2 draws from 8 to 12.
                        var pos = yValues[i] + d.hiLowBaseValues[i];
                        var neg = yValues[i] - d.hiLowBaseValues[i];

                        list2.Add(xValues[i], pos, neg);
                    }
                }

                if (xValues.Length == 1)
                {
                    item = this.getOneDataPoinCurve(xValues, yValues, d.label, lineColor);
                }

                if (item == null)
                {
                    // The curve is created in black and recolored at the end. When the line is
                    // hidden, a diamond symbol is forced so the points stay visible.
                    LineItem litem = new LineItem(d.label, xValues, yValues,
                        Color.Black, d.lineVisible ? symbolType : ZedGraph.SymbolType.Diamond);

                    litem.Line.IsAntiAlias = false;

                    litem.Line.Style = lineStyle;
                    litem.Line.IsVisible = d.lineVisible; // if == false the line won't be shown.
                    litem.Line.Width = d.lineWidth;
                    litem.Symbol.Size = d.symbolSize;
                    litem.Symbol.Fill = new Fill(lineColor);
                    litem.Symbol.IsAntiAlias = false;

                    if (d.fillArea)
                    {
                        // The area under the line uses the curve color at the panel's alpha.
                        litem.Line.Fill = new Fill(Color.FromArgb(alpha, lineColor));
                    }
                    item = litem;
                }


                if (useSameYBase)
                {
                    ErrorBarItem bar = this.graphPane.AddErrorBar("", list2, lineColor);
                    bar.Bar.PenWidth = 0.1F;
                    bar.Bar.Symbol.IsVisible = false;
                    bar.Bar.Symbol.Type = ZedGraph.SymbolType.HDash;
                    bar.Bar.Symbol.Border.Width = 0.1F;
                    bar.Bar.Symbol.IsVisible = true;
                    bar.Bar.Symbol.Size = 3;
                }

                // Applies the final color to whichever curve type was built.
                item.Color = lineColor;
            }

            return item;
        }

        private CurveItem getOneDataPoinCurve(double[] xValues, double[] yValues, string label, Color lineColor)
        {
            if (this.oneDataPointBehavior == OneDataPointBehavior.ShowBar)
            {
                // Math.Min(204,255) is 204 and Math.Max(204,0) is 204, so every single-point bar
                // gets alpha 204.
                int alpha = Math.Max(Math.Min(204, 255), 0); // 20% out of 255 shade -> 25, %80 ->204
                lineColor = Color.FromArgb(alpha, lineColor);
                BarItem b = new BarItem(label, xValues, yValues, lineColor);
                Fill fill = new Fill(lineColor);
                // Clearing the secondary gradient color gives the bar a flat fill.
                fill.SecondaryValueGradientColor = Color.Empty;
                b.Bar.Fill = fill;

                return b;
            }
            else if (this.oneDataPointBehavior == OneDataPointBehavior.ShowPoint)
            {
                // Returning null makes processDataSet draw the single point as an ordinary
                // LineItem.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Transforms an X value on the graph into a screen coordinate.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public int getX(double x)
        {
            // Converts an x scale value to a horizontal pixel position; the y value passed is
            // irrelevant to the result.
            return (int)this.graphPane.GeneralTransform(x, 0, CoordType.AxisXYScale).X;
        }
        /// <summary>
        /// Transforms an Y value on the  graph into a screen coordinate.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public int getY(double y)
        {
            // Unlike getX, this measures against the Y2 axis scale, not the Y axis.
            return (int)this.graphPane.GeneralTransform(0, y, CoordType.AxisXY2Scale).Y;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="width"></param>
        public virtual void setSelection(float x, float width)
        {
            // AxisChange runs first so the Y limits copied into the outline are current. Example:
            // x=2 with width 3 stores x values 2,2,5,5,2. Y autoscaling is turned off, and the
            // overlay bounds are recomputed exactly as in LineChartPanel_Resize.
            this.graphControl.AxisChange();
            this.selection.dataPoints[0, 0] = x;
            this.selection.dataPoints[0, 1] = x;
            this.selection.dataPoints[0, 2] = x + width;
            this.selection.dataPoints[0, 3] = x + width;
            this.selection.dataPoints[0, 4] = this.selection.dataPoints[0, 0];


            this.selection.dataPoints[1, 0] = (float)this.graphPane.YAxis.Scale.Min;
            this.selection.dataPoints[1, 1] = (float)this.graphPane.YAxis.Scale.Max;
            this.selection.dataPoints[1, 2] = (float)this.graphPane.YAxis.Scale.Max;
            this.selection.dataPoints[1, 3] = (float)this.graphPane.YAxis.Scale.Min;
            this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];

            this.graphPane.YAxis.Scale.MaxAuto = false;
            this.graphPane.YAxis.Scale.MinAuto = false;

            PointF ptl = this.graphPane.GeneralTransform(graphPane.XAxis.Scale.Min, graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale); // top left
            PointF pbr = this.graphPane.GeneralTransform(graphPane.XAxis.Scale.Max, graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale); // bottom right
            selectionPanel.setBoundries((int)ptl.X, (int)pbr.Y - 1, (int)pbr.X, (int)ptl.Y - 1);


        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="width"></param>
        public void getSelection(out float x, out float width)
        {
            x = (float)this.selection.dataPoints[0, 0];
            // The width is the right edge minus the left edge of the stored outline.
            width = (float)this.selection.dataPoints[0, 2] - x;
        }

        /// <summary>
        /// Force the graph into showing certian x-axis limits.
        /// This function is used to show just the portion of 
        /// the signal selected when watching data points (vs. whole).
        /// Adjust the canvas.
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        private void adjust(double x1, double x2)
        {
            // The selection's x values are converted to pixels and the overlay bounds refreshed.
            // The rectangle is then given zero height and zero top, because only its horizontal
            // extent is used, before the overlay is shown.
            int x1pos = this.getX(x1);
            int x2pos = this.getX(x2);

            LineChartPanel_Resize(this, null);
            this.selectionPanel.setSelection(new Rectangle(x1pos, 0, x2pos - x1pos, 0), false, AdjustmentMode.X_Axis);
            this.selectionPanel.Visible = true;


        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="handler"></param>
        public void addSelectionHandler(SelectionChangedEventHandler handler)
        {
            // Subscribes directly to the overlay's pixel-space event, not to the panel's
            // SelectionChanged.
            this.selectionPanel.SelectionChanged += handler;
        }

        /// <summary>
        /// Empties this ChartPanel.
        /// </summary>
        public void clear()
        {
            // chartData is emptied first, so the refresh triggered by setting ShowSelection finds
            // no data and skips the rebuild. The pane is then cleared explicitly.
            this.chartData.Clear();
            this.ShowSelection = false;
            this.graphPane.CurveList.Clear();
            this.ClearGraphObjectList();
            this.repaintMe();
        }

        public void ClearGraphObjectList()
        {
            // Both lists must be cleared; clearing only the pane's list would let refreshChart
            // copy graphElements back in.
            this.graphPane.GraphObjList.Clear();
            this.graphElements.Clear();
        }

        /// <summary>
        /// This function assumes that the chart data has been altered.
        /// </summary>
        public void repaintMe()
        {
            // Rebuilds the pane from chartData and then repaints the control.
            this.refreshChart();
            this.Refresh();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getMinXValue()
        {
            // Takes the first x of each dataset, so it relies on ascending x. With no datasets it
            // returns double.MaxValue, and a dataset with no points makes the index access throw.
            double val = double.MaxValue;
            foreach (DataSet d in this.chartData)
            {
                val = Math.Min(d.dataPoints[0, 0], val);
            }

            return val;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getMaxXValue()
        {
            // Takes the last x of each dataset, so it relies on ascending x. With no datasets it
            // returns double.MinValue.
            double val = double.MinValue;
            foreach (DataSet d in this.chartData)
            {
                val = Math.Max(d.dataPoints[0, d.dataPoints.GetLength(1) - 1], val);
            }

            return val;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getSelectionMaxY()
        {

            if ((this.allowManualSelection = (this.selection != null)))
            {
                double selectionLowerBound = this.selection.dataPoints[0, 0];
                double selectionUpperBound = (float)this.selection.dataPoints[0, 2];
                int pos = -1;
                // The first dataset's x values locate the first point at or past the selection's
                // left edge. That same index then starts the scan in every dataset, so the
                // datasets are taken to share one x grid.
                for (int i = 0; i < this.chartData[0].dataPoints.GetLength(1) && pos < 0; i++)
                {
                    if (selectionLowerBound <= this.chartData[0].dataPoints[0, i])
                        pos = i;
                }

                if (pos >= 0)
                {
                    double maxY = double.MinValue;
                    foreach (DataSet d in this.chartData)
                    {
                        // The scan stops at the first x beyond the right edge. Example: with x =
                        // 1,2,3,4 and a selection from 1.5 to 3.2, pos is 1 and points 1 and 2 are
                        // compared. If no point is in range, the result stays at double.MinValue.
                        for (int i = pos; i < d.dataPoints.GetLength(1) && d.dataPoints[0, i] <= selectionUpperBound; i++)
                        {
                            maxY = Math.Max(d.dataPoints[1, i], maxY);
                        }
                    }

                    return maxY;
                }
            }

            // Returns 0 when no point of the first dataset lies at or past the selection start.
            return 0;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getSelectionMinY()
        {
            if ((this.allowManualSelection = (this.selection != null)))
            {
                double selectionLowerBound = this.selection.dataPoints[0, 0];
                double selectionUpperBound = (float)this.selection.dataPoints[0, 2];
                int pos = -1;
                // Same search as getSelectionMaxY: the start index comes from the first dataset
                // and is reused for every dataset.
                for (int i = 0; i < this.chartData[0].dataPoints.GetLength(1) && pos < 0; i++)
                {
                    if (selectionLowerBound <= this.chartData[0].dataPoints[0, i])
                        pos = i;
                }

                if (pos >= 0)
                {
                    double minY = double.MaxValue;
                    foreach (DataSet d in this.chartData)
                    {
                        // If no point falls inside the range, minY stays at double.MaxValue.
                        for (int i = pos; i < d.dataPoints.GetLength(1) && d.dataPoints[0, i] <= selectionUpperBound; i++)
                        {
                            minY = Math.Min(d.dataPoints[1, i], minY);
                        }
                    }

                    return minY;
                }
            }

            return 0;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getMaxY()
        {
            return this.graphPane.YAxis.Scale.Max;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getMinY()
        {
            return this.graphPane.YAxis.Scale.Min;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getMaxX()
        {
            return this.graphPane.XAxis.Scale.Max;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double getMinX()
        {
            return this.graphPane.XAxis.Scale.Min;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="axis"></param>
        public void setXAxis(XAxis axis)
        {
            // Copies the limits, steps, magnitude, base tic and label gap. Other X axis settings,
            // such as the auto flags, are left as they are.
            this.graphPane.XAxis.Scale.Min = axis.Scale.Min;
            this.graphPane.XAxis.Scale.Max = axis.Scale.Max;
            this.graphPane.XAxis.Scale.MinorStep = axis.Scale.MinorStep;
            this.graphPane.XAxis.Scale.MajorStep = axis.Scale.MajorStep;
            this.graphPane.XAxis.Scale.Mag = axis.Scale.Mag;
            this.graphPane.XAxis.Scale.BaseTic = axis.Scale.BaseTic;
            this.graphPane.XAxis.Scale.LabelGap = axis.Scale.LabelGap;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="axis"></param>
        public void setYAxis(YAxis axis)
        {
            // The selection's top y is updated before the refresh. If the selection is showing,
            // the refresh then overwrites the selection's y corners from the current scale, and
            // only afterwards are the new scale values copied in.
            this.selection.dataPoints[1, 1] = (float)axis.Scale.Max;
            this.selection.dataPoints[1, 2] = (float)axis.Scale.Max;

            this.refreshChart();

            this.graphPane.YAxis.Scale.Min = axis.Scale.Min;
            this.graphPane.YAxis.Scale.Max = axis.Scale.Max;
            this.graphPane.YAxis.Scale.MinorStep = axis.Scale.MinorStep;
            this.graphPane.YAxis.Scale.MajorStep = axis.Scale.MajorStep;
            this.graphPane.YAxis.Scale.Mag = axis.Scale.Mag;
            this.graphPane.YAxis.Scale.BaseTic = axis.Scale.BaseTic;
            this.graphPane.YAxis.Scale.LabelGap = axis.Scale.LabelGap;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override GraphPane getGraphPane()
        {
            return this.graphPane;
        }


        ~LineChartPanel()
        {
            // Detaches every SelectionChanged subscriber when the object is finalized.
            this.SelectionChanged = null;
        }


        public override void Dispose()
        {
            // Disposes the three menu items this class owns and detaches the handlers it attached
            // to itself, the overlay and the graph control, then hands over to the base Dispose.
            showPointLabelsMenu.Dispose();
            useLogScaleItem.Dispose();
            saveChartData.Dispose();

            this.Resize -= new EventHandler(LineChartPanel_Resize);
            this.selectionPanel.SelectionChanged -= new SelectionChangedEventHandler(selectionPanel_SelectionChanged);

            if (this._graphControl != null)
            {
                this._graphControl.MouseMove -= LineChartPanel_MouseMove;
                this._graphControl.MouseClick -= this.GraphControl_MouseClick;
            }

            base.Dispose();
        }

        private void dispose()
        {
            // The graph control is disposed on the thread that owns it; other threads marshal the
            // call through Invoke.
            if (this.graphControl.InvokeRequired)
            {
                this.graphControl.Invoke(new Action(this.dispose));
            }
            else
            {
                this.graphControl.Dispose();
            }
        }

        public ZedGraphControl getGraphControl()
        {
            return graphControl;
        }

        public bool UseLogScale 
        {
            get
            {
                // The log scale state lives only in the menu item's check mark. Setting it neither
                // relabels the axis nor rebuilds the chart; setLogScale does both.
                return this.useLogScaleItem.Checked;
            }
            set
            {
                this.useLogScaleItem.Checked = value;
            }
        }

        public ColorGenerator ColorGenerator
        {
            // Write-only. The new generator is used at the next refresh.
            set { this.colorGenerator = value; }
        }

        public void setGraphControl(ZedGraphControl graphControl)
        {
            // Only assigns the control; mouse handlers are attached in initializeGraphControl, not
            // here.
            this.graphControl = graphControl;
        }
    }
}
