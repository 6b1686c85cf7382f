/*
 * Keeps one shared manager for a folder of .bgsfasta files and a file-backed set of named FASTA
 * header parsing rules. buildInstance creates it once. The constructor loads the rule file,
 * writing a default one if it is absent, then starts a folder watcher and scans the folder. Every
 * create or delete event from the watcher rescans the folder. Loaded files are grouped by
 * lower-cased, trimmed original file name under fastaFilesLock, and each rule change is written
 * straight back to the rule file and refreshes the lower-case keyword map. KeywordMightyEnumMap
 * links six keyword names to EnumMTFKeys values in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProteomicsTools.TransferObjects.Parsing;
using System.IO;
using CachingFramework;
using ProteomicsTools.TransferObjects;
using EnvironmentVariables;
using TokenizedParsingEditor;

namespace ProteomicsTools.Parser.Fasta
{
    public class FASTADBManager
    {
        /// <summary>
        /// Raised at most once: OnInstanceCreated clears all handlers after the first instance is
        /// built, so handlers subscribed later are never called.
        /// </summary>
        public static event EventHandler<FASTADBManager> InstanceCreated = null;

        private static FASTADBManager instance;

        private BufferedFileSystemWatch watcher;

        private String parsingRuleDBFile = "";
        private String fastaDBFolder = "";
        /// <summary>
        /// Key is OriginalFileName lower-cased and trimmed; the value is a list because several
        /// files can share that name. The map is rebuilt and read only under fastaFilesLock.
        /// </summary>
        private Dictionary<String, List<ManagedFASTAFile>> fastaFilesByOriginalName = new Dictionary<string, List<ManagedFASTAFile>>();
        private readonly object fastaFilesLock = new object();

        /// <summary>
        /// Maps rule name to rule. Premade rules are put again on every initializeRuleDB, so they
        /// replace any loaded entry with the same name.
        /// </summary>
        private Dictionary<String, FASTAParsingRule> ruleDB = new Dictionary<string, FASTAParsingRule>();

        // A mapping from the lower case keyword to the normal form.
        private Dictionary<String, String> keywords = new Dictionary<string, string>();


        // Contains all premade rule keys
        private HashSet<String> premaderules = new HashSet<string>();

        /// <summary>
        /// UNIPROT and WORMPEP are the keys the premade rules are stored under in ruleDB and
        /// premaderules.
        /// </summary>
        public static string UNIPROT = "UniProt FASTA";
        public static string WORMPEP = "WormPep FASTA";
        public static string MAXQUANT_CONT = "MaxQuant Contaminents";

        /// <summary>
        /// Rules are loaded first. The watcher is then enabled and its handlers attached before the
        /// first folder scan runs.
        /// </summary>
        private FASTADBManager(String fastaDBFolder, String parsingRuleDBFile)
        {
            this.parsingRuleDBFile = parsingRuleDBFile;

            this.fastaDBFolder = fastaDBFolder;

            this.initializeRuleDB(this.parsingRuleDBFile);
            watcher = new BufferedFileSystemWatch(fastaDBFolder);
            watcher.EnableRaisingEvents = true;

            watcher.Deleted += watcher_Deleted;

            watcher.Created += watcher_Created;

            this.populateFASTADB();          
        }

        /// <summary>
        /// Passes the instance as both sender and argument, then drops every handler so the event
        /// cannot fire again.
        /// </summary>
        private static void OnInstanceCreated(FASTADBManager instance)
        {
            if (InstanceCreated != null)
                InstanceCreated(instance, instance);
            InstanceCreated = null;
        }

        public String FASTADBFolder
        {
            get { return fastaDBFolder; }
        }

        public static bool HasInstanceBeenCreated
        {
            get
            {
                return instance != null;
            }
        }

        /// <summary>
        /// Each delete event triggers a full rescan of the folder rather than removing a single
        /// entry.
        /// </summary>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            this.populateFASTADB();
        }

        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            this.populateFASTADB();            
        }


        /// <summary>
        /// Throws until buildInstance has run once; SyncBGSOfficialFASTA depends on this order.
        /// </summary>
        public static FASTADBManager getInstance()
        {
            if (instance == null)
                throw new NullReferenceException("FASTADBManager needs to be initialized first!");

            return instance;
        }

        /// <summary>
        /// Overwrites any rule of the same name and stamps the name into the rule. It then rewrites
        /// the whole rule file, which also refreshes the keyword map.
        /// </summary>
        public void AddRule(String name, FASTAParsingRule rule)
        {
            rule.RuleName = name;
            ruleDB[name] = rule;
            this.saveRuleDB();
        }

        /// <summary>
        /// Dictionary.Remove ignores a missing name, and the file is rewritten anyway. A premade
        /// name removed here is put back by the next initializeRuleDB.
        /// </summary>
        public void RemoveRule(String name)
        {
            ruleDB.Remove(name);
            this.saveRuleDB();
        }

        public bool ContainsRuleByName(String name)
        {
            return ruleDB.ContainsKey(name);
        }


        /// <summary>
        /// Returns the live dictionary. Edits made through it reach the file only when AddRule or
        /// RemoveRule next saves.
        /// </summary>
        public Dictionary<String, FASTAParsingRule> FASTAParsingRuleDB{
            get{
                return ruleDB;
            }
        }

        /// <summary>
        /// Builds a new set of the stored original-case keywords, one for each case-insensitive
        /// spelling.
        /// </summary>
        public HashSet<String> AllUsedKeywords
        {
            get
            {
                return new HashSet<string>(keywords.Values);
            }
        }



        /// <summary>
        /// Rebuilds the map from scratch from every .bgsfasta file in the folder and its
        /// subfolders. A file that throws while loading is skipped without notice and simply does
        /// not appear in the lists. The lock serialises rescans from watcher events with readers.
        /// </summary>
        private void populateFASTADB()
        {
            lock (fastaFilesLock)
            {

                fastaFilesByOriginalName.Clear();
                foreach (String file in Directory.EnumerateFiles(fastaDBFolder, "*.bgsfasta", SearchOption.AllDirectories))
                {
                    try
                    {
                        ManagedFASTAFile fFile = new ManagedFASTAFile(file, true);
                        String lower = fFile.OriginalFileName.ToLower().Trim();

                        if (!fastaFilesByOriginalName.ContainsKey(lower)){
                            fastaFilesByOriginalName[lower] = new List<ManagedFASTAFile>();
                        }

                        fastaFilesByOriginalName[lower].Add(fFile);

                    }
                    catch { }


                }
            }
        }
        /// <summary>
        /// Copies every group into a new list under the lock. The order follows dictionary
        /// enumeration.
        /// </summary>
        public List<ManagedFASTAFile> getAllManagedFASTAFiles()
        {
            List<ManagedFASTAFile> res = new List<ManagedFASTAFile>();
            lock (fastaFilesLock)
            {
                foreach (var kvp in fastaFilesByOriginalName)
                {
                    res.AddRange(kvp.Value);
                }
            }
            return res;
        }

        /// <summary>
        /// initPreMadeParsingRules runs before the save, so a newly created default file already
        /// holds the premade rules. It runs again after loading, so the premade definitions replace
        /// stored copies with the same name. Each stored entry maps a rule name to the bytes of its
        /// parsable string; entries that throw or parse to null are skipped.
        /// </summary>
        private void initializeRuleDB(String file = null)
        {
            // If parameter is null use default file
            file = file == null ? parsingRuleDBFile : file;

            initPreMadeParsingRules();

            // Initialize default if not existent
            if (!File.Exists(file))
            {
                saveRuleDB(file);   
            }
            
            // Load all fasta-parsing rules
            if (File.Exists(file))
            {
                // The whole file is copied into memory and closed before it is deserialised.
                FileStream fIn = new FileStream(file,
                    FileMode.Open, FileAccess.Read, FileShare.Read);
                MemoryStream copyTo = new MemoryStream();
                fIn.CopyTo(copyTo);
                fIn.Close();

                Dictionary<String, Byte[]> parsedDict = (Dictionary<String, Byte[]>)BinaryConverter.readObject(copyTo.ToArray(), typeof(Dictionary<String, Byte[]>));

                foreach (var kvp in parsedDict)
                {
                    try
                    {
                        var rule = FASTAParsingRule.ParseBytes(kvp.Value);
                        if (rule != null)
                        {
                            rule.RuleName = kvp.Key;
                            ruleDB[kvp.Key] = rule;
                        }
                    }
                    catch { 

                    }
                }
                copyTo.Close();
            }

            initPreMadeParsingRules();
            refreshKeywordTokens();
        }

        
        /// <summary>
        /// Maps each lower-case spelling to its original form. Predefined keywords go in first and
        /// rule keywords after, so a rule's spelling wins: predefined "Gene" followed by a rule
        /// keyword "GENE" leaves "gene" mapped to "GENE".
        /// </summary>
        private void refreshKeywordTokens()
        {
            keywords.Clear();

            foreach (String s in KeywordMightyEnumMap.PredefinedKeywords)
            {
                String low = s.ToLower();
                keywords[low] = s;
            }

            foreach (var rule in ruleDB.Values)
            {
                foreach (string s in rule.Keywords)
                {
                    String low = s.ToLower();
                    keywords[low] = s;
                }
            }
        }

        /// <summary>
        /// Uses the same lower-case, trimmed key as populateFASTADB, so "  Sample.FASTA" finds a
        /// file whose original name is "sample.fasta". Returns the stored list itself, or null when
        /// nothing matches.
        /// </summary>
        public List<ManagedFASTAFile> getFASTAByOriginalFileName(String filename)
        {
            String parsedLower = filename.ToLower().Trim();
            lock (fastaFilesLock)
            {
                if (fastaFilesByOriginalName.ContainsKey(parsedLower))
                {
                    return fastaFilesByOriginalName[parsedLower];
                }
            }

            return null;
        }

        /// <summary>
        /// Stores each rule as the bytes of its parsable string under its name and serialises the
        /// whole dictionary as one blob. FileMode.Create replaces any existing file.
        /// </summary>
        private void saveRuleDB(String file = null){
            // If parameter is null use default file
            file = file == null ? parsingRuleDBFile : file;

            MemoryStream memOut = new MemoryStream();

            Dictionary<String, byte[]> dictForBinary = new Dictionary<String,byte[]>();
            foreach (var kvp in ruleDB)
            {
                dictForBinary[kvp.Key] = BinaryConverter.toByte(
                    kvp.Value.getParsableString());
            }

            byte[] dictForBinarySer = BinaryConverter.objectToByte(dictForBinary);
            memOut.Write(dictForBinarySer, 0, dictForBinarySer.Length);

            // Reset Position or CopyTo will not anything
            memOut.Position = 0;
          
            Stream fOut = new FileStream(file,
                    FileMode.Create, FileAccess.Write, FileShare.None);
            memOut.CopyTo(fOut);
            memOut.Close();
            fOut.Close();

            // Rule keywords may have changed, so the keyword map is rebuilt after every save.
            refreshKeywordTokens();
        }

        public Boolean isPremadeRule(String key)
        {
            return premaderules.Contains(key);
        }

        /// <summary>
        /// Builds the two premade rules from '$'-delimited templates, passing allKeywords (the
        /// predefined keywords plus the extra names added here) as the known names. Both rules get
        /// "Accession" as their second argument; the UniProt one gets it through
        /// TranslateToKeywordToken(eg_proteinId). Each call creates new rule objects that replace
        /// those stored under UNIPROT and WORMPEP.
        /// </summary>
        private void initPreMadeParsingRules()
        {
            HashSet<String> allKeywords = new HashSet<string>(KeywordMightyEnumMap.PredefinedKeywords);
            allKeywords.Add("Sequence Version");
            allKeywords.Add("Protein Existence");
            allKeywords.Add("WBGene");
            allKeywords.Add("Locus");
            allKeywords.Add("Status");
            allKeywords.Add("UniProtId");
            allKeywords.Add("Database");

            ruleDB[UNIPROT] = new FASTAParsingRule(
                ParsingRule.generate (
            ">$[Database]$|$[Accession]$[UniProtId]$|$[Protein Name]$ $[Protein Description]$"
                + " OS=$[Organism]$ GN=$[Gene]$ PE=$[Protein Existence]$ SV=$[Sequence Version]$", allKeywords, '$', UNIPROT, false),
                KeywordMightyEnumMap.TranslateToKeywordToken(Data.TransitionMeasurement.EnumMTFKeys.eg_proteinId));

            // Example: >BMAA0000002 trx-1 WBGene00020105 locus:trx-1 thioredoxin family member (trx-1) status:Live UniProt:Q17665 protein_id:CCD62369.1            
            ruleDB[WORMPEP] = new FASTAParsingRule(
                ParsingRule.generate(
                ">$[Accession]$ $[Gene]$ WBGene$[WBGene]$ locus:$[Locus]$ $[Protein Description]$ status:$[Status]$ UniProt:$[UniProtId]$ protein_id:$[Protein Name]$"
                    , allKeywords, '$', WORMPEP, false), "Accession");

            premaderules.Add(UNIPROT);
            premaderules.Add(WORMPEP);
        }


        /// <summary>
        /// Only the first call builds the instance and fires InstanceCreated. Later calls ignore
        /// their arguments and return the existing instance.
        /// </summary>
        public static FASTADBManager buildInstance(String fastaDBFolder, String parsingRuleDBFile)
        {
            if (instance == null)
            {
                instance = new FASTADBManager(fastaDBFolder, parsingRuleDBFile);
                OnInstanceCreated(instance);
            }
           
            return instance;
        }



        public static void SyncBGSOfficialFASTA()
        {
            String officialFASTADBLocation = "S:\\Resources\\FASTA\\Current_FASTA";
            String officialBGSFASTADBLocation = "S:\\Resources\\FASTA\\Current_FASTA\\BGSFasta\\";

            if (Directory.Exists(officialFASTADBLocation))
            {
                // CreateDirectory does nothing if the subfolder already exists.
                Directory.CreateDirectory(officialBGSFASTADBLocation);
                // For all fasta files with ".fasta" ending and name starting with "uniprot"
                foreach (String FASTAFile in Directory.GetFiles(officialFASTADBLocation, "*.fasta"))
                {
                    if (Path.GetFileName(FASTAFile).StartsWith("uniprot", StringComparison.OrdinalIgnoreCase))
                    {
                        FileInfo origFInfo = new FileInfo(FASTAFile);
                        String saveLocation = officialBGSFASTADBLocation + origFInfo.Name.Replace(".fasta", ".bgsfasta");

                        // Do not parse files that already have been parsed
                        if (!File.Exists(saveLocation))
                        {
                            ManagedFASTAFile nFile = ManagedFASTAFile.fromTextFile(FASTAFile);
                            nFile.ParsingRule = getInstance().ruleDB[UNIPROT];
                            nFile.Name = origFInfo.Name;
                            nFile.saveAs(saveLocation);
                        }
                    }
                }

                // For all bgsfasta files
                foreach (String FASTAFile in Directory.GetFiles(officialBGSFASTADBLocation, "*.bgsfasta"))
                {
                    FileInfo bgsFInfo = new FileInfo(FASTAFile);
                    if (!File.Exists(Path.Combine(officialFASTADBLocation, bgsFInfo.Name.Replace(".bgsfasta", ".fasta"))))
                    {
                        try
                        {
                            File.Delete(FASTAFile);
                        }
                        catch { }
                    }
                }
            }
        }
           
    }
    /// <summary>
    /// Links six keyword names and EnumMTFKeys values in both directions; the static constructor
    /// fills the maps once.
    /// </summary>
    public class KeywordMightyEnumMap
    {


        public static readonly string PROTEINID = "Accession";
        public static readonly string PROTEINNAME = "Protein Name";
        public static readonly string PROTEINDESCRIPTION = "Protein Description";
        public static readonly string GENEID = "Gene";
        public static readonly string ORGANISM = "Organism";
        public static readonly string UNIPROTID = "UniProtId";

        // Support all enum, all requirements
        private static HashSet<String> supportedKeywords = new HashSet<string>();
        /// <summary>
        /// Maps each EnumMTFKeys value to its keyword; the static constructor fills
        /// supportedKeywords from its values.
        /// </summary>
        private static Dictionary<Data.TransitionMeasurement.EnumMTFKeys, String> mightyEnumMap = new Dictionary<ProteomicsTools.Data.TransitionMeasurement.EnumMTFKeys, string>();
         static KeywordMightyEnumMap()
        {
        
            mightyEnumMap[Data.TransitionMeasurement.EnumMTFKeys.eg_proteinId] = PROTEINID;
            mightyEnumMap[Data.TransitionMeasurement.EnumMTFKeys.eg_proteinLabel] = PROTEINNAME;
            mightyEnumMap[Data.TransitionMeasurement.EnumMTFKeys.eg_proteinDescription] = PROTEINDESCRIPTION;
            mightyEnumMap[Data.TransitionMeasurement.EnumMTFKeys.eg_geneId] = GENEID;
            mightyEnumMap[Data.TransitionMeasurement.EnumMTFKeys.eg_organism] = ORGANISM;
            mightyEnumMap[Data.TransitionMeasurement.EnumMTFKeys.eg_uniprotId] = UNIPROTID;


            foreach (var kvp in mightyEnumMap)
            {
                supportedKeywords.Add(kvp.Value);
            }
        }
        
        /// <summary>
        /// Returns a new set on each call, so changes made by a caller do not affect later calls.
        /// It holds the same six names as supportedKeywords.
        /// </summary>
        public static HashSet<String> PredefinedKeywords
        {
            get
            {
                
                return  new HashSet<string>() { PROTEINID, PROTEINNAME, PROTEINDESCRIPTION, ORGANISM, GENEID, UNIPROTID };
            }
        }

        /// <summary>
        /// Returns null for EnumMTFKeys values that have no keyword.
        /// </summary>
        public static string TranslateToKeywordToken(Data.TransitionMeasurement.EnumMTFKeys key)
        {
            if (mightyEnumMap.ContainsKey(key))
            {
                return mightyEnumMap[key];
            }
            return null;
        }

        /// <summary>
        /// Brackets are stripped first, but the set lookup is case-sensitive, unlike
        /// TranslateToMightyEnum.
        /// </summary>
        public static bool IsSupportedKeyword(String key)
        {
            key = TrimKey(key);
            return supportedKeywords.Contains(key);
        }

        /// <summary>
        /// Trims whitespace, then drops one leading '[' and one trailing ']' independently. For
        /// example, " [Gene] " becomes "Gene", and "[Gene" also becomes "Gene".
        /// </summary>
        private static String TrimKey(String key)
        {
            key = key.Trim();
            if (key.StartsWith("["))
            {
                key = key.Substring(1, key.Length - 1);
            }
            if (key.EndsWith("]"))
            {
                key = key.Substring(0, key.Length - 1);
            }

            return key;
        }
        
        /// <summary>
        /// Searches the six entries linearly and case-insensitively after bracket stripping;
        /// returns null when none matches.
        /// </summary>
        public static Data.TransitionMeasurement.EnumMTFKeys? TranslateToMightyEnum(String key)
        {
            key = TrimKey(key);
            foreach (var kvp in mightyEnumMap)
            {
                if (kvp.Value.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return kvp.Key;
                }
            }
            return null;
        }
    }
}
