/*
 * Base class for the application context attached to a plottable. APlottable's constructor
 * registers itself here through SetParent, and Dispose calls Cleanup and then clears the parent;
 * the context also receives node selection and unselection.
 */
using Telerik.WinControls.UI;

namespace ChartLib.PlottingFramework
{
    public abstract class ASoftwareContext
    {
        protected APlottable parent = null;
        public abstract void setSelectedNode(RadTreeNode selected, RadTreeNode lastSelected);

        public abstract void unselect();

        public abstract void Cleanup();

        internal void SetParent (APlottable parent)
        {
            this.parent = parent;
        }
    
        /// <summary>
        /// Returning true makes ABGSGenericChargPlottable reset the zoom every time it builds its
        /// panel.
        /// </summary>
        public virtual bool requiresAxisRefresh(RadTreeNode selected, RadTreeNode lastSelected)
        {
            return true;
        }
    }
}
