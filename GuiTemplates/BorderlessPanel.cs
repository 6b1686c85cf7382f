using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// A RadPanel without a border, e.g. a placeholder cell or a frame that shows a message as
    /// its Text.
    /// </summary>
    public class BorderlessPanel : RadPanel
    {
        public BorderlessPanel()
        {
            PanelElement.PanelBorder.Width = 0;
        }

        public BorderlessPanel(DockStyle dock)
            : this()
        {
            Dock = dock;
        }
    }
}
