using System;
using System.Windows.Forms;

namespace GuiTemplates
{
    /// <summary>The item that was added to a context menu.</summary>
    public class ContextMenuItemAddedArgs : EventArgs
    {
        public ContextMenuItemAddedArgs(ToolStripItem item)
        {
            Item = item;
        }

        public ToolStripItem Item { get; private set; }
    }
}
