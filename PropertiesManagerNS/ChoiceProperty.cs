using EnvironmentVariables;
using PropertiesManagerNS.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PropertiesManagerNS
{
    /// <summary>
    /// One object out of a list of choices, each shown by its ToString (e.g. the tolerance
    /// strategies "Dynamic", "Relative", "Static"). The value comes first in the list, followed by
    /// the other choices. Its text is index;name;description;version;CHOICES{...} with every choice
    /// serialized with its own settings, so that a choice keeps what was set in it while another
    /// one is selected.
    /// </summary>
    public class ChoiceProperty : AProperty<object>
    {
        private List<object> choices = new List<object>();

        public ChoiceProperty(object v, String name, string description = null, object[] choices = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null)
            : base(v, name, description, version, sortingKey)
        {
            this.choices.Add(v);
            if (choices != null)
            {
                this.choices.AddRange(choices);
            }
        }

        public List<object> getChoices()
        {
            return choices;
        }

        internal void setChoices(List<object> choices)
        {
            this.choices = choices;
        }

        /// <summary>
        /// Index of the "CHOICES{" part of a property line, -1 when there is none.
        /// </summary>
        public static int findStart(string line)
        {
            return line.LastIndexOf("CHOICES{");
        }

        internal static ChoiceProperty parse(String line)
        {
            try
            {
                int start = findStart(line);
                String[] content = line.Substring(0, start).Split(PropertiesCollection.DELIMITER);
                List<object> choices = new List<object>();
                foreach (Match m in Regex.Matches(line.Substring(start + "CHOICES".Length), @"\{[^{}]*\}"))
                {
                    choices.Add(ProfileSerializer.deserialize(m.Value));
                }
                ChoiceProperty p = new ChoiceProperty(choices[int.Parse(content[0])], content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], null, parseVersion(content[3]));
                p.choices = choices;
                return p;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            List<object> all = choices.Contains(value) ? choices : choices.Concat(new[] { value }).ToList();
            return all.IndexOf(value).ToString() + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + this.description + PropertiesCollection.DELIMITER + this.version + PropertiesCollection.DELIMITER
                + "CHOICES{" + string.Join(PropertiesCollection.DELIMITER.ToString(), all.Select(c => ProfileSerializer.serialize(c, ""))) + "}";
        }

        /// <summary>
        /// The choices become the new property's, each replaced by a kept choice of the same type;
        /// the value stays when a choice of its type is still offered, else it becomes the new one.
        /// </summary>
        protected override void doUpdate(IProperty newProp)
        {
            if (newProp is ChoiceProperty)
            {
                ChoiceProperty p = (ChoiceProperty)newProp;
                List<object> merged = p.choices.Select(c => choices.FirstOrDefault(o => sameType(o, c)) ?? c).ToList();
                this.value = merged.FirstOrDefault(o => sameType(o, value)) ?? merged.FirstOrDefault(o => sameType(o, p.value));
                this.choices = merged;
            }
        }

        private static bool sameType(object a, object b)
        {
            return a != null && b != null && a.GetType() == b.GetType();
        }
    }
}
