using EnvironmentVariables;
using PropertiesManagerNS.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PropertiesManagerNS
{
    public class IntProperty : AProperty<int>
    {
        public int? min = null;
        public int? max = null;

        public IntProperty(int v, String name, string description = null, SoftwareVersionType version = SoftwareVersionType.ALL, int? min = null, int? max = null, string sortingKey = null)
            : base(v, name, description, version, sortingKey)
        {
            this.min = min;
            this.max = max;
        }

        internal static IntProperty parse(String line)
        {
            try
            {
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);
                int? min = String.IsNullOrEmpty(content[4]) ? (int?)null : int.Parse(content[4]);
                int? max = String.IsNullOrEmpty(content[5]) ? (int?)null : int.Parse(content[5]);
                return new IntProperty(int.Parse(content[0]), content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], version, min, max);
            }
            catch (Exception )
            {
                return null;
            }
        }

        public override string ToString()
        {
            return value.ToString() + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + this.description + PropertiesCollection.DELIMITER + this.version + PropertiesCollection.DELIMITER + this.min + PropertiesCollection.DELIMITER + this.max ;
        }

        protected override void doUpdate(IProperty newProp)
        {
            if(newProp is IntProperty)
            {
                this.min = ((IntProperty)newProp).min;
                this.max = ((IntProperty)newProp).max;
            }
        }
    }
    public class DoubleProperty : AProperty<double>
    {
        public double? min = null;
        public double? max = null;

        public DoubleProperty(double v, String name, string description = null, SoftwareVersionType version = SoftwareVersionType.ALL, double? min = null, double? max = null, string sortingKey = null) : base(v, name, description, version, sortingKey)
        {
            this.min = min;
            this.max = max;
        }

        internal static DoubleProperty parse(String line)
        {
            try
            {
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);
                double? min = String.IsNullOrEmpty(content[4]) ? (double?)null : Util.SafeParse(content[4]);
                double? max = String.IsNullOrEmpty(content[5]) ? (double?)null : Util.SafeParse(content[5]);
                return new DoubleProperty(Util.SafeParse(content[0]), content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], version, min, max);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return value.ToString() + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + this.description + PropertiesCollection.DELIMITER + this.version + PropertiesCollection.DELIMITER + this.min + PropertiesCollection.DELIMITER + this.max;
        }

        protected override void doUpdate(IProperty newProp)
        {
            if (newProp is DoubleProperty)
            {
                this.min = ((DoubleProperty)newProp).min;
                this.max = ((DoubleProperty)newProp).max;
            }
        }
    }

    public class StringAutoFillProperty : StringProperty
    {
        private static readonly char DELIMITER = '$';
        private String nullText;
        private HashSet<String> possibleChoices = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public StringAutoFillProperty(String v, String name, string description = null, String nullText = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null)
            : base(v, name, description, version, sortingKey)
        {
            this.nullText = nullText;
        }
        public void setPossibleChoices(IEnumerable<String> possibleChoices)
        {
            this.possibleChoices.Clear();
            this.possibleChoices.UnionWith(possibleChoices);
        }

        internal static new StringAutoFillProperty parse(String line)
        {
            try
            {
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);
                return new StringAutoFillProperty(content[0], content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], null, version);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public char getDelimiter()
        {
            return DELIMITER;
        }

        public HashSet<String> getPossibleChoices()
        {
            return possibleChoices;
        }

        public String NullText { get { return nullText; } }
        public bool HasChoices { get { return possibleChoices != null && possibleChoices.Count > 0; } }

        public override void update(IProperty newProp)
        {
            base.update(newProp);
            if (newProp is StringAutoFillProperty)
            {
                this.nullText = ((StringAutoFillProperty)newProp).nullText;
            }
        }

    }

    public class StringProperty : AProperty<String>
    {
        public StringProperty(String v, String name, string description = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null) : base(v, name, description, version, sortingKey)
        {

        }

        internal static new StringProperty parse(String line)
        {
            try
            {
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);
                return new StringProperty(content[0], content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], version);
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        public override string ToString()
        {
            return value + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + this.description + PropertiesCollection.DELIMITER + this.version ;
        }

        protected override void doUpdate(IProperty newProp)
        {
        }
    }

    public class DirectoryProperty : StringProperty
    {
        public DirectoryProperty(String v, String name, string description = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null) : base(v, name, description, version, sortingKey)
        {
        }

        internal static new DirectoryProperty parse(String line)
        {
            try
            {
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);
                return new DirectoryProperty(content[0], content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], version);
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }

    public class FileProperty : DirectoryProperty
    {
        String fileFilter = "";
        public FileProperty(String v, String name, String fileFilter = null, string description = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null) : base(v, name, description, version, sortingKey)
        {
            this.fileFilter = fileFilter;
        }

        public String getFileFilter()
        {
            return fileFilter;
        }

        internal static new FileProperty parse(String line)
        {
            try
            {
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);
                return new FileProperty(content[0], content[1], String.IsNullOrEmpty(content[4]) ? null : content[4], String.IsNullOrEmpty(content[2]) ? null : content[2], version);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return base.ToString() + PropertiesCollection.DELIMITER + (String.IsNullOrEmpty(fileFilter) ? "": fileFilter);
        }
    }

    public class ObjectProperty : AProperty<object>
    {
        public ObjectProperty(object v, String name, String description = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null) : base(v, name, description, version, sortingKey)
        {
        }

        internal static ObjectProperty parse(String line)
        {
            try
            {
                String temp = line.Substring(line.LastIndexOf('}'));//since the line value can also contain the delimiter we consider that the object part end at the } char
                String objPart = line.Substring(0, line.LastIndexOf('}') + 1);
                String[] content = temp.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);

                return new ObjectProperty(ProfileSerializer.deserialize(objPart), content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], version);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return ProfileSerializer.serialize(this.value, "") + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + this.description + PropertiesCollection.DELIMITER + this.version;
        }

        public override bool hasSubCollection()
        {
            return get() != null;
        }

        public override object getBaseObjectForSubPropertiesCollection()
        {
            return get();
        }

        public override bool isVisible(SoftwareVersionType version)
        {
            bool baseIsVisible = base.isVisible(version);
            if(!baseIsVisible && get()!= null)
            {
                baseIsVisible = false;
                PropertiesCollection collection = new PropertiesCollection(version, "", "", true);
                PropertiesCollection.parse(get(), collection);
                if(collection != null)
                {
                    foreach(IProperty item in collection)
                    {
                        baseIsVisible = baseIsVisible || item.isVisible(version);
                    }
                }
            }
            return baseIsVisible;
        }

        protected override void doUpdate(IProperty newProp)
        {
        }
    }

    public class BoolProperty : AProperty<bool>
    {
        object trueObject;

        public BoolProperty(bool v, String name, String description = null,SoftwareVersionType version = SoftwareVersionType.ALL, object trueObject = null, string sortingKey = null) : base(v, name, description, version, sortingKey)
        {
            this.trueObject = trueObject;
        }

        internal new static BoolProperty parse(String line)
        {
            try
            {
              int subObjIndex = line.IndexOf("{");
              int lastspcobjIndex = line.LastIndexOf("}");
              object trueObject = null;
              if(subObjIndex >=0 && lastspcobjIndex >= 0)
              {
                  trueObject = ProfileSerializer.deserialize( line.Substring(subObjIndex, lastspcobjIndex-subObjIndex +1));
                  line = line.Substring(0, subObjIndex-1);
              }
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                SoftwareVersionType version = parseVersion(content[3]);
                return new BoolProperty(bool.Parse(content[0]), content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], version, trueObject);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public override String ToString()
        {
            string subObjStr = "";
            if(trueObject != null)
            {
            subObjStr = PropertiesCollection.DELIMITER+ ProfileSerializer.serialize(trueObject, "");
            }
            return value.ToString() + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + this.description + PropertiesCollection.DELIMITER + this.version + subObjStr;
        }

        public override bool hasSubCollection()
        {
            return get() && trueObject != null;
        }

        public override object getBaseObjectForSubPropertiesCollection()
        {
            return trueObject;
        }

        public object GetTrueObject()
        {
            return trueObject;
        }

        public void setTrueObject(object o)
        {
            this.trueObject = o;
        }

        protected override void doUpdate(IProperty newProp)
        {
            if(newProp is BoolProperty)
            {
                BoolProperty bp = (BoolProperty)newProp;
                if ((trueObject == null && bp.trueObject != null )
                    || (trueObject!= null && bp.trueObject == null)
                    || (trueObject != null && bp.trueObject!= null && !trueObject.GetType().Equals(bp.trueObject.GetType())))
                {
                    this.trueObject = ((BoolProperty)newProp).trueObject;
                }
            }
        }
    }

    public class EnumProperty : AProperty<Object>
    {
        public EnumProperty(object v, String name, string description = null, SoftwareVersionType version = SoftwareVersionType.ALL, object[] limitchoices = null , string sortingKey = null) : base(v, name, description, version, sortingKey)
        {
            if (limitchoices != null)
            {
                foreach (object o in limitchoices)
                {
                    this.choices.Add(o);
                }
            }
            else
            {
                foreach (Object o in Enum.GetValues(v.GetType()))
                {
                    this.choices.Add(o);
                }
            }
        }

        List<Object> choices = new List<Object>();

        public List<Object> getChoices()
        {
            return this.choices;
        }

        public override void update(IProperty newProp)
        {
            base.update(newProp);
            if (newProp is EnumProperty)
            {
                EnumProperty prop = (EnumProperty)newProp;
                this.choices = new List<object>(prop.getChoices()); ;
            }
        }
        internal new static EnumProperty parse(String line)
        {

            String[] content = line.Split(PropertiesCollection.DELIMITER);
            Type type = Type.GetType(content[0], false, false);
            String name = content[1];
            Object val = Enum.Parse(type, name);
            String variableName = content[2];
            String description = String.IsNullOrEmpty(content[3]) ? null : content[3];
            SoftwareVersionType version = parseVersion(content[4]);
            return new EnumProperty(val, variableName, description, version);
        }

        protected override string doGetDisplayName(object o)
        {
            return EnumPropertyDisplayName.GetDisplayName((Enum)o);
        }

        protected override void doUpdate(IProperty newProp)
        {
        }

        public override string ToString()
        {
            return value.GetType().AssemblyQualifiedName + PropertiesCollection.DELIMITER + value.ToString() + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + description + PropertiesCollection.DELIMITER + this.version;
        }
    }

    public class StringParsingRuleProperty : AProperty<string>
    {
        public static readonly char DELIMITER = '$';

        protected object originalDefault = "";

        protected bool allowCustomToken = true;
        protected HashSet<ChoiceObject> choices = new HashSet<ChoiceObject>();

        internal static readonly System.Text.RegularExpressions.Regex KEYWORDREGEX = new System.Text.RegularExpressions.Regex(@"^\[[\w, ]*\](\[[^~#%&*{}\:<>?/+|""]\])?$",
#if !DEBUG                
                System.Text.RegularExpressions.RegexOptions.Compiled
#else
                System.Text.RegularExpressions.RegexOptions.None
#endif
                );

        public StringParsingRuleProperty(string v, string name, string description = null, string[] choices = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null, bool supportsSeparator = false) : base(v, name, description, version, sortingKey)
        {
            this.SupportsSeparator = supportsSeparator;
            if (choices != null)
            {
                this.choices.AddRange(choices.Select(x => new ChoiceObject(x)));
            }
        }

        public StringParsingRuleProperty(string v, string name, string description = null, ChoiceObject[] choices = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null, bool supportsSeparator = false) : base(v, name, description, version, sortingKey)
        {
            this.SupportsSeparator = supportsSeparator;
            if (choices != null)
            {
                this.choices.AddRange(choices);
            }
        }

        public bool SupportsSeparator
        {
            get; set;
        }

        public bool AllowCustomToken
        {
            get { return allowCustomToken; }
        }

        public  HashSet<ChoiceObject> getChoices()
        {
            return choices;
        }

        public  HashSet<String> getAllUsedKeywords()
        {
            return getAllKeywords(this.get(), DELIMITER);
        }

        public static HashSet<String> getAllKeywords(string ruleString, char delimiter)
        {
            HashSet<String> keywords = new HashSet<string>();
            foreach (String s in ruleString.Split(delimiter))
            {
                if (KEYWORDREGEX.IsMatch(s))
                {
                    keywords.Add(s);
                }
            }
            return keywords;
        }



        internal static StringParsingRuleProperty parse(String line)
        {
            try
            {
                ChoiceProperty.findStart(line);
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                String value = content[0];
                SoftwareVersionType version = parseVersion(content[3]);
                String choicesPart = line.Substring(line.LastIndexOf("CHOICES{"));
                bool separator = false;
                int boolIndex = (choicesPart.LastIndexOf("}")) + 1;
                if (boolIndex < choicesPart.Length)
                {
                    Boolean.TryParse(choicesPart.Substring(boolIndex), out separator);
                }
                choicesPart = choicesPart.Substring(0, choicesPart.LastIndexOf("}"));
                choicesPart = choicesPart.Replace("CHOICES{", "");
                String[] choices = choicesPart.Split(new[] { PropertiesCollection.DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                return new StringParsingRuleProperty(value, content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], choices, version, null, separator);
            }
            catch
            {

            }
            return null;
        }

        public override string ToString()
        {
            string s;

            s = value + PropertiesCollection.DELIMITER + name + PropertiesCollection.DELIMITER + this.description + PropertiesCollection.DELIMITER + this.version + PropertiesCollection.DELIMITER + "CHOICES{";

            String del = "";
            foreach (ChoiceObject val in choices)
            {
                String choiceString = val.ToString();
                if (!choiceString.Equals(value))
                {//we do not include the default value since the default value is inscribed in value
                    s += del + choiceString;
                    del = PropertiesCollection.DELIMITER.ToString();
                }
            }

            s += "}";
            if (SupportsSeparator)
            {
                s += SupportsSeparator.ToString();
            }
            return s;
        }

        protected override void doUpdate(IProperty newProp)
        {
            if (newProp is StringParsingRuleProperty)
            {
                StringParsingRuleProperty s = ((StringParsingRuleProperty)newProp);
                originalDefault = s.get();
                HashSet<ChoiceObject> newChoices = s.choices;
                HashSet<ChoiceObject> toRemove = new HashSet<ChoiceObject>();
                if (!(from x in newChoices select x.ToString()).Contains(value))
                {
                    this.value = s.value;
                }

                foreach (ChoiceObject oldChoice in this.choices)
                {
                    if (!newChoices.Contains(oldChoice))
                    {
                        toRemove.Add(oldChoice);
                    }
                }
                foreach (ChoiceObject txt in toRemove)
                {
                    choices.Remove(txt);
                }

                foreach (ChoiceObject txt in newChoices)
                {
                    if (!choices.Contains(txt))
                    {
                        choices.Add(txt);
                    }
                }
            }
        }
        public class ChoiceObject
        {
            public ChoiceObject(string name, string separator = null)
            {
                this.Name = name;
                this.Separator = separator;
            }

            public string Name { get; set; }
            public string Separator { get; set; }

            public bool hasSeparator()
            {
                return this.Separator != null;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is ChoiceObject))
                {
                    return false;
                }
                
                ChoiceObject other = (ChoiceObject)obj;
                return other.Name == Name && other.Separator == Separator;
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }

            public override string ToString()
            {
                return Name + (hasSeparator() ? (Separator):"");
            }
        }

    }

    public class StringNamingPatternProperty : StringParsingRuleProperty
    {
        public StringNamingPatternProperty(string v, string name, string description = null, string[] choices = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null, bool supportsSeparator = false)
            : base(v, name, description, choices, version, sortingKey, false)
        {
            allowCustomToken = false;
        }

        public StringNamingPatternProperty(string v, string name, string description = null, ChoiceObject[] choices = null, SoftwareVersionType version = SoftwareVersionType.ALL, string sortingKey = null, bool supportsSeparator = false) 
            : base(v, name, description, choices, version, sortingKey, false)
        {
            allowCustomToken = false;
        }

        internal static new StringNamingPatternProperty parse(String line)
        {
            try
            {
                ChoiceProperty.findStart(line);
                String[] content = line.Split(PropertiesCollection.DELIMITER);
                String value = content[0];
                SoftwareVersionType version = parseVersion(content[3]);
                String choicesPart = line.Substring(line.LastIndexOf("CHOICES{"));
                bool separator = false;
                int boolIndex = (choicesPart.LastIndexOf("}")) + 1;
                if(boolIndex < choicesPart.Length)
                {
                    Boolean.TryParse(choicesPart.Substring(boolIndex), out separator);
                }
                choicesPart = choicesPart.Substring(0, choicesPart.LastIndexOf("}"));
                choicesPart = choicesPart.Replace("CHOICES{", "");
                String[] choices = choicesPart.Split(new[] { PropertiesCollection.DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                return new StringNamingPatternProperty(value, content[1], String.IsNullOrEmpty(content[2]) ? null : content[2], choices, version, null, separator);
            }
            catch
            {

            }
            return null;
        }
        protected override void doUpdate(IProperty newProp)
        {
            if (newProp is StringNamingPatternProperty)
            {
                StringNamingPatternProperty s = ((StringNamingPatternProperty)newProp);
                originalDefault = s.get();
                HashSet<ChoiceObject> newChoices = s.choices;
                HashSet<ChoiceObject> toRemove = new HashSet<ChoiceObject>();

                foreach (ChoiceObject oldChoice in this.choices)
                {
                    if (!newChoices.Contains(oldChoice))
                    {
                        toRemove.Add(oldChoice);
                    }
                }
                foreach (ChoiceObject txt in toRemove)
                {
                    choices.Remove(txt);
                }

                foreach (ChoiceObject txt in newChoices)
                {
                    if (!choices.Contains(txt))
                    {
                        choices.Add(txt);
                    }
                }
            }
        }
    }

}
