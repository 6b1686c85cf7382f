using System.Runtime.CompilerServices;
using ZedGraph;

namespace ChartLib.Elements
{
    /// <summary>
    /// Members that the charts use and ZedGraph 5.2.1 names otherwise or lacks:
    /// BarType.SeriesStack is its Stack, CoordType.AxisFraction its ChartFraction, and a curve's
    /// ClipAndInterpolateToChartArea flag is kept beside the curve (5.2.1 clips every curve to
    /// the chart rectangle when it draws).
    /// </summary>
    public static class ZedGraphExtensions
    {
        private static readonly ConditionalWeakTable<CurveItem, object> clipped = new ConditionalWeakTable<CurveItem, object>();

        extension(BarType)
        {
            public static BarType SeriesStack => BarType.Stack;
        }

        extension(CoordType)
        {
            public static CoordType AxisFraction => CoordType.ChartFraction;
        }

        extension(CurveItem curve)
        {
            public bool ClipAndInterpolateToChartArea
            {
                get
                {
                    object flag;
                    return clipped.TryGetValue(curve, out flag);
                }
                set
                {
                    clipped.Remove(curve);
                    if (value)
                    {
                        clipped.Add(curve, true);
                    }
                }
            }
        }
    }
}
