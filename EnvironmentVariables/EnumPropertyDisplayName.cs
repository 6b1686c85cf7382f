/*
 * Lets enum members carry a display name and an optional annotation, and reads them back for a
 * given enum value. Both static helpers use reflection to find the field named by the value and
 * return the attribute's text, or the member name when the field has no attribute.
 */
using System;
using System.Linq;

namespace EnvironmentVariables
{
    /// <summary>
    /// Only one instance is allowed per field, so FirstOrDefault in the lookups finds that single
    /// attribute or none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumPropertyDisplayName : Attribute
    {
        #region Private Fields

        private string desplayName = "";
        private string annotation = "";

        #endregion Private Fields

        #region Public Constructors

        public EnumPropertyDisplayName(string displayName, string annotation = "")
        {
            this.desplayName = displayName;
            this.annotation = annotation;
        }

        #endregion Public Constructors

        #region Public Properties

        public string DisplayName
        {
            get
            {
                return this.desplayName;
            }
        }

        public string Annotation
        {
            get
            {
                return this.annotation;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public static string GetDisplayName(Enum enumType)
        {
            // ToString yields the member name, which is also the name of the static field declared
            // for that value.
            var attrib = enumType.GetType().GetField(enumType.ToString())
                 .GetCustomAttributes(typeof(EnumPropertyDisplayName), false).FirstOrDefault() as EnumPropertyDisplayName;

            if (attrib == null) { return Enum.GetName(enumType.GetType(), enumType); }
            return attrib.DisplayName;
        }

        public static string GetAnnotation(Enum enumType)
        {
            var attrib = enumType.GetType().GetField(enumType.ToString())
                 .GetCustomAttributes(typeof(EnumPropertyDisplayName), false).FirstOrDefault() as EnumPropertyDisplayName;

            // With no attribute this returns the member name, not an empty string, so for an
            // unmarked member Foo both helpers return "Foo".
            if (attrib == null) { return Enum.GetName(enumType.GetType(), enumType); }
            return attrib.Annotation;
        }

        #endregion Public Methods
    }

}
