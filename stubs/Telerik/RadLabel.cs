// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// A Label that sizes itself to its text unless AutoSize is turned off; TextAlignment and
    /// ImageAlignment place text and image (an animated GIF animates).
    /// </summary>
    public class RadLabel : Label, ISupportInitialize
    {
        public RadLabel()
        {
            AutoSize = true;
        }

        public ContentAlignment TextAlignment
        {
            get { return TextAlign; }
            set { TextAlign = value; }
        }

        public ContentAlignment ImageAlignment
        {
            get { return ImageAlign; }
            set { ImageAlign = value; }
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
}
