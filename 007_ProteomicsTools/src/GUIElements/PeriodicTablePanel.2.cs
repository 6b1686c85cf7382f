using System.Windows.Forms;
using Telerik.WinControls;

namespace ProteomicsTools.GUIElements
{
    /// <summary>
    /// The handler that initElementButtion wires to each tile's action button.
    /// </summary>
    public partial class PeriodicTablePanel
    {
        /// <summary>
        /// A pressed tile raises ElementSelected with the tile's current default isotope; the
        /// action button's Tag holds the tile.
        /// </summary>
        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            if (ElementSelected != null)
            {
                ElementSelected(this, (ChemicalElement)((ChemicalElementSplitButton)((RadElement)sender).Tag).DefaultItem);
            }
        }
    }
}
