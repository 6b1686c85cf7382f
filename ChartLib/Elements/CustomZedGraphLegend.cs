using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZedGraph;

namespace ChartLib.Elements
{
    /// <summary>
    /// Legend shown outside the chart: one entry per visible, labelled curve, each a small
    /// sample of the curve's line and fill beside its label. The caller places the control.
    /// </summary>
    public class CustomZedGraphLegend : FlowLayoutPanel, ILegendImageFactory
    {
        public CustomZedGraphLegend(Font font)
        {
            Font = font;
            AutoScroll = true;
            FlowDirection = FlowDirection.LeftToRight;
            BackColor = Color.White;
        }

        /// <summary>
        /// Replaces the entries by those of the given curves.
        /// </summary>
        public void Set(CurveList curves)
        {
            SuspendLayout();
            while (Controls.Count > 0)
            {
                Control old = Controls[0];
                Controls.RemoveAt(0);
                old.Dispose();
            }
            foreach (CurveItem curve in curves)
            {
                if (!curve.IsVisible || !curve.Label.IsVisible || string.IsNullOrEmpty(curve.Label.Text))
                {
                    continue;
                }
                Color fillColor = Color.Empty;
                DashStyle style = DashStyle.Solid;
                int lineStrength = 1;
                if (curve is LineItem)
                {
                    LineItem line = (LineItem)curve;
                    fillColor = line.Line.Fill.IsVisible ? line.Line.Fill.Color : Color.Empty;
                    style = line.Line.Style;
                    lineStrength = line.Line.IsVisible ? (int)System.Math.Max(1, line.Line.Width) : 0;
                }
                else if (curve is BarItem)
                {
                    fillColor = ((BarItem)curve).Bar.Fill.Color;
                }
                System.Windows.Forms.Label entry = new System.Windows.Forms.Label();
                entry.AutoSize = true;
                entry.Text = curve.Label.Text;
                entry.Image = drawLegendImage(curve.Color, fillColor, style, lineStrength);
                entry.ImageAlign = ContentAlignment.MiddleLeft;
                entry.TextAlign = ContentAlignment.MiddleLeft;
                entry.Padding = new Padding(entry.Image.Width + 2, 2, 6, 2);
                Controls.Add(entry);
            }
            ResumeLayout();
        }

        public Image drawLegendImage(Color lineColor, Color fillColor, DashStyle style, int lineStrength)
        {
            Bitmap image = new Bitmap(24, 12);
            using (Graphics g = Graphics.FromImage(image))
            {
                if (!fillColor.IsEmpty)
                {
                    using (Brush brush = new SolidBrush(fillColor))
                    {
                        g.FillRectangle(brush, 0, 0, image.Width, image.Height);
                    }
                }
                if (lineStrength > 0)
                {
                    using (Pen pen = new Pen(lineColor, lineStrength) { DashStyle = style })
                    {
                        g.DrawLine(pen, 0, image.Height / 2, image.Width, image.Height / 2);
                    }
                }
            }
            return image;
        }
    }
}
