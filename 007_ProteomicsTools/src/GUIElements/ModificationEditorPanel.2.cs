using System.Windows.Forms;
using Telerik.WinControls;

namespace ProteomicsTools.GUIElements
{
    /// <summary>
    /// The handler that the constructor wires to the H, C, N, O and S tiles.
    /// </summary>
    public partial class ModificationEditorPanel
    {
        /// <summary>
        /// A pressed tile adds one atom of its default isotope with the sign shown on signButton,
        /// as a pick from the periodic table does; the action button's Tag holds the tile.
        /// </summary>
        void splitButton_MouseDown(object sender, MouseEventArgs e)
        {
            addToFormula((ChemicalElement)((ChemicalElementSplitButton)((RadElement)sender).Tag).DefaultItem, signButton.Text);
            updateFormular();
            updateTitle();
        }
    }
}
