using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ProteomicsTools.GUIElements;

namespace Examples
{
    /// <summary>
    /// Shows the modification editor: pick the amino acid and type, press the H, C, N, O and S
    /// tiles (or "Periodic Table") to add atoms with the sign of the +/- button, and "Save label"
    /// stores the label in the folder given as first argument (default: a temp folder) and shows
    /// it applied to a peptide. A second argument, a formula such as +13C6-C6, is loaded at start.
    /// </summary>
    public static class ProteomicsTools007
    {
        public static void Run(string[] args)
        {
            string storage = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ModificationEditorExample");
            Directory.CreateDirectory(storage);

            Form form = new Form();
            form.Text = "Modification editor";
            form.BackColor = Color.White;
            form.ClientSize = new Size(440, 350);

            ModificationEditorPanel editor = new ModificationEditorPanel();
            editor.Dock = DockStyle.Top;
            editor.Height = 260;
            editor.setStoragePath(storage);
            if (args.Length > 1)
            {
                editor.ParseFormula(args[1]);
            }

            Label result = new Label { Location = new Point(10, 295), Size = new Size(420, 50), Text = "Labels are saved in " + storage };
            Button save = new Button { Text = "Save label", Location = new Point(10, 262), Width = 100 };
            save.Click += (s, e) =>
            {
                ModificationEditorPanel.LabelSpecification label = editor.getLabelSpecification();
                result.Text = label.ID + Environment.NewLine + "_PEPTIDEK_ -> " + label.Apply("_PEPTIDEK_");
            };

            form.Controls.Add(editor);
            form.Controls.Add(save);
            form.Controls.Add(result);
            Application.Run(form);
        }
    }
}
