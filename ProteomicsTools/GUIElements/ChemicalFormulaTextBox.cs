using ProteomicsTools.Molecule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using GuiTemplates;
namespace ProteomicsTools.GUIElements
{
    /// <summary>
    /// Represnts visual representation of a Chemical Formula with proper sub/super scripts for isotopes and their amounts.
    /// All strings are rich text HTML.
    /// </summary>
    public class ChemicalFormulaTextBox : RadPanel
    {
        private ChemicalFormula formula;

        private WebBrowser textBoxElement;

        public ChemicalFormulaTextBox()
            : base()
        {
            formula = new ChemicalFormula();
            textBoxElement = new WebBrowser();
            textBoxElement.ScrollBarsEnabled = false;
            textBoxElement.AllowWebBrowserDrop = false;
            textBoxElement.Dock = DockStyle.Fill;
            Padding = new Padding(0);
            PanelElement.PanelBorder.ForeColor = TemplateColors.BORDER_LIGHT;
            Controls.Add(textBoxElement);
            this.Height = 30;

        }

        /// <summary>
        /// Gets or sets the chemcial formula displayed by  this element.
        /// </summary>
        public ChemicalFormula ChemicalFormula
        {
            get
            {
                return formula;
            }
            set
            {
                // Null is replaced by an empty formula, so the getter never returns null after a
                // set.
                if (value == null)
                {
                    value = new ChemicalFormula();
                }
                formula = value;

                // affects the visual appearance (displaying the (html) text  of the chemical formula). 
                formatText();
            }
        }

        /// <summary>
        /// UI formating text method, usage of the webbrowser class.
        /// display the formula string instead of displaying pure html format.
        /// </summary>
        private void formatText()
        {
            // The font size is truncated to a whole point, e.g. 8.25 gives 8pt.
            string formatString = "<html><font face=\"" + Font.Name + "\"><span style=\"font-size:" + ((int)Font.Size).ToString() + "pt\">";
            formatString += getComplexHTMLFormula();
            // Empty sup and sub tags are appended after the formula.
            formatString += "<sup> </sup><sub> </sub></span></font></html>"; //dummy html tags for the current version
            // Setting DocumentText reloads the whole page on every formula change.
            textBoxElement.DocumentText = formatString;
        }

        /// <summary>
        /// Receive the rich text format string of the chemical formula
        /// its expected that the rich text format interpretor will be HTML.
        /// </summary>
        /// <returns>HTML format string</returns>
        public string getComplexHTMLFormula()
        {

            StringBuilder sb = new StringBuilder();
            // Entries are grouped by SignCompare in descending order, then sorted by symbol and
            // mass number, so atoms that share a sign are listed together.
            List<IsotopeCount> counts = formula.IsotopeCountDic.Values
                   .OrderByDescending(x => x.SignCompare())
                   .ThenBy(x => x.PrimaryIsotopeAtomicSymbol)
                   .ThenBy(x => x.MassNumber).ToList<IsotopeCount>();

            string currSign = "";
            string lastSign = "";
            foreach (ProteomicsTools.Molecule.IsotopeCount count in counts)
            {

                string atomSymbol = count.PrimaryIsotopeAtomicSymbol;
                short massNumber = (short)count.MassNumber;
                // Rank 1 is treated as the default isotope, so only other isotopes get a
                // mass-number superscript.
                ChemicalElement chemElement = new ChemicalElement(atomSymbol, massNumber, count.NaturalIsotopeRank == 1);
                chemElement.Count = count.Count;
                
                // Zero counts are skipped, so an all-zero formula renders as an empty string.
                if (chemElement.Count != 0)
                {

                    // The first shown atom also gets a sign, e.g. " + C<sub>2</sub> - O".
                    currSign = chemElement.Count > 0 ? " + " : (chemElement.Count < 0? " - " : "");

                    // The sign is written only when it differs from the previous shown atom, so
                    // consecutive atoms with the same sign share one sign.
                    if(!currSign.Equals(lastSign))
                    sb.Append(currSign);

                    sb.Append(chemElement.getHTMLFormula());
                    lastSign = currSign;
                    
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// the inner panel state
        /// The visual control that represnets this element's formula text should be 
        /// accessed only via the chemical formula's set method
        /// </summary>
        public string DocumentText
        {
            get
            {
                return textBoxElement.DocumentText;
            }
            set
            {
                // Writing here bypasses the formula, so the displayed text and ChemicalFormula can
                // disagree.
                textBoxElement.DocumentText = value;
            }
        }

        /// <summary>
        /// Clearing the values of the underline data model.
        /// </summary>
        public void Clear()
        {
            // The field is replaced directly, not through the property, so formatText is not run.
            // The page is cleared explicitly instead.
            formula = new ChemicalFormula();
            textBoxElement.DocumentText = "<html></html>";
        }

    }
}
