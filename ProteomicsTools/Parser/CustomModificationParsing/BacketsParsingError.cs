/*
 * Defines a parsing error type built from a message and the input sequence.
 */
namespace ProteomicsTools.Parser.CustomModificationParsing
{
    public class BacketsParsingError : ParsingError
    {
        public BacketsParsingError(string message, string inputSequence)
            : base(message, inputSequence, true)
        {
        }
    }
}
