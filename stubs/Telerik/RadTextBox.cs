// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Primitives;

namespace Telerik.WinControls
{
    /// <summary>
    /// Raised before a text changes; setting Cancel keeps the old text.
    /// </summary>
    public class TextChangingEventArgs : CancelEventArgs
    {
        public TextChangingEventArgs(string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string OldValue { get; private set; }

        public string NewValue { get; private set; }
    }

    public delegate void TextChangingEventHandler(object sender, TextChangingEventArgs e);
}

namespace Telerik.WinControls.UI
{
    /// <summary>The inner text field of a text box element; its BackColor paints the field.</summary>
    public class RadTextBoxItem : RadElement
    {
    }

    /// <summary>
    /// The element of a text box: Children[0] is the fill, Children[1] the text field.
    /// </summary>
    public class RadTextBoxElement : RadElement
    {
        public FillPrimitive Fill { get; private set; }

        public RadTextBoxItem TextBoxItem { get; private set; }

        protected override void CreateChildElements()
        {
            Fill = new FillPrimitive();
            TextBoxItem = new RadTextBoxItem();
            Children.Add(Fill);
            Children.Add(TextBoxItem);
        }
    }

    /// <summary>
    /// A TextBox that raises TextChanging (old and new value) before every change, typed or set,
    /// and puts the old text back when a handler cancels; TextChanged follows only accepted
    /// changes. The BackColor of TextBoxElement.TextBoxItem or .Fill colours the box.
    /// </summary>
    public class RadTextBox : TextBox, ISupportInitialize
    {
        private readonly RootRadElement rootElement;
        private readonly RadTextBoxElement textBoxElement;
        private string acceptedText = "";
        private bool reverting;

        public event TextChangingEventHandler TextChanging;

        public RadTextBox()
        {
            rootElement = new RootRadElement(this);
            textBoxElement = new RadTextBoxElement();
            rootElement.Children.Add(textBoxElement);
            rootElement.ElementChanged += rootElement_ElementChanged;
        }

        public RadTextBoxElement TextBoxElement
        {
            get { return textBoxElement; }
        }

        private void rootElement_ElementChanged(object sender, EventArgs e)
        {
            RadElement changed = sender as RadElement;
            if (changed != null && (changed == textBoxElement.TextBoxItem || changed == textBoxElement.Fill) && !changed.BackColor.IsEmpty)
            {
                BackColor = changed.BackColor;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (reverting)
            {
                return;
            }
            string newText = base.Text;
            if (newText == acceptedText)
            {
                return;
            }
            TextChangingEventArgs args = new TextChangingEventArgs(acceptedText, newText);
            if (TextChanging != null)
            {
                TextChanging(this, args);
            }
            if (args.Cancel)
            {
                int caret = Math.Max(0, SelectionStart - (newText.Length - acceptedText.Length));
                reverting = true;
                base.Text = acceptedText;
                reverting = false;
                SelectionStart = Math.Min(caret, acceptedText.Length);
                return;
            }
            acceptedText = newText;
            base.OnTextChanged(e);
        }

        public virtual void BeginInit()
        {
            SuspendLayout();
        }

        public virtual void EndInit()
        {
            ResumeLayout(false);
        }
    }
}
