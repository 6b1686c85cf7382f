/*
 * Draws each data set as overlaid bar series. processDataSet transposes the set's 2-D points so
 * every column becomes one bar series across the rows, colours each series from ColorGenerator
 * with the panel opacity, and switches the x-axis to text labels. refreshChart clears all curves
 * and graph objects, redraws every data set, then invalidates the control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using GuiTemplates.Coloring;
using ZedGraph;

namespace ChartLib.Elements
{
	public class StackedBarChartPanel : BarChartPanel
	{
		public StackedBarChartPanel(double opacity = 1):base(opacity,BarType.SortedOverlay)
		{
            showLegend(true);
		}

        protected override void refreshChart()
        {
            graphPane.CurveList.Clear();
            graphPane.GraphObjList.Clear();
            int counter = 0;
            foreach (DataSet d in chartData)
            {
                processDataSet(d, Color.Red, DashStyle.Solid);
                counter++;
            }
            Invalidate();
        }

        protected override void processDataSet(DataSet d, Color barFillColor,
            DashStyle lineStyle = DashStyle.Solid)
        {
            double[,] initialData = d.dataPoints;
            List<double[]> barData = new List<double[]>();

            // Sized to the row count, giving one entry per bar position on the text axis.
            string[] labels = new string[initialData.GetLength(0)];

            // Reformat it
            // initialData[n, x] -> n xCoordinat
            // x -> Wert der Gruppen pro xCoordinat
            for (int x = 0; x < initialData.GetLength(1); x++)
            {
                // Example: a 3×2 array gives two series of three values, with series x holding
                // column x of every row.
                double[] dataPoints = new double[initialData.GetLength(0)];

                for (int i = 0; i < initialData.GetLength(0); i++)
                {
                    dataPoints[i] = initialData[i, x];
                }
                barData.Add(dataPoints);
            }

            Color[] colors = new ColorGenerator().getColors(barData.Count, 255);

            // Finally add data to chart
            int counter = 0;
            foreach (double[] dataPoints in barData)
            {
                BarItem curve = graphPane.AddBar(d.label != null ? d.label : "", null, dataPoints, colors[counter]);

                // Opacity is scaled to 0–255 and clamped: 0.5 gives 127, and values above 1 give
                // 255.
                int alpha = Math.Max(Math.Min((int)(255 * opacity), 255), 0);

                Fill fill = new Fill(Color.FromArgb(alpha, curve.Color));
                curve.Bar.Fill = fill;

                counter++;
            }

            graphPane.XAxis.MajorTic.IsBetweenLabels = true;
            graphPane.XAxis.Scale.TextLabels = labels;
            graphPane.XAxis.Type = AxisType.Text;

            graphPane.BarSettings.Type = BarType.SortedOverlay;
        }
	}
}
