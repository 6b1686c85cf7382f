using System;
using Telerik.WinControls.UI;

namespace ChartLib.PlottingFramework
{
    /// <summary>
    /// Something a user can select to have it plotted: it hands out the panel that shows the
    /// selected object and is told when it is no longer selected.
    /// </summary>
    public abstract class PlottingSelectionItem
    {
        public abstract RadPanel getPanel(Object selectedObject);

        public void unselect()
        {
            doUnselect();
        }

        protected virtual void doUnselect()
        {
        }
    }
}
