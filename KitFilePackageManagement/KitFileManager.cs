/*
 * Wraps one versioned kit file, which holds a tab-separated transition table plus a string
 * metadata dictionary, and offers reading, updating, version handling and export for it.
 * Construction loads the file under a lock shared by all instances, or the static build method
 * assembles the table from transition dictionaries. Afterwards almost every member forwards to the
 * loaded versionFile and falls back to a default when none was loaded. The defaultVersion field is
 * refreshed after every load, update or version deletion. Exports read the table through
 * getKitReader, pick and rename columns with a mask, and optionally append protein metadata looked
 * up in the attached FASTA files, raising progress events as they go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProteomicsTransferObjects;
using static ProteomicsTools.Data.TransitionMeasurement;
using ReaderInterface;
using ProteomicsTools;
using ProteomicsTools.Data;
using ProteomicsTools.Parser.Fasta;
using Digestion;
using Telerik.WinControls.Data;
using CustomDataStructures;
using System.IO;
using EnvironmentVariables;
using ValInt = System.Int32;
using ValLong = System.Int64;
using ValFloat = System.Single;
using ValDouble = System.Double;
using ValBool = System.Boolean;
using DataImportGridNS;
using KitFilePackageManagement.FileFormatVersions;
using System.Windows.Forms;
using MessageLoggerNS;
using ProteomicsTools.TransferObjects;
using System.Drawing;
using Digestion.DigestTransferObject;

namespace KitFilePackageManagement
{
    /// <summary>
    /// Holds the file path, the loaded versionable kit and the selected version name, and funnels
    /// every read and write of the kit through that one versionFile instance.
    /// </summary>
    public class KitFileManager
    {
        /// <summary>
        /// Raised by exportPrecursors once per written row, with the count of distinct rows as
        /// total, and by export every refreshRate rows, with the reader's known line count as
        /// total.
        /// </summary>
        public event EventHandler<RowExportArguments> RowsExported;
        /// <summary>
        /// Raised from the finally block of both export methods, so listeners get it even when the
        /// export throws; the event arguments are null.
        /// </summary>
        public event EventHandler FinishedExport;

        /// <summary>
        /// Immutable progress snapshot handed to RowsExported: rows written so far and the expected
        /// total.
        /// </summary>
        public class RowExportArguments
        {
            public readonly int Exported;
            public readonly int Total;

            public RowExportArguments(int exported, int total)
            {
                this.Exported = exported;
                this.Total = total;
            }
        }
        #region check functions
        /// <summary>
        /// Tab separator of kit tables; the string constants that follow are keys into the kit's
        /// metadata dictionary.
        /// </summary>
        public static readonly char KITSEPARATOR = '\t';
        public static readonly string STATUS = "STATUS";
        public static readonly string DATE = "DATE";
        public static readonly string NAME = "NAME";
        public static readonly string PPC = "PPC";
        public static readonly string EXPORTVERSION = "EXPORTVERSION";
        public static readonly string READONLY = "READONLY";
        public static readonly string COMMENT = "COMMENTS";
        public static readonly string LICENSE = "LICENSE";
        public static readonly string TYPE = "TYPE";

        public static readonly string METHODTYPE = "METHODTYPE";
        public static readonly string MODIFIED = "MODIFIED";
        public static readonly string REFINEMENTOPTIONS = "REFINEMENT OPTIONS";
        public static readonly string REFINEMENTRUNS = "RUNS USED";
        public static readonly string LOCKPEPTIDECOUNT = "LOCK PEPTIDES";
        public static readonly string QC_GUIXML_CODE = "QC GUI XML CODE";
        public static readonly string QCPEPTIDES = "QC PEPTIDES";
        public static readonly string REPORTS = "REPORTS";
        public static readonly string REFINEMENTBASEFILE = "REFINEMENTBASEFILE";
        public static readonly string REFINEMENTBASEPANEL_UNIQUEID = "REFINEMENTBASEPANEL_UNIQUEID";
        public static readonly string ISREFINEMENTKIT = "ISREFINEMENTKIT";
        public static readonly string FACTORYVERSION = "FACTORYVERSION";
        public static readonly string IDCOLUMNS = "ID_COLUMNS";

        /// <summary>
        /// Static, so loads from every KitFileManager instance are serialized against each other,
        /// not just loads on one object.
        /// </summary>
        protected static readonly object LOCK = new object() ;

        /// <summary>
        /// Builds a fresh set on each call, so callers may add or remove entries freely; it holds
        /// every string key constant declared above, 22 in all.
        /// </summary>
        public static HashSet<string> getBasicMetaKeys()
        {
            return new HashSet<string>() { STATUS, DATE, NAME, PPC ,EXPORTVERSION,
                READONLY, COMMENT, LICENSE, TYPE, METHODTYPE, MODIFIED ,REFINEMENTOPTIONS , REFINEMENTRUNS
                ,LOCKPEPTIDECOUNT, QC_GUIXML_CODE, QCPEPTIDES, REPORTS, REFINEMENTBASEFILE, REFINEMENTBASEPANEL_UNIQUEID, ISREFINEMENTKIT,
                FACTORYVERSION,IDCOLUMNS};
        }

        /// <summary>
        /// Lazily filled cache for getDefaultColumnsForFragmentID; once filled, the same array
        /// instance is handed to every caller.
        /// </summary>
        private static string[] fragmentIDColumns = null;

        /// <summary>
        /// Returns the eleven MTF key names that identify a fragment, filling the cache on the
        /// first call and returning that same array afterwards.
        /// </summary>
        public static string[] getDefaultColumnsForFragmentID()
        {
            if (fragmentIDColumns == null)
            {
                fragmentIDColumns = new List<string>() {EnumMTFKeys.PeptideModAllString.ToString(),
                EnumMTFKeys.StrippedPeptide.ToString(), EnumMTFKeys.IntLabeledPeptide.ToString()
            ,EnumMTFKeys.LabeledPeptide.ToString(), EnumMTFKeys.PrecursorCharge.ToString(), EnumMTFKeys.PrecursorMz.ToString()
            ,EnumMTFKeys.ProductMz.ToString(), EnumMTFKeys.ProductCharge.ToString(),EnumMTFKeys.FragmentType.ToString(),
            EnumMTFKeys.FragmentNumber.ToString(), EnumMTFKeys.FragmentLossType.ToString()}.ToArray();
            }
            return fragmentIDColumns;
        }

        #endregion

        /// <summary>
        /// A string representing the path to the kit related file.
        /// </summary>
        private string filePath;
        /// <summary>
        /// the versionable kit file to work on.
        /// </summary>
        protected FileFormatVersions.VersionableKitFile versionFile = null;

        /// <summary>
        /// Version name read from versionFile right after loading, updating or deleting a version;
        /// getDefaultVersion reports it.
        /// </summary>
        protected string defaultVersion = null;

        /// <summary>
        /// Maps header cell synonyms to canonical column names inside fixHeader; it stays null for
        /// managers created through loadVersion.
        /// </summary>
        private DataImportGridNS.SynonymeHandler synonymeHandler;

        /// <summary>
        /// Used only by build and loadVersion, which fill the fields themselves instead of loading
        /// from disk.
        /// </summary>
        private KitFileManager() { }

        /// <summary>
        /// If destination does not exist, loadData leaves versionFile null and IsValid is false,
        /// but filePath is still set, so getKitReader and getMetaData fall back to the version 1
        /// readers for that path.
        /// </summary>
        public KitFileManager(string destination)
        {
            synonymeHandler = TELVOTROKitFileColumnInfo.getInstance();
            loadData(destination);
            filePath = destination;
        }

        /// <summary>
        /// A manager with nothing loaded reports VKV1, the same label used for the version 1
        /// fallback paths.
        /// </summary>
        public FileFormatVersions.Versions getKitFileTypeVersion()
        {
            if (versionFile != null)
            {
                return versionFile.FileTypeVersion;
            }
            return Versions.VKV1;
        }

        /// <summary>
        /// Only an existing file that passes the kit check is loaded; an existing non-kit file
        /// throws VersionNotSupportedException, and a missing file returns silently with
        /// versionFile still null.
        /// </summary>
        protected virtual void loadData(String src)
        {
            lock (LOCK)
            {
                if (File.Exists(src))
                {
                    if (VersionableKitFile.isKit(src))
                    {
                        versionFile = new FileFormatVersions.VersionableKitFile(src);
                        defaultVersion = versionFile.getVersion();
                        return;
                    }
                    else
                    {
                        throw new VersionNotSupportedException("Selected File is not a valid Kit format");
                    }
                }
            }
        }

        /// <summary>
        /// Static check that runs the same kit test as loadData without creating a manager.
        /// </summary>
        public static bool isValidKit(string src)
        {
            return VersionableKitFile.isKit(src);
        }

        /// <summary>
        /// load a version 1 kit and loads it into a VKV1 formatted kit file
        /// </summary>
        /// <param name="src"></param>
        private FileFormatVersions.VersionableKitFile loadVersion1(String src)
        {
            FileFormatVersions.VersionableKitFile levKit = null;
            try
            {
                AReader levKrParser = KitFileV1.getKitReader(src);
                List<String> dataField = new List<string>();
                string line1 = fixHeader(levKrParser.ReadLine());
                dataField.Add(line1);
                while ((line1 = levKrParser.ReadLine()) != null)
                {
                    dataField.Add(line1);
                }
                levKit = new VersionableKitFile(dataField, KitFileV1.getDictionary(src));
                levKit.saveAs(src);
            }
            catch (Exception)
            {

            }
            return levKit;
        }

        /// <summary>
        /// Splits the header on tabs and replaces each cell with the synonym handler's canonical
        /// name, keeping the original text when parse returns null; e.g. "a\tb", where "a" maps to
        /// "X" and "b" has no synonym, gives "X\tb". Without a handler the header is returned
        /// unchanged.
        /// </summary>
        protected string fixHeader(string header)
        {
            string result = "";
            if (synonymeHandler != null)
            {
                string sep = "";
                string[] split = header.Split('\t');
                for (int i = 0; i < split.Length; i++)
                {
                    string temp = synonymeHandler.parse(split[i]);
                    result += sep + (temp != null ? temp : split[i]);
                    sep = "\t";
                }
            }
            else
            {
                result = header;
            }
            return result;
        }

        /// <summary>
        /// A null transitions list passes null table data on to versionFile.update, and a null
        /// metaData passes a copy of the current metadata instead; versionFile must be loaded. The
        /// version name is re-read afterwards so getDefaultVersion reflects the result.
        /// </summary>
        public void update(List<Dictionary<EnumMTFKeys, object>> transitions, Dictionary<String, String> metaData, bool updateWithoutRemove = false, string[] newIDColumns = null, string versionName = null)
        {
            List<string> dataField = null;

            if (transitions != null)
            {
                dataField = buildDataFromDictionary(transitions);
            }
            versionFile.update(dataField, metaData == null ? getMetaData() : metaData, updateWithoutRemove, newIDColumns, versionName);

            defaultVersion = versionFile.getVersion();
        }

        /// <summary>
        /// Asks versionFile for the next version name first, records that name under
        /// FACTORYVERSION, and then passes the same name to update, so the stored factory version
        /// and the version name given to update match.
        /// </summary>
        public void setThisVersionAsFactoryVersion()
        {
            var meta = getMetaData();
            string newVersionName = versionFile.getNewVersionName();
            meta[FACTORYVERSION] = newVersionName;
            versionFile.update(null, meta, newVersionName, false, null);
            defaultVersion = versionFile.getVersion();
        }

        /// <summary>
        /// Two passes: the first collects every key that has a usable value in at least one row,
        /// and the second writes a header of those keys and one tab-joined line per row. Because
        /// the header and every row enumerate the same HashSet, their columns line up. E.g. rows
        /// {A:1} and {B:""} give the column set {A} (B is never usable), header "A" and rows "1"
        /// and the NaN text.
        /// </summary>
        private List<String> buildDataFromDictionary(List<Dictionary<EnumMTFKeys, object>> transitions)
        {
            HashSet<EnumMTFKeys> allcolumns = new HashSet<EnumMTFKeys>();

            foreach (var trans in transitions)
            {
                foreach (EnumMTFKeys key in trans.Keys.ToArray())
                {
                    if (checkEntry(trans, key))
                    {
                        allcolumns.Add(key);
                    }
                }
            }

            List<string> dataField = new List<string>();
            String header = "";
            string sep = "";
            foreach (EnumMTFKeys key in allcolumns)
            {
                header += sep + key.ToCSVCell("\t");
                sep = "\t";
            }
            dataField.Add(header);
            foreach (var row in transitions)
            {
                string sb = "";
                sep = "";
                foreach (EnumMTFKeys key in allcolumns)
                {
                    // Cells that are absent, null, empty or already NaN in this row are written as
                    // the NaN text, so every line has as many cells as the header.
                    string impound = checkEntry(row, key) ? row[key].ToCSVCell("\t") : Double.NaN.ToString();
                    sb += sep + impound;
                    sep = "\t";
                }
                dataField.Add(sb);
            }
            return dataField;
        }

        /// <summary>
        /// An entry counts as usable only if the key exists, the value is non-null, and its string
        /// form is neither empty nor equal to the NaN text.
        /// </summary>
        private bool checkEntry(Dictionary<EnumMTFKeys, object> dic, EnumMTFKeys key)
        {
            return (dic.ContainsKey(key) && dic[key] != null && !String.IsNullOrEmpty(dic[key].ToString())
                && !dic[key].ToString().Equals(Double.NaN.ToString()));
        }

        /// <summary>
        /// True once a versionable kit is attached, either by loading an existing kit file or by
        /// build and loadVersion.
        /// </summary>
        public bool IsValid { get { return versionFile != null; } }

        /// <summary>
        /// get a reader to iterate through the kit file. 
        /// </summary>
        /// <param name="buffered">optional flag indicating if the reader should wrap a BufferedReader</param>
        /// <returns></returns>
        public AReader getKitReader(bool buffered = true)
        {
            AReader reader = null;
            if (versionFile != null)
            {
                reader = versionFile.getDataReader(buffered);
            }
            else
            {
                reader = KitFileV1.getKitReader(this.filePath);
            }
            
            if (reader != null)
            {
                reader.setSource(getUniqueID());
                reader.setSourcePath(filePath);
                reader.setSourceName(getKitName());
                reader.setSourceUsedSoftwareVersion(getExportVersion());
                reader.setSourceType(getKitType().ToString());
            }

            return reader;
        }

        /// <summary>
        /// returns an array of the digest setting that where used to obtain the fasta file from the kit. if none where selected, returns null
        /// </summary>
        /// <returns></returns>
        public Tuple<DigestOptions[],ManagedFASTAFile[]> getUsedFASTAFiles()
        {
            if (versionFile != null)
            {
                try
                {
                    return versionFile.getAttachedFASTAFiles(false);
                }
                catch(Exception E)
                {
                    MessageLogger.getInstance().logLine(E.Message,ErrorLevel.Warning,MessageType.Exception, E);
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup with only headers loaded, but exceptions from versionFile are not caught
        /// here and reach the caller.
        /// </summary>
        public Tuple<DigestOptions[], ManagedFASTAFile[]> getUsedFASTAWithoutProteinData()
        {
            if (versionFile != null)
            {
                return versionFile.getAttachedFASTAFiles(loadOnlyHeader:true);
            }
            return null;
        }

        /// <summary>
        /// Null when nothing is loaded; otherwise forwards loadOnlyHeader to versionFile unchanged.
        /// </summary>
        public ManagedGeneAnnotationFile[] getUsedGeneAnnotationFiles(bool loadOnlyHeader)
        {
            if (versionFile != null)
            {
                return versionFile.getAttachedGeneAnnotations(loadOnlyHeader);
            }
            return null;
        }
        /// <summary>
        /// return true if a fasta file is attached and contains protein inference information
        /// </summary>
        /// <returns></returns>
        public bool hasProteinInferenceInformation()
        {
            return versionFile != null ?
                versionFile.hasProteinInferenceInformation():
                false;
        }

        /// <summary>
        /// returns true if a gene annotation file is attached to the this file format
        /// </summary>
        /// <returns></returns>
        public bool hasGeneAnnotation()
        {
            return versionFile != null ? 
                versionFile.hasGeneAnnotation() : 
                false;
        }

        /// <summary>
        /// Copies the entries one by one into a new dictionary, so adding or removing keys in the
        /// result leaves the source unchanged.
        /// </summary>
        private Dictionary<string, string> copyDictionary(Dictionary<string, string> dic)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var entry in dic)
            {
                result[entry.Key] = entry.Value;
            }
            return result;
        }

        /// <summary>
        /// Returns a new copy on every call, so edits by the caller never reach the kit until
        /// passed to update; the copy cost repeats each time, which matters for members that call
        /// this several times. If the underlying source returns null, null is returned.
        /// </summary>
        public Dictionary<String,String> getMetaData()
        {
            Dictionary<String, String> metaData = new Dictionary<string, string>();
            if (versionFile != null)
            {
                metaData = versionFile.getMetaData();                
            }
            else
            {
                metaData = KitFileV1.getDictionary(filePath);
            }

            if (metaData != null)
            {
                // returning a copy of the actual data
                metaData = copyDictionary(metaData);
            }

            return metaData;
        }
        /// <summary>
        /// attach an icon to the kit file. only works with vkf V3 and higher. 
        /// </summary>
        /// <param name="ico"></param>
        public void setIcon(Image ico)
        {
            if (versionFile != null)
            {
                versionFile.setIconImage(ico);
            }
        }
        /// <summary>
        /// returns true if the object has extensive meta, e.g. the gene annotations
        /// </summary>
        /// <returns></returns>
        public bool HasExtensiveMeta()
        {
            return versionFile!=null? versionFile.hasExtensiveMeta():false;
        }

        public void setExtensiveMetaData(Dictionary<string,string> extensiveMeta)
        {
            if (versionFile!=null)
            {
                versionFile.setExtensiveMetaData(extensiveMeta);
            }
        }

        /// <summary>
        /// Returns an empty new dictionary rather than null when no kit or no extensive metadata
        /// exists, so callers can iterate it directly.
        /// </summary>
        public Dictionary<String, String> getExtensiveMetaData()
        {
            if (versionFile != null && versionFile.hasExtensiveMeta())
            {
                return versionFile.getExtensiveMeta();
            }
            return new Dictionary<String,string>();
        }

        /// <summary>
        /// Basic metadata is copied first and extensive metadata second, so on a shared key the
        /// extensive value wins; e.g. NAME in both yields the extensive NAME.
        /// </summary>
        public Dictionary<String,String> getAllCombinedMeta()
        {
            Dictionary<String, String> result = new Dictionary<string, string>();
            Dictionary<String, String> meta = getMetaData();
            Dictionary<String, String> extensiveMeta = getExtensiveMetaData();

            foreach (var entry in meta)
            {
                result[entry.Key] = entry.Value;
            }
            foreach (var entry in extensiveMeta)
            {
                result[entry.Key] = entry.Value;
            }
            return result;
        }

        /// <summary>
        /// set the gene annotation for this kit format. 
        /// NOTE: ONLY POSSIBLE IF THE KIT IS TARGETED TO COMPLY WITH XMTFWithFasta (= VKV3)
        /// </summary>
        /// <param name="annotations"></param>
        public void setGeneAnnotationData(ManagedGeneAnnotationFile[] annotations)
        {
            if (versionFile != null)
            {
                versionFile.setGeneAnnotationData(annotations);
            }
        }
        /// <summary>
        /// set the attacehd fasta files for that kit
        /// NOTE: ONLY POSSIBLE IF THE KIT IS TARGETED TO COMPLY WITH XMTFWithFasta (= VKV3)
        /// </summary>
        /// <param name="fastaFiles"></param>
        /// <param name="digestOptions"></param>
        public void setFastaData(ManagedFASTAFile[] fastaFiles, DigestOptions digestOptions)
        {
            DigestOptions[] digestOptionArray = new DigestOptions[fastaFiles.Length];
            for(int i = 0;i < fastaFiles.Length; i++)
            {
                digestOptionArray[i] = digestOptions;
            }
            setFastaData(fastaFiles, digestOptionArray);
        }

        /// <summary>
        /// Does nothing without a loaded kit; otherwise only a digestOptions array shorter than
        /// fastaFiles is rejected, and a longer one is passed on as is.
        /// </summary>
        public void setFastaData(ManagedFASTAFile[] fastaFiles, DigestOptions[] digestOptions)
        {
            if (versionFile != null)
            {
                if (fastaFiles.Length > digestOptions.Length)
                {
                    throw new ArgumentException("the two provided arrays must be of the same size");
                }
                versionFile.setFastaData(fastaFiles, digestOptions);
            }
        }


        /// <summary>
        /// Exports precursor-level rows using the fixed column map below; rows are gathered into a
        /// HashSet of their final text first, so identical output lines appear once and are written
        /// in the set's enumeration order, and progress events fire only during the write loop
        /// after all reading is done.
        /// </summary>
        public void exportPrecursors(string dest)
        {
            AReader reader = null;
            StreamWriter sw = null;
            Dictionary<EnumMTFKeys, string> info2protein = new Dictionary<EnumMTFKeys, string>();

            // Keys map to output column names; only header columns whose key appears here are
            // exported and renamed, and when an inference id column is found the built-in protein
            // columns are dropped in favour of FASTA metadata columns.
            info2protein[EnumMTFKeys.iRT] = "iRT";
            info2protein[EnumMTFKeys.TELVOTROProteinInferenceGroup] = "ProteinGroups";
            info2protein[EnumMTFKeys.UniprotProteinId] = "UniProtIds";
            info2protein[EnumMTFKeys.ProteinIds] = "FastaHeaders";
            info2protein[EnumMTFKeys.GeneNames] = "Genes";
            info2protein[EnumMTFKeys.FastaSpecies] = "Organisms";
            info2protein[EnumMTFKeys.Protein_Description] = "ProteinDescription";
            info2protein[EnumMTFKeys.TELVOTROInferenceId] = "TELVOTROInferenceId";
            info2protein[EnumMTFKeys.StrippedPeptide] = "StrippedPeptide";

            info2protein[EnumMTFKeys.ModifiedPeptide] = "ModifiedPeptide";
            info2protein[EnumMTFKeys.Workflow] = "Workflow";
            info2protein[EnumMTFKeys.LabeledPeptide] = "LabeledPeptide";
            info2protein[EnumMTFKeys.IntModifiedPeptide] = "IntModifiedPeptide";
            info2protein[EnumMTFKeys.IsProteotypic] = "IsProteotypic";
            info2protein[EnumMTFKeys.PrecursorMz] = "PrecursorMz";
            info2protein[EnumMTFKeys.PrecursorCharge] = "PrecursorCharge";
            
            try
            {
                var Item = getUsedFASTAFiles();
                // A null result (no kit or a logged failure) becomes an empty array, so the
                // has-FASTA check below is false and no metadata columns are added.
                ManagedFASTAFile[] ManagedFastas = Item != null ? Item.Item2 : new ManagedFASTAFile[0];
                
                Dictionary<String, ParsedHeader> dicProteinHeaders = new Dictionary<string, ParsedHeader>();
                reader = getKitReader(buffered: false);
                // The header is split on any whitespace, while data rows are split on tabs, so a
                // row is kept only if its tab cell count equals the header's whitespace cell
                // count.
                string headerFields = reader.ReadLine();
                string[] headerSplit = headerFields.Split();

                int idPickerIDColumn = -1;

                bool[] exportIndicationMask = prepareHeaderForExport(info2protein, headerSplit, ManagedFastas != null && ManagedFastas.Length != 0, out idPickerIDColumn);

                // Without an inference id column no lookup is possible, so no FASTA metadata
                // columns are added at all.
                HashSet<string> metaColumns = idPickerIDColumn < 0?new HashSet<String>(): getFASTAMetaColumns(ManagedFastas);

                sw = new StreamWriter(dest);
                sw.WriteLine(addFastaMetaHeader(filterCells(headerSplit,exportIndicationMask),metaColumns, info2protein));
                string line = "";
                Int32 exportedRows = 0;


                HashSet<string> lines = new HashSet<string>();


                while ((line = reader.ReadLine()) != null)
                {
                    string[] split = line.ContextSplit('\t');
                    // The id cell is looked up even when empty; getParsedHeader caches each id, so
                    // repeated ids cost one lookup.
                    ParsedHeader meta = idPickerIDColumn >= 0 ? 
                        getParsedHeader(split[idPickerIDColumn], ManagedFastas, dicProteinHeaders): null;
                    if (split.Length == exportIndicationMask.Length)
                    {
                        lines.Add(addFastaMetaData(
                            filterCells(split, exportIndicationMask)
                            , metaColumns, meta).ToString());
                    }
                }

                // Writing happens only after reading finishes, so the total passed with each event
                // is the final count of distinct lines.
                foreach(string current in lines)
                {
                    sw.WriteLine(current);
                    exportedRows++;
                    OnRowsExported(exportedRows, lines.Count);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (sw != null)
                    sw.Close();
                OnExportFinished();
            }
        }

        /// <summary>
        /// Streams the table row by row to dest. With exportColumnNames null every header cell that
        /// parses as an MTF key is kept under its original name; cells that parse as no key are
        /// always dropped, because the mask defaults to false.
        /// </summary>
        public void export(string dest, Dictionary<EnumMTFKeys, string> exportColumnNames = null)
        {          
            AReader reader = null;
            StreamWriter sw = null;

            try
            {
                TELVOTROStopWatch sw1 = new TELVOTROStopWatch();

                var Item = getUsedFASTAFiles();
                ManagedFASTAFile[] ManagedFastas = Item != null ? Item.Item2 : new ManagedFASTAFile[0];
                
                Dictionary<String, ParsedHeader> dicProteinHeaders = new Dictionary<string, ParsedHeader>();
                reader = getKitReader(buffered:false);
                string headerFields = reader.ReadLine();
                string[] headerSplit = headerFields.Split();

                int idPickerIDColumn = -1;

                bool[] exportIndicationMask = prepareHeaderForExport(exportColumnNames, headerSplit, ManagedFastas != null && ManagedFastas.Length != 0,out idPickerIDColumn);
                HashSet<string> metaColumns = idPickerIDColumn < 0? new HashSet<String>():getFASTAMetaColumns(ManagedFastas);

                sw = new StreamWriter(dest);
                sw.WriteLine(addFastaMetaHeader(filterCells(headerSplit, exportIndicationMask), metaColumns, exportColumnNames));

                string line = "";
                Int32 exportedRows = 0;

                int count = reader.getKnownLinesCount();
                // Progress every count/200 rows but at least every 10 rows; e.g. 10000 known lines
                // gives every 50 rows, and 1000 lines gives max(10, 5) = 10.
                int refreshRate = Math.Max(10, count / 200);
                while ((line = reader.ReadLine()) != null)
                {
                    string[] split = line.ContextSplit('\t');
                    // Empty id cells skip the FASTA lookup, so meta is null and the metadata cells
                    // are written empty.
                    string protIDs = idPickerIDColumn >= 0 && !string.IsNullOrEmpty(split[idPickerIDColumn])? 
                        split[idPickerIDColumn] : null;
                    ParsedHeader meta = protIDs != null? 
                        getParsedHeader(protIDs, ManagedFastas, dicProteinHeaders): null;
                    if (split.Length == exportIndicationMask.Length)
                    {
                        sw.WriteLine(addFastaMetaData(
                            filterCells(split,exportIndicationMask), metaColumns, meta));
                            exportedRows++;
                            // The writer is flushed together with each progress event, so the file
                            // on disk keeps pace with the reported count.
                            if (exportedRows % refreshRate == 0)
                            {
                                OnRowsExported(exportedRows, count);
                                sw.Flush();
                            }
                    }
                }
                // Records the elapsed time of the whole export under this label.
                sw1.Time("Exporting Library");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (sw != null)
                    sw.Close();
                OnExportFinished();
            }
        }

        /// <summary>
        /// Keeps the first row seen for each id string and drops later rows with the same id; the
        /// id is built by getEntryIDString from the given fields.
        /// </summary>
        public static List<Dictionary<EnumMTFKeys, object>> removeDuplicates(List<Dictionary<EnumMTFKeys, object>> data, EnumMTFKeys[] idFields)
        {
            Dictionary<string, Dictionary<EnumMTFKeys, object>> rep = new Dictionary<string, Dictionary<EnumMTFKeys, object>>();

            foreach (var item in data)
            {
                string id = getEntryIDString(item, idFields);
                if (!rep.ContainsKey(id))
                {
                    rep[id] = item;
                }
            }
            return rep.Values.ToList();
        }

        /// <summary>
        /// Concatenates the values of idFields in the given order with no separator; missing or
        /// null fields add nothing. E.g. fields [StrippedPeptide, PrecursorCharge] on
        /// {StrippedPeptide:"PEP", PrecursorCharge:2} give "PEP2".
        /// </summary>
        public static string getEntryIDString(Dictionary<EnumMTFKeys, object> entry, EnumMTFKeys[] idFields)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < idFields.Length; i ++)
            {
                object value = null;
                if (entry.TryGetValue(idFields[i], out value))
                {           
                    if (value != null)
                    {
                        sb.Append(value);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Bool array that indicates which cells should be exported.
        /// </summary>
        /// <param name="exportColumnNames"></param>
        /// <param name="header"></param>
        /// <param name="hasFASTAS"></param>
        /// <param name="idPickerIdColumn"></param>
        /// <returns></returns>
        private bool[] prepareHeaderForExport(Dictionary<EnumMTFKeys, string> exportColumnNames, string[] header,bool hasFASTAS, out int idPickerIdColumn)
        {
            bool[] exportIndicationMask = new bool[header.Length];
            idPickerIdColumn = -1;
            // The loop condition includes hasFASTAS, so without FASTA files idPickerIdColumn stays
            // -1; the first matching column wins.
            for (int i = 0; i < header.Length && hasFASTAS; i++)
            {
                EnumMTFKeys num;
                if (Enum.TryParse<EnumMTFKeys>(header[i],true, out num))
                {
                    if (num == EnumMTFKeys.TELVOTROInferenceId)
                    {
                        idPickerIdColumn = i;
                        break;
                    }
                }
            }

            // Protein columns that the FASTA metadata supplies; they are dropped from the table
            // when an id column exists and column names are given, so the data does not appear
            // twice.
            HashSet<EnumMTFKeys> defaultProteinDataPickerKeys = new HashSet<EnumMTFKeys>(new EnumMTFKeys[]
                    {EnumMTFKeys.TELVOTROProteinInferenceGroup, EnumMTFKeys.GeneNames, EnumMTFKeys.ProteinIds,
                        EnumMTFKeys.FastaSpecies, EnumMTFKeys.UniprotProteinId,
                        EnumMTFKeys.Protein_Description,
                        EnumMTFKeys.EntryName}
                    );

            for (int i = 0; i < header.Length; i++)
            {
                EnumMTFKeys num;
                if (Enum.TryParse<EnumMTFKeys>(header[i],true, out num))
                {
                    exportIndicationMask[i] = exportColumnNames == null || exportColumnNames.ContainsKey(num);
                    if (idPickerIdColumn >= 0 && exportColumnNames != null)
                    {
                        exportIndicationMask[i] = exportIndicationMask[i] && !defaultProteinDataPickerKeys.Contains(num);
                    }
                    if (exportIndicationMask[i] && exportColumnNames != null)
                    {
                        // Safe lookup: the mask can be true with names given only if ContainsKey
                        // succeeded above.
                        header[i] = exportColumnNames[num];

                    }
                }
            }

            return exportIndicationMask;
        }


        /// <summary>
        /// Memoizes FASTA metadata per id string in rep; a failed lookup is stored as an empty
        /// ParsedHeader, so misses are cached too and later rows with the same id skip
        /// gatherAllCombinedMeta.
        /// </summary>
        private ParsedHeader getParsedHeader(String idPickerID, ManagedFASTAFile[] fastas, Dictionary<String, ParsedHeader> rep)
        {
            ParsedHeader result = null;
            if (!rep.TryGetValue(idPickerID, out result))
            {
                    // gather meta data (on behalf of cached values)
                    result = ManagedFASTAFile.gatherAllCombinedMeta(idPickerID,
                       fastas, onlyPerfectMatch:true,collapseUnique:true);
                if (result == null)
                {
                    result = new ParsedHeader();
                }
                rep[idPickerID] = result;
            }
            // use cached values

            return result;
        }

        /// <summary>
        /// Appends a tab and one cell per metadata column; a missing header or keyword gives an
        /// empty cell. Header and rows enumerate the same HashSet instance, so the appended cells
        /// line up with addFastaMetaHeader's names.
        /// </summary>
        public StringBuilder addFastaMetaData(StringBuilder line, HashSet<string> metaColumns, ParsedHeader meta)
        {
            foreach (string key in metaColumns)
            {
                string value = "";
                if (meta == null || !meta.TryGetValue(key, out value))
                {
                    value = "";
                }
                line.Append('\t');
                line.Append(value.ToCSVCell());
            }

            return line;
        }

        /// <summary>
        /// Each FASTA keyword is translated to an MTF key when possible and renamed through
        /// exportColumnNames if present there; otherwise the raw keyword is written as the column
        /// name.
        /// </summary>
        public StringBuilder addFastaMetaHeader(StringBuilder header, HashSet<string> metaColumns, Dictionary<EnumMTFKeys, string> exportColumnNames)
        {
            foreach (string mandatoryHeaderField in metaColumns)
            {
                EnumMTFKeys? headerField = KeywordMightyEnumMap.TranslateToMightyEnum(mandatoryHeaderField);
                string headerFieldResolved = mandatoryHeaderField;
                if (headerField.HasValue)
                {
                    string tempHeader = "";
                    if (exportColumnNames != null && exportColumnNames.TryGetValue(headerField.Value, out tempHeader))
                    {
                        headerFieldResolved = tempHeader;
                    }
                }
                header.Append('\t');
                header.Append(headerFieldResolved);
            }
            return header;
        }

        /// <summary>
        /// Union of supported keywords across all FASTA files; null input gives an empty set.
        /// </summary>
        private static HashSet<string> getFASTAMetaColumns(ManagedFASTAFile[] fastas)
        {
            HashSet<String> metaKeywords = new HashSet<String>();
            if (fastas != null)
            {
                for (int i = 0; i < fastas.Length; i++)
                {
                    HashSet<String> supportedKeywords = fastas[i].getAllSupportedMetaKeywords();
                    metaKeywords.UnionWith(supportedKeywords);
                }
            }

            return metaKeywords;
        }

        private void OnRowsExported(int count,int total)
        {
            if (RowsExported != null)
            {
                RowsExported(this, new RowExportArguments(count, total));
            }
        }

        private void OnExportFinished()
        {
            if (FinishedExport != null)
            {
                FinishedExport(this, null);
            }
        }

        /// <summary>
        /// Joins only the cells flagged in keep with tabs, each formatted by ToCSVCell; keep must
        /// be at least as long as cells, which both callers ensure by comparing lengths first.
        /// </summary>
        private static StringBuilder filterCells(string[] cells, bool[] keep)
        {
            string sep = "";
            StringBuilder res = new StringBuilder();
            for (int i = 0; i < cells.Length; i++)
            {
                if (keep[i])
                {
                    res.Append(sep);
                    res.Append(cells[i].ToCSVCell());
                    sep = "\t";
                }
            }
            return res;
        }

        public Image getIcon()
        {
            if (versionFile != null)
            {
                return versionFile.getIconImage();
            }
            return null;
        }

        /// <summary>
        /// Returns false without touching disk when no path is known, for example after build
        /// without a destination.
        /// </summary>
        public bool save()
        {
            if (filePath == null)
            {
                return false;
            }
            return saveAs(filePath);
        }

        /// <summary>
        /// Like save, this returns false when no path is known; otherwise versionFile reports the
        /// result.
        /// </summary>
        public bool commitMetaChanges()
        {
            if (filePath == null)
            {
                return false;
            }
            return versionFile.commitMetaChanges();
        }

        /// <summary>
        /// filePath is replaced before the write, so it points to dest even when saving fails;
        /// failures are logged as warnings and give false.
        /// </summary>
        public bool saveAs(string dest)
        {
            bool success = false;
            filePath = dest;
            try
            {
                versionFile.saveAs(filePath);
                return true;
            }
            catch (Exception ex)
            {
                MessageLogger.getInstance().logLine(ex.Message,ErrorLevel.Warning,MessageType.Exception, ex);
            }
            return success;
        }

        #region QC methods

        /// <summary>
        /// Case-sensitive match against "PRM"; a missing METHODTYPE gives false.
        /// </summary>
        public bool isPRM()
        {
            if (getMetaData().ContainsKey(METHODTYPE) && getMetaData()[METHODTYPE].Equals("PRM"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both the QC peptide code and the QC GUI XML code must be present and non-empty.
        /// </summary>
        public bool hasQCInformation()
        {
            string QCGUIXMLCode = null;
            string QCPepCode = null;
            return (getMetaData().TryGetValue(QC_GUIXML_CODE, out QCGUIXMLCode) && !string.IsNullOrEmpty(QCGUIXMLCode)) &&
                (getMetaData().TryGetValue(QCPEPTIDES, out QCPepCode) && !String.IsNullOrEmpty(QCPepCode));
        }

        /// <summary>
        /// Requires a loaded kit.
        /// </summary>
        public void Flush()
        {
           versionFile.Flush();
        }

        public string getQcPeptideCode()
        {
            if (getMetaData().ContainsKey(QCPEPTIDES))
            {
                return getMetaData()[QCPEPTIDES];
            }
            return null;
        }

        /// <summary>
        /// Export is allowed when the running version is at least the one recorded under
        /// EXPORTVERSION; a missing or unparsable entry falls back to requiring V4_1 or later.
        /// </summary>
        public bool allowExport(SoftwareVersionType currentVersion)
        {

            try
            {
                if (getMetaData().ContainsKey(EXPORTVERSION))
                {
                    SoftwareVersionType val = (SoftwareVersionType)Enum.Parse(typeof(SoftwareVersionType), getMetaData()[EXPORTVERSION]);
                    return currentVersion >= val;
                }
            }
            catch { }
            return currentVersion >= SoftwareVersionType.V4_1;
        }

        /// <summary>
        /// Parses EXPORTVERSION by enum name and falls back to V4_1 when it is missing or
        /// unparsable, the same default allowExport uses.
        /// </summary>
        public SoftwareVersionType getExportVersion()
        {
            try
            {
                if (getMetaData().ContainsKey(EXPORTVERSION))
                {
                    return (SoftwareVersionType)Enum.Parse(typeof(SoftwareVersionType), getMetaData()[EXPORTVERSION]);
                }
            }
            catch { }
            return SoftwareVersionType.V4_1;
        }

        public string getQCBuilderXMLCode()
        {
            if (getMetaData().ContainsKey(QC_GUIXML_CODE))
            {
                return getMetaData()[QC_GUIXML_CODE];
            }
            return null;
        }


        public string getReportSerializationString()
        {
            if (getMetaData().ContainsKey(REPORTS))
            {
                return getMetaData()[REPORTS];
            }
            return null;
        }

        public bool containsVersion(string version)
        {
            return versionFile.containsVersion(version);
        }

        /// <summary>
        /// Re-reads the selected version after deleting, since the deleted one may have been
        /// selected; an unknown version returns false without calling delete.
        /// </summary>
        public bool deleteVersion(string version)
        {
            if (versionFile.containsVersion(version))
            {
                var val = versionFile.deleteVersion(version);
                defaultVersion = versionFile.getVersion();
                return val;
            }
            return false;
        }

        #endregion

        public string FilePath { get { return filePath; } }


        /// <summary>
        /// a static builder class to create a new kit file.
        /// </summary>
        /// <param name="transitions">the targeted transition which are the core of the kit</param>
        /// <param name="meta">meta data of the targeted kit file</param>
        /// <param name="destination">[optional] where to build the kit file to. if not set, the file is build in the memory
        /// but not saved to any file. use save or saveAs to create a file. </param>
        /// <param name="iconImage">[optional] an optional image Icon. will be ignored for all Versions lower than Version_3</param>
        /// <param name="idColumns">the columns that are used to match the kit to the applied chromatogram libraries</param>
        /// <returns></returns>
        public static KitFileManager build(List<Dictionary<EnumMTFKeys, object>> transitions, Dictionary<String, String> meta,
            string destination = null, Image iconImage = null, string[] idColumns = null, string[] fastaFilePaths = null)
        {
            KitFileManager creator = new KitFileManager();
            creator.filePath = destination;
            creator.synonymeHandler = TELVOTROKitFileColumnInfo.getInstance();
            List<string> dataField = creator.buildDataFromDictionary(transitions);

            creator.versionFile = new VersionableKitFile(dataField, meta,idColumns);

            creator.setIcon(iconImage);
            creator.defaultVersion = creator.versionFile.getVersion();
            if (destination != null)
            {
                creator.versionFile.saveAs(destination);
            }
            return creator;
        }

        /// <summary>
        /// export the kit file also as a qc definition file. if the kit contains no qc information, this method will
        /// do nothing
        /// </summary>
        /// <param name="dest"></param>
        public void exportQCDefinition(string dest)
        {
            if (hasQCInformation())
            {                                
                String QCPepCode = getQcPeptideCode();
                if (QCPepCode != null)
                {
                    QCPepCode = QCPepCode.Replace("\r", "");
                    QCPepCode = QCPepCode.Replace("\n", "");
                }
                StreamWriter sw = new StreamWriter(dest);
               
                sw.WriteLine(QCPepCode);
                String QCBCode = getQCBuilderXMLCode();
                if (QCBCode != null)
                {
                    QCBCode = QCBCode.Replace("\r", "");
                    QCBCode = QCBCode.Replace("\n", "");
                }
                sw.WriteLine(QCBCode);                
                sw.Close();
            }            
        }

        /// <summary>
        /// Item1 goes to QCPEPTIDES and Item2 to QC_GUIXML_CODE; update is called with null
        /// transitions, so only metadata changes are passed on.
        /// </summary>
        public void setQCDefinition(Tuple<String, string> qcDef)
        {
            Dictionary<String, String> meta = getMetaData();
            meta[KitFileManager.QCPEPTIDES] = qcDef.Item1;
            meta[KitFileManager.QC_GUIXML_CODE] = qcDef.Item2;
            
            update(null, meta, false);
        }

        /// <summary>
        /// The first line is the peptide code; all later lines are concatenated with no separator
        /// to rebuild the GUI XML code.
        /// </summary>
        public static Tuple<string, string> importQCDefinition(String source)
        {
            StreamReader sr = new StreamReader(source);
            string QCPepCode = sr.ReadLine();

            StringBuilder sb = new StringBuilder();
            string line = "";
            while ((line = sr.ReadLine()) != null)
            {
                sb.Append(line);
            }

            string QCGUICode = sb.ToString();
            sr.Close();
            return new Tuple<string, string>(QCPepCode, QCGUICode);                        
        }
        /// <summary>
        /// build a KIT File Writer that can append or insert new transitions with minimal memory usage.
        /// Allows to update single lines of the kit table without having to sore the whole kit table in 
        /// memory, in opposite to "update(args)".
        /// 
        /// !!! NOTE: This method will override the destination file without any prompt,so please make
        /// sure that there is no other usage of your destination file when calling this method!!!
        /// !!! after finished insertion, make sure, that you call the "commit()" function.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="idColumns"></param>
        /// <returns></returns>
        public static VersionableKitFileWriter getKitFileWriter(string destination, string[] idColumns = null)
        {
            List<string> emptyData = new List<string>();
            Dictionary<string, string> emptyMeta = new Dictionary<string, string>();
            VersionableKitFile emptyKit = new VersionableKitFile(emptyData, emptyMeta);
            return emptyKit.getKitFileWriter(destination, idColumns);
        }

        /// <summary>
        /// Opens the full kit and parses only its header line; the file must exist, since
        /// getKitReader needs getUniqueID.
        /// </summary>
        public static HashSet<EnumMTFKeys> getColumnKeysForKitFile(string kitFile)
        {
            KitFileManager kit = new KitFileManager(kitFile);
            return new HashSet<EnumMTFKeys>(buildColumnDictionary(kit.getKitReader().ReadLine()).Keys);
        }

        /// <summary>
        /// Maps each header cell that parses as an MTF key (case-sensitive here) to its column
        /// index; for a repeated key the last index wins, e.g. "PrecursorMz\tFoo\tPrecursorMz"
        /// gives {PrecursorMz: 2}.
        /// </summary>
        public static Dictionary<EnumMTFKeys, int> buildColumnDictionary(string header)
        {
            string[] headerS = header.Split('\t');
            Dictionary<EnumMTFKeys, int> result = new Dictionary<EnumMTFKeys, int>();
            for(int i = 0; i < headerS.Length; i++)
            {
                EnumMTFKeys num;
                if (Enum.TryParse<EnumMTFKeys>(headerS[i], out num))
                {
                    result[num] = i;
                }
            }
            return result;
        }

        #region meta information wrapper

        /// <summary>
        /// The metadata wrappers below read versionFile's dictionary directly and return a default
        /// when the key or kit is missing.
        /// </summary>
        public String getComment()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(COMMENT))
            {
                return versionFile.getMetaData()[COMMENT];
            }
            return "";
        }

        /// <summary>
        /// Falls back to the file name of filePath, which also applies to version 1 files where
        /// versionFile is null.
        /// </summary>
        public string getKitName()
        {
            if (versionFile!=null && versionFile.getMetaData().ContainsKey(NAME))
            {
                return versionFile.getMetaData()[NAME];
            }
            return (new FileInfo(filePath)).Name;
        }

        /// <summary>
        /// int.Parse throws if the stored lock peptide value is not an integer; a missing key gives
        /// 0.
        /// </summary>
        public int getLockPeptideCount()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(LOCKPEPTIDECOUNT))
            {
                return int.Parse(versionFile.getMetaData()[LOCKPEPTIDECOUNT]);
            }
            return 0;
        }

        public bool isIRTKit()
        {
            if (versionFile != null)
            {
                if (versionFile.getMetaData().ContainsKey(TYPE))
                {
                    return versionFile.getMetaData()[TYPE].Equals(AssayTypes.IRT.ToString());
                }
            }
            return false;
        }

        public bool isHRMKit()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(TYPE))
            {
                return versionFile.getMetaData()[TYPE].Equals(AssayTypes.HRM.ToString());
            }
            return false;
        }

        public bool isSpectronautLibrary()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(TYPE))
            {
                return versionFile.getMetaData()[TYPE].Equals(AssayTypes.SC.ToString());
            }
            return false;
        }

        /// <summary>
        /// Only a value that bool.TryParse accepts and that is true gives true; a missing or
        /// unparsable value gives false.
        /// </summary>
        public bool isRefinementKit()
        {
            bool val = false;
            if (versionFile != null && versionFile.getMetaData().ContainsKey(ISREFINEMENTKIT) 
                && bool.TryParse(versionFile.getMetaData()[ISREFINEMENTKIT], out val))
            {
                return val;
            }
            return false;
        }

        public string getRefinementBaseFilePath()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(REFINEMENTBASEFILE))
            {
                return versionFile.getMetaData()[REFINEMENTBASEFILE];
            }
            return null;
        }

        public string getRefinementBasePanelUniqueID()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(REFINEMENTBASEPANEL_UNIQUEID))
            {
                return versionFile.getMetaData()[REFINEMENTBASEPANEL_UNIQUEID];
            }
            // Default returned when the kit has no recorded base panel id.
            return "none|none";
        }

        /// <summary>
        /// True only when a factory version is recorded and that version still exists in the kit.
        /// </summary>
        public bool hasDefinedFactoryVersion()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(FACTORYVERSION))
            {
                string factVersion = versionFile.getMetaData()[FACTORYVERSION];
                return containsVersion(factVersion);
            }
            return false;
        }

        /// <summary>
        /// Also true when no factory version is recorded.
        /// </summary>
        public bool latestVersionIsNotFactoryVersion()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(FACTORYVERSION))
            {
                string factVersion = versionFile.getMetaData()[FACTORYVERSION];
                return !getLatestKitVersion().Equals(factVersion);
            }
            return true;
        }

        public string getFactoryVersionId()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(FACTORYVERSION))
            {
                return versionFile.getMetaData()[FACTORYVERSION];               
            }
            return null;
        }

        /// <summary>
        /// Walks the versions from latest down to index 1, deleting each one until the factory
        /// version is reached; e.g. [v1, v2, v3, v4] with factory v2 deletes v4 and v3 and returns
        /// true. The names are fetched once up front, so deleting does not shift the indices being
        /// walked, and index 0 is never deleted.
        /// </summary>
        public bool returnToFactoryVersion()
        {
            if (hasDefinedFactoryVersion())
            {
                string factVersion = getFactoryVersionId();
                String[] versions = getKitVersions();
                for(int i = versions.Length - 1; i > 0; i--)
                {
                    if (!versions[i].Equals(factVersion))
                    {
                        deleteVersion(versions[i]);
                    }
                    else
                    {
                        return true;
                    }
                }
                return versions[0].Equals(factVersion);
            }
            return false;            
        }

        /// <summary>
        /// Unknown when there is no kit, no TYPE entry, or TYPE is not an AssayTypes name.
        /// </summary>
        public AssayTypes getKitType()
        {
            AssayTypes type = AssayTypes.Unknown;
            if (versionFile != null && versionFile.getMetaData().ContainsKey(TYPE) 
                && Enum.TryParse<AssayTypes>(versionFile.getMetaData()[TYPE], out type))
            {
                return type;
            }
            return AssayTypes.Unknown;
        }

        /// <summary>
        /// Copies one version's lines and metadata into a new single-version kit at dest; nothing
        /// happens if the version is absent.
        /// </summary>
        public void SaveVersionAs(string version, String dest)
        {
            if (versionFile.containsVersion(version))
            {
                VersionableKitFile vkfSingle = versionFile.getVersion(version);
                AReader reader = vkfSingle.getDataReader();
                string line2 = "";
                List<string> data = new List<string>();
                while ((line2 = reader.ReadLine()) != null)
                {
                   data.Add(line2);
                }
                reader.Close();
                Dictionary<string, string> meta = vkfSingle.getMetaData();
                VersionableKitFile kitCopy = new VersionableKitFile(data, meta);
                kitCopy.saveAs(dest);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on "DEPRECATED".
        /// </summary>
        public bool isDeprecated()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(STATUS) && versionFile.getMetaData()[STATUS].Equals("DEPRECATED"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive match on "TRUE"; "true" gives false.
        /// </summary>
        public bool isReadonly()
        {
            if (versionFile != null && versionFile.getMetaData().ContainsKey(READONLY) && versionFile.getMetaData()[READONLY].Equals("TRUE"))
            {
                return true;
            }
            return false;
        }

        public String[] getKitVersions()
        {
            if (versionFile != null)
            {
                return versionFile.getAllVersionNames();
            }
            return null;
        }

        /// <summary>
        /// Takes the last name, using versionFile.Count as the length of the version name array.
        /// </summary>
        public String getLatestKitVersion()
        {
            if (versionFile != null)
            {
                return versionFile.getAllVersionNames()[versionFile.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// defaultVersion is the selection recorded at the last load or change, while
        /// getSelectedVersion asks versionFile now.
        /// </summary>
        public string getDefaultVersion()
        {
            if (versionFile != null)
            {
                return defaultVersion;
            }
            return null;
        }

        public string getSelectedVersion()
        {
            if (versionFile != null)
            {
                return versionFile.getVersion();
            }
            return null;
        }

        /// <summary>
        /// File name plus the selected version, e.g. lib.kit with version V2 gives "lib.kit|V2";
        /// throws if the file is not on disk.
        /// </summary>
        public string getUniqueID()
        {
            if (filePath != null && File.Exists(filePath))
            {
                return (new FileInfo(filePath)).Name + "|" + getSelectedVersion();
            }
            else
            {
                throw new Exception("File must be saved before a unique id can be requested");
            }
        }

        /// <summary>
        /// The new manager shares filePath and holds the chosen version, but its synonymeHandler
        /// and defaultVersion remain null, so getDefaultVersion on it returns null.
        /// </summary>
        public KitFileManager loadVersion(string version)
        {
            if (versionFile != null)
            {
                VersionableKitFile nextFile = versionFile.getVersion(version);
                if (nextFile != null)
                {
                    KitFileManager result = new KitFileManager();
                    result.versionFile = nextFile;
                    result.filePath = filePath;
                    return result;
                }
            }
            return null;
        }
        #endregion
    }
}
