/*
 * Declares the handler signature for events that report an added context menu item.
 */
using System.Windows.Forms;

namespace GuiTemplates
{
    public delegate void ContextMenuItemAddedEvent(object sender, ContextMenuItemAddedArgs e);
}
