using Telerik.WinControls.UI;
using Telerik.WinControls.Elements;
using EnvironmentVariables;
using Telerik.WinControls;

namespace GuiTemplates.FileSystemTree
{
    /// <summary>
    /// Handler type for the event raised before a file system node is deleted, with
    /// FileSystemNodeDeletingEventArgs.
    /// </summary>
    public delegate void FileSystemNodeDeletingEvent(object sender, FileSystemNodeDeletingEventArgs e);

    /// <summary>
    /// Any Folder node may have this interface (optional). If it does, the number of folders are displayed
    /// </summary>
    public interface IFolderNode
    {
        /// <summary>
        /// The text of the node, so that RefreshFolderCount can write the folder count into it.
        /// </summary>
        string Text { get; set; }
        void RefreshFolderCount();
    }
}
