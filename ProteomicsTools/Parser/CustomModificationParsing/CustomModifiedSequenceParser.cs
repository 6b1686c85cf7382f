using System;
using System.Collections.Generic;
using System.Text;

namespace ProteomicsTools.Parser.CustomModificationParsing
{
    /// <summary>
    /// Reads modified sequences written with bracketed modifications, such as "_PEPM[Oxidation]K_"
    /// or "_AC[+C2+H3+N+O]K_": the text between '[' and ']' is the modification id of the residue
    /// or terminus before it. Brackets must be balanced and not nested.
    /// </summary>
    public class CustomModifiedSequenceParser
    {
        public const char OPEN_BRACKET = '[';
        public const char CLOSE_BRACKET = ']';

        private bool throwOnUnrecoverableError;

        /// <summary>
        /// With throwOnUnrecoverableError, Parse throws a FormatException for an unbalanced or
        /// nested bracket; otherwise the error is reported in the result.
        /// </summary>
        public CustomModifiedSequenceParser(bool throwOnUnrecoverableError)
        {
            this.throwOnUnrecoverableError = throwOnUnrecoverableError;
        }

        public ParsingResult Parse(string sequence)
        {
            ParsingResult result = new ParsingResult(sequence);
            StringBuilder stripped = new StringBuilder(sequence.Length);
            StringBuilder modification = null;
            for (int i = 0; i < sequence.Length; i++)
            {
                char c = sequence[i];
                if (c == OPEN_BRACKET)
                {
                    if (modification != null)
                    {
                        result.Errors.Add(new BacketsParsingError("Nested '" + OPEN_BRACKET + "' at position " + i, sequence));
                        break;
                    }
                    modification = new StringBuilder();
                }
                else if (c == CLOSE_BRACKET)
                {
                    if (modification == null)
                    {
                        result.Errors.Add(new BacketsParsingError("Unexpected '" + CLOSE_BRACKET + "' at position " + i, sequence));
                        break;
                    }
                    result.Modifications.Add(new KeyValuePair<int, string>(stripped.Length - 1, modification.ToString()));
                    modification = null;
                }
                else if (modification != null)
                {
                    modification.Append(c);
                }
                else
                {
                    stripped.Append(c);
                }
            }
            if (modification != null && result.Errors.Count == 0)
            {
                result.Errors.Add(new BacketsParsingError("Missing '" + CLOSE_BRACKET + "'", sequence));
            }
            result.StrippedCMID = stripped.ToString();
            if (throwOnUnrecoverableError && result.HasUnrecoverableError)
            {
                throw new FormatException(result.Errors[0].ToString());
            }
            return result;
        }

        /// <summary>
        /// The distinct modification ids of all sequences that parse without an unrecoverable
        /// error; the errors of the others are returned in errors.
        /// </summary>
        public HashSet<string> GetAllUniqueModificationIDs(IEnumerable<string> sequences, out List<ParsingError> errors)
        {
            HashSet<string> ids = new HashSet<string>();
            errors = new List<ParsingError>();
            CustomModifiedSequenceParser collecting = new CustomModifiedSequenceParser(false);
            foreach (string sequence in sequences)
            {
                ParsingResult result = collecting.Parse(sequence);
                errors.AddRange(result.Errors);
                if (!result.HasUnrecoverableError)
                {
                    foreach (KeyValuePair<int, string> modification in result.Modifications)
                    {
                        ids.Add(modification.Value);
                    }
                }
            }
            return ids;
        }
    }
}
