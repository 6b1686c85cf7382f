/*
 * Turns each change of a TableUpdater's header, rows or meta dictionary into a command object that
 * can apply itself, build its inverse and be stored as one text line. Each subclass keeps the
 * values both before and after its change, so getInverse needs no access to the table, and
 * TableUpdater.undo applies the inverses last command first. Serialize writes the kind followed by
 * getFields in order, and Parse maps the kind back to a constructor, reading the fields by the
 * same positions, so each getFields and its Parse case must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TableVersioningFramework.TableCommands
{
    /// <summary>
    /// One invertible change of a versioned table or of its meta data. A command is written as one line
    /// by Serialize (its kind, then its fields, separated by tabs; tabs, line breaks and backslashes in a
    /// field are escaped, a missing value is written as \0) and read back by Parse.
    /// </summary>
    public abstract class ATableCommand
    {
        /// <summary>
        /// Fields are cut only at this character, which is why escape turns every tab inside a
        /// value into backslash and t.
        /// </summary>
        private const char SEPARATOR = '\t';
        /// <summary>
        /// Compared as a whole field in unescape; a non-null value never escapes to exactly this
        /// text, because escape doubles its backslashes (the value backslash-zero is written with
        /// two backslashes).
        /// </summary>
        private const string NULLFIELD = "\\0";

        /// <summary>
        /// Changes the TableUpdater's state fields directly, without checking that the stored old
        /// values match the current state.
        /// </summary>
        internal abstract void apply(TableUpdater table);

        /// <summary>
        /// Returns a new command whose apply reverts this one, built only from the stored old and
        /// new values.
        /// </summary>
        internal abstract ATableCommand getInverse();

        protected abstract string getKind();

        protected abstract string[] getFields();

        /// <summary>
        /// Example: new InsertRowCommand(3, "a\tb").Serialize() gives InsertRow, tab, 3, tab, then
        /// a, backslash, t, b, so the line splits into exactly three parts again.
        /// </summary>
        public string Serialize()
        {
            StringBuilder line = new StringBuilder(this.getKind());
            foreach (string field in this.getFields())
            {
                line.Append(SEPARATOR);
                line.Append(ATableCommand.escape(field));
            }
            return line.ToString();
        }

        public static ATableCommand Parse(string line)
        {
            string[] parts = line.Split(SEPARATOR);
            // f holds the unescaped fields without the kind; a line with no tab gives an empty
            // array, and a line with fewer fields than its kind needs throws
            // IndexOutOfRangeException in the case below.
            string[] f = new string[parts.Length - 1];
            for (int i = 1; i < parts.Length; i++)
            {
                f[i - 1] = ATableCommand.unescape(parts[i]);
            }
            switch (parts[0])
            {
                // The field positions must match the order of each class's getFields; int.Parse
                // throws FormatException for a non-numeric index.
                case InsertRowCommand.KIND:
                    return new InsertRowCommand(int.Parse(f[0]), f[1]);
                case DeleteRowCommand.KIND:
                    return new DeleteRowCommand(int.Parse(f[0]), f[1]);
                case ReplaceRowCommand.KIND:
                    return new ReplaceRowCommand(int.Parse(f[0]), f[1], f[2]);
                case ReplaceHeaderCommand.KIND:
                    return new ReplaceHeaderCommand(f[0], f[1]);
                case SetMetaValueCommand.KIND:
                    return new SetMetaValueCommand(f[0], f[1], f[2]);
                default:
                    throw new FormatException("Unknown table command: " + line);
            }
        }

        private static string escape(string field)
        {
            if (field == null)
            {
                return NULLFIELD;
            }
            // Backslashes are doubled first; doing that after the other replacements would double
            // the backslashes they insert, and a tab would read back as a backslash followed by t.
            return field.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string unescape(string field)
        {
            // Only the exact two-character text backslash-zero means null; an empty field stays an
            // empty string.
            if (field == NULLFIELD)
            {
                return null;
            }
            StringBuilder result = new StringBuilder(field.Length);
            for (int i = 0; i < field.Length; i++)
            {
                // A backslash as the last character has nothing to escape and is copied as it is.
                if (field[i] == '\\' && i + 1 < field.Length)
                {
                    i++;
                    switch (field[i])
                    {
                        case 't': result.Append('\t'); break;
                        case 'r': result.Append('\r'); break;
                        case 'n': result.Append('\n'); break;
                        // Covers a doubled backslash, which reads back as one, and any other
                        // escaped character, which is kept without its backslash.
                        default: result.Append(field[i]); break;
                    }
                }
                else
                {
                    result.Append(field[i]);
                }
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Inserts a row (a line of the table) at an index.
    /// </summary>
    public class InsertRowCommand : ATableCommand
    {
        internal const string KIND = "InsertRow";
        private int index;
        private string line;

        public InsertRowCommand(int index, string line)
        {
            this.index = index;
            this.line = line;
        }

        internal override void apply(TableUpdater table)
        {
            // Rows at and after index move down by one; index may equal rows.Count, which appends.
            table.rows.Insert(this.index, this.line);
        }

        internal override ATableCommand getInverse()
        {
            // The deletion removes the row at the same index, and the stored line lets the inverse
            // of that deletion insert it again.
            return new DeleteRowCommand(this.index, this.line);
        }

        protected override string getKind() { return KIND; }

        protected override string[] getFields() { return new string[] { this.index.ToString(), this.line }; }
    }

    /// <summary>
    /// Deletes the row at an index; the row's line is kept so that the deletion can be undone.
    /// </summary>
    public class DeleteRowCommand : ATableCommand
    {
        internal const string KIND = "DeleteRow";
        private int index;
        private string line;

        public DeleteRowCommand(int index, string line)
        {
            this.index = index;
            this.line = line;
        }

        internal override void apply(TableUpdater table)
        {
            // Throws ArgumentOutOfRangeException when index is not an existing row; the stored
            // line is not used here.
            table.rows.RemoveAt(this.index);
        }

        internal override ATableCommand getInverse()
        {
            // Reinserts at the same index, which restores the row's place as long as the commands
            // applied after this one were undone first, as undo does.
            return new InsertRowCommand(this.index, this.line);
        }

        protected override string getKind() { return KIND; }

        protected override string[] getFields() { return new string[] { this.index.ToString(), this.line }; }
    }

    /// <summary>
    /// Replaces the row at an index by a new line.
    /// </summary>
    public class ReplaceRowCommand : ATableCommand
    {
        internal const string KIND = "ReplaceRow";
        private int index;
        private string oldLine;
        private string newLine;

        public ReplaceRowCommand(int index, string oldLine, string newLine)
        {
            this.index = index;
            this.oldLine = oldLine;
            this.newLine = newLine;
        }

        internal override void apply(TableUpdater table)
        {
            // Only newLine is used here; oldLine is kept for the inverse and for serialization.
            table.rows[this.index] = this.newLine;
        }

        internal override ATableCommand getInverse()
        {
            // Swapping old and new gives the reverse replacement, and inverting that again gives
            // the original values.
            return new ReplaceRowCommand(this.index, this.newLine, this.oldLine);
        }

        protected override string getKind() { return KIND; }

        protected override string[] getFields() { return new string[] { this.index.ToString(), this.oldLine, this.newLine }; }
    }

    /// <summary>
    /// Replaces the header line (the column names) of the table.
    /// </summary>
    public class ReplaceHeaderCommand : ATableCommand
    {
        internal const string KIND = "ReplaceHeader";
        private string oldHeader;
        private string newHeader;

        public ReplaceHeaderCommand(string oldHeader, string newHeader)
        {
            this.oldHeader = oldHeader;
            this.newHeader = newHeader;
        }

        internal override void apply(TableUpdater table)
        {
            // The header may become null, in which case TableUpdater.getTableReader yields no
            // lines at all.
            table.header = this.newHeader;
        }

        internal override ATableCommand getInverse()
        {
            return new ReplaceHeaderCommand(this.newHeader, this.oldHeader);
        }

        protected override string getKind() { return KIND; }

        protected override string[] getFields() { return new string[] { this.oldHeader, this.newHeader }; }
    }

    /// <summary>
    /// Sets, adds (old value null) or removes (new value null) one meta data entry.
    /// </summary>
    public class SetMetaValueCommand : ATableCommand
    {
        internal const string KIND = "SetMeta";
        private string key;
        private string oldValue;
        private string newValue;

        public SetMetaValueCommand(string key, string oldValue, string newValue)
        {
            this.key = key;
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        internal override void apply(TableUpdater table)
        {
            // A null new value removes the key, so Remove on an absent key simply leaves the
            // dictionary unchanged.
            if (this.newValue == null)
            {
                table.meta.Remove(this.key);
            }
            else
            {
                table.meta[this.key] = this.newValue;
            }
        }

        internal override ATableCommand getInverse()
        {
            // Null stands for a missing entry on both sides: an add (old null) inverts to a
            // removal, and a removal (new null) inverts to setting the old value again.
            return new SetMetaValueCommand(this.key, this.newValue, this.oldValue);
        }

        protected override string getKind() { return KIND; }

        protected override string[] getFields() { return new string[] { this.key, this.oldValue, this.newValue }; }
    }
}
