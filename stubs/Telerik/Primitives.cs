// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
// The fill and border primitives: elements whose values the owning control paints.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Telerik.WinControls
{
    /// <summary>
    /// SingleBorder draws one frame of Width in ForeColor; FourBorders draws each side with its
    /// own width and colour.
    /// </summary>
    public enum BorderBoxStyle
    {
        SingleBorder,
        FourBorders
    }
}

namespace Telerik.WinControls.Primitives
{
    /// <summary>
    /// A background fill. BackColor to BackColor4 are the stops of a vertical gradient; a stop left
    /// empty takes the one before it, so BackColor alone gives a plain fill.
    /// </summary>
    public class FillPrimitive : RadElement
    {
        private Color backColor2 = Color.Empty;
        private Color backColor3 = Color.Empty;
        private Color backColor4 = Color.Empty;

        public Color BackColor2
        {
            get { return backColor2; }
            set { backColor2 = value; OnElementChanged(); }
        }

        public Color BackColor3
        {
            get { return backColor3; }
            set { backColor3 = value; OnElementChanged(); }
        }

        public Color BackColor4
        {
            get { return backColor4; }
            set { backColor4 = value; OnElementChanged(); }
        }

        /// <summary>Fills rect, or does nothing while BackColor is empty.</summary>
        public void PaintFill(Graphics g, Rectangle rect)
        {
            if (BackColor.IsEmpty || rect.Width <= 0 || rect.Height <= 0 || Visibility != ElementVisibility.Visible)
            {
                return;
            }
            Color c2 = backColor2.IsEmpty ? BackColor : backColor2;
            Color c3 = backColor3.IsEmpty ? c2 : backColor3;
            Color c4 = backColor4.IsEmpty ? c3 : backColor4;
            if (c2 == BackColor && c3 == BackColor && c4 == BackColor)
            {
                using (SolidBrush brush = new SolidBrush(BackColor))
                {
                    g.FillRectangle(brush, rect);
                }
                return;
            }
            using (LinearGradientBrush brush = new LinearGradientBrush(rect, BackColor, c4, LinearGradientMode.Vertical))
            {
                ColorBlend blend = new ColorBlend(4);
                blend.Colors = new Color[] { BackColor, c2, c3, c4 };
                blend.Positions = new float[] { 0f, 0.33f, 0.66f, 1f };
                brush.InterpolationColors = blend;
                g.FillRectangle(brush, rect);
            }
        }
    }

    /// <summary>
    /// A frame around an element. Width and ForeColor serve SingleBorder; the side widths and
    /// colours serve FourBorders (a side colour left empty takes ForeColor).
    /// </summary>
    public class BorderPrimitive : RadElement
    {
        private float width = 1f;
        private BorderBoxStyle boxStyle = BorderBoxStyle.SingleBorder;
        private float topWidth = 1f, bottomWidth = 1f, leftWidth = 1f, rightWidth = 1f;
        private Color topColor = Color.Empty, bottomColor = Color.Empty, leftColor = Color.Empty, rightColor = Color.Empty;

        public BorderPrimitive()
        {
            ForeColor = Color.FromArgb(160, 160, 160);
        }

        public float Width
        {
            get { return width; }
            set { width = value; OnElementChanged(); }
        }

        public BorderBoxStyle BoxStyle
        {
            get { return boxStyle; }
            set { boxStyle = value; OnElementChanged(); }
        }

        public float TopWidth
        {
            get { return topWidth; }
            set { topWidth = value; OnElementChanged(); }
        }

        public float BottomWidth
        {
            get { return bottomWidth; }
            set { bottomWidth = value; OnElementChanged(); }
        }

        public float LeftWidth
        {
            get { return leftWidth; }
            set { leftWidth = value; OnElementChanged(); }
        }

        public float RightWidth
        {
            get { return rightWidth; }
            set { rightWidth = value; OnElementChanged(); }
        }

        public Color TopColor
        {
            get { return topColor.IsEmpty ? ForeColor : topColor; }
            set { topColor = value; OnElementChanged(); }
        }

        public Color BottomColor
        {
            get { return bottomColor.IsEmpty ? ForeColor : bottomColor; }
            set { bottomColor = value; OnElementChanged(); }
        }

        public Color LeftColor
        {
            get { return leftColor.IsEmpty ? ForeColor : leftColor; }
            set { leftColor = value; OnElementChanged(); }
        }

        public Color RightColor
        {
            get { return rightColor.IsEmpty ? ForeColor : rightColor; }
            set { rightColor = value; OnElementChanged(); }
        }

        /// <summary>The space that the border takes on each side, in whole pixels.</summary>
        public System.Windows.Forms.Padding GetBorderThickness()
        {
            if (Visibility != ElementVisibility.Visible)
            {
                return System.Windows.Forms.Padding.Empty;
            }
            if (boxStyle == BorderBoxStyle.SingleBorder)
            {
                int w = (int)Math.Ceiling(width);
                return new System.Windows.Forms.Padding(w);
            }
            return new System.Windows.Forms.Padding((int)Math.Ceiling(leftWidth), (int)Math.Ceiling(topWidth),
                (int)Math.Ceiling(rightWidth), (int)Math.Ceiling(bottomWidth));
        }

        /// <summary>Draws the frame just inside rect.</summary>
        public void PaintBorder(Graphics g, Rectangle rect)
        {
            if (Visibility != ElementVisibility.Visible || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            if (boxStyle == BorderBoxStyle.SingleBorder)
            {
                PaintSide(g, ForeColor, new RectangleF(rect.Left, rect.Top, rect.Width, width));
                PaintSide(g, ForeColor, new RectangleF(rect.Left, rect.Bottom - width, rect.Width, width));
                PaintSide(g, ForeColor, new RectangleF(rect.Left, rect.Top, width, rect.Height));
                PaintSide(g, ForeColor, new RectangleF(rect.Right - width, rect.Top, width, rect.Height));
                return;
            }
            PaintSide(g, TopColor, new RectangleF(rect.Left, rect.Top, rect.Width, topWidth));
            PaintSide(g, BottomColor, new RectangleF(rect.Left, rect.Bottom - bottomWidth, rect.Width, bottomWidth));
            PaintSide(g, LeftColor, new RectangleF(rect.Left, rect.Top, leftWidth, rect.Height));
            PaintSide(g, RightColor, new RectangleF(rect.Right - rightWidth, rect.Top, rightWidth, rect.Height));
        }

        private static void PaintSide(Graphics g, Color color, RectangleF side)
        {
            if (side.Width <= 0 || side.Height <= 0 || color.A == 0)
            {
                return;
            }
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, side);
            }
        }
    }
}
