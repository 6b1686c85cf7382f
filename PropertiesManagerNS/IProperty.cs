/*
 * IProperty carries the metadata used to list, sort and filter properties by software version.
 * IProperty<T> adds typed get/set plus the before-change and after-change events.
 */
using EnvironmentVariables;

namespace PropertiesManagerNS
{
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
    public delegate void ValueChangingEventHandler(object sender, ValueChangingEventArgs e);

    public interface IProperty
    {
        string getName();
        bool Enabled { get; set;  }
        string getDescription();
        string getSortingKey();
        string getDisplayName(object o);
        bool isVisible(SoftwareVersionType version);
    }

    public interface IProperty<T> : IProperty
    {
        event ValueChangedEventHandler ValueChanged;
        event ValueChangingEventHandler ValueChanging;
        bool @set(T v);
        T get();
    }
}
