using System.Windows.Forms;
using EnvironmentVariables;

namespace GuiTemplates.TELVOTROWizard
{
    /// <summary>
    /// One step of a TELVOTROWizardForm. The form hands the one result object from page to page
    /// (SetResultContainer, then GetResultContainer when leaving) and asks the page whether it
    /// may be left (OnNextClick, OnBackClick) or skipped. The defaults accept every move, skip
    /// nothing, offer no early finish and show the page in every software version. The page
    /// fills the form's content area.
    /// </summary>
    public abstract class AWizardPage<ResultObject> : UserControl
    {
        private SoftwareVersionType minimumSoftwareVersion = SoftwareVersionType.ALL;

        /// <summary>The result object as last handed in or changed by this page.</summary>
        protected ResultObject resultContainer;

        protected AWizardPage()
        {
            Dock = DockStyle.Fill;
        }

        /// <summary>The lowest software version that shows this page.</summary>
        public virtual SoftwareVersionType MinimumSoftwareVersion
        {
            get { return minimumSoftwareVersion; }
            set { minimumSoftwareVersion = value; }
        }

        /// <summary>The page's name in the navigation bar; empty gives "[n]".</summary>
        public virtual string getNavBarName()
        {
            return Text;
        }

        /// <summary>The title shown above the page; empty hides the title bar.</summary>
        public virtual string getTitelText()
        {
            return Text;
        }

        /// <summary>
        /// Validates the page before the wizard moves on (finishing: the wizard is being
        /// finished; userClick: the user, not code, asked). False keeps the page.
        /// </summary>
        public virtual bool OnNextClick(bool finishing, bool userClick)
        {
            return true;
        }

        /// <summary>False keeps the page when the user goes back.</summary>
        public virtual bool OnBackClick()
        {
            return true;
        }

        /// <summary>What the finish link does on this page when it is not the last one.</summary>
        public virtual SkipToFinishMode getSkipToFinishMode()
        {
            return SkipToFinishMode.NONE;
        }

        /// <summary>True passes over the page in the direction of navType.</summary>
        public virtual bool skipThisPage(NavigationType navType)
        {
            return false;
        }

        public virtual ResultObject GetResultContainer()
        {
            return resultContainer;
        }

        public virtual void SetResultContainer(ResultObject result, NavigationType navType)
        {
            resultContainer = result;
        }

        /// <summary>Called when the page becomes the current one.</summary>
        public virtual void GotSelected()
        {
        }

        /// <summary>Frees what the page holds before the wizard disposes it.</summary>
        public virtual void CleanupForDisposal()
        {
        }
    }
}
