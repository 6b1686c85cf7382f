using System.Collections.Generic;

namespace ProteomicsTools.TransferObjects
{
    /// <summary>
    /// The keyword to value map parsed from one FASTA header, or merged from several.
    /// </summary>
    public class ParsedHeader : Dictionary<string, string>
    {
        public ParsedHeader()
        {
        }

        public ParsedHeader(Dictionary<string, string> parsed) : base(parsed)
        {
        }

        /// <summary>
        /// Appends each value of other to this header's value of the same key, joined by
        /// separator; keys this header lacks are added.
        /// </summary>
        public void Merge(ParsedHeader other, string separator)
        {
            foreach (KeyValuePair<string, string> pair in other)
            {
                string value;
                if (TryGetValue(pair.Key, out value))
                {
                    this[pair.Key] = value + separator + pair.Value;
                }
                else
                {
                    this[pair.Key] = pair.Value;
                }
            }
        }
    }
}
