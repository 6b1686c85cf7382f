using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace GuiTemplates
{
    /// <summary>
    /// Keeps the drop-downs of a list or split button on the monitor that shows the control:
    /// each time the drop-down opens, its size is limited to the room left on that screen.
    /// </summary>
    public static class RadDropDownListExtensions
    {
        public static void FixMultipleMonitorsIssue(this RadDropDownList list)
        {
            list.DropDown -= list_DropDown;
            list.DropDown += list_DropDown;
        }

        public static void FixMultipleMonitorsissue(this RadSplitButton button)
        {
            button.DropDownButtonElement.DropDownMenu.Opening -= menu_Opening;
            button.DropDownButtonElement.DropDownMenu.Opening += menu_Opening;
        }

        private static void list_DropDown(object sender, EventArgs e)
        {
            RadDropDownList list = (RadDropDownList)sender;
            Rectangle screen = Screen.FromControl(list).WorkingArea;
            Point below = list.PointToScreen(new Point(0, list.Height));
            int room = Math.Max(screen.Bottom - below.Y, below.Y - list.Height - screen.Top);
            list.DropDownHeight = Math.Max(list.ItemHeight, Math.Min(list.DropDownHeight, room));
            list.DropDownWidth = Math.Max(list.Width, Math.Min(list.DropDownWidth, screen.Right - below.X));
        }

        private static void menu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu opens from a click on its button, so the pointer is on the button's screen.
            ToolStripDropDown menu = (ToolStripDropDown)sender;
            menu.MaximumSize = Screen.FromPoint(Control.MousePosition).WorkingArea.Size;
        }
    }
}
