// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls
{
    /// <summary>DropDown lets the user type; DropDownList only picks from the items.</summary>
    public enum RadDropDownStyle
    {
        DropDown,
        DropDownList
    }
}

namespace Telerik.WinControls.UI.Data
{
    /// <summary>The new position of a list's current item.</summary>
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int position)
        {
            Position = position;
        }

        public int Position { get; private set; }
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// One entry of a drop-down list: Text is shown, Value is the data behind it (may be null).
    /// </summary>
    public class RadListDataItem
    {
        private string text = "";
        private Font font;

        public RadListDataItem()
        {
        }

        public RadListDataItem(string text)
        {
            this.text = text ?? "";
        }

        public RadListDataItem(string text, object value)
            : this(text)
        {
            Value = value;
        }

        /// <summary>The list that holds the item, or null.</summary>
        internal RadDropDownList Owner { get; set; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                if (Owner != null)
                {
                    Owner.RefreshItem(this);
                }
            }
        }

        public object Value { get; set; }

        public bool TextWrap { get; set; }

        public Font Font
        {
            get { return font ?? (Owner != null ? Owner.Font : Control.DefaultFont); }
            set { font = value; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// The element that draws one item in the open list. Data is the item shown; a subclass may
    /// paint more and react to clicks (given in the item's own coordinates).
    /// </summary>
    public class RadListVisualItem : RadElement
    {
        public RadListDataItem Data { get; internal set; }

        public bool Selected { get; internal set; }

        /// <summary>Draws the item's Text on the row; subclasses override to draw more.</summary>
        public virtual void PaintItem(Graphics g, Rectangle bounds, Font font, Color foreColor)
        {
            string text = Data != null ? Data.Text : Text;
            TextRenderer.DrawText(g, text, font, bounds, foreColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
        }

        /// <summary>Called when the row is picked with the mouse at location (row coordinates).</summary>
        public virtual void ItemClicked(Point location, Size rowSize)
        {
            RaiseClick(EventArgs.Empty);
        }
    }

    /// <summary>Lets a handler supply the visual item that draws a row.</summary>
    public class CreatingVisualListItemEventArgs : EventArgs
    {
        public RadListVisualItem VisualItem { get; set; }
    }

    public delegate void CreatingVisualListItemEventHandler(object sender, CreatingVisualListItemEventArgs args);

    /// <summary>
    /// The items of a RadDropDownList, kept in the ComboBox's own item list.
    /// </summary>
    public class RadListDataItemCollection : IEnumerable<RadListDataItem>
    {
        private readonly RadDropDownList owner;

        internal RadListDataItemCollection(RadDropDownList owner)
        {
            this.owner = owner;
        }

        public void Add(RadListDataItem item)
        {
            item.Owner = owner;
            owner.BaseItems.Add(item);
        }

        public bool Remove(RadListDataItem item)
        {
            if (!owner.BaseItems.Contains(item))
            {
                return false;
            }
            owner.BaseItems.Remove(item);
            owner.ForgetVisualItem(item);
            item.Owner = null;
            return true;
        }

        public IEnumerator<RadListDataItem> GetEnumerator()
        {
            List<RadListDataItem> copy = new List<RadListDataItem>();
            foreach (object o in owner.BaseItems)
            {
                copy.Add((RadListDataItem)o);
            }
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A ComboBox of RadListDataItems. SelectedIndexChanged (with the new position) fires on every
    /// change, by the user or by code. SelectedValue picks the item whose Value equals the given
    /// one, or, for items without a Value, whose Text does. When CreatingVisualListItem has a
    /// handler, the list is drawn by the visual items it supplies, and a picked row is told where
    /// it was clicked.
    /// </summary>
    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        private readonly RadListDataItemCollection items;
        private readonly Dictionary<RadListDataItem, RadListVisualItem> visualItems = new Dictionary<RadListDataItem, RadListVisualItem>();
        private CreatingVisualListItemEventHandler creatingVisualListItem;
        private bool allowShowFocusCues = true;

        public new event PositionChangedEventHandler SelectedIndexChanged;

        public RadDropDownList()
        {
            items = new RadListDataItemCollection(this);
            base.DropDownStyle = ComboBoxStyle.DropDown;
        }

        /// <summary>Set to supply the visual item of each row; turns on drawing by visual items.</summary>
        public event CreatingVisualListItemEventHandler CreatingVisualListItem
        {
            add
            {
                creatingVisualListItem += value;
                DrawMode = DrawMode.OwnerDrawFixed;
            }
            remove
            {
                creatingVisualListItem -= value;
            }
        }

        internal ObjectCollection BaseItems
        {
            get { return base.Items; }
        }

        public new RadListDataItemCollection Items
        {
            get { return items; }
        }

        public new RadListDataItem SelectedItem
        {
            get { return base.SelectedItem as RadListDataItem; }
            set { base.SelectedItem = value; }
        }

        public new object SelectedValue
        {
            get
            {
                RadListDataItem item = SelectedItem;
                return item == null ? null : (item.Value ?? item.Text);
            }
            set
            {
                int index = -1;
                int i = 0;
                foreach (RadListDataItem item in items)
                {
                    if (item.Value != null ? Equals(item.Value, value) : Equals(item.Text, value))
                    {
                        index = i;
                        break;
                    }
                    i++;
                }
                SelectedIndex = index;
            }
        }

        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        public bool AllowShowFocusCues
        {
            get { return allowShowFocusCues; }
            set { allowShowFocusCues = value; Invalidate(); }
        }

        protected override bool ShowFocusCues
        {
            get { return allowShowFocusCues && base.ShowFocusCues; }
        }

        internal void RefreshItem(RadListDataItem item)
        {
            int index = base.Items.IndexOf(item);
            if (index >= 0)
            {
                base.RefreshItem(index);
            }
            Invalidate();
        }

        internal void ForgetVisualItem(RadListDataItem item)
        {
            visualItems.Remove(item);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, new PositionChangedEventArgs(SelectedIndex));
            }
        }

        /// <summary>The visual item of a row, made once per item through CreatingVisualListItem.</summary>
        private RadListVisualItem GetVisualItem(RadListDataItem item)
        {
            RadListVisualItem visual;
            if (!visualItems.TryGetValue(item, out visual))
            {
                CreatingVisualListItemEventArgs args = new CreatingVisualListItemEventArgs();
                if (creatingVisualListItem != null)
                {
                    creatingVisualListItem(this, args);
                }
                visual = args.VisualItem ?? new RadListVisualItem();
                visual.Data = item;
                visualItems[item] = visual;
            }
            return visual;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < base.Items.Count)
            {
                RadListDataItem item = base.Items[e.Index] as RadListDataItem;
                bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
                Color foreColor = selected ? SystemColors.HighlightText : ForeColor;
                if (item == null || (e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit)
                {
                    TextRenderer.DrawText(e.Graphics, GetItemText(base.Items[e.Index]), Font, e.Bounds, foreColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
                }
                else
                {
                    RadListVisualItem visual = GetVisualItem(item);
                    visual.Selected = selected;
                    visual.PaintItem(e.Graphics, e.Bounds, item.Font, foreColor);
                }
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }

        /// <summary>A row picked with the mouse is told where, in row coordinates, it was hit.</summary>
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            RadListDataItem item = SelectedItem;
            if (item != null && DrawMode != DrawMode.Normal)
            {
                Point inList = PointToClient(Control.MousePosition);
                int rowWidth = Math.Max(DropDownWidth, Width);
                if (inList.X >= 0 && inList.X < rowWidth && (inList.Y >= Height || inList.Y < 0))
                {
                    GetVisualItem(item).ItemClicked(new Point(inList.X, ItemHeight / 2), new Size(rowWidth, ItemHeight));
                }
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
