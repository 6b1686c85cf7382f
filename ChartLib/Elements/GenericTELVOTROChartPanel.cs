/*
 * Wraps a ZedGraph chart in a docking panel, keeping the GraphPane (curves, objects, axes, titles)
 * separate from the ZedGraphControl that displays it, so the control can be disposed and later
 * rebuilt around the same pane. FlushForRebuild removes and disposes the control and unhooks its
 * handlers; the next read of the graphControl property calls RebuildFromCache, which creates a
 * fresh control on the same pane, rehooks handlers and adds it to Controls. Zoom goes through
 * setZoom and resetAxis, which write axis limits, recalculate the axes and raise AxisChanged. The
 * context menu is rebuilt on each opening by replacing some ZedGraph entries with the panel's own.
 * Mouse movement shows a shared tooltip for the nearest point, formatted by optional custom axis
 * scales.
 */
namespace ChartLib.Elements {
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Reflection;
    using System.Windows.Forms;
    using EnvironmentVariables;
    using GuiTemplates;
    using Telerik.WinControls.UI;
    using Telerik.WinControls.UI.Docking;
    using PdfSharp.Drawing;
    using ZedGraph;    
    #endregion

    public class GenericTELVOTROChartPanel : AChartPanel {
        /// <summary>
        /// Backing field for the displayed control; null means no live control, and the
        /// graphControl getter then builds one.
        /// </summary>
        protected ZedGraphControl _graphControl = null;

        public event AxisChangedEventHandler AxisChanged;

        /// <summary>
        /// Created once in initGraphPane and kept across control rebuilds, so all chart content
        /// survives FlushForRebuild.
        /// </summary>
        protected GraphPane graphPane;

        /// <summary>
        /// Kept in a field as well as on the axis title so point tooltips can prefix Y values with
        /// it.
        /// </summary>
        protected string yAxisLabel;

        /// <summary>
        /// Kept in a field so point tooltips can prefix X values with it; getXLabel returns this
        /// field, not the axis title.
        /// </summary>
        protected string xAxisLabel;

        /// <summary>
        /// When non-null, formats both the Y tick labels and the Y value in point tooltips.
        /// </summary>
        protected ICustomAxisScale customYAxisScale = null;

        protected ICustomAxisScale customXAxisScale = null;

        public event RequestImageExportHandler RequestImageExportFileName;

        /// <summary>
        /// Nullable axis bounds; in setZoom a null bound leaves that axis limit unchanged.
        /// </summary>
        public class ZoomSetting {
            public readonly double? MinX, MaxX, MinY, MaxY;

            public ZoomSetting(double? xMin, double? xMax, double? yMin = null, double? yMax = null) {              
                MinX = xMin;
                MaxX = xMax;
                MinY = yMin;
                MaxY = yMax;                
            }

            public override bool Equals(object obj) {
                if (obj is ZoomSetting) {
                    ZoomSetting toCompare = (ZoomSetting)obj;
                    // Lifted nullable comparison: two nulls are equal, and a null never equals a
                    // value.
                    return toCompare.MinX == MinX &&
                        toCompare.MaxX == MaxX &&
                        toCompare.MinY == MinY &&
                        toCompare.MaxY == MaxY;
                }
                return false;
            }            
        }

        /// <summary>
        /// Used by resetAxis as the target scale, and required before "Set Scale to Show All"
        /// appears in the context menu.
        /// </summary>
        private ZoomSetting defaultZoom = null;

        public GenericTELVOTROChartPanel() :
            base() {

            initGraphPane();
        }

        /// <summary>
        /// Lazy getter: with a pane present it rebuilds through RebuildFromCache, which also hooks
        /// events and adds the control to Controls; only when no pane exists yet does it create a
        /// bare, unhooked control.
        /// </summary>
        protected ZedGraphControl graphControl {
            get {
                if (_graphControl == null && graphPane != null) {
                    RebuildFromCache();
                } else if (_graphControl == null) {
                    _graphControl = new ZedGraphControl();
                    _graphControl.Dock = DockStyle.Fill;
                }
                return _graphControl;
            }
            set { _graphControl = value; }
        }

        /// <summary>
        /// Created once per panel and re-added to the context menu each time it is built, so their
        /// checked state persists between openings.
        /// </summary>
        protected ToolStripMenuItem
            showLegendMenu = new ToolStripMenuItem("Show Legend"),
            showPointValuesItem = new ToolStripMenuItem("Show Point Values"),
            saveAsVectorGraphicItem = new ToolStripMenuItem("Save as Vector Graphic...");
        private ToolStripMenuItem saveImageAs = new ToolStripMenuItem("Save Image As...");
        private ToolStripMenuItem myScaleDefaultItem = new ToolStripMenuItem("Set Scale to Default");
        private ToolStripMenuItem setZoomToFullDefaultItem = new ToolStripMenuItem("Set Scale to Show All");
        /// <summary>
        /// Items supplied by callers through addCustomToolStripItem(s); the panel takes ownership
        /// and disposes them in Dispose.
        /// </summary>
        private List<ToolStripItem> customToolStripItemsBase = new List<ToolStripItem>();


        /// <summary>
        /// Flushes first so the control is detached and disposed before the menu items it
        /// references are disposed.
        /// </summary>
        public override void Dispose() {
            FlushForRebuild();
            showLegendMenu.Dispose();
            showPointValuesItem.Dispose();
            saveAsVectorGraphicItem.Dispose();
            saveImageAs.Dispose();
            myScaleDefaultItem.Dispose();
            foreach (ToolStripItem item in customToolStripItemsBase) {
                item.Dispose();
            }
            customToolStripItemsBase.Clear();
            base.Dispose();
        }

        /// <summary>
        /// CHARTKEY is readonly, so a constructor is the only place it can be assigned.
        /// </summary>
        public GenericTELVOTROChartPanel(string chartKeyName) :
            base() {
            CHARTKEY = chartKeyName;
            initGraphPane();
        }


        /// <summary>
        /// The value is stored so resetAxis can reapply it after RestoreScale; assigning null
        /// stores null but leaves the pane's current Cross as it was.
        /// </summary>
        public double? YAxisCross {
            get {
                return yAxisCross;
            }
            set {
                yAxisCross = value;
                if (yAxisCross != null) {
                    graphPane.YAxis.Cross = yAxisCross.Value;
                }
            }
        }




        /// <summary>
        /// Once created by GetCustomZedGraphLegend, the built-in legend is hidden and the "Show
        /// Legend" menu entry is no longer offered.
        /// </summary>
        private CustomZedGraphLegend
            customLegendPanel = null;

        /// <summary>
        /// Applied to the control's font each time a control is initialized; setFontSize updates it
        /// together with the pane fonts.
        /// </summary>
        private int fontSize = 11;



        private List<GraphObj>
            graphObjectsCache = new List<GraphObj>();
        private List<CurveItem>
            lineObjectsCache = new List<CurveItem>();


        /// <summary>
        /// Marshals to the UI thread, then detaches and disposes the current control while keeping
        /// graphPane. A second call does nothing because _graphControl is already null, and the
        /// next read of graphControl rebuilds.
        /// </summary>
        public void FlushForRebuild() {
            if (InvokeRequired) {
                Invoke(new Action(
                    FlushForRebuild));
            } else {
                if (_graphControl != null) {
                    Controls.Remove(_graphControl);
                    showPointValuesItem.Click -= showPointValuesItem_Click;
                    // The pane's AxisChangeEvent is unhooked here and rehooked by
                    // RebuildFromCache, like the menu item's click.
                    graphPane.AxisChangeEvent -= graphPane_AxisChangeEvent;

                    // Must run before the field is cleared, since flushGraphControl unhooks from
                    // the _graphControl field.
                    flushGraphControl(_graphControl);


                    _graphControl.RecursiveDispose();
                    // Clearing the field is what makes the next graphControl access take the
                    // RebuildFromCache path.
                    _graphControl = null;
                }
            }
        }

        /// <summary>
        /// Returns a control that draws the shared pane object, so it shows the current chart; it
        /// is neither hooked to this panel's handlers nor added to Controls, and the size is only
        /// its starting size.
        /// </summary>
        public ZedGraphControl buildNewGraphControl(int width, int height) {
            ZedGraphControl newGraphControl = new ZedGraphControl();
            newGraphControl.GraphPane = graphPane;

            newGraphControl.Size = new Size(width, height);
            return newGraphControl;
        }

        /// <summary>
        /// Runs only when no control exists; each handler is removed before being added, so
        /// repeated rebuilds never leave duplicate subscriptions. Any exception during the rebuild
        /// is swallowed.
        /// </summary>
        public void RebuildFromCache() {
            if (InvokeRequired) {
                Invoke(new Action(
                    RebuildFromCache));
            } else {
                try {
                    if (_graphControl == null) {
                        showPointValuesItem.Click -= showPointValuesItem_Click;
                        showPointValuesItem.Click += showPointValuesItem_Click;
                        graphPane.AxisChangeEvent -= graphPane_AxisChangeEvent;
                        graphPane.AxisChangeEvent += graphPane_AxisChangeEvent;

                        _graphControl = buildNewGraphControl(500, 500);
                        _graphControl.Dock = DockStyle.Fill;

                        //DoubleBuffered is not public, so it is set via reflection
                        PropertyInfo nonPublicProperty = graphControl.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
                        nonPublicProperty.SetValue(graphControl, true);

                        // This call adds the new control to Controls; without it the rebuilt
                        // control would not be shown.
                        initializeGraphControl(_graphControl);
                    }
                } catch (Exception) {
                }
            }
        }

        public string getChartKey() {
            return CHARTKEY;
        }

        /// <summary>
        /// Hooks menu, point-value and mouse handlers with remove-then-add, so calling it twice on
        /// one control keeps one subscription each. ZedGraph's own point display is turned off
        /// because graphControl_MouseMove shows values through the shared tooltip, and wheel
        /// zooming starts disabled.
        /// </summary>
        protected virtual void initializeGraphControl(ZedGraphControl graphControl) {
            graphControl.Dock = DockStyle.Fill;
            graphControl.ContextMenuBuilder -= graphControl_ContextMenuBuilder;
            graphControl.ContextMenuBuilder += graphControl_ContextMenuBuilder;
            graphControl.PointValueEvent -= graphControl_PointValueEvent;
            graphControl.PointValueEvent += graphControl_PointValueEvent;



            graphControl.MouseMove -= graphControl_MouseMove;
            graphControl.MouseMove += graphControl_MouseMove;
            graphControl.MouseLeave -= graphControl_MouseLeave;
            graphControl.MouseLeave += graphControl_MouseLeave;

            graphControl.IsShowPointValues = false;
            graphControl.Font = getFont(fontSize);

            setAllowScrollZooming(false);

            Controls.Add(graphControl);

        }

        /// <summary>
        /// Unhooks from the _graphControl field rather than from the parameter; the shown caller
        /// passes that same object.
        /// </summary>
        protected virtual void flushGraphControl(ZedGraphControl graphControl) {
            _graphControl.ContextMenuBuilder -= graphControl_ContextMenuBuilder;
            _graphControl.PointValueEvent -= graphControl_PointValueEvent;
            _graphControl.MouseMove -= graphControl_MouseMove;
            _graphControl.MouseLeave -= graphControl_MouseLeave;
        }

        /// <summary>
        /// Together with a non-null DefaultZoomLevel, decides whether the context menu offers "Set
        /// Scale to Show All".
        /// </summary>
        private bool allowOptionToScaleToShowAll = true;

        public bool AllowSetScaleToShowAll {
            get {
                return allowOptionToScaleToShowAll;
            }
            set {

                allowOptionToScaleToShowAll = value;

            }
        }



        /// <summary>
        /// Static, so it is shared by every panel of this type.
        /// </summary>
        private static System.Drawing.Font ChartDefaultFont = new Font("monospaced", 10);
        /// <summary>
        /// One tooltip shared by all panels; settings such as UseFading apply to every instance.
        /// </summary>
        private static ToolTip plottingToolTip = new TooltipTemplate(null);

        private bool initialized = false;
        private readonly string CHARTKEY = null;


        /// <summary>
        /// Throws if called a second time; each constructor calls it once. The pane is created
        /// before graphControl is read below, so that read takes the rebuild path and hooks the
        /// control.
        /// </summary>
        protected virtual void initGraphPane() {
            if (initialized) {
                throw new ArgumentException("The method initGraphPane() has already been called for this chart");
            }
            Size = new Size(1024, 768);
            this.graphPane = new GraphPane();



            saveAsVectorGraphicItem.Click -= SaveAsVectorGraphicItem_Click;
            saveAsVectorGraphicItem.Click += SaveAsVectorGraphicItem_Click;

            plottingToolTip.UseFading = false;

            graphPane.IsFontsScaled = false;

            this.graphPane.Border.IsVisible = false;
            this.graphPane.Border.Width = 0;

            this.Padding = new Padding(5, 1, 1, 1);

            this.PanelElement.PanelBorder.Width = 0;

            this.graphPane.Margin.All = 8;
            this.graphPane.Margin.Top = 10;
            // Zero grace makes auto-scaled X limits end exactly at the data range, with no
            // padding.
            this.graphPane.XAxis.Scale.MaxGrace = 0.0;
            this.graphPane.XAxis.Scale.MinGrace = 0.0;
            this.graphPane.XAxis.MajorTic.IsBetweenLabels = true;


            this.graphPane.Legend.IsVisible = true;
            this.graphPane.Fill.Color = Color.White;

            this.PanelElement.PanelBorder.Width = 0;

            // False only when the getter returned null.
            if (graphControl is ZedGraphControl) {
                graphControl.Font = ChartDefaultFont;
            }
            // Initial size for titles and tick labels; with IsFontsScaled off these stay fixed
            // point sizes whatever the pane size.
            float sz = 12f;
            graphPane.IsFontsScaled = false;
            graphPane.XAxis.Title.FontSpec.Size = sz;

            graphPane.YAxis.Title.FontSpec.Size = sz;

            graphPane.Title.FontSpec.Size = sz;

            graphPane.XAxis.Scale.FontSpec.Size = sz;

            graphPane.YAxis.Scale.FontSpec.Size = sz;

            //Set up the show point values menu item

            showPointValuesItem.Click -= showPointValuesItem_Click;
            // The rebuild triggered above already hooked these; remove-then-add keeps a single
            // subscription.
            showPointValuesItem.Click += showPointValuesItem_Click;

            graphPane.AxisChangeEvent -= graphPane_AxisChangeEvent;
            graphPane.AxisChangeEvent += graphPane_AxisChangeEvent;

            initialized = true;
        }

        /// <summary>
        /// Offers only .emf files and, on OK, writes the chart through saveAsVectorGraphic.
        /// </summary>
        private void SaveAsVectorGraphicItem_Click(object sender, EventArgs e) {
            System.Windows.Forms.SaveFileDialog fileDialog = System.Windows.Forms.SmartFileDialog.getSaveFileDialog("SaveEMFChart");
            fileDialog.Filter = "Enhanced MetaFile (*.emf)|*.emf";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                saveAsVectorGraphic(graphControl, fileDialog.FileName);
            }
        }


        /// <summary>
        /// Creates the legend on first call with a font one point larger than the panel's and
        /// returns the same instance afterwards; each call refills it from the current curves and
        /// hides the built-in legend.
        /// </summary>
        public CustomZedGraphLegend GetCustomZedGraphLegend() {
            if (customLegendPanel == null) {
                customLegendPanel = new CustomZedGraphLegend(new Font(this.Font.FontFamily, this.Font.Size + 1));
            }
            refreshCustomLegend();
            graphPane.Legend.IsVisible = false;
            return customLegendPanel;

        }

        /// <summary>
        /// Does nothing until GetCustomZedGraphLegend has created the legend.
        /// </summary>
        public void refreshCustomLegend() {
            if (InvokeRequired) {
                Invoke(new Action(refreshCustomLegend));
            } else {
                if (customLegendPanel != null) {
                    customLegendPanel.Set(graphPane.CurveList);
                }
            }
        }

        /// <summary>
        /// Only toggles the check; graphControl_MouseMove reads it to decide whether to show
        /// tooltips.
        /// </summary>
        private void showPointValuesItem_Click(object sender, EventArgs e) {
            showPointValuesItem.Checked = !showPointValuesItem.Checked;
        }

        public ToolStripMenuItem ShowPointValuesMenuItem {
            get {
                return showPointValuesItem;
            }
        }

        /// <summary>
        /// Unsubscribes itself, so the axis reset runs on the first handle creation only.
        /// </summary>
        private void GenericTELVOTROChartPanel_HandleCreated(object sender, EventArgs e) {
            resetAxis();
            HandleCreated -= GenericTELVOTROChartPanel_HandleCreated;

        }

        /// <summary>
        /// Unsubscribes itself, so the axis reset runs on the first validation only.
        /// </summary>
        private void GenericTELVOTROChartPanel_Validated(object sender, EventArgs e) {
            resetAxis();
            Validated -= GenericTELVOTROChartPanel_Validated;
        }

        /// <summary>
        /// Forwards the pane's own axis change notification to subscribers of AxisChanged.
        /// </summary>
        private void graphPane_AxisChangeEvent(GraphPane pane) {
            OnAxisChanged(new AxisChangedEventArgs(pane.XAxis, pane.YAxis));
        }

        /// <summary>
        /// A null setting is ignored.
        /// </summary>
        public void setZoom(ZoomSetting zoom) {
            if (zoom != null) {
                setZoom(zoom.MinX, zoom.MaxX, zoom.MinY, zoom.MaxY);
            }
        }

        /// <summary>
        /// A throwaway bitmap the size of the control supplies the reference device context the
        /// metafile needs; the pane is drawn into the metafile's Graphics, and the device context
        /// is released only after the metafile is closed.
        /// </summary>
        public static void saveAsVectorGraphic(ZedGraphControl graphControl, String destination) {

            Graphics g1 = Graphics.FromImage(new Bitmap(graphControl.Width, graphControl.Height));

            IntPtr handle = g1.GetHdc();
            string title = destination;
            using (Metafile metafile = new Metafile(title, handle)) {
                using (Graphics graphics = Graphics.FromImage(metafile)) {
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    graphControl.GraphPane.Draw(graphics);
                }
            }

            g1.ReleaseHdc();
            g1.Dispose();

        }

        /// <summary>
        /// Writes each non-null bound; if at least one was written and the panel has positive size,
        /// the pane rectangle is set to the panel size plus one pixel, axes are recalculated, the
        /// panel is redrawn and AxisChanged is raised. Example: setZoom(0, 100, null) sets X to
        /// 0..100, keeps Y and raises the event. With all bounds null nothing happens; with a
        /// zero-sized panel the limits are written but no recalculation or event follows.
        /// </summary>
        public void setZoom(double? minX, double? maxX, double? minY, double? maxY = null) {
            bool changed = false;

            if (minX != null) {
                graphPane.XAxis.Scale.Min = (double)minX;
                changed = true;
            }
            if (maxX != null) {
                graphPane.XAxis.Scale.Max = (double)maxX;
                changed = true;
            }
            if (minY != null) {
                graphPane.YAxis.Scale.Min = (double)minY;
                changed = true;
            }
            if (maxY != null) {
                graphPane.YAxis.Scale.Max = (double)maxY;
                changed = true;
            }
            if (changed && Height > 0 && Width > 0) {
                graphPane.Rect = new RectangleF(0, 0, this.Width + 1, this.Height + 1);
                graphPane.AxisChange();
                this.Invalidate();
                this.Refresh();
                OnAxisChanged(new AxisChangedEventArgs(graphPane.XAxis, graphPane.YAxis));
            }
        }

        /// <summary>
        /// Ignored until the handle exists, then marshalled to the UI thread; axes are recalculated
        /// only when the pane rectangle has positive size, and any exception is swallowed.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            if (IsHandleCreated) {
                if (InvokeRequired) {
                    Invoke(new Action<EventArgs>(OnResize), e);
                } else {
                    try {
                        base.OnResize(e);
                        if (graphPane != null && graphPane.Rect.Height > 0 && graphPane.Rect.Width > 0) {
                            graphPane.AxisChange();
                        }
                    } catch (Exception) {

                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of the current limits with all four bounds set, suitable for passing back to
        /// setZoom or comparing with Equals.
        /// </summary>
        public ZoomSetting getZoom() {
            return new ZoomSetting(graphPane.XAxis.Scale.Min, graphPane.XAxis.Scale.Max,
                graphPane.YAxis.Scale.Min, graphPane.YAxis.Scale.Max);

        }

        /// <summary>
        /// Marshals to the UI thread and sets the same check that the menu item toggles.
        /// </summary>
        public void showPointValues(bool show) {
            if (InvokeRequired) {
                Invoke(new Action<bool>(showPointValues), show);
            } else {
                showPointValuesItem.Checked = show;
            }
        }

        public bool ShowPointValues {
            get {
                return showPointValuesItem.Checked;
            }
        }

        public void setAllowScrollZooming(bool allow) {
            // A step fraction of 0 stops the mouse wheel from zooming; 0.1 zooms by ten percent
            // per step.
            graphControl.ZoomStepFraction = allow ? 0.1 : 0.0;
        }

        public void setMouseScrollZooming(double stepFraction) {
            graphControl.ZoomStepFraction = stepFraction;
        }

        public bool IsZoomToMouseCenter {
            get {
                // Reading graphControl may rebuild the control if it was flushed.
                return graphControl.IsZoomOnMouseCenter;
            }
            set {
                graphControl.IsZoomOnMouseCenter = value;
            }
        }

        public bool IsEnableVZoom {
            get {
                return graphControl.IsEnableVZoom;
            }
            set {
                graphControl.IsEnableVZoom = value;
            }
        }

        public bool IsEnableHZoom {
            get {
                return graphControl.IsEnableHZoom;
            }
            set {
                graphControl.IsEnableHZoom = value;
            }
        }

        /// <summary>
        /// Returns a new Font on each call; the caller owns it.
        /// </summary>
        public System.Drawing.Font getFont(int size) {
            return new System.Drawing.Font("monospaced", size);
        }

        /// <summary>
        /// Updates the pane's title and tick fonts at once; the stored size reaches the control
        /// font only when a control is next initialized.
        /// </summary>
        public void setFontSize(int size) {
            fontSize = size;
            graphPane.IsFontsScaled = false;
            graphPane.XAxis.Title.FontSpec.Size = size;
            graphPane.YAxis.Title.FontSpec.Size = size;

            graphPane.Title.FontSpec.Size = size;

            graphPane.XAxis.Scale.FontSpec.Size = size;
            graphPane.YAxis.Scale.FontSpec.Size = size;
        }

        public ZedGraphControl GraphControl {
            get {
                return graphControl;
            }
        }

        public GraphPane GraphPane {
            get {
                return graphPane;
            }
        }


        public override GraphPane getGraphPane() {
            return graphPane;
        }





        /// <summary>
        /// Returns null when no items were added, so callers must handle null rather than an empty
        /// list.
        /// </summary>
        protected List<ToolStripItem> CustomMenuItems {
            get {
                //Only return the CustomMenuItems if they have been specified explicitly
                if (customToolStripItemsBase != null && customToolStripItemsBase.Count > 0) {
                    return customToolStripItemsBase;
                }
                return null;
            }
        }

        /// <summary>
        /// Derived classes override this to add items; they are appended after the custom items
        /// each time the menu is built.
        /// </summary>
        protected virtual List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
            return new List<ToolStripItem>();
        }

        /// <summary>
        /// The item is stored as given and will be disposed with the panel.
        /// </summary>
        public void addCustomToolStripItem(ToolStripItem item) {
            customToolStripItemsBase.Add(item);
        }

        public void addCustomToolStripItems(IEnumerable<ToolStripItem> items) {
            if (items != null) {
                customToolStripItemsBase.AddRange(items);
            }
        }

        /// <summary>
        /// Removes the items from the list without disposing them.
        /// </summary>
        public void clearCustomToolStripItems() {
            customToolStripItemsBase.Clear();
        }

        /// <summary>
        /// removes menu items, adds new menu items
        /// </summary>
        protected virtual void graphControl_ContextMenuBuilder(ZedGraphControl sender,
            ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState) {
            // ZedGraph calls this on every menu opening with its default items; items tagged
            // undo_all, unzoom, save_as or show_val are collected first and removed afterwards, so
            // the collection is not changed while it is being enumerated.
            List<ToolStripItem> copy = new List<ToolStripItem>();


            foreach (ToolStripItem item in menuStrip.Items) {
                //get rid of all the annoying zedgraph menu items
                if ((string)item.Tag == "undo_all"
                    ||
                    (string)item.Tag == "unzoom"
                    ||
                    (string)item.Tag == "save_as"
                    ||
                    (string)item.Tag == "show_val") {
                    copy.Add(item);
                }
            }
            if (copy != null) {
                for (int i = 0; i < copy.Count; i++) {
                    menuStrip.Items.Remove(copy[i]);
                }
            }

            // After filtering, whatever item is last is dropped as well.
            ToolStripItem temp = menuStrip.Items[menuStrip.Items.Count - 1];
            menuStrip.Items.Remove(temp);
            // Synchronised on each opening, so the check reflects legend visibility changed
            // elsewhere, for example by showLegend.
            showLegendMenu.Checked = graphPane.Legend.IsVisible;
            showLegendMenu.Click -= showLegendMenu_Click;
            // Remove-then-add, because this builder runs on every opening and the items are
            // reused.
            showLegendMenu.Click += showLegendMenu_Click;

            myScaleDefaultItem.Click -= myScaleDefaultItem_Click;
            myScaleDefaultItem.Click += myScaleDefaultItem_Click;

            setZoomToFullDefaultItem.Click -= SetZoomToFullDefaultItem_Click;
            setZoomToFullDefaultItem.Click += SetZoomToFullDefaultItem_Click;

            saveImageAs.Click -= saveImageAs_Click;
            saveImageAs.Click += saveImageAs_Click;

            // The same item instances are added on every opening.
            menuStrip.Items.Add(showPointValuesItem);
            menuStrip.Items.Add(saveImageAs);
            menuStrip.Items.Add(saveAsVectorGraphicItem);
            menuStrip.Items.Add(new ToolStripSeparator());
            // The legend toggle is offered only while no custom legend panel exists.
            if (customLegendPanel == null) {
                menuStrip.Items.Add(showLegendMenu);
            }



            List<ToolStripItem> toAdd = new List<ToolStripItem>();
            toAdd.SaveAddRange(CustomMenuItems);
            toAdd.SaveAddRange(getDerivedPlotSpecificMenuItems());


            // A trailing separator is added only if at least one non-null item was actually
            // appended.
            if (toAdd != null && toAdd.Count > 0) {
                bool anyAdded = false;
                foreach (ToolStripItem item in toAdd) {
                    if (item != null) {
                        menuStrip.Items.Add(item);
                        anyAdded = true;
                    }
                }
                if (anyAdded) {
                    menuStrip.Items.Add(new ToolStripSeparator());
                }
            }

            // "Set Scale to Show All" needs both a default zoom and the option enabled; "Set Scale
            // to Default" is always the last entry.
            if (defaultZoom != null &&
                allowOptionToScaleToShowAll) {
                menuStrip.Items.Add(setZoomToFullDefaultItem);

            }
            menuStrip.Items.Add(myScaleDefaultItem);
        }

        /// <summary>
        /// The default file name is derived from the chart title; subscribers of
        /// RequestImageExportFileName may replace args.ExportFileName before the export window
        /// opens with it.
        /// </summary>
        private void saveImageAs_Click(object sender, EventArgs e) {
            RequestImageExportArgs args = new RequestImageExportArgs();
            args.ExportFileName = FileUtil.toValidFileName(getTitle());
            if (RequestImageExportFileName != null) {

                RequestImageExportFileName(this, args);
            }

            ImageExportPanel newWindow = new ImageExportPanel(graphControl, args.ExportFileName);

            newWindow.Show();


        }

        private void myScaleDefaultItem_Click(object sender, EventArgs e) {
            // Reapplies DefaultZoomLevel when one is set.
            resetAxis();
        }

        private void SetZoomToFullDefaultItem_Click(object sender, EventArgs e) {
            // Passing true skips DefaultZoomLevel and keeps the automatic scale.
            resetAxis(true);
        }

        /// <summary>
        /// The semi-transparent white fill is set up but left invisible, so it only shows if a
        /// caller enables it; the object is clipped to the chart area and drawn in front of
        /// everything else.
        /// </summary>
        public virtual TextObj addTextItem(string text, double x, double y, CoordType coordType, Color c, float fontSize = 12, bool border = false, AlignH alignH = AlignH.Left, AlignV alignV = AlignV.Center) {
            TextObj title = new TextObj(text, x, y, coordType, alignH, alignV);
            title.FontSpec.Border.IsVisible = border;
            title.FontSpec.FontColor = c;
            title.FontSpec.Size = fontSize;

            title.FontSpec.Border.InflateFactor = 1.2f;
            title.FontSpec.Fill.Color = Color.FromArgb(150, Color.White);
            title.FontSpec.Fill.IsVisible = false;
            title.IsClippedToChartRect = true;
            title.ZOrder = ZOrder.A_InFront;

            graphPane.GraphObjList.Add(title);
            return title;
        }

        /// <summary>
        /// Drawn behind curves and clipped to the chart area; the tag is stored on the object for
        /// the caller's use.
        /// </summary>
        public virtual EllipseObj addEllipseItem(double x, double y, double width, double height, CoordType coordType, Color lineColor, Color fillColor, object tag = null) {
            EllipseObj obj = new EllipseObj(x, y, width, height);
            obj.Location.CoordinateFrame = coordType;
            obj.Border.Color = lineColor;
            obj.Fill.Color = fillColor;
            obj.IsClippedToChartRect = true;
            obj.Tag = tag;
            obj.ZOrder = ZOrder.E_BehindCurves;
            GraphPane.GraphObjList.Add(obj);
            return obj;
        }

        /// <summary>
        /// Null is ignored; removing an object not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveObjectItem(GraphObj obj) {
            if (obj != null) {
                graphPane.GraphObjList.Remove(obj);
            }
        }

        /// <summary>
        /// Null is ignored; no duplicate check is made.
        /// </summary>
        public void AddObjectItem(GraphObj obj) {
            if (obj != null) {
                graphPane.GraphObjList.Add(obj);
            }
        }

        /// <summary>
        /// Drawn behind curves and clipped to the chart area, with the border in the given dash
        /// style.
        /// </summary>
        public virtual BoxObj addBoxItem(double x, double y, double width, double height, CoordType coordType, Color lineColor, Color fillColor, DashStyle dashStyle) {
            BoxObj box = new BoxObj(x, y, width, height, lineColor, fillColor);
            box.Border.Style = dashStyle;
            box.Location.CoordinateFrame = coordType;
            box.IsClippedToChartRect = true;
            box.ZOrder = ZOrder.E_BehindCurves;
            graphPane.GraphObjList.Add(box);
            return box;
        }

        /// <summary>
        /// The rectangle is anchored at its top-left corner, and the image is drawn behind curves.
        /// </summary>
        public virtual ImageObj addImageItem(System.Drawing.Image img, double x, double y, double width, double height, CoordType coordType) {
            ImageObj oj = new ImageObj(img, new RectangleF((float)x, (float)y, (float)width, (float)height), coordType, AlignH.Left, AlignV.Top);
            oj.Location.CoordinateFrame = coordType;
            oj.IsClippedToChartRect = true;
            oj.ZOrder = ZOrder.E_BehindCurves;
            graphPane.GraphObjList.Add(oj);
            return oj;
        }

        /// <summary>
        /// The point count comes from xValues, so yValues must be at least as long. Example: x {0,
        /// 1, 1} and y {0, 0, 1} give a closed triangle of three points.
        /// </summary>
        public virtual PolyObj addPolynom(double[] xValues, double[] yValues, CoordType coordType, Color lineColor, Color fillColor, DashStyle dashStyle) {
            PointD[] points = new PointD[xValues.Length];
            for (int i = 0; i < xValues.Length; i++) {
                points[i] = new PointD(xValues[i], yValues[i]);
            }

            PolyObj polyObj = new PolyObj(points, lineColor, fillColor);
            polyObj.Location.CoordinateFrame = coordType;
            polyObj.Border.Style = dashStyle;
            polyObj.IsClippedToChartRect = true;
            polyObj.ZOrder = ZOrder.E_BehindCurves;
            graphPane.GraphObjList.Add(polyObj);
            return polyObj;
        }

        /// <summary>
        /// Unlike the other add methods, no ZOrder is set, so the line keeps ZedGraph's default
        /// layer.
        /// </summary>
        public virtual LineObj addLineItem(double xFrom, double yFrom, double xTo, double yTo, CoordType coordType, Color c, DashStyle dashStyle, float width) {
            LineObj title = new LineObj(c, xFrom, yFrom, xTo, yTo);
            title.Location.CoordinateFrame = coordType;
            title.Line.Style = dashStyle;
            title.Line.Width = width;

            title.IsClippedToChartRect = true;
            graphPane.GraphObjList.Add(title);
            return title;
        }

        public virtual void setTitle(string title) {
            if (InvokeRequired) {
                Invoke(new Action<string>(setTitle), title);
            } else {
                // Null or empty titles are stored as an empty string, so getTitle never returns
                // null after this call.
                if (!String.IsNullOrEmpty(title)) {
                    graphPane.Title.Text = title;
                } else graphPane.Title.Text = "";
            }
        }

        public string getTitle() {
            return graphPane.Title.Text;
        }

        public void setXLabel(string xlabel) {
            // The field is updated on the calling thread before marshalling, so getXLabel and
            // tooltips see the new value at once.
            xAxisLabel = xlabel;
            if (InvokeRequired) {
                Invoke(new Action<string>(setXLabel), xlabel);
            } else {
                if (!String.IsNullOrEmpty(xlabel)) {
                    graphPane.XAxis.Title.Text = xlabel;
                } else graphPane.XAxis.Title.Text = "";
            }
        }

        public string getXLabel() {
            return xAxisLabel;
        }

        public virtual void setYLabel(string ylabel) {
            // Like setXLabel, the field is updated before marshalling so tooltips use the new
            // label immediately.
            yAxisLabel = ylabel;
            if (InvokeRequired) {
                Invoke(new Action<string>(setYLabel), ylabel);
            } else {
                if (!String.IsNullOrEmpty(ylabel)) {
                    graphPane.YAxis.Title.Text = ylabel;
                } else graphPane.YAxis.Title.Text = "";

            }
        }

        public ZoomSetting DefaultZoomLevel {
            get {
                return defaultZoom;
            }
            set {
                defaultZoom = value;
            }
        }

        /// <summary>
        /// Marshals to the UI thread, restores automatic scaling and reapplies YAxisCross. Then it
        /// applies DefaultZoomLevel, or, when none is set or toZedGraphDefault is true, lowers the
        /// Y minimum to zero if the auto-scaled minimum is above it. Example: auto Y 5..20 becomes
        /// 0..20, while -3..20 stays unchanged. Exceptions are swallowed.
        /// </summary>
        public virtual void resetAxis(bool toZedGraphDefault = false) {
            if (InvokeRequired) {
                Invoke(new Action<bool>(resetAxis), toZedGraphDefault);
            } else {
                try {
                    graphControl.RestoreScale(graphPane);
                    if (YAxisCross != null) {
                        graphPane.YAxis.Cross = (double)YAxisCross;
                    }
                    if (DefaultZoomLevel != null && !toZedGraphDefault) {
                        setZoom(DefaultZoomLevel);
                    } else {
                        // minY is never null here, so setZoom always recalculates and raises
                        // AxisChanged when the panel has positive size.
                        setZoom(null, null, Math.Min(0, graphPane.YAxis.Scale.Min), null);
                    }

                    graphControl.AxisChange();
                    graphPane.AxisChange();
                    refreshCustomLegend();
                } catch (Exception) {

                }
            }

        }

        /// <summary>
        /// Toggles the sender's check and applies the new state to the built-in legend.
        /// </summary>
        private void showLegendMenu_Click(object sender, EventArgs e) {
            ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
            showLegend(((ToolStripMenuItem)sender).Checked);
        }

        /// <summary>
        /// The refresh goes through graphControl, so it rebuilds the control if it was flushed.
        /// </summary>
        public void showLegend(bool show) {
            this.graphPane.Legend.IsVisible = show;
            graphControl.Refresh();
        }

        /// <summary>
        /// raises the AxisChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnAxisChanged(AxisChangedEventArgs e) {
            // Raised with this panel as sender.
            if (AxisChanged != null) {
                AxisChanged(this, e);
            }
        }

        /// <summary>
        /// Assigns only when the value differs; no axis recalculation or redraw follows, so callers
        /// must trigger one themselves.
        /// </summary>
        public override void setMaxX(double max) {
            if (this.graphPane.XAxis.Scale.Max != max) {
                this.graphPane.XAxis.Scale.Max = max;
            }
        }

        public override void setMinX(double min) {
            if (this.graphPane.XAxis.Scale.Min != min) {
                this.graphPane.XAxis.Scale.Min = min;
            }
        }

        public override void setMaxY(double max) {
            if (this.graphPane.YAxis.Scale.Max != max) {
                this.graphPane.YAxis.Scale.Max = max;
            }
        }

        public override void setMinY(double min) {
            if (this.graphPane.YAxis.Scale.Min != min) {
                this.graphPane.YAxis.Scale.Min = min;
            }
        }



        /// <summary>
        /// Null means no crossing value is forced on the Y axis.
        /// </summary>
        private double? yAxisCross = null;


        /// <summary>
        /// Last hovered point and curve, used to reshow the tooltip only when the pointer moves to
        /// another point; -1 and null mean none yet.
        /// </summary>
        private int lastIndex = -1;
        private object lastObject = null;

        /// <summary>
        /// Builds the two-line tooltip text, "X label: value" and then "Y label: value", using the
        /// general "G" format unless a custom axis scale formats the value. Example: label "Time"
        /// and X 1.5 give "Time: 1.5" on the first line.
        /// </summary>
        private string graphControl_PointValueEvent(ZedGraphControl sender,
                GraphPane pane, CurveItem curve, int iPt) {

            double xValue = curve[iPt].X, yValue = curve[iPt].Y;
            String xStr = xValue.ToString("G"),
                yStr = yValue.ToString("G");
            if (customXAxisScale != null) {
                xStr = customXAxisScale.getScaleValue(xValue);
            }
            if (customYAxisScale != null) {
                yStr = customYAxisScale.getScaleValue(yValue);
            }

            return this.xAxisLabel + ": " + xStr +
                "\n" + this.yAxisLabel + ": " + yStr;

        }

        /// <summary>
        /// valueInterpreter is interpreter function to be used when labeling the x and y values
        /// in the plot.
        /// </summary>
        public ICustomAxisScale CustomXAxisScale {
            get {
                return customXAxisScale;
            }
            set {
                // The format handler is hooked only when a scale is first set and unhooked only
                // when it is cleared; replacing one scale with another keeps the existing hook.
                if (customXAxisScale != null && value == null) {
                    graphPane.XAxis.ScaleFormatEvent -= XAxis_ScaleFormatEvent;
                }
                if (customXAxisScale == null && value != null) {
                    graphPane.XAxis.ScaleFormatEvent -= XAxis_ScaleFormatEvent;
                    graphPane.XAxis.ScaleFormatEvent += XAxis_ScaleFormatEvent;
                }
                this.customXAxisScale = value;
            }
        }

        /// <summary>
        /// Supplies X tick label text, using the custom scale when one is set and fixed-point text
        /// otherwise.
        /// </summary>
        private string XAxis_ScaleFormatEvent(GraphPane pane, Axis axis, double val, int index) {
            if (customXAxisScale != null) {
                return customXAxisScale.getScaleValue(val);
            }
            return val.ToString("F");
        }

        /// <summary>
        /// valueInterpreter is interpreter function to be used when labeling the x and y values
        /// in the plot.
        /// </summary>
        public ICustomAxisScale CustomYAxisScale {
            get {
                return customYAxisScale;
            }
            set {
                // Same transition rules as CustomXAxisScale: hook on null to non-null, unhook on
                // non-null to null.
                if (customYAxisScale != null && value == null) {
                    graphPane.YAxis.ScaleFormatEvent -= YAxis_ScaleFormatEvent;
                }
                if (customYAxisScale == null && value != null) {
                    graphPane.YAxis.ScaleFormatEvent -= YAxis_ScaleFormatEvent;
                    graphPane.YAxis.ScaleFormatEvent += YAxis_ScaleFormatEvent;
                }
                this.customYAxisScale = value;
            }
        }

        /// <summary>
        /// Supplies Y tick label text, using the custom scale when one is set and fixed-point text
        /// otherwise.
        /// </summary>
        private string YAxis_ScaleFormatEvent(GraphPane pane, Axis axis, double val, int index) {
            if (customYAxisScale != null) {
                return customYAxisScale.getScaleValue(val);
            }
            return val.ToString("F");
        }

        /// <summary>
        /// Active only while "Show Point Values" is checked; it finds the curve point nearest the
        /// pointer and shows the shared tooltip 10 pixels below and to the right of the pointer, or
        /// hides it when no point is found. Exceptions are swallowed.
        /// </summary>
        private void graphControl_MouseMove(object sender, MouseEventArgs e) {
            try {
                if (showPointValuesItem.Checked) {
                    double xvalue, yvalue;

                    graphPane.ReverseTransform(e.Location, out xvalue, out yvalue);

                    CurveItem item = null;

                    int index = -1;

                    if (graphPane.FindNearestPoint(
                        new PointF(e.X, e.Y), out item, out index)) {

                        // Guards the index against the curve's point count before the point is
                        // read.
                        if (item != null && index >= 0 && index < item.NPts) {
                            plottingToolTip.ToolTipTitle = getDataPointHoverHeader(item, index);
                            string toolTip = graphControl_PointValueEvent(graphControl, graphPane, item, index);

                            bool newPoint = index != lastIndex || item != lastObject;

                            // Reshowing only when the tooltip is empty or the point has changed
                            // prevents the tooltip being redrawn on every pixel of movement over
                            // the same point.
                            if (String.IsNullOrEmpty(plottingToolTip.GetToolTip(graphControl)) || newPoint) {
                                plottingToolTip.Show(toolTip + " ", graphControl, e.X + 10, e.Y + 10);
                            }
                        }

                        // Updated even when the guard above failed, so the next comparison uses
                        // this result.
                        lastIndex = index;
                        lastObject = item;

                    } else {
                        plottingToolTip.Hide(graphControl);
                    }
                }
            } catch {

            }
        }

        /// <summary>
        /// Derived classes can override the tooltip title; by default it is the hovered curve's
        /// label.
        /// </summary>
        protected virtual string getDataPointHoverHeader(CurveItem hoveredItem, int hoveredIndex) {
            return hoveredItem.Label.Text;
        }


        /// <summary>
        /// Hides the shared tooltip when the pointer leaves the control, so it does not linger
        /// outside the chart.
        /// </summary>
        private void graphControl_MouseLeave(object sender, EventArgs e) {
            if (plottingToolTip != null) {
                plottingToolTip.Hide(graphControl);
            }
        }
    }
}
