/*
 * Reads, edits and writes a versioned kit file. It holds a tab-separated table and a key=value
 * meta dictionary at their active version, the command histories leading between versions, maps
 * from version name to history length, and icon, FASTA, gene annotation and compressed extra-meta
 * attachments. The nested FileHeader locates each block by offset and length, and the encrypted
 * blocks use a key and vector derived from SEED1 and SEED2. Opening a file reads header, version
 * maps and meta at once; the table and histories load lazily when their fields are null.
 * getVersion undoes or replays history on a copy; saveAs and commitMetaChanges rewrite the file
 * and rebind to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using CryptoStream_NS;
using ReaderInterface;
using TableVersioningFramework;
using TableVersioningFramework.TableCommands;
using KitFilePackageManagement.FileFormatVersions;
using ProteomicsTools.TransferObjects;
using System.IO.Compression;
using CachingFramework;
using EnvironmentVariables;
using Digestion;
using System.Text;

namespace KitFilePackageManagement.FileFormatVersions
{
    public class VersionableKitFile
    {
        /// <summary>
        /// Seeds of the key (SEED1) and vector (SEED2) of the encrypted blocks. A file can only be
        /// read with the pair it was written with, and subclasses change the pair by overriding
        /// SEED1 and SEED2.
        /// </summary>
        internal static readonly int _seed1 = -709099972;
        internal static readonly int _seed2 = 1908397704;
        /// <summary>
        /// Meta key under which the ID columns are stored, joined with '|'. readMetaData and
        /// getVersion split this entry back into idColumns.
        /// </summary>
        internal static String IDCOLUMNMETAKEY = "ID_COLUMNS";
        /// <summary>
        /// Returns true when the file starts with a header that FileHeader can parse. An unknown
        /// version name is passed on as VersionNotSupportedException; any other exception gives
        /// false. The stream is closed in every case by the finally block.
        /// </summary>
        public static bool isKit(String src)
        {
            Stream stream = File.Open(src, FileMode.Open, FileAccess.Read, FileShare.Read);            
            try
            {
                FileHeader header = new FileHeader(stream);
                return true;
            }
            catch (VersionNotSupportedException e)
            {
                throw e;
            }
            catch (Exception e)
            {

            }            
            finally { stream.Close(); }
            return false;
        }

        /// <summary>
        /// These start as empty lists, so an object built in memory never reads its histories from
        /// a file. The file constructor sets them to null, which makes the properties below load
        /// them on first use.
        /// </summary>
        private List<ATableCommand> _metaHistoryCommands = new List<ATableCommand>();
        private List<ATableCommand> _tableHistoryCommands = new List<ATableCommand>();
        private FileHeader header;
        /// <summary>
        /// Map each version name to the length of the meta or table history at that version. The
        /// code treats the key order as the order in which versions were added: getAllVersionNames,
        /// setThisToLatestVersion and deleteVersion take the last key as the newest.
        /// </summary>
        private Dictionary<String, int> versionInfoMeta;
        private Dictionary<String, int> versionInfoData;
        /// <summary>
        /// Columns that identify a table row for TableUpdater. They default to the transition and
        /// protein name keys and are replaced whenever meta with an ID_COLUMNS entry is read.
        /// </summary>
        private String[] idColumns = new String[] { ProteomicsTools.Data.TransitionMeasurement.EnumMTFKeys.TRANS_NAME.ToString(), ProteomicsTools.Data.TransitionMeasurement.EnumMTFKeys.PROTEIN_NAME.ToString() };
        /// <summary>
        /// Name of the version whose table and meta are held in _tableData and _metaData. The
        /// histories are undone or replayed relative to it.
        /// </summary>
        private String activeVersion = "";
        private TableUpdater _tableData;
        private Dictionary<string, string> _metaData = new Dictionary<string, string>();

        #region Reading attributes
        private Image iconImage;
        /// <summary>
        /// Attachment bytes set or copied in memory. When they are null, the getAttached...Bytes
        /// methods read the matching block from the bound file instead.
        /// </summary>
        private byte[] compressedFasta;
        private byte[] geneAnnotationData;
        private byte[] extensiveMeta;
        private String srcFilePath;

        /// <summary>
        /// Used for every encrypted read and write of this object, including the writer, so an
        /// override changes the key for the whole file.
        /// </summary>
        protected virtual int SEED1 { get { return _seed1; } }

        protected virtual int SEED2 { get { return _seed2; } }
        /// <summary>
        /// Lazily reads the table block of the bound file on first use. It stays null, and is
        /// retried on the next access, when there is no file.
        /// </summary>
        private TableUpdater tableData
        {
            get
            {
                if (this._tableData == null)
                {
                    this._tableData = this.readTableData();
                }
                return this._tableData;
            }
        }
        private Dictionary<String, String> metaData
        {
            get
            {
                if (this._metaData == null)
                {
                    this._metaData = this.readMetaData();
                }
                return this._metaData;
            }
        }
        /// <summary>
        /// Lazily reads the table history from the file while the field is null. The file
        /// constructor nulls it on purpose, so the history is only read when a version change,
        /// update or save needs it.
        /// </summary>
        private List<ATableCommand> tableHistoryCommands
        {
            get
            {
                if (this._tableHistoryCommands == null)
                {
                    this._tableHistoryCommands = this.readTableHistory();
                }
                return this._tableHistoryCommands;
            }
        }
        private List<ATableCommand> metaHistoryCommands
        {
            get
            {
                if (this._metaHistoryCommands == null)
                {
                    this._metaHistoryCommands = this.readMetaHistory();
                }
                return this._metaHistoryCommands;
            }
        }
        public VersionableKitFile(String src)
        {
            this.srcFilePath = src;

            // Only the header, both version maps, the active version, the meta and the icon are
            // read here. The table and the histories are read later from srcFilePath, so the file
            // must still exist when they are first used.
            Stream stream = File.Open(src, FileMode.Open, FileAccess.Read, FileShare.Read);
            this.header = new FileHeader(stream);
            this.versionInfoData = this.readVersionInfo(VersionableKitFile.getBlock(stream, header.VersioningInfoTable.Offset, header.VersioningInfoTable.Length));
            this.versionInfoMeta = this.readVersionInfo(VersionableKitFile.getBlock(stream, header.VersioningInfoMeta.Offset, header.VersioningInfoMeta.Length));

            // Files from VKV1 on store the active version name as a block of its own; it is read
            // as a string of the block's byte length.
            if ((int)this.header.Version >= (int)Versions.VKV1)
            { //only in this case the active version exists
                byte[] longBuffer = new byte[1024];
                this.activeVersion = CachingFramework.BinaryConverter.readString(CachingFramework.BinaryConverter.read(VersionableKitFile.getBlock(stream, header.ActiveVersion.Offset, header.ActiveVersion.Length), ref longBuffer, (int)this.header.ActiveVersion.Length), (int)this.header.ActiveVersion.Length);
            }

            // Meta is read before anything else needs idColumns, because readMetaData also
            // restores idColumns from the ID_COLUMNS entry, which the lazy table read then uses.
            this._metaData = this.readMetaData(VersionableKitFile.getBlock(stream, header.BasicMeta.Offset, header.BasicMeta.Length));
            // Nulling the histories replaces the empty lists from the field initialisers, so the
            // properties read the stored histories on first use.
            this._tableHistoryCommands = null;
            this._metaHistoryCommands = null;

            if (this.header.Version == Versions.VKV0)
            { //reading of the versioning infos is an old version (which does not provide information on the table version (only the meta file version)), thus the active version refers to the last version!
                String[] names = this.getAllVersionNames();
                this.activeVersion = names[names.Length - 1];
            }

            // The icon block exists only from VKV2 on, and an empty block means no icon.
            if ((int)this.header.Version >= (int)Versions.VKV2 && this.header.IconFile.Length > 0)
            {
                this.iconImage = this.readImage(VersionableKitFile.getBlock(stream, this.header.IconFile.Offset, this.header.IconFile.Length));
            }

            stream.Close();
        }

        /// <summary>
        /// Returns null when the bytes are not a readable image, so a damaged icon does not stop
        /// the file from opening.
        /// </summary>
        private Image readImage(MemoryStream memStream)
        {
            try
            {
                return Image.FromStream(memStream);
            }
            catch { }
            return null;
        }

        public Versions FileTypeVersion
        {
            get { return this.header.Version; }
        }



        /// <summary>
        /// Returns null when the object has no file or the file is gone. _metaData then stays null,
        /// and the next access tries again.
        /// </summary>
        private Dictionary<String, String> readMetaData()
        {
            if (this.srcFilePath != null && File.Exists(this.srcFilePath))
            {
                Stream stream = File.Open(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                Dictionary<String, String> data = this.readMetaData(VersionableKitFile.getBlock(stream, header.BasicMeta.Offset, header.BasicMeta.Length));
                stream.Close();
                return data;
            }
            return null;
        }

        private TableUpdater readTableData()
        {
            if (this.srcFilePath != null && File.Exists(this.srcFilePath))
            {
                Stream stream = File.Open(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                TableUpdater data = this.readDataTable(VersionableKitFile.getBlock(stream, header.Table.Offset, header.Table.Length));
                stream.Close();
                return data;
            }
            return null;
        }

        private List<ATableCommand> readTableHistory()
        {
            if (this.srcFilePath != null && File.Exists(this.srcFilePath))
            {
                Stream stream = File.Open(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                List<ATableCommand> data = this.readCommands(VersionableKitFile.getBlock(stream, header.TableHistory.Offset, header.TableHistory.Length));
                stream.Close();
                return data;
            }
            return null;
        }

        private List<ATableCommand> readMetaHistory()
        {
            if (this.srcFilePath != null && File.Exists(this.srcFilePath))
            {
                Stream stream = File.Open(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                List<ATableCommand> data = this.readCommands(VersionableKitFile.getBlock(stream, header.MetaHistory.Offset, header.MetaHistory.Length));
                stream.Close();
                return data;
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Used by getVersion, which fills every field itself.
        /// </summary>
        private VersionableKitFile()
        { }

        /// <summary>
        /// Builds a one-version kit in memory from tab-separated lines, such as those the DataTable
        /// constructor builds. Given idColumns replace the default key columns before the table is
        /// keyed.
        /// </summary>
        public VersionableKitFile(List<String> tableData, Dictionary<String, String> metaData, string[] idColumns = null)
        {
            this.idColumns = idColumns != null ? idColumns : this.idColumns;
            this.init(tableData, metaData);
        }

        /// <summary>
        /// Turns the DataTable into tab-separated lines, column names first and then one line per
        /// row. Each cell is escaped by ToCSVCell with the tab as separator, so a tab inside a
        /// value does not split it.
        /// </summary>
        public VersionableKitFile(DataTable data, Dictionary<String, String> metaData)
        {
            String line = "";
            String sep = "\t";
            List<String> lines = new List<string>();

            for (int i = 0; i < data.Columns.Count; i++)
            {
                line += (i > 0 ? sep : "") + data.Columns[i].ColumnName.ToCSVCell(sep);
            }
            lines.Add(line);
            for (int row = 0; row < data.Rows.Count; row++)
            {
                line = "";
                for (int i = 0; i < data.Rows[row].ItemArray.Length; i++)
                {
                    line += (i > 0 ? sep : "") + data.Rows[row].ItemArray[i].ToCSVCell(sep);
                }
                lines.Add(line);
            }
            this.init(lines, metaData);
        }

        /// <summary>
        /// Starts a fresh history with both lists empty and a single version whose two counts are
        /// 0. The given lines become that version's table, and null lines leave _tableData null.
        /// metaData is kept as the same dictionary, not copied.
        /// </summary>
        private void init(List<String> tableData, Dictionary<String, String> metaData)
        {
            if (tableData != null)
            {
                this._tableData = new TableUpdater(tableData, idColumns, '\t');
            }
            this._metaData = metaData;
            this.versionInfoData = new Dictionary<string, int>();
            this.versionInfoMeta = new Dictionary<string, int>();
            this._tableHistoryCommands = new List<ATableCommand>();
            this._metaHistoryCommands = new List<ATableCommand>();
            // The maps were just emptied, so the first time-stamp name is taken without a clash
            // check against older versions.
            String versionName = this.getNewVersionName();
            this.activeVersion = versionName;
            this.versionInfoMeta[versionName] = this.metaHistoryCommands.Count;
            this.versionInfoData[versionName] = this.tableHistoryCommands.Count;
        }

        /// <summary>
        /// Joins idColumns with '|', e.g. columns A and B give "A|B"; readMetaData and getVersion
        /// split the value back at '|'.
        /// </summary>
        private String getIDColumnMeta()
        {
            StringBuilder metaIDs = new StringBuilder();
            string idSep = "";
            for (int i = 0; i < this.idColumns.Length; i++)
            {
                metaIDs.Append(idSep);
                metaIDs.Append(this.idColumns[i]);
                idSep = "|";
            }
            return metaIDs.ToString();
        }
        /// <summary>
        /// Adds versionName as a new version on top of the newest one. The meta and the table are
        /// diffed against newMeta and newData by TableUpdater.update, and the resulting commands
        /// are appended to the histories. The new history lengths are recorded under versionName,
        /// which becomes active. Null newData adds no table commands.
        /// </summary>
        internal void update(List<String> newData, Dictionary<String, String> newMeta, String versionName, bool updateWithoutRemove, String[] newIdColums = null)
        {
            if (newIdColums != null)
            {
                this.idColumns = newIdColums;
            }
            // newMeta gets the ID column entry before the diff, so the key columns are stored with
            // the meta of every version.
            newMeta[IDCOLUMNMETAKEY] = this.getIDColumnMeta();
            // New commands only fit after those of the newest version, so an object sitting on an
            // older version is first moved to the newest one.
            this.setThisToLatestVersion();
            TableUpdater meta = new TableUpdater(this.metaData);
            List<ATableCommand> metaCommands = newMeta != null ? meta.update(newMeta) : new List<ATableCommand>();
            List<ATableCommand> tableCommands = newData != null ? this.tableData.update(newData, '\t', updateWithoutRemove, newIdColums) : new List<ATableCommand>();
            // The caller's dictionary itself becomes the held meta, so later changes to it by the
            // caller show here.
            this._metaData = newMeta;
            this.tableHistoryCommands.AddRange(tableCommands);
            this.metaHistoryCommands.AddRange(metaCommands);
            // Example: after the append, histories of 3 meta and 5 table commands record
            // versionName as 3 in versionInfoMeta and 5 in versionInfoData.
            this.versionInfoMeta[versionName] = this.metaHistoryCommands.Count;
            this.versionInfoData[versionName] = this.tableHistoryCommands.Count;
            this.activeVersion = versionName;
        }
        /// <summary>
        /// The version name defaults to a fresh time-stamp name; an existing name has its counts
        /// overwritten. Given newIdColums replace idColumns first, so the internal update always
        /// receives a non-null column set.
        /// </summary>
        public void update(List<String> newData, Dictionary<String, String> newMeta, bool updateWithoutRemove, String[] newIdColums = null, String versionName = null)
        {
            versionName = versionName == null ? this.getNewVersionName() : versionName;
            this.idColumns = newIdColums == null ? this.idColumns : newIdColums;
            this.update(newData, newMeta, versionName, updateWithoutRemove, this.idColumns);
        }

        /// <summary>
        /// Takes over the state that getVersion builds for version: its table, meta, active name
        /// and matched version maps. The history lists stay the same objects. Does nothing when
        /// version is already active.
        /// </summary>
        private void setThisToVersion(String version)
        {
            if (!this.activeVersion.Equals(version))
            {
                VersionableKitFile file = this.getVersion(version);
                this.activeVersion = file.activeVersion;
                this.header = file.header;
                this._metaData = file.metaData;
                this._metaHistoryCommands = file.metaHistoryCommands;
                this.srcFilePath = file.srcFilePath;
                this._tableData = file.tableData;
                this._tableHistoryCommands = file.tableHistoryCommands;
                this.versionInfoData = file.versionInfoData;
                this.versionInfoMeta = file.versionInfoMeta;
            }
        }
        /// <summary>
        /// The newest version is the last key of versionInfoData.
        /// </summary>
        private void setThisToLatestVersion()
        {
            String[] allVersions = this.getAllVersionNames();
            this.setThisToVersion(allVersions[allVersions.Length - 1]);
        }
        public bool deleteVersion(String version)
        {
            String[] allVersions = this.getAllVersionNames();

            // A kit always keeps at least one version; with only one left, false is returned and
            // nothing changes.
            if (allVersions.Length > 1)
            {
                // The held table belongs to the active version, so the object first moves to a
                // neighbour: the one before when the last version is deleted, otherwise the one
                // after.
                if (version.Equals(this.activeVersion))
                {
                    int index = this.getVersionIndex(version);
                    int indexNew = index == this.Count - 1 ? index - 1 : index + 1;
                    this.setThisToVersion(allVersions[indexNew]);
                }
                // Deleting the first version drops the commands up to the second version and
                // shifts every count down, so the second version becomes the base. Example: {v1:0,
                // v2:3, v3:5} loses table commands 0 to 2 and becomes {v2:0, v3:2}. v1 goes
                // negative here and is removed below.
                if (allVersions[0].Equals(version))
                {
                    int dataLen = this.versionInfoData[allVersions[1]];
                    int metaLen = this.versionInfoMeta[allVersions[1]];
                    foreach (String key in allVersions)
                    {
                        this.versionInfoMeta[key] -= metaLen;
                        this.versionInfoData[key] -= dataLen;
                    }
                    this.tableHistoryCommands.RemoveRange(0, dataLen);
                    this.metaHistoryCommands.RemoveRange(0, metaLen);
                }
                else if (allVersions[allVersions.Length - 1].Equals(version))
                {
                    // Deleting the last version cuts both histories back to the lengths of the
                    // version before it; with {v1:0, v2:3, v3:5}, deleting v3 keeps 3 table
                    // commands. A middle version only loses its name, since the versions around it
                    // still need its commands.
                    int dataLen = this.versionInfoData[allVersions[allVersions.Length - 2]];
                    int metaLen = this.versionInfoMeta[allVersions[allVersions.Length - 2]];
                    this._tableHistoryCommands = this.tableHistoryCommands.GetRange(0, dataLen);
                    this._metaHistoryCommands = this.metaHistoryCommands.GetRange(0, metaLen);
                }
                this.versionInfoData.Remove(version);
                this.versionInfoMeta.Remove(version);
                // copies without the freed slot, so that the next version is added last
                this.versionInfoData = new Dictionary<string, int>(this.versionInfoData);
                this.versionInfoMeta = new Dictionary<string, int>(this.versionInfoMeta);
                return true;
            }
            return false;
        }
        public bool containsVersion(String version)
        {
            return this.versionInfoData.ContainsKey(version);
        }
        /// <summary>
        /// Position of version in getAllVersionNames, or -1 when there is no such name.
        /// </summary>
        private int getVersionIndex(String version)
        {
            String[] versions = this.getAllVersionNames();
            int i = 0;
            for (i = 0; i < versions.Length && !versions[i].Equals(version); i++) ;
            if (i < 0 || i >= versions.Length)
            {
                return -1;
            }
            return i;
        }
        /// <summary>
        /// Counts the names in versionInfoData, so a version only in the meta map is not counted.
        /// </summary>
        public int Count { get { return this.getAllVersionNames().Length; } }

        public String getVersion()
        {
            return this.activeVersion;
        }
        /// <summary>
        /// Builds a new object positioned at version and leaves this object's table untouched. The
        /// held table is deep-copied, and the commands between the history lengths of the two
        /// versions are undone or replayed on the copy. Returns null for an unknown name or for a
        /// count beyond the loaded history.
        /// </summary>
        public VersionableKitFile getVersion(String version)
        {
            if (this.versionInfoData.ContainsKey(version) && this.versionInfoData[version] <= this.tableHistoryCommands.Count && this.versionInfoMeta[version] <= this.metaHistoryCommands.Count)
            {
                // This runs before the tableData property may read the table lazily, so that read
                // is keyed by the columns stored in the meta.
                this.idColumns = this.metaData.ContainsKey(IDCOLUMNMETAKEY) ? this.metaData[IDCOLUMNMETAKEY].Split('|') : this.idColumns;
                TableUpdater tData = this.tableData.getDeepCopy();
                TableUpdater mData = new TableUpdater(this.metaData);
                // Example: with table counts {v1:0, v2:3, v3:5}, going from active v3 to v1 takes
                // GetRange(0, 5) and undoes it, while going from v1 to v3 takes the same range and
                // executes it.
                int endVersion = this.versionInfoData[version];
                int startVersion = this.versionInfoData[this.activeVersion];
                List<ATableCommand> tHisotry = this.tableHistoryCommands.GetRange(Math.Min(startVersion, endVersion), Math.Abs(startVersion - endVersion));
                endVersion = this.versionInfoMeta[version];
                startVersion = this.versionInfoMeta[this.activeVersion];
                List<ATableCommand> mHisotry = this.metaHistoryCommands.GetRange(Math.Min(startVersion, endVersion), Math.Abs(startVersion - endVersion));                
                // The direction comes from how the two names compare as strings. A CompareTo of 1
                // undoes the range, -1 executes it, and equal names leave the copy as it is.
                if (this.activeVersion.CompareTo(version) == 1)
                {
                    tData.undo(tHisotry);
                    mData.undo(mHisotry);
                }
                else if (this.activeVersion.CompareTo(version) == -1)
                {
                    tData.execute(tHisotry);
                    mData.execute(mHisotry);
                }

                // The result shares this object's history lists, so changes to one object's
                // histories show in the other. Its version maps are new dictionaries made by
                // matchVersionInfoData.
                VersionableKitFile result = new VersionableKitFile();
                result.versionInfoData = this.versionInfoData;
                result.versionInfoMeta = this.versionInfoMeta;
                this.matchVersionInfoData(ref result.versionInfoData, ref result.versionInfoMeta);
                result._tableHistoryCommands = this.tableHistoryCommands;
                result._metaHistoryCommands = this.metaHistoryCommands;
                result.activeVersion = version;
                result.header = this.header;
                result._tableData = tData;
                result.iconImage = this.iconImage;
                // Attachments are resolved to bytes here, reading this object's file when they are
                // not in memory, so the result carries them itself.
                result.compressedFasta = this.getAttachedFASTABytes();
                result.geneAnnotationData = this.getAttachedGOBytes();
                result.extensiveMeta = this.getExtensiveMetaBytes();
                result._metaData = mData.getDataDictionary();
                // idColumns follow the ID_COLUMNS entry of the target version's meta and fall back
                // to this object's columns.
                result.idColumns = result.metaData.ContainsKey(IDCOLUMNMETAKEY) ? result.metaData[IDCOLUMNMETAKEY].Split('|') : this.idColumns;
                return result;
            }
            return null;
        }

        /// <summary>
        /// Replaces both referenced maps with new dictionaries that keep only the names present in
        /// both, each in its own map's order. The dictionaries passed in are not changed.
        /// </summary>
        private void matchVersionInfoData(ref Dictionary<string, int> dataInfo, ref Dictionary<string, int> metaInfo)
        {
            Dictionary<String, int> versionInfoDataNew = new Dictionary<string, int>();
            Dictionary<String, int> versionInfoMetaNew = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> info in dataInfo)
            {
                if (metaInfo.ContainsKey(info.Key))
                {
                    versionInfoDataNew[info.Key] = info.Value;
                }
            }
            foreach (KeyValuePair<string, int> info in metaInfo)
            {
                if (versionInfoDataNew.ContainsKey(info.Key))
                {
                    versionInfoMetaNew[info.Key] = info.Value;
                }
            }
            dataInfo = versionInfoDataNew;
            metaInfo = versionInfoMetaNew;
        }
        /// <summary>
        /// Keeps the versions whose history length is at most that of version, e.g. {v1:0, v2:3,
        /// v3:5} and v2 give {v1:0, v2:3}. An unknown name makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        protected static Dictionary<String, int> revertVersionInfo(String version, Dictionary<String, int> dic)
        {
            int end = dic[version];
            Dictionary<String, int> tmp = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> pair in dic)
            {
                if (pair.Value <= end)
                {
                    tmp[pair.Key] = pair.Value;
                }
            }
            return tmp;
        }
        /// <summary>
        /// Starts from a time-stamp name from EnvironmentVariables.Util. While versionInfoMeta
        /// already holds the name, the stamp for one second after the current time is tried, until
        /// a free name comes up. A null map accepts the first name.
        /// </summary>
        public String getNewVersionName()
        {
            String name = EnvironmentVariables.Util.getTimeStampString();
            while (this.versionInfoMeta != null && this.versionInfoMeta.ContainsKey(name))
            {
                name = EnvironmentVariables.Util.getTimeStampString(DateTime.Now.AddSeconds(1));
            }
            return name;
        }

        #region internal structure reading
        /// <summary>
        /// Each decrypted line has the form "name=count", and lines are added in file order, which
        /// becomes the version order. A repeated name makes Add throw, and a count that is not a
        /// number makes int.Parse throw.
        /// </summary>
        private Dictionary<String, int> readVersionInfo(MemoryStream stream)
        {
            CryptoReader reader = new CryptoReader(getKey(SEED1), getVector(SEED2), stream);
            Dictionary<String, int> hashVersions = new Dictionary<String, int>();
            String line = "";
            while ((line = reader.ReadLine()) != null)
            {
                String[] pair = line.Split('=');
                hashVersions.Add(pair[0], int.Parse(pair[1]));
            }
            reader.Close();
            return hashVersions;
        }

        /// <summary>
        /// Splits each line at its first '=' into key and value and unescapes the value with
        /// parseCSVCell, the counterpart of ToCSVCell('=') in writeDictionary. Lines without '=',
        /// or starting with it, are skipped; a repeated key keeps its last value.
        /// </summary>
        private Dictionary<String, String> readMetaData(MemoryStream stream)
        {
            CryptoReader reader = new CryptoReader(getKey(SEED1), getVector(SEED2), stream);
            Dictionary<String, String> data = new Dictionary<string, string>();
            String line = "";
            while ((line = reader.ReadLine()) != null)
            {
                int lastSep = line.IndexOf('=');
                if (lastSep > 0)
                {
                    string key = line.Substring(0, lastSep);
                    string val = line.Substring(lastSep + 1, line.Length - (lastSep + 1));
                    val = val.parseCSVCell();
                    data[key] = val;
                }
            }
            // Reading meta also resets idColumns, which later table reads and diffs use.
            if (data != null && data.ContainsKey(IDCOLUMNMETAKEY))
            {
                this.idColumns = data[IDCOLUMNMETAKEY].Split('|');
            }
            reader.Close();
            return data;
        }
        /// <summary>
        /// Each decrypted line is one serialized ATableCommand, kept in history order.
        /// </summary>
        private List<ATableCommand> readCommands(MemoryStream stream)
        {
            CryptoReader reader = new CryptoReader(getKey(SEED1), getVector(SEED2), stream);
            List<ATableCommand> list = new List<ATableCommand>();
            String line = "";
            while ((line = reader.ReadLine()) != null)
            {
                list.Add(ATableCommand.Parse(line));
            }
            reader.Close();
            return list;
        }

        #region write versioning data to stream
        /// <summary>
        /// Drops the held table and meta, so the lazy properties read them again from the bound
        /// file. On an object without a file they then stay null. The histories, version maps and
        /// active name are kept.
        /// </summary>
        public void Flush()
        {
            this._tableData = null;
            this._metaData = null;
        }
        public Dictionary<string, string> getMetaData()
        {
            return this.metaData;
        }

        public void setIconImage(Image img)
        {
            this.iconImage = img;
        }
        public void setFastaData(ManagedFASTAFile[] managedFasta, DigestOptions[] digestOptions)
        {                        
            this.compressedFasta = VersionableKitFile.ManagedFastaToByte(managedFasta, digestOptions);
        }        

        /// <summary>
        /// Layout: an int count of digest options followed by each option's bytes, then an int
        /// count of FASTA files, each written as a long byte length followed by the saved file.
        /// getAttachedFASTAFiles reads this layout back.
        /// </summary>
        public static byte[] ManagedFastaToByte(ManagedFASTAFile[] managedFasta, DigestOptions[] digestOptions)
        {
            MemoryStream stream = new MemoryStream();
            stream.write(digestOptions.Length.toByte());
            for (int i = 0; i < digestOptions.Length; i++)
            {
                stream.write(digestOptions[i].ToByte());
            }
            stream.write(managedFasta.Length.toByte());
            for (int i = 0; i < managedFasta.Length; i++)
            {
                
                MemoryStream fastaS = new MemoryStream();
                managedFasta[i].saveAs(fastaS);
                long len = fastaS.Length;
                stream.write(len.toByte());
                fastaS.Position = 0;
                fastaS.CopyTo(stream);
                fastaS.Close();
            }
            byte[] result = stream.ToArray();            
            stream.Close();
            return result;
        }

        /// <summary>
        /// Null or empty input keeps the earlier annotation data.
        /// </summary>
        public void setGeneAnnotationData(ManagedGeneAnnotationFile[] annotations)
        {
            if (annotations != null && annotations.Length > 0)
            {
                this.geneAnnotationData = VersionableKitFile.ManagedGeneAnnotationsToByte(annotations);
            }
        }
        /// <summary>
        /// Stores the dictionary serialized by objectToByte and gzip-compressed; null input keeps
        /// the earlier data. The gzip stream leaves gzipMem open and is closed before ToArray, so
        /// the copied bytes include everything it wrote.
        /// </summary>
        public void setExtensiveMetaData(Dictionary<String, String> extensiveMetaDic)
        {
            if (extensiveMetaDic != null)
            {
                using (MemoryStream gzipMem = new MemoryStream())
                {
                    using (GZipStream compressionStream = new GZipStream(gzipMem, CompressionMode.Compress, true))
                    {
                        compressionStream.write(extensiveMetaDic.objectToByte());
                        compressionStream.Close();
                    }
                    this.extensiveMeta = gzipMem.ToArray();
                }
            }
        }



        /// <summary>
        /// Layout: an int count, then each annotation's byte length as an int, then all annotation
        /// bytes back to back. Having every length up front lets getAttachedGeneAnnotations place
        /// the stream at any annotation without reading the ones before it.
        /// </summary>
        public static byte[] ManagedGeneAnnotationsToByte(ManagedGeneAnnotationFile[] annotations)
        {
            MemoryStream stream = new MemoryStream();
            stream.write(annotations.Length.toByte());
            byte[][] bData = new byte[annotations.Length][];
            for (int i = 0; i < annotations.Length; i++)
            {
                MemoryStream annotationMem = new MemoryStream();
                annotations[i].saveToStream(annotationMem);
                bData[i] = annotationMem.ToArray();
                annotationMem.Close();
                stream.write(bData[i].Length.toByte());
            }
            for (int i = 0; i < bData.Length; i++)
            {
                stream.Write(bData[i], 0, bData[i].Length);
            }
            byte[] result = stream.ToArray();
            stream.Close();
            return result;
        }

        public Image getIconImage() { return this.iconImage; }


        /// <summary>
        /// Buffered, or without a bound file, the whole table is loaded into _tableData and read
        /// from memory, and it stays held afterwards. Unbuffered, KitFileReader reads the table
        /// block straight from the file and _tableData is left as it is.
        /// </summary>
        public ReaderInterface.AReader getDataReader(bool buffered = true)
        {
            if (buffered || this.srcFilePath == null)
            {
                if (this._tableData == null)
                {
                    Stream stream = File.Open(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    MemoryStream block = VersionableKitFile.getBlock(stream, header.Table.Offset, header.Table.Length);
                    stream.Close();
                    this._tableData = this.readDataTable(block);
                }
                return this._tableData.getTableReader();
            }
            else
            {
                return new KitFileReader(this.srcFilePath, this.header.Version, this.header.Table.Offset, this.header.Table.Length);
            }
        }
        /// <summary>
        /// Turns a stored table block into a TableUpdater keyed by idColumns, splitting lines at
        /// tabs. idColumns must already hold the file's columns, which reading the meta first
        /// ensures.
        /// </summary>
        private TableUpdater readDataTable(MemoryStream block)
        {
            List<String> data = new List<string>();
            AReader reader = null;
            String line;
            // From VKV3 on, the block is decrypted whole into memory and then read as zipped
            // lines.
            if (this.header.Version >= Versions.VKV3)
            {
                MemoryStream decrypted = new MemoryStream((int)block.Length);
                Stream cryptoReader = CryptoReader.getReadingCryptoStream(getKey(SEED1),getVector(SEED2),block);
                cryptoReader.CopyTo(decrypted);
                cryptoReader.Close();
                decrypted.Position = 0;
                reader = new ZipReader(decrypted);
            }
            else
            {
                // Before VKV3, the block is decrypted line by line, and closing the reader also
                // closes the block.
                reader = new CryptoReader(getKey(SEED1), getVector(SEED2), block);
                (reader as CryptoReader).CloseSourceStreamOnClosing = true;
            }
            while ((line = reader.ReadLine()) != null)
            {
                data.Add(line);
            }
            TableUpdater tableData = new TableUpdater(data, idColumns, '\t');
            reader.Close();
            return tableData;
        }

        /// <summary>
        /// True when the FASTA bytes are held in memory or the bound file has a non-empty FASTA
        /// block.
        /// </summary>
        public bool hasProteinInferenceInformation()
        {
            return this.compressedFasta != null || (this.header != null && this.header.FASTAFile != null && this.header.FASTAFile.Length > 0);
        }
        public bool hasGeneAnnotation()
        {
            return this.geneAnnotationData != null || (this.header != null && this.header.GeneAnnotation != null && this.header.GeneAnnotation.Length > 0);
        }

        public bool hasExtensiveMeta()
        {
            return this.extensiveMeta != null || (this.header != null && this.header.ExtensiveMeta != null && this.header.ExtensiveMeta.Length > 0);
        }
        /// <summary>
        /// Reverses setExtensiveMetaData by gunzipping the bytes and deserializing a string
        /// dictionary. Returns null when there is no such data or the object read is of another
        /// type.
        /// </summary>
        public Dictionary<string, string> getExtensiveMeta()
        {
            Dictionary<String, String> result = null;

            if (hasExtensiveMeta())
            {
                byte[] compressedExtensiveMeta = this.getExtensiveMetaBytes();
                if (compressedExtensiveMeta != null)
                {
                    GZipStream unzippedMem = new GZipStream(new MemoryStream(compressedExtensiveMeta), CompressionMode.Decompress, false);
                    result = unzippedMem.readObject(typeof(Dictionary<string, string>)) as Dictionary<String, String>;
                    unzippedMem.Close();
                }
            }            
            return result;
        }

        /// <summary>
        /// Reads the count and the length table written by ManagedGeneAnnotationsToByte, then loads
        /// each annotation from its own start. Returns null when the kit has no annotation.
        /// </summary>
        public ManagedGeneAnnotationFile[] getAttachedGeneAnnotations(bool loadOnlyHeader = false)
        {
            if (hasGeneAnnotation())
            {
                Stream fastaStream = new MemoryStream(this.getAttachedGOBytes());
                int annotations = fastaStream.readInt();
                int[] lenghtPointers = new int[annotations];
                for (int i = 0; i < annotations; i++)
                {
                    lenghtPointers[i] = fastaStream.readInt();
                }
                long startDataPointer = fastaStream.Position;
                long dataOffset = 0;
                ManagedGeneAnnotationFile[] anno = new ManagedGeneAnnotationFile[annotations];
                for (int i = 0; i < annotations; i++)
                {
                    if (i > 0)
                    {
                        // Each start is the data start plus the lengths of all annotations before
                        // it; lengths 100 and 50 put the second one 100 bytes in. Setting the
                        // position explicitly lets loadFromStream read only a header
                        // (loadOnlyHeader) without shifting the next annotation.
                        fastaStream.Position = startDataPointer + (dataOffset += lenghtPointers[i - 1]);
                    }
                    anno[i] = ManagedGeneAnnotationFile.loadFromStream(fastaStream, loadOnlyHeader);
                }
                fastaStream.Close();
                return anno;
            }else
            {
                return null;
            }
        }
        /// <summary>
        /// Bytes held in memory win. Otherwise the FASTA block is read from the bound file on every
        /// call, and null is returned when neither exists.
        /// </summary>
        private byte[] getAttachedFASTABytes()
        {
            if (this.compressedFasta != null)
            {
                return this.compressedFasta;
            }else if (this.header != null && this.header.FASTAFile.Length > 0)
            {
                Stream stream = new FileStream(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                MemoryStream block = VersionableKitFile.getBlock(stream, header.FASTAFile.Offset, header.FASTAFile.Length);
                stream.Close();
                byte[] result = block.ToArray();
                block.Close();
                return result;
            }
            else
            {
                return null;
            }
        }
        private byte[] getAttachedGOBytes()
        {
            if (this.geneAnnotationData != null)
            {
                return this.geneAnnotationData;
            }
            else if (this.header != null && this.header.GeneAnnotation.Length > 0)
            {
                Stream stream = new FileStream(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                MemoryStream block = VersionableKitFile.getBlock(stream, header.GeneAnnotation.Offset, header.GeneAnnotation.Length);
                stream.Close();
                byte[] result = block.ToArray();
                block.Close();
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Like the FASTA and gene annotation lookups, but it also tolerates a header without an
        /// ExtensiveMeta block.
        /// </summary>
        private byte[] getExtensiveMetaBytes()
        {
            if (this.extensiveMeta != null)
            {
                return this.extensiveMeta;
            }
            else if (this.header != null && this.header.ExtensiveMeta != null && this.header.ExtensiveMeta.Length > 0)
            {
                Stream stream = new FileStream(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                MemoryStream block = VersionableKitFile.getBlock(stream, header.ExtensiveMeta.Offset, header.ExtensiveMeta.Length);
                stream.Close();
                byte[] result = block.ToArray();
                block.Close();
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the digest options and FASTA files stored by ManagedFastaToByte, or null when
        /// the kit has none.
        /// </summary>
        public Tuple<DigestOptions[],ManagedFASTAFile[]> getAttachedFASTAFiles(bool loadOnlyHeader=false)
        {
            if (this.hasProteinInferenceInformation())
            {
                DigestOptions[] optionsUsed = null;
                MemoryStream mem = new MemoryStream(this.getAttachedFASTABytes()); //the fasta file of the kit
                // The first int counts the digest options; a count of 0 returns null even if FASTA
                // files follow.
                int numOfFastas = mem.readInt();
                if (numOfFastas > 0)
                {
                    // Options are parsed only from VKV5 on; for older files optionsUsed stays
                    // null.
                    if (this.header.Version >= Versions.VKV5)
                    {
                        optionsUsed = new DigestOptions[numOfFastas];
                        for (int i = 0; i < optionsUsed.Length; i++)
                        {
                            optionsUsed[i] = DigestOptions.Parse(mem);
                        }                        
                    }
                    // The second int counts the FASTA files, each stored as a long length followed
                    // by its bytes.
                    numOfFastas = mem.readInt();
                    ManagedFASTAFile[] result = new ManagedFASTAFile[numOfFastas];

                    for (int i = 0; i < numOfFastas; i++)
                    {
                        byte[] fileCont = new byte[mem.readLong()];
                        mem.Read(fileCont, 0, fileCont.Length);
                        MemoryStream memStr = new MemoryStream(fileCont);
                        memStr.Position = 0;
                        result[i] = ManagedFASTAFile.loadFromStream(memStr, loadOnlyHeader);                        
                    }
                    // A single FASTA with several options is repeated once per option, so both
                    // arrays line up by index.
                    if (result.Length == 1 && optionsUsed != null && optionsUsed.Length>1)
                    {
                        ManagedFASTAFile[] resultFix = new ManagedFASTAFile[optionsUsed.Length];
                        for (int i = 0; i < resultFix.Length; i++)
                        {
                            resultFix[i] = result[0];
                        }
                        result = resultFix;
                    }
                    return new Tuple<DigestOptions[], ManagedFASTAFile[]>(optionsUsed, result);
                }                
            }
            return null;
        }


        /// <summary>
        /// These return the live lists and maps, not copies, so a caller or writer that changes
        /// them changes this object.
        /// </summary>
        internal List<ATableCommand> getFullMetaHistory()
        {
            return this.metaHistoryCommands;
        }
        internal List<ATableCommand> getFullDataHistory()
        {
            return this.tableHistoryCommands  ;
        }
        internal Dictionary<String, int> getMetaVersionSteps()
        {
            return this.versionInfoMeta;
        }
        internal Dictionary<String, int> getTableVersionSteps()
        {
            return this.versionInfoData;
        }
        /// <summary>
        /// Names follow the key order of versionInfoData, which the code treats as the order of
        /// adding; the last one counts as the newest.
        /// </summary>
        internal String[] getAllVersionNames()
        {
            List<String> names = new List<string>();
            foreach (string key in this.versionInfoData.Keys)
            {
                names.Add(key);
            }
            return names.ToArray();
        }
        #endregion

        #region writing versioning file
        /// <summary>
        /// Rewrites the bound file through saveAs; an object built in memory has no path and is not
        /// saved.
        /// </summary>
        public void save()
        {
            if (this.srcFilePath != null)
            {
                this.saveAs(this.srcFilePath);
            }
        }
        /// <summary>
        /// Prepares a writer for dest that writes to dest + "tmp", carrying this object's
        /// histories, version maps, FASTA and annotation bytes, icon, active version and seeds. The
        /// caller then writes the table rows and closes the writer, which also closes the stream.
        /// Given idColumns replace the current ones and go into the meta.
        /// </summary>
        public VersionableKitFileWriter getKitFileWriter(String dest, String[] idColumns)
        {
            Stream desinationStream = File.Open(dest + "tmp", FileMode.Create, FileAccess.Write, FileShare.None);
            if (idColumns!=null)
            {
                this.idColumns = idColumns;
            }
            this.metaData[IDCOLUMNMETAKEY] = this.getIDColumnMeta();
            VersionableKitFileWriter vWriter = new VersionableKitFileWriter(desinationStream, dest, this.tableHistoryCommands,
                this.metaHistoryCommands,
                this.versionInfoData,
                this.versionInfoMeta,
                this.getAttachedFASTABytes(),
                this.getAttachedGOBytes(),
                this.iconImage,
                this.activeVersion,
                this.SEED1,
                this.SEED2);
            vWriter.SetMeta(this.metaData);
            vWriter.CloseChildStream = true;
            return vWriter;
        }
        /// <summary>
        /// Writes the current meta data back to the kit file, keeping the stored table, the histories and all attachments.
        /// </summary>
        /// <returns>Success or failure</returns>
        public bool commitMetaChanges()
        {
            try
            {
                // Attachments and the stored table block are read from the current file before it
                // is rewritten, because the object may only point at those blocks.
                byte[] fasta = this.getAttachedFASTABytes();
                byte[] goData = this.getAttachedGOBytes();
                byte[] extensiveMetaBytes = this.getExtensiveMetaBytes();
                Stream stream = new FileStream(this.srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The table is copied as its raw stored bytes, so it goes back unchanged, neither
                // decoded nor re-encoded.
                byte[] dat = VersionableKitFile.getBlock(stream, header.Table.Offset, header.Table.Length).ToArray();
                stream.Close();

                //now write again the whole file:
                this.metaData[IDCOLUMNMETAKEY] = this.getIDColumnMeta();
                stream = File.Open(this.srcFilePath + "tmp", FileMode.Create, FileAccess.Write, FileShare.None);
                VersionableKitFileWriter writer = new VersionableKitFileWriter(stream,
                    this.srcFilePath,
                    this.tableHistoryCommands,
                    this.metaHistoryCommands,
                    this.versionInfoData,
                    this.versionInfoMeta,
                    fasta,
                    goData,
                    this.iconImage,
                    this.activeVersion,
                    this.SEED1,
                    this.SEED2);
                writer.SetMeta(this.metaData);
                writer.SetGeneAnnotationBlock(goData);
                writer.SetFastaBock(fasta);
                writer.SetExtensiveMetaBlock(extensiveMetaBytes);
                writer.CloseChildStream = true;
                // The raw block goes straight onto the stream instead of through WriteLine, since
                // the table's contents do not change here.
                stream.Write(dat, 0, dat.Length);
                writer.Close();
                // Rereads the header of the written file, so later lazy reads use its block
                // offsets.
                this.bindToFile(this.srcFilePath);


            }
            catch { return false; }
            return true;
        }
        public void saveAs(string destination)
        {
            // Records whether the table was held before, since reading it for the copy below may
            // load it.
            bool reload = this._tableData == null;
            this.metaData[IDCOLUMNMETAKEY] = this.getIDColumnMeta();
            // Attachments are fetched before writing, as they may come from the blocks of the
            // current file.
            byte[] extensiveMetaBytes = this.getExtensiveMetaBytes();
            byte[] attachedFasta = this.getAttachedFASTABytes();
            byte[] geneAnnotationBytes = this.getAttachedGOBytes();
            VersionableKitFileWriter writer = new VersionableKitFileWriter(File.Open(destination + "tmp", FileMode.Create, FileAccess.Write, FileShare.None),
                destination,
                this.tableHistoryCommands,
                this.metaHistoryCommands,
                this.versionInfoData,
                this.versionInfoMeta,
                attachedFasta,
                geneAnnotationBytes,
                this.iconImage,
                this.activeVersion,
                this.SEED1,
                this.SEED2);
            writer.SetMeta(this.metaData);
            writer.SetExtensiveMetaBlock(extensiveMetaBytes);

            writer.CloseChildStream = true;
            String line = "";      
            // The table is read from memory when there is no header, when the table is already
            // held, or when the file predates VKV3. Otherwise it is streamed from the file with
            // KitFileReader.
            bool loadCompleteTableInRAM = this.header == null || this._tableData != null  || this.header.Version < Versions.VKV3;
            AReader reader = this.getDataReader(loadCompleteTableInRAM);
            while ((line = reader.ReadLine()) != null)
            {
                writer.WriteLine(line);
                writer.Flush(); //is required for VersionableKitFileWriter, which expects that all the rows are flushed and that no buffering is happening!
            }
            reader.Close();
            writer.Close();

            // Binds to the new file, then drops a table that was loaded only for the copy, so
            // later reads come from the new file.
            this.bindToFile(destination);
            if (reload)
            {
                this._tableData = null;
            }
        }

        /// <summary>
        /// Reads the header of the file just written, so that later lazy reads find its blocks.
        /// </summary>
        private void bindToFile(string path)
        {
            this.srcFilePath = path;
            Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            this.header = new FileHeader(stream);
            stream.Close();
        }

        /// <summary>
        /// Encrypts one "key=value" line per entry, with the value escaped by ToCSVCell('='), and
        /// skips null values. readMetaData and readVersionInfo read these lines back.
        /// </summary>
        internal static byte[] writeDictionary<K, V>(Dictionary<K, V> info, int SEED1, int SEED2)
        {
            MemoryStream stream = new MemoryStream();
            CryptoWriter writer = new CryptoWriter(getKey(SEED1), getVector(SEED2), stream);            
            foreach (KeyValuePair<K, V> pair in info)
            {
                if (pair.Value != null)
                {                    
                    writer.WriteLine(pair.Key + "=" + pair.Value.ToCSVCell('='));
                    writer.Flush();
                }
            }
            writer.FlushFinal();
            
            writer.Close();
            return stream.ToArray();
        }
        /// <summary>
        /// One serialized command per encrypted line, read back in order by readCommands.
        /// </summary>
        internal static byte[] writeCommands(List<ATableCommand> commands, int SEED1, int SEED2)
        {
            MemoryStream stream = new MemoryStream();
            CryptoWriter writer = new CryptoWriter(getKey(SEED1), getVector(SEED2), stream);
            foreach (ATableCommand command in commands)
            {
                writer.WriteLine(command.Serialize());
                writer.Flush();
            }
            writer.FlushFinal();
            writer.Close();
            return stream.ToArray();
        }
        #endregion
        #endregion
        /// <summary>
        /// Copies length bytes from offset into a new MemoryStream, in chunks of at most 1024
        /// bytes, and rewinds it to 0 for the caller. Example: a length of 2500 is copied as 1024,
        /// 1024 and 452 bytes. The source stream is not closed.
        /// </summary>
        public static MemoryStream getBlock(Stream stream, Int64 offset, Int64 length)
        {
            MemoryStream block = new MemoryStream();
            stream.Seek(offset, SeekOrigin.Begin);
            byte[] buffer = new byte[1024];            
            Int64 currPos = 0;
            while (currPos < length)
            {
                long len = buffer.Length < (length - currPos) ? buffer.Length : (length - currPos);                
                stream.Read(buffer, 0, (int)len);
                block.Write(buffer, 0, (int)len);
                currPos += len;
            }
            block.Seek(0, SeekOrigin.Begin);
            return block;
        }

        private static void StreamToFile(MemoryStream stream, Stream fileStream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            byte[] defBuff = stream.ToArray();
            fileStream.Write(defBuff, 0, defBuff.Length);
        }

        /// <summary>
        /// Fills 32 key bytes from System.Random seeded with seed; the same seed gives the same
        /// sequence, which lets a file written with SEED1 be read with it. Next(255) yields values
        /// 0 to 254.
        /// </summary>
        internal static byte[] getKey(int seed)
        {
            byte[] key = new byte[32];
            Random pseudoRand = new Random(seed);
            for (byte i = 1; i <= key.Length; i++)
            {
                key[i - 1] = (byte)pseudoRand.Next(255);
            }
            return key;
        }

        /// <summary>
        /// The same derivation as getKey, but for the 16-byte vector.
        /// </summary>
        internal static byte[] getVector(int seed) //for CryptoStream
        {
            byte[] vect = new byte[16];
            Random pseudoRand = new Random(seed);
            for (byte i = 1; i <= vect.Length; i++)
            {
                vect[i - 1] = (byte)pseudoRand.Next(255);
            }
            return vect;
        }

        /// <summary>
        /// The table of contents at the start of a kit file: a version name, then one offset and
        /// length pair per block. Blocks added in later formats are present only from the version
        /// that introduced them.
        /// </summary>
        internal class FileHeader
        {
            public Versions Version = Versions.VKV4_Zipped_FASTA;
            public MemoryBlock VersioningInfoTable = new MemoryBlock(0, 0);
            public MemoryBlock VersioningInfoMeta = new MemoryBlock(0, 0);
            public MemoryBlock ActiveVersion = new MemoryBlock(0, 0);
            public MemoryBlock Table = new MemoryBlock(0, 0);
            public MemoryBlock BasicMeta = new MemoryBlock(0, 0);
            public MemoryBlock TableHistory = new MemoryBlock(0, 0);
            public MemoryBlock MetaHistory = new MemoryBlock(0, 0);
            public MemoryBlock IconFile = new MemoryBlock(0, 0);
            public MemoryBlock FASTAFile = new MemoryBlock(0, 0);
            public MemoryBlock GeneAnnotation = new MemoryBlock(0, 0);
            public MemoryBlock ExtensiveMeta = new MemoryBlock(0,0); 

            /// <summary>
            /// A new header claims the latest file version.
            /// </summary>
            public FileHeader()
            {
                this.Version = FileHeader.getLatestFileVersion();
            }
            public FileHeader(Stream fileStream)
                : this()
            {
                this.parse(fileStream);
            }

            public static Versions getLatestFileVersion()
            {
                // Enum.GetValues sorts by value, so the last element is the highest Versions
                // value.
                Versions[] versionList = (Versions[])Enum.GetValues(typeof(Versions));
                return versionList[versionList.Length - 1];
            }

            /// <summary>
            /// Reads an int character count, then the version name at two bytes per character, and
            /// maps it to Versions by name. An unknown name throws VersionNotSupportedException,
            /// which isKit passes on. The blocks then follow as pairs of 8-byte offset and 8-byte
            /// length in a fixed order.
            /// </summary>
            private void parse(Stream fileStream)
            {
                byte[] buffer = new byte[1024];
                int versionStringLength = BinaryConverter.readInt(BinaryConverter.read(fileStream, ref buffer, 4));
                String versionString = BinaryConverter.readString(BinaryConverter.read(fileStream, ref buffer, versionStringLength * 2), versionStringLength * 2);
                this.Version = Versions.VKV2;
                if (!Enum.TryParse<Versions>(versionString, out this.Version))
                {
                    throw new VersionNotSupportedException("Selected kit file is an unrecognized version!");
                }

                // Format checks compare the enum's integer values, so the members of Versions must
                // rise in file-format order.
                if ((int)this.Version >= (int)Versions.VKV0)
                {
                    long offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    long length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    this.VersioningInfoTable = new MemoryBlock(offset, length);
                    offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    this.VersioningInfoMeta = new MemoryBlock(offset, length);

                    // The ActiveVersion pair exists only from VKV1 on; older files keep the empty
                    // default block.
                    if ((int)this.Version >= (int)Versions.VKV1)
                    {
                        offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        this.ActiveVersion = new MemoryBlock(offset, length);
                    }

                    offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    this.Table = new MemoryBlock(offset, length);
                    offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    this.BasicMeta = new MemoryBlock(offset, length);
                    offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    this.TableHistory = new MemoryBlock(offset, length);
                    offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                    this.MetaHistory = new MemoryBlock(offset, length);

                    if ((int)this.Version >= (int)Versions.VKV2)
                    {
                        offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        // A pair holding a zero offset or zero length leaves the empty default
                        // block, which the constructor reads as no icon.
                        if (offset > 0 && length > 0)
                        {
                            this.IconFile = new MemoryBlock(offset, length);
                        }
                    }

                    // The FASTA block exists from VKV3, gene annotations from VKV6 and extensive
                    // meta from VKV7. Older files keep empty default blocks, which the has...
                    // methods treat as absent.
                    if ((int)this.Version >= (int)Versions.VKV3)
                    {
                        offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        this.FASTAFile = new MemoryBlock(offset, length);
                    }
                    if ((int)this.Version >= (int)Versions.VKV6)
                    {
                        offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        this.GeneAnnotation = new MemoryBlock(offset, length);
                    }
                    if ((int)this.Version >= (int)Versions.VKV7)                    
                    {
                        offset = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        length = BinaryConverter.readLong(BinaryConverter.read(fileStream, ref buffer, 8));
                        this.ExtensiveMeta = new MemoryBlock(offset, length);
                    }
                }
                else
                {
                    throw new FormatException();
                }
            }
            /// <summary>
            /// Writes the version name and then the block pairs in the order that parse reads them
            /// for the newest layout, including every block regardless of Version.
            /// </summary>
            public byte[] toByte()
            {
                MemoryStream stream = new MemoryStream();
                byte[] dat = null;
                dat = this.Version.ToString().Length.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.Version.ToString().toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.VersioningInfoTable.Offset.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.VersioningInfoTable.Length.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.VersioningInfoMeta.Offset.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.VersioningInfoMeta.Length.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.ActiveVersion.Offset.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.ActiveVersion.Length.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.Table.Offset.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.Table.Length.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.BasicMeta.Offset.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.BasicMeta.Length.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.TableHistory.Offset.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.TableHistory.Length.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.MetaHistory.Offset.toByte();
                stream.Write(dat, 0, dat.Length);
                dat = this.MetaHistory.Length.toByte();
                stream.Write(dat, 0, dat.Length);

                if (this.IconFile != null)
                {
                    dat = this.IconFile.Offset.toByte();
                    stream.Write(dat, 0, dat.Length);
                    dat = this.IconFile.Length.toByte();
                    stream.Write(dat, 0, dat.Length);
                }
                else
                {
                    dat = 0.toByte();
                    dat = 0.toByte();
                }

                if (this.FASTAFile != null)
                {
                    dat = this.FASTAFile.Offset.toByte();
                    stream.Write(dat, 0, dat.Length);
                    dat = this.FASTAFile.Length.toByte();
                    stream.Write(dat, 0, dat.Length);
                }
                else
                {
                    dat = 0.toByte();
                    dat = 0.toByte();
                }

                if (this.GeneAnnotation != null)
                {
                    dat = this.GeneAnnotation.Offset.toByte();
                    stream.Write(dat, 0, dat.Length);
                    dat = this.GeneAnnotation.Length.toByte();
                    stream.Write(dat, 0, dat.Length);
                }
                else
                {
                    dat = 0.toByte();
                    dat = 0.toByte();
                }

                if (this.ExtensiveMeta != null)
                {
                    dat = this.ExtensiveMeta.Offset.toByte();
                    stream.Write(dat, 0, dat.Length);
                    dat = this.ExtensiveMeta.Length.toByte();
                    stream.Write(dat, 0, dat.Length);
                }
                else
                {
                    dat = 0.toByte();
                    dat = 0.toByte();
                }

                // ToArray still returns the written bytes after a MemoryStream is closed.
                stream.Close();
                return stream.ToArray();
            }
        }
    }

}
