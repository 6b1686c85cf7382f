using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GuiTemplates
{
    /// <summary>
    /// Draws the enrichment dot of a result row: green for over-, red for under-representation
    /// (log2 fold above or below 0, grey at 0), deeper in colour up to |log2 fold| =
    /// maxAbsLog2Fold, and larger the smaller the p-value (full size at 0, smallest from
    /// pValueLimit on). Images are kept in a pool, one per size and shade.
    /// </summary>
    public class RegulationImageGenerator
    {
        private const int ImageSize = 16;
        private const int MinDiameter = 4;
        private const int Shades = 8;
        private readonly double maxAbsLog2Fold;
        private readonly double pValueLimit;
        private readonly Dictionary<int, Image> pool = new Dictionary<int, Image>();

        public RegulationImageGenerator(double maxAbsLog2Fold, double pValueLimit)
        {
            this.maxAbsLog2Fold = maxAbsLog2Fold;
            this.pValueLimit = pValueLimit;
        }

        public Image getImageFromPool(double log2Fold, double pValue)
        {
            int direction = double.IsNaN(log2Fold) || log2Fold == 0 ? 0 : (log2Fold > 0 ? 1 : -1);
            double strength = direction == 0 ? 0 : Math.Min(1.0, Math.Abs(log2Fold) / maxAbsLog2Fold);
            int shade = (int)Math.Round(strength * (Shades - 1));
            double significance = double.IsNaN(pValue) ? 0 : Math.Max(0, Math.Min(1.0, 1.0 - pValue / pValueLimit));
            int diameter = MinDiameter + (int)Math.Round(significance * (ImageSize - MinDiameter));
            int key = ((direction + 1) * Shades + shade) * (ImageSize + 1) + diameter;
            lock (pool)
            {
                Image image;
                if (!pool.TryGetValue(key, out image))
                {
                    image = draw(direction, shade, diameter);
                    pool[key] = image;
                }
                return image;
            }
        }

        private static Image draw(int direction, int shade, int diameter)
        {
            Color full = direction > 0 ? TemplateColors.TELVOTRO_GREEN : (direction < 0 ? TemplateColors.TELVOTRO_RED : TemplateColors.BGS_GREY);
            // Weak changes are mixed towards white: shade 0 keeps 35% of the colour.
            double part = direction == 0 ? 1.0 : 0.35 + 0.65 * shade / (Shades - 1);
            Color color = Color.FromArgb(mix(full.R, part), mix(full.G, part), mix(full.B, part));
            Bitmap bitmap = new Bitmap(ImageSize, ImageSize);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                float offset = (ImageSize - diameter) / 2f;
                g.FillEllipse(brush, offset, offset, diameter - 1, diameter - 1);
            }
            return bitmap;
        }

        private static int mix(int channel, double part)
        {
            return (int)Math.Round(255 - (255 - channel) * part);
        }
    }
}
