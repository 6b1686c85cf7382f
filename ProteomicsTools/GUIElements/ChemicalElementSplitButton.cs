using GuiTemplates;
using ProteomicsTools.Molecule;
using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ProteomicsTools.GUIElements
{
    /// <summary>
    /// This class represents a RadSplitButton for the selecting chemical elements using the 
    /// diplaying the element's mass number according to the element item name. 
    /// Handles GUI representation as well as the underline data model of the RadSplitButton with mass.
    /// </summary>
    public class ChemicalElementSplitButton : RadSplitButton
    {
        private RadLabelElement atomicNumberLine;
        private RadLabelElement massLine;
        private RadLabelElement symbolTextBox;
        private RadLabelElement massNumberBox;

        /// <summary>
        /// Basic empty constructor
        /// </summary>
        public ChemicalElementSplitButton()
            : base()
        {
            this.Size = new System.Drawing.Size(56, 52);
        }

        /// <summary>
        /// This constructor is used when working with dropdown menu item
        /// the constructor method will default the item chosen according to the elment as given in the parameter
        /// via its excelusive constructor it will iterate throw the name forms of the periodic table and created the list accordingly.
        /// </summary>
        /// <param name="element">Chemical elements symbol i.e. Hydrogen is H </param>
        public ChemicalElementSplitButton(string element, bool onlyRelevant = true)
            : base()
        {
            populateList(element, onlyRelevant);
            initGUI();
        }

        /// <summary>
        /// This method fetch all isotope data of this element.
        /// </summary>
        /// <param name="element">specific element of question</param>
        private void populateList(string element, bool onlyRelevant)
        {
            // A null result means the element has no naturally most abundant isotope. The button
            // is then disabled, and the standard mass number stands in as the default.
            int? standardMassNumber = Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol(element);

            if (standardMassNumber == null)
            {
                this.Enabled = false;
                // If this lookup also returns null, the (short) cast below throws
                // InvalidOperationException.
                standardMassNumber = Isotopes.getInstance().getStandardMassNumberByPrimaryIsotopeAtomicSymbol(element);
            }
            // The onlyRelevant value is passed through to limit which isotopes become menu items.
            short[] massNumbers = Isotopes.getInstance().getMassNumbersByPrimaryIsotopeAtomicSymbol(element, onlyRelevant);
            populateList(element, (short)standardMassNumber, massNumbers);
        }

        /// <summary>
        /// Overriding CreateChildItems method call this method after creating its default elements and configureing the correct location of the label
        /// to the button.
        /// This method is relayed to the templates class that initialize the GUI elments of this split button
        /// </summary>
        /// <param name="parent"></param>
        protected override void CreateChildItems(RadElement parent)
        {
		
            // The base tree must be built first, because the labels are attached by index into the
            // children it creates.
            base.CreateChildItems(parent);

            #region GUI initialization

            // These labels are created here rather than in a constructor. SetDefault writes to
            // them, so it must only run after child items exist.
            atomicNumberLine = new RadLabelElement();
            atomicNumberLine.Font = new Font(atomicNumberLine.Font.FontFamily, 7);
            atomicNumberLine.ForeColor = Color.Gray;
            atomicNumberLine.TextAlignment = ContentAlignment.TopLeft;
            atomicNumberLine.NotifyParentOnMouseInput = true;
            // Locations are in pixels inside the 56x52 tile: the atomic number sits at the top
            // left, the mass number at y=13, the symbol at (18,17) and the mass at y=30.
            atomicNumberLine.Location = new Point(0, 0);

            massLine = new RadLabelElement();
            massLine.Font = new Font(massLine.Font.FontFamily, 7);
            massLine.ForeColor = Color.Gray;
            massLine.TextAlignment = ContentAlignment.TopLeft;
            massLine.NotifyParentOnMouseInput = true;
            massLine.Location = new Point(0, 30);

            symbolTextBox = new RadLabelElement();
            symbolTextBox.TextAlignment = ContentAlignment.TopLeft;
            symbolTextBox.Font = new Font(symbolTextBox.Font.FontFamily, (float)symbolTextBox.Font.Size, FontStyle.Bold);
            symbolTextBox.NotifyParentOnMouseInput = true;
            symbolTextBox.Location = new Point(18, 17);

            massNumberBox = new RadLabelElement();
            massNumberBox.TextAlignment = ContentAlignment.TopRight;
            massNumberBox.Font = new Font(massNumberBox.Font.FontFamily, 7, FontStyle.Bold);
            massNumberBox.NotifyParentOnMouseInput = true;
            massNumberBox.Location = new Point(0, 13);
            // AutoSize is off so the fixed 23x10 box and TopRight alignment keep the mass number
            // right-aligned just left of the symbol.
            massNumberBox.AutoSize = false;
            massNumberBox.Size = new Size(23, 10);

            this.BackColor = Color.White;
            // This fixed index path depends on the element tree produced by the base
            // RadSplitButton. If that layout changes, this indexing throws or attaches the labels
            // to the wrong element.
            parent.Children[0].Children[1].Children[1].Children.Add(atomicNumberLine);
            parent.Children[0].Children[1].Children[1].Children.Add(massLine);
            parent.Children[0].Children[1].Children[1].Children.Add(symbolTextBox);
            parent.Children[0].Children[1].Children[1].Children.Add(massNumberBox);
            #endregion
        }
    

        /// <summary>
        /// private list population for creting relevant menu items for split button
        /// </summary>
        /// <param name="element">The chemical element's symbol</param>
        /// <param name="standardMassNumber">The isotope's mass number that appear most in nature</param>
        /// <param name="massNumbers">Array of the mass numbers of the chemical isotope</param>
        private void populateList(string element, short standardMassNumber, short[] massNumbers)
        {
            
            // Existing items are dropped, so calling this again rebuilds the menu rather than
            // appending to it.
            this.Items.Clear();
            bool defaultSett = false;
            for (int i = 0; i < massNumbers.Length; i++)
            {
                // At most one item should match the standard mass number. If several match, the
                // last one becomes the default.
                bool isDefault = massNumbers[i] == standardMassNumber;
                RadMenuItem item = new ChemicalElement(element, massNumbers[i], isDefault);
                this.Items.Add(item);
                if (isDefault)
                {
                    SetDefault(item);
                    defaultSett = true;
                }
            }
            // When no mass number matches, the first item becomes the default. An empty
            // massNumbers array makes Items[0] throw.
            if (!defaultSett)
            {
                SetDefault((RadMenuItem)this.Items[0]);
            }
        }

        
        /// <summary>
        /// Set the default item of the split button.
        /// It also changes the canvas of the buttons default design
        /// </summary>
        /// <param name="item">The item that will be the new default.</param>
        public void SetDefault(RadMenuItem item)
        {
            // DefaultItem is always assigned. Only the tile labels differ between element items
            // and plain menu items.
            DefaultItem = item;
            if (item is ChemicalElement)
            {
                var item2 = (ChemicalElement)item;
                // The button's own Text is blanked so it does not overlap the tile labels.
                this.Text = "";
                symbolTextBox.Text = item2.Symbol;
                massLine.Text = item2.getMassString();
                atomicNumberLine.Text = item2.AtomicNumber.ToString();
                massNumberBox.Text = item2.MassNumber.ToString();
            }
            else
            {
                // For non-element items, the button shows the item's text instead. The atomic
                // number label is left as it was.
                this.Text = item.Text;
                symbolTextBox.Text = "";
                massLine.Text = "";
                massNumberBox.Text = "";
            }
        }


        /// <summary>
        /// Method responsemble for loading the standard gui template
        /// </summary>
        private void initGUI()
        {
            initElementButtionGUI(this);
        }
        
        /// <summary>
        /// initializes style of RadSplitButton element
        /// </summary>
        /// <param name="button">radsplitbutton</param>
        public static void initElementButtionGUI(RadSplitButton button)
        {
            // Being static, this styling can be applied to any RadSplitButton, not only this
            // class.
            button.FixMultipleMonitorsissue();
            button.DropDownButtonElement.ArrowButton.Border.BoxStyle = BorderBoxStyle.FourBorders;
            button.DropDownButtonElement.ArrowButton.Border.LeftWidth = 0;
            button.DropDownButtonElement.ButtonSeparator.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
            button.DropDownButtonElement.ActionButton.BorderElement.BoxStyle = BorderBoxStyle.FourBorders;
            button.DropDownButtonElement.ActionButton.BorderElement.RightWidth = 0;
            button.DropDownButtonElement.ActionButton.ButtonFillElement.BackColor = Color.White;
            button.DropDownButtonElement.ActionButton.ButtonFillElement.BackColor2 = Color.White;
            button.DropDownButtonElement.ActionButton.ButtonFillElement.BackColor3 = Color.White;
            button.DropDownButtonElement.ActionButton.ButtonFillElement.BackColor4 = Color.White;
            button.DropDownButtonElement.ArrowButton.Fill.BackColor = Color.White;
            button.DropDownButtonElement.ArrowButton.Fill.BackColor2 = Color.White;
            button.DropDownButtonElement.ArrowButton.Fill.BackColor3 = Color.White;
            button.DropDownButtonElement.ArrowButton.Fill.BackColor4 = Color.White;
            button.DropDownButtonElement.ActionButton.BorderElement.LeftColor = Color.White;
            button.DropDownButtonElement.ActionButton.BorderElement.TopColor = Color.White;
            button.DropDownButtonElement.ActionButton.BorderElement.BottomColor = Color.White;
            button.DropDownButtonElement.ArrowButton.Border.RightColor = Color.White;
            button.DropDownButtonElement.ArrowButton.Border.TopColor = Color.White;
            button.DropDownButtonElement.ArrowButton.Border.BottomColor = Color.White;
            button.DropDownButtonElement.DropDownMenu.BackColor = Color.White;
            var dropDownMenuElement = (RadDropDownMenuElement)button.DropDownButtonElement.DropDownMenu.PopupElement;
            dropDownMenuElement.Fill.BackColor = Color.White;
            dropDownMenuElement.LeftColumnFill.BackColor = Color.White;
            button.DropDownButtonElement.DropDownMenu.MinimumSize = new System.Drawing.Size(20, 20);
            button.DropDownButtonElement.ArrowButton.BackColor = Color.White;
            button.BackColor = Color.White;
            // The menu root's first child is cast to RadDropDownMenuElement. Child 2 is collapsed
            // and child 3 of the scroll layout is taken as the menu layout. These indexes depend
            // on the library's element tree.
            RadDropDownMenuElement container = (RadDropDownMenuElement)button.DropDownButtonElement.DropDownMenu.RootElement.Children[0];
            container.Children[2].Visibility = ElementVisibility.Collapsed;
            container.Fill.BackColor = Color.White;
            container.LeftColumnFill.BackColor = Color.White;

            var verticalMenuElement = (RadDropDownMenuLayout)container.ScrollPanel.ScrollLayoutPanel.Children[3];
            // A zero left-column width removes the icon column, so items use the full menu width.
            verticalMenuElement.LeftColumnMinWidth = 0;

            container.Border.Width = 0;

            
            button.DropDownButtonElement.ActionButton.Tag = button;
            // Release click mode lets the action fire on mouse up, matching the MouseUp handler
            // used for items.
            button.DropDownButtonElement.ClickMode = Telerik.WinControls.ClickMode.Release;

            // Handlers are attached only to items present now. Items added after this call neither
            // get a Tag nor update the default when clicked.
            foreach (RadMenuItem item in button.Items)
            {
                // The handler is static and shared by all buttons, so the owning button is carried
                // in each item's Tag.
                item.Tag = button;
                item.MouseUp += item_MouseUp;
            }

        }

        /// <summary>
        /// This method is responsible for re-defining the default setting in a split button's dropdown
        /// if the user selects one item from the list, then the  default setting is assigned to this item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void item_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The subclass test must come first, because a ChemicalElementSplitButton is also a
            // RadSplitButton and would otherwise take the plain branch and skip the tile labels.
            if ((sender is RadMenuItem) && ((RadMenuItem)sender).Tag is ChemicalElementSplitButton)
            {
                ((ChemicalElementSplitButton)((RadMenuItem)sender).Tag).SetDefault((RadMenuItem)sender);
            }
            else if ((sender is RadMenuItem) && ((RadMenuItem)sender).Tag is RadSplitButton)
            {
                ((RadSplitButton)((RadMenuItem)sender).Tag).DefaultItem = (RadMenuItem)sender;
                ((RadSplitButton)((RadMenuItem)sender).Tag).Text = ((RadMenuItem)sender).Text;
            }
        }
    }
}
