/*
 * Hosts one LineChartPanel in a window and passes data, title, axis labels and axis maxima
 * straight through to it. The panel's own resize handler is attached to the form's Load and Resize
 * events. A second Resize handler re-applies the panel's position and size, so the panel follows
 * the form as it changes size. ChartSelectionChangedEventArgs carries the two X values x1 and x2,
 * which its constructor sets.
 */
using GuiTemplates;
using Pen = System.Drawing.Pen;
using Form = System.Windows.Forms.Form;
using System.Windows.Forms;
using System;

namespace ChartLib.Elements {
    public class LineChartFrame : Form {
        private LineChartPanel chartPanel;
        public LineChartFrame() {
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Size = new System.Drawing.Size(800, 600);
            this.chartPanel = new LineChartPanel();
            // With a Left and Top of zero, the panel starts 10 pixels in and its width and height
            // are the client size minus 10, so its right and bottom edges meet the client edges.
            this.chartPanel.Location = new System.Drawing.Point(this.ClientRectangle.Left + 10, this.ClientRectangle.Top + 10);
            this.chartPanel.Size = new System.Drawing.Size(this.ClientRectangle.Width - 10, this.ClientRectangle.Height - 10);
            this.Controls.Add(chartPanel);
            // Handlers run in the order they are added, so on Resize the panel's own handler runs
            // before LineChartFrame_Resize moves and sizes the panel.
            this.Load += this.chartPanel.LineChartPanel_Resize;
            this.Resize += this.chartPanel.LineChartPanel_Resize;
            this.Resize += LineChartFrame_Resize;
        }
        public void LineChartFrame_Resize(object sender, EventArgs args) {
            this.chartPanel.Location = new System.Drawing.Point(this.ClientRectangle.Left + 10, this.ClientRectangle.Top + 10);
            this.chartPanel.Size = new System.Drawing.Size(this.ClientRectangle.Width - 10, this.ClientRectangle.Height - 10);
        }
        /// <summary>
        /// Wraps the single set in a one-element array so that it takes the same path as the array
        /// overload.
        /// </summary>
        public void addData(DataSet data) {
            chartPanel.addData(new DataSet[] { data });
        }
        public void addData(DataSet[] data) {
            chartPanel.addData(data);
        }
        public void setTitle(string title) {
            chartPanel.setTitle(title);
        }
        public void setXLabel(string xlabel) {
            chartPanel.setXLabel(xlabel);
        }
        public void setYLabel(string ylabel) {
            chartPanel.setYLabel(ylabel);
        }
        public void setMaxX(double max) { chartPanel.setMaxX(max); }
        public void setMaxY(double max) { chartPanel.setMaxY(max); }
    }


    public class ChartSelectionChangedEventArgs: EventArgs {

        public double x1 { get; set; } = 0.0;

        public double x2 { get; set; } = 0.0;

        public ChartSelectionChangedEventArgs(double x1, double x2) {
            this.x1 = x1;
            this.x2 = x2;
        }
    }
}
