using System.Windows.Forms;
using Telerik.WinControls;

namespace ProteomicsTools.GUIElements
{
    public partial class PeriodicTablePanel
    {
        /// <summary>
        /// A press on a tile's action part selects the isotope the tile currently shows: the
        /// action button's Tag holds the tile, whose DefaultItem is that isotope.
        /// </summary>
        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            ChemicalElementSplitButton button = (ChemicalElementSplitButton)((RadElement)sender).Tag;
            if (ElementSelected != null && button.DefaultItem is ChemicalElement)
            {
                ElementSelected(this, (ChemicalElement)button.DefaultItem);
            }
        }
    }
}
