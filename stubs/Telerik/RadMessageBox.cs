// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>The icon shown beside a message.</summary>
    public enum RadMessageIcon
    {
        None,
        Info,
        Question,
        Exclamation,
        Error
    }

    /// <summary>
    /// Modal message boxes whose text may carry the html tags &lt;html&gt;, &lt;br&gt; and
    /// &lt;b&gt;: line breaks and bold runs are rendered, other tags dropped. One form is kept in
    /// radMessageBoxForm and reused; setting that field to null makes the next Show build a new one.
    /// </summary>
    public static class RadMessageBox
    {
        private static RadMessageBoxForm radMessageBoxForm;

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window parent, string text, string caption, MessageBoxButtons buttons)
        {
            return Show(parent, text, caption, buttons, RadMessageIcon.None);
        }

        public static DialogResult Show(IWin32Window parent, string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            if (radMessageBoxForm == null || radMessageBoxForm.IsDisposed)
            {
                radMessageBoxForm = new RadMessageBoxForm();
            }
            radMessageBoxForm.Setup(text, caption, buttons, icon);
            return parent != null ? radMessageBoxForm.ShowDialog(parent) : radMessageBoxForm.ShowDialog();
        }

        /// <summary>
        /// Splits html-tagged text into runs of (text, bold); &lt;br&gt; becomes a line break.
        /// </summary>
        internal static List<KeyValuePair<string, bool>> ParseRuns(string text)
        {
            List<KeyValuePair<string, bool>> runs = new List<KeyValuePair<string, bool>>();
            bool bold = false;
            int pos = 0;
            // Every tag is matched here, but only br, b and strong change the output, so italic,
            // underline, color and size tags are removed unrendered, unlike Telerik's html-like
            // formatting, which renders them.
            foreach (Match tag in Regex.Matches(text ?? "", @"<\s*(/?)\s*(\w+)[^>]*>"))
            {
                if (tag.Index > pos)
                {
                    runs.Add(new KeyValuePair<string, bool>(WebUtility.HtmlDecode(text.Substring(pos, tag.Index - pos)), bold));
                }
                string name = tag.Groups[2].Value.ToLowerInvariant();
                bool closing = tag.Groups[1].Value == "/";
                if (name == "br")
                {
                    runs.Add(new KeyValuePair<string, bool>("\n", bold));
                }
                else if (name == "b" || name == "strong")
                {
                    bold = !closing;
                }
                pos = tag.Index + tag.Length;
            }
            if (pos < (text ?? "").Length)
            {
                runs.Add(new KeyValuePair<string, bool>(WebUtility.HtmlDecode(text.Substring(pos)), bold));
            }
            return runs;
        }
    }

    /// <summary>The dialog of RadMessageBox: icon, rendered text and one button per answer.</summary>
    internal class RadMessageBoxForm : Form
    {
        private readonly PictureBox iconBox = new PictureBox();
        private readonly RichTextBox textBox = new RichTextBox();
        private readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
        private readonly Font boldFont;

        public RadMessageBoxForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            ClientSize = new Size(380, 150);
            boldFont = new Font(Font, FontStyle.Bold);

            iconBox.SizeMode = PictureBoxSizeMode.CenterImage;
            iconBox.Dock = DockStyle.Left;
            iconBox.Width = 56;

            textBox.ReadOnly = true;
            textBox.BorderStyle = BorderStyle.None;
            textBox.BackColor = Color.White;
            textBox.Dock = DockStyle.Fill;
            textBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            textBox.TabStop = false;

            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Height = 38;
            buttonPanel.Padding = new Padding(6);

            Panel body = new Panel();
            body.Dock = DockStyle.Fill;
            body.Padding = new Padding(4, 12, 12, 4);
            body.Controls.Add(textBox);
            body.Controls.Add(iconBox);

            Controls.Add(body);
            Controls.Add(buttonPanel);
        }

        public void Setup(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            Text = caption ?? "";
            iconBox.Image = GetIcon(icon);
            iconBox.Visible = iconBox.Image != null;

            textBox.Clear();
            foreach (KeyValuePair<string, bool> run in RadMessageBox.ParseRuns(text))
            {
                textBox.SelectionStart = textBox.TextLength;
                textBox.SelectionFont = run.Value ? boldFont : Font;
                textBox.AppendText(run.Key);
            }
            textBox.SelectionStart = 0;
            int lines = Math.Max(1, textBox.Lines.Length);
            ClientSize = new Size(380, Math.Min(480, 70 + lines * (Font.Height + 2)));

            buttonPanel.Controls.Clear();
            AcceptButton = null;
            CancelButton = null;
            foreach (DialogResult answer in GetAnswers(buttons))
            {
                Button b = new Button();
                // The caption is the enum name of the answer (OK, Cancel, Yes and so on), never
                // translated, unlike Telerik, which takes the button captions from its
                // localization provider.
                b.Text = answer.ToString();
                b.DialogResult = answer;
                b.Width = 80;
                buttonPanel.Controls.Add(b);
                AcceptButton = b;
                if (answer == DialogResult.Cancel || answer == DialogResult.No || buttons == MessageBoxButtons.OK)
                {
                    CancelButton = b;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                boldFont.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>The answers of a button set, in the order they are shown from the right.</summary>
        private static DialogResult[] GetAnswers(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new DialogResult[] { DialogResult.Cancel, DialogResult.OK };
                case MessageBoxButtons.AbortRetryIgnore: return new DialogResult[] { DialogResult.Ignore, DialogResult.Retry, DialogResult.Abort };
                case MessageBoxButtons.YesNoCancel: return new DialogResult[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.YesNo: return new DialogResult[] { DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.RetryCancel: return new DialogResult[] { DialogResult.Cancel, DialogResult.Retry };
                default: return new DialogResult[] { DialogResult.OK };
            }
        }

        private static Image GetIcon(RadMessageIcon icon)
        {
            switch (icon)
            {
                case RadMessageIcon.Info: return SystemIcons.Information.ToBitmap();
                case RadMessageIcon.Question: return SystemIcons.Question.ToBitmap();
                case RadMessageIcon.Exclamation: return SystemIcons.Exclamation.ToBitmap();
                case RadMessageIcon.Error: return SystemIcons.Error.ToBitmap();
                default: return null;
            }
        }
    }
}
