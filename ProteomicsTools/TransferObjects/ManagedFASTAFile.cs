/*
 * Holds a protein sequence database as an array of entries with a name, organism, description, two
 * dates and a header parsing rule, and reads and writes it in a binary format. That format is a
 * version int, length-prefixed metadata strings, an entry count, the serialized parsing rule and
 * two dates, followed by one length-prefixed GZip block of header/sequence pairs. An instance
 * opened from a path may hold only the metadata: the Entries property then calls load, which
 * reopens the file and fills the array, and clearCache drops it again. Maps from an inference ID
 * (the value the parsing rule extracts under its InferenceToken) to entry indices and parsed
 * headers are built on first use. The static helpers use these maps to merge header metadata for
 * protein groups across several files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using CachingFramework;
using ProteomicsTools.TransferObjects.Parsing;
using ProteomicsTools.TransferObjects.Interfaces;
using ProteomicsTools.TransferObjects.Digest;
using EnvironmentVariables;
using System.IO.Compression;

namespace ProteomicsTools.TransferObjects
{
    public class ManagedFASTAFile : IFasta
    {
        /// <summary>
        /// saveAs appends this when the lowercased destination does not already end with it.
        /// </summary>
        public static readonly string FASTAFILEEXTENSION = ".bgsfasta";
        /// <summary>
        /// ProteinIDMap and IDHeaderMap add this key and the next one to every parsed header, and
        /// getAllSupportedMetaKeywords reports both next to the rule's own keywords.
        /// </summary>
        public static readonly string FASTANAME_META_KEY = "FASTAName";
        public static readonly string FASTAHEADER_META_KEY = "FASTAHeader";

        /// <summary>
        /// While this is false, CacheAllProteinEntries and LoadAllProteinsFromCache do nothing.
        /// </summary>
        private static readonly bool ENABLE_FASTA_CACHING = false;

        /// <summary>
        /// Chunk size for reading a sequence from the decompression stream; a 2500-byte sequence is
        /// requested as 1024, 1024 and 452 bytes.
        /// </summary>
        private static int MAXBYTESTOREAD = 1024;

        public enum FASTAFileVersion { RAW, V1 }

        private string name = "";
        private string originalFileName = "";
        private string organism = "";
        private string description = "";
        /// <summary>
        /// Stream position just after the metadata, where the length prefix of the compressed block
        /// begins; loadFromStream sets it and getProteinReader seeks to it.
        /// </summary>
        long PROTEINDATAOFFSET = 0;
        /// <summary>
        /// RAW marks instances built from a plain text file; loadEntries reloads from disk only for
        /// V1 or later, so the enum order matters for the &gt;= checks.
        /// </summary>
        FASTAFileVersion fileVersion = FASTAFileVersion.V1;
        private string filePath;
        private int nrOfEntries;
        private DateTime? dateCreated;
        private DateTime? dateChanged;
        /// <summary>
        /// Null means not loaded or dropped by clearCache; the Entries getter refills it on demand.
        /// </summary>
        private IProtein[] entries;
        private FASTAParsingRule parsingRule;
        /// <summary>
        /// Both lookup maps are built on first access and kept from then on, with the entries and
        /// rule as they were at that moment.
        /// </summary>
        Dictionary<string, List<ParsedHeader>> _idHeaderMap = null;
        Dictionary<string, int> _proteinIDMap = null;

        /// <summary>
        /// load raises this on every call unless cancelLoading was called, so it fires on each read
        /// of Entries.
        /// </summary>
        public event EventHandler FinishedLoading;

        /// <summary>
        /// Set by cancelLoading and checked once per entry in loadFromStream; load and
        /// loadFromStream reset it.
        /// </summary>
        bool loadingCanceled = false;

        /// <summary>
        /// Argument is (entries read so far, entry count from the metadata); raised only when
        /// loadFromStream fills an existing instance.
        /// </summary>
        public event EventHandler<Tuple<int, int>> DataEntriesLoading;

        /// <summary>
        /// Path of the binary cache file; CacheAllProteinEntries sets it once, and
        /// LoadAllProteinsFromCache reads from it.
        /// </summary>
        internal string cacheLocation;
        readonly object CACHE_LOCK = new object();

        /// <summary>
        /// Reads the metadata into this instance, plus all entries when loadOnlyHeader is false.
        /// Forward slashes in the path become backslashes. filePath is set only after a successful
        /// read, and the file is closed in every case.
        /// </summary>
        public ManagedFASTAFile(string path, bool loadOnlyHeader = true)
        {
            Stream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                loadFromStream(fileStream, loadOnlyHeader, this);
                filePath = path.Replace("/", "\\");
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Reads metadata and all entries. filePath stays null, so clearCache keeps the entries and
        /// loadEntries cannot reload them. The caller's stream is closed here.
        /// </summary>
        public ManagedFASTAFile(Stream stream)
        {
            try
            {
                loadFromStream(stream, false, this);
                filePath = null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Copies every entry through IProtein.copy. filePath, the cache location, the data offset
        /// and the lookup maps are not carried over, so the copy acts like a stream-loaded instance
        /// and keeps its entries in memory. Reading Entries here may first load the source from
        /// disk.
        /// </summary>
        public ManagedFASTAFile copy()
        {
            ManagedFASTAFile file = new ManagedFASTAFile();
            file.entries = new IProtein[Entries.Length];
            for (int i = 0; i < file.entries.Length; i++)
            {
                file.entries[i] = Entries[i].copy();
            }

            file.organism = organism;
            file.parsingRule = parsingRule;
            file.description = description;
            file.dateChanged = dateChanged;
            file.dateCreated = dateCreated;
            file.nrOfEntries = file.entries.Length;
            file.fileVersion = fileVersion;
            file.originalFileName = originalFileName;
            file.name = name;

            return file;
        }

        /// <summary>
        /// Used by copy, loadFromStream and fromTextFile; it leaves fileVersion at V1 and entries
        /// null.
        /// </summary>
        private ManagedFASTAFile()
        {
        }
        /// <summary>
        /// Each read calls load, so the first read after a header-only load or clearCache reopens
        /// the file. It can still return null when loadEntries cannot reload: a RAW version, no
        /// path, or a missing file.
        /// </summary>
        public IProtein[] Entries
        {
            get
            {
                load();
                return entries;
            }
        }

        /// <summary>
        /// When caching is enabled, the first call with a tmpDir writes each entry to a file named
        /// by the current tick count and then clears its cachable parts. Later calls only clear
        /// them. Every entry must be a FASTAFileProteinEntry, or the cast throws.
        /// </summary>
        public void CacheAllProteinEntries(string tmpDir)
        {
            if (ENABLE_FASTA_CACHING)
            {
                if (cacheLocation == null && tmpDir != null)
                {
                    // The lock keeps this write from overlapping a read in
                    // LoadAllProteinsFromCache.
                    lock (CACHE_LOCK)
                    {
                        cacheLocation = tmpDir + "\\" + DateTime.Now.Ticks + ".fcache";
                        Stream stream = new FileStream(cacheLocation, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                        foreach (IProtein entry in Entries)
                        {
                            FASTAFileProteinEntry fEntry = (FASTAFileProteinEntry)entry;
                            fEntry.ToCacheStream(stream);
                            fEntry.ClearCachableObjects();
                        }
                        stream.Close();
                    }
                }
                else if (cacheLocation != null)
                {
                    foreach (IProtein entry in Entries)
                    {
                        ((FASTAFileProteinEntry)entry).ClearCachableObjects();
                    }
                }
            }
        }

        /// <summary>
        /// Entries are read back in the same order CacheAllProteinEntries wrote them, so the array
        /// order must not change in between.
        /// </summary>
        public void LoadAllProteinsFromCache()
        {
            if (ENABLE_FASTA_CACHING && cacheLocation != null)
            {
                lock (CACHE_LOCK)
                {
                    Stream stream = new FileStream(cacheLocation, FileMode.Open, FileAccess.Read, FileShare.Read);
                    foreach (IProtein entry in Entries)
                    {
                        ((FASTAFileProteinEntry)entry).LoadFromCache(stream);
                    }
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Takes the set returned by parsingRule.Keywords and adds the two meta keys to it;
        /// parsingRule must be set.
        /// </summary>
        public HashSet<string> getAllSupportedMetaKeywords()
        {
            HashSet<string> metaKeywords =  parsingRule.Keywords;
            metaKeywords.Add(FASTANAME_META_KEY);
			metaKeywords.Add(FASTAHEADER_META_KEY);
			return metaKeywords;
        }

        /// <summary>
        /// Maps each inference ID to its position in Entries. Headers without the inference token
        /// are skipped. With duplicate IDs the later entry wins: IDs at positions 3 and 7 map to 7.
        /// </summary>
        public Dictionary<string, int> ProteinIDMap
        {
            get
            {
                if (_proteinIDMap == null)
                {
                    // True when the entries were not in memory before this call, so they can be
                    // dropped again afterwards to restore the earlier memory state.
                    bool wasCached = entries == null;
                    string inferenceToken = parsingRule.InferenceToken;
                    _proteinIDMap = new Dictionary<string, int>(Entries.Length);
                    LoadAllProteinsFromCache();
                    for (int i = 0; i < Entries.Length; i++)
                    {
                        FASTAFileProteinEntry protein = (FASTAFileProteinEntry)Entries[i];
                        Dictionary<string, string> parsed = ParsingRule.Parse(protein.FastaDescription);
                        parsed[FASTANAME_META_KEY] = Name;
                        parsed[FASTAHEADER_META_KEY] = protein.FastaDescription;

                        string id = null;
                        if (parsed != null && parsed.TryGetValue(inferenceToken, out id))
                        {
                            _proteinIDMap[id] = i;
                        }
                    }
                    if (wasCached)
                    {
                        // clearCache only drops the entries when the instance has a file path.
                        clearCache();
                    }
                }
                return _proteinIDMap;
            }
        }

        /// <summary>
        /// The index refers to the current Entries array; if the entries were dropped after the map
        /// was built, Entries reads them back from the file.
        /// </summary>
        public bool TryGetProtein(string inferenceID, out IProtein protein)
        {
            int index = 0;
            if (ProteinIDMap.TryGetValue(inferenceID, out index))
            {
                protein = Entries[index];
                return true;
            }
            protein = null;
            return false;
        }

        /// <summary>
        /// Groups the parsed headers by inference ID. Unlike ProteinIDMap, duplicate IDs keep every
        /// header, in file order. Each ParsedHeader also carries the file name and the raw header
        /// under the meta keys.
        /// </summary>
        public Dictionary<string, List<ParsedHeader>> IDHeaderMap
        {
            get
            {
                if (_idHeaderMap == null)
                {
                    _idHeaderMap = new Dictionary<string, List<ParsedHeader>>();

                    bool wasCached = entries == null;
                    string inferenceToken = parsingRule.InferenceToken;
                    foreach (FASTAFileProteinEntry protein in Entries)
                    {
                        Dictionary<string, string> parsed = ParsingRule.Parse(protein.FastaDescription);
                        parsed[FASTANAME_META_KEY] = Name;
                        parsed[FASTAHEADER_META_KEY] = protein.FastaDescription;

                        string id = null;
                        if (parsed != null && parsed.TryGetValue(inferenceToken, out id))
                        {
                            if (!_idHeaderMap.ContainsKey(id))
                            {
                                _idHeaderMap[id] = new List<ParsedHeader>();
                            }
                            _idHeaderMap[id].Add(new ParsedHeader(parsed));
                        }
                    }
                    if (wasCached)
                    {
                        clearCache();
                    }
                }
                return _idHeaderMap;
            }
        }

        /// <summary>
        /// Joins the metaKey values of all headers sharing the ID with ";", skipping headers
        /// without the key: values "A" and "B" give "A;B". An unknown ID, or no header with the
        /// key, gives an empty string.
        /// </summary>
        public string getMetaValue(string inferenceId, string metaKey)
        {
            StringBuilder builder = new StringBuilder();
            List<ParsedHeader> headers = null;
            string seperator = "";
            if (IDHeaderMap.TryGetValue(inferenceId, out headers))
            {
                foreach (ParsedHeader header in headers)
                {
                    string val = null;
                    if (header.TryGetValue(metaKey, out val))
                    {
                        builder.Append(seperator);
                        builder.Append(val);
                        seperator = ";";
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Each entry does the replacement itself; every entry must be a FASTAFileProteinEntry.
        /// </summary>
        public void ReplaceIsolycineWithLycine()
        {
            foreach (IProtein protein in Entries)
            {
                ((FASTAFileProteinEntry)protein).ReplaceIsolycineWithLycine();
            }
        }

        /// <summary>
        /// Can be null
        /// </summary>
        public ParsedHeader getMergedHeaderMeta(string inferenceId)
        {
            // Returns null for an unknown ID.
            List<ParsedHeader> headers = null;

            ParsedHeader mergedHeader = null;
            if (IDHeaderMap.TryGetValue(inferenceId, out headers))
            {
				if (headers.Count > 0)
				{
					// Starts from a copy so that merging does not change the header stored in
					// IDHeaderMap; later headers are merged with "," as the separator.
					mergedHeader = new ParsedHeader(headers[0]);
					for (int i = 1; i < headers.Count; i++)
					{
						mergedHeader.Merge(headers[i], ",");
					}
				}
            }
            return mergedHeader;
        }

        /// <summary>
        /// Returns null for an unknown ID; otherwise copies of the headers, so callers can change
        /// them without touching the cached map.
        /// </summary>
        public List<ParsedHeader> getHeaderMeta(string inferenceId)
        {
            List<ParsedHeader> headers = null;

            if (IDHeaderMap.TryGetValue(inferenceId, out headers))
            {
                List<ParsedHeader> copy = new List<ParsedHeader>();
                foreach (ParsedHeader header in headers)
                {
                    copy.Add(new ParsedHeader(header));
                }
                headers = copy;
            }
            return headers;
        }

        public IProtein[] Proteins
        {
            get { return Entries; }
        }

        public DateTime? DateCreated
        {
            get { return dateCreated; }
        }

        public DateTime? DateModified
        {
            get { return dateChanged; }
        }

        /// <summary>
        /// Returns null when ProteinIndex is outside Proteins; otherwise a view of Length residues
        /// starting at Offset in that protein.
        /// </summary>
        public PeptideStringSequence getPeptideSequence(DigestPeptide peptide)
        {
            if (peptide.ProteinIndex >= 0 && peptide.ProteinIndex < Proteins.Length)
                return new PeptideStringSequence(Proteins[peptide.ProteinIndex], peptide.Offset, peptide.Length);
            else
                return null;
        }

        /// <summary>
        /// Proteins is indexed directly, so a ProteinIndex outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool isDecoy(DigestPeptide peptide)
        {
            return Proteins[peptide.ProteinIndex].IsDecoy;
        }

        /// <summary>
        /// Fisher–Yates shuffle with a fixed seed of 24, so the same input order gives the same
        /// permutation. With 3 entries it swaps position 2 with a random k in 0..2, then position 1
        /// with a k in 0..1. The cached Entries array is reordered in place.
        /// </summary>
        public void ShuffleProteins()
        {
            Random random = new Random(24);
            int n = Proteins.Length;
            while (n > 1)
            {
                n--;
                int k = random.Next(n + 1);
                IProtein value = Proteins[k];
                Proteins[k] = Proteins[n];
                Proteins[n] = value;
            }
            ApplyProteinIndices();
        }

        /// <summary>
        /// Sets each protein's Index to its array position, so Index matches the order again after
        /// a reorder such as ShuffleProteins.
        /// </summary>
        public void ApplyProteinIndices()
        {
            for (int index = 0; index < Proteins.Length; index++)
                Proteins[index].Index = index;
        }

        /// <summary>
        /// Pairs one header with a rule so that parsing can be started through the static Process;
        /// Parsed stays null until parse has run.
        /// </summary>
        private class FASTAHeaderParsingTask
        {
            FASTAParsingRule rule;
            Dictionary<string, string> parsed;
            string header;
            public FASTAHeaderParsingTask(FASTAParsingRule rule, string header)
            {
                this.rule = rule;
                this.header = header;
            }

            public void parse()
            {
                this.parsed = rule.Parse(header);
            }

            public Dictionary<string, string> Parsed
            {
                get
                {
                    return this.parsed;
                }
            }

            public static void Process(FASTAHeaderParsingTask task)
            {
                task.parse();
            }
        }

        /// <summary>
        /// Entries are dropped only when a file path exists, because only then can loadEntries read
        /// them back. Metadata and lookup maps are kept.
        /// </summary>
        public void clearCache()
        {
            if (filePath != null)
            {
                entries = null;
            }
        }

        public string FilePath
        {
            get { return filePath; }
        }
        public FASTAParsingRule ParsingRule
        {
            get { return parsingRule; }
            set { parsingRule = value; }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string OriginalFileName
        {
            get
            {
                return originalFileName;
            }
        }

        public int NrOfEntries
        {
            get
            {
                return nrOfEntries;
            }
        }

        public string Organism
        {
            get
            {
                return organism;
            }
            set
            {
                organism = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Loads only when entries is null. If loading was cancelled, entries stay null and the
        /// event is skipped. The flag is reset so the next call is not affected.
        /// </summary>
        public void load()
        {
            if (entries == null)
            {
                entries = loadEntries();
            }
            if (FinishedLoading != null && !loadingCanceled)
            {
                FinishedLoading(this, null);
            }
            loadingCanceled = false;
        }

        public void cancelLoading()
        {
            loadingCanceled = true;
        }

        /// <summary>
        /// Re-reads the whole file into this instance. loadFromStream overwrites metadata and the
        /// parsing rule from the file, so the rule held before is put back, and a rule set through
        /// ParsingRule survives the reload. Returns null for RAW instances, stream-based instances
        /// or a missing file.
        /// </summary>
        private IProtein[] loadEntries()
        {
            if (fileVersion >= FASTAFileVersion.V1 && filePath != null && File.Exists(filePath))
            {
                Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    FASTAParsingRule backedUpRule = parsingRule;
                    loadFromStream(fileStream, false, this);
                    if(backedUpRule != null)
                    {
                        this.parsingRule = backedUpRule;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    fileStream.Close();
                }
                return entries;
            }
            else
                return null;
        }
        /// <summary>
        /// saves a file at its current file path
        /// </summary>
        public void save()
        {
            // Does nothing without a file path. For an instance from fromTextFile the path is the
            // text source, so "p.fasta" is saved as "p.fasta.bgsfasta", and the instance then
            // points at that file.
            if (filePath != null)
            {
                saveAs(filePath);
            }
        }

        /// <summary>
        /// Writes each stored header line as is, followed by the sequence in lines of 60 residues.
        /// With reverse set, each sequence is reversed and its header is tagged.
        /// </summary>
        public void exportAsFASTA(string destination, bool reverse = false)
        {
            StreamWriter writer = new StreamWriter(destination);
            foreach (FASTAFileProteinEntry entry in Entries)
            {
                string header = entry.FastaDescription;
                if (reverse)
                {
                    // ">sp|X1|..." becomes ">sp|RevX1|..."; headers with other prefixes are
                    // written unchanged.
                    header = header.Replace(">sp|", ">sp|Rev").Replace(">tr|", ">tr|Rev");
                }
                writer.WriteLine(header);
                foreach (string seqPart in EnvironmentVariables.Util.SplitStringToEqualParts(reverse ? reverseSequence(entry.Sequence) : entry.Sequence, 60))
                {
                    writer.WriteLine(seqPart);
                }

            }
            writer.Close();
        }


        /// <summary>
        /// Builds the reversed string one character at a time: "MKV" becomes "VKM".
        /// </summary>
        string reverseSequence(string sequence)
        {
            string reversed = "";
            for (int i = sequence.Length - 1; i >= 0; i--)
            {
                reversed += sequence[i];
            }
            return reversed;
        }
        /// <summary>
        /// Writes a tab-separated table: one column for each key parsed from the first entry's
        /// header, then Sequence. At least one entry is needed. A key missing from the first header
        /// gets no column; a key missing from a later header gives an empty cell.
        /// </summary>
        public void exportTable(string destination)
        {
            StreamWriter writer = new StreamWriter(destination);
            IProtein[] proteins = Entries;
            FASTAParsingRule parsingRule = this.parsingRule;
            HashSet<string> keys = new HashSet<string>(parsingRule.Parse(((FASTAFileProteinEntry)proteins[0]).FastaDescription).Keys);

            string line = "";
            string sep = "";
            // The same HashSet is iterated for the title row and every data row, so the columns
            // line up.
            foreach (string key in keys)
            {
                line += sep + key;
                sep = "\t";
            }
            line += sep + "Sequence";
            writer.WriteLine(line);
            foreach (FASTAFileProteinEntry protein in proteins)
            {
                StringBuilder builder = new StringBuilder();
                sep = "";
                foreach (string key in keys)
                {
                    string val = "";
                    if (!parsingRule.Parse(protein.FastaDescription).TryGetValue(key, out val))
                    {
                        val = "";
                    }
                    builder.Append(sep);
                    builder.Append(val);
                    sep = "\t";
                }
                builder.Append(sep);
                builder.Append(protein.Sequence);

                writer.WriteLine(builder.ToString());
            }
            writer.Close();
        }

        /// <summary>
        /// saves a file to a given destination and changes its file path
        /// </summary>
        /// <param name="destination"></param>
        public void saveAs(string destination)
        {
            // The check lowercases the destination, so ".BGSFASTA" is also accepted.
            if (!destination.ToLower().EndsWith(FASTAFILEEXTENSION))
            {
                destination += FASTAFILEEXTENSION;
            }
            // For a new file, dateCreated takes the previous modification date. If that is null,
            // saveAs(Stream) sets both dates to now.
            if (!File.Exists(destination))
            {
                dateCreated = dateChanged;
            }
            // Writing goes to a temporary file first, so an existing destination is deleted only
            // after the new content is complete.
            string tmpDestination = destination + "tmp";
            // The count is stored in the metadata, so it is refreshed from the entries before
            // writing.
            nrOfEntries = Entries.Length;
            Stream fileStream = null;
            try
            {
                fileStream = new FileStream(tmpDestination, FileMode.Create, FileAccess.Write, FileShare.None);
                saveAs(fileStream);
                fileStream.Close();
                fileStream = null;
                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }
                File.Move(tmpDestination, destination);
                // After success the instance points at the new file and counts as V1, so later
                // reloads and clearCache use it.
                filePath = destination.Replace("/", "\\");
                fileVersion = FASTAFileVersion.V1;
            }
            catch
            {
                // The error reaches the caller, and a half-written temporary file is removed.
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                if (File.Exists(tmpDestination))
                {
                    File.Delete(tmpDestination);
                }
                throw;
            }
            finally
            {
                // After a successful write fileStream is already null, so this closes only a
                // stream left open on an unexpected path.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
        /// <summary>
        /// Writes the layout loadFromStream expects, and the field order must match it. Strings are
        /// prefixed with their byte count. parsingRule must be set. Both dates are filled in before
        /// writing, so the .Value reads below have a value.
        /// </summary>
        public void saveAs(Stream stream)
        {
            dateChanged = DateTime.Now;
            dateCreated = dateCreated == null ? dateChanged : dateCreated;
            FASTAFileVersion[] availableVersions = (FASTAFileVersion[])Enum.GetValues(typeof(FASTAFileVersion));
            // The newest enum value is written, so new files are V1.
            FASTAFileVersion thisVersion = availableVersions[availableVersions.Length - 1];
            byte[] data = null;
            int nameLengthData = 0;
            int originalNameLengthData = 0;
            int organismLengthData = 0;
            int descriptionLengthData = 0;
            int parsingRuleDataLength = 0;
            int dateCreatedDataLength = 0;
            int dateChangedDataLength = 0;

            BinaryConverter.write(stream, BinaryConverter.toByte((int)thisVersion));

            data = BinaryConverter.toByte(name);
            nameLengthData = data.Length;
            BinaryConverter.write(stream, BinaryConverter.toByte(nameLengthData));
            BinaryConverter.write(stream, data);

            data = BinaryConverter.toByte(originalFileName);
            originalNameLengthData = data.Length;
            BinaryConverter.write(stream, BinaryConverter.toByte(originalNameLengthData));
            BinaryConverter.write(stream, data);

            data = BinaryConverter.toByte(organism);
            organismLengthData = data.Length;
            BinaryConverter.write(stream, BinaryConverter.toByte(organismLengthData));
            BinaryConverter.write(stream, data);

            data = BinaryConverter.toByte(description);
            descriptionLengthData = data.Length;
            BinaryConverter.write(stream, BinaryConverter.toByte(descriptionLengthData));
            BinaryConverter.write(stream, data);

            // Written without a length prefix. Only the path overload refreshes it first;
            // loadFromStream replaces it with the number actually read when it loads entries.
            BinaryConverter.write(stream, BinaryConverter.toByte(nrOfEntries));

            data = BinaryConverter.toByte(parsingRule.getParsableString());
            parsingRuleDataLength = data.Length;
            BinaryConverter.write(stream, BinaryConverter.toByte(parsingRuleDataLength));
            BinaryConverter.write(stream, data);

            data = BinaryConverter.objectToByte(dateCreated.Value);
            dateCreatedDataLength = data.Length;
            BinaryConverter.write(stream, BinaryConverter.toByte(dateCreatedDataLength));
            BinaryConverter.write(stream, data);

            data = BinaryConverter.objectToByte(dateChanged.Value);
            dateChangedDataLength = data.Length;
            BinaryConverter.write(stream, BinaryConverter.toByte(dateChangedDataLength));
            BinaryConverter.write(stream, data);

            // Entries are compressed into memory first, because the compressed length has to come
            // before the block so the reader can limit decompression to it.
            MemoryStream memoryStream = new MemoryStream();
            // leaveOpen is true so memoryStream can still be read after the GZip stream is closed.
            GZipStream compressedProteinStream = new GZipStream(memoryStream, CompressionMode.Compress, true);

            foreach (FASTAFileProteinEntry entry in Entries)
            {
                data = BinaryConverter.toByte(entry.FastaDescription);
                int entryHeaderLength = data.Length;
                BinaryConverter.write(compressedProteinStream, BinaryConverter.toByte(entryHeaderLength));
                BinaryConverter.write(compressedProteinStream, data);

                data = BinaryConverter.toByte(entry.Sequence);
                int entrySequenceLength = data.Length;
                BinaryConverter.write(compressedProteinStream, BinaryConverter.toByte(entrySequenceLength));
                BinaryConverter.write(compressedProteinStream, data);
            }
            // Closing the GZip stream writes its last compressed bytes; only then is the memory
            // content complete.
            compressedProteinStream.Close();
            data = memoryStream.ToArray();
            memoryStream.Close();
            BinaryConverter.write(stream, BinaryConverter.toByte(data.Length));
            BinaryConverter.write(stream, data);
        }

        /// <summary>
        /// Reads the version and the metadata into usedInstance, or into a new instance. Version
        /// RAW returns null. With onlyHeader set, reading stops after the metadata, and the entries
        /// of a reused instance are left as they were.
        /// </summary>
        public static ManagedFASTAFile loadFromStream(Stream stream, bool onlyHeader = true, ManagedFASTAFile usedInstance = null)
        {
            byte[] data = new byte[1024];
            int version = BinaryConverter.readInt(stream);
            // Values 0 and 1 pass and 2 or more throw. A negative value passes this check, is
            // lower than V1 below, and returns null.
            if (version >= Enum.GetValues(typeof(FASTAFileVersion)).Length)
                throw new FormatException("FASTA file version is not recognized");
            FASTAFileVersion fileVersion = (FASTAFileVersion)version;
            if (fileVersion >= FASTAFileVersion.V1)
            {
                ManagedFASTAFile file;
                if (usedInstance == null)
                    file = new ManagedFASTAFile();
                else file = usedInstance;
                // Cleared so that a cancel from an earlier load does not stop this one.
                file.loadingCanceled = false;
                file.fileVersion = fileVersion;
                int dataLength = 0;
                dataLength = BinaryConverter.readInt(stream);
                file.name = BinaryConverter.readString(stream, dataLength);

                dataLength = BinaryConverter.readInt(stream);
                file.originalFileName = BinaryConverter.readString(stream, dataLength);

                dataLength = BinaryConverter.readInt(stream);
                file.organism = BinaryConverter.readString(stream, dataLength);

                dataLength = BinaryConverter.readInt(stream);
                file.description = BinaryConverter.readString(stream, dataLength);

                file.nrOfEntries = BinaryConverter.readInt(stream);
                dataLength = BinaryConverter.readInt(stream);
                file.parsingRule = FASTAParsingRule.ParseString(BinaryConverter.readString(stream, dataLength));
                dataLength = BinaryConverter.readInt(stream);
                file.dateCreated = (DateTime)BinaryConverter.readObject(stream, dataLength, typeof(DateTime));
                dataLength = BinaryConverter.readInt(stream);
                file.dateChanged = (DateTime)BinaryConverter.readObject(stream, dataLength, typeof(DateTime));

                // The reader starts from this position: the block length prefix comes next.
                file.PROTEINDATAOFFSET = stream.Position;
                if (!onlyHeader)
                {
                    List<IProtein> proteinEntries = new List<IProtein>(file.nrOfEntries);
                    // The reader consumes the block length prefix itself. The last argument is
                    // passed on to the fixed-length wrapper; the caller still closes the
                    // underlying stream.
                    ManagedFASTAProteinReader reader = new ManagedFASTAProteinReader(stream, file, true);
                    FASTAFileProteinEntry entry = null;
                    int loadCount = 0;
                    // The cancel flag is tested after each Read, so one more entry is read but not
                    // added once loading is cancelled.
                    while ((entry = reader.Read()) != null && !file.loadingCanceled)
                    {
                        proteinEntries.Add(entry);

                        // For 1000 entries this reports (1,1000) through (1000,1000).
                        if (usedInstance != null && usedInstance.DataEntriesLoading != null)
                            usedInstance.DataEntriesLoading(usedInstance, new Tuple<int, int>(++loadCount, usedInstance.nrOfEntries));
                    }
                    reader.Close();
                    file.entries = proteinEntries.ToArray();
                    // Replaces the stored count with the number actually read.
                    file.nrOfEntries = file.entries.Length;
                    // After a cancel, entries are null while nrOfEntries keeps the number read
                    // before the cancel.
                    if (file.loadingCanceled)
                        file.entries = null;

                }
                return file;
            }
            else return null;
        }

        /// <summary>
        /// Opens a new read-only stream at the data offset; the reader closes it on Close. Needs a
        /// file path and an offset from an earlier metadata read. The caller must call Close.
        /// </summary>
        public ManagedFASTAProteinReader getProteinReader()
        {
            return new ManagedFASTAProteinReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read) { Position = PROTEINDATAOFFSET }, this, false);
        }

        /// <summary>
        /// Reads a plain FASTA text file into memory and marks it RAW. Name and original name are
        /// the file name with its extension. parsingRule is not set here, so it must be assigned
        /// through ParsingRule before lookups, export or saving.
        /// </summary>
        public static ManagedFASTAFile fromTextFile(string source)
        {

            ManagedFASTAFile file = new ManagedFASTAFile();
            FASTAFileProteinEntry[] entries = readProteinEntries(source, file);
            file.entries = entries;
            file.name = new FileInfo(source).Name;
            file.filePath = source.Replace("/", "\\");
            file.organism = "Unknown";
            file.description = "";
            file.nrOfEntries = entries.Length;
            file.fileVersion = FASTAFileVersion.RAW;
            file.originalFileName = new FileInfo(source).Name;
            return file;
        }

        /// <summary>
        /// Lines are trimmed. A line starting with "&gt;" begins an entry, and the lines after it
        /// are joined into its sequence. Lines before the first header are ignored. An entry is
        /// stored when the next header appears, even with an empty sequence, but the last entry
        /// only if its sequence is not empty. For "&gt;a", "MK", "V", "&gt;b": a gets "MKV" at
        /// index 0, and b is dropped.
        /// </summary>
        private static FASTAFileProteinEntry[] readProteinEntries(string txtSource, ManagedFASTAFile parent)
        {
            StreamReader fastaReader = new StreamReader(txtSource);
            string line = "";
            string header = null;
            StringBuilder sequenceBuilder = null;
            List<FASTAFileProteinEntry> list = new List<FASTAFileProteinEntry>();
            while ((line = fastaReader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.StartsWith(">"))
                {
                    if (header != null && sequenceBuilder != null)
                    {

                        // list.Count gives each entry its position as index.
                        list.Add(new FASTAFileProteinEntry(header, sequenceBuilder, list.Count, parent, false));
                    }
                    header = line;
                    sequenceBuilder = new StringBuilder();
                }
                else
                {
                    if (sequenceBuilder != null)
                        sequenceBuilder.Append(line);
                }
            }
            if (header != null && sequenceBuilder != null && sequenceBuilder.Length > 0)
            {
                list.Add(new FASTAFileProteinEntry(header, sequenceBuilder, list.Count, parent, false));
            }
            fastaReader.Close();
            return list.ToArray();
        }

        /// <summary>
        /// Treats the whole set as a single protein group.
        /// </summary>
        public static ParsedHeader gatherAllCombinedMeta(HashSet<string> allProteins, ManagedFASTAFile[] fastas, bool onlyPerfectMatch = true, bool collapseUnique = true)
        {
            return gatherAllCombinedMeta(new List<HashSet<string>>() { allProteins }, fastas, onlyPerfectMatch, true);
        }

        /// <summary>
        /// Splits on ",", ";" and "|" and looks up every accession in every file. A protein found
        /// in several files is added once per file, in file order, then accession order. Empty
        /// pieces, such as between ";;", are looked up as well.
        /// </summary>
        public static List<IProtein> getAllProteins(ManagedFASTAFile[] fastas, string proteinGroup)
        {
            string[] proteins = proteinGroup.Split(',', ';', '|');
            List<IProtein> allProteins = new List<IProtein>();
            foreach (ManagedFASTAFile f in fastas)
            {
                foreach (string accession in proteins)
                {
                    IProtein protein = null;
                    if (f.TryGetProtein(accession, out protein))
                    {
                        allProteins.Add(protein);
                    }
                }
            }
            return allProteins;
        }

        /// <summary>
        /// Groups are separated by "|" and accessions by ";". One leading and one trailing ";" are
        /// removed: ";A;B|C;" gives {A,B} and {C}.
        /// </summary>
        public static ParsedHeader gatherAllCombinedMeta(string groupID, ManagedFASTAFile[] fastas, bool onlyPerfectMatch = true, bool collapseUnique = true)
        {
            groupID = groupID.StartsWith(";") ? groupID.Substring(1) : groupID;
            groupID = groupID.EndsWith(";") ? groupID.Substring(0, groupID.Length-1) : groupID;
            string[] mergedGroups = groupID.Split('|');
            List<HashSet<string>> list = new List<HashSet<string>>();

            foreach (string group in mergedGroups)
            {
                HashSet<string> accessionSet = new HashSet<string>(group.Split(';'));
                list.Add(accessionSet);
            }
            return gatherAllCombinedMeta(list, fastas, onlyPerfectMatch, collapseUnique);
        }

        /// <summary>
        /// Returns null when fastas is null. For each accession, the first file that knows it
        /// supplies its merged header. Once resolved, the accession is skipped in later files and
        /// in later groups. Accession headers are merged with ";" into a group header, and the
        /// non-empty group headers are merged with "|".
        /// </summary>
        public static ParsedHeader gatherAllCombinedMeta(List<HashSet<string>> allProteinGroups, ManagedFASTAFile[] fastas, bool onlyPerfectMatch = true, bool collapseUnique = true)
        {
			ParsedHeader combinedMeta = null;
            if (fastas != null)
            {
                HashSet<string> resolvedProteins = new HashSet<string>();

                List<ParsedHeader> metaList = new List<ParsedHeader>();
                int total = 0;
                foreach (HashSet<string> proteinGRoup in allProteinGroups)
                {
                    ParsedHeader proteinGroupHeader = new ParsedHeader();
                    // total counts every accession of every group, so an accession in two groups
                    // counts twice but can resolve only once.
                    total += proteinGRoup.Count;
                    foreach (string accession in proteinGRoup)
                    {
                        ParsedHeader proteinMeta = new ParsedHeader();
                        foreach (ManagedFASTAFile f in fastas)
                        {
                            if (f != null)
                            {
                                ParsedHeader tmp = null;
                                if (!resolvedProteins.Contains(accession))
                                {
                                    if ((tmp = f.getMergedHeaderMeta(accession)) != null)
                                    {
                                        proteinMeta.Merge(tmp, ",");
                                        resolvedProteins.Add(accession);
                                    }
                                }
                            }
                        }
                        proteinGroupHeader.Merge(proteinMeta, ";");
                    }
                    if (proteinGroupHeader.Count > 0)
                    {
                        metaList.Add(proteinGroupHeader);
                    }
                }


                combinedMeta = new ParsedHeader();
                foreach(ParsedHeader meta in metaList)
                {
                    combinedMeta.Merge(meta, "|");
                }

                // With onlyPerfectMatch, any unresolved accession makes the result null. For {A,B}
                // and {C} with C unknown, 2 of 3 resolve.
                if (!resolvedProteins.Count.Equals(total) && onlyPerfectMatch)
                {
                    combinedMeta = null;
                }
                else if (collapseUnique)
                {
                    combinedMeta = CollapseUnique(combinedMeta);
					allKeywordTokens(fastas);
                }
            }
			// Fills in every keyword from every file's rule that is missing; a null result stays
			// null.
			combinedMeta = enrichMissingValues(combinedMeta, fastas);
			return combinedMeta;
        }

		/// <summary>
		/// Adds an empty value for each keyword of any non-null file's rule that h lacks, changing
		/// h in place and returning it. A null h or fastas passes through.
		/// </summary>
		public static ParsedHeader enrichMissingValues(ParsedHeader h, ManagedFASTAFile[] fastas)
		{
			if (h != null && fastas != null)
			{
				HashSet<string> tokens = allKeywordTokens(fastas);

				
                foreach(string s in tokens)
				{
					if (!h.ContainsKey(s))
					{
						h[s] = "";
					}
				}
			}
			return h;
		}

		/// <summary>
		/// Every non-null file must have a parsing rule, or reading Keywords fails.
		/// </summary>
		public static HashSet<string> allKeywordTokens(ManagedFASTAFile[] fastas)
		{
			HashSet<string> tokens = new HashSet<string>();
			foreach (ManagedFASTAFile f in fastas)
			{
				if (f != null)
				{
					tokens.UnionWith(f.ParsingRule.Keywords);
				}
			}
			return tokens;
		}

        /// <summary>
        /// Equal means same organism, same entry count and the same set of header strings.
        /// Sequences and order are not compared, and duplicate headers count once. Both instances
        /// may load their entries from disk.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ManagedFASTAFile)
            {
                ManagedFASTAFile other = (ManagedFASTAFile)obj;
                if (other.Organism != this.Organism || other.NrOfEntries != this.NrOfEntries)
                    return false;
                HashSet<string> thisDescriptions = new HashSet<string>(Entries.Select(x => x.FastaDescription));
                HashSet<string> otherDescriptions = new HashSet<string>(other.Entries.Select(x => x.FastaDescription));
                return thisDescriptions.SetEquals(otherDescriptions);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// Splits each value on ";", "|" and ","; if all the pieces are identical the single piece
        /// is kept, otherwise the value is unchanged. "X;X|X" gives "X", "X;Y" stays. An empty
        /// value stays empty.
        /// </summary>
        public static ParsedHeader CollapseUnique(ParsedHeader header)
        {
            ParsedHeader collapsedHeader = new ParsedHeader();
            foreach (KeyValuePair<string, string> pair in header)
            {
                HashSet<string> set = new HashSet<string>(pair.Value.Split(';', '|', ','));
                if (set.Count == 1)
                {
                    collapsedHeader[pair.Key] = set.First();
                }
                else
                {
                    collapsedHeader[pair.Key] = pair.Value;
                }
            }
            return collapsedHeader;
        }

        /// <summary>
        /// Reads the compressed block one entry at a time instead of loading the whole array.
        /// </summary>
        public class ManagedFASTAProteinReader
        {
            internal ManagedFASTAProteinReader(Stream fileStream, ManagedFASTAFile parent, bool leaveStreamOpen)
            {
                this.parent = parent;
                // The block's byte length comes first; the fixed-length wrapper stops the GZip
                // stream from reading past the block.
                int blockBytes = BinaryConverter.readInt(fileStream);
                stream = new GZipStream(new CustomDataStructures.FixedLengthReadStream(fileStream, blockBytes, leaveStreamOpen), CompressionMode.Decompress, false);
            }
            GZipStream stream = null;
            ManagedFASTAFile parent;
            /// <summary>
            /// Counts the entries returned, so each gets its position; entries with empty sequences
            /// are skipped without using a number.
            /// </summary>
            int index = 0;
            /// <summary>
            /// Can be called more than once; the first call closes the decompression stream and
            /// releases the parent.
            /// </summary>
            public void Close()
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                    parent = null;
                }
            }

            /// <summary>
            /// Returns the next entry with a non-empty sequence, or null at the end.
            /// </summary>
            public FASTAFileProteinEntry Read()
            {
                FASTAFileProteinEntry result = null;
                try
                {
                    do
                    {
                        int dataLength = BinaryConverter.readInt(stream);
                        // A header length of zero or less ends reading with a null result.
                        if (dataLength <= 0)
                            break;
                        byte[] data = new byte[dataLength];
                        string header = BinaryConverter.readString(BinaryConverter.read(stream, ref data, dataLength), dataLength);
                        dataLength = BinaryConverter.readInt(stream);
                        int readBytesLeft = dataLength;
                        MemoryStream temp = new MemoryStream(dataLength);
                        // A single read may return fewer bytes than asked for, so reading repeats
                        // until the sequence length is reached or the stream returns nothing.
                        while (readBytesLeft > 0)
                        {
                            int toRead = Math.Min(readBytesLeft, MAXBYTESTOREAD);
                            byte[] _data = new byte[toRead];
                            int read = stream.Read(_data, 0, _data.Length);
                            if (read <= 0)
                                break;
                            temp.Write(_data, 0, read);
                            readBytesLeft -= read;
                        }
                        string sequence = BinaryConverter.readString(temp.ToArray(), dataLength);
                        // An empty sequence is skipped, and the loop goes on to the next
                        // header/sequence pair.
                        if (sequence.Length > 0)
                            result = new FASTAFileProteinEntry(header, sequence, index++, parent, false);
                        temp.Close();
                    }
                    while (result == null);

                }
                catch
                {
                    // return if all protein data has been read (or if an exception occured)
                }
                return result;
            }
        }
    }
}
