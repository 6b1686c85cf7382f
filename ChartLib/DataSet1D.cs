/*
 * Holds a one-dimensional series of values together with style settings and optional inline
 * labels. Each constructor copies the input into a new double array and sorts it in ascending
 * order. As a result, the stored order never depends on the input order, and the caller's array is
 * not reordered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ChartLib
{
    public class DataSet1D
    {
        public double[] dataPoints { get; set; }
        public bool lineVisible { get; set; }
        public bool fillArea { get; set; }
        public string label { get; set; }
        public Color? userColor { get; set; }
        public bool visible { get; set; }
        public DashStyle dashStyle { get; set; }
        public IEnumerable<string> inlineLabels { get; set; }
        public DataSet1D(double[] points, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, IEnumerable<string> inlineLabels = null)
        {
            // points.Length is read here, so null input throws before the visibility test below;
            // that test therefore only separates an empty array, which leaves the set hidden.
            this.dataPoints = new double[points.Length];
            // Copies the values into the new array by bytes, 8 per double.
            Buffer.BlockCopy(points,0, dataPoints, 0, points.Length * sizeof(Double));
            // For example, input {3,1,2} is stored as {1,2,3}.
            Array.Sort(dataPoints);
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;            
            this.userColor = userColor;
            this.label = label;
            this.dashStyle = style;
            this.inlineLabels = inlineLabels;
            if (points != null && points.Length > 0)
            {
                this.visible = true;
            }
            else
            {
                this.visible = false;
            }
        }

        /// <summary>
        /// Each float is widened to double before sorting, and visible is true even for an empty
        /// array.
        /// </summary>
        public DataSet1D(float[] points, string label, bool lineVisible, bool fillArea, Color? userColor = null, DashStyle style = DashStyle.Solid, IEnumerable<string> inlineLabels = null)
        {
            var temp = new double[points.Length];
            for (var i = 0; i < points.Length; i++)
            {
                temp[i] = points[i];
                temp[i] = points[i];
            }
            this.dataPoints = temp;
            Array.Sort(dataPoints);
            this.lineVisible = lineVisible;
            this.fillArea = fillArea;
            this.userColor = userColor;
            this.label = label;
            this.visible = true;
            this.dashStyle = style;
            this.inlineLabels = inlineLabels;
        }
    }
}
