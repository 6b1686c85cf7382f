using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CachingFramework
{
    /// <summary>
    /// Stores a map of keyed items in one binary file and reads it back whole.
    /// </summary>
    public static class SerializedStoreManager<T>
    {
        /// <summary>
        /// Writes the map to the path, replacing any file there.
        /// </summary>
        public static void SaveItems(Dictionary<string, T> items, string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                new BinaryFormatter().Serialize(stream, items);
            }
        }

        /// <summary>
        /// Reads a map written by SaveItems.
        /// </summary>
        public static Dictionary<string, T> LoadItems(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (Dictionary<string, T>)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
