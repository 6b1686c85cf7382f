/*
 * Holds a typed value with a name, description, sorting key, minimum software version and enabled
 * flag, and raises change events around writes. set raises ValueChanging first so handlers can
 * veto the write; ValueChanged is then raised only for a real change or a veto, with internal
 * subscribers notified before public ones. update copies metadata from another property of the
 * same closed generic type and then calls the subclass hook doUpdate, leaving the stored value to
 * that hook. Display names come from an optional override map keyed by the object's ToString,
 * falling back to doGetDisplayName.
 */
using EnvironmentVariables;
using PropertiesManagerNS.Serialization;
using System;
using System.Collections.Generic;

namespace PropertiesManagerNS
{
    public abstract class AProperty<T> : IProperty, IDisposable
    {
        protected T value;
        protected string name;
        protected string description;
        protected string sortingKey;
        protected SoftwareVersionType version = SoftwareVersionType.ALL;
        /// <summary>
        /// Maps o.ToString() to display text; while null, every lookup falls through to
        /// doGetDisplayName.
        /// </summary>
        private Dictionary<String, string> displayNameOverride;

        private bool enabled = true;
        public AProperty(T v, String name, string description = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null)
        {
            value = v;
            this.name = name;
            this.description = description;
            this.sortingKey = sortingKey;
            this.version = version;
        }

        public bool Enabled { get { return enabled; } set { enabled = value; } }

        public SoftwareVersionType SoftwareVersion { get { return version; } set { version = value; } }

        public void Dispose()
        {
            // Drops every subscriber of all three events so the property keeps no references to
            // listeners.
            this.ValueChanged = null;
            this.ValueChangedInternal = null;
            this.ValueChanging = null;
        }

        public virtual bool isVisible(SoftwareVersionType version)
        {
            // Compares by the enum's underlying numeric order: the requested version must be at or
            // above this property's version, and the property must be enabled.
            return version >= this.version && this.enabled;
        }

        public virtual void update(IProperty newProp)
        {
            // A property of another closed type, such as AProperty<string> passed to an
            // AProperty<int>, is ignored entirely; the value field is never copied here.
            if (newProp is AProperty<T>)
            {
                AProperty<T> p = newProp as AProperty<T>;
                name = p.name;
                description = p.description;
                sortingKey = p.sortingKey;
                version = p.version;
                this.Enabled = newProp.Enabled;
                this.doUpdate(newProp);
            }
        }


        protected abstract void doUpdate(IProperty newProp);

        internal event ValueChangedEventHandler ValueChangedInternal;
        public event ValueChangedEventHandler ValueChanged;
        public event ValueChangingEventHandler ValueChanging;
        #region events dispatchers

        protected virtual void OnValueChanging(ValueChangingEventArgs e)
        {
            if (ValueChanging != null)
                ValueChanging(this, e);
        }

        virtual public bool hasSubCollection()
        {
            return false;
        }

        virtual public object getBaseObjectForSubPropertiesCollection()
        {
            return null;
        }

        protected virtual void OnValueChanged(ValueChangedEventArgs e)
        {
            // Internal subscribers run before public ones.
            if (ValueChangedInternal != null)
                ValueChangedInternal(this, e);

            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        public virtual void clearEventHandler()
        {
            // Only the internal event is cleared; ValueChanged and ValueChanging subscribers stay
            // attached.
            ValueChangedInternal = null;
        }
        #endregion


        #region Get and Set

        public String getDescription()
        {
            return description;
        }

        public String getSortingKey()
        {
            if (sortingKey != null) return sortingKey;
            // Without an explicit key the name gets an underscore prefix, so a property named
            // "Speed" sorts as "_Speed".
            return "_" + name;
        }

        public T get()
        {
            return value;
        }

        public string getValueString()
        {
            T val = this.get();
            if(val == null)
            {
                return "null";
            }
            else
            {
                return val.ToString();
            }
        }

        public virtual bool set(T v)
        {
            ValueChangingEventArgs o = new ValueChangingEventArgs(this, value, v);
            OnValueChanging(o);
            // There are three outcomes. If the write is not vetoed and the value differs, it is
            // stored and ValueChanged reports the new value. If it is vetoed, the old value is
            // kept and ValueChanged carries it with Cancelled true. If it is not vetoed but the
            // value is equal, no ValueChanged is raised. object.Equals handles null on either
            // side.
            if (!o.Cancel && !object.Equals(value, v))
            {
                this.value = v;
                OnValueChanged(new ValueChangedEventArgs(this, v, false));
            }
            else if (o.Cancel)
            {
                OnValueChanged(new ValueChangedEventArgs(this, value, o.Cancel));
            }
            // True unless vetoed, so setting an equal value still returns true.
            return !o.Cancel;
        }

        internal void tmpSet(T v)
        {
            // Writes the field without raising ValueChanging or ValueChanged.
            this.value = v;
        }
        #endregion

        public String getName()
        {
            return name;
        }

        public override string ToString()
        {
            return getValueString();
        }


        public string getDisplayName(object o)
        {
            // ToString is called before the lookup, so o cannot be null.
            string key = o.ToString();
            string val;
            if (displayNameOverride == null || !displayNameOverride.TryGetValue(key, out val))
            {
                val = this.doGetDisplayName(o);
            }
            return val;
        }

        protected virtual string doGetDisplayName(object o)
        {
            return o.ToString();
        }

        public void setDisplayNameOverride(Dictionary<string, string> names)
        {
            this.displayNameOverride = names;
        }

        protected static SoftwareVersionType parseVersion(String s)
        {
            SoftwareVersionType version;
            // Strings that Enum.TryParse rejects, including null, fall back to ALL.
            if (Enum.TryParse<SoftwareVersionType>(s, out version))
                return version;
            return SoftwareVersionType.ALL;
        }
    }
}
