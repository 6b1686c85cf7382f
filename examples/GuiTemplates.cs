/*
 * Runs a small windowed demo of the GuiTemplates controls. A MainForm hosts the main panel and
 * forwards its key presses to it. Two menu panels are added in a fixed order. The link on the
 * second panel, or the form's Shown event when the argument is "wizard", calls RunWizard.
 * RunWizard builds fresh pages, shows the wizard modally and turns its outcome into the text of
 * the shared result label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GuiTemplates;
using GuiTemplates.BGSGUIDesign;
using GuiTemplates.TELVOTROWizard;

namespace Examples
{
    /// <summary>
    /// Shows the application main panel with two menu panels (Ctrl+F1/Ctrl+F2 switch them); the
    /// second starts a two-page wizard whose result the panel then shows. With the argument
    /// "wizard" the wizard opens at once.
    /// </summary>
    public static class GuiTemplates
    {
        /// <summary>The result that the wizard's pages fill in turn.</summary>
        private class Greeting
        {
            /// <summary>
            /// Starts empty so that the summary page never prints a null name.
            /// </summary>
            public string Name = "";
        }

        /// <summary>
        /// First page: it writes the typed name into the shared Greeting and refuses to move on
        /// while that name is empty.
        /// </summary>
        private class NamePage : AWizardPage<Greeting>
        {
            private readonly TextBox nameBox = new TextBox();

            public NamePage()
            {
                Text = "Who are you?";
                Controls.Add(new Label { Text = "Name:", Location = new Point(20, 24), AutoSize = true });
                nameBox.Location = new Point(80, 20);
                nameBox.Width = 200;
                Controls.Add(nameBox);
            }

            /// <summary>The first page gets no result from the wizard and starts one.</summary>
            public override void SetResultContainer(Greeting result, NavigationType navType)
            {
                base.SetResultContainer(result ?? new Greeting(), navType);
            }

            public override bool OnNextClick(bool finishing, bool userClick)
            {
                // An empty name keeps the page.
                GetResultContainer().Name = nameBox.Text.Trim();
                // The text is trimmed first, so a name of only spaces also counts as empty; the
                // trimmed name is what the summary and the greeting show.
                return GetResultContainer().Name.Length > 0;
            }
        }

        /// <summary>
        /// Last page: it only shows the name that the first page stored in the shared result.
        /// </summary>
        private class SummaryPage : AWizardPage<Greeting>
        {
            private readonly Label summary = new Label { Location = new Point(20, 24), AutoSize = true };

            public SummaryPage()
            {
                Text = "Summary";
                Controls.Add(summary);
            }

            /// <summary>
            /// The label is filled each time the page is selected rather than in the constructor,
            /// because the name is stored only when the first page is left.
            /// </summary>
            public override void GotSelected()
            {
                summary.Text = "Finish to greet " + GetResultContainer().Name + ".";
            }
        }

        /// <summary>
        /// With KeyPreview on, the form sees key presses before the focused child control, so
        /// OnKeyDown can pass every key to the main panel, which handles the Ctrl+F1/Ctrl+F2
        /// switching.
        /// </summary>
        private class MainForm : Form
        {
            public readonly TELVOTROMainGuiPanel MainPanel = new TELVOTROMainGuiPanel();

            public MainForm()
            {
                KeyPreview = true;
                Controls.Add(MainPanel);
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                base.OnKeyDown(e);
                MainPanel.MainFormKeyDown(e);
            }
        }

        public static void Run(string[] args)
        {
            Application.EnableVisualStyles();
            MainForm form = new MainForm();
            form.Text = "GuiTemplates";
            form.ClientSize = new Size(640, 420);

            TELVOTROMenuPanel overview = new TELVOTROMenuPanel();
            overview.Text = "One panel is shown at a time; Ctrl+F1 and Ctrl+F2 switch, F1 opens the help.";
            overview.TextAlignment = ContentAlignment.MiddleCenter;
            overview.BackColor = Color.White;

            TELVOTROMenuPanel greetings = new TELVOTROMenuPanel();
            greetings.BackColor = Color.White;
            Label result = new Label { Location = new Point(20, 60), AutoSize = true, Text = "No greeting yet." };
            LinkLabelTemplate start = new LinkLabelTemplate("Start the wizard...");
            start.Location = new Point(20, 20);
            // Each click runs a new wizard and replaces the label text with its outcome.
            start.Click += (s, e) => result.Text = RunWizard(form);
            greetings.Controls.Add(start);
            greetings.Controls.Add(result);

            // Panels are indexed in the order they are added: 0 is the overview and 1 the
            // greetings, the index that the "wizard" argument selects below.
            form.MainPanel.AddMenuPanel(overview, "Overview", Icon(TemplateColors.TELVOTRO_BLUE, false), Icon(TemplateColors.TELVOTRO_BLUE, true));
            form.MainPanel.AddMenuPanel(greetings, "Greetings", Icon(TemplateColors.TELVOTRO_GREEN, false), Icon(TemplateColors.TELVOTRO_GREEN, true));

            if (args.Length > 0 && args[0] == "wizard")
            {
                form.MainPanel.SelectedIndex = 1;
                // Starting the wizard from Shown rather than before Application.Run makes the main
                // form visible first, so it can act as the dialog's owner.
                form.Shown += (s, e) => result.Text = RunWizard(form);
            }
            Application.Run(form);
        }

        private static string RunWizard(IWin32Window owner)
        {
            // A reference to the summary page is kept because the result is read from it after the
            // dialog closes.
            SummaryPage last = new SummaryPage();
            TELVOTROWizardForm<Greeting> wizard = new TELVOTROWizardForm<Greeting>(new AWizardPage<Greeting>[] { new NamePage(), last }, "Greeting wizard");
            wizard.ClientSize = new Size(480, 260);
            // The wizard has no getter for its result: the last page holds it.
            string text = wizard.ShowDialog(owner) == DialogResult.OK ? "Hello, " + last.GetResultContainer().Name + "!" : "The wizard was cancelled.";
            // Cleanup and disposal come only after the text is built, since building it reads the
            // last page's result.
            wizard.CleanupForDisposal();
            wizard.Dispose();
            return text;
        }

        /// <summary>A plain round icon for a menu button; the hover icon is filled.</summary>
        private static Image Icon(Color color, bool hover)
        {
            // The bitmap is not disposed here because it is returned; the Graphics, pen and brush
            // are disposed by the using blocks.
            Bitmap bitmap = new Bitmap(40, 40);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(color, 3))
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                if (hover)
                {
                    g.FillEllipse(brush, 4, 4, 32, 32);
                }
                else
                {
                    // A 3-pixel pen centred on the 5..35 outline covers about 3.5 to 36.5, close
                    // to the 4..36 filled circle, so both icons keep the same size inside the
                    // 40-pixel bitmap.
                    g.DrawEllipse(pen, 5, 5, 30, 30);
                }
            }
            return bitmap;
        }
    }
}
