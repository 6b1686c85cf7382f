using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// A drop-down list item that shows a first line and, on the right, a link (e.g. "Remove");
    /// clicking the link raises LinkClick with the item as sender. Shown by
    /// ListVisualItemWithLinkLabelRight.
    /// </summary>
    public class ListDataItemWithLinkLabel : RadListDataItem
    {
        public event EventHandler LinkClick;

        public virtual string getFirstLine()
        {
            return Text;
        }

        public virtual string getLinkText()
        {
            return "";
        }

        public virtual Font getLinkFont()
        {
            return new Font(Font, FontStyle.Underline);
        }

        public virtual Color getLinkColor()
        {
            return TemplateColors.TELVOTRO_BLUE;
        }

        internal void OnLinkClick()
        {
            if (LinkClick != null)
            {
                LinkClick(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Draws a ListDataItemWithLinkLabel's first line on the left and its link on the right; a
    /// click on the link raises the item's LinkClick. Other items are drawn as plain text.
    /// </summary>
    public class ListVisualItemWithLinkLabelRight : RadListVisualItem
    {
        private const int LinkMargin = 4;

        public override void PaintItem(Graphics g, Rectangle bounds, Font font, Color foreColor)
        {
            ListDataItemWithLinkLabel item = Data as ListDataItemWithLinkLabel;
            if (item == null)
            {
                base.PaintItem(g, bounds, font, foreColor);
                return;
            }
            Rectangle link = GetLinkBounds(item, bounds.Size);
            link.Offset(bounds.Location);
            Rectangle first = new Rectangle(bounds.Left, bounds.Top, Math.Max(0, link.Left - bounds.Left - LinkMargin), bounds.Height);
            TextRenderer.DrawText(g, item.getFirstLine(), font, first, foreColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
            using (Font linkFont = item.getLinkFont())
            {
                TextRenderer.DrawText(g, item.getLinkText(), linkFont, link, Selected ? foreColor : item.getLinkColor(),
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Right | TextFormatFlags.NoPrefix);
            }
        }

        public override void ItemClicked(Point location, Size rowSize)
        {
            ListDataItemWithLinkLabel item = Data as ListDataItemWithLinkLabel;
            if (item != null && GetLinkBounds(item, rowSize).Contains(location))
            {
                item.OnLinkClick();
                return;
            }
            base.ItemClicked(location, rowSize);
        }

        /// <summary>Where the link sits in a row of the given size (row coordinates).</summary>
        private static Rectangle GetLinkBounds(ListDataItemWithLinkLabel item, Size rowSize)
        {
            string text = item.getLinkText();
            if (string.IsNullOrEmpty(text))
            {
                return new Rectangle(rowSize.Width, 0, 0, rowSize.Height);
            }
            using (Font linkFont = item.getLinkFont())
            {
                int width = TextRenderer.MeasureText(text, linkFont).Width;
                return new Rectangle(Math.Max(0, rowSize.Width - width - LinkMargin), 0, width, rowSize.Height);
            }
        }
    }
}
