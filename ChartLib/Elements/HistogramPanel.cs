using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZedGraph;
using ChartLib.Elements.Histograms;
using GuiTemplates.Coloring;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using GuiTemplates;

namespace ChartLib.Elements {
  /// <summary> Make sure the number for the GraphObj ZOrder [Depth] don't overlap! </summary>
  public class HistogramPanel : GenericTELVOTROChartPanel {

    /// <summary> If enabled the total nr of buckets will be shown in the plot. </summary>
    public static bool SHOW_NR_OF_BUCKETS_IN_PLOT = false;


    public event HistogramBuiltHandler HistogramBuilt;
    public event HistogramBuiltHandler HistogramBuilding;
    private bool shifted = true;
    private bool homogenize = true;
    protected List<DataSet1D> chartData = new List<DataSet1D>();
    private AHistogramBinStrategy binStrategy = new OMBQuantileHistogramBinStrategy();
    private int minBinNumber = 0;
    private List<ToolStripItem> customMenuItems = new List<ToolStripItem>();
    protected ToolStripMenuItem shiftedItem = new ToolStripMenuItem();
    protected ToolStripMenuItem saveChartData = new ToolStripMenuItem("Save Chart Data");
    public ColorGenerator colorGenerator = new ColorGenerator();
    protected DataSet selection = new DataSet(new double[5],
      new double[5], "", true,
     true, GuiTemplates.TemplateColors.TELVOTRO_GREEN,
     DashStyle.Solid, null, 7.2f, SymbolType.None);
    private SelectionPanel selectionPanel = null;
    protected bool allowManualSelection = false;

    /// <summary> Uses either overlapping or grid bins for the calculation of the distribution. </summary>
    public HistogramPanel(bool shifted = false, bool homogenize = true) {
      this.shifted = shifted;
      this.homogenize = homogenize;
      this.setFontSize(12);
      // Only allow zooming in:
      this.graphControl.ZoomStepFraction = 0.0;
      this.shiftedItem.Text = "Use Shifted Bins";
      this.saveChartData.Click += SaveChartData_Click;
      this.shiftedItem.Click += new EventHandler(shiftedItem_Click);
      this.setYLabel(this.homogenize ? "Frequency" : "Counts");
    }

    /// <summary> Opens a file dialog to select the export location of a tab separated file with the chart data.</summary>
    private void SaveChartData_Click(object sender, EventArgs e) {
      SaveFileDialog fileDialog = SmartFileDialog.getSaveFileDialog("HistogramChartData");
      fileDialog.Filter = "Tab separated xls File (*.xls)|*.xls";
      fileDialog.FileName = EnvironmentVariables.FileUtil.toValidFileName(this.getTitle()) + ".xls";
      if (fileDialog.ShowDialog() == DialogResult.OK) {
        this.exportChartData(fileDialog.FileName);
      }
      fileDialog.Dispose();
    }

    public void exportChartData(string file) {
      // The writer is not wrapped in using, so an exception while writing leaves the file open.
      StreamWriter writer = new StreamWriter(file);
      writer.WriteLine("Class\tValue");
      foreach (DataSet1D data in this.chartData) {
        foreach (double value in data.dataPoints) {
          // One row per raw value, labelled with its set, so values of all sets form a single long
          // table.
          writer.WriteLine(data.label + "\t" + value);
        }
      }
      writer.Close();
    }

    public AHistogramBinStrategy BinStrategy {
      get {
        return binStrategy;
      }
      set {
        binStrategy = value;
      }
    }

    /// <summary> Minimum number of bins that have to be obtained. </summary>
    public int MinimumNrOfBins {
      get {
        return minBinNumber;
      }
      set {
        minBinNumber = value;
      }
    }

    /// <summary> Indicates if the current selection is visible. </summary>
    public bool ShowSelection {
      get {
        if (selection != null) {
          return this.selection.visible;
        } else return false;
      }
      set {
        if (this.selection != null) {
          this.selection.visible = value;
          if (this.graphPane != null) {
            this.refreshChart();
          }
        }
      }
    }
    /// <summary> This event is raised once the selection has been changed. The event source is *this.</summary>
    public event ChartSelectionChangedEventHandler SelectionChanged;

    /// <summary> Allows manually selecting a certain area. </summary>
    public void InitSelectionPanel() {
      this.allowManualSelection = true;
      selectionPanel = new SelectionPanel();
      selectionPanel.Visible = false;
      selectionPanel.Dock = DockStyle.Fill;
      this.graphControl.MouseMove += LineChartPanel_MouseMove;
      this.ShowSelection = false;
      Controls.Add(selectionPanel);
      selectionPanel.BringToFront();
      // Detaching before attaching keeps the handler from being registered twice if this is called
      // again.
      selectionPanel.SelectionChanged -= new SelectionChangedEventHandler(selectionPanel_SelectionChanged);
      selectionPanel.SelectionChanged += new SelectionChangedEventHandler(selectionPanel_SelectionChanged);
      Resize -= new EventHandler(LineChartPanel_Resize);
      Resize += new EventHandler(LineChartPanel_Resize);
    }

    private void selectionPanel_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      Rectangle selection = e.selection;
      double from, to;
      // Retreive the from and to values on the X-Axis:
      double dummy;
      // Only the x results are used; the y output is discarded.
      graphPane.ReverseTransform(new PointF(selection.X, selection.Y), out from, out dummy);
      graphPane.ReverseTransform(new PointF(selection.X + selection.Width, selection.Y), out to, out dummy);
      this.setSelection((float)from, (float)(to - from));
      this.OnSelectionChanged(new ChartSelectionChangedEventArgs(from, to));
      this.refreshChart();
    }

    /// <summary> Modifies the mask around the selected data.
    /// This might also result in modification of the selection.</summary>
    public virtual void setSelection(float x, float width) {
      // AxisChange runs first so the Y scale and transforms read below reflect the current data.
      this.graphControl.AxisChange();
      this.selection.dataPoints[0, 0] = x;
      this.selection.dataPoints[0, 1] = x;
      this.selection.dataPoints[0, 2] = x + width;
      this.selection.dataPoints[0, 3] = x + width;
      // The fifth point repeats the first to close the outline.
      this.selection.dataPoints[0, 4] = this.selection.dataPoints[0, 0];

      this.selection.dataPoints[1, 0] = (float)this.graphPane.YAxis.Scale.Min;
      this.selection.dataPoints[1, 1] = (float)this.graphPane.YAxis.Scale.Max;
      this.selection.dataPoints[1, 2] = (float)this.graphPane.YAxis.Scale.Max;
      this.selection.dataPoints[1, 3] = (float)this.graphPane.YAxis.Scale.Min;
      this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];
      // Fixing the Y range keeps the selection mask aligned with the axis it was computed from.
      this.graphPane.YAxis.Scale.MaxAuto = false;
      this.graphPane.YAxis.Scale.MinAuto = false;
      // Get the boundries:
      PointF topLeft = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Min, this.graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
      PointF botRight = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Max, this.graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);
      // ... and set them for the selection panel!
      this.selectionPanel.setBoundries((int)topLeft.X, (int)botRight.Y - 1, (int)botRight.X, (int)topLeft.Y - 1);
    }

    protected virtual void OnSelectionChanged(ChartSelectionChangedEventArgs e) {
      if (this.SelectionChanged != null) {
        SelectionChanged(this, e);
      }
    }

    private void LineChartPanel_MouseMove(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.None && this.allowManualSelection) {
        if (this.ShowSelection) {
          PointF px1 = this.graphPane.GeneralTransform(this.selection.dataPoints[0, 0], this.graphPane.YAxis.Scale.Min, CoordType.AxisXYScale);
          PointF px2 = this.graphPane.GeneralTransform(this.selection.dataPoints[0, 2], this.graphPane.YAxis.Scale.Max, CoordType.AxisXYScale);
          // Within 7 pixels of either selection edge and inside the plot height, hovering opens
          // the adjustable selection panel, unless it is already shown.
          if (((e.X >= px1.X - 7 && e.X <= px1.X + 7) || (e.X >= px2.X - 7 && e.X <= px2.X + 7))
            && e.Y <= px1.Y && e.Y >= px2.Y && !selectionPanel.Visible) {
            this.adjust(this.selection.dataPoints[0, 0], this.selection.dataPoints[0, 2]);
          }
        }
      }
    }

    /// <summary> Returns the current X-coordinates of the selected area. Can either be (-1,-1) or a regular x/width-pair.
    /// The y-coordinates are not supported!</summary>
    public void getSelection(out float x, out float width) {
      // The x range is held in the first and third corners of the closed five-point outline.
      x = (float)selection.dataPoints[0, 0];
      width = (float)this.selection.dataPoints[0, 2] - x;
    }

    private void adjust(double x1, double x2) {
      int start = this.getX(x1);
      int end = this.getX(x2);
      // Required to make sure the selection panel stretches.
      this.LineChartPanel_Resize(this, null);
      selectionPanel.setSelection(new Rectangle(start, 0, end - start, 0), false, AdjustmentMode.X_Axis);
      this.selectionPanel.Visible = true;
    }

    /// <summary> Gets the on-screen X-position in pixels. </summary>
    public int getX(double x) {
      return (int)this.graphPane.GeneralTransform(x, 0, CoordType.AxisXYScale).X;
    }

    /// <summary> Gets the on-screen Y-position in pixels. </summary>
    public int getY(double y) {
      return (int)this.graphPane.GeneralTransform(0, y, CoordType.AxisXY2Scale).Y;
    }

    public void LineChartPanel_Resize(object sender, EventArgs e) {
      // Get the boundries:
      PointF topLeft = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Min, this.graphPane.Y2Axis.Scale.Min, CoordType.AxisXY2Scale);
      PointF botRight = this.graphPane.GeneralTransform(this.graphPane.XAxis.Scale.Max, this.graphPane.Y2Axis.Scale.Max, CoordType.AxisXY2Scale);
      // ... and set them for the selection panel!
      this.selectionPanel.setBoundries((int)topLeft.X, (int)botRight.Y - 1, (int)botRight.X, (int)topLeft.Y - 1);
    }

    public bool Homogenize {
      get {
        return homogenize;
      }
      set {
        homogenize = value;
      }
    }

    public ColorGenerator ColorGenerator {
      set {
        this.colorGenerator = value;
      }

    }

    private void shiftedItem_Click(object sender, EventArgs e) {
      // Toggles between shifted and grid bars and redraws with the new bucket layout.
      this.shifted = !this.shifted;
      this.shiftedItem.Checked = this.shifted;
      this.refreshChart();
      // If both histograms are stacked or shifted, the axis don't have to be updated:
      this.resetAxis(false);
    }

    protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
      List<ToolStripItem> items = new List<ToolStripItem>();
      this.shiftedItem.Checked = this.shifted;
      items.Add(this.shiftedItem);
      items.Add(this.saveChartData);
      items.AddRange(this.customMenuItems);
      return items;
    }

    /// <summary> Allows to define a custom set of MenuStripItems that is added to this panels context menu. </summary>
    public void setCustomMenuStripItems(IEnumerable<ToolStripItem> items) {
      this.customMenuItems.Clear();
      if (items != null) {
        this.customMenuItems.AddRange(items);
      }
    }

    /// <summary> Allows to assign a data object (e.g. the creator) to this panel. </summary>
    public object Root { get; set; }

    /// <summary> Gets or sets the group identification key. </summary>
    /// <value>The group identification key.</value>
    public object GroupKey { get; set; }

    #region implemented abstract members of Histogram

    public override GraphPane getGraphPane() {
      return this.graphPane;
    }

    public ZedGraphControl getGraphControl() {
      return this.graphControl;
    }



    protected override void initGraphPane() {
      base.initGraphPane();
      this.graphPane.IsFontsScaled = false;
    }

    public void addData(DataSet1D data) {
      this.chartData.Add(data);
    }
    public void addData(DataSet1D[] data) {
      foreach (DataSet1D curData in data) {
        // Null and empty sets are skipped here, unlike the single-set overload.
        if (curData != null && curData.dataPoints.Length > 0) {
          this.chartData.Add(curData);
        }
      }
    }



    protected override void Dispose(bool disposing) {
      // Exceptions during teardown are swallowed so disposal never throws.
      try {
        this.chartData.Clear();
        this.graphPane.CurveList.Clear();
        this.graphControl.Dispose();
        base.Dispose(disposing);
      } catch (Exception) {
      }
    }

    public virtual void refreshChart() {
      this.graphPane.CurveList.Clear();
      double maxXValue = Double.MinValue;
      double minXValue = Double.MaxValue;
      List<double> allValues = new List<double>();
      int maxBucketNr = 0;
      int j1 = 0;
      Color[] colors = colorGenerator.getColors(this.chartData.Count, 255);
      // compute max and min value along the x-axis:
      foreach (DataSet1D data in this.chartData) {
        if (data.visible) {
          allValues.AddRange(data.dataPoints);
          // The bucket count is the largest any visible set asks for, so every set shares the same
          // bucket grid.
          maxBucketNr = Math.Max(maxBucketNr, binStrategy.getAppropriateBinNr(data.dataPoints));
          // Assumes dataPoints is sorted ascending: the last element is taken as the maximum and
          // the first as the minimum.
          maxXValue = Math.Max(maxXValue, data.dataPoints[data.dataPoints.Length - 1]);
          minXValue = Math.Min(minXValue, data.dataPoints[0]);
          // A colour picked here is stored on the set, so later refreshes keep it even if the set
          // order changes.
          Color userColor = data.userColor.HasValue ? data.userColor.Value : colors[j1++];
          data.userColor = userColor;
        }
      }
      int nrOfBuckets = Math.Max(minBinNumber, maxBucketNr);
      // Compute the width of each bucket:
      double databucketWidth = (maxXValue - minXValue) / nrOfBuckets;
      // Divides by the count of all sets, visible or not, so hidden sets still reserve a slot.
      double bucketWidth = shifted ? databucketWidth / this.chartData.Count : databucketWidth;
      this.graphPane.GraphObjList.Clear();
      if (SHOW_NR_OF_BUCKETS_IN_PLOT) {
        this.addTextItem("Nr of Buckets: " + nrOfBuckets.ToString(), 0.025, 0.075, CoordType.ChartFraction, Color.Gray, 11f, true, AlignH.Left, AlignV.Center);
      }

      // Now plot each set:
      int j = 1;
      if (this.HistogramBuilding != null) {
        this.HistogramBuilding(this, new HistogramBuiltEventArgs(this.graphPane, this.chartData, this.homogenize));
      }
      // Backwards to match the colors...
      for (int i = this.chartData.Count - 1; i >= 0; i--) {
        DataSet1D data = this.chartData[i];
        if (data.visible) {
          // Create for each data point one bin:
          double[,] points = new double[2, nrOfBuckets];
          int lastBinCount = 0;
          int i1 = 1;
          // In shifted mode each set takes its own sub-slot of width bucketWidth inside a data
          // bucket; set j is centred at its slot. Example: min 0, databucketWidth 1, three sets
          // gives bucketWidth 1/3 and set 1 starts at 0.1667.
          double currxValue = minXValue + (bucketWidth * j - (bucketWidth / 2));
          if (!this.shifted) {
            currxValue = minXValue;
          }
          // Compute the points:
          double limit = minXValue + i1 * databucketWidth;
          for (int x = 0; x < data.dataPoints.Length; x++) {
            // Empty bins are emitted with count zero while the value has passed their upper limit.
            while (data.dataPoints[x] > limit) {
              // Min
              points[0, i1 - 1] = currxValue;
              // Cur
              points[1, i1 - 1] = lastBinCount;
              lastBinCount = 0;
              i1++;
              limit = minXValue + i1 * databucketWidth;
              // Once the last index is reached, the limit is pushed past the maximum so the
              // remaining values all fall into this bin and i1 cannot run beyond the array.
              if (i1 == points.GetLength(1)) {
                // Force the last bin to have the correct width, even if the adjustment from double to integer conversions,
                // that might have occurred when calculating the number of bins, for example.
                limit = maxXValue + 1;
              }
              currxValue += databucketWidth;
            }
            if (data.dataPoints[x] <= limit) {
              lastBinCount++;
            }
          }
          // Add the last bin:
          if (!(i1 > points.GetLength(1))) {
            points[0, i1 - 1] = currxValue;
            points[1, i1 - 1] = lastBinCount;
          }
          Color curLineColor = data.userColor.Value;
          processDataSet(points, bucketWidth,databucketWidth, data.label, curLineColor, data.dashStyle, shifted ? 200 : 160);
          j++;
        }
      }
      // The selection box height follows the current Y scale, which is then frozen so autoscaling
      // does not move it.
      if (this.ShowSelection) {
        this.selection.dataPoints[1, 0] = (float)this.graphPane.YAxis.Scale.Min;
        this.selection.dataPoints[1, 1] = (float)this.graphPane.YAxis.Scale.Max;
        this.selection.dataPoints[1, 2] = (float)this.graphPane.YAxis.Scale.Max;
        this.selection.dataPoints[1, 3] = (float)this.graphPane.YAxis.Scale.Min;
        this.selection.dataPoints[1, 4] = this.selection.dataPoints[1, 0];
        this.graphPane.YAxis.Scale.MaxAuto = false;
        this.graphPane.YAxis.Scale.MinAuto = false;
        BoxObj box = new BoxObj(this.selection.dataPoints[0, 0],0,this.selection.dataPoints[0, 2]-this.selection.dataPoints[0, 0],1,
          TemplateColors.TELVOTRO_GREEN, Color.FromArgb(13,TemplateColors.TELVOTRO_GREEN));
        box.Border.Style =DashStyle.Dash;
        // X is in data units while Y spans the chart fraction 0..1, so the box always covers the
        // full plot height.
        box.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
        box.IsClippedToChartRect = true;
        box.ZOrder = ZOrder.D_BehindAxis;
        this.graphPane.GraphObjList.Add(box);
      }
      // Pads the default zoom by one bucket on each side so edge bars are not clipped.
      this.DefaultZoomLevel = new GenericTELVOTROChartPanel.ZoomSetting(minXValue - databucketWidth, maxXValue + databucketWidth);
      this.graphControl.AxisChange();
      if (this.HistogramBuilt != null) {
        this.HistogramBuilt(this, new HistogramBuiltEventArgs(this.graphPane, this.chartData, this.homogenize));
      }
    }

    protected virtual void processDataSet(double[,] data, double drawingWidth, double stepWidth, string label,
      Color lineColor, DashStyle lineStyle = DashStyle.Solid, int alpha = 200) {
      PointPairList list = new PointPairList();
      double sum = 0;
      for (int i = 0; i < data.GetLength(1); i++) {
        sum += data[1, i];
      }
      for (int i = 0; i < data.GetLength(1); i++) {
        // Normalised as count / total / bucket width so the bars integrate to one; e.g. 5 of 20
        // values in width 0.5 gives 0.5. A set whose bins sum to zero yields NaN.
        double curCount=this.homogenize ? data[1, i] / sum/ stepWidth : data[1,i];
        if (this.shifted) {
          // Shifted bars are centred on their x value; grid bars start at it.
          list.Add(data[0, i] - drawingWidth / 2, 0);
          list.Add(data[0, i] - drawingWidth / 2, curCount);
          list.Add(data[0, i] + drawingWidth / 2, curCount);
          list.Add(data[0, i] + drawingWidth / 2, 0);
        } else {
          list.Add( data[0, i]          , 0);
          list.Add( data[0, i]            , curCount);
          list.Add(data[0, i] +drawingWidth, curCount);
          list.Add( data[0, i] + drawingWidth, 0);
        }
      }
      LineItem boxItem = this.graphPane.AddCurve(label, list, Color.Black, SymbolType.None);
      boxItem.Line.IsAntiAlias = false;
      boxItem.Line.Style = lineStyle;
      boxItem.Color = Color.Black;
      // Allow easier change of colors, including the legend representation
      boxItem.Symbol.Fill = new Fill(lineColor);
      boxItem.Line.Fill = new Fill(Color.FromArgb(alpha, lineColor));
    }

    /// <summary> Removes all data from this histogram. Can be helpful if you implement real-time updates.</summary>
    public void clear() {
      this.chartData.Clear();
      this.graphPane.CurveList.Clear();
      this.repaintMe();
    }

    public void repaintMe() {
      this.Refresh();
    }


    #endregion
  }

}
