/*
 * Handler signature for the charts-finalizing notice carrying ChartsFinalizingArgs.
 */
namespace ChartLib.Elements.Histograms
{
    public delegate void ChartsFinalizingEventHandler(object sender, ChartsFinalizingArgs e);
}
