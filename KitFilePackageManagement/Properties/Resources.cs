using System.Drawing;

namespace KitFilePackageManagement.Properties
{
    /// <summary>
    /// The resources of the kit files: the icon shown for a kit (VERSION_FILE_ICO.ico beside this file,
    /// embedded in the library; a blank placeholder).
    /// </summary>
    internal class Resources
    {
        internal static Icon VERSION_FILE_ICO
        {
            get
            {
                return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("KitFilePackageManagement.Properties.VERSION_FILE_ICO.ico"));
            }
        }
    }
}
