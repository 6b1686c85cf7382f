/*
 * Exercises the proteomics WinForms controls (periodic table panel, element tiles, formula view,
 * modification editor and label specifications) by placing them in shown forms and driving them as
 * a user would. The helpers read private fields by reflection, fire mouse handlers by name through
 * Call, and find tiles by walking the control tree. WhenOpen schedules work for a modal window
 * before the call that opens it, because that call does not return until the window closes. Each
 * test builds its own controls, and the file tests use their own temporary paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ProteomicsTools.GUIElements;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    [Collection("WinForms")]
    public class GuiElementsTests : WindowTests
    {
        /// <summary>Shows the control in a window and hands it back.</summary>
        private T Shown<T>(T control) where T : Control
        {
            Form form = Track(new Form() { Size = new Size(1100, 650) });
            form.Controls.Add(control);
            form.Show();
            // DoEvents lets the messages queued by Show be processed before the test reads the
            // control.
            Application.DoEvents();
            return control;
        }

        /// <summary>
        /// Reads a non-public instance field by name. A misspelled name makes GetField return null
        /// and the chain throw NullReferenceException, and a wrong T throws InvalidCastException.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Presses the main part of a split button, as a left click does.</summary>
        private static void Press(RadSplitButton button)
        {
            Call(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        }

        /// <summary>Picks an entry of a split button's drop-down.</summary>
        private static void Pick(RadItem item)
        {
            Call(item, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        }

        /// <summary>Acts on the modal window with the given title once it has opened.</summary>
        private static void WhenOpen(string title, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread's message loop, so it still fires while
            // a modal dialog's loop is running, checking every 50 ms.
            var timer = new System.Windows.Forms.Timer() { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
                if (form != null)
                {
                    // The timer is stopped and disposed before act runs, so act runs only once
                    // even if it opens another modal loop.
                    timer.Stop();
                    timer.Dispose();
                    act(form);
                }
            };
            timer.Start();
        }

        private static ChemicalElementSplitButton Tile(Control table, string symbol)
        {
            // A tile is identified by the Symbol of its first item. Single throws if no tile or
            // more than one tile matches.
            return All<ChemicalElementSplitButton>(table).Single(b => ((ChemicalElement)b.Items[0]).Symbol == symbol);
        }

        /// <summary>
        /// Depth-first: each match is yielded before its own descendants, matches nested inside
        /// matches are included, and the parent itself is not.
        /// </summary>
        private static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                {
                    yield return (T)c;
                }
                foreach (T inner in All<T>(c))
                {
                    yield return inner;
                }
            }
        }

        [Fact]
        public void PeriodicTableLaysOutAllElementsAndRaisesTheTilesIsotope()
        {
            var table = Shown(new PeriodicTablePanel());
            TableLayoutPanel grid = All<TableLayoutPanel>(table).Single();
            Assert.Equal(118, grid.Controls.Count);
            // Positions are zero-based (column, row), so He at column 17 of row 0 is the far right
            // of the first row.
            Assert.Equal(new TableLayoutPanelCellPosition(17, 0), grid.GetPositionFromControl(Tile(table, "He")));
            Assert.Equal(new TableLayoutPanelCellPosition(16, 9), grid.GetPositionFromControl(Tile(table, "Lr")));
            ChemicalElementSplitButton iron = Tile(table, "Fe");
            // xUnit's Subset checks that the tile's mass numbers all lie within {54, 56, 57, 58}.
            Assert.Subset(new HashSet<short>(iron.Items.Cast<ChemicalElement>().Select(e => e.MassNumber)), new HashSet<short> { 54, 56, 57, 58 });
            Assert.Equal(56, ((ChemicalElement)iron.DefaultItem).MassNumber);

            ChemicalElement selected = null;
            table.ElementSelected += (s, e) => selected = e;
            ChemicalElementSplitButton carbon = Tile(table, "C");
            // A press reports the tile's default isotope, 12C for carbon. After 13C is picked, the
            // next press reports 13.
            Press(carbon);
            Assert.Equal("C", selected.Symbol);
            Assert.Equal(12, selected.MassNumber);

            Pick(carbon.Items.Cast<ChemicalElement>().Single(e => e.MassNumber == 13));
            Press(carbon);
            Assert.Equal(13, selected.MassNumber);
        }

        [Fact]
        public void ElementTileShowsItsIsotopeAndTakesAPickedOneAsDefault()
        {
            var tile = Shown(new ChemicalElementSplitButton("N"));
            Assert.Equal("7", Field<RadLabelElement>(tile, "atomicNumberLine").Text);
            Assert.Equal("14", Field<RadLabelElement>(tile, "massNumberBox").Text);
            Assert.Equal("N", Field<RadLabelElement>(tile, "symbolTextBox").Text);
            // The mass line shows three decimals, as does "15.000" after the pick.
            Assert.Equal("14.003", Field<RadLabelElement>(tile, "massLine").Text);

            ChemicalElement heavy = tile.Items.Cast<ChemicalElement>().Single(e => e.MassNumber == 15);
            Pick(heavy);
            Assert.Same(heavy, tile.DefaultItem);
            Assert.Equal("15", Field<RadLabelElement>(tile, "massNumberBox").Text);
            Assert.Equal("15.000", Field<RadLabelElement>(tile, "massLine").Text);

            // Setting Count on the copy leaves the original's Count at 0. A negative count writes
            // a leading minus, then the mass number and the absolute count. The HTML form drops
            // the sign.
            ChemicalElement copy = heavy.Copy();
            copy.Count = -2;
            Assert.Equal("-15N2", copy.getFormula());
            Assert.Equal("<sup> 15</sup>N<sub>2</sub>", copy.getHTMLFormula());
            Assert.Equal(0, heavy.Count);
        }

        [Fact]
        public void FormulaViewRendersAChemicalFormula()
        {
            var view = Shown(new ChemicalFormulaTextBox());
            view.ChemicalFormula = new ProteomicsTools.Molecule.ChemicalFormula("+13C6+15N2-C6-N2");
            Assert.Equal(" + <sup> 13</sup>C<sub>6</sub><sup> 15</sup>N<sub>2</sub> - C<sub>6</sub>N<sub>2</sub>", view.getComplexHTMLFormula());
            // A null formula renders as an empty string rather than throwing.
            view.ChemicalFormula = null;
            Assert.Equal("", view.getComplexHTMLFormula());
        }

        [Fact]
        public void ModificationEditorBuildsALabelFromTilesAndThePeriodicTable()
        {
            var editor = new ModificationEditorPanel();
            var form = Track(new Form() { Size = new Size(400, 300) });
            form.Controls.Add(editor);
            form.Show();
            Application.DoEvents();

            // The index refers to the position of K in the panel's residue list.
            Field<RadDropDownList>(editor, "aaDropDownList").SelectedIndex = 8; // K
            var carbon = Field<ChemicalElementSplitButton>(editor, "C_Button");
            Pick(carbon.Items.Cast<ChemicalElement>().Single(e => e.MassNumber == 13));
            // Six presses after picking 13C give 13C6. The sign button then flips to "-", so the
            // following 12C press and the H press are subtracted.
            for (int i = 0; i < 6; i++)
            {
                Press(carbon);
            }
            Press(Field<RadSplitButton>(editor, "signButton"));
            Assert.Equal("-", Field<RadSplitButton>(editor, "signButton").Text);
            Pick(carbon.Items.Cast<ChemicalElement>().Single(e => e.MassNumber == 12));
            Press(carbon);
            Press(Field<ChemicalElementSplitButton>(editor, "H_Button"));
            RadDropDownList saved = Field<RadDropDownList>(editor, "savedModsDrowDownList");
            // Every count is written in the title, including 1.
            Assert.Equal("...K[+13C6-C1-H1]_", saved.Text);

            // the periodic-table link opens the table; a pressed tile adds its atom
            WhenOpen("Periodic Table of Elements", table =>
            {
                Press(Tile(table, "Fe"));
                table.Close();
            });
            Call(editor, "showPeriodicTableLink_Click", editor, EventArgs.Empty);
            // The sign is still "-", so Fe lands in the subtracted part. It is listed between C
            // and H, not in press order.
            Assert.Equal("...K[+13C6-C1-Fe1-H1]_", saved.Text);
            // The HTML form omits counts of 1 and the mass numbers of default isotopes.
            Assert.Equal(" + <sup> 13</sup>C<sub>6</sub> - CFeH", editor.getComplexHTMLFormula());
            Assert.Equal("+13C6-C1-Fe1-H1", editor.getLabelSpecification().Formula);
            // a saved formula with such atoms, and with an isotope only the table lists, reads back
            editor.ParseFormula("+13C6-C1-Fe1-H1+14C2");
            // 14C is parsed and kept in the added part after 13C6.
            Assert.Equal(" + <sup> 13</sup>C<sub>6</sub><sup> 14</sup>C<sub>2</sub> - CFeH", editor.getComplexHTMLFormula());

            editor.ClearSpecification();
            // Clearing returns to residue A with no formula.
            Assert.Equal("...A_", saved.Text);
        }

        [Fact]
        public void ModificationEditorWithoutCmidNotationTitlesTheNominalMassShift()
        {
            // With false, the title shows the nominal mass shift: 13·6 + 15·2 − 12·6 − 14·2 = 78 +
            // 30 − 72 − 28 = +8.
            var editor = Shown(new ModificationEditorPanel(false));
            editor.ParseFormula("+13C6+15N2-C6-N2");
            // The title changes only when a dropdown changes, not on ParseFormula.
            Field<RadDropDownList>(editor, "aaDropDownList").SelectedIndex = 8; // K, updates the title
            RadDropDownList saved = Field<RadDropDownList>(editor, "savedModsDrowDownList");
            Assert.Equal("...K[+8]_", saved.Text);
            editor.ParseFormula("-H2");
            Field<RadDropDownList>(editor, "typeDrowDownList").SelectedIndex = (int)LabelType.ALL;
            // With ALL the title drops the leading "..." and trailing "_", giving a shift of −2
            // for −H2.
            Assert.Equal("K[-2]", saved.Text);
            editor.ParseFormula("+15N-N-H");
            Field<RadDropDownList>(editor, "typeDrowDownList").SelectedIndex = (int)LabelType.NTERM;
            // 15 − 14 − 1 = 0, so no bracketed shift appears, and NTERM puts "_" before the
            // residue.
            Assert.Equal("_K...", saved.Text);
        }

        [Fact]
        public void ModificationEditorSavesListsSortsAndRemovesSpecifications()
        {
            // A unique directory keeps this test's saved files apart from other runs.
            string dir = Path.Combine(Path.GetTempPath(), "label-specs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            new ModificationEditorPanel.LabelSpecification("R", LabelType.CTERM, "+13C6+15N4", "Heavy R").Save(Path.Combine(dir, "Heavy R"));

            var editor = new ModificationEditorPanel();
            var form = Track(new Form() { Size = new Size(400, 300) });
            form.Controls.Add(editor);
            form.Show();
            // Setting the storage path loads the existing file, whose ID combines residue,
            // formula, "_" and the type in parentheses.
            editor.setStoragePath(dir);
            RadDropDownList saved = Field<RadDropDownList>(editor, "savedModsDrowDownList");
            var loaded = (ModificationEditorPanel.LabelSpecification)saved.Items.Single();
            Assert.Equal("R[+13C6+15N4]_ (C-Terminal)", loaded.ID);

            // choosing the saved entry loads it into the editor
            saved.SelectedIndex = 0;
            Assert.Equal("R", Field<RadDropDownList>(editor, "aaDropDownList").SelectedItem.Value);
            Assert.Equal(" + <sup> 13</sup>C<sub>6</sub><sup> 15</sup>N<sub>4</sub>", editor.getComplexHTMLFormula());

            editor.ParseFormula("+13C6");
            Field<RadDropDownList>(editor, "aaDropDownList").SelectedIndex = 0; // A, updates the title
            // getLabelSpecification also writes a file named after the title into the storage
            // directory.
            ModificationEditorPanel.LabelSpecification spec = editor.getLabelSpecification();
            Assert.Equal("+13C6", spec.Formula);
            Assert.True(File.Exists(Path.Combine(dir, "...A[+13C6]_")));
            // The entries are ordered so that "...A[+13C6]_" precedes "Heavy R".
            Assert.Equal(new[] { "...A[+13C6]_", "Heavy R" }, saved.Items.Select(i => i.Text));

            WhenOpen("Removing Item", box =>
            {
                // Setting DialogResult on a modal form closes it with Yes, confirming the removal.
                box.DialogResult = DialogResult.Yes;
            });
            // The item's link click removes the entry and deletes its file.
            Call(saved.Items.Last(), "OnLinkClick");
            Assert.Equal(new[] { "...A[+13C6]_" }, saved.Items.Select(i => i.Text));
            Assert.False(File.Exists(Path.Combine(dir, "Heavy R")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LabelSpecificationAppliesParsesAndSaves()
        {
            var cterm = new ModificationEditorPanel.LabelSpecification("K", LabelType.CTERM, "+13C6", "heavy K");
            // CTERM labels only the residue before the closing "_". ALL labels every K. NTERM
            // labels the leading "_", and applying it again to an already labelled sequence
            // changes nothing.
            Assert.Equal("_PEKPK[+13C6]_", cterm.Apply("_PEKPK_"));
            var all = new ModificationEditorPanel.LabelSpecification("K", LabelType.ALL, "+13C6", "all K");
            Assert.Equal("_PEK[+13C6]PK[+13C6]_", all.Apply("_PEKPK_"));
            var nterm = new ModificationEditorPanel.LabelSpecification("_", LabelType.NTERM, "+C2H2O", "acetyl");
            Assert.Equal("_[+C2H2O]PEPK_", nterm.Apply("_PEPK_"));
            Assert.Equal("_[+C2H2O]PEPK_", nterm.Apply("_[+C2H2O]PEPK_"));

            // The fields are name|type|residue|formula, and CTERM is written as 0.
            Assert.Equal("heavy K|0|K|+13C6", cterm.ToParsableString());
            string file = Path.Combine(Path.GetTempPath(), "label-spec.txt");
            cterm.Save(file);
            // Parsing the saved text yields the same ID and name, and Save records the path in
            // SaveDestination.
            var parsed = ModificationEditorPanel.LabelSpecification.Parse(File.ReadAllText(file));
            Assert.Equal(cterm.ID, parsed.ID);
            Assert.Equal("heavy K", parsed.name);
            Assert.Equal(file, cterm.SaveDestination);
        }
    }
}
