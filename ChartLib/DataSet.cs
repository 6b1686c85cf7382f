/*
 * Holds one chart series and its drawing style. Line and scatter data are kept as a 2×N double
 * array, with x values in row 0 and y values in row 1; bar data is kept as separate label and
 * value arrays. The constructors turn float arrays or separate x and y arrays into the 2×N layout.
 * When no line width is given, they use DEFAULT_LINESTRENGHT, and the symbol size is 7.2 unless
 * the constructor takes it as a parameter. Only the first constructor decides visibility from the
 * data; the others always set visible to true.
 */
namespace ChartLib
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using ZedGraph;

    public class DataSet
    {
        /// <summary>
        /// Used by every constructor whenever lineWidth is null; it is static and not readonly, so
        /// a change affects only data sets built after the change.
        /// </summary>
        public static float DEFAULT_LINESTRENGHT = 1f;

        /// <summary>
        /// These two arrays are set only by the bar-plot constructor; the other constructors leave
        /// them null.
        /// </summary>
        public double[] barPlotYValues;
        public string[] barPlotXValues;

        /// <summary>
        /// Uses the 2×N layout: [0,i] is the x of point i and [1,i] is its y. The first constructor
        /// stores the caller's array as given, without checking its shape.
        /// </summary>
        public double[,] dataPoints { get; set; }
        public bool lineVisible { get; set; }
        public bool fillArea { get; set; }
        public string label { get; set; }
        public Color? userColor { get; set; }
        public bool visible { get; set; }
        public DashStyle dashStyle { get; set; }
        public SymbolType symbolType { get; set; }
        public float lineWidth { get; set; }
        public float symbolSize { get; set; }

        /// <summary>
        /// Set only by the constructors that take point or bar labels; otherwise it stays null.
        /// </summary>
        public string[] pointLabels;

        /// <summary>
        /// Starts as an empty list; no constructor here adds anything to it.
        /// </summary>
        public List<double> hiLowBaseValues = new List<double>();

        public DataSet(double[,] points, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null, float symbolSize = 7.2f)
        {
            this.dataPoints = points;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = symbolSize;
            this.symbolType = SymbolType.None;
            // A 2×0 array has Length 0, so an empty array hides the set just as a null one does.
            if (points != null && points.Length > 0)
            {
                this.visible = true;
            }
            else
            {
                this.visible = false;
            }
        }

        public DataSet(float[,] points, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null)
        {
            // Only rows 0 and 1 are read, so any extra rows are dropped; a null array throws at
            // GetLength. For example, float[2,3] is widened into double[2,3].
            var temp = new double[2, points.GetLength(1)];
            for (var i = 0; i < points.GetLength(1); i++)
            {
                temp[0, i] = points[0, i];
                temp[1, i] = points[1, i];
            }
            this.dataPoints = temp;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            // Visible is set to true even when there are zero columns.
            this.visible = true;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = 7.2f;
            this.symbolType = SymbolType.None;
        }

        /// <summary>
        /// Chains to the float constructor above for the conversion and styling, then attaches the
        /// per-point labels.
        /// </summary>
        public DataSet(float[,] points, string label, string[] pointLabels, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null) 
            : this (points, label, lineVisible, fillArea, userColor, style, lineWidth)
        {
            this.pointLabels = pointLabels;
        }

        public DataSet(double[] xValues, double[] yValues, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null, float symbolSize = 7.2f, SymbolType symbolType = SymbolType.None)
        {
            var temp = new double[2, xValues.Length];
            // BlockCopy counts bytes, and a 2D array is row-major. For 3 points, x fills bytes
            // 0–23 (row 0) and y fills bytes 24–47 (row 1). yValues must hold at least as many
            // elements as xValues, or BlockCopy throws; any extra y values are ignored.
            Buffer.BlockCopy(xValues, 0, temp, 0, xValues.Length * sizeof(Double));
            Buffer.BlockCopy(yValues, 0, temp, xValues.Length * sizeof(Double), xValues.Length * sizeof(Double));
            this.dataPoints = temp;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = symbolSize;
            this.symbolType = symbolType;
        }

        public DataSet(double[] xValues, double[] yValues, string[] pointLabels, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, float? lineWidth = null)
        {
            var temp = new double[2, xValues.Length];
            Buffer.BlockCopy(xValues, 0, temp, 0, xValues.Length * sizeof(Double));
            Buffer.BlockCopy(yValues, 0, temp, xValues.Length * sizeof(Double), xValues.Length * sizeof(Double));
            this.dataPoints = temp;
            this.pointLabels = pointLabels;
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.dashStyle = style;
            this.lineWidth = lineWidth == null ? DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = 7.2f;
            this.symbolType = SymbolType.None;
        }


        /// <summary>
        /// The bar-plot form leaves dataPoints null and lineVisible false; the values and category
        /// labels go into the barPlot arrays instead.
        /// </summary>
        public DataSet(double[] yValues, string[] xLabels, string label, bool fillArea, Color? userColor = null, float? lineWidth = null,string[] barLabels = null, DashStyle style = DashStyle.Solid)
        {
            barPlotXValues = xLabels;
            barPlotYValues = yValues;
            pointLabels = barLabels;

            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.lineWidth = lineWidth == null ? DEFAULT_LINESTRENGHT : (float)lineWidth;
            this.symbolSize = 7.2f;
            this.symbolType = SymbolType.None;
            this.dashStyle = style;
        }
    }
}
