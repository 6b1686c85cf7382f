/*
 * Picks the painting path on every repaint: while disabled with DisabledLooksLikeLabel set, it
 * skips LinkLabel's own painting and draws the text itself, with ToTextFormat turning TextAlign
 * into TextRenderer flags. Changing Enabled or the property invalidates the control so the next
 * paint uses the right path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GuiTemplates
{
    /// <summary>
    /// A LinkLabel in the product's colours. With DisabledLooksLikeLabel (the default), a disabled
    /// link is drawn as plain text instead of a greyed link.
    /// </summary>
    public class LinkLabelTemplate : LinkLabel
    {
        private bool disabledLooksLikeLabel = true;

        public LinkLabelTemplate()
        {
            LinkColor = TemplateColors.TELVOTRO_BLUE;
            ActiveLinkColor = TemplateColors.TELVOTRO_RED;
            VisitedLinkColor = TemplateColors.TELVOTRO_BLUE;
            LinkBehavior = LinkBehavior.HoverUnderline;
            AutoSize = true;
            Cursor = Cursors.Hand;
        }

        public LinkLabelTemplate(string text)
            : this()
        {
            Text = text;
        }

        public bool DisabledLooksLikeLabel
        {
            get { return disabledLooksLikeLabel; }
            // Repaints at once so a disabled link switches between link and plain-text drawing.
            set { disabledLooksLikeLabel = value; Invalidate(); }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Repaints so OnPaint picks the drawing path for the new Enabled state.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Enabled && disabledLooksLikeLabel)
            {
                // Base painting is skipped on this path, so the background is filled here to erase
                // what was drawn before.
                using (SolidBrush back = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(back, ClientRectangle);
                }
                // The text rectangle is the client area minus Padding, and it is drawn in
                // ForeColor, so it looks like an ordinary label.
                TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical),
                    ForeColor, ToTextFormat(TextAlign));
                return;
            }
            base.OnPaint(e);
        }

        private static TextFormatFlags ToTextFormat(ContentAlignment align)
        {
            // NoPrefix keeps an ampersand as a plain character. Left and Top add no flags, so
            // TopLeft gives NoPrefix alone and MiddleRight gives NoPrefix, Right and
            // VerticalCenter.
            TextFormatFlags flags = TextFormatFlags.NoPrefix;
            if (align == ContentAlignment.TopCenter || align == ContentAlignment.MiddleCenter || align == ContentAlignment.BottomCenter)
            {
                flags |= TextFormatFlags.HorizontalCenter;
            }
            else if (align == ContentAlignment.TopRight || align == ContentAlignment.MiddleRight || align == ContentAlignment.BottomRight)
            {
                flags |= TextFormatFlags.Right;
            }
            if (align == ContentAlignment.MiddleLeft || align == ContentAlignment.MiddleCenter || align == ContentAlignment.MiddleRight)
            {
                flags |= TextFormatFlags.VerticalCenter;
            }
            else if (align == ContentAlignment.BottomLeft || align == ContentAlignment.BottomCenter || align == ContentAlignment.BottomRight)
            {
                flags |= TextFormatFlags.Bottom;
            }
            return flags;
        }
    }
}
