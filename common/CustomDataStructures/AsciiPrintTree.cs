using System.Collections.Generic;
using System.Text;

namespace CustomDataStructures
{
    /// <summary>
    /// A tree of texts that prints itself as indented lines with ASCII branches.
    /// </summary>
    public class AsciiPrintTree
    {
        public AsciiPrintTree(string text)
        {
            Text = text;
            Nodes = new List<AsciiPrintTree>();
        }

        public string Text { get; set; }

        public List<AsciiPrintTree> Nodes { get; private set; }

        /// <summary>
        /// The node and its children, one line each (a text with line breaks takes several), every
        /// line beginning with indent. last tells whether the node is the last child of its parent.
        /// </summary>
        public string Print(bool last, string indent)
        {
            StringBuilder result = new StringBuilder();
            result.Append(indent).Append(last ? "\\-" : "|-");
            string childIndent = indent + (last ? "  " : "| ");
            string[] lines = (Text ?? "").Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            result.Append(lines[0]).Append('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                result.Append(childIndent).Append(lines[i]).Append('\n');
            }
            for (int i = 0; i < Nodes.Count; i++)
            {
                result.Append(Nodes[i].Print(i == Nodes.Count - 1, childIndent));
            }
            return result.ToString();
        }
    }
}
