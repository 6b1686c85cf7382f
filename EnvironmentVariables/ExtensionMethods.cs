using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EnvironmentVariables
{
    /// <summary>
    /// Extension methods used across the parts: collections, enums, CSV cells and controls.
    /// </summary>
    public static class ExtensionMethods
    {
        private const char QUOTE = '"';

        private static readonly Random SEEDS = new Random();
        private static readonly ThreadLocal<Random> RANDOM = new ThreadLocal<Random>(() =>
        {
            lock (SEEDS)
            {
                return new Random(SEEDS.Next());
            }
        });

        #region collections

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                set.Add(item);
            }
        }

        /// <summary>
        /// Adds the items when there are any; a null list is skipped.
        /// </summary>
        public static void SaveAddRange<T>(this List<T> list, IEnumerable<T> items)
        {
            if (items != null)
            {
                list.AddRange(items);
            }
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            list.Shuffle(RANDOM.Value);
        }

        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            random = random ?? RANDOM.Value;
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// One row of a 2D array.
        /// </summary>
        public static T[] extractDimension<T>(this T[,] arr, int row)
        {
            T[] result = new T[arr.GetLength(1)];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = arr[row, i];
            }
            return result;
        }

        #endregion

        #region enums and sequences

        public static string GetDisplayName(this Enum value)
        {
            return EnumPropertyDisplayName.GetDisplayName(value);
        }

        /// <summary>
        /// Upper-cases the residues of a peptide sequence; text in [...] (formulas, modification
        /// names) stays as it is.
        /// </summary>
        public static string ToUpperPeptideSequence(this string sequence)
        {
            if (sequence == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder(sequence.Length);
            int depth = 0;
            foreach (char c in sequence)
            {
                if (c == '[')
                {
                    depth++;
                }
                else if (c == ']' && depth > 0)
                {
                    depth--;
                }
                result.Append(depth == 0 ? char.ToUpperInvariant(c) : c);
            }
            return result.ToString();
        }

        #endregion

        #region CSV cells

        /// <summary>
        /// The text of the value as one cell of a tab separated line.
        /// </summary>
        public static string ToCSVCell(this object value)
        {
            return value.ToCSVCell('\t');
        }

        public static string ToCSVCell(this object value, string separator)
        {
            return toCSVCell(value, separator);
        }

        /// <summary>
        /// The text of the value as one cell of a line with the given separator. A cell holding the
        /// separator, a quote or a line break is quoted ("" for a quote inside), and within quotes '\',
        /// line feeds and carriage returns are written as \\, \n and \r, so the cell stays on one line.
        /// parseCSVCell and ContextSplit give the text back.
        /// </summary>
        public static string ToCSVCell(this object value, char separator)
        {
            return toCSVCell(value, separator.ToString());
        }

        private static string toCSVCell(object value, string separator)
        {
            string text = value == null ? "" : value.ToString();
            bool quote = text.IndexOf(QUOTE) >= 0 || text.IndexOf('\n') >= 0 || text.IndexOf('\r') >= 0
                || (!string.IsNullOrEmpty(separator) && text.Contains(separator));
            if (!quote)
            {
                return text;
            }
            StringBuilder cell = new StringBuilder(text.Length + 2);
            cell.Append(QUOTE);
            foreach (char c in text)
            {
                switch (c)
                {
                    case QUOTE: cell.Append("\"\""); break;
                    case '\\': cell.Append("\\\\"); break;
                    case '\n': cell.Append("\\n"); break;
                    case '\r': cell.Append("\\r"); break;
                    default: cell.Append(c); break;
                }
            }
            cell.Append(QUOTE);
            return cell.ToString();
        }

        /// <summary>
        /// The text of a cell written by ToCSVCell. Text that is not quoted is returned as it is.
        /// </summary>
        public static string parseCSVCell(this string cell)
        {
            if (cell == null || cell.Length < 2 || cell[0] != QUOTE || cell[cell.Length - 1] != QUOTE)
            {
                return cell;
            }
            StringBuilder text = new StringBuilder(cell.Length);
            for (int i = 1; i < cell.Length - 1; i++)
            {
                char c = cell[i];
                if (c == QUOTE && i + 1 < cell.Length - 1 && cell[i + 1] == QUOTE)
                {
                    i++;
                }
                else if (c == '\\' && i + 1 < cell.Length - 1 && "\\nr".IndexOf(cell[i + 1]) >= 0)
                {
                    i++;
                    c = cell[i] == 'n' ? '\n' : (cell[i] == 'r' ? '\r' : '\\');
                }
                text.Append(c);
            }
            return text.ToString();
        }

        /// <summary>
        /// Splits a line at the separator, except within quotes, and returns the text of each cell
        /// (the inverse of ToCSVCell).
        /// </summary>
        public static string[] ContextSplit(this string line, char separator)
        {
            List<string> cells = new List<string>();
            if (line == null)
            {
                return cells.ToArray();
            }
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '\\' && i + 1 < line.Length && "\\nr".IndexOf(line[i + 1]) >= 0)
                    {
                        i++;
                    }
                    else if (c == QUOTE)
                    {
                        // A doubled quote stands for one quote; a single one ends the quoted text.
                        if (i + 1 < line.Length && line[i + 1] == QUOTE)
                        {
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                }
                else if (c == QUOTE && i == start)
                {
                    quoted = true;
                }
                else if (c == separator)
                {
                    cells.Add(line.Substring(start, i - start).parseCSVCell());
                    start = i + 1;
                }
            }
            cells.Add(line.Substring(start).parseCSVCell());
            return cells.ToArray();
        }

        #endregion

        #region controls

        /// <summary>
        /// Disposes the control's children, depth first, and then the control.
        /// </summary>
        public static void RecursiveDispose(this Control control)
        {
            if (control == null)
            {
                return;
            }
            foreach (Control child in new List<Control>(EnumerateChildren(control)))
            {
                child.RecursiveDispose();
            }
            control.Dispose();
        }

        private static IEnumerable<Control> EnumerateChildren(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
            }
        }

        #endregion
    }
}
