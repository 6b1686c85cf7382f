using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace TokenizedParsingEditor
{
    /// <summary>
    /// A header template made of literal text and keyword tokens, e.g.
    /// "&gt;$[Database]$|$[Accession]$|$[Protein Name]$ OS=$[Organism]$" with '$' as delimiter.
    /// The delimiter cuts the template into pieces; a piece "[Keyword]" is a token, any other
    /// piece is literal text. Parse reads a header into keyword to value: each token takes the
    /// text up to the literal that follows it, and tokens written next to each other take the
    /// same text. Every literal after the first token may be missing from a header, so a header
    /// without e.g. " GN=" still gives the other values.
    /// </summary>
    public class ParsingRule
    {
        /// <summary>
        /// Separates the parts of getParsableString.
        /// </summary>
        public static readonly char PARSINGSPLITTER = '\u001F';

        private string parsingToken;
        private bool ignoreCase;
        private HashSet<string> keywords = new HashSet<string>();
        private Regex regex;
        private List<List<string>> groupKeywords = new List<List<string>>();

        /// <summary>
        /// parsingToken is the delimiter followed by the template, as ParsingToken returns it.
        /// </summary>
        public ParsingRule(string parsingToken, string ruleName, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(parsingToken))
            {
                throw new ArgumentException("A parsing rule needs a template");
            }
            this.parsingToken = parsingToken;
            this.RuleName = ruleName;
            this.ignoreCase = ignoreCase;

            char delimiter = parsingToken[0];
            StringBuilder pattern = new StringBuilder("^");
            bool lastWasToken = false;
            string pendingLiteral = "";
            foreach (string piece in parsingToken.Substring(1).Split(delimiter))
            {
                if (piece.Length == 0)
                {
                    continue;
                }
                string keyword = getTokenKeyword(piece);
                if (keyword == null)
                {
                    pendingLiteral += piece;
                    lastWasToken = false;
                    continue;
                }
                keywords.Add(keyword);
                if (lastWasToken)
                {
                    groupKeywords[groupKeywords.Count - 1].Add(keyword);
                    continue;
                }
                string group = "(?<k" + groupKeywords.Count + ">.*?)";
                pattern.Append(groupKeywords.Count == 0 ? Regex.Escape(pendingLiteral) + group : "(?:" + Regex.Escape(pendingLiteral) + group + ")?");
                groupKeywords.Add(new List<string>() { keyword });
                pendingLiteral = "";
                lastWasToken = true;
            }
            if (pendingLiteral.Length > 0)
            {
                pattern.Append("(?:" + Regex.Escape(pendingLiteral) + ")?");
            }
            pattern.Append("$");
            regex = new Regex(pattern.ToString(), RegexOptions.Singleline | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
        }

        private static string getTokenKeyword(string piece)
        {
            if (piece.Length > 2 && piece[0] == '[' && piece[piece.Length - 1] == ']')
            {
                return piece.Substring(1, piece.Length - 2);
            }
            return null;
        }

        /// <summary>
        /// Builds a rule from a template whose tokens are "[Keyword]" between two delimiters.
        /// Every keyword of the template must be one of supportedKeywords.
        /// </summary>
        public static ParsingRule generate(string template, HashSet<string> supportedKeywords, char delimiter, string ruleName, bool ignoreCase)
        {
            ParsingRule rule = new ParsingRule(delimiter + template, ruleName, ignoreCase);
            foreach (string keyword in rule.keywords)
            {
                if (!supportedKeywords.Contains(keyword))
                {
                    throw new ArgumentException("Keyword '" + keyword + "' of rule '" + ruleName + "' is not supported");
                }
            }
            return rule;
        }

        public string RuleName { get; set; }

        /// <summary>
        /// The delimiter followed by the template.
        /// </summary>
        public string ParsingToken
        {
            get { return parsingToken; }
        }

        public bool IgnoreCase
        {
            get { return ignoreCase; }
        }

        /// <summary>
        /// A copy of the keywords of the template.
        /// </summary>
        public HashSet<string> Keywords
        {
            get { return new HashSet<string>(keywords); }
        }

        /// <summary>
        /// The keyword to value map of the header; empty (never null) when the header does not
        /// fit the template. Values are trimmed, and empty values are left out.
        /// </summary>
        public Dictionary<string, string> Parse(string header)
        {
            Dictionary<string, string> parsed = new Dictionary<string, string>();
            if (header == null)
            {
                return parsed;
            }
            Match match = regex.Match(header.Trim());
            if (match.Success)
            {
                for (int i = 0; i < groupKeywords.Count; i++)
                {
                    Group group = match.Groups["k" + i];
                    string value = group.Value.Trim();
                    if (group.Success && value.Length > 0)
                    {
                        foreach (string keyword in groupKeywords[i])
                        {
                            parsed[keyword] = value;
                        }
                    }
                }
            }
            return parsed;
        }

        /// <summary>
        /// Rule name, case flag and token, joined by PARSINGSPLITTER; ParseString reads it back.
        /// </summary>
        public virtual string getParsableString()
        {
            return RuleName + PARSINGSPLITTER + ignoreCase + PARSINGSPLITTER + parsingToken;
        }

        /// <summary>
        /// Returns null when the string has fewer than three parts.
        /// </summary>
        public static ParsingRule ParseString(string parsingString)
        {
            string[] elements = parsingString.Split(new char[] { PARSINGSPLITTER }, 3);
            if (elements.Length < 3)
            {
                return null;
            }
            return new ParsingRule(elements[2], elements[0], bool.Parse(elements[1]));
        }

        public static ParsingRule ParseBytes(byte[] buffer)
        {
            return ParseString(CachingFramework.BinaryConverter.readString(buffer));
        }

        public override bool Equals(object obj)
        {
            return obj is ParsingRule && getParsableString().Equals(((ParsingRule)obj).getParsableString());
        }

        public override int GetHashCode()
        {
            return getParsableString().GetHashCode();
        }
    }
}
