using System;
using System.Drawing;

namespace ChartLib.Elements
{
    /// <summary>
    /// The selection a user dragged on a SelectionPanel, in pixels of the panel, and the axis the
    /// drag moved.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public readonly Rectangle selection;
        public readonly AdjustmentMode adjustmentMode;

        public SelectionChangedEventArgs(Rectangle selection, AdjustmentMode adjustmentMode)
        {
            this.selection = selection;
            this.adjustmentMode = adjustmentMode;
        }
    }
}
