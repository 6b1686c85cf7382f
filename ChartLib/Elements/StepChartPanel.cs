/*
 * A line chart that draws each visible data set as a step outline. Manual selection is kept off by
 * both the constructor and AllowManualSelection, and setSelection does nothing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using ZedGraph;

namespace ChartLib.Elements
{
	public class StepChartPanel: LineChartPanel
	{
		public StepChartPanel():base(OneDataPointBehavior.ShowPoint) {

            allowManualSelection = false;
		}

        public override void AllowManualSelection(bool enable)
        {
            allowManualSelection = false;
        }

		/// <summary>
		/// Reads x from row 0 and y from row 1 of dataPoints and returns null for a hidden set. At
		/// least one column is needed, because the closing point indexes the last one.
		/// </summary>
		protected override CurveItem processDataSet(DataSet d, Color lineColor,
                                                  DashStyle lineStyle = DashStyle.Solid,
                                                  SymbolType symbolType = SymbolType.None, int alpha = 25)
        {
            LineItem curve = null;
            if (d.visible)
            {
                PointPairList list = new PointPairList();

                for (int i = 0; i < d.dataPoints.GetLength(1); i++)
                {
                    // Each x gets a point at the previous y (0 for the first) and then one at its
                    // own y, which makes vertical risers; x=[1,2] and y=[3,5] yield
                    // (1,0),(1,3),(2,3),(2,5),(2,0).
                    if (i > 0)
                    {
                        list.Add(d.dataPoints[0, i], d.dataPoints[1, i - 1]);
                    }
                    else
                    {
                        list.Add(d.dataPoints[0, i], 0);
                    }
                    list.Add(d.dataPoints[0, i], d.dataPoints[1, i]);
                }

                list.Add(d.dataPoints[0, d.dataPoints.GetLength(1) - 1], 0);

                // When the line is hidden, diamonds are drawn so the points stay visible.
                curve = new LineItem(d.label, list, Color.Black,
                                          d.lineVisible ? symbolType : SymbolType.Diamond);

                curve.Line.IsAntiAlias = false;
                curve.Line.Style = lineStyle;
                curve.Line.IsVisible = d.lineVisible;
                curve.Color = lineColor;
                curve.Symbol.Fill = new Fill(lineColor);

                if (d.fillArea)
                {
                    curve.Line.Fill = new Fill(Color.FromArgb(alpha, lineColor));
                }
            }
            return curve;
        }

        public override void setSelection(float x, float width)
        {
            // Bounding boxes are not supported in this chart type.
        }

    }
}
