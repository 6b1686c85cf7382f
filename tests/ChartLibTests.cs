/*
 * Tests for the chart library's panels, axis formatters, bin strategies, box plot entries and
 * plottables, run against real WinForms controls. Each test hosts its control in a shown form so
 * that layout and pixel transforms are real. Helpers then reach protected handlers and private
 * fields by name through reflection, feed synthetic mouse and menu events, and read back curves,
 * graph objects, exported files and saved settings. The tests need no particular order, but inside
 * each test the order of calls matters, because later asserts read the state that earlier calls
 * built.
 */
using ChartLib;
using ChartLib.Controller;
using ChartLib.CustomAxis;
using ChartLib.Elements;
using ChartLib.Elements.BoxPlot;
using ChartLib.Elements.Histograms;
using ChartLib.PlottingFramework;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TELVOTROStatistics.Stats;
using Telerik.WinControls.UI;
using Xunit;
using ZedGraph;

namespace Tests
{
    /// <summary>
    /// xUnit does not run tests of the same collection in parallel, so these window tests run one
    /// after another.
    /// </summary>
    [Collection("WinForms")]
    public class ChartLibTests : WindowTests
    {
        /// <summary>
        /// Builds a path in a fixed subfolder of the temp directory and creates that folder if
        /// needed. The file itself is not created, and a later run with the same name writes over
        /// the old file.
        /// </summary>
        private static string TempFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "chartlib-tests");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Walks from the runtime type up through each base type with DeclaredOnly. A private field
        /// declared on a base class is not returned when GetField is called on a derived type. If
        /// no level declares the name, it throws MissingFieldException, and a field of another type
        /// fails at the cast.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return (T)f.GetValue(target);
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// The click count is 1 when a button is given and 0 for a plain hover move, and the wheel
        /// delta is always 0; the args go to the handler named by what.
        /// </summary>
        private static void Mouse(Control control, string what, int x, int y, MouseButtons button = MouseButtons.None)
        {
            Call(control, what, new MouseEventArgs(button, button == MouseButtons.None ? 0 : 1, x, y, 0));
        }

        /// <summary>Drags a selection edge on the overlay from one pixel to another.</summary>
        private static void Drag(SelectionPanel overlay, Point from, Point to)
        {
            // Press, move with the left button held, then release, in that order, so the overlay
            // sees a single drag rather than a hover.
            Mouse(overlay, "OnMouseDown", from.X, from.Y, MouseButtons.Left);
            Mouse(overlay, "OnMouseMove", to.X, to.Y, MouseButtons.Left);
            Mouse(overlay, "OnMouseUp", to.X, to.Y, MouseButtons.Left);
        }

        /// <summary>
        /// Reads a value from the library's own settings class through its static Default instance,
        /// so tests can check what a panel saved; the cast throws unless the setting holds a
        /// double.
        /// </summary>
        private static double Setting(string name)
        {
            Type settings = typeof(VolcanoPlotPanel).Assembly.GetType("ChartLib.Properties.Settings");
            object instance = settings.GetProperty("Default").GetValue(null);
            return (double)settings.GetProperty(name).GetValue(instance);
        }

        private List<string> ContextMenu(GenericTELVOTROChartPanel panel)
        {
            // The placeholder item stands in for the items ZedGraph puts in the menu, and the
            // tests expect the panel's builder to leave it out of the result.
            ContextMenuStrip menu = Track(new ContextMenuStrip());
            menu.Items.Add(new ToolStripMenuItem("zedgraph's last item"));
            // Background is the object state for a right click on empty chart area; the returned
            // list holds every item's text, and separators show up as empty strings.
            Call(panel, "graphControl_ContextMenuBuilder", panel.GraphControl, menu, Point.Empty, ZedGraphControl.ContextMenuObjectState.Background);
            return menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList();
        }

        /// <summary>Shows the control in a window and hands it back.</summary>
        private T Shown<T>(T control) where T : Control
        {
            Host(control);
            return control;
        }

        /// <summary>Shows the control in a window, so that it is laid out as on screen.</summary>
        private Form Host(Control control)
        {
            // The fixed size gives the chart a real plot area; DoEvents lets the form create
            // handles and lay out before a test converts scale values to pixels.
            Form form = Track(new Form() { Size = new Size(900, 600) });
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Yields every descendant depth first, each parent before its children, but never the
        /// starting control itself.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in All(c))
                {
                    yield return inner;
                }
            }
        }

        private static DataSet Line(string label, params double[] ys)
        {
            // The x values are 0, 1, 2, … up to one less than the number of y values, so Line("a",
            // 5, 7) plots (0,5) and (1,7).
            return new DataSet(Enumerable.Range(0, ys.Length).Select(i => (double)i).ToArray(), ys, label, true, false);
        }

        [Fact]
        public void AxisFormattersLabelTicks()
        {
            var strings = new StringCustomAxis(new[] { "alpha", new string('x', 40) });
            Assert.Equal("alpha", strings.getScaleValue(0));
            // A 40-character label comes back cut down to 30 characters.
            Assert.Equal(30, strings.getScaleValue(1).Length);
            // Positions between labels and past the last label both give an empty tick text.
            Assert.Equal("", strings.getScaleValue(0.5));
            Assert.Equal("", strings.getScaleValue(2));

            // With a correction of 2.5, the tick at 10 is labelled 12.5.
            Assert.Equal("12.5", new FixedCorrectionCustomAxis(2.5).getScaleValue(10));

            var bars = new BarPlotCustomAxisScale(new Dictionary<double, string> { { 2, "two" } });
            Assert.Equal("two", bars.getScaleValue(2));
            // A position without an entry in the dictionary falls back to its plain number.
            Assert.Equal("3", bars.getScaleValue(3));

            var absolute = new MirroredAbsoluteAxesScale();
            // The mirrored absolute scale drops the sign, and a magnitude as large as 25000
            // switches to exponent form.
            Assert.Equal("3.5", absolute.getScaleValue(-3.5));
            Assert.Equal("2.5E+04", absolute.getScaleValue(-25000));

            var relative = new MirroredRelativeAxisScale(200f, 8f, true);
            // With these settings, -50 maps to 4.0, 0 stays at 0, and the tick at 50 reads
            // "100.0".
            Assert.Equal(4.0, relative.calculateScaledValue(-50));
            Assert.Equal("100.0", relative.getScaleValue(50));
            Assert.Equal(0.0, relative.calculateScaledValue(0));
        }

        [Fact]
        public void GenericPanelOffersItsMenuExportsAndCleansUp()
        {
            var panel = Shown(new GenericTELVOTROChartPanel("generic"));
            panel.setTitle("Generic");
            panel.GraphPane.AddCurve("first", new double[] { 1, 2, 3 }, new double[] { 2, 4, 3 }, Color.Red);
            panel.GraphPane.AddCurve("", new double[] { 1, 2 }, new double[] { 1, 1 }, Color.Blue);
            panel.addTextItem("note", 0.5, 0.5, CoordType.ChartFraction, Color.Black);
            panel.addLineItem(0, 0, 1, 1, CoordType.ChartFraction, Color.Black, System.Drawing.Drawing2D.DashStyle.Dash, 1);
            // Only the text item and the line item are in the object list; curves are counted
            // elsewhere.
            Assert.Equal(2, panel.GraphPane.GraphObjList.Count);

            List<string> menu = ContextMenu(panel);
            // These are the default items with no zoom level set; the empty string is a separator.
            Assert.Equal(new[] { "Show Point Values", "Save Image As...", "Save as Vector Graphic...", "", "Show Legend", "Set Scale to Default" }, menu);
            panel.DefaultZoomLevel = new GenericTELVOTROChartPanel.ZoomSetting(0, 10);
            // Once a default zoom level exists, the menu also offers to show all data.
            Assert.Contains("Set Scale to Show All", ContextMenu(panel));

            AxisChangedEventArgs changed = null;
            panel.AxisChanged += (s, e) => changed = e;
            // resetAxis applies the default zoom of 0 to 10 to the X scale and raises AxisChanged
            // with the X axis in its args.
            panel.resetAxis();
            Assert.Equal(0, panel.GraphPane.XAxis.Scale.Min);
            Assert.Equal(10, panel.GraphPane.XAxis.Scale.Max);
            Assert.Same(panel.GraphPane.XAxis, changed.XAxis);

            // the external legend lists the labelled curve and takes over the legend item
            CustomZedGraphLegend legend = panel.GetCustomZedGraphLegend();
            // The unlabelled blue curve gets no entry, so only "first" is listed.
            Assert.Equal(new[] { "first" }, legend.Controls.Cast<Control>().Select(c => c.Text));
            Assert.False(panel.GraphPane.Legend.IsVisible);
            Assert.DoesNotContain("Show Legend", ContextMenu(panel));

            string png = TempFile("generic.png");
            // The requested width and height set the pixel size of the saved image, whatever size
            // the on-screen control has.
            var export = Track(new ImageExportPanel(panel.GraphControl, "Generic") { ImageWidth = 320, ImageHeight = 200 });
            export.saveImage(png);
            using (var image = Image.FromFile(png))
            {
                Assert.Equal(new Size(320, 200), image.Size);
            }

            // Dispose through the base reference runs the panel's own cleanup
            AChartPanel asBase = panel;
            asBase.Dispose();
            // Reaching through the base reference still disposes the panel's own menu item and
            // clears its private graph control field.
            Assert.True(panel.ShowPointValuesMenuItem.IsDisposed);
            Assert.Null(Field<ZedGraphControl>(panel, "_graphControl"));
        }

        [Fact]
        public void LineChartDrawsCurvesSelectionAndExportsData()
        {
            // ShowBar makes a set with only one point show up as a bar instead of a lone symbol.
            var panel = Track(new LineChartPanel(OneDataPointBehavior.ShowBar));
            Form form = Host(panel);
            panel.setXLabel("x");
            panel.setYLabel("y");
            var errors = Line("a", 5, 7, 9, 11);
            // One hi-low value per point gives set "a" an error range of 1 around each of its
            // values.
            errors.hiLowBaseValues.AddRange(new double[] { 1, 1, 1, 1 });
            panel.addData(errors, Line("b", 6, 8, 10, 20), Line("single", 4));
            // Three sets yield four curves: the three named ones plus one with an empty label.
            Assert.Equal(new[] { "", "a", "b", "single" }, panel.GraphPane.CurveList.Select(c => c.Label.Text).OrderBy(s => s));
            Assert.IsType<BarItem>(panel.GraphPane.CurveList.Single(c => c.Label.Text == "single"));
            // The Y scale starts at 0 even though the lowest value plotted is 3 (4 minus nothing,
            // or 5 minus the error of 1).
            Assert.Equal(0, panel.GraphPane.YAxis.Scale.Min);

            panel.AllowManualSelection(true);
            // A selection from x = 1 with width 1 covers x = 1 to 2.
            panel.setSelection(1, 1);
            panel.ShowSelection = true;
            BoxObj box = panel.GraphPane.GraphObjList.OfType<BoxObj>().Single();
            Assert.Equal(1, box.Location.X);
            // X is in scale units and Y in chart fraction, so the box spans the plot's full height
            // whatever the Y range is.
            Assert.Equal(CoordType.XScaleYChartFraction, box.Location.CoordinateFrame);
            // Inside x = 1 to 2 the values are 7 and 9 for "a" and 8 and 10 for "b", which gives a
            // maximum of 10 and a minimum of 7.
            Assert.Equal(10, panel.getSelectionMaxY());
            Assert.Equal(7, panel.getSelectionMinY());

            // hovering the left edge brings up the overlay; dragging it to x = 0 moves the selection
            ChartSelectionChangedEventArgs selected = null;
            panel.SelectionChanged += (s, e) => selected = e;
            SelectionPanel overlay = Field<SelectionPanel>(panel, "selectionPanel");
            // Halfway up the Y range is a safe height for the edge, and GeneralTransform turns the
            // scale point into control pixels.
            double midY = (panel.GraphPane.YAxis.Scale.Min + panel.GraphPane.YAxis.Scale.Max) / 2;
            PointF edge = panel.GraphPane.GeneralTransform(1, midY, CoordType.AxisXYScale);
            PointF target = panel.GraphPane.GeneralTransform(0, midY, CoordType.AxisXYScale);
            // A hover with no button over the selection's left edge is what makes the overlay
            // appear.
            Mouse(panel.GraphControl, "OnMouseMove", (int)edge.X, (int)edge.Y);
            Assert.True(overlay.Visible);
            Drag(overlay, Point.Round(edge), Point.Round(target));
            Assert.False(overlay.Visible);
            // Only the left edge moves, so the right edge stays at 2 and the width grows from 1 to
            // 2.
            Assert.Equal(0, selected.x1, 1);
            Assert.Equal(2, selected.x2, 1);
            float x, width;
            panel.getSelection(out x, out width);
            Assert.Equal(2, width, 1);

            string file = TempFile("line.xls");
            panel.exportChartData(file);
            string[] lines = File.ReadAllLines(file);
            // Each set exports an x and a y column, and each header pairs the axis label with the
            // set's label.
            Assert.Equal("(x)x_[a]\t(y)y_[a]\t(x)x_[b]\t(y)y_[b]\t(x)x_[single]\t(y)y_[single]", lines[0]);
            // lines[4] is the row for x = 3; "single" has only one point, so its two cells are
            // empty.
            Assert.Equal("3\t11\t3\t20\t\t", lines[4]);
            form.Close();
        }

        [Fact]
        public void StepChartDrawsStairs()
        {
            var panel = Shown(new StepChartPanel());
            panel.addData(Line("steps", 2, 5, 3));
            IPointList points = panel.GraphPane.CurveList[0].Points;
            // Three values give seven points: a rise from 0 at x = 0, a rise and a run at each
            // step, and a drop back to 0 at the last x, so the last step has no width.
            Assert.Equal(new[] { 0.0, 2, 2, 5, 5, 3, 0 }, Enumerable.Range(0, points.Count).Select(i => points[i].Y));
            Assert.Equal(new[] { 0.0, 0, 1, 1, 2, 2, 2 }, Enumerable.Range(0, points.Count).Select(i => points[i].X));
        }

        [Fact]
        public void RunBasedChartMarksRunsAndPlacesItsSelectionOnTheXScale()
        {
            var panel = Shown(new RunBasedLineChartPanel());
            panel.addData(Line("runs", 3, 4, 2));
            LineItem curve = (LineItem)panel.GraphPane.CurveList[0];
            // Run-based curves draw diamonds on a dotted line by default.
            Assert.Equal(SymbolType.Diamond, curve.Symbol.Type);
            Assert.Equal(System.Drawing.Drawing2D.DashStyle.Dot, curve.Line.Style);
            // Setting RemoveDiamonds rebuilds the curve, so the curve is looked up again rather
            // than reusing the old reference.
            panel.RemoveDiamonds = true;
            Assert.Equal(SymbolType.None, ((LineItem)panel.GraphPane.CurveList[0]).Symbol.Type);

            // The selection is placed straight on the X scale, 0.5 wide 1, without the shift to
            // bar edges that the frame check alone cannot show.
            panel.setSelection(0.5f, 1);
            panel.ShowSelection = true;
            BoxObj box = panel.GraphPane.GraphObjList.OfType<BoxObj>().Single();
            Assert.Equal(CoordType.XScaleYChartFraction, box.Location.CoordinateFrame);
            Assert.Equal(0.5, box.Location.X);
            Assert.Equal(1, box.Location.Width);
        }

        [Fact]
        public void RegressionPlotSamplesTheLineAndSelectsPoints()
        {
            // The four points lie exactly on y = 2x + 1, so the fit predicts 21 at x = 10.
            var fitted = new TheilSenRegression(new double[] { 0, 1, 2, 3 }, new double[] { 1, 3, 5, 7 });
            var plot = Shown(new GenericRegressionLinePlot(fitted, 0, 10));
            // The fitted line's curve is labelled with the regression's ToString, which keeps it
            // apart from the unlabelled source points.
            CurveItem line = plot.GraphPane.CurveList.Single(c => c.Label.Text == fitted.ToString());
            // The line is sampled at about a hundred points between 0 and 10, not drawn from its
            // two ends.
            Assert.InRange(line.Points.Count, 100, 101);
            Assert.Equal(21, line.Points[line.Points.Count - 1].Y, 1);
            CurveItem source = plot.GraphPane.CurveList.Single(c => c.Label.Text == "");
            Assert.Equal(4, source.Points.Count);
            Assert.Equal(SymbolType.Diamond, ((LineItem)source).Symbol.Type);

            // a regression without source points: selecting a point shows it and the line
            var plain = Shown(new GenericRegressionLinePlot(new LinearRegression(2, 1), 0, 10));
            // The point (5, 11) lies on the line, and it shows up as a second curve with just one
            // point.
            plain.selectDataPoint(5, 11);
            Assert.Equal(2, plain.GraphPane.CurveList.Count);
            Assert.Contains(plain.GraphPane.CurveList, c => c.Points.Count == 1 && c.Points[0].Y == 11);

            // a line below zero is framed down to its lowest prediction
            var falling = Shown(new GenericRegressionLinePlot(new LinearRegression(-2, -1), 0, 10));
            // -23.1 is the prediction -21 at x = 10 stretched by a tenth.
            Assert.Equal(-23.1, falling.DefaultZoomLevel.MinY.Value, 1);
        }

        [Fact]
        public void LineChartWindowAndTabPageHostTheChart()
        {
            // The frame comes from the controller's shared instance; addData and setTitle on the
            // frame reach the single line chart panel inside it.
            LineChartFrame frame = Track(ChartController.getInstance().buildLineChartFrame());
            frame.Show();
            frame.addData(Line("framed", 1, 2));
            frame.setTitle("Frame");
            LineChartPanel inFrame = frame.Controls.OfType<LineChartPanel>().Single();
            Assert.Equal(1, inFrame.Count);
            Assert.Equal("Frame", inFrame.getTitle());

            var page = Shown(new LineChartTabPage("Tab", "x", "y"));
            // A page built from a title and axis labels makes its own chart and parents it.
            Assert.Same(page, page.Chart.Parent);
            var shared = Shown(new LineChartTabPage(page.Chart));
            // A control has only one parent, so linking the shared chart into the second page
            // takes it out of the first, which is left with no controls.
            shared.LinkSharedChart();
            Assert.Same(shared, page.Chart.Parent);
            Assert.Empty(page.Controls);
        }

        [Fact]
        public void BarChartTogglesRelativeAnnotatesAndExports()
        {
            var panel = Shown(new BarChartPanel(0.5));
            panel.setYLabel("Count");
            panel.addData(new DataSet(new double[] { 3, 5 }, new[] { "a", "b" }, "first", true));
            panel.addData(new DataSet(new double[] { 1, 2 }, new[] { "a", "b" }, "second", true));
            Assert.Equal(2, panel.GraphPane.CurveList.Count);
            // Opacity 0.5 becomes alpha 127, since 255 × 0.5 = 127.5 is cut down.
            Assert.Equal(127, ((BarItem)panel.GraphPane.CurveList[0]).Bar.Fill.Color.A);

            // Percentage mode switches the bars to Stack and puts "Relative" in front of the Y
            // title; switching back restores SortedOverlay and the plain title.
            panel.setUsePercentage(true);
            Assert.Equal(BarType.Stack, panel.BarSettings.Type);
            Assert.Equal("Relative Count", panel.GraphPane.YAxis.Title.Text);
            panel.setUsePercentage(false);
            Assert.Equal(BarType.SortedOverlay, panel.BarSettings.Type);
            Assert.Equal("Count", panel.GraphPane.YAxis.Title.Text);

            // The annotate handler adds one text object for each bar value of both sets.
            Call(panel, "AnnotateData_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "1", "2", "3", "5" }, panel.GraphPane.GraphObjList.OfType<TextObj>().Select(t => t.Text).OrderBy(t => t));

            string file = TempFile("bars.xls");
            panel.exportChartData(file);
            // The export writes one row per category label and one column per set.
            Assert.Equal(new[] { "XLabel\tfirst\tsecond", "a\t3\t1", "b\t5\t2" }, File.ReadAllLines(file));

            // a long label is trimmed on the axis only, and a bar label is drawn once however often the chart refreshes
            panel.clear();
            panel.showBarLabels = true;
            panel.addData(new DataSet(new double[] { 3 }, new[] { "chromosome_12" }, "long", true, barLabels: new[] { "three" }));
            panel.refreshMe();
            // The 13-character label keeps its last eight characters behind "...", 11 characters
            // in all.
            Assert.Equal("...osome_12", panel.GraphPane.XAxis.Scale.TextLabels[0]);
            // refreshMe runs after the labels are added, and the bar label is still present only
            // once.
            Assert.Single(panel.GraphPane.GraphObjList.OfType<TextObj>(), t => t.Text == "three");
            panel.exportChartData(file);
            // The export keeps the full label that the axis shortens.
            Assert.Equal("chromosome_12\t3", File.ReadAllLines(file)[1]);
        }

        [Fact]
        public void StackedBarChartMakesOneSeriesPerColumnWithItsOpacity()
        {
            var panel = Shown(new StackedBarChartPanel(0.4));
            // A 2 × 3 array gives one bar series per column, so each series holds the two values
            // of its column.
            panel.addData(new DataSet(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }, "stack", false, true));
            BarItem[] bars = panel.GraphPane.CurveList.OfType<BarItem>().ToArray();
            Assert.Equal(3, bars.Length);
            Assert.Equal(new[] { 3.0, 6 }, new[] { bars[2].Points[0].Y, bars[2].Points[1].Y });
            // Opacity 0.4 becomes alpha 102, since 255 × 0.4 = 102.
            Assert.All(bars, b => Assert.Equal(102, b.Bar.Fill.Color.A));
        }

        [Fact]
        public void HistogramBinsValuesAndExportsThem()
        {
            var panel = Shown(new HistogramPanel(false, false));
            panel.BinStrategy = new FixedBinStrategy(4);
            panel.addData(new DataSet1D(new double[] { 0, 1, 1, 2, 3, 4, 4, 4 }, "set", true, true));
            HistogramBuiltEventArgs built = null;
            // The handler is attached after addData, so only the explicit refresh is observed.
            panel.HistogramBuilt += (s, e) => built = e;
            panel.refreshChart();
            Assert.False(built.Normalized);
            IPointList points = panel.GraphPane.CurveList[0].Points;
            // four bars of four corners each; the heights are the bin counts
            Assert.Equal(16, points.Count);
            // Over 0 to 4 with four bins, the first bin holds 0 and both 1s, the middle bins hold
            // 2 and 3, and the last holds all three 4s.
            Assert.Equal(new[] { 3.0, 1, 1, 3 }, Enumerable.Range(0, 4).Select(i => points[i * 4 + 1].Y));
            // The default zoom fixes the left edge at -1 and leaves the lower Y bound open.
            Assert.Equal(-1, panel.DefaultZoomLevel.MinX);
            Assert.Null(panel.DefaultZoomLevel.MinY);

            string file = TempFile("histogram.xls");
            panel.exportChartData(file);
            string[] lines = File.ReadAllLines(file);
            // The export lists each value on its own row with its set name as the class.
            Assert.Equal(new[] { "Class\tValue", "set\t0", "set\t1" }, lines.Take(3));
            // One header plus eight values makes nine lines.
            Assert.Equal(9, lines.Length);

            // values past an empty second-to-last bin fill the last bin, all of them
            var skipping = Shown(new HistogramPanel(false, false));
            skipping.BinStrategy = new FixedBinStrategy(3);
            skipping.addData(new DataSet1D(new double[] { 0.2, 0.9, 0.9 }, "set", true, true));
            skipping.refreshChart();
            points = skipping.GraphPane.CurveList[0].Points;
            // Three bins over 0.2 to 0.9 are about 0.233 wide; 0.2 falls in the first, the middle
            // stays empty, and both 0.9 values land in the last bin.
            Assert.Equal(new[] { 1.0, 0, 2 }, Enumerable.Range(0, 3).Select(i => points[i * 4 + 1].Y));
        }

        /// <summary>
        /// Entry type for the dashboard: the attributes mark a field and a method whose values
        /// become histograms, and Group supplies each entry's group.
        /// </summary>
        private class Measured
        {
            [HistogramValue("Score", "Value", "Group", 1)]
            public double score;

            private readonly string group;

            public Measured(double score, string group)
            {
                this.score = score;
                this.group = group;
            }

            [HistogramValue("Doubled", "Value", "Group", 0)]
            public double Doubled()
            {
                return score * 2;
            }

            public string Group()
            {
                return group;
            }
        }

        [Fact]
        public void HistogramDashboardBuildsOneChartPerValueAndSavesAPdf()
        {
            // Forty entries with scores 0 to 6 repeating, split alternately into "even" and "odd".
            var entries = Enumerable.Range(0, 40).Select(i => (object)new Measured(i % 7, i % 2 == 0 ? "even" : "odd")).ToList();
            var master = Shown(new HistogramMasterPanel(entries, EnvironmentVariables.SoftwareVersionType.PRO));
            int processed = 0;
            master.EntryProcessed += (s, e) => processed++;
            master.initializeGUI();
            // Before any data arrives, the panel shows a label with an image.
            RadLabel idle = master.Controls[0].Controls.OfType<RadLabel>().Single();
            Assert.NotNull(idle.Image);

            // the entries load in the background; the charts are built on the window's thread
            List<HistogramPanel> charts = Field<List<HistogramPanel>>(master, "histograms");
            // Waits up to about five seconds in 10 ms steps, pumping messages so that work handed
            // to the window's thread can run.
            for (int i = 0; i < 500 && charts.Count < 2; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // EntryProcessed fires once for each entry.
            Assert.Equal(40, processed);
            Assert.Contains(charts[0], All(master));
            Assert.Equal(new[] { "Doubled", "Score" }, charts.Select(c => c.getTitle()));
            // The Score chart has one curve for each of the two groups.
            Assert.Equal(2, charts[1].GraphPane.CurveList.Count);

            string pdf = TempFile("histograms.pdf");
            // The old file is deleted so that the asserts below can only pass on a newly written
            // PDF.
            File.Delete(pdf);
            master.save(pdf);
            byte[] bytes = File.ReadAllBytes(pdf);
            // A PDF file starts with the ASCII bytes "%PDF".
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Contains("/Title", System.Text.Encoding.ASCII.GetString(bytes));
        }

        [Fact]
        public void BinStrategiesFollowTheirRules()
        {
            double[] hundred = Enumerable.Range(0, 100).Select(i => (double)i).ToArray();
            // 1 + log2(100) = 7.64; the even spread has no skew for Doane's term
            Assert.Equal(8, new SturgesBinStrategy().getAppropriateBinNr(hundred));
            Assert.Equal(5, new FixedBinStrategy(5).getAppropriateBinNr(hundred));
            // IQR 49.5, range 99: 99 / (2 * 49.5 * 100^(-1/3)) = 4.64
            Assert.Equal(5, new FreedmanDiaconisBinStrategy().getAppropriateBinNr(hundred));
            // The quantile strategy gives 10 bins for these hundred values.
            Assert.Equal(10, new OMBQuantileHistogramBinStrategy().getAppropriateBinNr(hundred));
            Assert.Equal(8, new DoanesBinStrategy().getAppropriateBinNr(hundred));
            Assert.Equal("Sturges' Rule", new SturgesBinStrategy().ToString());
        }

        [Fact]
        public void VolcanoPlotSplitsCandidatesAndSavesDraggedThresholds()
        {
            // The panel starts with a fold-change threshold of 1 and a p-value threshold of 0.05.
            var panel = Track(new VolcanoPlotPanel(1, 0.05));
            Form form = Host(panel);
            // the annotation item toggles before there is any data
            Call(panel, "AnnotateCandidates_Click", null, EventArgs.Empty);
            Call(panel, "AnnotateCandidates_Click", null, EventArgs.Empty);
            panel.setData(new double[] { -2, -0.5, 0.2, 1.5, 3 }, new[] { 0.01, 0.001, 0.5, 0.2, 0.001 }, new[] { "A", "B", "C", "D", "E" });
            LineItem candidates = (LineItem)panel.GraphPane.CurveList.Single(c => c.Label.Text == "Candidates");
            // Only -2 (p 0.01) and 3 (p 0.001) pass both tests; B's fold change of -0.5 is too
            // small, and C and D have p-values above 0.05.
            Assert.Equal(new[] { -2.0, 3 }, Enumerable.Range(0, candidates.Points.Count).Select(i => candidates.Points[i].X));
            // Candidate labels are drawn with two leading spaces.
            Assert.Equal(new[] { "  A", "  E" }, panel.GraphPane.GraphObjList.OfType<TextObj>().Select(t => t.Text));
            panel.resetAxis();

            int filterChanges = 0;
            panel.FilterChanged += (s, e) => filterChanges++;
            SelectionPanel overlay = Field<SelectionPanel>(panel, "selectionPanel");
            // dragging the right fold-change line from 1 to 2 moves both lines
            PointF from = panel.GraphPane.GeneralTransform(1, 1, CoordType.AxisXYScale);
            PointF to = panel.GraphPane.GeneralTransform(2, 1, CoordType.AxisXYScale);
            // Hovering on the right fold-change line at x = 1 brings up the drag overlay, just as
            // on the line chart.
            Mouse(panel.GraphControl, "OnMouseMove", (int)from.X, (int)from.Y);
            Assert.True(overlay.Visible);
            Drag(overlay, Point.Round(from), Point.Round(to));
            Assert.Equal(2, panel.FoldChangeFilter, 1);
            // The dragged threshold is written to the saved settings and raises FilterChanged
            // once.
            Assert.Equal(panel.FoldChangeFilter, Setting("VolcanoFoldChange"));
            Assert.Equal(1, filterChanges);
            candidates = (LineItem)panel.GraphPane.CurveList.Single(c => c.Label.Text == "Candidates");
            // After the move, only 3 is still a candidate; -2 no longer passes the new threshold.
            Assert.Equal(new[] { 3.0 }, Enumerable.Range(0, candidates.Points.Count).Select(i => candidates.Points[i].X));

            // Resetting sets the fold change to 0.58 and the p-value setting to 0.05, and a panel
            // made without arguments starts from the same 0.58.
            Call(panel, "resetThresholdsItem_Click", null, EventArgs.Empty);
            Assert.Equal(0.58, panel.FoldChangeFilter);
            Assert.Equal(0.05, Setting("VolcanoPValue"));
            Assert.Equal(0.58, Track(new VolcanoPlotPanel()).FoldChangeFilter);
            form.Close();
        }

        [Fact]
        public void QcLineChartNormalisesVersionsFitsARegressionAndExports()
        {
            // ShowPoint draws a one-point set as a single point, so the "single" set is still its
            // own curve.
            var panel = Shown(new SimpleLineChartPanel(OneDataPointBehavior.ShowPoint, null, true));
            var data = new SimpleDataSet(new double[] { 1, 2, 3, 4 }, new double[] { 2, 4, 10, 30 }, "qc", null, System.Drawing.Drawing2D.DashStyle.Solid);
            // Versions are grouped by their first two parts, so 1.0.1 and 1.0.2 form one group and
            // 2.1.0 and 2.1.5 another.
            data.PipelineVersions = new[] { "1.0.1", "1.0.2", "2.1.0", "2.1.5" };
            panel.addData(data);
            var single = new SimpleDataSet(new double[] { 5 }, new double[] { 9 }, "single", null, System.Drawing.Drawing2D.DashStyle.Solid);
            single.PipelineVersions = new[] { "2.1.0" };
            panel.addData(single);
            panel.refreshChart();
            Assert.Equal(2, panel.GraphPane.CurveList.Count);
            Assert.Equal(1, panel.DefaultZoomLevel.MinX.Value, 0);

            panel.UseVersionNormalization = true;
            panel.refreshChart();
            // overall median 7: version 1.0 has median 3, version 2.1 median 20
            CurveItem curve = panel.GraphPane.CurveList[0];
            // Each value is scaled by overall median over its version's median: 2 × 7/3, 4 × 7/3,
            // 10 × 7/20 and 30 × 7/20.
            Assert.Equal(new[] { 14 / 3.0, 28 / 3.0, 3.5, 10.5 }, Enumerable.Range(0, 4).Select(i => curve.Points[i].Y));

            panel.renderRegressionLine();
            // The fit's R-squared text is read from the added text objects and begins with 1.
            Assert.Contains(panel.GraphPane.GraphObjList.OfType<TextObj>(), t => t.Text.StartsWith("R-squared: 1"));

            string file = TempFile("qcline.xls");
            panel.exportChartData(file);
            // The export file has five lines.
            Assert.Equal(5, File.ReadAllLines(file).Length);
        }

        [Fact]
        public void QcBarChartFramesStacksAndSavesItsData()
        {
            var panel = Shown(new SimpleBarChartPanel());
            panel.setYLabel("Count");
            panel.addData(new SimpleDataSet(new double[] { 1, 2 }, new double[] { 3, 4 }, "a", null, System.Drawing.Drawing2D.DashStyle.Solid));
            panel.addData(new SimpleDataSet(new double[] { 1, 2 }, new double[] { 5, 1 }, "b", null, System.Drawing.Drawing2D.DashStyle.Solid));
            panel.refreshChart();
            Assert.Equal(2, panel.GraphPane.CurveList.Count);
            // The bars stack, so the top is 3 + 5 = 8 at x = 1, above the 4 + 1 = 5 at x = 2.
            Assert.Equal(8, panel.DefaultZoomLevel.MaxY.Value, 0);
            // bars rise from 0, so b's bar of 1 stays in view
            Assert.True(panel.DefaultZoomLevel.MinY <= 0);

            panel.setUsePercentage(true);
            Assert.Equal("Relative Count", panel.GraphPane.YAxis.Title.Text);

            string file = TempFile("qcbars.xls");
            panel.exportChartData(file);
            // The export writes the X values as rows and the set labels as columns.
            Assert.Equal(new[] { "XLabel\ta\tb", "1\t3\t5", "2\t4\t1" }, File.ReadAllLines(file));

            // a later set longer than the first is stacked too, and an emptied chart refreshes to no bars
            panel.addData(new SimpleDataSet(new double[] { 1, 2, 3 }, new double[] { 1, 1, 9 }, "c", null, System.Drawing.Drawing2D.DashStyle.Solid));
            panel.refreshChart();
            Assert.Equal(3, panel.GraphPane.CurveList.Count);
            // With c added, the totals are 9, 6 and 9, so the top stays at 9 even though the third
            // x has only c's bar.
            Assert.Equal(9, panel.DefaultZoomLevel.MaxY.Value, 0);
            panel.clear();
            // Refreshing after clear leaves no curves instead of keeping the old bars.
            panel.refreshChart();
            Assert.Empty(panel.GraphPane.CurveList);
        }

        [Fact]
        public void QcHistogramBinsItsSets()
        {
            var panel = Shown(new SimpleHistogramPanel(true, true));
            panel.BinStrategy = new FixedBinStrategy(2);
            panel.addData(new DataSet1D(new double[] { 0, 0, 1, 2 }, "a", true, true));
            panel.addData(new DataSet1D(new double[] { 1, 2, 2, 2 }, "b", true, true));
            panel.refreshChart();
            Assert.Equal(2, panel.GraphPane.CurveList.Count);
            // normalised: the bars of each set cover an area of one
            foreach (CurveItem curve in panel.GraphPane.CurveList)
            {
                // Corners 1 and 2 of each four-point bar are its top left and top right, so height
                // times their X distance gives the bar's area.
                double area = Enumerable.Range(0, curve.Points.Count / 4).Sum(i => curve.Points[i * 4 + 1].Y * (curve.Points[i * 4 + 2].X - curve.Points[i * 4 + 1].X));
                Assert.Equal(0.5, area, 6);
            }

            // values past an empty second-to-last bin fill the last bin, all of them
            var skipping = Shown(new SimpleHistogramPanel(false, false));
            skipping.BinStrategy = new FixedBinStrategy(3);
            skipping.addData(new DataSet1D(new double[] { 0.2, 0.9, 0.9 }, "set", true, true));
            skipping.refreshChart();
            IPointList points = skipping.GraphPane.CurveList[0].Points;
            // The simple histogram bins these values as the full panel does: 1, 0 and 2.
            Assert.Equal(new[] { 1.0, 0, 2 }, Enumerable.Range(0, 3).Select(i => points[i * 4 + 1].Y));
        }

        [Fact]
        public void QcBoxPlotDrawsWhiskersOutliersAndTooltips()
        {
            var panel = Shown(new SimpleBoxPlotPanel());
            panel.addChartData(new SimpleBoxPlotDataEntry(1, new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 40 }, "first"));
            panel.addChartData(new SimpleBoxPlotDataEntry(2, new float[] { 2, 3, 4, 5, 6 }, "second"));
            panel.refreshChart();
            // 40 is an outlier and is drawn as an "o" text at its own height.
            Assert.Single(panel.GraphPane.GraphObjList.OfType<TextObj>(), t => t.Text == "o" && t.Location.Y == 40);
            Assert.Single(panel.GraphPane.GraphObjList.OfType<PolyObj>());
            Assert.Contains("Median:\t5", panel.getToolTipForIndex(0));
            // An index with no entry gives an empty tooltip instead of throwing.
            Assert.Equal("", panel.getToolTipForIndex(5));
        }

        [Fact]
        public void BoxPlotEntryComputesQuartilesAndOutliers()
        {
            var entry = new BoxPlotDataEntry(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 40 }, "entry");
            // The fifth of nine sorted values is the median, 5.
            Assert.Equal(5, entry.Median());
            Assert.True(entry.Q1() < entry.Median() && entry.Median() < entry.Q3());
            // 40 lies past the upper fence, so it is the only high outlier and the whisker stops
            // at 8, the largest value still inside.
            Assert.Equal(new[] { 40.0 }, entry.getMaxValues());
            Assert.Equal(8, entry.getUpperWhiskers());

            // a value right on the upper fence is the whisker's end, not an outlier
            var fenced = new BoxPlotDataEntry(new double[] { 1, 2, 2, 3, 3, 4, 4, 7 }, "fenced");
            Assert.Empty(fenced.getMaxValues());
            Assert.Equal(7, fenced.getUpperWhiskers());
            // an entry given by hand has its whiskers at min and max
            var manual = new BoxPlotDataEntry(5, 3, 7, "manual", 1, 9);
            Assert.Equal(new[] { 1.0, 9 }, new[] { manual.getLowerWhiskers(), manual.getUpperWhiskers() });
        }

        private class RedToBlue : EnvironmentVariables.Drawing.AColorGradientGenerator
        {
            public override Color getColor(double value)
            {
                // The share of Min to Max becomes 0 to 255, so Min is pure red and Max pure blue;
                // the Min and Max used here come from the base class.
                int share = (int)(255 * (value - Min) / (Max - Min));
                return Color.FromArgb(255 - share, 0, share);
            }
        }

        [Fact]
        public void GradientLegendDrawsMinToMax()
        {
            var legend = Track(new ChartLib.Coloring.ColorGradientLegendPanel(new RedToBlue() { Min = 0, Max = 10 }) { Size = new Size(220, 40) });
            using (Bitmap image = new Bitmap(220, 40))
            {
                legend.DrawToBitmap(image, new Rectangle(0, 0, 220, 40));
                // Samples one pixel just inside the left and right padding, 8 pixels down, where
                // the gradient begins and ends.
                Color left = image.GetPixel(legend.Padding.Left, 8), right = image.GetPixel(220 - legend.Padding.Right - 1, 8);
                Assert.True(left.R > 240 && left.B < 15, left.ToString());
                Assert.True(right.B > 240 && right.R < 15, right.ToString());
            }
        }

        private class Context : ASoftwareContext
        {
            /// <summary>
            /// The plottables only need a context object, so every override does nothing.
            /// </summary>
            public override void setSelectedNode(RadTreeNode selected, RadTreeNode lastSelected) { }
            public override void unselect() { }
            public override void Cleanup() { }
        }

        private class Lines : ALineChartPlottable
        {
            public Lines() : base("Lines", "x", "y", new Context()) { }

            protected override void processData(RadTreeNode node)
            {
                // Each node gets one three-point line named after the node's text.
                chart.addData(Line(node.Text, 1, 2, 3));
            }

            /// <summary>
            /// Returning true with x 0.5 and width 1 is what makes the built chart show a
            /// selection.
            /// </summary>
            protected override bool getSelection(ref float x, ref float width)
            {
                x = 0.5f;
                width = 1;
                return true;
            }
        }

        private class Stacks : AStackedBarChartPlottable
        {
            public Stacks() : base(false, "Stacks", "x", "y", new Context()) { }

            /// <summary>
            /// These properties expose the base's protected chart and Relative menu item so the
            /// test can check them.
            /// </summary>
            public BarChartPanel Chart { get { return chart; } }

            public ToolStripMenuItem Relative { get { return useRelative; } }

            protected override void processData(RadTreeNode node)
            {
                // Each node adds one two-bar set named after the node.
                chart.addData(new DataSet(new double[] { 1, 2 }, new[] { "a", "b" }, node.Text, true));
            }
        }

        [Fact]
        public void PlottablesBuildTheirChartForTheSelectedNode()
        {
            var lines = new Lines();
            RadPanel outer = Shown(lines.getPanel(new RadTreeNode() { Text = "node" }));
            LineChartPanel chart = outer.Controls.OfType<LineChartPanel>().Single();
            Assert.Equal("node", chart.GraphPane.CurveList[0].Label.Text);
            Assert.True(chart.ShowSelection);
            Assert.Equal("Lines", chart.getTitle());
            // With no selected node, the returned panel has no children.
            Assert.Empty(lines.getPanel(null).Controls);

            var stacks = new Stacks();
            Shown(stacks.getPanel(new RadTreeNode() { Text = "stacked" }));
            // The plottable's chart stacks its bars and offers a single "Relative" menu item;
            // clicking it switches to PercentStack.
            Assert.Equal(BarType.Stack, stacks.Chart.BarSettings.Type);
            Assert.Single(ContextMenu(stacks.Chart), t => t == "Relative");
            stacks.Relative.PerformClick();
            Assert.Equal(BarType.PercentStack, stacks.Chart.BarSettings.Type);
        }
    }
}
