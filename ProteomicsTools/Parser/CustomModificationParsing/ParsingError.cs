namespace ProteomicsTools.Parser.CustomModificationParsing
{
    /// <summary>
    /// A problem found while parsing a modified sequence. An unrecoverable error means the
    /// sequence could not be read at all.
    /// </summary>
    public class ParsingError
    {
        public ParsingError(string message, string inputSequence, bool unrecoverable)
        {
            this.Message = message;
            this.InputSequence = inputSequence;
            this.Unrecoverable = unrecoverable;
        }

        public string Message { get; private set; }

        public string InputSequence { get; private set; }

        public bool Unrecoverable { get; private set; }

        public override string ToString()
        {
            return Message + " in '" + InputSequence + "'";
        }
    }
}
