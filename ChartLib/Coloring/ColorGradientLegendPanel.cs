/*
 * Paints a horizontal colour-gradient bar for the Min to Max range of an AColorGradientGenerator,
 * frames it in black with end ticks, and prints the Min and Max values beneath it. Nothing is
 * drawn until a generator is set, and setting GradientGenerator repaints at once through Refresh.
 * The bar is built one pixel column at a time, each column coloured by the generator at a value
 * stepped up from Min.
 */
using EnvironmentVariables.Drawing;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChartLib.Coloring
{
    public class ColorGradientLegendPanel : UserControl
    {
        private AColorGradientGenerator colorGenerator;

        public ColorGradientLegendPanel(AColorGradientGenerator colorGenerator) : this()
        {
            this.colorGenerator = colorGenerator;
        }

        public ColorGradientLegendPanel()
        {
            this.MinimumSize = new Size(120, 30);
            // Left and right padding keep the end labels from being clipped, since they are drawn
            // 4 pixels outside the bar.
            this.Padding = new Padding(10, 2, 10, 2);
        }

        public AColorGradientGenerator GradientGenerator
        {
            get { return this.colorGenerator; }
            set
            {
                this.colorGenerator = value;
                this.Refresh();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.colorGenerator != null)
            {
                int left = this.Padding.Left;
                int top = this.Padding.Top;
                int panelWidth = this.Width - (left + Padding.Right);
                // 19 pixels are kept below the bar for the end ticks and the value labels.
                int panelHeight = this.Height - (this.Padding.Top + this.Padding.Bottom + 19);

                double range = colorGenerator.Max - colorGenerator.Min;
                // Value step per pixel column, for example Min 0, Max 10 and a bar 100 pixels wide
                // give 0.1, so column i gets getColor(i * 0.1).
                double stepwidth = range / panelWidth;

                double currentMin = colorGenerator.Min;

                for (int i = 0; i < panelWidth; i++)
                {
                    int x = left + i;
                    e.Graphics.DrawLine(new Pen(this.colorGenerator.getColor(currentMin)), x, top, x, top + panelHeight);

                    currentMin += stepwidth;
                }
                e.Graphics.DrawRectangle(Pens.Black, left - 1, top - 1, panelWidth + 1, panelHeight + 1);

                // End ticks run 3 pixels below the bar so each label sits under its tick.
                e.Graphics.DrawLine(Pens.Black, left - 1, top, left - 1, top + panelHeight + 3);
                e.Graphics.DrawLine(Pens.Black, left + panelWidth, top, left + panelWidth, top + panelHeight + 3);

                String minString = colorGenerator.Min.ToString("0.0#");
                String maxString = colorGenerator.Max.ToString("0.0#");

                // The Max label is measured so its right edge lines up with the bar's right end,
                // moved 4 pixels outward.
                float maxWidth = e.Graphics.MeasureString(maxString, this.Font).Width;

                e.Graphics.DrawString(minString, this.Font, new SolidBrush(Color.Black), left - 4, top + panelHeight + 5);
                e.Graphics.DrawString(maxString, this.Font, new SolidBrush(Color.Black), left + panelWidth - maxWidth + 4, top + panelHeight + 5);
            }
        }
    }
}
