/*
 * Handler signature for chart selection change notices with ChartSelectionChangedEventArgs.
 */
using EnvironmentVariables;

namespace ChartLib.Elements
{
    public delegate void ChartSelectionChangedEventHandler(object sender, ChartSelectionChangedEventArgs e);
}
