/*
 * Panel base class whose defaults always allow losing focus, do nothing on gaining focus, and show
 * in every software version.
 */
using EnvironmentVariables;
using Telerik.WinControls.UI;

namespace GuiTemplates.BGSGUIDesign
{
    public class TELVOTROMenuPanel : RadPanel, IFocusableGuiElement
    {
        public virtual bool LoosingFocus()
        {
            return true;
        }

        public virtual void SetFocus()
        {
        }

        public virtual bool VisibleInVersion(SoftwareVersionType version)
        {
            return true;
        }
    }
}
