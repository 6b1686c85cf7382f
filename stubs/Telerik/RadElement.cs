// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
// The element tree: light objects inside a control that hold look and layout values; the
// control that owns the tree paints them and routes the mouse to them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>
    /// Whether an element is painted (Visible), keeps its place unpainted (Hidden) or is left out
    /// (Collapsed).
    /// </summary>
    public enum ElementVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    /// <summary>
    /// A node of a control's element tree. Setting a value repaints the owning control.
    /// Subclasses build their fixed children in CreateChildElements, which the constructor calls.
    /// </summary>
    public class RadElement
    {
        private readonly RadElementCollection children;
        private ElementVisibility visibility = ElementVisibility.Visible;
        private Color backColor = Color.Empty;
        private Color foreColor = Color.Empty;
        private Font font;
        private Point location = Point.Empty;
        private Size size = Size.Empty;
        private bool autoSize = true;
        private string text = "";

        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event EventHandler Click;

        public RadElement()
        {
            children = new RadElementCollection(this);
            CreateChildElements();
        }

        /// <summary>Builds the fixed children; called once from the constructor.</summary>
        protected virtual void CreateChildElements()
        {
        }

        public RadElement Parent { get; internal set; }

        public RadElementCollection Children
        {
            get { return children; }
        }

        public object Tag { get; set; }

        public string Name { get; set; }

        public ElementVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; OnElementChanged(); }
        }

        public virtual string Text
        {
            get { return text; }
            set { text = value ?? ""; OnElementChanged(); }
        }

        public virtual Color BackColor
        {
            get { return backColor; }
            set { backColor = value; OnElementChanged(); }
        }

        public virtual Color ForeColor
        {
            get { return foreColor.IsEmpty ? (Parent != null ? Parent.ForeColor : SystemColors.ControlText) : foreColor; }
            set { foreColor = value; OnElementChanged(); }
        }

        public virtual Font Font
        {
            get { return font ?? (Parent != null ? Parent.Font : Control.DefaultFont); }
            set { font = value; OnElementChanged(); }
        }

        /// <summary>Position inside the parent element, in pixels.</summary>
        public Point Location
        {
            get { return location; }
            set { location = value; OnElementChanged(); }
        }

        /// <summary>The size used when AutoSize is off.</summary>
        public Size Size
        {
            get { return size; }
            set { size = value; OnElementChanged(); }
        }

        public bool AutoSize
        {
            get { return autoSize; }
            set { autoSize = value; OnElementChanged(); }
        }

        /// <summary>The smallest size the element (and a root element's control) may take.</summary>
        public virtual Size MinSize { get; set; }

        /// <summary>When true, mouse input on this element also goes to its parent.</summary>
        public bool NotifyParentOnMouseInput { get; set; }

        public RadElement GetChildAt(int index)
        {
            return children[index];
        }

        /// <summary>All descendants of the given type (or a subtype), depth first.</summary>
        public List<RadElement> GetChildrenByType(Type type)
        {
            List<RadElement> found = new List<RadElement>();
            foreach (RadElement child in children)
            {
                if (type.IsInstanceOfType(child))
                {
                    found.Add(child);
                }
                found.AddRange(child.GetChildrenByType(type));
            }
            return found;
        }

        /// <summary>Size that the element takes when painted: measured when AutoSize is on.</summary>
        internal virtual Size GetDesiredSize()
        {
            return size;
        }

        /// <summary>Repaints the owning control and tells the root about the change.</summary>
        protected virtual void OnElementChanged()
        {
            RadElement e = this;
            while (e.Parent != null)
            {
                e = e.Parent;
            }
            RootRadElement root = e as RootRadElement;
            if (root != null)
            {
                root.RaiseChanged(this);
            }
        }

        internal void NotifyChanged()
        {
            OnElementChanged();
        }

        /// <summary>Paints this element inside bounds (in the control's coordinates).</summary>
        protected virtual void PaintElement(Graphics g, Rectangle bounds)
        {
        }

        /// <summary>Paints this element at origin plus Location, then its visible children.</summary>
        internal void Paint(Graphics g, Point origin)
        {
            if (visibility != ElementVisibility.Visible)
            {
                return;
            }
            Rectangle bounds = new Rectangle(new Point(origin.X + location.X, origin.Y + location.Y), GetDesiredSize());
            PaintElement(g, bounds);
            foreach (RadElement child in children)
            {
                child.Paint(g, bounds.Location);
            }
        }

        protected virtual void OnMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null)
            {
                MouseDown(this, e);
            }
        }

        protected virtual void OnMouseUp(MouseEventArgs e)
        {
            if (MouseUp != null)
            {
                MouseUp(this, e);
            }
        }

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }

        /// <summary>Entry points for the owning control, which hit-tests the mouse.</summary>
        internal void RaiseMouseDown(MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        internal void RaiseMouseUp(MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        internal void RaiseClick(EventArgs e)
        {
            OnClick(e);
        }
    }

    /// <summary>
    /// The children of an element; adding sets the child's Parent and repaints.
    /// </summary>
    public class RadElementCollection : Collection<RadElement>
    {
        private readonly RadElement owner;

        public RadElementCollection(RadElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, RadElement item)
        {
            base.InsertItem(index, item);
            item.Parent = owner;
            owner.NotifyChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
            owner.NotifyChanged();
        }
    }

    /// <summary>
    /// The top of a control's element tree. It knows its control: MinSize goes to the control's
    /// MinimumSize, and each change of an element below raises ElementChanged and repaints.
    /// </summary>
    public class RootRadElement : RadElement
    {
        public RootRadElement(Control owner)
        {
            Owner = owner;
        }

        public Control Owner { get; private set; }

        internal event EventHandler ElementChanged;

        /// <summary>Elements without a font of their own take the control's.</summary>
        public override Font Font
        {
            get { return Owner != null ? Owner.Font : base.Font; }
            set { if (Owner != null) { Owner.Font = value; } else { base.Font = value; } }
        }

        public override Color ForeColor
        {
            get { return Owner != null ? Owner.ForeColor : base.ForeColor; }
            set { if (Owner != null) { Owner.ForeColor = value; } else { base.ForeColor = value; } }
        }

        public override Size MinSize
        {
            get { return Owner != null ? Owner.MinimumSize : base.MinSize; }
            set
            {
                base.MinSize = value;
                if (Owner != null)
                {
                    Owner.MinimumSize = value;
                }
            }
        }

        internal void RaiseChanged(RadElement changed)
        {
            if (ElementChanged != null)
            {
                ElementChanged(changed, EventArgs.Empty);
            }
            if (Owner != null)
            {
                Owner.Invalidate();
            }
        }
    }

    /// <summary>
    /// An element that a user can pick, such as a menu item.
    /// </summary>
    public class RadItem : RadElement
    {
        public string AccessibleName { get; set; }

        public string AccessibleDescription { get; set; }
    }

    /// <summary>
    /// The items of a control (a split button's menu); Owner repaints when they change.
    /// </summary>
    public class RadItemOwnerCollection : Collection<RadItem>
    {
        internal event EventHandler Changed;

        public void AddRange(params RadItem[] items)
        {
            foreach (RadItem item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, RadItem item)
        {
            base.InsertItem(index, item);
            OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }
}
