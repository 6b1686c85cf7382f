using System;
using System.Collections.Generic;
using System.Linq;

namespace EnvironmentVariables
{
    /// <summary>
    /// File name helpers that treat both '\' and '/' as directory separators.
    /// </summary>
    public static class FileUtil
    {
        private static readonly char[] INVALIDFILENAMECHARS = "<>:\"/\\|?*".ToCharArray();

        private static readonly char[] DEFAULTSEPARATORS = new char[] { '\t', ';', ',', '|' };

        /// <summary>
        /// Replaces every character that a file name may not hold on Windows or Unix by '_'.
        /// </summary>
        public static string toValidFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] < ' ' || INVALIDFILENAMECHARS.Contains(chars[i]))
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// The last part of the path, with or without its extension.
        /// </summary>
        public static string getFileName(string path, bool withExtension)
        {
            if (path == null)
            {
                return null;
            }
            string name = path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            if (!withExtension)
            {
                int dot = name.LastIndexOf('.');
                if (dot > 0)
                {
                    name = name.Substring(0, dot);
                }
            }
            return name;
        }

        /// <summary>
        /// Guesses the column separator of a header line: the candidate (by default tab, ';', ',' and
        /// '|') found most often outside quotes, or null when none occurs.
        /// </summary>
        public static char? getSeparator(string line, char[] candidates)
        {
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            candidates = candidates ?? DEFAULTSEPARATORS;
            Dictionary<char, int> counts = candidates.Distinct().ToDictionary(c => c, c => 0);
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && counts.ContainsKey(c))
                {
                    counts[c]++;
                }
            }
            char? best = null;
            foreach (char c in candidates)
            {
                if (counts[c] > 0 && (best == null || counts[c] > counts[best.Value]))
                {
                    best = c;
                }
            }
            return best;
        }
    }
}
