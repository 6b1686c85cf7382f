// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// One page of a page view: a Panel that holds the page's controls and carries its title in
    /// Text.
    /// </summary>
    public class RadPageViewPage : Panel, ISupportInitialize
    {
        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        public virtual void BeginInit()
        {
            SuspendLayout();
        }

        public virtual void EndInit()
        {
            ResumeLayout(false);
        }
    }

    /// <summary>
    /// A node of a tree view (a TreeNode), used as the selection of the plotting framework.
    /// </summary>
    public class RadTreeNode : TreeNode
    {
    }
}
