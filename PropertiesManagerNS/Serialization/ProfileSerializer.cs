using EnvironmentVariables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PropertiesManagerNS.Serialization
{
    /// <summary>
    /// Writes an object with its IProperty fields as one '{...}' text and rebuilds it: the type name,
    /// then each field's line (as PropertiesCollection saves it), joined by the DELIMITER, with
    /// '{', '}', the DELIMITER and line breaks escaped inside, so that the text holds no brace but
    /// its first and last character, however deeply sub-objects nest. null is "{}".
    /// </summary>
    public static class ProfileSerializer
    {
        /// <summary>
        /// typeName is the type written for the object; empty for the object's own type.
        /// </summary>
        public static string serialize(object o, string typeName)
        {
            if (o == null)
            {
                return "{}";
            }
            if (string.IsNullOrEmpty(typeName))
            {
                typeName = o.GetType().AssemblyQualifiedName;
            }
            PropertiesCollection collection = new PropertiesCollection(SoftwareVersionType.ALL, "", "", true);
            PropertiesCollection.parse(o, collection);
            IEnumerable<string> parts = new[] { typeName }.Concat(collection.getLines());
            return "{" + string.Join(PropertiesCollection.DELIMITER.ToString(), parts.Select(p => PropertiesCollection.escape(p, true))) + "}";
        }

        /// <summary>
        /// Creates the written type through its parameterless constructor, so that its properties are
        /// the ones its code declares, and loads the stored lines into them. "{}" gives null.
        /// </summary>
        public static object deserialize(string s)
        {
            s = s.Trim();
            if (!s.StartsWith("{") || !s.EndsWith("}"))
            {
                throw new FormatException("Not a serialized object: " + s);
            }
            s = s.Substring(1, s.Length - 2);
            if (s.Length == 0)
            {
                return null;
            }
            string[] parts = s.Split(PropertiesCollection.DELIMITER).Select(PropertiesCollection.unescape).ToArray();
            Type type = Type.GetType(parts[0], true);
            object o = Activator.CreateInstance(type, true);
            PropertiesCollection collection = new PropertiesCollection(SoftwareVersionType.ALL, "", "", true);
            PropertiesCollection.parse(o, collection);
            collection.setLines(parts.Skip(1));
            return o;
        }
    }
}
