/*
 * Arguments for two-phase change notification. ValueChangingEventArgs goes out before a write, and
 * a handler setting Cancel vetoes it. ValueChangedEventArgs reports the resulting value, and
 * Cancelled tells whether the write was vetoed.
 */
using System;

namespace PropertiesManagerNS
{
    public class ValueChangedEventArgs : EventArgs
    {
        public object value { get; set; }
        public Object PropertyItem { get; set; }
        public readonly bool Cancelled;

        public ValueChangedEventArgs(object propertyItem, object value, bool cancelled = false) : base()
        {
            this.value = value;
            this.Cancelled = cancelled;
            this.PropertyItem = propertyItem;
        }
    }

    public class ValueChangingEventArgs : EventArgs
    {
        public object oldValue { get; set; }
        public object newValue { get; set; }
        public bool Cancel { get; set; }
        public Object PropertyItem { get; set; }

        public ValueChangingEventArgs(object propertyItem, object oldValue, object newValue) : base()
        {
            // Starts false, so the write proceeds unless a handler sets it.
            this.Cancel = false;
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.PropertyItem = propertyItem;
        }
    }
}
