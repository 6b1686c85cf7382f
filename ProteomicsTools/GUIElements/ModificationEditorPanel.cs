using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GuiTemplates;
using System.IO;
using EnvironmentVariables;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ProteomicsTools.GUIElements
{
    public partial class ModificationEditorPanel : UserControl
    {
        /// <summary>
        /// Compares two ChemicalElements
        /// The result of the comparison is as follows:
        ///     - Chemicals with non-negative Count will be prefered to any other ChemicalElement with Count < 0
        ///     - If there exists no preference based on the above, the default ordering of the ChemicalElements decides
        /// </summary>
        public class ChemicalFormularComparer : IComparer<ChemicalElement>
        {
            public int Compare(ChemicalElement a, ChemicalElement b)
            {
                // Negative counts map to 1 and the rest to 0, so removed elements always sort
                // after added ones. For example, C with Count 2 precedes H with Count -1 whatever
                // their default order.
                int u = a.Count < 0 ? 1 : 0;
                int v = b.Count < 0 ? 1 : 0;
                int r = u.CompareTo(v);
                if (r == 0)
                    r = a.CompareTo(b);
                return r;
            }
        }

        /// <summary>
        /// Comparer to compare LabelSpecifications.
        /// If the Id of two LabelSpecification are equal, they are defacto equal
        /// </summary>
        public class LabelSpecificationComparer : IEqualityComparer<RadListDataItem>
        {
            /// <summary>
            /// Two specifications with the same ID count as equal even under different names.
            /// GetHashCode hashes the same ID, so hashing agrees with this.
            /// </summary>
            public bool Equals(RadListDataItem a, RadListDataItem b)
            {
                if (a is LabelSpecification && b is LabelSpecification)
                    return ((LabelSpecification)a).ID.Equals(((LabelSpecification)b).ID);
                else
                    return a.Equals(b);
            }

            public int GetHashCode(RadListDataItem a)
            {
                if (a is LabelSpecification)
                    return ((LabelSpecification)a).ID.GetHashCode();

                return a.GetHashCode();
            }
        }
        /// <summary>
        /// the LabelSpecification represents a modification, storing its name, amino acid, label type.
        /// It displays its name and also supports a remove link label
        /// </summary>
        public class LabelSpecification : ListDataItemWithLinkLabel
        {
            /// <summary>
            /// the Destination on the filesytem, where the chemical formula is encoded 
            /// </summary>
            public string SaveDestination { get; set; }
            /// <summary>
            /// the amino acid of this LabelSpecification
            /// </summary>
            public readonly string AminoAcid;
            /// <summary>
            /// the LabelType of this LabelSpecification
            /// </summary>
            public readonly LabelType LabelType;
            /// <summary>
            /// formula of this LabelSpecifictaion
            /// </summary>
            public readonly string Formula;
            /// <summary>
            /// the name of this LabelSpecification
            /// </summary>
            public readonly string name;
            /// <summary>
            /// the ID of this LabelSpecification
            /// </summary>
            public readonly string ID;
            public LabelSpecification(string aa, LabelType type, string formula, string name)
            {
                this.AminoAcid = aa.Trim();
                this.LabelType = type;
                this.Formula = formula.Trim();
                this.name = name.Trim();

                // The ID ignores the name. Residue K with formula f gives "K[f]_ (...)" for
                // C-terminal, "_K[f] (...)" for N-terminal and "K[f] (...)" for All, with the
                // type's display name in the parentheses.
                string idCandidate = AminoAcid;
                if (!String.IsNullOrEmpty(Formula))
                    idCandidate += "[" + Formula + "]";

                if (type == LabelType.CTERM)
                    idCandidate += "_";
                if (type == LabelType.NTERM)
                    idCandidate = "_" + idCandidate;

                ID = idCandidate + " (" + type.GetDisplayName() + ")";
                Text = name;
            }

            /// <summary>
            /// returns the name
            /// </summary>
            /// <returns></returns>
            public override string getFirstLine()
            {
                return name;
            }
            /// <summary>
            /// returns "Remove"
            /// </summary>
            /// <returns></returns>
            public override string getLinkText()
            {
                return "Remove";
            }
            /// <summary>
            /// returns an underlined font
            /// </summary>
            /// <returns></returns>
            public override Font getLinkFont()
            {
                return new Font(this.Font, FontStyle.Underline);
            }
            /// <summary>
            /// returns a kind of a blue
            /// </summary>
            /// <returns></returns>
            public override Color getLinkColor()
            {
                return TemplateColors.TELVOTRO_BLUE;
            }
            /// <summary>
            /// applies this LabelSpecification to a simple chemical modification string
            /// </summary>
            /// <param name="cmid">the simple chemical modification string</param>
            /// <returns></returns>
            public string Apply(string cmid)
            {
                string tmp = cmid;
                // For a residue, every plain occurrence of the token is replaced. With K, formula
                // f and C-terminal type, "_PEPK_" becomes "_PEPK[f]_", and a K elsewhere stays
                // untouched because only "K_" is searched. With All, every "K" is replaced.
                if (!AminoAcid.Equals("_"))
                {
                    string tmp1 = AminoAcid;
                    string tmp2 = AminoAcid;
                    if (!String.IsNullOrEmpty(Formula))
                        tmp2 += "[" + Formula + "]";
                    if (LabelType == LabelType.CTERM)
                    {
                        tmp1 = tmp1 + "_";
                        tmp2 = tmp2 + "_";
                    }
                    if (LabelType == LabelType.NTERM)
                    {
                        tmp1 = "_" + tmp1;
                        tmp2 = "_" + tmp2;
                    }
                    tmp = tmp.Replace(tmp1, tmp2);
                }
                else
                {
                    // A string already ending in "]" carries a C-terminal modification and is left
                    // as it is.
                    if (LabelType == LabelType.CTERM || LabelType == LabelType.ALL)
                        if (!tmp.EndsWith("]"))
                            tmp += "[" + Formula + "]";
                    if (LabelType == LabelType.NTERM || LabelType == LabelType.ALL)
                        if (!tmp[1].Equals('['))
                        {
                            tmp = tmp.Substring(1, tmp.Length - 1);
                            tmp = "_[" + Formula + "]" + tmp;
                        }
                }
                return tmp;
            }
            /// <summary>
            /// creates a parsable string encoding this LabelSpecification
            /// </summary>
            /// <returns></returns>
            public string ToParsableString()
            {
                // The type is stored as its integer value, so renumbering LabelType changes how
                // existing files load.
                return name + "|" + (int)LabelType + "|" + AminoAcid + "|" + Formula;
            }
            /// <summary>
            /// creates a LabelSpecification from a given ToParsableString()-created string
            /// </summary>
            /// <param name="s">the parsable string</param>
            /// <returns></returns>
            public static LabelSpecification Parse(String s)
            {
                string[] x = s.Split('|');
                // Field order is name, type, amino acid, formula, matching ToParsableString. The
                // newline that Save writes ends up in the formula field and is removed by the
                // constructor's Trim. A name containing '|' would shift the fields.
                return new LabelSpecification(x[2], (LabelType)int.Parse(x[1]), x[3], x[0]);
            }
            /// <summary>
            /// Saves this LabelSpecification as a parsable string in file
            /// </summary>
            /// <param name="dest">the destination of the file</param>
            public void Save(string dest)
            {
                StreamWriter writer = new StreamWriter(dest);
                writer.WriteLine(ToParsableString());
                writer.Close();
                this.SaveDestination = dest;
            }
        }

        private string storageDir;
        /// <summary>
        /// Each element maps to itself, so an equal copy can find the stored instance and change
        /// its Count in place. This holds only while ChemicalElement ordering ignores Count, since
        /// the key is changed after insertion.
        /// </summary>
        SortedDictionary<ChemicalElement, ChemicalElement> formular = new SortedDictionary<ChemicalElement, ChemicalElement>();
        bool UseCMIDNotation = true;
        int lastSelectedIndex = -1;

        public ModificationEditorPanel(bool useCMIDNotation = true)
        {
            InitializeComponent();
            UseCMIDNotation = useCMIDNotation;
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("A - Alanine", "A"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("C - Cysteine", "C"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("D - Aspartic acid", "D"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("E - Glutamic acid", "E"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("F - Phenylalanine", "F"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("G - Glycine", "G"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("H - Histidine", "H"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("I - Isoleucine", "I"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("K - Lysine", "K"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("L - Leucine", "L"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("M - Methionine", "M"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("N - Asparagine", "N"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("P - Proline", "P"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("Q - Glutamine", "Q"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("R - Arginine", "R"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("S - Serine", "S"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("T - Threonine", "T"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("V - Valine", "V"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("W - Tryptophan", "W"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("Y - Tyrosine", "Y"));
            aaDropDownList.Items.Add(new Telerik.WinControls.UI.RadListDataItem("_ - Terminal", "_"));
            aaDropDownList.SelectedIndex = 0;
            signButton.DropDownButtonElement.ActionButton.MouseDown += new MouseEventHandler(signActionButton_MouseDown);
            // Attached only after the amino-acid list has its selection. updateTitle dereferences
            // the selected item of both lists, and the type list is still empty at this point.
            aaDropDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(drowDownList_SelectedIndexChanged);
            typeDrowDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(drowDownList_SelectedIndexChanged);
            savedModsDrowDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(savedModsDrowDownList_SelectedIndexChanged);
            // Keep this order in step with the LabelType integer values, because loading a saved
            // modification selects the type by casting the enum to an index.
            typeDrowDownList.Items.Add(new RadListDataItem(LabelType.CTERM.GetDisplayName(), LabelType.CTERM));
            typeDrowDownList.Items.Add(new RadListDataItem(LabelType.NTERM.GetDisplayName(), LabelType.NTERM));
            typeDrowDownList.Items.Add(new RadListDataItem(LabelType.ALL.GetDisplayName(), LabelType.ALL));
            typeDrowDownList.SelectedIndex = 0;
            H_Button.DropDownButtonElement.ActionButton.MouseDown += new MouseEventHandler(splitButton_MouseDown);
            O_Button.DropDownButtonElement.ActionButton.MouseDown += new MouseEventHandler(splitButton_MouseDown);
            N_Button.DropDownButtonElement.ActionButton.MouseDown += new MouseEventHandler(splitButton_MouseDown);
            S_Button.DropDownButtonElement.ActionButton.MouseDown += new MouseEventHandler(splitButton_MouseDown);
            C_Button.DropDownButtonElement.ActionButton.MouseDown += new MouseEventHandler(splitButton_MouseDown);
            ChemicalElementSplitButton.initElementButtionGUI(signButton);
            // Items[0] is "+".
            signButton.DefaultItem = signButton.Items[0];
            RadDropDownListExtensions.FixMultipleMonitorsIssue(aaDropDownList);
            RadDropDownListExtensions.FixMultipleMonitorsIssue(savedModsDrowDownList);
            RadDropDownListExtensions.FixMultipleMonitorsIssue(typeDrowDownList);
            savedModsDrowDownList.CreatingVisualListItem += new Telerik.WinControls.UI.CreatingVisualListItemEventHandler(savedModsDrowDownList_CreatingVisualListItem);
            showPeriodicTableLink.Click += new EventHandler(showPeriodicTableLink_Click);
            ClearSpecification();
            updateTitle();
        }
        /// <summary>
        /// sets the CreatingVisualListItem-EventHandler, so that every ListVisualItem is a instance of ListVisualItemWithLinkLabelRight
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void savedModsDrowDownList_CreatingVisualListItem(object sender, Telerik.WinControls.UI.CreatingVisualListItemEventArgs args)
        {
            // Gives each row the link label used for "Remove".
            args.VisualItem = new ListVisualItemWithLinkLabelRight();
        }

        void showPeriodicTableLink_Click(object sender, EventArgs e)
        {
            // Modal dialog. ShowDialog does not dispose the form, so the handler is removed and
            // the form disposed after it closes. FindForm needs the panel to sit inside a form.
            Form form = new Form();
            form.Size = new System.Drawing.Size(1030, 600);
            PeriodicTablePanel tablePanel = new PeriodicTablePanel();
            form.Icon = FindForm().Icon;
            form.Text = "Periodic Table of Elements";
            form.AutoScroll = true;

            tablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            form.Controls.Add(tablePanel);

            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            tablePanel.ElementSelected += new ElementSelectedEventHandler(periodicTable_ElementSelected);
            form.ShowDialog();
            tablePanel.ElementSelected -= new ElementSelectedEventHandler(periodicTable_ElementSelected);
            form.Dispose();
        }

        void periodicTable_ElementSelected(object sender, ChemicalElement element)
        {
            // Each pick adds one atom with the sign currently shown on signButton.
            addToFormula(element, signButton.Text);
            updateFormular();
            updateTitle();
        }

        void signActionButton_MouseDown(object sender, MouseEventArgs e)
        {
            // Clicking the action part toggles between "+" (Items[0]) and "-" (Items[1]).
            if (signButton.DefaultItem == signButton.Items[0])
            {
                signButton.DefaultItem = signButton.Items[1];
            }
            else
            {
                signButton.DefaultItem = signButton.Items[0];
            }
            signButton.Text = signButton.DefaultItem.Text;
        }
        void drowDownList_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            updateTitle();
        }
        /// <summary>
        /// when a different ListDataItem is selected, the SelectedIndexChanged-Evnthandler of the amino acid and label type dropdownlist is unregistered,
        /// the new selected LabelSpecification is set, and the EventHandler is reregistered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void savedModsDrowDownList_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            // Skips a null or non-specification selection, and the index that was already loaded.
            if (savedModsDrowDownList.SelectedItem != null && savedModsDrowDownList.SelectedItem is LabelSpecification && savedModsDrowDownList.SelectedIndex != lastSelectedIndex)
            {
                lastSelectedIndex = savedModsDrowDownList.SelectedIndex;
                LabelSpecification ls = (LabelSpecification)savedModsDrowDownList.SelectedItem;
                // Both handlers are detached while the saved values are applied. Otherwise
                // updateTitle would rewrite savedModsDrowDownList.Text and replace the selected
                // modification's name with a generated label.
                this.aaDropDownList.SelectedIndexChanged -= new Telerik.WinControls.UI.Data.PositionChangedEventHandler(drowDownList_SelectedIndexChanged);
                this.typeDrowDownList.SelectedIndexChanged -= new Telerik.WinControls.UI.Data.PositionChangedEventHandler(drowDownList_SelectedIndexChanged);
                setAA(ls.AminoAcid);
                // The type list was filled C-terminal, N-terminal, All in the constructor, so this
                // index equals the enum value only while that order matches the LabelType
                // numbering.
                typeDrowDownList.SelectedIndex = (int)ls.LabelType;
                ParseFormula(ls.Formula);
                aaDropDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(drowDownList_SelectedIndexChanged);
                typeDrowDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(drowDownList_SelectedIndexChanged);
            }
        }
        /// <summary>
        /// sets the aa in this amio acid dropdownlist to the one passed in teh argument
        /// </summary>
        /// <param name="aa"></param>
        private void setAA(string aa)
        {
            // Items are matched by Value, the one-letter code, and the first match wins.
            int i = 0;
            foreach (RadListDataItem item in this.aaDropDownList.Items)
            {
                if (item.Value != null && item.Value.Equals(aa))
                    break;
                i++;
            }
            this.aaDropDownList.SelectedIndex = i;
        }
        /// <summary>
        /// adds chemicalElement or increases its mass counter, if it exitst, or creates a copy of it and adds it. Also multiplies the mass by -1 if sign=="-"
        /// </summary>
        /// <param name="chemicalElement"></param>
        /// <param name="sign"></param>
        private void addToFormula(ChemicalElement chemicalElement, string sign)
        {
            // Work on a copy so the button or periodic-table element passed in never has its Count
            // changed. Only the first copy of an element is stored; later copies serve just as
            // lookup keys.
            chemicalElement = chemicalElement.Copy();

            if (!formular.ContainsKey(chemicalElement))
                formular[chemicalElement] = chemicalElement;

            // Any sign other than "+" subtracts. Counts can reach zero, and such elements stay in
            // the dictionary.
            int tmp = (sign.Equals("+")) ? 1 : -1;
            formular[chemicalElement].Count += tmp;
        }
        /// <summary>
        /// adds a element with a given sign
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="element"></param>
        /// <param name="isotope"></param>
        /// <param name="abundance"></param>
        private void addToFormula(string sign, string element, int isotope, int abundance)
        {
            // No digits after the symbol means one atom.
            abundance = abundance != 0 ? abundance : 1;
            RadSplitButton b = null;
            if (element.Equals("H"))
                b = H_Button;
            else if (element.Equals("C"))
                b = C_Button;
            else if (element.Equals("N"))
                b = N_Button;
            else if (element.Equals("O"))
                b = O_Button;
            else if (element.Equals("S"))
                b = S_Button;
            // Isotope 13 and element C look up "13C"; isotope 0 looks up the plain symbol.
            string isotopesymbol = (isotope > 0 ? isotope.ToString() : "") + element;
            // Any other element, or an isotope that the five buttons do not list, was picked from
            // the periodic table, whose button for the element lists all its isotopes.
            if (b == null || !b.Items.OfType<ChemicalElement>().Any(x => x.IsotopeSymbol.Equals(isotopesymbol)))
                b = new ChemicalElementSplitButton(element, false);
            if (b != null)
            {
                ChemicalElement ec = null;
                foreach (var child in b.Items)
                    if (child is ChemicalElement && ((ChemicalElement)child).IsotopeSymbol.Equals(isotopesymbol))
                    {
                        ec = (ChemicalElement)child;
                        break;
                    }
                for (int i = 0; i < abundance; i++)
                    addToFormula(ec, sign);
            }
        }
        /// <summary>
        /// returns a LabelSpecification which represents the actual specification of this ModificationSpecificationEditor
        /// </summary>
        /// <returns></returns>
        public LabelSpecification getLabelSpecification()
        {
            LabelSpecification ls = new LabelSpecification(aaDropDownList.SelectedItem.Value.ToString(), (LabelType)typeDrowDownList.SelectedItem.Value, getSimpleFormula(), savedModsDrowDownList.Text);
            if (storageDir != null && Directory.Exists(storageDir))
            {
                // A separate instance goes into the list and carries the remove handler and
                // SaveDestination; the returned one has neither.
                LabelSpecification ls2 = new LabelSpecification(aaDropDownList.SelectedItem.Value.ToString(), (LabelType)typeDrowDownList.SelectedItem.Value, getSimpleFormula(), savedModsDrowDownList.Text);
                // The file name is the text of the saved-modifications box, either the label from
                // updateTitle or what the user typed. Save overwrites a file of that name.
                string path = storageDir + "/" + savedModsDrowDownList.Text;
                ls2.Save(path);
                ls2.Text = ls2.name;
                // Comparison is by ID, so an entry with the same residue, formula and type is not
                // added again. Its file has already been written above.
                if (!savedModsDrowDownList.Items.Contains(ls2, new LabelSpecificationComparer()))
                {
                    ls2.LinkClick += new EventHandler(LabelSpecification_RemoveLinkClick);
                    ls2.SaveDestination = path;
                    savedModsDrowDownList.Items.Add(ls2);
                    // Re-adding the items in name order sorts the list; OrderBy alone leaves it as it is.
                    foreach (RadListDataItem item in savedModsDrowDownList.Items.OrderBy(x => x.Text).ToList())
                    {
                        savedModsDrowDownList.Items.Remove(item);
                        savedModsDrowDownList.Items.Add(item);
                    }
                    savedModsDrowDownList.SelectedItem = ls2;
                }

            }
            return ls;
        }
        /// <summary>
        /// is executed when the Remove-LinkLabel is clciked: asks the user for confirmation and remove the respectinve item from the array as well as tge file from the file system.
        /// </summary>
        /// <param name="sender">a LabelSpecification</param>
        /// <param name="e"></param>
        void LabelSpecification_RemoveLinkClick(object sender, EventArgs e)
        {
            if (sender != null && sender is LabelSpecification &&
                RadMessageBox.Show(this, "Do you really want to remove this Item?", "Removing Item", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                
                // The entry leaves the list even when it has no file.
                savedModsDrowDownList.Items.Remove((LabelSpecification)sender);
                if (((LabelSpecification)sender).SaveDestination != null && File.Exists(((LabelSpecification)sender).SaveDestination))
                    File.Delete(((LabelSpecification)sender).SaveDestination);
            }
        }
        /// <summary>
        /// sets the storage path
        /// </summary>
        /// <param name="path"></param>
        public void setStoragePath(string path)
        {
            // A nonexistent path is ignored and the earlier directory stays. Every file in the
            // directory must hold one ToParsableString line. Each call appends the loaded items
            // without checking for duplicates.
            if (Directory.Exists(path))
            {
                storageDir = path;
                foreach (string p in Directory.GetFiles(storageDir))
                {
                    StreamReader reader = new StreamReader(p);
                    LabelSpecification ls = LabelSpecification.Parse(reader.ReadToEnd());
                    if (ls != null)
                    {
                        ls.SaveDestination = p;
                        ls.LinkClick += new EventHandler(LabelSpecification_RemoveLinkClick);
                        ls.Text = ls.name;
                        savedModsDrowDownList.Items.Add(ls);
                    }
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// clears the complete specification
        /// </summary>
        public void ClearSpecification()
        {
            // The type selection is kept.
            aaDropDownList.SelectedIndex = 0;
            formular.Clear();
            formulaTextBox.DocumentText = "<html></html>";
            updateTitle();
        }
        /// <summary>
        /// calculates the mass difference
        /// </summary>
        /// <returns></returns>
        private int getMassDifference()
        {
            // Integer sum of MassNumber times Count. MassNumber 12 with Count 2 and MassNumber 1
            // with Count -1 give 23.
            int result = 0;
            foreach (ChemicalElement element in formular.Values.ToList())
            {
                result += element.MassNumber * element.Count;
            }
            return result;
        }
        /// <summary>
        /// returns a String containing the sign and the mass difference
        /// </summary>
        /// <returns></returns>
        private string getMassDiffString()
        {
            string result = "";
            int d = getMassDifference();
            // Zero gives an empty string, so no bracket is shown. Negative values already carry
            // their "-".
            if (d > 0)
                result += "+" + d.ToString();
            else if (d < 0)
                result += d.ToString();
            return result;
        }
        /// <summary>
        /// returns a simple formula describing the modification by adding its respective atomical components + "-" something
        /// </summary>
        /// <returns></returns>
        private string getSimpleFormula()
        {
            StringBuilder result = new StringBuilder();
            List<ChemicalElement> l = formular.Values.ToList();
            l.Sort(new ChemicalFormularComparer());
            foreach (ChemicalElement element in l)
                result.Append(element.getFormula());
            return result.ToString();
        }
        /// <summary>
        /// returns a prettier formula describing the modification by adding its respective atomical components + "-" something
        /// </summary>
        /// <returns></returns>
        public string getComplexHTMLFormula()
        {
            StringBuilder result = new StringBuilder();
            List<ChemicalElement> l = formular.Values.ToList();
            l.Sort(new ChemicalFormularComparer());
            string oldSing = "", sign = "";
            foreach (ChemicalElement element in l)
            {
                // Zero counts are left out, and a sign is written only when it changes. With
                // negatives sorted last, this yields at most one " + " group followed by one " - "
                // group.
                if (element.Count != 0)
                {
                    sign = (element.Count > 0) ? " + " : (element.Count < 0) ? " - " : "";
                    if (!sign.Equals(oldSing))
                        result.Append(sign);
                    result.Append(element.getHTMLFormula());
                    oldSing = sign;
                }
            }
            return result.ToString();
        }
        /// <summary>
        /// parses a formual and sets the respecive element and isotope counter for its atoms
        /// </summary>
        /// <param name="formula"></param>
        public void ParseFormula(string formula)
        {
            formular.Clear();
            formulaTextBox.DocumentText = "";
            formula = formula.Trim();
            string sign = null;
            string element = null;
            int isotope = 0;
            int abundance = 0;
            int t;
            // Each term is a sign, optional isotope digits, an element symbol (an upper-case letter
            // and any lower-case ones) and optional count digits. A term is flushed when the next
            // sign or the end is reached, so "+13C6-H2" adds six 13C with "+" and two H with "-".
            // A formula without any sign adds nothing.
            for (int i = 0; i < formula.Length; i++)
            {
                if (formula[i] == '+' || formula[i] == '-')
                {
                    if (sign != null)
                    {
                        addToFormula(sign, element, isotope, abundance);
                        abundance = 0;
                        isotope = 0;
                        element = null;
                    }
                    sign = formula[i] + "";
                }
                else if (int.TryParse(formula[i] + "", out t) && element == null)
                    isotope = isotope * 10 + t;
                else if (int.TryParse(formula[i] + "", out t) && element != null)
                    abundance = abundance * 10 + t;
                else if (char.IsLower(formula[i]) && element != null)
                    element += formula[i];
                else
                    element = formula[i] + "";
            }
            if (sign != null)
                addToFormula(sign, element, isotope, abundance);

            // Only the formula view is refreshed; the title and name text stay as they are.
            updateFormular();
        }
        /// <summary>
        /// updates the formula TextBox by assembling an html page containing the formula with super script
        /// </summary>
        private void updateFormular()
        {
            string s = "<html><font face=\"" + this.Font.Name + "\"><span style=\"font-size:" + ((int)this.Font.Size) + "pt\">";
            s += getComplexHTMLFormula();
            s += "<sup> </sup><sub> </sub></span></font></html>";

            formulaTextBox.DocumentText = s;
        }
        /// <summary>
        /// updates the title showing the mass shift
        /// </summary>
        private void updateTitle()
        {

            // Both dropdown lists need a selected item here.
            string tmp = (aaDropDownList.SelectedItem.Value).ToString();
            string savedModsDrowDownListResult = tmp;
            if (UseCMIDNotation)
            {
                string x = getSimpleFormula();
                if (!String.IsNullOrEmpty(x))
                    savedModsDrowDownListResult += "[" + x + "]";
            }
            else
            {if (getMassDifference() != 0)
            {
                savedModsDrowDownListResult += "[" + getMassDiffString() + "]";
            } 
            }
            // A terminal residue "_" gets no second underscore. C-terminal K with formula f shows
            // "...K[f]_", N-terminal shows "_K[f]...", All shows "K[f]", and C-terminal "_" shows
            // "..._[f]".
            string s = tmp.Equals("_") ? "" : "_";
            if ((LabelType)typeDrowDownList.SelectedItem.Value == LabelType.CTERM)
                savedModsDrowDownListResult = "..." + savedModsDrowDownListResult + s;
            else if ((LabelType)typeDrowDownList.SelectedItem.Value == LabelType.NTERM)
                savedModsDrowDownListResult = s + savedModsDrowDownListResult + "...";
            // getLabelSpecification later uses this text as the name and file name of the
            // specification.
            savedModsDrowDownList.Text = savedModsDrowDownListResult;
        }
    }
}
