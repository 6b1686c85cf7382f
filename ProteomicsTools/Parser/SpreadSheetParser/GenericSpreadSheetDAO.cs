/*
 * Reads delimited text through an AReader and turns each data row into a dictionary keyed by
 * EnumMTFKeys. Construction guesses the separator from the first two lines. setSelection must map
 * header names to column indexes through a synonym handler before LoadData, because parse extracts
 * only the mapped columns. parse makes one pass to count lines and a second to split, validate and
 * filter rows, and it notifies observers with progress as it goes. LoadData caches the result
 * until Clear. loadMatrix gives a raw preview of the cells; it and estimateSeperator reset the
 * shared reader afterwards, and parse resets it before reading, so these passes can follow one
 * another.
 */
using DataImportGridNS;
using EnvironmentVariables;
using MessageLoggerNS;
using ObserverLib;
using static ProteomicsTools.Data.TransitionMeasurement;
using ReaderInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ProteomicsTools.Parser.SpreadSheetParser
{
    public class GenericSpreadSheetDAO : Observable
    {
        private SynonymeHandler userListSynonymes;

        /// <summary>
        /// True only when the string constructor created the reader itself; Close closes the reader
        /// only in that case, so a reader passed in by the caller is left open.
        /// </summary>
        private bool didOpenStream;

        private AReader reader;

        /// <summary>
        /// Parsed rows cached by LoadData; null means not yet parsed, cleared, or the last parse
        /// was aborted.
        /// </summary>
        private List<Dictionary<EnumMTFKeys, string>> data;

        /// <summary>
        /// Created anew by every parse run, so ValidationErrors reflects only the latest run.
        /// </summary>
        private LibraryImportValidityChecker validationChecker;

        /// <summary>
        /// Set by Abort and polled once per row in parse; parse resets it to false when it starts.
        /// </summary>
        private bool aborted;

        public GenericSpreadSheetDAO(string file)
            : this(new FileReader(file))
        {
            // Runs after the chained constructor has set the flag to false, so this true value is
            // the one kept.
            didOpenStream = true;
        }

        /// <summary>
        /// Maps each recognised key to a zero-based column index; filled by setSelection, read by
        /// parse and handed to the validity checker.
        /// </summary>
        private Dictionary<EnumMTFKeys, int> selectedColumns = new Dictionary<EnumMTFKeys, int>();

        /// <summary>
        /// The tab default is always overwritten in the reader constructor by estimateSeperator.
        /// </summary>
        private char seperator = '\t';

        public GenericSpreadSheetDAO(AReader reader)
        {
            didOpenStream = false;
            this.reader = reader;
            // estimateSeperator consumes two lines and then resets the reader, so later reads
            // start at the header again.
            seperator = estimateSeperator(reader);
        }

        /// <summary>
        /// Returns the raw cells as [column, row], sized by the field count of the first line; for
        /// lines 'a,b' and '1,2', array[1,0] is "b" and array[0,1] is "1". A negative maxRows reads
        /// every line. A row shorter than the first leaves nulls, while a longer one overflows the
        /// index, which is caught and turns the whole result into null.
        /// </summary>
        public string[,] loadMatrix(int maxRows = int.MaxValue)
        {
            List<string[]> list = new List<string[]>();
            string text = "";
            // The line is read before the count is checked, so reaching maxRows consumes one extra
            // line that is discarded; the finally block resets the reader anyway.
            while ((text = reader.ReadLine()) != null && (maxRows < 0 || list.Count < maxRows))
            {
                list.Add(text.ContextSplit(seperator));
            }
            reader.Close();
            string[,] array = new string[list[0].Length, list.Count];
            int num = 0;
            try
            {
                foreach (string[] item in list)
                {
                    for (int i = 0; i < item.Length; i++)
                    {
                        array[i, num] = item[i];
                    }
                    num++;
                }
                return array;
            }
            catch
            {
                array = null;
                return array;
            }
            finally
            {
                // Runs for both the filled and the null result, so a later loadMatrix or parse
                // starts from the first line.
                reader.Reset();
            }
        }

        public char Seperator
        {
            get
            {
                return seperator;
            }
            set
            {
                seperator = value;
            }
        }

        /// <summary>
        /// When true, parse drops rows for which the validity checker reports any error; the errors
        /// are collected either way as long as doParsingCheck returns true.
        /// </summary>
        [DefaultValue(true)]
        public bool ExcludeLinesWithValidationErrors
        {
            get;
            set;
        } = true;

        public void Abort()
        {
            aborted = true;
        }

        public bool wasAborted()
        {
            return aborted;
        }

        /// <summary>
        /// Clears the previous mapping, then for each key in enum order scans the user's header
        /// names and takes the column of the first one the handler accepts as a synonym of the
        /// key's name. Keys without a synonym get no entry, null header names are skipped, and two
        /// keys may end up sharing one column.
        /// </summary>
        public void setSelection(Dictionary<string, int> columSelection, SynonymeHandler synonymeHandler)
        {
            string[] array = columSelection.Keys.ToArray();
            userListSynonymes = synonymeHandler;
            selectedColumns.Clear();
            EnumMTFKeys[] array2 = (EnumMTFKeys[])Enum.GetValues(typeof(EnumMTFKeys));
            foreach (EnumMTFKeys enumMTFKeys in array2)
            {
                for (int j = 0; j < array.Length; j++)
                {
                    if (array[j] != null && synonymeHandler.isSynonyme(array[j], enumMTFKeys.ToString()))
                    {
                        selectedColumns[enumMTFKeys] = columSelection[array[j]];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the fields of the first two lines for ',', ';' and tab, and picks the separator
        /// whose two counts agree and are largest; a tie keeps the earlier candidate because the
        /// test is strictly greater. Example: 'a,b;c' and '1,2;3' give 2 and 2 for both ',' and
        /// ';', so ',' wins, while tab gives 1 and 1 and loses.
        /// </summary>
        public static char estimateSeperator(AReader reader)
        {
            string text = reader.ReadLine();
            string text2 = reader.ReadLine();
            string[] array = new string[3]
            {
                ",",
                ";",
                "\t"
            };
            string text3 = "";
            int num = 0;
            for (int i = 0; i < array.Length; i++)
            {
                int num2 = text.Split(array[i][0]).Length;
                int num3 = text2.Split(array[i][0]).Length;
                if (num2 == num3 && num2 > num)
                {
                    num = num2;
                    text3 = array[i];
                }
            }
            // The two probe lines are also the header and first data row, so the reader must go
            // back to the start.
            reader.Reset();
            return text3[0];
        }

        public void Close()
        {
            if (didOpenStream && reader != null)
            {
                reader.Close();
                reader = null;
            }
        }

        /// <summary>
        /// Needed for a new setSelection or Seperator to take effect, since LoadData otherwise
        /// keeps returning the cached rows.
        /// </summary>
        public virtual void Clear()
        {
            data = null;
        }

        /// <summary>
        /// Parses at most once and then returns the same list instance; an aborted parse yields
        /// null, which is stored as null, so the next call parses again.
        /// </summary>
        public List<Dictionary<EnumMTFKeys, string>> LoadData()
        {
            if (data == null)
            {
                data = parse();
            }
            return data;
        }

        /// <summary>
        /// Empty until a parse run has created the checker.
        /// </summary>
        public List<LibraryImportValidityChecker.LibraryParsingError> ValidationErrors
        {
            get
            {
                if (validationChecker != null)
                {
                    return validationChecker.Errors;
                }
                return new List<LibraryImportValidityChecker.LibraryParsingError>();
            }
        }

        /// <summary>
        /// Hook for subclasses: returning true drops a row even after it has passed validation.
        /// </summary>
        protected virtual bool excludeLine(Dictionary<EnumMTFKeys, string> line)
        {
            return false;
        }

        /// <summary>
        /// Hook for subclasses: returning false skips ParseLine entirely, so no errors are recorded
        /// and every row reaches excludeLine.
        /// </summary>
        protected virtual bool doParsingCheck()
        {
            return true;
        }

        private List<Dictionary<EnumMTFKeys, string>> parse()
        {
            aborted = false;
            string text = null;
            int num = 0;
            // The first pass only counts lines, header included, to size the progress reports.
            reader.Reset();
            while ((text = reader.ReadLine()) != null)
            {
                num++;
            }
            reader.Reset();
            // Progress step of one report every num/200 rows, never less than every row: 1000
            // lines give a step of 5, about 200 reports; 100 lines give 0.5, which is raised to 1.
            int num2 = (int)Math.Max(1.0, num / 200.0);
            validationChecker = new LibraryImportValidityChecker(selectedColumns);
            // Row number handed to the checker; the first data row after the header is 1.
            int num3 = 1;
            // Discards the header line.
            text = reader.ReadLine();
            List<Dictionary<EnumMTFKeys, string>> list = new List<Dictionary<EnumMTFKeys, string>>();
            while ((text = reader.ReadLine()) != null && !aborted)
            {
                try
                {
                    Dictionary<EnumMTFKeys, string> dictionary = new Dictionary<EnumMTFKeys, string>();
                    string[] array = text.ContextSplit(seperator);
                    foreach (KeyValuePair<EnumMTFKeys, int> selectedColumn in selectedColumns)
                    {
                        // Indexes beyond this row's field count are left out of the dictionary
                        // rather than stored as empty.
                        if (selectedColumn.Value >= 0 && selectedColumn.Value < array.Length)
                        {
                            dictionary[selectedColumn.Key] = array[selectedColumn.Value];
                        }
                    }
                    // A row is kept when checking is off, when ParseLine returns no errors, or
                    // when exclusion is off; through short-circuiting, ParseLine runs only while
                    // doParsingCheck returns true.
                    if (!doParsingCheck() || validationChecker.ParseLine(dictionary, num3).Count == 0 || !ExcludeLinesWithValidationErrors)
                    {
                        if (!excludeLine(dictionary))
                        {
                            list.Add(dictionary);
                        }
                    }
                    num3++;
                    // The percentage divides rows so far by all counted lines, header included;
                    // with num 1000 and num3 500 it reports 50.
                    if (num3 % num2 == 0)
                    {
                        notifyAll(new ProcessMessage(dictionary, "Processed " + num3 + " of " + num, this, num3 / (double)num * 100.0));
                    }
                }
                catch (Exception ex)
                {
                    // A failing row is logged and skipped, and the loop goes on with the next
                    // line.
                    MessageLogger.getInstance().logLine(ex.Message, ErrorLevel.FORCED_STOP, MessageType.ERROR, ex, -1);
                }
            }
            // An aborted run returns null instead of the partial list.
            if (aborted)
            {
                list = null;
            }
            return list;
        }
    }
}
