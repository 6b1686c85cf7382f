/*
 * Keeps gene annotations in a binary file: a header of metadata and two string tables, followed by
 * a list of annotation records for each protein accession. An instance is made in one of two ways.
 * CreateFromGAF or CreateFromGeneric parse text rows into records, storing each term and GO id
 * string in a table under a uint key. Reading a saved file usually takes only the header and
 * remembers where the records start. The record map is then read lazily from filePath on first use
 * of Entries or GetAllEntries, and ClearEntries can drop it again. GeneAnnotationEntry objects
 * hold only keys, so they depend on the repositories of their parent file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CachingFramework;
using EnvironmentVariables;
using CustomDataStructures;
using System.Text;
using ProteomicsTools.TransferObjects.Interfaces;
using System.Linq;
using ProteomicsTools.TransferObjects.GOManager;

namespace ProteomicsTools.TransferObjects {
    public class ManagedGeneAnnotationFile : IGeneAnnotationProvider {

        public static readonly string GENEANNOTATIONFILEEXTENSION = ".goannotation";
        /// <summary>
        /// saveToStream always stamps the last member of this enum as the version, and
        /// loadFromStream casts the stored int back without checking it.
        /// </summary>
        public enum GeneAnnotationFileVersion { GOA_V1 }

        //Metafile variables
        private GeneAnnotationFileVersion version;
        private string name = "";
        private string originalFileName = "";
        private string organism = "";
        private string description = "";
        /// <summary>
        /// Maps the uint keys stored in each GeneAnnotationEntry to annotation term text. Keys run
        /// from zero in first-seen order, as assigned by checkRepository.
        /// </summary>
        private Dictionary<uint, string> annotationRepository = new Dictionary<uint, string>();
        /// <summary>
        /// Same key scheme as annotationRepository, but for GO id strings. It is only filled when a
        /// GO id column is given.
        /// </summary>
        private Dictionary<uint, string> goIDRepository = new Dictionary<uint, string>();
        private DateTime? dateCreated = null;
        private DateTime? dateChanged = null;

        //other variables
        private Dictionary<string, List<GeneAnnotationEntry>> allEntries = null;
        /// <summary>
        /// Reset to false at the start of each loadEntriesFromStream, so a CancelLoading call made
        /// before loading starts has no effect.
        /// </summary>
        private bool loadingCanceled = false;
        /// <summary>
        /// Stream position of the first accession block, just after the stored entry count.
        /// loadEntriesFromStream seeks here, which lets the header be read now and the records
        /// later.
        /// </summary>
        private long entriesOffset = 0;
        private string filePath = null;
        /// <summary>
        /// Number of accession blocks as read from the header, or the number of distinct protein
        /// IDs after parsing text. It is not the total count of annotation records.
        /// </summary>
        private int nrOfEntries = 0;

        /// <summary>
        /// Raised once per accession while loading, with (index, total). For three accessions it
        /// fires with (0,3), (1,3) and (2,3).
        /// </summary>
        public event EventHandler<Tuple<int,int>> DataEntriesLoading;
        public event EventHandler FinishedLoading;

        /// <summary>
        /// Serializes loading and clearing of allEntries between threads.
        /// </summary>
        private object ENTRIESLOCK = new object();

        /// <summary>
        /// Used only by the static factories, which fill the fields themselves.
        /// </summary>
        private ManagedGeneAnnotationFile() {
        }

        /// <summary>
        /// Creates a new gene annotation file from a path (only reads header).
        /// </summary>
        /// <param name="path">path of the file</param>
        /// <param name="loadOnlyHeader">load only the header information</param>
        public ManagedGeneAnnotationFile(string path, bool loadOnlyHeader = true) {
            // The header is read into this instance. When loadOnlyHeader is false, all records are
            // read at once as well.
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            try {
                loadFromStream(stream, loadOnlyHeader, this);
                // The path is stored with forward slashes turned into backslashes. The static load
                // method keeps its path as given.
                filePath = path.Replace("/", "\\");
            } catch (Exception e) {
                throw e;
            } finally {
                stream.Close();
            }
        }

        public override bool Equals(object obj) {
            if (obj is ManagedGeneAnnotationFile) {
                ManagedGeneAnnotationFile annot = (ManagedGeneAnnotationFile)obj;
                // Two files are equal when they share the same original file name and the same set
                // of protein accessions. The annotations themselves are not compared, and both
                // maps are fully loaded to check this.
                if (originalFileName.Equals(annot.originalFileName)) {
                    var set1 = new HashSet<string>(GetAllEntries().Keys);
                    var set2 = new HashSet<string>(annot.GetAllEntries().Keys);
                    return set1.SetEquals(set2);
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the gene annotation file.
        /// </summary>
        public void save() {
            // Does nothing for objects built from text, which have no path until saveAs has been
            // called once.
            if (filePath != null) {
                saveAs(filePath);
            }
        }

        #region Interface properties/methods
        public ManagedGeneAnnotationFile[] AnnotationFiles {
            // A single file serves as its own one-element provider list, and the setter ignores
            // any value.
            get { return new ManagedGeneAnnotationFile[] { this }; }
            set { }
        }

        /// <summary>
        /// Name of the file
        /// </summary>
        public string Name {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Returns the original file path of the original (gaf, sgd or goannotation) file.
        /// </summary>
        public string OriginalFileName {
            get { return originalFileName; }
        }

        /// <summary>
        /// Amount of annotation entries
        /// </summary>
        public int NrOfEntries {
            get { return nrOfEntries; }
        }

        /// <summary>
        /// Organism of the source (e.g. Homo sapiens)
        /// </summary>
        public string Organism {
            get { return organism; }
            set { organism = value; }
        }

        /// <summary>
        /// Description of the file
        /// </summary>
        public string Description {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Date on which the source has been created
        /// </summary>
        public DateTime? DateCreated {
            get { return dateCreated; }
        }

        /// <summary>
        /// Date on which the source has been modified
        /// </summary>
        public DateTime? DateModified {
            get { return dateChanged; }
        }

        /// <summary>
        /// All annotation entries of the file. This loads ALL entries.
        /// </summary>
        public Dictionary<string, List<GeneAnnotationEntry>> Entries {
            get { return GetAllEntries(); }
        }

        /// <summary>
        /// Clears the loaded entries
        /// </summary>
        public void FlushEntries() {
            // Unlike ClearEntries, this neither checks filePath nor takes ENTRIESLOCK. Maps built
            // by CreateFromGeneric have no file to reload from.
            allEntries = null;
        }

        /// <summary>
        /// Loads the entries of the GeneAnnotation File. Note: This freezes the GUI for some time. Run in a thread.
        /// </summary>
        public void LoadEntries() {
            // GetAllEntries already stores the loaded map in allEntries, so this only ensures that
            // the map is present.
            if (allEntries == null) {
                allEntries = GetAllEntries();
            }
        }

        /// <summary>
        /// All annotation entries of the file. This loads ALL entries.
        /// </summary>
        public Dictionary<string, List<GeneAnnotationEntry>> GetAllEntries() {
            // A non-null map is returned without locking. If loading was canceled through
            // CancelLoading, the result is null.
            var tmp = allEntries;
            if (tmp == null) {
                lock (ENTRIESLOCK) {
                    Stream stream = null;
                    try {
                        // Reads from filePath. An object built from text has a non-null map from
                        // the start, so it never reaches this point unless the map was flushed.
                        stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // A read error reaches the caller; a partly read map is never kept.
                        this.loadEntriesFromStream(stream);
                    } catch {
                        throw;
                    } finally {
                        if (stream != null) {
                            stream.Close();
                        }
                    }
                    // Takes the map that loadEntriesFromStream set. It stays null when loading was
                    // canceled.
                    tmp = allEntries;
                }
            }
            return tmp;
        }

        public List<GeneAnnotationEntry> getAllEntriesAsList() {
            // Merges the lists of all proteins into one list, in the dictionary's order. Reading
            // Entries may load the map from disk first.
            List<GeneAnnotationEntry> resultEntries = new List<GeneAnnotationEntry>();
            foreach(KeyValuePair<string, List<GeneAnnotationEntry>> entry in Entries) {
                resultEntries.AddRange(entry.Value);
            }
            return resultEntries;
        }

        /// <summary>
        /// Builds a group string in the form of proteinGroupKey, with the given namespace's
        /// annotations in place of each protein ID. For "A,B;C|D", if A has annotations x and y, B
        /// has z, C has none and D has w, the result is "x,y,z;|w".
        /// </summary>
        public static string getConcatinatedAnnotationString(string proteinGroupKey, GONamespace nameSpace, IGeneAnnotationProvider provider) {
            StringBuilder sb = new StringBuilder();
            HashSet<GONamespace> filter = new HashSet<GONamespace>();
            filter.Add(nameSpace);
            string[] groups = proteinGroupKey.Split(new char[] { '|' });
            for (int c0 = 0; c0 < groups.Length; c0++) {
                string[] levels = groups[c0].Split(new char[] { ';' });
                for (int c1 = 0; c1 < levels.Length; c1++) {
                    string[] proteins = levels[c1].Split(new char[] { ',' });
                    for (int c2 = 0; c2 < proteins.Length; c2++) {
                        // A HashSet removes duplicate annotation texts for one protein, but it
                        // does not keep a fixed order.
                        HashSet<string> annotations = new HashSet<string>(provider.getAnnotation(proteins[c2], filter).Select(x => { return x.Annotation; }));
                        // The separator is chosen by the position of the protein. The first
                        // protein of a later group gets '|', the first protein of a later level
                        // gets ';', and any later protein in a level gets ','. The very first
                        // protein gets none.
                        if (c0 > 0 && c1 == 0 && c2 == 0) {
                            sb.Append("|");
                        } else if (c1 > 0 && c2 == 0) {
                            sb.Append(";");
                        } else if (c2 > 0) {
                            sb.Append(",");
                        }
                        // The annotations of one protein are joined with commas, the same
                        // character that separates proteins.
                        string komma = "";
                        foreach (string annotation in annotations) {
                            sb.Append(komma+annotation);
                            komma = ",";
                        }
                    }
                }
            }
            return sb.ToString();
        }

        public List<IGeneAnnotation> getAnnotation(string proteinID, HashSet<GONamespace> filter = null) {
            List<IGeneAnnotation> res = null;
            // An unknown protein yields an empty list, never null. A null filter keeps every
            // namespace.
            if (Entries.TryGetValue(proteinID, out List<GeneAnnotationEntry> entry)) {
                if (filter != null) {
                    res = entry.Where(x => { return filter.Contains(x.Namespace); }).Cast<IGeneAnnotation>().ToList();
                } else {
                    res = entry.Cast<IGeneAnnotation>().ToList();
                }
            } else {
                res = new List<IGeneAnnotation>();
            }
            return res;
        }

        public HashSet<string> getAllGOIDs(string proteinID) {
            var ret = getAnnotation(proteinID);

            HashSet<string> ids = new HashSet<string>();
            foreach (var retItem in ret) {
                // Records with no GO id column have a null OntologyID and are skipped. The set
                // removes duplicate ids.
                if (string.IsNullOrEmpty(retItem.OntologyID)) {
                    continue;
                }
                ids.Add(retItem.OntologyID);
            }

            return ids;
        }

        public void ClearEntries() {
            lock (ENTRIESLOCK) {
                // Only maps that can be read again from a file are dropped. Text-built maps stay
                // in memory until saveAs gives them a path.
                if (filePath != null) {
                    this.allEntries = null;
                }
            }
        }
        #endregion

        #region storing
        public void saveAs(string destination) {
            Stream stream = null;
            // For a destination of "x.goannotation", data goes first to "x.goannotationtmp", so an
            // existing file is replaced only after a complete write.
            string tmpFilePath = destination + "tmp";
            try {
                stream = new FileStream(tmpFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                // saveToStream reads Entries, which may load them from the current path, so the
                // path changes only once the file has been written.
                saveToStream(stream);
                stream.Close();
                stream = null;
                // The target is deleted first because File.Move fails when the destination already
                // exists.
                if (File.Exists(destination)) {
                    File.Delete(destination);
                }
                File.Move(tmpFilePath, destination);
                filePath = destination;
            } catch {
                // The error reaches the caller, and a half-written temporary file is removed.
                if (stream != null) {
                    stream.Close();
                    stream = null;
                }
                if (File.Exists(tmpFilePath)) {
                    File.Delete(tmpFilePath);
                }
                throw;
            } finally {
                if (stream != null) {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// stores the gene annotation file into a target stream
        /// </summary>
        /// <param name="stream"></param>
        public void saveToStream(Stream stream) {
            // The header is written in this order: version, length-prefixed name, original file
            // name, organism, description, the two dates, and the two repositories. loadFromStream
            // reads it back in exactly this order, so both methods must change together.
            version = EnvironmentVariables.Util.getLastEnumEntry<GeneAnnotationFileVersion>();
            // This local hides the field. Reading Entries may first load the map from the current
            // filePath.
            Dictionary<string, List<GeneAnnotationEntry>> allEntries = Entries;
            stream.write(((int)version).toByte());
            byte[] tmp = name.toByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            tmp = originalFileName.toByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            tmp = organism.toByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            tmp = description.toByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            // Both dates are set by the text factories and by loadFromStream.
            tmp = dateCreated.Value.objectToByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            tmp = dateChanged.Value.objectToByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            tmp = annotationRepository.objectToByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            tmp = goIDRepository.objectToByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);

            stream.write(allEntries.Count.toByte());
            // Records where the entry blocks start, matching what loadFromStream computes, so that
            // entries can be reloaded from the saved file.
            entriesOffset = stream.Position;
            foreach (var keyValue in allEntries) {
                // Each block holds the accession's length and bytes, then the record count, then
                // one fixed-size record per annotation as written by GeneAnnotationEntry.ToByte.
                if (keyValue.Value != null && keyValue.Value.Count > 0) {
                    tmp = keyValue.Key.toByte();
                    stream.write(tmp.Length.toByte());
                    stream.write(tmp);
                    stream.write(keyValue.Value.Count.toByte());
                    foreach (var entry in keyValue.Value) {
                        stream.write(entry.ToByte());
                    }
                }
            }
        }

        private void loadEntriesFromStream(Stream stream) {
            // Seeks to the stored offset, so this works on a fresh stream after only the header
            // was read.
            stream.Position = entriesOffset;
            loadingCanceled = false;
            // The map is filled here and set only when complete, so that a reader on another
            // thread never sees it half filled.
            Dictionary<string, List<GeneAnnotationEntry>> entries = new Dictionary<string, List<GeneAnnotationEntry>>(nrOfEntries);
            // Cancellation is checked only between accession blocks, so the current block always
            // finishes.
            for(int c=0; (c < nrOfEntries) && (!loadingCanceled); c++) {
                int length = stream.readInt();
                string accession = stream.readString(length);
                int amountOfA = stream.readInt();
                List<GeneAnnotationEntry> entryList = new List<GeneAnnotationEntry>(amountOfA);
                for (int c2 = 0; c2 < amountOfA; c2++) {
                    GeneAnnotationEntry entry = new GeneAnnotationEntry(stream, this);
                    // The accession is not part of a record's bytes. It is restored from the block
                    // key.
                    entry.setAccession(accession);
                    entryList.Add(entry);
                }
                if (DataEntriesLoading != null) {
                    DataEntriesLoading.Invoke(this, new Tuple<int, int>(c, nrOfEntries));
                }
                // If an accession occurred twice, the later block replaces the earlier one.
                entries[accession] = entryList;
            }
            if (loadingCanceled) {
                allEntries = null;
            } else {
                allEntries = entries;
            }
            // Not raised when loading was canceled.
            if (FinishedLoading != null && !loadingCanceled) {
                FinishedLoading.Invoke(this, null);
            }
        }

        /// <summary>
        /// Cancels the loading of the entries in case it was loaded by this instance.
        /// </summary>
        public void CancelLoading() {
            // The flag is read by the loading loop, which may run on another thread, and that loop
            // stops before the next accession.
            loadingCanceled = true;
        }

        /// <summary>
        /// loads a gene annotation file from a filestream
        /// </summary>
        /// <param name="stream"></param>
        public static ManagedGeneAnnotationFile loadFromStream(Stream stream, bool onlyHeader, ManagedGeneAnnotationFile manager = null) {
            // When an existing instance is passed in (as the constructor does), it is filled in
            // place. Otherwise a new one is created.
            manager = manager == null ? new ManagedGeneAnnotationFile() : manager;
            manager.version = (GeneAnnotationFileVersion)stream.readInt();

            int length = stream.readInt();
            manager.name = stream.readString(length);
            length = stream.readInt();
            manager.originalFileName = stream.readString(length);
            length = stream.readInt();
            manager.organism = stream.readString(length);
            length = stream.readInt();
            manager.description = stream.readString(length);
            length = stream.readInt();
            manager.dateCreated = (DateTime)stream.readObject(length, typeof(DateTime));
            length = stream.readInt();
            manager.dateChanged = (DateTime)stream.readObject(length, typeof(DateTime));
            length = stream.readInt();
            manager.annotationRepository = (Dictionary<uint, string>)stream.readObject(length, typeof(Dictionary<uint, string>));
            length = stream.readInt();
            manager.goIDRepository = (Dictionary<uint, string>)stream.readObject(length, typeof(Dictionary<uint, string>));
            manager.nrOfEntries = stream.readInt();
            // Stream position just after the entry count. Later lazy loads seek back here through
            // filePath.
            manager.entriesOffset = stream.Position;
            if (!onlyHeader) {
                manager.loadEntriesFromStream(stream);
            }
            return manager;
        }

        /// <summary>
        /// loads a gene annotation file from a file path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="onlyHeader"></param>
        /// <returns></returns>
        public static ManagedGeneAnnotationFile load(string path, bool onlyHeader) {
            // Returns a new instance whose filePath enables later lazy loading.
            Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            ManagedGeneAnnotationFile file = loadFromStream(stream, onlyHeader);
            file.filePath = path;
            stream.Close();
            return file;
        }
        #endregion

        #region Creation from non-internal format
        /// <summary>
        /// Creates a new ManagedGeneAnnotationFile from GAF or SGD file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ManagedGeneAnnotationFile CreateFromGAF(string path) {
            StreamReader reader = new StreamReader(path);
            string line = "";
            StringBuilder description = new StringBuilder();
            string breakString = "";
            // The first pass collects only the leading lines that start with '!', the GAF comment
            // header, into the description. The '!' characters are removed and the lines joined
            // with newlines.
            while((line = reader.ReadLine()) != null && line.StartsWith("!")) {
                description.Append(line.Replace("!",breakString));
                breakString = Environment.NewLine;
            }
            reader.Close();
            // The second pass starts again at the beginning. Leading '!' lines are skipped inside
            // CreateFromStreamReader because isGAF is true and hasHeader is false.
            reader = new StreamReader(path);
            //1 = protein ID column for GAF
            //-1 = no termcolumn
            //8 = Ontology Column for GAF
            //6 = EvidenceColumn
            //4 = GOID column
            ManagedGeneAnnotationFile result = CreateFromStreamReader(reader, '\t', 1, -1, 8, 6, 4, false, true);
            reader.Close();
            result.originalFileName = path;
            result.description = description.ToString();
            result.dateCreated = DateTime.Now;
            result.dateChanged = DateTime.Now;
            return result;
        }

        public static ManagedGeneAnnotationFile CreateFromGeneric(string path, char seperator, int proteinIDColumn, int termColumn, int nameSpaceColumn, int evidenceColumn = -1, int goIDColumn = -1, bool hasHeader = true) {
            // Files ending in .gaf or .sgd, in any letter case, are parsed as GAF, and all the
            // column arguments are ignored.
            if (path.ToLower().EndsWith(".gaf") || path.ToLower().EndsWith(".sgd")) {
                return CreateFromGAF(path);
            }
            StreamReader reader = new StreamReader(path);
            ManagedGeneAnnotationFile result = CreateFromStreamReader(reader, seperator, proteinIDColumn, termColumn, nameSpaceColumn, evidenceColumn, goIDColumn, hasHeader);
            result.originalFileName = path;
            result.name = FileUtil.getFileName(path, true);
            reader.Close();
            return result;
        }

        /// <summary>
        /// Builds the map in memory, one record per accepted row, and leaves filePath null. A
        /// column index below zero means that column is absent.
        /// </summary>
        private static ManagedGeneAnnotationFile CreateFromStreamReader(StreamReader reader, char seperator, int proteinIDColumn, int termColumn, int nameSpaceColumn, int evidenceColumn = -1, int goIDColumn = -1, bool hasHeader = true, bool isGAF = false) {
            ManagedGeneAnnotationFile result = new ManagedGeneAnnotationFile();
            result.dateCreated = DateTime.Now;
            result.dateChanged = DateTime.Now;
            result.allEntries = new Dictionary<string, List<GeneAnnotationEntry>>();

            // With hasHeader set, the first line is read and discarded.
            string line = hasHeader?reader.ReadLine():null;
            Dictionary<string, uint> reverseAnnotationRepository = new Dictionary<string, uint>();
            Dictionary<string, uint> reverseGORepository = new Dictionary<string, uint>();
            while ((line = reader.ReadLine()) != null) {
                // The '!' filter applies only in GAF mode. Other formats process every line.
                if ((isGAF && !line.StartsWith("!")) || !isGAF) {
                    string[] lineItems = line.ContextSplit(seperator);
                    // GAF rows whose qualifier column (index 3) contains "NOT" state that a term
                    // does not apply, and they are dropped.
                    if (isGAF && lineItems[3].Contains("NOT")) continue;
                    string proteinID = lineItems[proteinIDColumn];
                    var termStr = "Unknown";
                    // Without a term column, a row that has a GO id gets the NEEDS_ONTOLOGY
                    // placeholder, and otherwise "Unknown".
                    if (termColumn >= 0) {
                        termStr = lineItems[termColumn];
                    } else if (termColumn < 0 && goIDColumn >= 0) {
                        termStr = GeneAnnotationEntry.NEEDS_ONTOLOGY;
                    }
                    // Equal term texts share one key. Rows "a", "b", "a" get keys 0, 1, 0.
                    uint termKey = checkRepository(termStr, result.annotationRepository, reverseAnnotationRepository);
                    GONamespace ns = GONamespace.Unknown;
                    if (nameSpaceColumn >= 0) {
                        ns = parseNamespace(lineItems[nameSpaceColumn]);
                    }
                    GOEvidence evidence = GOEvidence.Unknown;
                    // Evidence codes are parsed without regard to case, and any unmatched code
                    // becomes Unknown.
                    if (evidenceColumn >= 0
                        && !Enum.TryParse<GOEvidence>(lineItems[evidenceColumn], true, out evidence)) {
                            evidence = GOEvidence.Unknown;
                    }
                    string idValue = goIDColumn >= 0? lineItems[goIDColumn] : null;
                    uint? idKey = null;
                    if (idValue != null) {
                        idKey = checkRepository(idValue, result.goIDRepository, reverseGORepository);
                    }

                    //create entry
                    GeneAnnotationEntry e = new GeneAnnotationEntry(termKey, ns, evidence, idKey, result);
                    e.setAccession(proteinID);
                    List<GeneAnnotationEntry> entry = new List<GeneAnnotationEntry>();
                    // Records are grouped by protein ID in file order, and rows for the same
                    // protein add to one list.
                    if (!result.allEntries.TryGetValue(proteinID, out entry)) {
                        entry = new List<GeneAnnotationEntry>();
                        result.allEntries[proteinID] = entry;
                    }
                    entry.Add(e);
                }
            }
            // Counts distinct proteins, which matches the number of blocks saveToStream writes.
            result.nrOfEntries = result.allEntries.Count;
            return result;
        }

        /// <summary>
        /// Returns the existing key for a value, or assigns the next free key, which is the current
        /// count, and stores it in both directions. Both dictionaries must always be updated
        /// together, or keys would repeat.
        /// </summary>
        private static uint checkRepository(string value, Dictionary<uint, string> repository, Dictionary<string, uint> reverseRepository) {
            uint cresult = 0;
            if (!reverseRepository.TryGetValue(value, out cresult)) {
                cresult = (uint)reverseRepository.Count;
                reverseRepository[value] = cresult;
                repository[cresult] = value;
            }
            return cresult;
        }

        /// <summary>
        /// Parses the given namespace abbreviation during GAF file parsing.
        /// </summary>
        /// <param name="ns">namespace string to be parsed.</param>
        /// <returns></returns>
        public static GONamespace parseNamespace(string ns) {
            // Full names such as "Process" are matched first, ignoring case. A GAF aspect letter
            // falls back to its first-letter rule, for example "P" becomes Process and "F" becomes
            // Function.
            ns = ns.ToLower();
            GONamespace resultNS = GONamespace.Unknown;
            if (!Enum.TryParse<GONamespace>(ns, true, out resultNS)) {
                if (ns.StartsWith("c") || ns.Equals("cellular_component")) {//Cellular Component -> C 
                    resultNS = GONamespace.Component;
                } else if (ns.StartsWith("p") || ns.Equals("biological_process")) {//Biological Process - > P
                    resultNS = GONamespace.Process;
                } else if (ns.StartsWith("f") || ns.Equals("molecular_function")) {//Molecular Function - > F
                    resultNS = GONamespace.Function;
                }
            }
            return resultNS;
        }
        #endregion

        #region classes

        public void Flush() {
            // Same as ClearEntries, so only maps with a file path are dropped.
            ClearEntries();
        }

        public GeneOntology getGeneOntology() {
            return null;
        }

        /// <summary>
        /// One annotation of one protein, stored as keys into the parent's repositories rather than
        /// as text. Its text properties work only while its parent's repositories hold those keys.
        /// </summary>
        public class GeneAnnotationEntry : IGeneAnnotation {
            //Stored in file
            private uint annotationKey;
            private byte annotationType;
            private byte evidenceType;
            private uint idKey;
            //Not Stored in file (only necessary at runtime)
            private ManagedGeneAnnotationFile parent;
            /// <summary>
            /// False when the entry was made without a GO id. In that case idKey stays 0, but it is
            /// still written to the file.
            /// </summary>
            private bool hasGOID = false;
            private string proteinAccession;

            /// <summary>
            /// Placeholder term text for rows that have a GO id but no term column.
            /// </summary>
            public static readonly string NEEDS_ONTOLOGY = "Requires Ontology";

            internal GeneAnnotationEntry(uint annotationKey, GONamespace ns, GOEvidence evidence, uint? idKey, ManagedGeneAnnotationFile parent) {
                this.annotationKey = annotationKey;
                // The namespace and evidence are stored as one byte each, so their enum values
                // must fit in a byte.
                this.annotationType = (byte)ns;
                this.evidenceType = (byte)evidence;
                if (idKey != null) {
                    this.idKey = idKey.Value;
                    hasGOID = true;
                }
                this.parent = parent;
            }

            public string Accession {
                get { return proteinAccession; }
            }

            internal void setAccession(string accession) {
                this.proteinAccession = accession;
            }

            public bool NeedsGeneOntology() {
                // True only for entries made from rows with a GO id and no term column.
                return Annotation.Equals(NEEDS_ONTOLOGY);
            }

            public string Annotation {
                // Looks up the key in the parent's table. A key missing from that table throws
                // KeyNotFoundException.
                get { return parent.annotationRepository[annotationKey]; }
            }

            public GONamespace Namespace {
                get { return (GONamespace)annotationType; }
            }

            public GOEvidence Evidence {
                get { return (GOEvidence)evidenceType; }
            }

            public string OntologyID {
                get {
                    if (hasGOID) {
                        return parent.goIDRepository[idKey];
                    } else {
                        return null;
                    }
                }
            }

            public GOTerm getGOTerm() {
                return null;
            }

            /// <summary>
            /// Reads the fields in the same order that ToByte writes them: annotation key,
            /// namespace byte, evidence byte, GO id flag, GO id key.
            /// </summary>
            internal GeneAnnotationEntry(Stream stream, ManagedGeneAnnotationFile parent) {
                this.annotationKey = stream.readUInt();
                this.annotationType = stream.readByte();
                this.evidenceType = stream.readByte();
                hasGOID = stream.readBool();
                this.idKey = stream.readUInt();
                this.parent = parent;
            }

            /// <summary>
            /// Gives the fixed-size record used inside each accession block of saveToStream. It
            /// carries no accession, which the block key supplies on reading.
            /// </summary>
            internal byte[] ToByte() {
                MemoryStream ms = new MemoryStream();
                ms.write(annotationKey.toByte());
                ms.write(annotationType.toByte());
                ms.write(evidenceType.toByte());
                ms.write(hasGOID.toByte());
                ms.write(idKey.toByte());
                byte[] res = ms.ToArray();
                ms.Close();
                return res;
            }
        }
        #endregion
    }
}
