using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ProteomicsTools.GUIElements;

namespace Examples
{
    /// <summary>
    /// ProteomicsTools GUI elements: the modification / label editor in a window. Press the H, C, N, O, S
    /// tiles (pick an isotope from a tile's arrow first, toggle the sign with the +/- button) or
    /// the periodic-table link to add atoms; the generated label title follows. "Save" stores the
    /// label in the folder given as the first argument (default: a temporary folder), where the
    /// editor also lists the saved labels. The example starts from a heavy-lysine label.
    /// </summary>
    public static class ModificationEditor
    {
        public static void Run(string[] args)
        {
            string storage = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "label-specifications");
            Directory.CreateDirectory(storage);

            ModificationEditorPanel editor = new ModificationEditorPanel();
            editor.Dock = DockStyle.Fill;
            editor.setStoragePath(storage);

            Label result = new Label() { Dock = DockStyle.Bottom, Height = 40, AutoSize = false };
            Button save = new Button() { Text = "Save", Dock = DockStyle.Bottom };
            save.Click += (sender, e) =>
            {
                ModificationEditorPanel.LabelSpecification label = editor.getLabelSpecification();
                result.Text = label.ID + "\n_PEPTIDEK_ -> " + label.Apply("_PEPTIDEK_");
            };

            Form form = new Form() { Text = "Modification Editor", ClientSize = new Size(480, 380) };
            form.Controls.Add(editor);
            form.Controls.Add(save);
            form.Controls.Add(result);
            form.Shown += (sender, e) =>
            {
                editor.ParseFormula("+13C6-C6");
                result.Text = "Formula (HTML): " + editor.getComplexHTMLFormula();
            };
            Application.Run(form);
        }
    }
}
