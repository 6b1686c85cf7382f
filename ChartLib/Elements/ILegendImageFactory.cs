/*
 * Internal contract that draws a legend image from line colour, fill colour, dash style and line
 * strength.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ChartLib.Elements
{
    internal interface ILegendImageFactory
    {
        Image drawLegendImage(Color lineColor, Color fillColor, DashStyle style, int lineStrength);
    }
}
