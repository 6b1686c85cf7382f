/*
 * Builds a tab-separated kit file from a delimited text file the user picks. setFile suggests an
 * ID, guesses the separator and loads a preview of the file into the import grid, where the user
 * maps columns to EnumMTFKeys; changing the separator reloads that preview. generateKit first
 * checks the mapping against the required and recommended column lists. It then gathers the kit
 * meta, raises FinalizingPanelData, and streams every data row of the file through loadKitData,
 * which also counts proteins, peptides and precursors for the summary meta. Finally it reopens the
 * written file as a KitFileManager and stores the chosen icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;

using Telerik.WinControls;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Data;

using ReaderInterface;
using DataImportGridNS;
using GuiTemplates;

using EnvironmentVariables;
using ProteomicsTools.Data;
using KitFilePackageManagement.FileFormatVersions;
using EnumMTFKeys = ProteomicsTools.Data.TransitionMeasurement.EnumMTFKeys;

namespace KitFilePackageManagement {
    public partial class KitImportPanel : UserControl {

        /// <summary>
        /// Finds every run of 1 to 20 word characters (letters, digits, underscore);
        /// getIDSuggestionForPanelFile keeps the longest.
        /// </summary>
        private static Regex suggestionRegex = new Regex(@"\w{1,20}", RegexOptions.Compiled);
        /// <summary>
        /// Anchored form of the same pattern, so a kit ID must consist entirely of 1 to 20 word
        /// characters.
        /// </summary>
        private static Regex ruleRegex = new Regex(@"^\w{1,20}$", RegexOptions.Compiled);
        
        /// <summary>
        /// Path of the source file; set by setFile and read again by the separator handler,
        /// determineSeparatorSign and loadKitData.
        /// </summary>
        private string file;

        private DataImportGrid_MKII dataGrid = new DataImportGrid_MKII(50);
        /// <summary>
        /// When true, loadKitData writes only the first row for each entry ID built from idColumns.
        /// </summary>
        private bool autoRemoveDuplicates = false;

        /// <summary>
        /// Columns that may be missing after the user confirms a Yes/No prompt; replaceable through
        /// RecommendatColumns.
        /// </summary>
        protected EnumMTFKeys[] recommendatColumns = new EnumMTFKeys[] { EnumMTFKeys.PRODUCT_NUMBER, EnumMTFKeys.TRANSITION_MODIFIED_SEQUENCE, EnumMTFKeys.PEPTIDE_FORMULA, EnumMTFKeys.PEPTIDE_MODIFIED, EnumMTFKeys.PEPTIDE_MODIFIED_SAVE, EnumMTFKeys.ION_SERIES, EnumMTFKeys.ORIGINAL_LIBRARY_ID, EnumMTFKeys.PRODUCT_CHARGE };
        /// <summary>
        /// Columns that must all be mapped, or generateKit stops with an error box; replaceable
        /// through RequiredColumns.
        /// </summary>
        protected EnumMTFKeys[] requiredColumns = new EnumMTFKeys[] { EnumMTFKeys.PARENT_RETENTION_TIME, EnumMTFKeys.PEPTIDE_SEQUENCE, EnumMTFKeys.PEPTIDE_MODIFIED_SEQUENCE, EnumMTFKeys.PROTEIN_ACCESSION, EnumMTFKeys.PEPTIDE_CHARGE, EnumMTFKeys.PRODUCT_MZ, EnumMTFKeys.PARENT_MZ, EnumMTFKeys.PEPTIDE_CE, EnumMTFKeys.PEPTIDE_COLLISION_ENERGY, EnumMTFKeys.PEPTIDE_COLLISION_ENERGY_SAVE, EnumMTFKeys.PEPTIDE_CE_SAVE, EnumMTFKeys.PRODUCT_DETECTINGWINDOW, EnumMTFKeys.PARENT_DRIFTTIME};

        private LibraryImportColumnInfo columnInfo = new LibraryImportColumnInfo(true);

        private SoftwareVersionType softwareVersion = SoftwareVersionType.N;
        /// <summary>
        /// Names of the columns that together form an entry ID; each must parse as an EnumMTFKeys
        /// name, since loadKitData uses Enum.Parse on them.
        /// </summary>
        public string[] idColumns = KitFileManager.getDefaultColumnsForFragmentID();

        internal KitImportPanel() : base() {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the type combo with one item per assay type (value = the enum), puts the grid into
        /// the right split panel, and wires the ID, separator and icon handlers.
        /// </summary>
        public KitImportPanel(AssayTypes[] typeSelection, SoftwareVersionType softwareVersion = SoftwareVersionType.N, bool autoRemoveDuplicates = false)
            : this() {

            foreach (AssayTypes atype in typeSelection) {
                typeCombo.Items.Add(new RadListDataItem(atype.ToString(), atype));
            }

            this.softwareVersion = softwareVersion;
            this.autoRemoveDuplicates = autoRemoveDuplicates;

            // Selects the first assay type; parseKitMeta later casts SelectedItem.Value to
            // AssayTypes.
            typeCombo.SelectedIndex = 0;
            // From here on, each separator change rebuilds the preview from this.file.
            separatorCombo.SelectedIndexChanged += separatorCombo_SelectedIndexChanged;

            dataGrid.Dock = DockStyle.Fill;
            dataGridSplit.Controls.Add(dataGrid);
            dataGrid.addColLabels(columnInfo);

            idTextBox.TextChanging += idTextBox_TextChanging;
            idTextBox.TextChanged += idTextBox_TextChanged;

            iconLabel.Image = Properties.Resources.VERSION_FILE_ICO.ToBitmap();
            iconBrowseLink.Click += browseIcoLink_Click;

        }

        public KitImportPanel(string file, AssayTypes[] typeSelection, SoftwareVersionType softwareVersion = SoftwareVersionType.N, bool autoRemoveDuplicates = false)
            : this(typeSelection, softwareVersion, autoRemoveDuplicates) {
            setFile(file);
        }


        /// <summary>
        /// Marks the ID box yellow while it is empty and white otherwise.
        /// </summary>
        private void idTextBox_TextChanged(object sender, EventArgs e) {
            Color color = Color.White;
            if (String.IsNullOrEmpty(idTextBox.Text)) {
                color = TemplateColors.UI_ELEMENT_WARNING_YELLOW;
            }

            idTextBox.TextBoxElement.TextBoxItem.BackColor = color;
            idTextBox.TextBoxElement.Fill.BackColor = color;

            // Each ID edit overwrites the name field with the ID, so the name must be typed after
            // the ID.
            nameTextBox.Text = idTextBox.Text;
        }

        private void idTextBox_TextChanging(object sender, TextChangingEventArgs e) {
            // Rejects any edit whose result is non-empty and not 1 to 20 word characters; for
            // example typing a space or a 21st character is refused, while clearing the box is
            // allowed.
            e.Cancel = !String.IsNullOrEmpty(e.NewValue) && !ruleRegex.IsMatch(e.NewValue);
        }

        /// <summary>
        /// Lets the user replace the default icon; the shown image is what generateKit later stores
        /// in the kit.
        /// </summary>
        private void browseIcoLink_Click(object sender, EventArgs e) {
            OpenFileDialog dialog = SmartFileDialog.getOpenFileDialog("BrowseIcon");
            dialog.Filter = "Icon (*.ico)|*.ico";

            if (dialog.ShowDialog() == DialogResult.OK) {
                Image img = Image.FromFile(dialog.FileName);
                // Scales the chosen icon to 16 by 16 pixels with bicubic interpolation.
                img = Util.Resize(img, 16, 16, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic, System.Drawing.Drawing2D.PixelOffsetMode.Default);
                this.iconLabel.Image = img;
            }

            dialog.Dispose();
        }

        /// <summary>
        /// Re-reads the preview with the newly selected separator; the ID and separator guess are
        /// not recomputed.
        /// </summary>
        private void separatorCombo_SelectedIndexChanged(object sender, PositionChangedEventArgs e) {
            doSetFile(this.file);
        }


        public void setFile(string file) {
            // Must be stored before the next calls, because determineSeparatorSign and the
            // separator handler both read this.file.
            this.file = file;

            idTextBox.Text = getIDSuggestionForPanelFile(file);
            // Selecting a new separator here fires the separator handler, which reloads the
            // preview on its own before the load below.
            determineSeparatorSign();
            doSetFile(file);
        }

        /// <summary>
        /// Loads at most 60 lines, header included, into the grid and rebuilds it so the user can
        /// map the columns.
        /// </summary>
        private void doSetFile(string file) {
            string[,] fileSnippet = getDataMatrix(file, getSelectedSeparator(), 60);
            dataGrid.setData(fileSnippet);

            dataGrid.rebuild();
        }

        /// <summary>
        /// Reads the header and at most maxRows lines in total (all lines when maxRows is negative)
        /// into a matrix indexed [column, row].
        /// </summary>
        private String[,] getDataMatrix(string file, char separator, int maxRows = -1) {
            AReader reader = new FileReader(file);

            List<string> temp = new List<string>();

            string line = reader.ReadLine();
            // The header's field count fixes the matrix width for every row.
            int colCount = line.ContextSplit(separator).Length;

            temp.Add(line);
            // The line is read before the count check, so reading stops once maxRows lines are
            // stored.
            while ((line = reader.ReadLine()) != null && (maxRows < 0 || temp.Count < maxRows)) {
                temp.Add(line);
            }
            reader.Close();

            // Rows with fewer fields leave null cells; extra fields are dropped. With a 3-field
            // header, "a,b" leaves column 2 null and "a,b,c,d" loses "d".
            string[,] arr = new string[colCount, temp.Count];
            int curLine = 0;
            foreach (string str in temp) {
                string[] splitLine = str.ContextSplit(separator);
                for (int lineIdx = 0; lineIdx < colCount; lineIdx++) {
                    if (lineIdx >= arr.GetLength(0) || curLine >= arr.GetLength(1) || lineIdx >= splitLine.Length) {
                        continue;
                    }
                    arr[lineIdx, curLine] = splitLine[lineIdx];
                }
                curLine++;
            }
            return arr;
        }


        /// <summary>
        /// Suggests a kit ID from the file name, extension included. For "MyPanel_v2.csv" the runs
        /// are "MyPanel_v2" (10) and "csv" (3), so "MyPanel_v2" is returned.
        /// </summary>
        public static string getIDSuggestionForPanelFile(string file) {
            FileInfo info = new FileInfo(file);
            string bestMatch = "";
            foreach (Match m in suggestionRegex.Matches(info.Name)) {
                // Strictly longer only, so among runs of equal length the first one wins; a name
                // longer than 20 word characters is cut into 20-character runs.
                if (m.Success && m.Length > bestMatch.Length) {
                    bestMatch = m.Value;
                }
            }
            return bestMatch;
        }


        /// <summary>
        /// Returns Retry with kit null when column checks stop the import, and OK once the kit file
        /// has been written and reopened.
        /// </summary>
        public DialogResult generateKit(out KitFileManager kit, string destination) {
            DialogResult res = DialogResult.Retry;
            kit = null;


            // Any missing required column shows an error box and aborts before anything is
            // written.
            List<string> missingColumns = checkColumns(RequiredColumns);
            if (missingColumns.Count > 0) {
                showMissingColumns(missingColumns, false);
                return res;
            }

            // Returns Yes when nothing recommended is missing; otherwise the user's Yes or No
            // answer decides.
            res = showMissingColumns(checkColumns(RecommendatColumns), true);

            if (res == DialogResult.Yes) {
                dataGrid.checkNew();
            } else {
                return DialogResult.Retry;
            }


            res = DialogResult.OK;

            // Builds the base meta; loadKitData adds the summary keys to this same dictionary
            // before SetMeta writes it.
            Dictionary<string, string> data = parseKitMeta();

            // Subscribers receive the meta dictionary before the data rows are read, so the
            // summary entries are not in it yet.
            FinalizingKit(new FinalizePanelDataArgs(null, data));

            // The writer is created with idColumns, which loadKitData also uses for duplicate
            // detection.
            var file = KitFileManager.getKitFileWriter(destination, this.idColumns);

            loadKitData(data, file);

            // Meta is written after the rows, once the summary entries exist.
            file.SetMeta(data);
            file.Close();

            // hands on the kit just written, with the icon shown in the panel
            kit = new KitFileManager(destination);
            kit.setIcon(this.iconLabel.Image);
            kit.commitMetaChanges();
            return res;
        }

        private void FinalizingKit(FinalizePanelDataArgs args) {
            if (FinalizingPanelData != null) {
                FinalizingPanelData(this, args);
            }
        }

        /// <summary>
        /// Builds a key from a timestamp, with "_" and the ID appended when the ID box holds
        /// non-whitespace text.
        /// </summary>
        public string getKitIDString() {
            string key = Util.getTimeStampString();
            if (!String.IsNullOrWhiteSpace(this.idTextBox.Text)) {
                key += "_" + this.idTextBox.Text;
            }
            return key;
        }


        /// <summary>
        /// Copies the source file into the writer as tab-separated rows, in the order the grid maps
        /// the columns, and stores summary counts in meta.
        /// </summary>
        private void loadKitData(Dictionary<string, string> meta, VersionableKitFileWriter writer) {
            
            // Maps each mapped column's key name to its index in the source file.
            var colDict = this.dataGrid.getKeyIndices();


            var allColsDict = new Dictionary<EnumMTFKeys, int>();
            var allCols = new List<EnumMTFKeys>();

            var headerLine = "";
            var delimiter = "";
            // Only names that parse as EnumMTFKeys are kept; each one becomes a header field and a
            // column of every output row.
            foreach (var pair in colDict) {
                EnumMTFKeys key;
                if (Enum.TryParse(pair.Key, out key)) {
                    allColsDict.Add(key, pair.Value);
                    allCols.Add(key);
                    headerLine += delimiter + key.ToString();
                    delimiter = "\t";
                }
            }
            // Output is always tab-separated, whatever separator the source uses.
            writer.WriteLine(headerLine);



            var reader = new FileReader(this.file);
            // Consumes the source header, so the loop below sees only data rows.
            var line = reader.ReadLine();
            var separator = getSelectedSeparator();
            HashSet<string> proteinGroups = new HashSet<string>();
            HashSet<string> proteinIDs = new HashSet<string>();
            HashSet<string> peptides = new HashSet<string>();
            HashSet<string> modPeptides = new HashSet<string>();
            HashSet<string> multiAssayedPeptides = new HashSet<string>();
            HashSet<string> precursors = new HashSet<string>();
            int peptideCount = 0;
            int pepXMLCount = 0;
            int linesWritten = 0;
            bool isMultipleAssayed = false;

            // Each idColumns entry must be an EnumMTFKeys name, or Enum.Parse throws here before
            // any row is read.
            var currIdColumns = new EnumMTFKeys[idColumns.Length];
            for (var i = 0; i  < idColumns.Length; i++) {
                currIdColumns[i] = (EnumMTFKeys) Enum.Parse(typeof(EnumMTFKeys), idColumns[i]);
            }

            var groupSummary = new Dictionary<string, SummaryInfo>();
            var uniqueIDsWritten = new HashSet<string>();

            while ((line = reader.ReadLine()) != null) {
                var row = line.ContextSplit(separator);
                var newLine = "";
                delimiter = "";

                Dictionary<EnumMTFKeys, object> lineDict = new Dictionary<EnumMTFKeys, object>();

                foreach (EnumMTFKeys key in allCols) {
                    // Every data row needs at least as many fields as the highest mapped index, or
                    // this lookup throws.
                    lineDict[key] = row[allColsDict[key]];
                    newLine += delimiter + row[allColsDict[key]];
                    delimiter = "\t";
                }

                var ident = KitFileManager.getEntryIDString(lineDict, currIdColumns);
                // With autoRemoveDuplicates off, every row passes; with it on, only the first row
                // for each entry ID passes.
                if (!uniqueIDsWritten.Contains(ident) && this.autoRemoveDuplicates || !this.autoRemoveDuplicates) {
                    uniqueIDsWritten.Add(ident);

                    string grpID = getIdentifier(lineDict, EnumMTFKeys.ORIGINAL_LIBRARY_ID);
                    string proID = getIdentifier(lineDict, EnumMTFKeys.PROTEIN_ACCESSION);
                    string forwardOnly = getIdentifier(lineDict, EnumMTFKeys.FORWARD_ONLY);

                    // A row counts toward pepXMLCount only when FORWARD_ONLY parses as false; a
                    // missing, unparseable or true value counts toward peptideCount.
                    bool isFwdOnly = true;
                    if (!String.IsNullOrEmpty(forwardOnly) && Boolean.TryParse(forwardOnly, out isFwdOnly) && !isFwdOnly) {
                        pepXMLCount++;
                    } else {
                        peptideCount++;
                    }

                    // Any non-empty COMPETITOR_COUNT marks the kit as multi-assayed, but only a
                    // value that parses as true adds the row's peptide sequence.
                    var actualMultiAssays = getIdentifier(lineDict, EnumMTFKeys.COMPETITOR_COUNT);
                    bool ama = true;
                    if (!String.IsNullOrEmpty(actualMultiAssays)) {
                        isMultipleAssayed = true;
                        if (Boolean.TryParse(actualMultiAssays, out ama) && ama) {
                            multiAssayedPeptides.Add(getIdentifier(lineDict, EnumMTFKeys.PEPTIDE_SEQUENCE));
                        }
                    }

                    // Per-group statistics are kept only for rows with an ORIGINAL_LIBRARY_ID; the
                    // kit-wide proteinIDs set is also filled only from such rows.
                    if (!String.IsNullOrEmpty(grpID)) {

                        SummaryInfo info;
                        if (!groupSummary.TryGetValue(grpID, out info)) {
                            info = new SummaryInfo();
                            groupSummary.Add(grpID, info);
                        }

                        if (!String.IsNullOrEmpty(proID)) {
                            // "P1;P2" adds P1 and P2 as separate protein IDs, while the protein
                            // group below stays "P1;P2".
                            var tmp = proID.Split(new char[] { ';' });
                            for (var j = 0; j < tmp.Length; j++) {
                                proteinIDs.Add(tmp[j]);
                                info.proteinIds.Add(tmp[j]);
                            }
                        }

                        info.proteinGroups.Add(proID);

                        info.peptides.Add(getIdentifier(lineDict, EnumMTFKeys.PEPTIDE_SEQUENCE));
                        info.modifiedPeptides.Add(getIdentifier(lineDict, EnumMTFKeys.PEPTIDE_MODIFIED_SEQUENCE));
                        info.precursor.Add(getIdentifier(lineDict, EnumMTFKeys.PEPTIDE_MODIFIED_SEQUENCE, EnumMTFKeys.PEPTIDE_CHARGE));
                        info.fragmentCount++;
                    }

                    // Keys missing from the mapping give "", which still enters each set and
                    // counts as one distinct value.
                    proteinGroups.Add(proID);

                    modPeptides.Add(getIdentifier(lineDict, EnumMTFKeys.PEPTIDE_MODIFIED_SEQUENCE));
                    precursors.Add(getIdentifier(lineDict, EnumMTFKeys.PEPTIDE_MODIFIED_SEQUENCE, EnumMTFKeys.PEPTIDE_CHARGE));
                    peptides.Add(getIdentifier(lineDict, EnumMTFKeys.PEPTIDE_SEQUENCE));

                    linesWritten++;
                    writer.WriteLine(newLine);

                    // Flushes the writer after each 1000 written rows, then restarts the count.
                    if (linesWritten == 1000) {
                        linesWritten = 0;
                        writer.Flush();
                    }
                }
            }
            reader.Close();

            // Items with no count are written as the string form of NaN; the PSM pair holds
            // peptideCount and peptideCount plus pepXMLCount.
            var noProts = new Tuple<string, string>(double.NaN.ToString(), double.NaN.ToString());
            var protGrps = new Tuple<string, string>(double.NaN.ToString(), proteinGroups.Count.ToString());
            var protIds = new Tuple<string, string>(double.NaN.ToString(), proteinIDs.Count.ToString());
            var pepsUniq = new Tuple<string, string>(peptides.Count.ToString(), double.NaN.ToString());
            var modPeps = new Tuple<string, string>(modPeptides.Count.ToString(), double.NaN.ToString());
            var precs = new Tuple<string, string>(precursors.Count.ToString(), double.NaN.ToString());
            var mRegr = new Tuple<string, string>((isMultipleAssayed ? multiAssayedPeptides.Count.ToString() : double.NaN.ToString()), double.NaN.ToString());
            var psms = new Tuple<string, string>(peptideCount.ToString(), (peptideCount + pepXMLCount).ToString());

            // The last argument is the number of distinct ORIGINAL_LIBRARY_ID values found.
            meta[SpectralLibraryExtension.KIT_EXPERIMENT_SUMMARY_INFO_KEY] = SpectralLibraryExtension.getGenesisExperimentOverviewString(protGrps, protIds, noProts, pepsUniq, modPeps, precs, mRegr, psms, "", "Imported", false, groupSummary.Count);

            // Adds one meta entry per library group, keyed by its ID.
            foreach (var pair in groupSummary) {
                meta[SpectralLibraryExtension.getGenesisRunSummaryKey(pair.Key, "", pair.Key)] = SpectralLibraryExtension.getGenesisRunSummaryInfo(new Tuple<string, string>(String.Empty, pair.Value.proteinGroups.Count.ToString()), new Tuple<string, string>(String.Empty, pair.Value.proteinIds.Count.ToString()), pair.Value.peptides.Count, pair.Value.modifiedPeptides.Count, pair.Value.precursor.Count, pair.Value.fragmentCount, "N/A", "N/A", true);
            }

        }

        /// <summary>
        /// Joins the values of the given keys in order, skipping absent ones; sequence "ABCK" and
        /// charge "2" give "ABCK2".
        /// </summary>
        private string getIdentifier(Dictionary<EnumMTFKeys, object> line, params EnumMTFKeys[] keys) {
            var str = "";
            foreach (var k in keys) {
                if (line.ContainsKey(k)) {
                    str += line[k].ToString();
                }
            }
            return str;
        }

        /// <summary>
        /// The type comes from the selected combo item's value and the date from the local clock;
        /// READONLY is set to "FALSE".
        /// </summary>
        private Dictionary<string, string> parseKitMeta() {
            return new Dictionary<string, string>() {
                { KitFileManager.NAME,          nameTextBox.Text },
                { KitFileManager.EXPORTVERSION, this.softwareVersion.ToString() },
                { KitFileManager.TYPE,          (((AssayTypes) typeCombo.SelectedItem.Value)).ToString() },
                { KitFileManager.DATE,          DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { KitFileManager.READONLY,      "FALSE" }
            };
        }



        /// <summary>
        /// Returns the labels of the given keys that are not mapped in the grid; a null array gives
        /// an empty list.
        /// </summary>
        private List<string> checkColumns(EnumMTFKeys[] columns) {
            List<string> missing = new List<string>();

            if (columns != null) {
                Dictionary<string, int> keyIndices = dataGrid.getKeyIndices();
                foreach (EnumMTFKeys key in columns) {
                    // Keys that columnInfo cannot parse return null and are never reported as
                    // missing.
                    string col = columnInfo.parse(key.ToString());
                    if (col != null && !keyIndices.ContainsKey(col)) {
                        missing.Add(col);
                    }
                }
            }
            return missing;
        }

        /// <summary>
        /// With allowProceed, shows a Yes/No warning and returns the answer; otherwise shows an OK
        /// error box.
        /// </summary>
        private DialogResult showMissingColumns(List<string> missing, bool allowProceed) {
            if (missing.Count > 0) {
                // Resets RadMessageBox's private static radMessageBoxForm field by reflection
                // before showing the box.
                typeof(RadMessageBox).GetField("radMessageBoxForm",
                    BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

                string text = "<html>The following columns could not be detected, but are ";
                text += allowProceed ? "highly recommendet!" : "required!";
                foreach (string col in missing) {
                    text += "<br><b>" + col + "</b>";
                }
                if (allowProceed) {
                    text += "<br><br>Do you want to proceed anyway?<br></html>";
                    return RadMessageBox.Show(FindForm(), text, "Missing Columns", MessageBoxButtons.YesNo, RadMessageIcon.Exclamation);
                }
                text += "<br></html>";
                return RadMessageBox.Show(FindForm(), text, "Missing Columns", MessageBoxButtons.OK, RadMessageIcon.Error);
            }
            // Nothing missing counts as Yes, so generateKit proceeds without a prompt.
            return DialogResult.Yes;
        }

        /// <summary>
        /// Maps the combo text "\t" to a tab and any other item to its first character; with no
        /// selection a comma is used.
        /// </summary>
        private char getSelectedSeparator() {
            char ret = ',';
            if (separatorCombo.SelectedItem != null && separatorCombo.SelectedItem.Text.Equals(@"\t")) {
                ret = '\t';
            } else if (separatorCombo.SelectedItem != null) {
                ret = separatorCombo.SelectedItem.Text[0];
            }
            return ret;
        }


        /// <summary>
        /// Selects the separator FileUtil detects in the file's first line; if reading fails or
        /// nothing is detected, the current selection stays.
        /// </summary>
        private void determineSeparatorSign() {
            AReader reader = null;
            try {
                reader = new FileReader(file);
                // Combo items hold "\t" as a two-character text, so a detected tab is converted to
                // that text before being selected.
                char? sep = FileUtil.getSeparator(reader.ReadLine(), null);
                if (sep.HasValue) {
                    string sepString = sep.Value.Equals('\t') ? @"\t" : sep.Value.ToString();
                    separatorCombo.SelectedValue = sepString;
                }
            } catch {

            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Raised by generateKit after the base meta is built and before any row is written.
        /// </summary>
        public event FinalizePanelData FinalizingPanelData;

        /// <summary>
        /// Replacing this array changes which columns the next generateKit only warns about.
        /// </summary>
        public EnumMTFKeys[] RecommendatColumns {
            get { return this.recommendatColumns; }
            set { this.recommendatColumns = value; }
        }

        public EnumMTFKeys[] RequiredColumns {
            get { return this.requiredColumns; }
            set { this.requiredColumns = value; }
        }

        /// <summary>
        /// Empty panel under the main fields that callers can fill with their own attribute
        /// controls.
        /// </summary>
        public RadPanel CustomAttributesPanel {
            get { return customAttributesPanel; }
        }
    }
}
