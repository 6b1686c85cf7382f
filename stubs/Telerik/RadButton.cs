// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Primitives;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// The element of a button: Children[0] is the fill whose BackColor paints the button,
    /// Children[1] the border, shown while ShowBorder is true.
    /// </summary>
    public class RadButtonElement : RadElement
    {
        private bool showBorder = true;

        public FillPrimitive ButtonFillElement { get; private set; }

        public BorderPrimitive BorderElement { get; private set; }

        public bool ShowBorder
        {
            get { return showBorder; }
            set { showBorder = value; OnElementChanged(); }
        }

        protected override void CreateChildElements()
        {
            ButtonFillElement = new FillPrimitive();
            BorderElement = new BorderPrimitive();
            Children.Add(ButtonFillElement);
            Children.Add(BorderElement);
        }
    }

    /// <summary>
    /// A Button whose look comes from its ButtonElement: the fill colour becomes the button's
    /// BackColor (flat), and ShowBorder=false drops the frame.
    /// </summary>
    public class RadButton : Button, ISupportInitialize
    {
        private readonly RootRadElement rootElement;
        private readonly RadButtonElement buttonElement;

        public RadButton()
        {
            rootElement = new RootRadElement(this);
            buttonElement = new RadButtonElement();
            rootElement.Children.Add(buttonElement);
            rootElement.ElementChanged += rootElement_ElementChanged;
            UseVisualStyleBackColor = false;
        }

        public RadButtonElement ButtonElement
        {
            get { return buttonElement; }
        }

        public ContentAlignment ImageAlignment
        {
            get { return ImageAlign; }
            set { ImageAlign = value; }
        }

        /// <summary>Takes the element values over into the Button's own look.</summary>
        private void rootElement_ElementChanged(object sender, EventArgs e)
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = buttonElement.ShowBorder ? Math.Max(0, (int)buttonElement.BorderElement.Width) : 0;
            FlatAppearance.BorderColor = buttonElement.BorderElement.ForeColor;
            if (!buttonElement.ButtonFillElement.BackColor.IsEmpty)
            {
                BackColor = buttonElement.ButtonFillElement.BackColor;
                FlatAppearance.MouseOverBackColor = ControlPaint.Light(BackColor, 0.1f);
                FlatAppearance.MouseDownBackColor = ControlPaint.Dark(BackColor, 0.05f);
            }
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
