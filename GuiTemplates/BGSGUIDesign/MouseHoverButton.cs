using System;
using System.Drawing;
using Telerik.WinControls.UI;
using Telerik.WinControls.Primitives;
using Telerik.WinControls;

namespace GuiTemplates.BGSGUIDesign
{
    /// <summary>
    /// A botton that will change its icon on mouse over. 
    /// Has an index for the shortcuts
    /// </summary>
    public class MouseHoverButton : RadButton
    {
        /// <summary>
        /// The two icons are swapped on MouseEnter and MouseLeave; either may be null.
        /// </summary>
        private Image defaultIcon, hoverIcon;
        private TELVOTROMenuPanel connectedPanel; // the ApplicationPanel that should be shown if the button will be clicked
        /// <summary>
        /// This is fixed at creation and equals the position of the button in the buttons panel;
        /// SelectedIndex and the Ctrl+F shortcuts rely on it.
        /// </summary>
        public readonly int Index; // the index of the button (needed for the shortcuts)
        public MouseHoverButton(string buttonText, Image defaultIcon, Image hoverIcon, int index)
        {
            this.defaultIcon = defaultIcon;
            this.hoverIcon = hoverIcon;
            this.MouseEnter += new EventHandler(button_MouseEnter);
            this.MouseLeave += new EventHandler(button_MouseLeave);
            this.Image = defaultIcon;
            this.Text = buttonText;
            // The text is placed below the icon, which is why callers make the button square and a
            // little tall.
            this.ButtonElement.ShowBorder = false;
            this.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.ButtonElement.ShowBorder = false;
            this.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.Index = index;
        }
        
        private void button_MouseLeave(object sender, EventArgs e)
        {
            this.Image = defaultIcon;
        }

        private void button_MouseEnter(object sender, EventArgs e)
        {
            this.Image = hoverIcon;
        }
        /// <summary>
        /// sets the button back color. Wont do anything if the button doesnt have a backcolor
        /// </summary>
        public void setButtonColor(Color color)
        {
            ((FillPrimitive)this.ButtonElement.GetChildrenByType(typeof(FillPrimitive))[0]).BackColor = color;
            ((FillPrimitive)this.ButtonElement.GetChildrenByType(typeof(FillPrimitive))[0]).BackColor2 = color;
            ((FillPrimitive)this.ButtonElement.GetChildrenByType(typeof(FillPrimitive))[0]).BackColor3 = color;
            ((FillPrimitive)this.ButtonElement.GetChildrenByType(typeof(FillPrimitive))[0]).BackColor4 = color;
        }
        /// <summary>
        /// pannel which will be displayed if this button is clicked
        /// </summary>
        public TELVOTROMenuPanel ConnectedPanel
        {
            get
            {
                return connectedPanel;
            }
            set
            {
                this.connectedPanel = value;
            }
        }
    }
}
