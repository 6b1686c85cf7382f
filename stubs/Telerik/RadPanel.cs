// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Primitives;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// The element of a panel: Children[0] is its fill, Children[1] its border (PanelBorder).
    /// </summary>
    public class RadPanelElement : RadElement
    {
        public FillPrimitive Fill { get; private set; }

        public BorderPrimitive PanelBorder { get; private set; }

        protected override void CreateChildElements()
        {
            Fill = new FillPrimitive();
            PanelBorder = new BorderPrimitive();
            Children.Add(Fill);
            Children.Add(PanelBorder);
        }
    }

    /// <summary>
    /// A Panel with a border (PanelElement.PanelBorder) and its Text drawn inside at
    /// TextAlignment, as used for "No Data to Display".
    /// </summary>
    public class RadPanel : Panel, ISupportInitialize
    {
        private readonly RootRadElement rootElement;
        private readonly RadPanelElement panelElement;
        private ContentAlignment textAlignment = ContentAlignment.TopLeft;

        public RadPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            rootElement = new RootRadElement(this);
            panelElement = new RadPanelElement();
            rootElement.Children.Add(panelElement);
        }

        public RadPanelElement PanelElement
        {
            get { return panelElement; }
        }

        public RadElement GetChildAt(int index)
        {
            return rootElement.GetChildAt(index);
        }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        public ContentAlignment TextAlignment
        {
            get { return textAlignment; }
            set { textAlignment = value; Invalidate(); }
        }

        /// <summary>
        /// Lays the panel and its children out at the given size before it is first shown.
        /// </summary>
        public void LoadElementTree(Size desiredSize)
        {
            if (!desiredSize.IsEmpty)
            {
                Size = desiredSize;
            }
            PerformLayout();
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = base.DisplayRectangle;
                Padding b = panelElement.PanelBorder.GetBorderThickness();
                return new Rectangle(r.X + b.Left, r.Y + b.Top, Math.Max(0, r.Width - b.Horizontal), Math.Max(0, r.Height - b.Vertical));
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            panelElement.Fill.PaintFill(e.Graphics, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle inner = DisplayRectangle;
            if (!string.IsNullOrEmpty(Text))
            {
                TextRenderer.DrawText(e.Graphics, Text, Font, inner, ForeColor, ToTextFormat(textAlignment) | TextFormatFlags.WordBreak);
            }
            panelElement.PanelBorder.PaintBorder(e.Graphics, ClientRectangle);
        }

        public virtual void BeginInit()
        {
            SuspendLayout();
        }

        public virtual void EndInit()
        {
            ResumeLayout(false);
        }

        /// <summary>Text flags for a ContentAlignment, shared by the controls of the stand-in.</summary>
        internal static TextFormatFlags ToTextFormat(ContentAlignment alignment)
        {
            TextFormatFlags flags = TextFormatFlags.NoPrefix;
            switch (alignment)
            {
                case ContentAlignment.TopLeft: flags |= TextFormatFlags.Top | TextFormatFlags.Left; break;
                case ContentAlignment.TopCenter: flags |= TextFormatFlags.Top | TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.TopRight: flags |= TextFormatFlags.Top | TextFormatFlags.Right; break;
                case ContentAlignment.MiddleLeft: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.Left; break;
                case ContentAlignment.MiddleCenter: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.MiddleRight: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.Right; break;
                case ContentAlignment.BottomLeft: flags |= TextFormatFlags.Bottom | TextFormatFlags.Left; break;
                case ContentAlignment.BottomCenter: flags |= TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter; break;
                default: flags |= TextFormatFlags.Bottom | TextFormatFlags.Right; break;
            }
            return flags;
        }
    }
}
