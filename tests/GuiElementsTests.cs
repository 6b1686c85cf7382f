using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GuiTemplates;
using ProteomicsTools.GUIElements;
using ProteomicsTools.Molecule;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Xunit;
using LabelSpecification = ProteomicsTools.GUIElements.ModificationEditorPanel.LabelSpecification;

namespace Tests
{
    public class GuiElementsTests
    {
        /// <summary>Presses the main part of a split button with the left mouse button.</summary>
        private static void Press(RadSplitButton button)
        {
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { e });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { e });
        }

        /// <summary>Picks the isotope of the given mass number from a tile's drop-down.</summary>
        private static void Pick(ChemicalElementSplitButton tile, short massNumber)
        {
            ChemicalElement item = tile.Items.OfType<ChemicalElement>().Single(x => x.MassNumber == massNumber);
            typeof(RadElement).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(item, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs act on the dialog with the given caption as soon as it is shown.</summary>
        private static void WhenShown(string caption, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption && f.Visible);
                if (dialog != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    act(dialog);
                }
            };
            timer.Start();
        }

        private static ChemicalElementSplitButton Tile(PeriodicTablePanel table, int period, int group)
        {
            return (ChemicalElementSplitButton)((TableLayoutPanel)table.Controls[0]).GetControlFromPosition(group - 1, period - 1);
        }

        private static string Title(ModificationEditorPanel editor)
        {
            return Field<RadDropDownList>(editor, "savedModsDrowDownList").Text;
        }

        [Fact]
        public void PeriodicTableLaysOutAllElementsAndAPressedTileRaisesItsCurrentIsotope()
        {
            using (Form form = new Form())
            {
                PeriodicTablePanel table = new PeriodicTablePanel();
                form.Controls.Add(table);
                form.Show();
                Assert.Equal(118, ((TableLayoutPanel)table.Controls[0]).Controls.Count);
                Assert.Equal("Uuo", ((ChemicalElement)Tile(table, 7, 18).DefaultItem).Symbol);
                Assert.Equal("Lr", ((ChemicalElement)Tile(table, 10, 17).DefaultItem).Symbol);
                Assert.Null(Tile(table, 6, 3));
                // An element with no natural isotope is shown with its standard isotope, disabled.
                Assert.False(Tile(table, 5, 7).Enabled);
                Assert.Equal(98, ((ChemicalElement)Tile(table, 5, 7).DefaultItem).MassNumber);

                List<ChemicalElement> selected = new List<ChemicalElement>();
                table.ElementSelected += (s, e) => selected.Add(e);
                ChemicalElementSplitButton carbon = Tile(table, 2, 14);
                Press(carbon);
                Pick(carbon, 13);
                Press(carbon);
                Assert.Equal(new[] { "C", "13C" }, selected.Select(x => x.IsotopeSymbol));
                Assert.Same(carbon.DefaultItem, selected[1]);
            }
        }

        [Fact]
        public void ElementTileTakesThePickedIsotopeAsDefaultAndFormatsIt()
        {
            using (Form form = new Form())
            {
                ChemicalElementSplitButton sulfur = new ChemicalElementSplitButton("S");
                form.Controls.Add(sulfur);
                form.Show();
                ChemicalElement standard = (ChemicalElement)sulfur.DefaultItem;
                Assert.Equal("S", standard.IsotopeSymbol);
                Assert.Equal(16, standard.AtomicNumber);
                Assert.Equal("31.972", standard.getMassString());

                Pick(sulfur, 34);
                ChemicalElement heavy = (ChemicalElement)sulfur.DefaultItem;
                Assert.Equal("34S", heavy.IsotopeSymbol);
                Assert.Equal("", heavy.getFormula());

                ChemicalElement copy = heavy.Copy();
                copy.Count = -2;
                Assert.Equal(0, heavy.Count);
                Assert.Equal("-34S2", copy.getFormula());
                Assert.Equal("<sup> 34</sup>S<sub>2</sub>", copy.getHTMLFormula());
                copy.Count = 1;
                Assert.Equal("<sup> 34</sup>S", copy.getHTMLFormula());
            }
        }

        [Fact]
        public void ChemicalFormulaViewRendersTheFormulaGroupedBySign()
        {
            using (Form form = new Form())
            {
                ChemicalFormulaTextBox view = new ChemicalFormulaTextBox();
                form.Controls.Add(view);
                form.Show();
                view.ChemicalFormula = new ChemicalFormula("+H2+13C6-C6-O");
                Assert.Equal(" + <sup> 13</sup>C<sub>6</sub>H<sub>2</sub> - C<sub>6</sub>O", view.getComplexHTMLFormula());
                view.ChemicalFormula = new ChemicalFormula("+N+C2-C2");
                Assert.Equal(" + N", view.getComplexHTMLFormula());
                view.ChemicalFormula = null;
                Assert.Empty(view.ChemicalFormula.IsotopeCountDic);
                Assert.Equal("", view.getComplexHTMLFormula());
            }
        }

        [Fact]
        public void ModificationEditorBuildsFormulaAndTitleFromTilesSignAndPeriodicTable()
        {
            using (Form form = new Form())
            {
                ModificationEditorPanel editor = new ModificationEditorPanel();
                form.Controls.Add(editor);
                form.Show();
                Field<RadDropDownList>(editor, "aaDropDownList").SelectedValue = "K";
                ChemicalElementSplitButton carbon = Field<ChemicalElementSplitButton>(editor, "C_Button");
                Pick(carbon, 13);
                for (int i = 0; i < 6; i++)
                {
                    Press(carbon);
                }
                Assert.Equal("...K[+13C6]_", Title(editor));

                WhenShown("Periodic Table of Elements", dialog =>
                {
                    Press(Tile(dialog.Controls.OfType<PeriodicTablePanel>().Single(), 4, 8));
                    dialog.Close();
                });
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Field<LinkLabelTemplate>(editor, "showPeriodicTableLink"), new object[] { EventArgs.Empty });

                Press(Field<RadSplitButton>(editor, "signButton"));
                Pick(carbon, 12);
                for (int i = 0; i < 6; i++)
                {
                    Press(carbon);
                }
                Assert.Equal("...K[+13C6+Fe1-C6]_", Title(editor));
                Assert.Equal(" + <sup> 13</sup>C<sub>6</sub>Fe - C<sub>6</sub>", editor.getComplexHTMLFormula());

                Field<RadDropDownList>(editor, "typeDrowDownList").SelectedIndex = (int)LabelType.NTERM;
                Assert.Equal("_K[+13C6+Fe1-C6]...", Title(editor));

                editor.ClearSpecification();
                Assert.Equal("", editor.getComplexHTMLFormula());
                Assert.Equal("_A...", Title(editor));

                // A reloaded formula keeps only H, C, N, O and S.
                editor.ParseFormula("+13C6+15N2-Fe");
                Assert.Equal(" + <sup> 13</sup>C<sub>6</sub><sup> 15</sup>N<sub>2</sub>", editor.getComplexHTMLFormula());
            }
        }

        [Fact]
        public void ModificationEditorWithoutCmidNotationTitlesTheNominalMassShift()
        {
            using (Form form = new Form())
            {
                ModificationEditorPanel editor = new ModificationEditorPanel(false);
                form.Controls.Add(editor);
                form.Show();
                editor.ParseFormula("+13C6+15N2-C6-N2");
                Field<RadDropDownList>(editor, "aaDropDownList").SelectedValue = "K";
                Assert.Equal("...K[+8]_", Title(editor));
                editor.ParseFormula("-H2");
                Field<RadDropDownList>(editor, "typeDrowDownList").SelectedIndex = (int)LabelType.ALL;
                Assert.Equal("K[-2]", Title(editor));
            }
        }

        [Fact]
        public void LabelSpecificationIsSavedListedSortedRemovedAndParsedBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "GuiElementsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                new LabelSpecification("R", LabelType.CTERM, "+13C6+15N4", "R heavy").Save(Path.Combine(dir, "R heavy"));
                using (Form form = new Form())
                {
                    ModificationEditorPanel editor = new ModificationEditorPanel();
                    form.Controls.Add(editor);
                    form.Show();
                    editor.setStoragePath(dir);
                    RadDropDownList saved = Field<RadDropDownList>(editor, "savedModsDrowDownList");
                    Assert.Equal(new[] { "R heavy" }, saved.Items.Select(x => x.Text));

                    editor.ParseFormula("+13C6+15N2");
                    Field<RadDropDownList>(editor, "aaDropDownList").SelectedValue = "K";
                    Assert.Equal("...K[+13C6+15N2]_", saved.Text);
                    saved.Text = "K heavy";
                    LabelSpecification spec = editor.getLabelSpecification();
                    Assert.Equal("K heavy", spec.name);
                    Assert.Equal("K[+13C6+15N2]_ (C-Terminal)", spec.ID);
                    Assert.Equal("_PEPKPEPK[+13C6+15N2]_", spec.Apply("_PEPKPEPK_"));
                    Assert.Equal(new[] { "K heavy", "R heavy" }, saved.Items.Select(x => x.Text));

                    LabelSpecification parsed = LabelSpecification.Parse(File.ReadAllText(Path.Combine(dir, "K heavy")));
                    Assert.Equal(spec.ID, parsed.ID);
                    Assert.Equal(spec.ToParsableString(), parsed.ToParsableString());

                    WhenShown("Removing Item", dialog => dialog.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick());
                    typeof(ListDataItemWithLinkLabel).GetMethod("OnLinkClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(saved.Items.Single(x => x.Text == "R heavy"), null);
                    Assert.Equal(new[] { "K heavy" }, saved.Items.Select(x => x.Text));
                    Assert.Equal(new[] { "K heavy" }, Directory.GetFiles(dir).Select(Path.GetFileName));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TerminalLabelSpecificationModifiesEachFreeTerminusOnce()
        {
            LabelSpecification acetyl = new LabelSpecification("_", LabelType.ALL, "+C2H2O", "Acetyl");
            Assert.Equal("_[+C2H2O]PEPK_[+C2H2O]", acetyl.Apply("_PEPK_"));
            Assert.Equal("_[+C2H2O]PEPK_[+C2H2O]", acetyl.Apply("_[+C2H2O]PEPK_[+C2H2O]"));
            LabelSpecification nterm = new LabelSpecification("K", LabelType.NTERM, "+C2H2O", "Acetyl K");
            Assert.Equal("_K[+C2H2O]PEPK_", nterm.Apply("_KPEPK_"));
        }
    }
}
