/*
 * Lets the user pick a delimited text file and guesses its separator from the first two lines. It
 * loads every line into a list of rows and finds the first header cell named either of two query
 * names. It turns each value below that header into a canonical ID through
 * CanonicalLinearPolyPeptide and appends the IDs as a new column. It writes the table beside the
 * source file with the same separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ProteomicsTools.Molecule;
using System.IO;

namespace ProteomicsTools.TestApplication
{
    public partial class TestApplication : Form
    {
        public TestApplication()
        {
            InitializeComponent();
            button1.Click += button1_Click;
        }
        private void button1_Click(object sender, EventArgs e)
        {
            // browse returns a single empty string when the dialog is cancelled, so element 0 is
            // empty and the handler stops.
            string file = browse("XLS Files (*xls)|*.xls|CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt|All files (*.*)|*.*", false)[0];
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            StreamReader firstReader = new StreamReader(file);
            char seperator = getSeperator(firstReader, file);
            // getSeperator has already read and closed firstReader, so a fresh reader is opened to
            // read from the first line again.
            StreamReader reader = new StreamReader(file);
            Console.WriteLine("'" + seperator + "'");
            List<List<string>> tabel = new List<List<string>>();
            string line = "";
            while ((line = reader.ReadLine()) != null)
            {
                // Splitting on one char keeps empty fields, so rows may differ in length if a line
                // has more or fewer separators.
                tabel.Add(line.Split(seperator).ToList());
            }
            reader.Close();
            if (tabel.Count == 0)
            {
                return;
            }
            List<string> query = new List<string>() {"LPPID", "canonicalMoleculeId" };
            // Row 0 is taken as the header; the leftmost cell equal to either name wins.
            int index = getColumnIndex(tabel[0], query);
            Console.WriteLine("index for " + string.Concat(query) + ": " + index);
            if (index != -1)
            {
                List<string> CLPPIDs = getClppidFromLppid(tabel, index, true);
                addColumn(tabel, "CLPPID", CLPPIDs);
                Console.WriteLine("added!");
            }
            else
            {
                Console.WriteLine("Could not find column " + string.Concat(query));
            }
            
            // The original extension is kept, so data.csv is written as data.csv_CLPPID.xls, still
            // using the detected separator.
            writeTable(Directory.GetParent(file).FullName + "\\" + Path.GetFileName(file) + "_CLPPID.xls", tabel, seperator);
            
        }
        private void writeTable(string p, List<List<string>> table, char separator)
        {
            StreamWriter sw = new StreamWriter(p);
            for (int i = 0; i < table.Count; i++)
            {
                sw.WriteLine(string.Join(separator.ToString(), table[i].ToArray()));
            }
            sw.Close();

        }
        private void addColumn(List<List<string>> table, string header, List<string> CLPPID)
        {
            if (header != null)
            {
                table[0].Add(header);
            }
            // With a header, value i goes to row i+1, because row 0 already got the header;
            // without one, value i goes to row i. There must be at least as many rows as values.
            int j = 1;
            if (header == null)
            {
                j = 0;
            }
            for (int i = 0; i < CLPPID.Count; i++)
            {
                table[j].Add(CLPPID[i]);
                j++;
            }
        }
        private List<string> getClppidFromLppid(List<List<string>> table, int index, bool header)
        {
            List<string> CLPPIDs = new List<string>();
            int start = 1;
            if (!header)
            {
                start = 0;
            } 
            // Every data row must have a cell at index, or the lookup throws.
            for(int i = start; i < table.Count; i++)
            {
                Console.WriteLine(table[i][index]);
                CanonicalLinearPolyPeptide LPPID = new CanonicalLinearPolyPeptide(table[i][index]);
                CLPPIDs.Add(LPPID.getCanonicalMoleculeID());
            }
            return CLPPIDs;
        }
        private int getColumnIndex(List<string> list, List<string> query)
        {
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < query.Count; j++)
                {
                    if (list[i].Equals(query[j]))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        
        public string[] browse(string filter, bool multiple)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Multiselect = multiple;
            openFileDialog1.Filter = filter;
            string[] file = new string[] { "" };
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                file = openFileDialog1.FileNames;
            }
            openFileDialog1.Dispose();
            return file;
        }
        /// <summary>
        /// Picks the candidate that splits both lines into the same number of fields, preferring
        /// the largest count. For "a,b,c" and "1,2,3", comma gives 3 and 3 and is kept; semicolon
        /// and tab give 1 and 1, which is not larger.
        /// </summary>
        public char getSeperator(System.IO.StreamReader reader, string file)
        {
            string l1 = reader.ReadLine() ?? "";
            // A one-line file compares the line with itself.
            string l2 = reader.ReadLine() ?? l1;
            string[] keys = new string[] { ",", ";", "\t"};
            string curSep = "";
            int minLength = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                int c1 = l1.Split(keys[i][0]).Length;
                int c2 = l2.Split(keys[i][0]).Length;
                // The strict comparison keeps the earlier key on ties. If no key gives equal
                // counts, curSep stays empty and curSep[0] throws.
                if (c1 == c2 && c1 > minLength)
                {
                    minLength = c1;
                    curSep = keys[i];
                }
            }
            // The caller's reader is closed here and cannot be read further.
            reader.Close();
            reader = new System.IO.StreamReader(file);
            return curSep[0];
        }
    }
}
