/*
 * Two values, ShowPoint and ShowBar, make up OneDataPointBehavior.
 */
namespace ChartLib.Elements
{
    public enum OneDataPointBehavior
    {
        ShowPoint,
        ShowBar
    }
}
