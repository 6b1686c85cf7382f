/*
 * Runs a step-by-step wizard over an array of pages filtered by minimum software version. setPage
 * is the hub: it takes the result object from the page being left, hands it to the page being
 * entered with a navigation type, and then either lets that page skip itself (re-entering through
 * ClickNext or PreviousClick) or shows it and updates the title, nav bar and Back/Next/Finish
 * links. Next and Back first ask the current page through OnNextClick or OnBackClick. Finish can
 * run the remaining pages without showing them, stopping at the first one that refuses. Initialize
 * must supply the pages before any navigation.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Primitives;

namespace GuiTemplates.TELVOTROWizard
{
    /// <summary>
    /// Tells a page how it was reached; setPage passes next or previous, and the Finish loop passes
    /// FROM_FINISH_CLICK.
    /// </summary>
    public enum NavigationType
    {
        FROM_NEXT_CLICK  = 0,
        FROM_PREVIOUS_CLICK = 1,
        FROM_FINISH_CLICK = 2,
        FROM_CODE
    }
    /// <summary>
    /// Chosen per page: NONE hides Finish on a page that is not the last, TOLASTPAGE runs the
    /// following pages and shows the last one, and FINISHANDCLOSE runs all of them and closes with
    /// OK.
    /// </summary>
    public enum SkipToFinishMode { 
        NONE,
        TOLASTPAGE, 
        FINISHANDCLOSE 
    }
    /// <summary>
    /// A form that shows as a wizzard with single steps.
    /// All steps have to be AWizardPage's and added in the constructor
    /// </summary>
    public partial class TELVOTROWizardForm<ResultObject> : TELVOTROSmartSizeForm
    {
        /// <summary>
        /// Filtered pages in display order; navBar holds one link per page at the same index.
        /// </summary>
        protected AWizardPage<ResultObject>[] pages;
        /// <summary>
        /// -1 means no page is shown yet; SelectedPage indexes with this value, so it needs a page
        /// to be shown.
        /// </summary>
        protected int currentIndex = -1;
        /// <summary>
        /// the current selected page
        /// </summary>
        public AWizardPage<ResultObject> SelectedPage { get { return pages[currentIndex]; } }
        /// <summary>
        /// Shared state passed along the pages: read from the page being left and handed to the
        /// page being entered.
        /// </summary>
        protected ResultObject resultObject;
        EnvironmentVariables.SoftwareVersionType currentSoftwareVersion;
        internal AWizardPage<ResultObject> LastPage
        {
            get
            {
                return pages[pages.Length - 1];
            }
        }
        /// <summary>
        /// called from subclasses (TELVOTROSmartSizeForm)
        /// </summary>
        /// <param name="name"></param>
        protected TELVOTROWizardForm(EnvironmentVariables.SoftwareVersionType currentSoftwareVersion, string name = "TELVOTRO_Wizard") : base(name)
        {
            this.currentSoftwareVersion = currentSoftwareVersion;
            // Creates the child controls; every following line uses them, so this must run first.
            InitializeComponent();
            this.Text = name;
            this.titelLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            titelPanel.PanelElement.PanelBorder.BoxStyle = Telerik.WinControls.BorderBoxStyle.FourBorders;
            titelPanel.PanelElement.PanelBorder.BottomWidth = 0;
            titelPanel.PanelElement.PanelBorder.LeftWidth = 0;
            titelPanel.PanelElement.PanelBorder.RightWidth = 0;
            titelPanel.PanelElement.PanelBorder.TopColor = TemplateColors.BORDER_LIGHT;
            titelPanel.PanelElement.PanelBorder.LeftColor = TemplateColors.BORDER_LIGHT;
            titelPanel.PanelElement.PanelBorder.RightColor = TemplateColors.BORDER_LIGHT;

            buttonPanel.PanelElement.PanelBorder.Width = 0;
            // Nav bar is shown only when a subclass overrides enableNavBar to return true.
            navBar.Visible = enableNavBar();
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
            this.forwardLink.Click += ForwardLink_Click;
            this.previousLink.Click += PreviousLink_Click;
            this.finishLink.Click += FinishLink_Click;
            // These virtual calls run a subclass override before that subclass's constructor body
            // has run.
            this.forwardLink.Text = this.getNextText();
            this.finishLink.Text = this.getFinishText();
            this.previousLink.Text = this.getBackText();
            this.previousLink.AutoSize = true;
            this.forwardLink.AutoSize = true;
            this.finishLink.AutoSize = true;
        }


        private void FinishLink_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.AppStarting;
            // The current page must accept leaving, as a finishing step by the user, or nothing
            // happens.
            if (this.SelectedPage.OnNextClick(true, true))
            {
                SkipToFinishMode skipMode = currentIndex == pages.Length - 1 ? SkipToFinishMode.FINISHANDCLOSE : this.SelectedPage.getSkipToFinishMode();

                resultObject = SelectedPage.GetResultContainer();
                int lastSkippedIndex = -1;
                // With 5 pages and currentIndex 1: TOLASTPAGE gives max 4 so pages 2 and 3 run and
                // page 4 is then shown; FINISHANDCLOSE gives max 5 so pages 2 to 4 run and the
                // form closes.
                for (int max = skipMode == SkipToFinishMode.TOLASTPAGE ? pages.Length - 1 : pages.Length, j = currentIndex + 1; j < max; j++)
                {
                    // Each page receives the container, is told it got selected and returns its
                    // result, which becomes the next page's input, all without being displayed.
                    pages[j].SetResultContainer(resultObject, NavigationType.FROM_FINISH_CLICK);
                    pages[j].GotSelected();
                    resultObject = pages[j].GetResultContainer();
                    // A page that refuses to be passed stops the run and is shown so the user can
                    // deal with it.
                    if (!pages[j].OnNextClick(true, false))
                    {
                        lastSkippedIndex = j;
                        break;
                    }
                }
                if (lastSkippedIndex >= 0)
                {
                    setPage(lastSkippedIndex);
                }
                else
                {
                    // The last page always finishes and closes, whatever its own mode.
                    if (skipMode == SkipToFinishMode.TOLASTPAGE)
                    {
                        setPage(pages.Length - 1);
                    }
                    else if (skipMode == SkipToFinishMode.FINISHANDCLOSE)
                    {
                        // DialogResult is set before Close so a caller of ShowDialog receives OK.
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
            }
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name"></param>
        public TELVOTROWizardForm(AWizardPage<ResultObject>[] pages, string name, EnvironmentVariables.SoftwareVersionType currentSoftwareVersion = (EnvironmentVariables.SoftwareVersionType)(-1)) : this(currentSoftwareVersion: currentSoftwareVersion, name: name)
        {
            if (pages != null)
            {

                // Keeps pages whose minimum version, compared as integers, does not exceed the
                // current one: with current version 2, pages needing 0, 1 or 2 stay and one
                // needing 3 is dropped.
                pages = pages.Where(x => (int)currentSoftwareVersion >= (int)x.MinimumSoftwareVersion).ToArray();
                this.Initialize(pages);
                this.previousLink.Text = this.getBackText();
            }
        }
        /// <summary>
        /// Intialize the Components and arrange the items
        /// </summary>
        /// <param name="pages"></param>
        protected void Initialize(AWizardPage<ResultObject>[] pages)
        {
            // With null or empty pages the field stays null, currentIndex stays -1 and no page is
            // shown.
            if (pages != null && pages.Length > 0)
            {
                this.pages = pages;
                for (int i = 0; i < this.pages.Length; i++)
                {
                    string title = pages[i].getNavBarName();
                    // A page without a nav name gets its 1-based position, so the third page
                    // becomes "[3]".
                    title = string.IsNullOrEmpty(title) ? "[" + (i + 1) + "]" : title;
                    LinkLabelTemplate link = new LinkLabelTemplate(title);
                    // The Tag holds the page index that navLink_Click reads back; links start
                    // hidden and setPage reveals them.
                    link.Tag = i;
                    link.Visible = false;
                    link.Click += navLink_Click;
                    navBar.Controls.Add(link);
                }
                // Shows the first page; since currentIndex is -1, index 0 counts as
                // FROM_NEXT_CLICK.
                this.setPage(0);
            }
        }

        private void navLink_Click(object sender, EventArgs e)
        {
            // Jumps directly to the linked page without asking the current page's OnNextClick or
            // OnBackClick.
            this.moveToPage((int)((LinkLabelTemplate)sender).Tag);
        }

        private void moveToPage(int newIndex)
        {
            this.setPage(newIndex);
        }

        /// <summary>
        /// The first argument to OnNextClick is true when this step finishes the wizard (the last
        /// page) and false for a plain step forward.
        /// </summary>
        internal void ClickNext(bool userClick)
        {
            if (currentIndex == pages.Length - 1)
            {
                if (this.SelectedPage.OnNextClick(true, userClick))
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            else if (this.SelectedPage.OnNextClick(false, userClick))
            {
                this.setPage(currentIndex + 1);
            }
        }

        public void PreviousClick(bool userClick)
        {
            // On the first page this asks setPage for index -1, which its range check ignores.
            if (this.SelectedPage != null && this.SelectedPage.OnBackClick())
            {
                this.setPage(currentIndex - 1);
            }
        }

        private void PreviousLink_Click(object sender, EventArgs e)
        {
            this.PreviousClick(true);
        }

        private void ForwardLink_Click(object sender, EventArgs e)
        {
            this.ClickNext(true);
        }


        public void CleanupForDisposal()
        {
            // Each page is cleaned up and then disposed, so the wizard cannot show pages
            // afterwards.
            foreach (var p in pages)
            {
                p.CleanupForDisposal();
                p.Dispose();
            }
        }
        /// <summary>
        /// Only Back and Next are affected; Finish and nav bar links keep their state.
        /// </summary>
        public void EnableButtons(bool enable)
        {
            this.previousLink.Enabled = enable;
            this.forwardLink.Enabled = enable;
        }
        private void setPage(int index)
        {
            Cursor = Cursors.AppStarting;
            // Out-of-range indexes change nothing apart from the cursor.
            if (index >= 0 && index < pages.Length)
            {
                if (currentIndex >= 0)
                {
                    // The result is collected from the page being left before currentIndex
                    // changes; on the first call there is no such page.
                    this.resultObject = this.SelectedPage.GetResultContainer();
                    // With 4 pages and index 2, links 0 and 1 become clickable, link 2 shows
                    // disabled and link 3 is hidden; on the first call this block is skipped.
                    if (this.enableNavBar())
                    {
                        for (int I = 0; I < index; I++)
                        {
                            LinkLabelTemplate l = (LinkLabelTemplate)navBar.Controls[I];
                            l.Visible = true;
                            l.Enabled = true;
                        }

                        LinkLabelTemplate cur = (LinkLabelTemplate)navBar.Controls[index];
                        cur.Visible = true;
                        cur.Enabled = false;
                        for (int I = index + 1; I < navBar.Controls.Count; I++)
                        {
                            LinkLabelTemplate l = (LinkLabelTemplate)navBar.Controls[I];
                            l.Visible = false;
                            l.Enabled = false;
                        }
                    }
                }
                // Only the page right after the current one counts as next: from index 1, going to
                // 2 is next, while 0 or a jump to 3 counts as previous.
                NavigationType navType = index == this.currentIndex + 1 ? NavigationType.FROM_NEXT_CLICK : NavigationType.FROM_PREVIOUS_CLICK;
                this.currentIndex = index;
                this.SelectedPage.SetResultContainer(this.resultObject, navType);
                // A page that skips itself is never displayed; the wizard moves on in the same
                // direction, so several skipped pages in a row chain through ClickNext or
                // PreviousClick, and a skipped last page finishes the wizard.
                if (this.SelectedPage.skipThisPage(navType))
                {
                    if (navType == NavigationType.FROM_NEXT_CLICK) this.ClickNext(true);
                    else if (navType == NavigationType.FROM_PREVIOUS_CLICK) this.PreviousClick(true);
                }
                else
                {
                    // Only the selected page is hosted at a time; Controls.Clear removes the old
                    // page without disposing it, so it can be shown again.
                    this.mainContentPanel.Controls.Clear();
                    this.mainContentPanel.Controls.Add(this.SelectedPage);
                    string titelText = this.SelectedPage.getTitelText();
                    // The title bar is hidden when the page returns no title.
                    this.titelPanel.Visible = !string.IsNullOrEmpty(titelText);
                    this.titelLabel.Text = titelText;
                    this.SelectedPage.GotSelected();



                    this.previousLink.Visible = currentIndex > 0;

                    bool lastPage = (index == pages.Length - 1);
                    this.forwardLink.Visible = !lastPage;
                    // Finish appears on the last page or on any page with a skip mode; its text is
                    // the finish text for the last page or FINISHANDCLOSE, and the skip text for
                    // TOLASTPAGE.
                    this.finishLink.Visible = lastPage || this.SelectedPage.getSkipToFinishMode() != SkipToFinishMode.NONE;
                    this.finishLink.Text = lastPage ? this.getFinishText() : this.SelectedPage.getSkipToFinishMode() ==
                        SkipToFinishMode.FINISHANDCLOSE ? this.getFinishText() : this.getSkipToLastText();
                }
            }
            Cursor = Cursors.Default;
        }
        virtual protected string getFinishText()
        {
            return "Finish";
        }
        virtual protected string getSkipToLastText()
        {
            return "Skip To Last";
        }
        virtual protected string getNextText()
        {
            return "Next";
        }
        virtual protected string getBackText()
        {
            return "Previous";
        }
        /// <summary>
        /// With the default false, the nav bar stays hidden and setPage does not update its links.
        /// </summary>
        virtual protected bool enableNavBar()
        {
            return false;
        }
    }
}
