using System;

namespace PropertiesManagerNS
{
    /// <summary>
    /// A stored schema: its name and the name of its file in the parent's storage directory.
    /// </summary>
    public class BasicSchemaEntry
    {
        public BasicSchemaEntry(String name, String fileName)
        {
            Name = name;
            FileName = fileName;
        }

        public String Name { get; private set; }

        public String FileName { get; private set; }
    }
}
