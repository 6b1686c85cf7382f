using EnvironmentVariables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace PropertiesManagerNS
{
    /// <summary>
    /// The properties of an object (its IProperty fields, gathered by parse), shown for one software
    /// version, grouped into sub-collections by [CollectionProperty], and saved and loaded as one line
    /// per property: the field's key, DELIMITER, then the property's own text (ToString) with
    /// backslashes and line breaks escaped. Loading keeps the properties the code declared: each
    /// stored line is read by its property type's parse, takes the declared metadata through update,
    /// and hands its value over, so that a changed description or range in the code wins over the
    /// file while the user's value stays.
    /// </summary>
    public class PropertiesCollection : IEnumerable<IProperty>
    {
        /// <summary>
        /// Field separator of the one-line text form. Not ',', '.', '=' or ' ' (in type names), not
        /// '{' or '}' (sub-objects) and not '$' (parsing rules); '|' is also no valid path character.
        /// </summary>
        public static readonly char DELIMITER = '|';

        private delegate bool Restorer(string line, IProperty declared);

        private static readonly Dictionary<Type, Restorer> RESTORERS = new Dictionary<Type, Restorer>
        {
            { typeof(IntProperty), (l, d) => restore(IntProperty.parse(l), d) },
            { typeof(DoubleProperty), (l, d) => restore(DoubleProperty.parse(l), d) },
            { typeof(StringProperty), (l, d) => restore(StringProperty.parse(l), d) },
            { typeof(StringAutoFillProperty), (l, d) => restore(StringAutoFillProperty.parse(l), d) },
            { typeof(DirectoryProperty), (l, d) => restore(DirectoryProperty.parse(l), d) },
            { typeof(FileProperty), (l, d) => restore(FileProperty.parse(l), d) },
            { typeof(BoolProperty), (l, d) => restore(BoolProperty.parse(l), d) },
            { typeof(EnumProperty), (l, d) => restore(EnumProperty.parse(l), d) },
            { typeof(ObjectProperty), (l, d) => restore(ObjectProperty.parse(l), d) },
            { typeof(ChoiceProperty), (l, d) => restore(ChoiceProperty.parse(l), d) },
            { typeof(StringParsingRuleProperty), (l, d) => restore(StringParsingRuleProperty.parse(l), d) },
            { typeof(StringNamingPatternProperty), (l, d) => restore(StringNamingPatternProperty.parse(l), d) },
        };

        private readonly SoftwareVersionType version;
        private readonly string name;
        private readonly string description;
        private readonly bool includeInvisible;
        private readonly List<KeyValuePair<string, IProperty>> properties = new List<KeyValuePair<string, IProperty>>();
        private readonly List<PropertiesCollection> subCollections = new List<PropertiesCollection>();
        private string groupingKey;
        private bool showSubCollections = true;

        /// <summary>
        /// Enumerates the properties visible in the given software version, or all of them when
        /// includeInvisible is set.
        /// </summary>
        public PropertiesCollection(SoftwareVersionType version, string name, string description, bool includeInvisible)
        {
            this.version = version;
            this.name = name;
            this.description = description;
            this.includeInvisible = includeInvisible;
        }

        public string getName()
        {
            return name;
        }

        public string getDescription()
        {
            return description;
        }

        /// <summary>
        /// The groups made by [CollectionProperty] fields, each with its grouping key and
        /// ShowSubCollections.
        /// </summary>
        public List<PropertiesCollection> getSubCollections()
        {
            return subCollections;
        }

        public string getGroupingKey()
        {
            return groupingKey;
        }

        public bool ShowSubCollections { get { return showSubCollections; } }

        public IEnumerator<IProperty> GetEnumerator()
        {
            foreach (KeyValuePair<string, IProperty> entry in properties)
            {
                if (includeInvisible || entry.Value.isVisible(version))
                {
                    yield return entry.Value;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds the IProperty fields of o, of any visibility and of its base classes too, keyed by
        /// field name. A [SubSchemaProperty] field's object adds its own properties (keys prefixed by
        /// the field name); a [CollectionProperty] field goes into the sub-collection of that name.
        /// </summary>
        public static void parse(object o, PropertiesCollection into)
        {
            parse(o, into, into, "");
        }

        private static void parse(object o, PropertiesCollection root, PropertiesCollection into, string prefix)
        {
            List<Type> types = new List<Type>();
            for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                types.Insert(0, t);
            }
            foreach (Type t in types)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(o);
                    if (value == null)
                    {
                        continue;
                    }
                    PropertiesCollection target = into;
                    CollectionProperty group = (CollectionProperty)Attribute.GetCustomAttribute(field, typeof(CollectionProperty));
                    if (group != null)
                    {
                        target = into.subCollections.Find(c => c.name == group.getCollectionName());
                        if (target == null)
                        {
                            target = new PropertiesCollection(root.version, group.getCollectionName(), "", root.includeInvisible);
                            target.groupingKey = group.getGroupingKey();
                            target.showSubCollections = group.ShowSubCollections;
                            into.subCollections.Add(target);
                        }
                    }
                    if (value is IProperty)
                    {
                        target.properties.Add(new KeyValuePair<string, IProperty>(prefix + field.Name, (IProperty)value));
                    }
                    else if (Attribute.IsDefined(field, typeof(SubSchemaProperty)))
                    {
                        parse(value, root, target, prefix + field.Name + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Writes one line per property of this collection and its sub-collections.
        /// </summary>
        public void save(TextWriter writer)
        {
            foreach (string line in getLines())
            {
                writer.WriteLine(line);
            }
        }

        /// <summary>
        /// Reads lines written by save into the matching properties; lines of unknown keys, and lines
        /// that their property type cannot parse, leave the declared property as it is.
        /// </summary>
        public void load(TextReader reader)
        {
            List<string> lines = new List<string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lines.Add(line);
            }
            setLines(lines);
        }

        internal List<string> getLines()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, IProperty> entry in getAllEntries())
            {
                lines.Add(entry.Key + DELIMITER + escape(entry.Value.ToString(), false));
            }
            return lines;
        }

        internal void setLines(IEnumerable<string> lines)
        {
            Dictionary<string, IProperty> declared = new Dictionary<string, IProperty>();
            foreach (KeyValuePair<string, IProperty> entry in getAllEntries())
            {
                declared[entry.Key] = entry.Value;
            }
            foreach (string line in lines)
            {
                int split = line.IndexOf(DELIMITER);
                IProperty property;
                if (split < 0 || !declared.TryGetValue(line.Substring(0, split), out property))
                {
                    continue;
                }
                Type type = property.GetType();
                while (type != null && !RESTORERS.ContainsKey(type))
                {
                    type = type.BaseType;
                }
                if (type != null)
                {
                    RESTORERS[type](unescape(line.Substring(split + 1)), property);
                }
            }
        }

        private List<KeyValuePair<string, IProperty>> getAllEntries()
        {
            List<KeyValuePair<string, IProperty>> all = new List<KeyValuePair<string, IProperty>>(properties);
            foreach (PropertiesCollection sub in subCollections)
            {
                all.AddRange(sub.getAllEntries());
            }
            return all;
        }

        /// <summary>
        /// The stored property takes the declared one's metadata (and merge rules) through update,
        /// then the declared property takes the stored value, sub-object and choices.
        /// </summary>
        private static bool restore<T>(AProperty<T> stored, IProperty declared)
        {
            AProperty<T> target = declared as AProperty<T>;
            if (stored == null || target == null)
            {
                return false;
            }
            stored.update(declared);
            target.tmpSet(stored.get());
            if (stored is BoolProperty)
            {
                ((BoolProperty)declared).setTrueObject((stored as BoolProperty).GetTrueObject());
            }
            if (stored is ChoiceProperty)
            {
                ((ChoiceProperty)declared).setChoices((stored as ChoiceProperty).getChoices());
            }
            return true;
        }

        /// <summary>
        /// Escapes backslashes and line breaks; with structure also '{', '}' and DELIMITER, so that
        /// the text can stand inside a sub-object's braces.
        /// </summary>
        internal static string escape(string s, bool structure)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '{': sb.Append(structure ? "\\o" : "{"); break;
                    case '}': sb.Append(structure ? "\\c" : "}"); break;
                    default:
                        sb.Append(structure && c == DELIMITER ? "\\p" : c.ToString());
                        break;
                }
            }
            return sb.ToString();
        }

        internal static string unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i == s.Length - 1)
                {
                    sb.Append(s[i]);
                    continue;
                }
                char c = s[++i];
                sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'o' ? '{' : c == 'c' ? '}' : c == 'p' ? DELIMITER : c);
            }
            return sb.ToString();
        }
    }
}
