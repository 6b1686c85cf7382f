/*
 * Keeps each dialog on screen and reopens it where it was. On close, in the normal window state
 * only, its bounds are stored in a static map under its name. On load, they are restored if they
 * still overlap a screen's working area, and the form is then shrunk and moved to lie fully inside
 * its screen's working area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GuiTemplates
{
    /// <summary>
    /// A dialog that fits itself onto the screen it opens on and, for this run of the program,
    /// opens again with the size and place it last had under the same name.
    /// </summary>
    public class TELVOTROSmartSizeForm : Form
    {
        /// <summary>
        /// Shared by every instance and guarded by a lock. Forms made with the parameterless
        /// constructor all share one entry.
        /// </summary>
        private static readonly Dictionary<string, Rectangle> lastBounds = new Dictionary<string, Rectangle>();
        private readonly string name;

        public TELVOTROSmartSizeForm()
            : this("TELVOTROSmartSizeForm")
        {
        }

        public TELVOTROSmartSizeForm(string name)
        {
            this.name = name ?? "";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Rectangle remembered;
            bool known;
            lock (lastBounds)
            {
                known = lastBounds.TryGetValue(name, out remembered);
            }
            // Stored bounds are used only while they still overlap the working area of a screen,
            // so a window whose screen has gone opens at its default place.
            if (known && Screen.FromRectangle(remembered).WorkingArea.IntersectsWith(remembered))
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = remembered;
            }
            Rectangle screen = Screen.FromRectangle(Bounds).WorkingArea;
            Size = new Size(Math.Min(Width, screen.Width), Math.Min(Height, screen.Height));
            // Example: a working area of 1920 by 1040 at 0,0 and an 800-wide form at Left 1500
            // give Left = max(0, min(1500, 1120)) = 1120.
            Location = new Point(Math.Max(screen.Left, Math.Min(Left, screen.Right - Width)), Math.Max(screen.Top, Math.Min(Top, screen.Bottom - Height)));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Maximized or minimized bounds are not stored, so the next opening starts from the
            // last normal size.
            if (WindowState == FormWindowState.Normal)
            {
                lock (lastBounds)
                {
                    lastBounds[name] = Bounds;
                }
            }
            base.OnFormClosed(e);
        }
    }
}
