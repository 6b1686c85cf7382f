using System.Drawing;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// A RadSplitContainer in the product's look: white, with thin splitters.
    /// </summary>
    public class SplitContainerTemplate : RadSplitContainer
    {
        public SplitContainerTemplate()
        {
            BackColor = Color.White;
            SplitterWidth = 3;
        }
    }
}
