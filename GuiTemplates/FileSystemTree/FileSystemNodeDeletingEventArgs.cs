using System.ComponentModel;
using Telerik.WinControls.UI;

namespace GuiTemplates.FileSystemTree
{
    /// <summary>The node about to be deleted; setting Cancel keeps it.</summary>
    public class FileSystemNodeDeletingEventArgs : CancelEventArgs
    {
        public FileSystemNodeDeletingEventArgs(RadTreeNode node)
        {
            Node = node;
        }

        public RadTreeNode Node { get; private set; }
    }
}
