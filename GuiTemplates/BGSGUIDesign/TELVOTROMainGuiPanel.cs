using System;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;

namespace GuiTemplates.BGSGUIDesign
{
    /// <summary>
    /// Event args of the SelectedPageChangedEvents
    /// </summary>
    public class SelectedPageChangedEventArgs : EventArgs
    {
        /// <summary>
        /// last panel that got selected
        /// </summary>
        public readonly TELVOTROMenuPanel lastPage;
        /// <summary>
        /// Will be the new selected panel
        /// </summary>
        public readonly TELVOTROMenuPanel newPage;
        /// <summary>
        /// True => the selection process will be stoped. Panel will not change
        /// </summary>
        public bool Cancel;
        /// <summary>
        /// Cancel starts false, so a handler has to set it in order to stop the change.
        /// </summary>
        public SelectedPageChangedEventArgs(TELVOTROMenuPanel lastPage, TELVOTROMenuPanel newPage)
        {
            this.lastPage = lastPage;
            this.newPage = newPage;
        }
    }
    /// <summary>
    /// Event Type of the SelectedPageChanged events
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SelectedPageChangedEventHandler(object sender, SelectedPageChangedEventArgs e);
    /// <summary>
    /// the base component design to separate gui pannels.
    /// One panel per role and some picture burttons which have to be selected by the user
    /// This works as base for classes like @MainForm in Quanalyzer
    /// </summary>
    public class TELVOTROMainGuiPanel : RadPanel
    {
        /// <summary>
        /// Event that will get fired after @SelectedItemChanged
        /// </summary>
        public event SelectedPageChangedEventHandler SelectedPageChanged;
        /// <summary>
        /// Event that will get fired after the user has selected a new panel
        /// and before @SelectedPageChanged
        /// </summary>
        public event SelectedPageChangedEventHandler SelectedPageChanging;

        private static Color BUTTONBACKGROUND = Color.White;
        private MouseHoverButton selected = null; // selected Application Panel
        // holds all selector buttons
        private RadPanel buttonsPanel = new RadPanel();
        // holds all application panels
        private RadPanel viewPanel = new RadPanel();
        /// <summary>
        /// -1 is passed on to VisibleInVersion for each panel; the default TELVOTROMenuPanel accepts
        /// every version.
        /// </summary>
        private readonly EnvironmentVariables.SoftwareVersionType SoftwareVersion = (EnvironmentVariables.SoftwareVersionType)(-1);
        const int DEFAULT_BUTTON_SIZE = 74;
        private int buttonSize = DEFAULT_BUTTON_SIZE;
        /// <summary>
        /// default constructor
        /// </summary>
        public TELVOTROMainGuiPanel() : this((EnvironmentVariables.SoftwareVersionType)(-1)) { }

        public TELVOTROMainGuiPanel(EnvironmentVariables.SoftwareVersionType softwareVersion, int buttonSize = DEFAULT_BUTTON_SIZE)
        {
            this.SoftwareVersion = softwareVersion;
            this.buttonSize = buttonSize;
            buttonsPanel.Height = buttonSize;
            //none of the three panels will have a visible border
            this.PanelElement.PanelBorder.Width = 0;
            this.buttonsPanel.PanelElement.PanelBorder.Width = 0;
            this.viewPanel.PanelElement.PanelBorder.Width = 0;
            //Arrange the panels
            buttonsPanel.Dock = DockStyle.Top;
            viewPanel.Dock = DockStyle.Fill;
            viewPanel.BackColor = TemplateColors.SELECTIONCOLOR;
            buttonsPanel.BackColor = BUTTONBACKGROUND;
            this.Dock = DockStyle.Fill;
            //Add the panels
            Controls.Add(viewPanel);
            Controls.Add(buttonsPanel);
        }
        /// <summary>
        /// Adds an application panel to the gui
        /// </summary>
        /// <param name="panel">the application panel</param>
        /// <param name="txt">the name which will be displayed next the icon of selector button</param>
        /// <param name="defaultImg">Icon for default state of the selector button</param>
        /// <param name="hoverImg">Icon for mouse over state of the selector button</param>
        public bool AddMenuPanel(TELVOTROMenuPanel panel, string txt, Image defaultImg, Image hoverImg)
        {
            // The panel is added to viewPanel even when its version hides it, so it can exist
            // there without a button. Tag holds the button text.
            panel.Tag = txt;
            viewPanel.Controls.Add(panel); //add the application panel
            if (panel.VisibleInVersion(this.SoftwareVersion))
            {
                // The button index is the count of buttons before it, which keeps Index equal to
                // the position used by SelectedIndex and the shortcuts.
                MouseHoverButton button = new MouseHoverButton(txt, defaultImg, hoverImg, buttonsPanel.Controls.Count); // create selector button
               
                button.ConnectedPanel = panel;
                button.Click += selected_Panel_Changing;
                //images are a bit to high so the Text will not be cut out
                button.Size = new Size(buttonSize, buttonSize);
                // Buttons sit side by side by count; with size 74 the third button goes to x =
                // 148.
                button.Location = new Point(buttonsPanel.Controls.Count * buttonSize, 0);
                button.setButtonColor(BUTTONBACKGROUND);
                panel.Visible = false;
                buttonsPanel.Controls.Add(button); //add the selector button
                // The first visible panel is selected at once, which fires SelectedPageChanging
                // and SelectedPageChanged.
                if (this.SelectedIndex == -1)
                {
                    //first inserted panel so it will be selected
                    SelectedIndex = 0;
                }
                return true;
            }
            else
            {
                return false;
            }
            
        }
        /// <summary>
        /// Loads the element tree only for panels that have a button, using the current size of
        /// viewPanel.
        /// </summary>
        public void loadPanels()
        {
            foreach (Control c in buttonsPanel.Controls)
            {
                if (c is MouseHoverButton)
                {
                    ((MouseHoverButton)c).ConnectedPanel.LoadElementTree(this.viewPanel.Size);
                }
            }
        }
        /// <summary>
        /// Gets /sets the selected index of the main panel
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return (selected != null) ? selected.Index : -1;
            }
            set
            {
                // Values out of range are ignored; the index is a button position, so panels
                // hidden by version are not counted.
                if (value < buttonsPanel.Controls.Count && value >= 0)
                {
                    selected_Panel_Changing(buttonsPanel.Controls[value], null);
                }
            }
        }

        /// <summary>
        /// Should be called in OnKeyDown function for x programms.
        /// This will handle things like key shortchuts for changing between panels
        /// </summary>
        /// <param name="e">the KeyEventsArg of the OnKeyDown Event</param>
        static Regex FKeyRegex = new Regex(@"F\d{1,2}", RegexOptions.Compiled);
        public void MainFormKeyDown(KeyEventArgs e)
        {
            // With Ctrl, F1..F12 select button n-1; for example Ctrl+F3 selects index 2. F1
            // without Ctrl opens help. Other F keys without Ctrl do nothing.
            var m = FKeyRegex.Match(e.KeyCode.ToString());
            if (m.Success && e.Control)
            {
                int fIndex = int.Parse(e.KeyCode.ToString().Substring(1));
                this.SelectedIndex = fIndex - 1;
            }
            else if (e.KeyCode == Keys.F1)
            {
                EnvironmentVariables.Util.CallHelp();
            }
        }
        /// <summary>
        /// Returns the selected panel or null if none is selected
        /// F.e. if the Panel is Empty
        /// </summary>
        public TELVOTROMenuPanel SelectedItem
        {
            get
            {
                if (this.selected != null) return this.selected.ConnectedPanel;
                return null;
            }
        }
        /// <summary>
        /// Clicking the button that is already selected does nothing. A Changing handler can
        /// cancel, and after that the current panel's LoosingFocus can veto.
        /// </summary>
        private void selected_Panel_Changing(object sender, EventArgs e)
        {
            var button = (MouseHoverButton)sender;
            if (button != this.selected)
            {
                bool allowPanelChange = true;
                if (this.SelectedPageChanging != null)
                {
                    // test if other objects want to cancel panel change
                    SelectedPageChangedEventArgs args = new SelectedPageChangedEventArgs(this.selected != null ? this.selected.ConnectedPanel : null, button.ConnectedPanel);
                    this.SelectedPageChanging(this, args);
                    allowPanelChange = !args.Cancel;
                }
                if (allowPanelChange && this.selected != null)
                {
                    Cursor = Cursors.AppStarting;
                    try
                    {
                        // An exception thrown by LoosingFocus is swallowed, and the change then
                        // goes ahead, because allowPanelChange is still true.
                        allowPanelChange = this.selected.ConnectedPanel.LoosingFocus();
                    }
                    catch 
                    {

                    }
                    Cursor = Cursors.Default;
                }
                if (allowPanelChange)
                {
                    if (this.selected != null)
                    {
                        this.selected.setButtonColor(BUTTONBACKGROUND);
                    }
                    button.setButtonColor(TemplateColors.SELECTIONCOLOR);
                    this.setMainPanel(button.ConnectedPanel);
                    if (this.SelectedPageChanged != null)
                    {
                        // selected is still the old button at this point, so lastPage in the args
                        // is the previous panel. That is why the assignment comes after the event.
                        this.SelectedPageChanged(this, new SelectedPageChangedEventArgs(this.selected != null ? this.selected.ConnectedPanel : null, button.ConnectedPanel));
                    }
                    this.selected = button;
                }
            }
        }
        /// <summary>
        /// Sets the permanend panel to the current application panel of the gui
        /// </summary>
        /// <param name="p">the panel to set or null if none should be set</param>
        public void setMainPanel(TELVOTROMenuPanel p)
        {
            // viewPanel is hidden while the panels are swapped so the change does not flicker.
            // Exceptions from SetFocus are swallowed.
            Cursor = Cursors.WaitCursor;
            this.viewPanel.Visible = false;
            this.viewPanel.SuspendLayout();
            foreach (Control c in viewPanel.Controls)
            {
                if (c is TELVOTROMenuPanel)
                {
                    // Undocking the hidden panels keeps them out of the fill layout, so only p is
                    // docked Fill.
                    c.Visible = false;
                    c.Dock = DockStyle.None;
                }
            }
            if (p != null)
            {
                p.Dock = DockStyle.Fill;
                p.Visible = true;
                Cursor = Cursors.AppStarting;
                try
                {
                    p.SetFocus();
                }
                catch
                {

                }
                Cursor = Cursors.Default;
            }
            this.viewPanel.ResumeLayout();
            this.viewPanel.Visible = true;
            Cursor = Cursors.Default;
        }
    }
}
