using ReaderInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TableVersioningFramework.TableCommands;

namespace TableVersioningFramework
{
    /// <summary>
    /// The current state of a versioned table (a header line and the row lines, with the columns that
    /// identify a row) or of a versioned meta data dictionary. update turns this state into a new one and
    /// returns the commands that did it; undo and execute replay such commands backwards and forwards.
    /// </summary>
    public class TableUpdater
    {
        internal string header;
        internal List<string> rows = new List<string>();
        internal Dictionary<string, string> meta = new Dictionary<string, string>();
        private string[] idColumns;
        private char separator;

        /// <summary>
        /// A table from its lines: the first line is the header. The list may be empty, and the id columns
        /// need not be in the header (rows are then matched by their whole line).
        /// </summary>
        public TableUpdater(List<string> lines, string[] idColumns, char separator)
        {
            this.idColumns = idColumns ?? new string[0];
            this.separator = separator;
            if (lines != null && lines.Count > 0)
            {
                this.header = lines[0];
                this.rows.AddRange(lines.GetRange(1, lines.Count - 1));
            }
        }

        /// <summary>
        /// A meta data state.
        /// </summary>
        public TableUpdater(Dictionary<string, string> meta)
        {
            this.idColumns = new string[0];
            if (meta != null)
            {
                this.meta = new Dictionary<string, string>(meta);
            }
        }

        private TableUpdater()
        {
        }

        public TableUpdater getDeepCopy()
        {
            TableUpdater copy = new TableUpdater();
            copy.header = this.header;
            copy.rows = new List<string>(this.rows);
            copy.meta = new Dictionary<string, string>(this.meta);
            copy.idColumns = (string[])this.idColumns.Clone();
            copy.separator = this.separator;
            return copy;
        }

        public Dictionary<string, string> getDataDictionary()
        {
            return new Dictionary<string, string>(this.meta);
        }

        /// <summary>
        /// Takes the new meta data as this state and returns the commands from the old state to it.
        /// </summary>
        public List<ATableCommand> update(Dictionary<string, string> newMeta)
        {
            List<ATableCommand> commands = new List<ATableCommand>();
            foreach (string key in new List<string>(this.meta.Keys))
            {
                if (!newMeta.ContainsKey(key))
                {
                    commands.Add(new SetMetaValueCommand(key, this.meta[key], null));
                }
            }
            foreach (KeyValuePair<string, string> pair in newMeta)
            {
                string oldValue;
                this.meta.TryGetValue(pair.Key, out oldValue);
                if (oldValue != pair.Value)
                {
                    commands.Add(new SetMetaValueCommand(pair.Key, oldValue, pair.Value));
                }
            }
            this.execute(commands);
            return commands;
        }

        /// <summary>
        /// Takes the new table (header first) as this state and returns the commands from the old state to it.
        /// Rows are matched by their id columns: a matched row is replaced where its line changed, an unmatched
        /// old row is deleted (kept, in the new columns, with updateWithoutRemove), an unmatched new row is added
        /// at the end.
        /// </summary>
        public List<ATableCommand> update(List<string> newData, char separator, bool updateWithoutRemove, string[] newIdColumns)
        {
            this.separator = separator;
            if (newIdColumns != null)
            {
                this.idColumns = newIdColumns;
            }
            string newHeader = newData.Count > 0 ? newData[0] : null;
            Dictionary<string, Queue<string>> newRowsById = new Dictionary<string, Queue<string>>();
            List<string> unmatched = new List<string>();
            for (int i = 1; i < newData.Count; i++)
            {
                string id = this.getRowId(newHeader, newData[i]);
                if (!newRowsById.ContainsKey(id))
                {
                    newRowsById[id] = new Queue<string>();
                }
                newRowsById[id].Enqueue(newData[i]);
            }

            // the old rows in order, each with its new line, or null when it goes
            List<string> target = new List<string>();
            HashSet<string> taken = new HashSet<string>();
            foreach (string row in this.rows)
            {
                string id = this.getRowId(this.header, row);
                Queue<string> matches;
                if (newRowsById.TryGetValue(id, out matches) && matches.Count > 0)
                {
                    target.Add(matches.Dequeue());
                }
                else
                {
                    target.Add(updateWithoutRemove ? this.remap(row, this.header, newHeader) : null);
                }
            }
            for (int i = 1; i < newData.Count; i++)
            {
                Queue<string> matches = newRowsById[this.getRowId(newHeader, newData[i])];
                if (matches.Count > 0 && matches.Peek() == newData[i])
                {
                    unmatched.Add(matches.Dequeue());
                }
            }

            List<ATableCommand> commands = new List<ATableCommand>();
            for (int i = this.rows.Count - 1; i >= 0; i--)
            {
                if (target[i] == null)
                {
                    this.add(commands, new DeleteRowCommand(i, this.rows[i]));
                    target.RemoveAt(i);
                }
            }
            for (int i = 0; i < target.Count; i++)
            {
                if (this.rows[i] != target[i])
                {
                    this.add(commands, new ReplaceRowCommand(i, this.rows[i], target[i]));
                }
            }
            if (this.header != newHeader)
            {
                this.add(commands, new ReplaceHeaderCommand(this.header, newHeader));
            }
            foreach (string row in unmatched)
            {
                this.add(commands, new InsertRowCommand(this.rows.Count, row));
            }
            return commands;
        }

        private void add(List<ATableCommand> commands, ATableCommand command)
        {
            command.apply(this);
            commands.Add(command);
        }

        private string getRowId(string headerLine, string row)
        {
            if (headerLine == null)
            {
                return row;
            }
            List<string> columns = new List<string>(headerLine.Split(this.separator));
            string[] cells = row.Split(this.separator);
            StringBuilder id = new StringBuilder();
            bool found = false;
            foreach (string column in this.idColumns)
            {
                int index = columns.IndexOf(column);
                if (index >= 0)
                {
                    found = true;
                    id.Append(index < cells.Length ? cells[index] : "");
                }
                id.Append('|');
            }
            return found ? id.ToString() : row;
        }

        /// <summary>
        /// A kept row in the columns of a new header; a column it lacks gets the NaN text, as built kits do.
        /// </summary>
        private string remap(string row, string oldHeader, string newHeader)
        {
            if (oldHeader == newHeader || oldHeader == null || newHeader == null)
            {
                return row;
            }
            List<string> oldColumns = new List<string>(oldHeader.Split(this.separator));
            string[] cells = row.Split(this.separator);
            string[] newColumns = newHeader.Split(this.separator);
            string[] result = new string[newColumns.Length];
            for (int i = 0; i < newColumns.Length; i++)
            {
                int index = oldColumns.IndexOf(newColumns[i]);
                result[i] = index >= 0 && index < cells.Length ? cells[index] : Double.NaN.ToString();
            }
            return string.Join(this.separator.ToString(), result);
        }

        /// <summary>
        /// Takes back the given commands, the last one first.
        /// </summary>
        public void undo(List<ATableCommand> commands)
        {
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                commands[i].getInverse().apply(this);
            }
        }

        public void execute(List<ATableCommand> commands)
        {
            foreach (ATableCommand command in commands)
            {
                command.apply(this);
            }
        }

        /// <summary>
        /// A reader over the table: the header line, then the rows.
        /// </summary>
        public AReader getTableReader()
        {
            List<string> lines = new List<string>();
            if (this.header != null)
            {
                lines.Add(this.header);
                lines.AddRange(this.rows);
            }
            return new TableReader(lines);
        }

        private class TableReader : AReader
        {
            private List<string> lines;
            private StringReader reader;

            public TableReader(List<string> lines)
            {
                this.lines = lines;
                this.Reset();
            }

            public override void Reset()
            {
                StringBuilder text = new StringBuilder();
                foreach (string line in this.lines)
                {
                    text.Append(line).Append('\n');
                }
                this.reader = new StringReader(text.ToString());
            }

            public override int getKnownLinesCount()
            {
                return Math.Max(0, this.lines.Count - 1);
            }

            public override int Peek() { return this.reader.Peek(); }

            public override int Read() { return this.reader.Read(); }

            public override int Read(char[] buffer, int index, int count) { return this.reader.Read(buffer, index, count); }

            public override string ReadLine() { return this.reader.ReadLine(); }

            public override string ReadToEnd() { return this.reader.ReadToEnd(); }
        }
    }
}
