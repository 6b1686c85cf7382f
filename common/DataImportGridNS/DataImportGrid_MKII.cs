using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DataImportGridNS
{
    /// <summary>
    /// A preview grid of an imported table: its first row holds, for every column, the keyword that the
    /// column stands for, detected from the column's header by the synonym handler and editable by the
    /// user; the rows below show the first lines of the data. checkNew stores the keywords that the user
    /// chose as synonyms of the headers.
    /// </summary>
    public class DataImportGrid_MKII : UserControl
    {
        private DataGridView grid = new DataGridView();
        private int previewRows;
        private SynonymeHandler synonymeHandler;
        private string[,] data = new string[0, 0];

        /// <param name="previewRows">the number of data rows shown below the header</param>
        public DataImportGrid_MKII(int previewRows)
        {
            this.previewRows = previewRows;
            this.grid.Dock = DockStyle.Fill;
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.RowHeadersVisible = false;
            this.Controls.Add(this.grid);
        }

        public void addColLabels(SynonymeHandler synonymeHandler)
        {
            this.synonymeHandler = synonymeHandler;
        }

        /// <summary>
        /// The table to show, indexed [column, row]; row 0 is the header.
        /// </summary>
        public void setData(string[,] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Builds the grid from the data: the keyword row, the header row and the preview rows.
        /// </summary>
        public void rebuild()
        {
            this.grid.Columns.Clear();
            this.grid.Rows.Clear();
            int columns = this.data.GetLength(0);
            int rows = this.data.GetLength(1);
            for (int col = 0; col < columns; col++)
            {
                this.grid.Columns.Add("col" + col, rows > 0 ? this.data[col, 0] : "");
            }
            if (columns == 0)
            {
                return;
            }
            this.grid.Rows.Add();
            List<string> choices = new List<string>() { "" };
            if (this.synonymeHandler != null)
            {
                choices.AddRange(this.synonymeHandler.getKeywords());
            }
            for (int col = 0; col < columns; col++)
            {
                DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
                cell.Items.AddRange(choices.ToArray());
                string keyword = this.synonymeHandler != null && rows > 0 ? this.synonymeHandler.parse(this.data[col, 0]) : null;
                cell.Value = keyword ?? "";
                this.grid.Rows[0].Cells[col] = cell;
            }
            for (int row = 1; row < rows && row <= this.previewRows; row++)
            {
                string[] values = new string[columns];
                for (int col = 0; col < columns; col++)
                {
                    values[col] = this.data[col, row];
                }
                int index = this.grid.Rows.Add(values);
                this.grid.Rows[index].ReadOnly = true;
            }
        }

        /// <summary>
        /// The keyword of every column that has one, with the column's index; the first column wins a
        /// keyword chosen twice.
        /// </summary>
        public Dictionary<string, int> getKeyIndices()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            if (this.grid.Rows.Count == 0)
            {
                return result;
            }
            for (int col = 0; col < this.grid.Columns.Count; col++)
            {
                string keyword = this.grid.Rows[0].Cells[col].Value as string;
                if (!string.IsNullOrEmpty(keyword) && !result.ContainsKey(keyword))
                {
                    result[keyword] = col;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores each keyword that the user gave a column whose header did not stand for it as a new
        /// synonym of that header, when the handler keeps user synonyms.
        /// </summary>
        public void checkNew()
        {
            ABasicSynonymeHandlerWithStorage storage = this.synonymeHandler as ABasicSynonymeHandlerWithStorage;
            if (storage == null || this.data.GetLength(1) == 0)
            {
                return;
            }
            foreach (KeyValuePair<string, int> pair in this.getKeyIndices())
            {
                string header = this.data[pair.Value, 0];
                if (header != null && storage.parse(header) != pair.Key)
                {
                    storage.addUserSynonyme(pair.Key, header);
                }
            }
        }
    }
}
