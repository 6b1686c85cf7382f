using System.IO;
using System.Xml;

namespace EnvironmentVariables.XML
{
    /// <summary>
    /// Loads a whole XML document from a reader, so the reader can be closed at once, and looks
    /// nodes up in it.
    /// </summary>
    public class DOMParser
    {
        private readonly XmlDocument document = new XmlDocument();

        public DOMParser(TextReader reader)
        {
            document.Load(reader);
        }

        /// <summary>
        /// The nodes an XPath expression selects.
        /// </summary>
        public XmlNodeList fetchNodeList(string xpath)
        {
            return document.SelectNodes(xpath);
        }

        /// <summary>
        /// The elements with the given qualified name (such as "umod:modifications"), in document order.
        /// </summary>
        public XmlNodeList getElementsByTagName(string name)
        {
            return document.GetElementsByTagName(name);
        }
    }
}
