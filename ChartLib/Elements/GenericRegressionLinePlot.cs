/*
 * Plots a regression model as a black line sampled from its predictions, optionally with the
 * points it was fitted on, using the LineChartPanel base. setRegression builds and stores both
 * data sets and sets the default zoom. selectDataPoint later clears the chart and redraws those
 * stored sets around one highlighted point, so it expects setRegression to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ZedGraph;
using System.Windows.Forms;
using GuiTemplates;
using EnvironmentVariables;
using TELVOTROStatistics;

namespace ChartLib.Elements
{
    public class GenericRegressionLinePlot : LineChartPanel
    {
        /// <summary>
        /// Kept so selectDataPoint can redraw the line and source points after clearing the chart.
        /// </summary>
        protected DataSet regressionLinePlotData = null;
        protected DataSet[] pointsPlotData = null;

        public GenericRegressionLinePlot() : base(OneDataPointBehavior.ShowPoint)
        {
            this.Dock = DockStyle.Fill;
        }
        public GenericRegressionLinePlot(TELVOTROStatistics.Stats.ARegression reg, double xStart, double xEnd, double? step = null, bool showRegressionData = true) : this()
        {
            setRegression(reg, xStart, xEnd, step, showRegressionData);
        }
        public void setRegression(TELVOTROStatistics.Stats.ARegression reg, double xStart, double xEnd, double? step = null, bool showRegressionData = true)
        {
            clear();
            pointsPlotData = null;
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            // Without a step the range is split into 100 intervals, e.g. 0..50 gives a step of 0.5
            // and about 101 samples; repeated addition can round xEnd itself out of the loop.
            step = step == null ? (xEnd - xStart) / 100.0 : step;
            // Both extremes start at 0, so the y range used for the zoom always includes 0.
            double yMax = 0.0;
            double yMin = 0.0;
            for (double xx = xStart; xx <= xEnd; xx += step.Value)
            {
                x.Add(xx);
                double yy = reg.predict(xx);
                y.Add(yy);
                yMax = Math.Max(yy, yMax);
                yMin = Math.Min(yy, yMin);
                // A zero step would never advance, so only the first sample is taken.
                if (step.Value == 0.0)
                    break;
            }
            // Source points are shown only when the model returns both arrays; otherwise
            // pointsPlotData stays null.
            if(showRegressionData && reg.getXValues() != null && reg.getYValues() != null)
            {
                double[] rx = reg.getXValues();
                double[] ry = reg.getYValues();
                // Drawn in red without a line, and added before the regression line.
                pointsPlotData = new DataSet[1] { new DataSet(xValues: rx, yValues: ry, label: "", fillArea: false, lineVisible: false, userColor: TemplateColors.TELVOTRO_RED, style: DashStyle.Solid, lineWidth: null, symbolSize: 7.2f, symbolType: SymbolType.None) };
                addData(pointsPlotData);
            }

            // The line's legend text is the model's ToString result.
            regressionLinePlotData = new DataSet(x.ToArray(), y.ToArray(), reg.ToString(), lineVisible: true, fillArea: false, userColor: Color.Black, style: DashStyle.Solid, lineWidth: null, symbolSize: 7.2f, symbolType: SymbolType.None);
            addData(new DataSet[1] { regressionLinePlotData });
            // Pads the x range by 10% of its width on each side, e.g. 0..50 becomes -5..55, and
            // the y range runs from 110% of the lowest prediction (at most 0) to 110% of the
            // highest prediction (at least 0).
            double moveMargin = xEnd - xStart;
            DefaultZoomLevel = new ZoomSetting(
                (xStart - moveMargin * 0.1), 
                (xEnd + moveMargin * 0.1), 
                yMin * 1.1, 
                yMax * 1.1);
            resetAxis(false);
        }
        public void selectDataPoint(double x, double y)
        {
            // Rebuilds the chart in this order: the chosen point, the stored regression line, then
            // the stored source points.
            this.clear();
            addData(new DataSet[] {
                new DataSet(new double[,] { { x }, { y } },
                    label:"",
                    lineVisible:false,
                    fillArea:false,
                    userColor:GuiTemplates.TemplateColors.TELVOTRO_TURQOISE,
                    style:DashStyle.Solid,
                    lineWidth:null,
                    symbolSize:7.2f)
            });
            addData(new DataSet[] { this.regressionLinePlotData });
            // pointsPlotData stays null when no source points were drawn, and is then left out.
            if (this.pointsPlotData != null)
                addData(this.pointsPlotData);
            repaintMe();
        }
        /// <summary>
        /// Write-only shortcuts that forward to the base class setters.
        /// </summary>
        public string Title
        {
            set
            {
                setTitle(value);
            }
        }
        public string XLabel
        {
            set
            {
                setXLabel(value);
            }
        }
        public string YLabel
        {
            set
            {
                setYLabel(value);
            }
        }
    }
}
