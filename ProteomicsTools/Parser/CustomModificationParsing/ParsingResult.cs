using System.Collections.Generic;

namespace ProteomicsTools.Parser.CustomModificationParsing
{
    /// <summary>
    /// The outcome of parsing one modified sequence: the sequence without its bracketed
    /// modifications, each modification id with the index in StrippedCMID of the residue (or
    /// terminus) before it, and the errors found.
    /// </summary>
    public class ParsingResult
    {
        public ParsingResult(string inputSequence)
        {
            InputSequence = inputSequence;
            Modifications = new List<KeyValuePair<int, string>>();
            Errors = new List<ParsingError>();
        }

        public string InputSequence { get; private set; }

        public string StrippedCMID { get; internal set; }

        /// <summary>
        /// Position is -1 for a modification written before the first character.
        /// </summary>
        public List<KeyValuePair<int, string>> Modifications { get; private set; }

        public List<ParsingError> Errors { get; private set; }

        public bool HasUnrecoverableError
        {
            get { return Errors.Exists(e => e.Unrecoverable); }
        }
    }
}
