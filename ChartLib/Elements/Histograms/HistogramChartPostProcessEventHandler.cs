/*
 * Handler signatures for histogram chart post-processing and per-entry processed notices, each
 * with its own args type.
 */
namespace ChartLib.Elements.Histograms
{
    public delegate void HistogramChartPostProcessHandler(object sender, HistogramChartPostProcessEventArgs e);
    public delegate void HistogramEntryProcessedHandler(object sender, HistogramEntryProcessedEventArgs e);
}
