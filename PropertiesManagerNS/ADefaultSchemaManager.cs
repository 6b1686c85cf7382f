using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PropertiesManagerNS
{
    /// <summary>
    /// Remembers, per kind of settings profile (its type), which stored schema is the default, in
    /// the file DefaultSchemas.txt of the storage path: one line per profile type,
    /// type|schema name|file name. A profile type without a line, or whose schema file is gone from
    /// its storage directory, has the factory default.
    /// </summary>
    public abstract class ADefaultSchemaManager
    {
        private readonly string storageFile;

        protected ADefaultSchemaManager(string storagePath)
        {
            Directory.CreateDirectory(storagePath);
            storageFile = Path.Combine(storagePath, "DefaultSchemas.txt");
        }

        protected abstract string getFactoryDefaultSchemaName(IParentEntry parentEntry);

        protected string doGetDefaultSchemaName(AbstractPropertiesProfile profile)
        {
            lock (this)
            {
                string[] entry = readEntries().FirstOrDefault(e => e[0] == profile.GetType().FullName);
                if (entry != null && File.Exists(profile.getSchemaStorageDir() + entry[2]))
                {
                    return entry[1];
                }
                return getFactoryDefaultSchemaName(profile);
            }
        }

        /// <summary>
        /// Makes the schema the profile type's default; a null schema returns it to the factory
        /// default.
        /// </summary>
        protected void doAddOrRefreshEntry(AbstractPropertiesProfile profile, BasicSchemaEntry schema)
        {
            lock (this)
            {
                string key = profile.GetType().FullName;
                List<string[]> entries = readEntries().Where(e => e[0] != key).ToList();
                if (schema != null)
                {
                    entries.Add(new[] { key, schema.Name, schema.FileName });
                }
                File.WriteAllLines(storageFile, entries.Select(e => string.Join(PropertiesCollection.DELIMITER.ToString(), e)));
            }
        }

        private List<string[]> readEntries()
        {
            if (!File.Exists(storageFile))
            {
                return new List<string[]>();
            }
            return File.ReadAllLines(storageFile).Select(l => l.Split(PropertiesCollection.DELIMITER)).Where(e => e.Length == 3).ToList();
        }
    }
}
