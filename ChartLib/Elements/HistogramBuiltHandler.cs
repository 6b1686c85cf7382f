/*
 * Two handler signatures of the same shape, each taking HistogramBuiltEventArgs.
 */
namespace ChartLib.Elements
{
    public delegate void HistogramBuiltHandler(object sender, HistogramBuiltEventArgs e);
    public delegate void SimpleHistogramBuiltHandler(object sender, HistogramBuiltEventArgs e);
}
