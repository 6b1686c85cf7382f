/*
 * Redraws a LineChartPanel's data sets with a dotted line and diamond symbols on every curve,
 * unless the "Remove Diamonds" menu item is checked, in which case each set's own dash style and
 * symbol are used. The menu item's checked state is the only store behind RemoveDiamonds, and any
 * change to it triggers a redraw. refreshChart runs on the control's thread and rebuilds all
 * curves from chartData. Sets without a user color get colors from a generated palette. When a
 * selection is shown, it is drawn as a dashed green box behind the curves.
 */
using GuiTemplates;
using Pen = System.Drawing.Pen;
using Form = System.Windows.Forms.Form;
using Color = System.Drawing.Color;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using ZedGraph;
using GuiTemplates.Icons;
using Statistics.Plots;

namespace ChartLib.Elements {
    public class RunBasedLineChartPanel : LineChartPanel {

        private ToolStripMenuItem removeDiamonds = new ToolStripMenuItem("Remove Diamonds");
        public RunBasedLineChartPanel(OneDataPointBehavior onedataPointBehavior = OneDataPointBehavior.ShowPoint, string chartKeyName = null) :
            base(onedataPointBehavior, chartKeyName) {
        }

        protected override List<ToolStripItem> getDerivedPlotSpecificMenuItems() {
            List<ToolStripItem> output = base.getDerivedPlotSpecificMenuItems();
            // The handler is detached before it is attached, so repeated menu builds never
            // subscribe it twice.
            removeDiamonds.Click -= removeDiamonds_Click;
            removeDiamonds.Click += removeDiamonds_Click;
            output.Add(removeDiamonds);
            // The item is enabled only if at least one data set's dataPoints has a second
            // dimension longer than 1.
            removeDiamonds.Enabled = chartData.Exists(x => x.dataPoints.GetLength(1) > 1);
            return output;
        }

        protected override void refreshChart() {
            // When called from another thread, the method re-runs itself through Invoke on the
            // control's thread.
            if (InvokeRequired) {
                Invoke(new Action(refreshChart));
            } else {
                // With no data sets, nothing is cleared and the previous drawing stays.
                if (chartData.Count > 0) {
                    this.Visible = false;
                    graphPane.CurveList.Clear();
                    graphPane.GraphObjList.Clear();
                    graphPane.GraphObjList.AddRange(graphElements);
                    // The palette is sized to the sets that lack a user color. For example, three
                    // sets with one user color give getColors(2), and cnt indexes 0 and 1.
                    int userColorCount = 0;
                    foreach (DataSet ds in chartData) {
                        userColorCount += (ds.userColor.HasValue) ? 0 : 1;
                    }
                    Color[] colorStack = colorGenerator.getColors(userColorCount);
                    int cnt = 0;
                    graphPane.YAxis.Scale.MaxGrace = 0.1;
                    graphPane.YAxis.Scale.MinGrace = 0.1;
                    int itemCnt = 0;
                    var curvesToAdd = new List<CurveItem>();
                    foreach (DataSet ps in chartData) {
                        Color colorToUse;
                        if (ps.userColor.HasValue) {
                            colorToUse = ps.userColor.Value;
                        } else {
                            colorToUse = colorStack[cnt++];
                        }
                        // If processing a set throws, that set is skipped. It has already taken
                        // its palette color but does not advance itemCnt.
                        try {
                            System.Drawing.Drawing2D.DashStyle dashStyle = ps.dashStyle;
                            ZedGraph.SymbolType symbolType = ps.symbolType;
                            if (!RemoveDiamonds) {
                                dashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                                symbolType = ZedGraph.SymbolType.Diamond;
                            }
                            CurveItem ci = processDataSet(ps, colorToUse, dashStyle, symbolType, alphaChannel);
                            if (ci != null) {
                                ci.ClipAndInterpolateToChartArea = UseAreaAndLineClipping;
                                curvesToAdd.Add(ci);
                                processDataPointLabels(itemCnt, colorToUse, ps.pointLabels, ci);
                            }
                            // itemCnt also advances when processDataSet returns null, so label
                            // indexes follow the set's position.
                            itemCnt++;
                        } catch (Exception ) {
                        }
                    }
                    graphPane.CurveList.AddRange(curvesToAdd);
                    graphControl.IsEnableVPan = false;
                    if (ShowSelection) {
                        // Row 1 holds the Y values of a closed five-point outline: min, max, max,
                        // min, then back to the first point. Turning off auto scaling keeps the
                        // current Y range.
                        selection.dataPoints[1, 0] = (float)graphPane.YAxis.Scale.Min;
                        selection.dataPoints[1, 1] = (float)graphPane.YAxis.Scale.Max;
                        selection.dataPoints[1, 2] = (float)graphPane.YAxis.Scale.Max;
                        selection.dataPoints[1, 3] = (float)graphPane.YAxis.Scale.Min;
                        selection.dataPoints[1, 4] = selection.dataPoints[1, 0];
                        graphPane.YAxis.Scale.MaxAuto = false;
                        graphPane.YAxis.Scale.MinAuto = false;
                        // X starts at column 0 and its width is column 2 minus column 0. Y 0 with
                        // height 1 as a chart fraction spans the full chart height. The fill is
                        // green with alpha 13 of 255.
                        var selectionGraphObject = new BoxObj(
                                            selection.dataPoints[0, 0], 0,
                                            selection.dataPoints[0, 2] - selection.dataPoints[0, 0],
                                            1,
                                            TemplateColors.TELVOTRO_GREEN,
                                            System.Drawing.Color.FromArgb(13, TemplateColors.TELVOTRO_GREEN));
                        selectionGraphObject.Border.Style = System.Drawing.Drawing2D.DashStyle.Dash;
                        // The box is positioned with the X axis scale and a Y chart fraction, and
                        // is kept inside the chart rectangle.
                        selectionGraphObject.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                        selectionGraphObject.IsClippedToChartRect = true;
                        selectionGraphObject.ZOrder = ZOrder.E_BehindCurves;
                        graphPane.GraphObjList.Add(selectionGraphObject);
                    }
                    graphControl.AxisChange();
                    this.Invalidate();
                    this.Refresh();
                    // The Y value passed is the scale minimum capped at zero: a minimum of 5 gives
                    // 0, and a minimum of -3 gives -3.
                    setZoom(null, null, Math.Min(0, graphPane.YAxis.Scale.Min));
                    this.Visible = true;
                }
            }
        }

        /// <summary>
        /// Flips the check mark, then assigns it to RemoveDiamonds, whose setter redraws the chart.
        /// </summary>
        private void removeDiamonds_Click(object sender, EventArgs e) {
            ((ToolStripMenuItem)sender).Checked = !((ToolStripMenuItem)sender).Checked;
            RemoveDiamonds = ((ToolStripMenuItem)sender).Checked;
        }

        public bool RemoveDiamonds {
            get {
                return removeDiamonds.Checked;
            }
            // The chart is redrawn on every assignment, even when the value has not changed.
            set {
                removeDiamonds.Checked = value;
                refreshChart();
            }
        }
    }
}
