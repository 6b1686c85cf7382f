using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GuiTemplates;

namespace ChartLib.Elements
{
    /// <summary>
    /// Overlay laid over a chart while the user drags the edges of a selection: two vertical
    /// edges (AdjustmentMode.X_Axis) or two horizontal ones (Y_Axis), kept inside the plot area
    /// given by setBoundries. A mirrored selection moves both edges symmetrically around its
    /// centre. Releasing the mouse raises SelectionChanged with the new rectangle in pixels and
    /// hides the overlay; leaving the edges without pressing hides it without an event.
    /// </summary>
    public class SelectionPanel : UserControl
    {
        /// <summary>
        /// Distance in pixels within which the mouse grips an edge.
        /// </summary>
        private const int GRIP = 7;

        public event SelectionChangedEventHandler SelectionChanged;

        private Rectangle boundaries = Rectangle.Empty;
        private int first, second;
        private Rectangle original;
        private bool mirrored = false;
        private AdjustmentMode adjustmentMode = AdjustmentMode.X_Axis;
        private int draggedEdge = 0;
        private double centre = 0;
        private Bitmap background = null;

        public SelectionPanel()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// The plot area, in pixels of this panel.
        /// </summary>
        public void setBoundries(int left, int top, int right, int bottom)
        {
            boundaries = Rectangle.FromLTRB(left, top, right, bottom);
            Invalidate();
        }

        public void setSelection(Rectangle selection, bool mirrored, AdjustmentMode adjustmentMode)
        {
            this.original = selection;
            this.mirrored = mirrored;
            this.adjustmentMode = adjustmentMode;
            first = adjustmentMode == AdjustmentMode.X_Axis ? selection.Left : selection.Top;
            second = adjustmentMode == AdjustmentMode.X_Axis ? selection.Right : selection.Bottom;
            draggedEdge = 0;
            Cursor = adjustmentMode == AdjustmentMode.X_Axis ? Cursors.SizeWE : Cursors.SizeNS;
            Invalidate();
        }

        /// <summary>
        /// The current selection in pixels; the axis not adjusted keeps its given extent.
        /// </summary>
        public Rectangle Selection
        {
            get
            {
                int low = Math.Min(first, second), high = Math.Max(first, second);
                return adjustmentMode == AdjustmentMode.X_Axis
                    ? new Rectangle(low, original.Y, high - low, original.Height)
                    : new Rectangle(original.X, low, original.Width, high - low);
            }
        }

        private int position(MouseEventArgs e)
        {
            return adjustmentMode == AdjustmentMode.X_Axis ? e.X : e.Y;
        }

        /// <summary>
        /// 1 for the first edge, 2 for the second, 0 when the position grips neither.
        /// </summary>
        private int edgeAt(int pos)
        {
            int toFirst = Math.Abs(pos - first), toSecond = Math.Abs(pos - second);
            if (Math.Min(toFirst, toSecond) > GRIP)
            {
                return 0;
            }
            return toFirst <= toSecond ? 1 : 2;
        }

        private int clamp(int pos)
        {
            if (boundaries.IsEmpty)
            {
                return pos;
            }
            return adjustmentMode == AdjustmentMode.X_Axis
                ? Math.Max(boundaries.Left, Math.Min(boundaries.Right, pos))
                : Math.Max(boundaries.Top, Math.Min(boundaries.Bottom, pos));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            draggedEdge = e.Button == MouseButtons.Left ? edgeAt(position(e)) : 0;
            centre = (first + second) / 2.0;
            if (draggedEdge == 0)
            {
                Visible = false;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (draggedEdge == 0)
            {
                if (edgeAt(position(e)) == 0)
                {
                    Visible = false;
                }
                return;
            }
            int pos = clamp(position(e));
            int mirror = (int)Math.Round(2 * centre - pos);
            if (draggedEdge == 1)
            {
                first = pos;
                second = mirrored ? mirror : second;
            }
            else
            {
                second = pos;
                first = mirrored ? mirror : first;
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (draggedEdge != 0)
            {
                draggedEdge = 0;
                Visible = false;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(Selection, adjustmentMode));
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (draggedEdge == 0)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// A control cannot see through to its siblings, so the chart beneath is drawn into a
        /// picture when the overlay appears and painted as its background.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (background != null)
            {
                background.Dispose();
                background = null;
            }
            if (Visible && Parent != null && Width > 0 && Height > 0)
            {
                background = new Bitmap(Width, Height);
                for (int i = Parent.Controls.Count - 1; i >= 0; i--)
                {
                    Control sibling = Parent.Controls[i];
                    if (sibling != this && sibling.Visible && sibling.Width > 0 && sibling.Height > 0)
                    {
                        sibling.DrawToBitmap(background, new Rectangle(sibling.Left - Left, sibling.Top - Top, sibling.Width, sibling.Height));
                    }
                }
            }
            else
            {
                draggedEdge = 0;
            }
            base.OnVisibleChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (background != null)
            {
                e.Graphics.DrawImageUnscaled(background, 0, 0);
            }
            Rectangle area = boundaries.IsEmpty ? ClientRectangle : boundaries;
            Rectangle s = Selection;
            Rectangle band = adjustmentMode == AdjustmentMode.X_Axis
                ? new Rectangle(s.X, area.Top, s.Width, area.Height)
                : new Rectangle(area.Left, s.Y, area.Width, s.Height);
            using (Brush fill = new SolidBrush(Color.FromArgb(40, TemplateColors.TELVOTRO_GREEN)))
            using (Pen edge = new Pen(TemplateColors.TELVOTRO_GREEN, 2) { DashStyle = DashStyle.Dash })
            {
                e.Graphics.FillRectangle(fill, band);
                if (adjustmentMode == AdjustmentMode.X_Axis)
                {
                    e.Graphics.DrawLine(edge, first, area.Top, first, area.Bottom);
                    e.Graphics.DrawLine(edge, second, area.Top, second, area.Bottom);
                }
                else
                {
                    e.Graphics.DrawLine(edge, area.Left, first, area.Right, first);
                    e.Graphics.DrawLine(edge, area.Left, second, area.Right, second);
                }
            }
        }
    }
}
