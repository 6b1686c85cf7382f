/*
 * Names the two axes, X_Axis and Y_Axis, that an adjustment can apply to.
 */
namespace ChartLib.Elements
{
    public enum AdjustmentMode
    {
        X_Axis,
        Y_Axis
    }
}
