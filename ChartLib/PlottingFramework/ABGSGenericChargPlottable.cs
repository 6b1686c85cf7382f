namespace ChartLib.PlottingFramework
{
    using ChartLib.Elements;
    using System.Collections.Generic;
    using System.Drawing;
    using Telerik.WinControls.UI;
    using System.Drawing.Drawing2D;
    using ZedGraph;
    using System.Windows.Forms;


    /// <summary>
    /// The abstract generic chart plottable object.
    /// 
    /// This object should be inherated by its concrete child classes.
    /// A child class implements following functionality/charactersitics by defining
    ///    What type of input data (e.g. number of samples, groups, etc. contained in the
    ///       node object) the class will accept to create the plot
    ///    the code to extract the data stored in the node object
    ///    what sort of charting object should be created (using abstract method) - e.g. with trendlines, not, specified otherwise
    ///    which of the default zoom setting is desired
    /// </summary>
    public abstract class ABGSGenericChargPlottable<T> : APlottable,IEnumerable<DataSet> where T : GenericTELVOTROChartPanel
    {
        /// <summary>
        /// Long dash with padding spaces, offered to subclasses as a separator inside label text.
        /// </summary>
        public static readonly string LONGDASH = "  —  ";

        /// <summary>
        /// Created lazily on first use of the chart property.
        /// </summary>
        private T _chart = null;
        /// <summary>
        /// Titles and labels buffered until the chart exists, then applied by getNewChartInstance.
        /// </summary>
        internal string origianlTitel = "Title";
        internal string originalXLabel = "xLabel";
        internal string originalYLabel = "yLabel";
        internal List<DataSet> chartData = new List<DataSet>();

        public ABGSGenericChargPlottable(ASoftwareContext softwareContext) : base (softwareContext)
        {
        }

        /// <summary>
        /// Constructor with specific chart characterization
        /// </summary>
        public ABGSGenericChargPlottable(string title, string xLabel, string yLabel, ASoftwareContext softwareContext)
            :this(softwareContext)
        {
            this.origianlTitel = title;
            this.originalXLabel = xLabel;
            this.originalYLabel = yLabel;
        }

        /// <summary>
        /// This will create a new chart
        /// </summary>
        private T getNewChartInstance()
        {
            // The buffered labels and the legend and point-value defaults are applied here, so a
            // chart made by a subclass starts with the same settings.
            T chart = doGetNewChartInstance();

            // make sure the user settings of the user are transfered to the new chart
            chart.setYLabel(originalYLabel);
            chart.setXLabel(originalXLabel);
            chart.setTitle(origianlTitel);
            chart.showLegend(showLegendByDefault());
            chart.showPointValues(showPointValuesByDefault());
            return chart;
        }

        /// <summary>
        /// Only adds to the data list; nothing is drawn until the subclass transfers the data to
        /// the chart.
        /// </summary>
        protected void AddData(DataSet data)
        {
            chartData.Add(data);
        }

        /// <summary>
        /// The get method of this method will create a new chart.
        /// </summary>
        protected T chart
        {
            // Reading this property creates the chart. Even a null check on it creates one.
            get
            {
                if (_chart == null)
                {
                    _chart = getNewChartInstance();
                }
                return _chart;
            }      
        }

        public List<DataSet> ChartData
        {
            get
            {
                return chartData;
            }
        }



        /// <summary>
        /// Clears the current chart data
        /// </summary>
        public void Clear()
        {
            // The data list is emptied first, then the chart.
            chartData.Clear();
            clearChart();
        }

        #region IEnumerable

        /// <summary>
        /// Enumerates the live list, so changing chartData during iteration throws.
        /// </summary>
        public IEnumerator<DataSet> GetEnumerator()
        {
            return chartData.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion


        #region implemented abstract APlottable Methods


        protected override bool doesNeedDisposalOfOldUIObject(RadPanel lastPanel)
        {
            return false; // this type of chart doesn't need any disposal of the last selected chart
        }

        /// <summary>
        /// Builds a separate graph control at the requested size, so the export does not resize the
        /// panel on screen. getPanel runs first so the data for selectedObject is loaded.
        /// </summary>
        public override Bitmap DrawToBitmap(object selectedObject, int width, int height)
        {
            var panel = getPanel(selectedObject);

            Bitmap image = new Bitmap(width, height);
            var newGraphControl = chart.buildNewGraphControl(width, height);

            // Invalidate, Refresh and Update force the off-screen control to paint before it is
            // captured.
            newGraphControl.Invalidate();
            newGraphControl.Refresh();
            newGraphControl.Update();

            newGraphControl.DrawToBitmap(image, new Rectangle(0, 0, width, height));

            return image;
        }

        /// <summary>
        /// Order matters here. Clearing first keeps the previous node's series out of the new plot,
        /// and processData must fill the data before the selection step and the zoom settings use
        /// it.
        /// </summary>
        protected override RadPanel doGetPanel(RadTreeNode node)
        {
            Clear();
            chart.clearCustomToolStripItems();
            // read the data into the array with the point data


            processData(node);
            customeStuffAfterProcessData(node);
            chart.addCustomToolStripItems(getPlotSpecificToolTipItems(node));

            // set x-axis range
            bool newAxisRequested = SoftwareContext != null && SoftwareContext.requiresAxisRefresh(node, lastSelectedNode);

            // The default zoom is always stored. The current zoom is replaced only when the
            // context asks for it or the subclass forces a reset, so the user's zoom survives a
            // change of node otherwise.
            chart.DefaultZoomLevel = getDesiredDefaultZoomSetting();
            if (newAxisRequested || alwaysResetAxis() || needsAxisReset() )
            {
                chart.setZoom(getDesiredZoomSetting());
            }

            return chart;
        }

        #endregion
        #region abstract methods

        /// <summary>
        /// Method that creates a new instance of the generic chart control
        /// </summary>
        protected abstract T doGetNewChartInstance();

        /// <summary>
        /// Clears the chart
        /// </summary>
        protected abstract void clearChart();

        /// <summary>
        /// this method will be quickly overriden in the derived subclasses to facilitate data reading and parsing
        /// </summary>
        protected abstract void processData(RadTreeNode treenode);

        #endregion

        #region virtual methods for customization

        protected virtual void customeStuffAfterProcessData(RadTreeNode node)
        {
            // default does nothing
        }

        #endregion

        #region public custome methods
        /// <summary>
        /// Sets the chart's X-axis label
        /// </summary>
        /// <param Name="label">The new label text</param>
        public void setXLabel(string label)
        {
            // Before the chart exists, the text is buffered and applied when the chart is created.
            // Afterwards it goes straight to the chart and the buffer keeps its old value.
            if (_chart != null)
            {
                _chart.setXLabel(label);
            }
            else
            {
                originalXLabel = label;
            }
        }

        /// <summary>
        /// Sets the chart's Y-axis label
        /// </summary>
        /// <param Name="label">The new label text</param>
        public void setYLabel(string label)
        {
            if (_chart != null)
            {
                _chart.setYLabel(label);
            }
            else
            {
                originalYLabel = label;
            }
        }

        public void setTitle(string title)
        {
            if (_chart != null)
            {
                _chart.setTitle(title);
            }
            else
            {
                origianlTitel = title;
            }
        }
        #endregion

        #region methods offering possibilities to customize export and reporting behavior
        
        /// <summary>
        /// Defaults to the same answer as alwaysResetAxis, so overriding only that method also
        /// changes this one.
        /// </summary>
        protected virtual bool needsAxisReset()
        {
            return alwaysResetAxis(); ;
        }
        protected virtual bool alwaysResetAxis()
        {
            return false; // by default no need, we want to preserve the state
        }
        protected virtual bool showLegendByDefault()
        {
            return true; // by default, we want to show legends
        }
        protected virtual bool showPointValuesByDefault()
        {
            return false; // by default we don't want to present this
        }
        protected virtual ToolStripItem[] getPlotSpecificToolTipItems(RadTreeNode node)
        {
            return null;
        }

        public virtual GenericTELVOTROChartPanel.ZoomSetting getDesiredZoomSetting()
        {
            return getDesiredDefaultZoomSetting();
        }

        /// <summary>
        /// Null means no zoom setting is preferred.
        /// </summary>
        public virtual GenericTELVOTROChartPanel.ZoomSetting getDesiredDefaultZoomSetting()
        {
            return null;
        }
        #endregion


    }
}
