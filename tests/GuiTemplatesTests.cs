/*
 * Drives the TELVOTRO main panel and wizard form in real, shown Windows Forms windows and checks
 * how they navigate. The MenuPanel and Page subclasses expose flags that make each veto or skip on
 * demand, and they count how often they gain focus or are shown. Each Page appends its Name to the
 * shared result list when it is left forwards, so the list records the order of accepted Next
 * steps. Click reaches the wizard's private link controls through reflection and raises their
 * click handler, so the tests press Next, Back and Finish without a user. The last test raises an
 * export-name event by hand to show how a handler rewrites the proposed file name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvironmentVariables;
using GuiTemplates;
using GuiTemplates.BGSGUIDesign;
using GuiTemplates.TELVOTROWizard;
using Telerik.WinControls.Primitives;
using Xunit;

namespace Tests
{
    public class GuiTemplatesTests
    {
        private class MenuPanel : TELVOTROMenuPanel
        {
            /// <summary>
            /// LoosingFocus returns this; false keeps the main panel on this panel when another
            /// panel is requested.
            /// </summary>
            public bool AllowLeave = true;
            /// <summary>
            /// Returned for every software version; false makes AddMenuPanel reject the panel, as
            /// the hidden panel shows.
            /// </summary>
            public bool Visibility = true;
            /// <summary>
            /// Counts SetFocus calls; the test expects exactly one after the panel's button is
            /// clicked.
            /// </summary>
            public int Focused;

            public override bool LoosingFocus()
            {
                return AllowLeave;
            }

            public override void SetFocus()
            {
                Focused++;
            }

            public override bool VisibleInVersion(SoftwareVersionType version)
            {
                return Visibility;
            }
        }

        /// <summary>A page that writes its name into the shared trace when it is left forwards.</summary>
        private class Page : AWizardPage<List<string>>
        {
            /// <summary>
            /// Returned by skipThisPage for every navigation type; the wizard then passes over the
            /// page without selecting it.
            /// </summary>
            public bool Skip;
            /// <summary>
            /// Makes OnNextClick return false before the name is added, so a refused step leaves
            /// the result list unchanged.
            /// </summary>
            public bool RefuseNext;
            /// <summary>
            /// OnBackClick returns the negation, so true keeps the wizard on this page when Back is
            /// pressed.
            /// </summary>
            public bool RefuseBack;
            /// <summary>
            /// Read by the wizard through getSkipToFinishMode to decide what Finish does from this
            /// page.
            /// </summary>
            public SkipToFinishMode Mode = SkipToFinishMode.NONE;
            /// <summary>
            /// Counts GotSelected calls, so a page the wizard never displayed keeps zero.
            /// </summary>
            public int Shown;

            public Page(string name)
            {
                Name = name;
            }

            public override void SetResultContainer(List<string> result, NavigationType navType)
            {
                // A null container is replaced by a new list so OnNextClick can always Add; a
                // non-null list is passed on unchanged, which is how the last page's container
                // ends up holding the names of the pages before it.
                base.SetResultContainer(result ?? new List<string>(), navType);
            }

            public override bool OnNextClick(bool finishing, bool userClick)
            {
                if (RefuseNext)
                {
                    return false;
                }
                GetResultContainer().Add(Name);
                return true;
            }

            public override bool OnBackClick()
            {
                return !RefuseBack;
            }

            public override bool skipThisPage(NavigationType navType)
            {
                return Skip;
            }

            public override SkipToFinishMode getSkipToFinishMode()
            {
                return Mode;
            }

            public override void GotSelected()
            {
                Shown++;
            }
        }

        private static void Click(Control owner, string linkField)
        {
            // Reads a private instance field of the owner's runtime type by name; if the name is
            // wrong, GetField returns null and the chained GetValue call throws.
            Control link = (Control)owner.GetType().GetField(linkField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
            // OnClick is protected on Control, so it is invoked through reflection to raise Click
            // as if the link were pressed.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { EventArgs.Empty });
        }

        private static TELVOTROWizardForm<List<string>> ShowWizard(SoftwareVersionType version, params Page[] pages)
        {
            TELVOTROWizardForm<List<string>> wizard = new TELVOTROWizardForm<List<string>>(pages, "Test wizard", version);
            // Show is modeless, so the test keeps control and can read DialogResult after Finish.
            wizard.Show();
            return wizard;
        }

        [Fact]
        public void MainPanelSwitchesPanelsByButtonAndCtrlFKeyUnlessVetoed()
        {
            using (Form form = new Form())
            {
                TELVOTROMainGuiPanel main = new TELVOTROMainGuiPanel();
                form.Controls.Add(main);
                // The hidden panel is rejected and gets no button, so a, b and c get buttons 0, 1
                // and 2 in the order they are added.
                MenuPanel a = new MenuPanel(), hidden = new MenuPanel { Visibility = false }, b = new MenuPanel(), c = new MenuPanel();
                Bitmap plain = new Bitmap(8, 8), hover = new Bitmap(8, 8);
                List<TELVOTROMenuPanel> changedTo = new List<TELVOTROMenuPanel>();
                // The handler is attached before any panel is added, so the initial selection of a
                // is recorded as well.
                main.SelectedPageChanged += (s, e) => changedTo.Add(e.newPage);

                Assert.True(main.AddMenuPanel(a, "A", plain, hover));
                Assert.False(main.AddMenuPanel(hidden, "Hidden", plain, hover));
                Assert.True(main.AddMenuPanel(b, "B", plain, hover));
                Assert.True(main.AddMenuPanel(c, "C", plain, hover));
                // The first accepted panel becomes the selection as soon as it is added.
                Assert.Same(a, main.SelectedItem);
                form.Show();

                // The buttons sit one level below the main panel's direct children; ordering them
                // by Index lines them up with a, b and c.
                List<MouseHoverButton> buttons = main.Controls.Cast<Control>().SelectMany(p => p.Controls.OfType<MouseHoverButton>()).OrderBy(x => x.Index).ToList();
                Assert.Equal(3, buttons.Count);
                // OnMouseEnter is protected, so reflection raises it; the button is then expected
                // to show the hover image.
                typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(buttons[1], new object[] { EventArgs.Empty });
                Assert.Same(hover, buttons[1].Image);

                buttons[1].PerformClick();
                Assert.Same(b, main.SelectedItem);
                Assert.True(b.Visible && !a.Visible && !c.Visible);
                Assert.Equal(1, b.Focused);
                // Reads the background of the button's FillPrimitive: the selected button is
                // painted in SELECTIONCOLOR and the others white.
                Func<MouseHoverButton, Color> fill = x => ((FillPrimitive)x.ButtonElement.GetChildrenByType(typeof(FillPrimitive))[0]).BackColor;
                Assert.Equal(TemplateColors.SELECTIONCOLOR, fill(buttons[1]));
                Assert.Equal(Color.White, fill(buttons[0]));

                // Ctrl+F3 selects the third accepted panel, c, because the rejected panel takes no
                // key.
                main.MainFormKeyDown(new KeyEventArgs(Keys.Control | Keys.F3));
                Assert.Same(c, main.SelectedItem);

                // While c refuses to lose focus, Ctrl+F1 leaves the selection on c and raises no
                // change.
                c.AllowLeave = false;
                main.MainFormKeyDown(new KeyEventArgs(Keys.Control | Keys.F1));
                Assert.Same(c, main.SelectedItem);

                c.AllowLeave = true;
                // This handler cancels only a switch to a, so Ctrl+F1 stays on c while Ctrl+F2
                // still reaches b.
                main.SelectedPageChanging += (s, e) => e.Cancel = e.newPage == a;
                main.MainFormKeyDown(new KeyEventArgs(Keys.Control | Keys.F1));
                Assert.Same(c, main.SelectedItem);
                main.MainFormKeyDown(new KeyEventArgs(Keys.Control | Keys.F2));
                Assert.Same(b, main.SelectedItem);
                // The vetoed and cancelled attempts recorded nothing, leaving only the initial a
                // and the three switches that took place.
                Assert.Equal(new TELVOTROMenuPanel[] { a, b, c, b }, changedTo);
            }
        }

        [Fact]
        public void WizardGoesNextAndBackPastSkippedAndNewerPagesAndFinishesWithTheResult()
        {
            // p2 skips itself, and p3 needs PRO while the wizard runs as N, so Next from p1 lands
            // directly on p4.
            Page first = new Page("p1"), skipped = new Page("p2") { Skip = true }, pro = new Page("p3") { MinimumSoftwareVersion = SoftwareVersionType.PRO }, last = new Page("p4");
            TELVOTROWizardForm<List<string>> wizard = ShowWizard(SoftwareVersionType.N, first, skipped, pro, last);
            Assert.Same(first, wizard.SelectedPage);

            Click(wizard, "forwardLink");
            Assert.Same(last, wizard.SelectedPage);
            Click(wizard, "previousLink");
            Assert.Same(first, wizard.SelectedPage);
            Click(wizard, "forwardLink");
            Assert.Same(last, wizard.SelectedPage);
            // The skipped page is never selected, although its OnNextClick still runs, as the
            // result trace shows.
            Assert.Equal(0, skipped.Shown);

            // The last page's mode is NONE: its Finish still closes the wizard.
            Click(wizard, "finishLink");
            Assert.Equal(DialogResult.OK, wizard.DialogResult);
            // Each forward pass records p1 and then p2, the Back step records nothing, and Finish
            // on p4 adds p4, giving p1, p2, p1, p2, p4.
            Assert.Equal(new[] { "p1", "p2", "p1", "p2", "p4" }, last.GetResultContainer());
            Assert.Equal(0, pro.Shown);
            // The PRO page is neither run nor given a container, so its container stays null.
            Assert.Null(pro.GetResultContainer());
            wizard.CleanupForDisposal();
        }

        [Fact]
        public void DefaultWizardKeepsPagesWithoutAMinimumVersion()
        {
            Page only = new Page("only");
            // Built without a software version; a page with no MinimumSoftwareVersion set is still
            // kept and selected.
            TELVOTROWizardForm<List<string>> wizard = new TELVOTROWizardForm<List<string>>(new AWizardPage<List<string>>[] { only }, "Test wizard");
            Assert.Same(only, wizard.SelectedPage);
            wizard.CleanupForDisposal();
            wizard.Dispose();
        }

        [Fact]
        public void WizardStaysOnAPageThatRefusesAndShowsTheFirstRefusingPageOnFinish()
        {
            // p1 refuses Next and is set to finish and close; p2 refuses Back.
            Page first = new Page("p1") { RefuseNext = true, Mode = SkipToFinishMode.FINISHANDCLOSE }, second = new Page("p2") { RefuseBack = true }, third = new Page("p3");
            TELVOTROWizardForm<List<string>> wizard = ShowWizard(SoftwareVersionType.PRO, first, second, third);

            Click(wizard, "forwardLink");
            // A refused Next leaves the wizard on p1 and adds nothing, and the same holds for
            // Finish.
            Assert.Same(first, wizard.SelectedPage);
            Click(wizard, "finishLink");
            Assert.Same(first, wizard.SelectedPage);

            first.RefuseNext = false;
            // With p1 now accepting, Next records p1 and moves to p2, where the refused Back keeps
            // the wizard.
            Click(wizard, "forwardLink");
            Click(wizard, "previousLink");
            Assert.Same(second, wizard.SelectedPage);

            // Finish from the first page runs the later pages unseen; the one that refuses is shown.
            second.RefuseBack = false;
            Click(wizard, "previousLink");
            third.RefuseNext = true;
            Click(wizard, "finishLink");
            // Finish runs p1 and p2 unseen, and the wizard stops on p3, whose Next refuses; the
            // dialog stays open.
            Assert.Same(third, wizard.SelectedPage);
            Assert.Equal(DialogResult.None, wizard.DialogResult);

            third.RefuseNext = false;
            Click(wizard, "previousLink");
            // Two Back steps return from p3 to p1, so the last Finish starts from the first page
            // again.
            Click(wizard, "previousLink");
            Click(wizard, "finishLink");
            Assert.Equal(DialogResult.OK, wizard.DialogResult);
            // The trace is p1 from the first accepted Next, p1 and p2 from the refused Finish, and
            // p1, p2, p3 from the final Finish.
            Assert.Equal(new[] { "p1", "p1", "p2", "p1", "p2", "p3" }, third.GetResultContainer());
            wizard.CleanupForDisposal();
        }

        [Fact]
        public void WizardSkipsToTheLastPageWithoutShowingThoseBetween()
        {
            // TOLASTPAGE on p1 makes Finish jump to the last page instead of closing the wizard.
            Page first = new Page("p1") { Mode = SkipToFinishMode.TOLASTPAGE }, middle = new Page("p2"), last = new Page("p3");
            TELVOTROWizardForm<List<string>> wizard = ShowWizard(SoftwareVersionType.PRO, first, middle, last);

            Click(wizard, "finishLink");
            Assert.Same(last, wizard.SelectedPage);
            // The middle page is run but never placed on the form, so its Parent stays null.
            Assert.Null(middle.Parent);
            Assert.Equal(DialogResult.None, wizard.DialogResult);
            // p1 and p2 ran their Next steps on the way; p3 has not, because the wizard waits on
            // it.
            Assert.Equal(new[] { "p1", "p2" }, last.GetResultContainer());
            wizard.CleanupForDisposal();
            wizard.Dispose();
        }

        [Fact]
        public void ExportNameHandlerReplacesTheProposedName()
        {
            ExportNameRequestEventHandler request = null;
            // Raises the event the way a caller would: the args carry the entity name and the
            // proposed file name, and whatever a handler leaves in ExportFileName is returned.
            Func<string> ask = () =>
            {
                ExportNameRequestEventArgs args = new ExportNameRequestEventArgs("chart", "Histograms.pdf");
                if (request != null)
                {
                    request(null, args);
                }
                return args.ExportFileName;
            };
            // With no handler attached, the proposed name comes back unchanged.
            Assert.Equal("Histograms.pdf", ask());
            request += (s, e) => e.ExportFileName = e.BaseEntity + " - " + e.ExportFileName;
            Assert.Equal("chart - Histograms.pdf", ask());
        }
    }
}
