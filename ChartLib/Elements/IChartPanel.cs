/*
 * Contract for a chart panel that accepts x and y axis bounds and exposes its ZedGraph GraphPane.
 */
using ZedGraph;

namespace ChartLib.Elements
{
    public interface IChartPanel
    {
        void setMaxX(double max);

        void setMaxY(double max);

        void setMinX(double min);

        void setMinY(double min);

        GraphPane getGraphPane();
    }
}
