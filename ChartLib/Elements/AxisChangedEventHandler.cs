/*
 * Handler signature for axis change notices carrying AxisChangedEventArgs from the sender.
 */
namespace ChartLib.Elements
{
    public delegate void AxisChangedEventHandler(object sender, AxisChangedEventArgs e);
}
