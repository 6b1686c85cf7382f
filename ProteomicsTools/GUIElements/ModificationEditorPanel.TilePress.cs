using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ProteomicsTools.GUIElements
{
    public partial class ModificationEditorPanel
    {
        /// <summary>
        /// A press on the H, C, N, O or S tile adds one atom of the isotope the tile shows, with
        /// the sign shown on signButton, as a pick from the periodic table does.
        /// </summary>
        void splitButton_MouseDown(object sender, MouseEventArgs e)
        {
            RadSplitButton button = (RadSplitButton)((RadElement)sender).Tag;
            if (button.DefaultItem is ChemicalElement)
            {
                addToFormula((ChemicalElement)button.DefaultItem, signButton.Text);
                updateFormular();
                updateTitle();
            }
        }
    }
}
