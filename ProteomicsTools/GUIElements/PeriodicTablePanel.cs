/*
 * Builds a clickable periodic table: the constructor runs the designer setup, paints the control
 * white, then fills the 18-column, 10-row grid with one split button per element symbol. Each
 * button's action part has the same MouseDown handler, button_MouseDown, and carries a reference
 * to its own button in Tag. Periods map to rows and groups to columns, both converted from
 * one-based chemistry numbering to the grid's zero-based cells. The lanthanide and actinide series
 * sit in the last two rows, below an empty row.
 */
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;

namespace ProteomicsTools.GUIElements
{
    public partial class PeriodicTablePanel : UserControl
    {
        /// <summary>
        /// Public event that callers of this control can subscribe to for element selection;
        /// nothing in this file raises it.
        /// </summary>
        public event ElementSelectedEventHandler ElementSelected;

        public PeriodicTablePanel()
        {
            // Must run before initTable, because periodicTableGrid is only created inside
            // InitializeComponent and adding buttons to it earlier would fail.
            InitializeComponent();

            this.BackColor = Color.White;

            // Adds all element buttons once. Calling it again would add a second set of controls
            // to the same grid cells.
            initTable();
        }

        /// <summary>
        /// Every call passes a one-based period and group. For example, "He" at period 1, group 18
        /// lands in column 17, row 0, the top-right cell of the grid.
        /// </summary>
        private void initTable()
        {
            // period 1
            initElementButtion("H", 1, 1);
            // Groups 2 to 17 of period 1 get no button, so those cells stay empty.
            initElementButtion("He", 1, 18);

            // period 2
            initElementButtion("Li", 2, 1);
            initElementButtion("Be", 2, 2);
            initElementButtion("B", 2, 13);
            initElementButtion("C", 2, 14);
            initElementButtion("N", 2, 15);
            initElementButtion("O", 2, 16);
            initElementButtion("F", 2, 17);
            initElementButtion("Ne", 2, 18);

            // period 3
            initElementButtion("Na", 3, 1);
            initElementButtion("Mg", 3, 2);
            initElementButtion("Al", 3, 13);
            initElementButtion("Si", 3, 14);
            initElementButtion("P", 3, 15);
            initElementButtion("S", 3, 16);
            initElementButtion("Cl", 3, 17);
            initElementButtion("Ar", 3, 18);

            // period 4
            initElementButtion("K", 4, 1);
            initElementButtion("Ca", 4, 2);
            initElementButtion("Sc", 4, 3);
            initElementButtion("Ti", 4, 4);
            initElementButtion("V", 4, 5);
            initElementButtion("Cr", 4, 6);
            initElementButtion("Mn", 4, 7);
            initElementButtion("Fe", 4, 8);
            initElementButtion("Co", 4, 9);
            initElementButtion("Ni", 4, 10);
            initElementButtion("Cu", 4, 11);
            initElementButtion("Zn", 4, 12);
            initElementButtion("Ga", 4, 13);
            initElementButtion("Ge", 4, 14);
            initElementButtion("As", 4, 15);
            initElementButtion("Se", 4, 16);
            initElementButtion("Br", 4, 17);
            initElementButtion("Kr", 4, 18);

            // period 5
            initElementButtion("Rb", 5, 1);
            initElementButtion("Sr", 5, 2);
            initElementButtion("Y", 5, 3);
            initElementButtion("Zr", 5, 4);
            initElementButtion("Nb", 5, 5);
            initElementButtion("Mo", 5, 6);
            initElementButtion("Tc", 5, 7);
            initElementButtion("Ru", 5, 8);
            initElementButtion("Rh", 5, 9);
            initElementButtion("Pd", 5, 10);
            initElementButtion("Ag", 5, 11);
            initElementButtion("Cd", 5, 12);
            initElementButtion("In", 5, 13);
            initElementButtion("Sn", 5, 14);
            initElementButtion("Sb", 5, 15);
            initElementButtion("Te", 5, 16);
            initElementButtion("I", 5, 17);
            initElementButtion("Xe", 5, 18);

            // period 6
            initElementButtion("Cs", 6, 1);
            initElementButtion("Ba", 6, 2);
            // Group 3 is skipped in period 6 because that slot's series is laid out separately in
            // the rows below.
            initElementButtion("Hf", 6, 4);
            initElementButtion("Ta", 6, 5);
            initElementButtion("W", 6, 6);
            initElementButtion("Re", 6, 7);
            initElementButtion("Os", 6, 8);
            initElementButtion("Ir", 6, 9);
            initElementButtion("Pt", 6, 10);
            initElementButtion("Au", 6, 11);
            initElementButtion("Hg", 6, 12);
            initElementButtion("Tl", 6, 13);
            initElementButtion("Pb", 6, 14);
            initElementButtion("Bi", 6, 15);
            initElementButtion("Po", 6, 16);
            initElementButtion("At", 6, 17);
            initElementButtion("Rn", 6, 18);

            // period 7
            initElementButtion("Fr", 7, 1);
            initElementButtion("Ra", 7, 2);
            // As in period 6, group 3 is left empty here; the actinide row below takes its place.
            initElementButtion("Rf", 7, 4);
            initElementButtion("Db", 7, 5);
            initElementButtion("Sg", 7, 6);
            initElementButtion("Bh", 7, 7);
            initElementButtion("Hs", 7, 8);
            initElementButtion("Mt", 7, 9);
            initElementButtion("Ds", 7, 10);
            initElementButtion("Rg", 7, 11);
            initElementButtion("Cn", 7, 12);
            initElementButtion("Uut", 7, 13);
            initElementButtion("Fl", 7, 14);
            initElementButtion("Uup", 7, 15);
            initElementButtion("Lv", 7, 16);
            initElementButtion("Uus", 7, 17);
            initElementButtion("Uuo", 7, 18);

            // lanthanides
            int shift = 3;
            // With shift 3, period becomes 9, so the lanthanides fill grid row 8, columns 2 to 16.
            // A larger shift would place them outside the ten rows the designer defines.
            initElementButtion("La", shift + 6, 3);
            initElementButtion("Ce", shift + 6, 4);
            initElementButtion("Pr", shift + 6, 5);
            initElementButtion("Nd", shift + 6, 6);
            initElementButtion("Pm", shift + 6, 7);
            initElementButtion("Sm", shift + 6, 8);
            initElementButtion("Eu", shift + 6, 9);
            initElementButtion("Gd", shift + 6, 10);
            initElementButtion("Tb", shift + 6, 11);
            initElementButtion("Dy", shift + 6, 12);
            initElementButtion("Ho", shift + 6, 13);
            initElementButtion("Er", shift + 6, 14);
            initElementButtion("Tm", shift + 6, 15);
            initElementButtion("Yb", shift + 6, 16);
            initElementButtion("Lu", shift + 6, 17);

            // actinides
            initElementButtion("Ac", shift + 7, 3);
            initElementButtion("Th", shift + 7, 4);
            initElementButtion("Pa", shift + 7, 5);
            initElementButtion("U", shift + 7, 6);
            initElementButtion("Np", shift + 7, 7);
            initElementButtion("Pu", shift + 7, 8);
            initElementButtion("Am", shift + 7, 9);
            initElementButtion("Cm", shift + 7, 10);
            initElementButtion("Bk", shift + 7, 11);
            initElementButtion("Cf", shift + 7, 12);
            initElementButtion("Es", shift + 7, 13);
            initElementButtion("Fm", shift + 7, 14);
            initElementButtion("Md", shift + 7, 15);
            initElementButtion("No", shift + 7, 16);
            initElementButtion("Lr", shift + 7, 17);
        }

        /// <summary>
        /// Creates one element button, sizes it to its cell and places it in the grid at (group -
        /// 1, period - 1). Input is not range-checked: group above 18 or period above 10 falls
        /// outside the designer's layout.
        /// </summary>
        private void initElementButtion(string element, int period, int group)
        {
            // The second argument is always false for buttons on this panel.
            ChemicalElementSplitButton chemicalElementSplitButton = new ChemicalElementSplitButton(element, false);
            chemicalElementSplitButton.Margin = new System.Windows.Forms.Padding(0);
            chemicalElementSplitButton.Dock = System.Windows.Forms.DockStyle.Fill;
            // Links the inner action button back to its owning split button, so code that only
            // receives the action button as sender can reach the element button.
            chemicalElementSplitButton.DropDownButtonElement.ActionButton.Tag = chemicalElementSplitButton;
            // All buttons share this one handler, so it has to tell buttons apart through sender
            // or Tag, not through separate subscriptions.
            chemicalElementSplitButton.DropDownButtonElement.ActionButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_MouseDown);

            // TableLayoutPanel.Controls.Add takes column first, then row, which is why group comes
            // before period here.
            periodicTableGrid.Controls.Add(chemicalElementSplitButton, group - 1, period - 1);
        }
    }
}
