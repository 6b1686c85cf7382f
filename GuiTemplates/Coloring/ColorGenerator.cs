using System;
using System.Drawing;

namespace GuiTemplates.Coloring
{
    /// <summary>
    /// Gives n distinct colours for the series of a chart: first the product's palette, then
    /// further hues spaced by the golden angle, so that neighbours stay apart however many are
    /// asked for.
    /// </summary>
    public class ColorGenerator
    {
        private readonly Color[] palette;

        /// <summary>The product's colours (TemplateColors) come first.</summary>
        public ColorGenerator()
        {
            palette = new Color[]
            {
                TemplateColors.TELVOTRO_BLUE,
                TemplateColors.TELVOTRO_GREEN,
                TemplateColors.TELVOTRO_RED,
                TemplateColors.TELVOTRO_TURQOISE,
                Color.FromArgb(240, 150, 30),
                Color.FromArgb(130, 80, 170),
                Color.FromArgb(120, 90, 60),
                TemplateColors.BGS_GREY
            };
        }

        public Color[] getColors(int n)
        {
            return getColors(n, 255);
        }

        /// <summary>n colours with the given alpha (0-255); an empty array for n &lt;= 0.</summary>
        public Color[] getColors(int n, int alpha)
        {
            alpha = Math.Max(0, Math.Min(255, alpha));
            Color[] colors = new Color[Math.Max(0, n)];
            for (int i = 0; i < colors.Length; i++)
            {
                Color c = i < palette.Length ? palette[i] : FromHue((i - palette.Length) * 137.508 + 15, i % 2 == 0 ? 0.75 : 0.55);
                colors[i] = Color.FromArgb(alpha, c);
            }
            return colors;
        }

        /// <summary>A fully saturated colour of the given hue (degrees) and value.</summary>
        private static Color FromHue(double hue, double value)
        {
            hue = hue % 360.0;
            double c = value;
            double x = c * (1 - Math.Abs((hue / 60.0) % 2 - 1));
            double r = 0, g = 0, b = 0;
            if (hue < 60) { r = c; g = x; }
            else if (hue < 120) { r = x; g = c; }
            else if (hue < 180) { g = c; b = x; }
            else if (hue < 240) { g = x; b = c; }
            else if (hue < 300) { r = x; b = c; }
            else { r = c; b = x; }
            return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
        }
    }
}
