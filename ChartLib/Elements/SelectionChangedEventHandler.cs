/*
 * Handler signature for selection change notices with SelectionChangedEventArgs.
 */
namespace ChartLib.Elements
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
