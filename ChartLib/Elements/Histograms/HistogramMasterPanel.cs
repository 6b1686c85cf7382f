/*
 * Reads a collection of objects by reflection and draws one histogram for each field or method
 * marked with HistogramValue that is shown for the given software version, grouping each member's
 * double values by a class name. initializeGUI shows a loading image, then, once the window handle
 * exists, a background task runs loadHistogramData and buildCharts, and buildCharts moves itself
 * onto the UI thread. A failed load replaces the content with an error label. The finished charts
 * sit in a two-column TableLayoutPanel above a "Save as PDF" link, and events let callers watch
 * loading, adjust each histogram and choose the export file name. FlushAll and RebuildAll tear
 * down and recreate that table after a build.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Threading.Tasks;
using Telerik.WinControls.UI;
using EnvironmentVariables;
using GuiTemplates;
using Telerik.WinControls;
using System.Drawing.Drawing2D;
using ChartLib.PDF;
using ChartLib.Properties;

namespace ChartLib.Elements.Histograms
{
  public class HistogramMasterPanel : RadPanel, IDisposable
  {
    /// <summary>
    /// When loading starts through initializeGUI, these three progress events are raised on a task
    /// thread, so handlers that touch controls must marshal to the UI thread themselves.
    /// </summary>
    public event HistogramEntryProcessedHandler EntryProcessed;
    public event HistogramEntryProcessedHandler EntryProcessing;
    public event HistogramEntryProcessedHandler BucketProcessing;
    public event HistogramChartPostProcessHandler HistogramGenerated;
    public event ExportNameRequestEventHandler ExportNameRequested;
    public event ChartsFinalizingEventHandler ChartsFinalizing;

    /// <summary>
    /// Colors are used only when a histogram has no more class names than there are colors;
    /// otherwise every dataset in that histogram gets no explicit color.
    /// </summary>
    private Color[] userColors = null;
    private readonly RadPanel blankPanel = new RadPanel();
    private readonly Label blankPanelLabel = new Label();
    private readonly RadPanel loadPanel = new RadPanel();
    private TableLayoutPanel tablePanel = new TableLayoutPanel();

    private IEnumerable<object> dataEntries = null;
    /// <summary>
    /// buildCharts fills this list, keeping only panels that received data, in the order given by
    /// HistogramData.CompareTo.
    /// </summary>
    private List<HistogramPanel> histograms = new List<HistogramPanel>();
    /// <summary>
    /// Panels added through AddChartPanel are placed after the histograms, both in the table and in
    /// the PDF.
    /// </summary>
    private List<AChartPanel> userCharts = new List<AChartPanel>();
    private RadPanel savePanel = new RadPanel();

    /// <summary>
    /// Each HistogramPanel gets this strategy when it is built, so changing BinStrategy later
    /// affects only charts built afterwards.
    /// </summary>
    private AHistogramBinStrategy binStrategy = new OMBQuantileHistogramBinStrategy();

    /// <summary>
    /// Does nothing before buildCharts has finished. It sets hasBeenFlushed, which RebuildAll
    /// requires. Among user charts, only GenericTELVOTROChartPanel instances are flushed.
    /// </summary>
    public void FlushAll() {
      if(hasBeenBuilt) {
        foreach(var panel in histograms) {
          panel.FlushForRebuild();
        }
        foreach(var panel in userCharts) {
          if(panel is GenericTELVOTROChartPanel) {
            ((GenericTELVOTROChartPanel)panel).FlushForRebuild();
          }
        }

        if(tablePanel != null) {
          // Clearing removes the chart panels from the table before it is disposed. Nulling the
          // table makes AutoFitSize skip its work until hookupCharts creates a new table.
          tablePanel.Controls.Clear();
          tablePanel.Dispose();
          tablePanel = null;
        }
        hasBeenFlushed = true;
      }
    }

    /// <summary>
    /// The flag is not reset here, so each later call rebuilds again from the cached chart data.
    /// </summary>
    public void RebuildAll() {
      if(hasBeenFlushed) {
        foreach(var panel in histograms) {
          panel.RebuildFromCache();
        }
        foreach(var panel in userCharts) {
          if(panel is GenericTELVOTROChartPanel) {
            ((GenericTELVOTROChartPanel)panel).RebuildFromCache();
          }
        }
        hookupCharts();
      }
    }

    private bool shifted = true;
    private object root = null;
    private object groupKey = null;
    private SoftwareVersionType softwareVersion = SoftwareVersionType.UNKNOWN;
    private bool hasBeenFlushed = false;
    private bool hasBeenBuilt = false;
    /// <summary>
    /// Only stores settings; no child controls are created until initializeGUI runs.
    /// </summary>
    public HistogramMasterPanel(IEnumerable<object> dataEntries, SoftwareVersionType softwareVersion, Color[] userColors = null, bool shifted = false, object root = null, object groupKey = null) {
      this.root = root;
      this.groupKey = groupKey;
      this.userColors = userColors;
      Dock = DockStyle.Fill;
      AutoScroll = false;
      this.shifted = shifted;
      this.dataEntries = dataEntries;
      this.softwareVersion = softwareVersion;
    }

    /// <summary>
    /// Detaches every event subscriber and disposes all chart panels, but leaves tablePanel and
    /// this control's Controls collection untouched.
    /// </summary>
    public void Cleanup() {
      this.dataEntries = null;
      this.EntryProcessed = null;
      this.EntryProcessing = null;
      this.BucketProcessing = null;
      this.HistogramGenerated = null;
      this.ExportNameRequested = null;
      this.ChartsFinalizing = null;

      foreach(var panel in this.userCharts) {
        panel.Dispose();
      }

      foreach(var panel in this.histograms) {
        panel.Dispose();
      }

      this.userCharts.Clear();
      this.histograms.Clear();

    }
    public AHistogramBinStrategy BinStrategy {
      get { return this.binStrategy; }
      set { this.binStrategy = value; }
    }

    private bool initialized = false;
    /// <summary>
    /// The initialized flag makes the loading sequence run at most once per instance, even if this
    /// is called repeatedly.
    /// </summary>
    public void initializeGUI() {
      if (!initialized) {
        initialized = true;
        initGUI();
      }
    }

    private void initGUI() {
      // When called from a worker thread, it re-posts itself to the UI thread and returns.
      if (InvokeRequired) {
        BeginInvoke(new Action(initGUI));
        return;
      }

      var saveLabel = new LinkLabel() { Text = "Save as PDF...", ActiveLinkColor = Color.FromArgb(194, 41, 42), LinkColor = Color.FromArgb(43, 152, 212), Dock = DockStyle.Fill, AutoSize = false, TextAlign = ContentAlignment.MiddleLeft };
      saveLabel.Click += new EventHandler(saveLabel_Click);

      savePanel.Height = 30;
      savePanel.PanelElement.PanelBorder.BoxStyle = BorderBoxStyle.FourBorders;
      savePanel.PanelElement.PanelBorder.TopWidth = 1f;
      savePanel.PanelElement.PanelBorder.TopColor = TemplateColors.BORDER_LIGHT;
      savePanel.BackColor = Color.White;
      savePanel.Padding = new Padding(0, 1, 0, 0);
      savePanel.Dock = DockStyle.Bottom;
      savePanel.Controls.Add(saveLabel);

      this.Resize += HistogramMasterPanel_Resize;

      loadPanel.Controls.Clear();
      // Clearing first leaves the loading panel as the only child until buildCharts or
      // showLoadError replaces it.
      this.Controls.Clear();

      var label = new RadLabel() { };
      loadPanel.Dock = DockStyle.Fill;
      loadPanel.Controls.Clear();

      label.ImageAlignment = ContentAlignment.MiddleCenter;
      label.Dock = DockStyle.Fill;
      label.AutoSize = false;

      label.Image = Resources.IDLE_TELVOTRO_GIF;
      loadPanel.Controls.Add(label);
      this.Controls.Add(loadPanel);
      // Loading needs a handle because buildCharts calls BeginInvoke. Removing the handler before
      // adding it keeps it subscribed only once.
      if (IsHandleCreated) {
        startLoading();
      } else {
        HandleCreated -= HistogramMasterPanel_HandleCreated;
        HandleCreated += HistogramMasterPanel_HandleCreated;
      }
    }

    private void HistogramMasterPanel_Resize(object sender, EventArgs e) {
      AutoFitSize();
    }

    /// <summary>
    /// Every row except the last gets Width / 13 * 3, using integer division first: a table 660
    /// pixels wide gives 660/13 = 50, then 50*3 = 150. The last row is the spacer from hookupCharts
    /// and takes whatever height is left. Any exception during layout is ignored.
    /// </summary>
    private void AutoFitSize() {
      try {
        if (tablePanel != null) {
          var height = (float)Height;
          for (int i = 0; i < tablePanel.RowStyles.Count - 1; i++) {
            var rowStyle = tablePanel.RowStyles[i];
            rowStyle.Height = tablePanel.Width / 13 * 3;
            height -= rowStyle.Height;
          }

          // For example, a Height of 400 with two 150-pixel chart rows leaves 100 for the spacer.
          // If the chart rows are taller than the panel, the spacer is clamped to 1.
          tablePanel.RowStyles[tablePanel.RowStyles.Count - 1].Height = Math.Max(1, height);
          if (tablePanel != null) {
            tablePanel.Invalidate();
            tablePanel.Refresh();
          }
        }
      } catch { 
      
      }

    }

    private void HistogramMasterPanel_HandleCreated(object sender, EventArgs e) {
      startLoading();
    }

    /// <summary>
    /// A fault in loading or building reaches showLoadError through the OnlyOnFaulted continuation,
    /// carrying the innermost exception.
    /// </summary>
    private void startLoading() {
      Task.Factory.StartNew(reportWorker_DoWork, TaskCreationOptions.AttachedToParent)
        .ContinueWith(t => showLoadError(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Replaces everything, including the loading image, with the error message.
    /// </summary>
    private void showLoadError(Exception error) {
      if (InvokeRequired) {
        BeginInvoke(new Action<Exception>(showLoadError), error);
        return;
      }
      Controls.Clear();
      blankPanelLabel.Text = "Histograms could not be loaded: " + error.Message;
      blankPanelLabel.Dock = DockStyle.Fill;
      blankPanelLabel.TextAlign = ContentAlignment.MiddleCenter;
      blankPanel.Dock = DockStyle.Fill;
      blankPanel.Controls.Clear();
      blankPanel.Controls.Add(blankPanelLabel);
      Controls.Add(blankPanel);
    }

    /// <summary>
    /// Handlers receive this master panel as the sender, not the sender passed in.
    /// </summary>
    protected void OnEntryProcessed(object sender, HistogramEntryProcessedEventArgs data) {
      if (EntryProcessed != null) {
        this.EntryProcessed(this, data);
      }
    }

    protected void OnEntryProcessing(object sender, HistogramEntryProcessedEventArgs data) {
      if (EntryProcessing != null) {
        this.EntryProcessing(this, data);
      }
    }

    protected void OnBucketProcessing(object sender, HistogramEntryProcessedEventArgs data) {
      if (BucketProcessing != null) {
        this.BucketProcessing(this, data);
      }
    }

    /// <summary>
    /// Runs on whatever thread calls it. Data is collected there, and buildCharts hops to the UI
    /// thread itself.
    /// </summary>
    private void reportWorker_DoWork() {
      var data = loadHistogramData(this.dataEntries);
      buildCharts(data);
    }

    /// <summary>
    /// Runs the load synchronously on the caller's thread. It neither shows the loading panel nor
    /// sets the initialized flag.
    /// </summary>
    public void loadData() {
      reportWorker_DoWork();
    }
    public void AddChartPanel(AChartPanel panel) {
      if(panel != null) {
        this.userCharts.Add(panel);
      }
    }
    /// <summary>
    /// Entries are split into buckets of at most 5000: for example, 12000 entries give buckets of
    /// 5000, 5000 and 2000. BucketProcessing fires for each bucket before its entries. An empty
    /// sequence makes First() in loadAssemblyMeta throw, which ends the load.
    /// </summary>
    private Dictionary<string, HistogramData> loadHistogramData(IEnumerable<object> dataEntries) {
      FieldInfo[] fields;
      MethodInfo[] methods;
      MethodInfo foundClassMethod;
      //Store Assembly Meta Data for Class Properties and Methods
      var data = loadAssemblyMeta(out fields, out methods, out foundClassMethod);


      var blockList = new List<List<object>>();
      var entity = new List<object>();
      blockList.Add(entity);
      var maxEntitySize = 5000;
      foreach (var entry in dataEntries) {
        if (entity.Count >= maxEntitySize) {
          entity = new List<object>();
          blockList.Add(entity);
        }
        entity.Add(entry);
      }

      //store class type
      var classType = dataEntries.First().GetType();

      foreach (var subbucket in blockList) {
        OnBucketProcessing(this, new HistogramEntryProcessedEventArgs(subbucket));
        foreach (var e in subbucket) {
          OnEntryProcessing(this, new HistogramEntryProcessedEventArgs(e));

          // When all marked members share one class-method name, the class is resolved once per
          // entry here. Otherwise each HistogramData resolves it per value using its own method
          // name.
          string className = null;
          if (foundClassMethod != null) {
            var resultClassName = foundClassMethod.Invoke(e, null);
            if (resultClassName != null) {
              className = resultClassName.ToString();
            }
          }

          foreach (var field in fields) {
            var classValue = getDouble(field.GetValue(e));
            // NaN and infinite values are dropped. Because getDouble returns NaN for null or
            // non-double values, those are dropped as well.
            if (double.IsNaN(classValue) == false && double.IsInfinity(classValue) == false) {
              if (className != null) {
                // The dictionary is keyed by the member name, matching the keys added in
                // loadAssemblyMeta.
                data[field.Name].addValue(className, classValue);
              } else {
                data[field.Name].addValue(e, classValue);
              }
            }
          }

          foreach (var method in methods) {
            // Marked methods are invoked with no arguments, so each one must take no parameters.
            var resultObject = method.Invoke(e, null);
            double result = getDouble(resultObject);
            if (double.IsNaN(result) == false && double.IsInfinity(result) == false) {
              if (className != null) {
                data[method.Name].addValue(className, result);
              } else {
                data[method.Name].addValue(e, result);
              }
            }
          }

          OnEntryProcessed(this, new HistogramEntryProcessedEventArgs(e));
        }
      }
      return data;
    }

    /// <summary>
    /// Inspects the runtime type of the first entry in the dataEntries field, not the method's
    /// argument. Attributes are looked up including inherited ones. Because data.Add rejects
    /// duplicate keys, a marked field and method with the same name, or two marked overloads, throw
    /// ArgumentException.
    /// </summary>
    private Dictionary<string, HistogramData> loadAssemblyMeta(out FieldInfo[] fields, out MethodInfo[] methods, out MethodInfo singleClassMethod) {
      //store class type
      var classType = dataEntries.First().GetType();
      //Prepare structure mappings
      var data = new Dictionary<string, HistogramData>();
      var classMethods = new HashSet<string>();
      var foundFields = new List<FieldInfo>();
      var foundMethods = new List<MethodInfo>();

      var allFields = classType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      foreach (var field in allFields) {
        if (field.IsDefined(typeof(HistogramValue), true)) {
          var attribute = (HistogramValue)field.GetCustomAttributes(typeof(HistogramValue), true)[0];
          if (attribute.isShown(softwareVersion)) {
            foundFields.Add(field);
            var className = attribute.getClassMethodName();
            classMethods.Add(className);
            data.Add(field.Name, new HistogramData(attribute.getTitle(), className, attribute.getXLabel(), attribute.getOrder()));
          }
        }
      }

      var allMethods = classType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      foreach (var method in allMethods) {
        if (method.IsDefined(typeof(HistogramValue), true)) {
          var attribute = (HistogramValue)method.GetCustomAttributes(typeof(HistogramValue), true)[0];
          if (attribute.isShown(softwareVersion)) {
            foundMethods.Add(method);
            var className = attribute.getClassMethodName();
            classMethods.Add(className);
            data.Add(method.Name, new HistogramData(attribute.getTitle(), className, attribute.getXLabel(), attribute.getOrder()));
          }
        }
      }

      fields = foundFields.ToArray();
      methods = foundMethods.ToArray();
      singleClassMethod = null;
      // A single lookup is possible only when exactly one distinct class-method name was
      // collected. If two marked members name different methods, or nothing is marked, the result
      // stays null.
      if (classMethods.Count == 1) {
        var methodName = classMethods.ToArray()[0];
        singleClassMethod = classType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      }
      return data;
    }

    /// <summary>
    /// Raises ChartsFinalizing first, then builds one panel per HistogramData, sorted by order.
    /// Class names are sorted so that a given userColors index always matches the same class within
    /// a histogram.
    /// </summary>
    private void buildCharts(Dictionary<string, HistogramData> data) {
      if (InvokeRequired) {
        this.BeginInvoke(new Action<Dictionary<string, HistogramData>>(buildCharts), new object[] { data });
        return;
      }
      if (ChartsFinalizing != null) {
        ChartsFinalizing.Invoke(this, new ChartsFinalizingArgs(dataEntries));
      }
      Controls.Clear();
      histograms.Clear();

      var values = data.Values.ToArray();
      Array.Sort(values);
      foreach (var d in values) {
        var panel = new HistogramPanel(shifted, true);
        panel.BinStrategy = BinStrategy;
        panel.Root = root;
        panel.GroupKey = groupKey;
        panel.Dock = DockStyle.Fill;
        panel.setTitle(d.Title);
        panel.setXLabel(d.XLabel);
        var classNames = d.ClassValues.Keys.ToArray();
        Array.Sort(classNames);
        bool hasData = classNames.Length > 0;
        bool hasVisibleData = false;
        for (int i = 0; i < classNames.Length; i++) {
          Color? color;
          // For example, three class names with two user colors gives no colors at all, while two
          // class names with three colors uses the first two.
          if (userColors == null || classNames.Length > userColors.Length) {
            color = new Color?();
          } else {
            color = userColors[i];
          }
          var dataset = new DataSet1D(d.ClassValues[classNames[i]].ToArray(), classNames[i], true, true, color, DashStyle.Solid);
          panel.addData(dataset);
          // This reflects the panel's Visible state after each addData call.
          hasVisibleData = hasVisibleData || panel.Visible;
        }

        // Panels with no class data, or none visible, are skipped: they get no HistogramGenerated
        // event and no place in the table.
        if (hasData && hasVisibleData) {
          OnHistogramChartProcessed(d, panel);
          this.histograms.Add(panel);
          panel.refreshChart();
          panel.resetAxis();
        }
      }
      // Controls.Clear above removed the loading panel, so the table and the save link become the
      // only children.
      this.hookupCharts();
      Controls.Add(savePanel);
      AutoFitSize();
      this.hasBeenBuilt = true;
    }

    /// <summary>
    /// Builds a fresh table with two 50% columns. A 300-pixel row is added for every second chart,
    /// so five charts give three rows, followed by a 10-pixel spacer row holding two blank panels.
    /// AutoFitSize later overrides the 300-pixel heights.
    /// </summary>
    private void hookupCharts() {
      if (this.tablePanel != null) {
        // Clearing before disposing detaches the chart panels, so they can be placed in the new
        // table.
        this.tablePanel.Controls.Clear();
        this.tablePanel.Dispose();
      }
      this.tablePanel = new TableLayoutPanel();
      this.tablePanel.ColumnCount = 2;
      this.tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
      this.tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
      tablePanel.Location = new Point(0, 0);
      tablePanel.Size = new Size(Width, Height);
      tablePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tablePanel.Padding = new Padding(4);
      tablePanel.AutoScroll = true;
      List<RadPanel> allCharts = new List<RadPanel>();
      allCharts.AddRange(this.histograms);
      allCharts.AddRange(this.userCharts);

      var i = 0;
      foreach (var panel in allCharts) {
        if (i % 2 == 0) {
          tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 300F));
        }
        tablePanel.Controls.Add(panel);
        i++;
      }

      tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
      tablePanel.Controls.Add(new BorderlessPanel(DockStyle.Fill));
      tablePanel.Controls.Add(new BorderlessPanel(DockStyle.Fill));
      Controls.Add(tablePanel);
      // Layout is adjusted only once a handle exists; before that, the Resize handler does it.
      if (this.IsHandleCreated) {
        Invalidate();
        AutoFitSize();
      }
    }
    /// <summary>
    /// Drops the entry reference and disposes the table, then disposes the base control. Exceptions
    /// from either step are swallowed so that both steps are attempted.
    /// </summary>
    public void Dispose() {
      try {
        this.dataEntries = null;
        if (tablePanel != null) {
          tablePanel.Dispose();
        }
        tablePanel = null;
        this.Controls.Clear();
      } catch { }

      try {
        base.Dispose();
      } catch { }
    }


    /// <summary>
    /// Raised for each histogram that has data, before it is added to the list and refreshed, so
    /// handlers can still change it.
    /// </summary>
    private void OnHistogramChartProcessed(HistogramData d, HistogramPanel chart) {
      if (HistogramGenerated != null) {
        HistogramGenerated.Invoke(this, new HistogramChartPostProcessEventArgs(chart, d));
      }
    }

    private void saveLabel_Click(object sender, EventArgs e) {
      var saveDialog = SmartFileDialog.getSaveFileDialog("Histograms");
      // The suggested name starts as "Histograms.pdf" and may be replaced by an
      // ExportNameRequested handler.
      saveDialog.FileName = this.OnExportNameRequested("Histograms.pdf", this.root);
      saveDialog.Filter = "Portable Document Format (*.pdf)|*.pdf|All files (*.*)|*.*";

      if (saveDialog.ShowDialog() == DialogResult.OK) {
        this.save(saveDialog.FileName);
      }
      saveDialog.Dispose();
    }


    /// <summary>
    /// Handlers receive the same args object, so a handler that sets ExportFileName changes the
    /// value returned here.
    /// </summary>
    private string OnExportNameRequested(string name, object baseEntity) {
      var args = new ExportNameRequestEventArgs(baseEntity, name);

      if (ExportNameRequested != null) {
        ExportNameRequested(this, args);
      }
      return args.ExportFileName;
    }

    /// <summary>
    /// Pages are 1024 by 640. Each histogram is resized to 400 by 400 and its axis is reset before
    /// its pane is added; this resizes the live on-screen panel too. A chart that throws is left
    /// out without stopping the PDF.
    /// </summary>
    public void save(string destination) {
      var builder = new PDFBuilder("Scoring Report", "Fensatix");
      builder.setPageSize(1024, 640);
      foreach (IChartPanel panel in this.histograms) {
        try {
          if (panel is HistogramPanel) {
            ((HistogramPanel)panel).Size = new Size(400, 400);
            ((HistogramPanel)panel).resetAxis();
          }
          builder.add(panel.getGraphPane());
        } catch { }
      }
      foreach (IChartPanel panel in this.userCharts) {
        try {
          builder.add(panel.getGraphPane());
        } catch { }
      }
      builder.build(destination);
    }

    /// <summary>
    /// Only a boxed double unboxes here. A boxed int such as 5 fails the cast and returns NaN, so
    /// members of other numeric types contribute no values.
    /// </summary>
    public double getDouble(object o) {
      if (o != null) {
        try {
          return (double)o;
        } catch { }
      }
      return double.NaN;
    }

  }

  /// <summary>
  /// Holds one histogram's title, x-axis label and sort order, plus its values grouped by class
  /// name.
  /// </summary>
  public class HistogramData : IComparable<HistogramData> {
    public readonly string XLabel = "";
    public readonly string Title = "";
    public readonly Dictionary<string, List<double>> ClassValues = new Dictionary<string, List<double>>();

    private int order = 0;
    private string classMethodName = "";
    public HistogramData(string title, string classMethodName, string xLabel, int order) {
      this.XLabel = xLabel;
      this.Title = title;
      this.order = order;
      this.classMethodName = classMethodName;
    }

    /// <summary>
    /// NaN is ignored. A class name gets its own list when its first value arrives.
    /// </summary>
    public void addValue(string className, double value) {
      if (double.IsNaN(value) == false) {
        if (!ClassValues.ContainsKey(className)) {
          ClassValues.Add(className, new List<double>());
        }
        ClassValues[className].Add(value);
      }
    }

    /// <summary>
    /// Resolves the class by reflection on every call, using the member's own class-method name.
    /// </summary>
    public void addValue(object entry, double value) {
      var className = this.getClassName(entry, this.classMethodName);

      this.addValue(className, value);
    }

    /// <summary>
    /// The method is looked up on the object's runtime type each time. If it is missing, returns
    /// null, or throws, the result is an empty string, so such entries share one group.
    /// </summary>
    public string getClassName(object o, string methodName) {
      try {
        if (methodName != null) {
          var classMethod = o.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
          if (classMethod != null) {
            var resultClassName = classMethod.Invoke(o, null);
            if (resultClassName != null) {
              return resultClassName.ToString();
            }
          }
        }
      } catch {

      }
      return "";
    }

    /// <summary>
    /// Compares by order only. Entries with equal order compare as 0, and because Array.Sort is not
    /// stable, their relative position is not fixed.
    /// </summary>
    public int CompareTo(HistogramData b) {
      return this.order.CompareTo(b.order);
    }

  }

}
