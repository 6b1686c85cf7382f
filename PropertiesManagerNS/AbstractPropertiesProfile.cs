using EnvironmentVariables;
using System;
using System.IO;

namespace PropertiesManagerNS
{
    /// <summary>
    /// A settings profile: a class whose IProperty fields are its settings. It is saved as a .prop
    /// file, the profile's type on the first line and then one line per property
    /// (PropertiesCollection.save), and load rebuilds the profile with the properties its code
    /// declares, holding the stored values.
    /// </summary>
    public abstract class AbstractPropertiesProfile : IParentEntry
    {
        public abstract string getSchemaStorageDir();

        /// <summary>
        /// The profile's properties visible in the given software version.
        /// </summary>
        public PropertiesCollection getPropertiesCollection(SoftwareVersionType version)
        {
            PropertiesCollection collection = new PropertiesCollection(version, GetType().Name, "", false);
            PropertiesCollection.parse(this, collection);
            return collection;
        }

        public void save(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.WriteLine(GetType().AssemblyQualifiedName);
                getPropertiesCollection(SoftwareVersionType.ALL).save(writer);
            }
        }

        /// <summary>
        /// Throws when the file cannot be read or names no profile type.
        /// </summary>
        public static AbstractPropertiesProfile load(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                Type type = Type.GetType(reader.ReadLine(), true);
                AbstractPropertiesProfile profile = (AbstractPropertiesProfile)Activator.CreateInstance(type, true);
                PropertiesCollection collection = new PropertiesCollection(SoftwareVersionType.ALL, type.Name, "", true);
                PropertiesCollection.parse(profile, collection);
                collection.load(reader);
                return profile;
            }
        }
    }
}
