/*
 * Handler signature for refresh request notices carrying RefreshRequestedEventArgs.
 */
namespace ChartLib.PlottingFramework
{
    public delegate void RefreshRequestedEventHandler(object sender, RefreshRequestedEventArgs e);
}
