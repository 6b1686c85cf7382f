/*
 * Extends a parsing rule with an inference key, the keyword whose parsed value groups proteins.
 * The rule serialises as the key, then the splitter, then the base rule's string, and ParseString
 * reverses this by cutting at the first splitter. Both the constructor and the InferenceToken
 * setter require the key to be among the rule's Keywords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TokenizedParsingEditor;

namespace ProteomicsTools.TransferObjects.Parsing
{
    public class FASTAParsingRule : ParsingRule
    {
        private string inferenceToken;

        public FASTAParsingRule(ParsingRule baseRule, string inferenceKey) : base(baseRule.ParsingToken, baseRule.RuleName, false)
        {
            this.inferenceToken = inferenceKey;
            if(!Keywords.Contains(inferenceKey))
            {
                throw new InvalidOperationException("Parsing rule does not contain selected inference key");
            }
        }

        /// <summary>
        /// Returns null when the metadata has no entry for the key.
        /// </summary>
        public string getInferenceGroup(Dictionary<string, string> meta)
        {
            string group = null;
            meta.TryGetValue(inferenceToken, out group);
            return group;
        }

        public string InferenceToken
        {
            get { return inferenceToken; }
            set
            {
                if (!Keywords.Contains(value))
                {
                    throw new InvalidOperationException("Parsing rule does not contain selected inference key");
                }
                inferenceToken = value;
            }
        }

        /// <summary>
        /// Two rules are equal when their serialised strings match, so the key and the base rule
        /// must both agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FASTAParsingRule && getParsableString().Equals(((FASTAParsingRule)obj).getParsableString());
        }

        public override string getParsableString()
        {
            string subRuleString = base.getParsableString();
            string parsableString = inferenceToken + ParsingRule.PARSINGSPLITTER + subRuleString;

            ParseString(parsableString);

            return parsableString;
        }

        /// <summary>
        /// Fewer than three pieces yields null. Otherwise the first piece is the key, and the rest,
        /// from just after the first splitter, goes to ParsingRule.ParseString; writing | for the
        /// splitter, k|a|b gives key k and base string a|b. Because it is declared new, it is
        /// reached only through this type, not through a ParsingRule reference.
        /// </summary>
        public static new FASTAParsingRule ParseString(string parsingString)
        {
            string[] elements = parsingString.Split(ParsingRule.PARSINGSPLITTER);

            string inferenceKey = null;
            if (elements.Length >= 3)
            {
                inferenceKey = elements[0];
                int substringIndex = parsingString.IndexOf(ParsingRule.PARSINGSPLITTER) + 1;
                ParsingRule subRule = ParsingRule.ParseString(parsingString.Substring(substringIndex, parsingString.Length - substringIndex));
                return new FASTAParsingRule(subRule, inferenceKey);
            }
            return null;
        }

        public static new FASTAParsingRule ParseBytes(byte[] buffer)
        {
            return ParseString(CachingFramework.BinaryConverter.readString(buffer));
        }
    }
}
