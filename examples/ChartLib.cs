/*
 * Builds three ChartLib chart panels from generated data, lays them out in equal columns of one
 * window and runs the Windows Forms message loop until the window is closed. The random data come
 * from a fixed seed, so each run shows the same charts, and the axes of all three panels are reset
 * again once the form is shown.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ChartLib;
using ChartLib.Elements;

namespace Examples
{
    /// <summary>
    /// ChartLib: a line chart with a selection band, a histogram of two groups and a volcano plot,
    /// side by side in one window. Right-click a chart for its menu (point values, image export,
    /// legend, chart data); drag the selection edges or the volcano thresholds.
    /// </summary>
    public static class ChartLib
    {
        public static void Run(string[] args)
        {
            Random random = new Random(7);

            LineChartPanel line = new LineChartPanel();
            // Sixty x values from 0 to 29.5 in steps of 0.5, shared by both line data sets.
            double[] x = Enumerable.Range(0, 60).Select(i => i * 0.5).ToArray();
            line.addData(new DataSet(x, x.Select(v => Math.Sin(v / 3) * 10 + 12).ToArray(), "signal", true, true));
            line.addData(new DataSet(x, x.Select(v => Math.Cos(v / 4) * 6 + 10).ToArray(), "reference", true, false));
            line.setTitle("Line chart");
            line.setXLabel("Time (min)");
            line.setYLabel("Intensity");
            line.AllowManualSelection(true);
            line.setSelection(8, 6);
            line.ShowSelection = true;

            HistogramPanel histogram = new HistogramPanel();
            histogram.InitSelectionPanel();
            histogram.addData(new DataSet1D(Enumerable.Range(0, 400).Select(i => normal(random, 0, 1)).ToArray(), "control", true, true));
            histogram.addData(new DataSet1D(Enumerable.Range(0, 400).Select(i => normal(random, 1.5, 0.8)).ToArray(), "treated", true, true));
            histogram.setTitle("Histogram");
            histogram.setXLabel("Log2 intensity");
            histogram.refreshChart();
            histogram.resetAxis();

            VolcanoPlotPanel volcano = new VolcanoPlotPanel(1, 0.01);
            double[] ratios = Enumerable.Range(0, 300).Select(i => normal(random, 0, 1.2)).ToArray();
            // Each p-value is exp of minus |ratio| times 3 times a random factor in [0, 1), so it
            // lies in (0, 1] and tends to be smaller the larger the ratio.
            double[] pValues = ratios.Select(r => Math.Min(1, Math.Exp(-Math.Abs(r) * 3 * random.NextDouble()))).ToArray();
            volcano.setData(ratios, pValues, Enumerable.Range(0, 300).Select(i => "P" + i).ToArray());
            volcano.setTitle("Volcano plot");

            TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            for (int i = 0; i < 3; i++)
            {
                // Three columns of 33.3 percent share the width about equally.
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3f));
            }
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            foreach (Control chart in new Control[] { line, histogram, volcano })
            {
                chart.Dock = DockStyle.Fill;
                table.Controls.Add(chart);
            }

            Form form = new Form() { Text = "ChartLib", Size = new Size(1500, 560) };
            form.Controls.Add(table);
            // The axes are reset again once the window is shown and the docked panels have been
            // laid out at the form's size.
            form.Shown += (sender, e) =>
            {
                line.resetAxis();
                histogram.resetAxis();
                volcano.resetAxis();
            };
            // Blocks until the form is closed.
            Application.Run(form);
        }

        private static double normal(Random random, double mean, double sd)
        {
            // Box-Muller transform: 1 - NextDouble lies in (0, 1], so the logarithm never receives
            // zero; the standard normal value is then scaled by sd and shifted by mean.
            return mean + sd * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
        }
    }
}
