/*
 * Marker attributes for fields. SubSchemaProperty carries no data. CollectionProperty names a
 * collection, a grouping key and whether sub-collections are shown.
 */
using System;
using EnvironmentVariables;
using System.Windows.Forms;


namespace PropertiesManagerNS
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SubSchemaProperty : System.Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CollectionProperty : System.Attribute
    {
        private String collectionName;
        private string groupingKey;

        private bool showSubCollections = true;

        public CollectionProperty(String collectionName, string groupingKey = null, bool showSubCollections = true)
        {
            this.collectionName = collectionName;
            this.showSubCollections = showSubCollections;
            // A null or empty key falls back to the collection name, so CollectionProperty("Axes")
            // groups under "Axes".
            if (string.IsNullOrEmpty(groupingKey))
            {
                groupingKey = collectionName;
            }
            this.groupingKey = groupingKey;
        }

        public String getCollectionName()
        {
            return collectionName;
        }

        public string getGroupingKey()
        {
            return groupingKey;
        }

        public bool ShowSubCollections { get { return showSubCollections; } }

    }
}
