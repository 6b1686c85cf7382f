using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GuiTemplates
{
    /// <summary>
    /// A ToolTip in the product's look (white, dark text, fading). The container, when given,
    /// disposes it with its owner.
    /// </summary>
    public class TooltipTemplate : ToolTip
    {
        public TooltipTemplate(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
            BackColor = Color.White;
            ForeColor = Color.FromArgb(40, 40, 40);
            UseFading = true;
            UseAnimation = true;
            ShowAlways = true;
        }
    }
}
