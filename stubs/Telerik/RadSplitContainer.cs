// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI.Docking;

namespace Telerik.WinControls.UI.Docking
{
    /// <summary>Auto panels share the free space; an Absolute panel keeps its AbsoluteSize.</summary>
    public enum SplitPanelSizeMode
    {
        Auto,
        Absolute
    }
}

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// How a SplitPanel is sized in its container: SizeMode with AbsoluteSize, or (Auto) a share
    /// of the free space weighted by 1 + AutoSizeScale.Width, corrected by SplitterCorrection.
    /// </summary>
    public class SplitPanelSizeInfo
    {
        private SplitPanelSizeMode sizeMode = SplitPanelSizeMode.Auto;
        private Size absoluteSize = new Size(150, 150);
        private SizeF autoSizeScale = SizeF.Empty;
        private Size splitterCorrection = Size.Empty;

        internal event EventHandler Changed;

        public SplitPanelSizeMode SizeMode
        {
            get { return sizeMode; }
            set { sizeMode = value; OnChanged(); }
        }

        public Size AbsoluteSize
        {
            get { return absoluteSize; }
            set { absoluteSize = value; OnChanged(); }
        }

        public SizeF AutoSizeScale
        {
            get { return autoSizeScale; }
            set { autoSizeScale = value; OnChanged(); }
        }

        public Size SplitterCorrection
        {
            get { return splitterCorrection; }
            set { splitterCorrection = value; OnChanged(); }
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// One pane of a RadSplitContainer: a Panel that carries its SizeInfo.
    /// </summary>
    public class SplitPanel : Panel, ISupportInitialize
    {
        private readonly RootRadElement rootElement;
        private readonly SplitPanelSizeInfo sizeInfo = new SplitPanelSizeInfo();

        public SplitPanel()
        {
            rootElement = new RootRadElement(this);
            sizeInfo.Changed += (s, e) =>
            {
                if (Parent != null)
                {
                    Parent.PerformLayout();
                }
            };
        }

        public RootRadElement RootElement
        {
            get { return rootElement; }
        }

        public SplitPanelSizeInfo SizeInfo
        {
            get { return sizeInfo; }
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

    /// <summary>
    /// A Panel that lays its SplitPanels side by side, left to right in the order added, with a
    /// splitter of SplitterWidth between two; dragging a splitter makes the pane left of it
    /// Absolute at the new width.
    /// </summary>
    public class RadSplitContainer : Panel, ISupportInitialize
    {
        private readonly RootRadElement rootElement;
        private int splitterWidth = 4;
        private SplitPanel dragged;
        private int dragStartX;
        private int dragStartWidth;

        public RadSplitContainer()
        {
            rootElement = new RootRadElement(this);
        }

        public RootRadElement RootElement
        {
            get { return rootElement; }
        }

        public int SplitterWidth
        {
            get { return splitterWidth; }
            set { splitterWidth = Math.Max(0, value); PerformLayout(); }
        }

        private SplitPanel[] GetPanels()
        {
            System.Collections.Generic.List<SplitPanel> panels = new System.Collections.Generic.List<SplitPanel>();
            foreach (Control c in Controls)
            {
                SplitPanel p = c as SplitPanel;
                if (p != null && p.Visible)
                {
                    panels.Add(p);
                }
            }
            return panels.ToArray();
        }

        /// <summary>
        /// Panels are always laid out side by side here. The Telerik container also stacks them top
        /// to bottom when its Orientation is Horizontal, and this stub has no Orientation.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            SplitPanel[] panels = GetPanels();
            if (panels.Length == 0)
            {
                base.OnLayout(levent);
                return;
            }
            Rectangle area = DisplayRectangle;
            int free = area.Width - splitterWidth * (panels.Length - 1);
            float weights = 0;
            foreach (SplitPanel p in panels)
            {
                if (p.SizeInfo.SizeMode == SplitPanelSizeMode.Absolute)
                {
                    free -= p.SizeInfo.AbsoluteSize.Width;
                }
                else
                {
                    free -= p.SizeInfo.SplitterCorrection.Width;
                    weights += Math.Max(0.01f, 1f + p.SizeInfo.AutoSizeScale.Width);
                }
            }
            int x = area.Left;
            for (int i = 0; i < panels.Length; i++)
            {
                SplitPanel p = panels[i];
                int width;
                if (p.SizeInfo.SizeMode == SplitPanelSizeMode.Absolute)
                {
                    width = p.SizeInfo.AbsoluteSize.Width;
                }
                else
                {
                    float weight = Math.Max(0.01f, 1f + p.SizeInfo.AutoSizeScale.Width);
                    width = (int)(Math.Max(0, free) * weight / weights) + p.SizeInfo.SplitterCorrection.Width;
                }
                width = Math.Max(0, Math.Min(width, area.Right - x));
                p.SetBounds(x, area.Top, width, area.Height);
                x += width + splitterWidth;
            }
        }

        private SplitPanel PanelLeftOfSplitter(int x)
        {
            SplitPanel[] panels = GetPanels();
            for (int i = 0; i < panels.Length - 1; i++)
            {
                if (x >= panels[i].Right && x < panels[i].Right + Math.Max(1, splitterWidth))
                {
                    return panels[i];
                }
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            dragged = e.Button == MouseButtons.Left ? PanelLeftOfSplitter(e.X) : null;
            if (dragged != null)
            {
                dragStartX = e.X;
                dragStartWidth = dragged.Width;
                Capture = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragged != null)
            {
                int width = Math.Max(dragged.MinimumSize.Width, dragStartWidth + e.X - dragStartX);
                dragged.SizeInfo.SizeMode = SplitPanelSizeMode.Absolute;
                dragged.SizeInfo.AbsoluteSize = new Size(width, dragged.Height);
            }
            else
            {
                Cursor = PanelLeftOfSplitter(e.X) != null ? Cursors.VSplit : Cursors.Default;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragged = null;
            Capture = false;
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
