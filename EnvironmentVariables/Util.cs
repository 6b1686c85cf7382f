using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EnvironmentVariables
{
    /// <summary>
    /// Parsing, formatting, array and bit helpers shared by all parts.
    /// </summary>
    public static partial class Util
    {
        private static readonly string[] NAVALUES = new string[] { "NA", "N/A", "#N/A" };

        #region parsing

        /// <summary>
        /// Parses a number written in any culture: ',' and '.' are both taken as the decimal mark,
        /// and where both occur the last one is. Throws FormatException on text that is no number.
        /// </summary>
        public static double SafeParse(string s)
        {
            double result;
            if (!TryParseNumber(s, out result))
            {
                throw new FormatException("'" + s + "' is not a number.");
            }
            return result;
        }

        /// <summary>
        /// As SafeParse, without throwing. With naAsNaN, empty and NA values give NaN and succeed.
        /// </summary>
        public static bool TrySafeParse(string s, bool naAsNaN, out double result)
        {
            if (naAsNaN && (string.IsNullOrWhiteSpace(s) || IsNA(s)))
            {
                result = double.NaN;
                return true;
            }
            return TryParseNumber(s, out result);
        }

        private static bool TryParseNumber(string s, out double result)
        {
            result = double.NaN;
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }
            s = s.Trim();
            int comma = s.LastIndexOf(',');
            int dot = s.LastIndexOf('.');
            if (comma >= 0 && dot >= 0)
            {
                // The last mark is the decimal mark, the other one groups thousands.
                s = comma > dot ? s.Replace(".", "").Replace(',', '.') : s.Replace(",", "");
            }
            else if (comma >= 0)
            {
                s = s.Replace(',', '.');
            }
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }
            // Symbols such as the infinity sign of the current culture.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// Accepts True/False in any case and 0/1.
        /// </summary>
        public static bool TryParseBool(string s, out bool result)
        {
            result = false;
            if (s == null)
            {
                return false;
            }
            s = s.Trim();
            if (s == "1")
            {
                result = true;
                return true;
            }
            if (s == "0")
            {
                return true;
            }
            return bool.TryParse(s, out result);
        }

        /// <summary>
        /// True for the "not available" markers of spreadsheets: NA, N/A and #N/A, in any case.
        /// </summary>
        public static bool IsNA(string s)
        {
            if (s == null)
            {
                return false;
            }
            s = s.Trim();
            return NAVALUES.Any(na => string.Equals(na, s, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region formatting

        /// <summary>
        /// A time stamp that sorts in time order as text and can be part of a file name.
        /// </summary>
        public static string getTimeStampString()
        {
            return getTimeStampString(DateTime.Now);
        }

        public static string getTimeStampString(DateTime time)
        {
            return time.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Up to four decimals for ordinary magnitudes, scientific notation for very large or small ones.
        /// </summary>
        public static string autoDoubleToString(double value)
        {
            double abs = Math.Abs(value);
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            if (abs != 0 && (abs >= 100000 || abs < 0.001))
            {
                return value.ToString("0.###E+0", CultureInfo.InvariantCulture);
            }
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        #endregion

        #region arrays and strings

        public static void Swap<T>(ref T a, ref T b)
        {
            T tmp = a;
            a = b;
            b = tmp;
        }

        /// <summary>
        /// Cuts the text into parts of partLength characters; the last part holds the rest.
        /// </summary>
        public static IEnumerable<string> SplitStringToEqualParts(string s, int partLength)
        {
            if (partLength <= 0)
            {
                throw new ArgumentOutOfRangeException("partLength");
            }
            if (s == null)
            {
                yield break;
            }
            for (int i = 0; i < s.Length; i += partLength)
            {
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
            }
        }

        /// <summary>
        /// Binary search in one row of a 2D array whose row is sorted ascending. Returns the index of
        /// the value, or the bitwise complement of the index of the next larger value, as Array.BinarySearch.
        /// </summary>
        public static int jaggedBinarySearch(float[,] arr, double value, int row)
        {
            return binarySearch(i => arr[row, i], arr.GetLength(1), value);
        }

        public static int jaggedBinarySearch(double[,] arr, double value, int row)
        {
            return binarySearch(i => arr[row, i], arr.GetLength(1), value);
        }

        private static int binarySearch(Func<int, double> valueAt, int count, double value)
        {
            int lo = 0;
            int hi = count - 1;
            while (lo <= hi)
            {
                int mid = lo + ((hi - lo) >> 1);
                double v = valueAt(mid);
                if (v == value)
                {
                    return mid;
                }
                if (v < value)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return ~lo;
        }

        /// <summary>
        /// Row 0 holds xs and row 1 ys.
        /// </summary>
        public static T[,] To2DArray<T>(T[] xs, T[] ys)
        {
            if (xs.Length != ys.Length)
            {
                throw new ArgumentException("Both arrays must have the same length.");
            }
            T[,] result = new T[2, xs.Length];
            for (int i = 0; i < xs.Length; i++)
            {
                result[0, i] = xs[i];
                result[1, i] = ys[i];
            }
            return result;
        }

        /// <summary>
        /// A copy with the columns ordered by the values of the given row (stable).
        /// </summary>
        public static T[,] Sort2D<T>(T[,] arr, int row) where T : IComparable<T>
        {
            int rows = arr.GetLength(0);
            int cols = arr.GetLength(1);
            int[] order = Enumerable.Range(0, cols).OrderBy(i => arr[row, i]).ToArray();
            T[,] result = new T[rows, cols];
            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    result[r, c] = arr[r, order[c]];
                }
            }
            return result;
        }

        #endregion

        #region bit flags and enums

        /// <summary>
        /// Reads bit index (0-7) of a byte used as a set of flags.
        /// </summary>
        public static bool getBSP1Flag(int index, byte map)
        {
            return ((map >> index) & 1) == 1;
        }

        public static void setBSP1Flag(bool value, int index, ref byte map)
        {
            if (value)
            {
                map = (byte)(map | (1 << index));
            }
            else
            {
                map = (byte)(map & ~(1 << index));
            }
        }

        /// <summary>
        /// The enum member with the highest value.
        /// </summary>
        public static T getLastEnumEntry<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Max();
        }

        #endregion

        #region UI

        public static Image Resize(Image image, int width, int height, InterpolationMode interpolationMode, PixelOffsetMode pixelOffsetMode)
        {
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = interpolationMode;
                g.PixelOffsetMode = pixelOffsetMode;
                g.DrawImage(image, new Rectangle(0, 0, width, height));
            }
            return result;
        }

        /// <summary>
        /// Opens the help file (Help.chm, Help.pdf or Help.html beside the program) with the
        /// system's viewer; does nothing when no help is installed.
        /// </summary>
        public static void CallHelp()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new string[] { "Help.chm", "Help.pdf", "Help.html" })
            {
                string path = Path.Combine(dir, name);
                if (File.Exists(path))
                {
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                    return;
                }
            }
        }

        #endregion
    }
}
