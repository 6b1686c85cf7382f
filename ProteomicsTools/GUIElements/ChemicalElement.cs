using ProteomicsTools.Molecule;
using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ProteomicsTools.GUIElements
{
    /// <summary>
    /// This class represents a RadMenuButton draw a chemical element's name on the button.
    /// handles GUI representation as well as the underline data model of mass
    /// </summary>
    public class ChemicalElement : RadMenuItem, IComparable<ChemicalElement>
    {
        /// <summary>
        /// Symbol, mass number and the derived values are readonly. Only Count changes after
        /// construction.
        /// </summary>
        public readonly string Symbol; //the chemcial elements symbol.
        public readonly short MassNumber; //The isotope's mass number
        public readonly short AtomicNumber; 
        public readonly double Mass; //The mass of the chemical element
        public readonly string IsotopeSymbol;
        public readonly bool IsDefaultMass;
        public int Count;

        private RadLabelElement atomicNumberLine;
        private RadLabelElement massNumberLine;
        private RadLabelElement massLine;
        private RadLabelElement symbolTextBox;

        /// <summary>
        /// The main constructor of the chemical element 
        /// </summary>
        /// <param name="symbol"> The chemical element symbol</param>
        /// <param name="massNumber">The isotope's mass number</param>
        /// <param name="isDefault">Describes if this element's mass is the naturaly most abundant mass of the element</param>
        public ChemicalElement(string symbol, short massNumber, bool isDefault = true)
            : base()
        {
            Symbol = symbol;
            MassNumber = massNumber;
            // .Value throws if the symbol has no atomic number in Isotopes. Likewise, line 298
            // throws if that mass number has no isotopic mass.
            AtomicNumber = Isotopes.getInstance().getAtomicNumberByPrimaryIsotopeAtomicSymbol(symbol).Value;
            IsDefaultMass = isDefault;
            Mass = Isotopes.getInstance().getIsotopicMassByMassNumberAndPrimaryIsotopeAtomicSymbol(massNumber, symbol).Value;
            // The labels used here are expected to exist already, created through
            // CreateChildElements during base construction and not in this constructor.
            massNumberLine.Text = MassNumber.ToString();
            massLine.Text = getMassString();
            symbolTextBox.Text = symbol;
            atomicNumberLine.Text = AtomicNumber.ToString();
            // Default isotopes use the bare symbol. Others get the mass number as a prefix, e.g.
            // 13 and "C" give "13C".
            if(isDefault)
                IsotopeSymbol =  symbol;
            else
                IsotopeSymbol = massNumber.ToString() + symbol;
        }

        /// <summary>
        /// Create the visual child elements - initalizations of GUI elments
        /// </summary>
        protected override void CreateChildElements()
        {
             // The base children must exist before Children[2] is indexed below.
             base.CreateChildElements();

            #region GUI initialization
            atomicNumberLine = new RadLabelElement();
            atomicNumberLine.Font = new Font(atomicNumberLine.Font.FontFamily, 7);
            atomicNumberLine.ForeColor = Color.Gray;
            atomicNumberLine.TextAlignment = ContentAlignment.TopLeft;
            atomicNumberLine.NotifyParentOnMouseInput = true;
            atomicNumberLine.Location = new Point(0, 0);
            atomicNumberLine.AutoSize = false;
            atomicNumberLine.Size = new Size(20, 15);

            massNumberLine = new RadLabelElement();
            massNumberLine.Font = new Font(massNumberLine.Font.FontFamily, 7, FontStyle.Bold);
            massNumberLine.TextAlignment = ContentAlignment.TopRight;
            massNumberLine.NotifyParentOnMouseInput = true;
            massNumberLine.Location = new Point(0, 13);
            massNumberLine.AutoSize = false;
            massNumberLine.Size = new Size(23, 10);

            massLine = new RadLabelElement();
            massLine.Font = new Font(massLine.Font.FontFamily, 7);
            massLine.ForeColor = Color.Gray;
            massLine.TextAlignment = ContentAlignment.TopLeft;
            massLine.NotifyParentOnMouseInput = true;
            massLine.Location = new Point(0, 30);
            massLine.AutoSize = false;
            massLine.Size = new Size(40, 20);

            symbolTextBox = new RadLabelElement();
            symbolTextBox.TextAlignment = ContentAlignment.TopLeft;
            symbolTextBox.Font = new Font(symbolTextBox.Font.FontFamily, (float)symbolTextBox.Font.Size, FontStyle.Bold);
            symbolTextBox.NotifyParentOnMouseInput = true;
            symbolTextBox.Location = new Point(18, 17);
            symbolTextBox.AutoSize = false;
            symbolTextBox.Size = new Size(30, 15);

            // A fixed 55x55 tile, with AutoSize off, keeps every menu item the same size
            // regardless of label text.
            this.AutoSize = false;
            this.Size = new System.Drawing.Size(55, 55);
            this.Children[2].Children.Add(massNumberLine);
            this.Children[2].Children.Add(massLine);
            this.Children[2].Children.Add(symbolTextBox);
            this.Children[2].Children.Add(atomicNumberLine);

            #endregion
        }

        /// <summary>
        /// copy method
        /// </summary>
        /// <returns>Returns a copy of the chemcial element</returns>
        public ChemicalElement Copy()
        {
            // Count is not carried over, so the copy starts at zero.
            return new ChemicalElement(Symbol, MassNumber, IsDefaultMass);
        }

        /// <summary>
        /// This method format the double dalton mass parameter of this element to display
        /// an adequate amount of mass.
        /// </summary>
        /// <returns>String of dalton mass of this element</returns>
        public string getMassString()
        {
            // A zero or negative mass is shown as "-".
            if (Mass > 0)
            {
                // The string is cut to six characters so it fits the label. For example, 1.007825
                // gives "1.0078" and 55.934936 gives "55.934". The decimal separator follows the
                // current culture.
                string numString = Mass.ToString("0.0000");
                string resString = "";
                for (int i = 0; i < Math.Min(6, numString.Length); i++)
                {
                    resString += numString[i];
                }
                return resString;
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Get the count of chemical element of this instance, return empty string if it zero atomes at the moment.
        /// </summary>
        /// <returns>Returns its symbol and count i.e +H2 ( - N3)</returns>
        public string getFormula()
        {
            // The sign is taken from Count and the digits from its absolute value. For example,
            // Count -3 for 13C gives "-13C3". Zero gives "".
            if (Count != 0)
            {
                string sign = Count > 0 ? "+" : "-";
                string countString = Math.Abs(Count).ToString();
                return sign  + IsotopeSymbol + countString;
            }
            return "";

        }

        public string getHTMLFormula()
        {

            // The sign is not included here, because callers add it. For example, 13C with Count 2
            // gives "<sup> 13</sup>C<sub>2</sub>". A count of 1 or -1 gets no subscript.
            string res = IsDefaultMass ? "" : "<sup> " + MassNumber + "</sup>";
            res += Symbol;
            int absCount = Math.Abs(Count);
            if (absCount > 1)
            {
                res += "<sub>" + absCount.ToString() + "</sub>";
            }
            return res;
        }

        protected override System.Type ThemeEffectiveType
        {
            get
            {
                // Themes are resolved as for RadMenuItem, so this subclass takes the standard menu
                // item styling.
                return typeof(RadMenuItem);
            }
        }

        /// <summary>
        /// Sorting interface method.
        /// default rule is to sort by symbol, then by mass number.  
        /// </summary>
        /// <param name="b">Other instance of chemical element</param>
        /// <returns>The comparison result of symbol, or of mass number when symbols are equal</returns>
        public int CompareTo(ChemicalElement b)
        {
            // Symbols are compared with culture-sensitive string ordering, and ties are broken by
            // ascending mass number.
            int res = Symbol.CompareTo(b.Symbol);
            if (res == 0)
            {
                res = this.MassNumber.CompareTo(b.MassNumber);
            }
            return res;
        }
    }
}
