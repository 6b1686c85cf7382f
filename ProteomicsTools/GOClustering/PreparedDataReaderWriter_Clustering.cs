/*
 * Persists GO term relations and protein annotation data in a PreparedData folder one level above
 * the working directory, and reads them back. Text data is written as a header line followed by
 * one "GO ID;items" line per entry, with items joined by commas. Each text Read method skips the
 * header and splits on the same separators to rebuild the dictionary. Map data is instead handed
 * to SerializedStoreManager for saving and loading. Each text Write method builds the whole string
 * in memory first, creates the folder if needed and then overwrites any existing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CachingFramework;

namespace ProteomicsTools.GOClustering
{
    public class PreparedDataReaderWriter_Clustering
    {
        /// <summary>
        /// Writes to ../PreparedData/Ancestors.txt in the format ReadAncestorsFromFile parses; no
        /// path is returned, so callers must build that path themselves to read the file back.
        /// </summary>
        public void WriteAncestorsToFile(Dictionary<string, HashSet<string>> ancestorsPerGOTerm)
        {
            string inputToWrite = CreateMultilineStringForAncestorData(ancestorsPerGOTerm);
            // The path is relative to the process working directory, and CreateDirectory does
            // nothing when the folder already exists.
            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);
            using (StreamWriter sw = new StreamWriter(storageDirectory + "Ancestors.txt"))
            {
                sw.Write(inputToWrite);
            }
        }

        /// <summary>
        /// For {"GO:1": {"GO:2","GO:3"}} the result is the header, then "GO:1;GO:2,GO:3"; an empty
        /// set gives "GO:1;". The order of IDs within a line follows set enumeration.
        /// </summary>
        internal string CreateMultilineStringForAncestorData(Dictionary<string, HashSet<string>> ancestorsPerGOTerm)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GO ID;Ancestor IDs"); //Header line of the file
            foreach (var ancestorsForGOTermKeyValuePair in ancestorsPerGOTerm)
            {
                string goTermID = ancestorsForGOTermKeyValuePair.Key;
                HashSet<string> ancestors = ancestorsForGOTermKeyValuePair.Value;
                string concatenatedAncestorIDs = string.Join(",", ancestors);
                sb.AppendLine(string.Format("{0};{1}", goTermID, concatenatedAncestorIDs));
            }
            // Trim drops the final line break so the text ends on the last entry; an empty
            // dictionary yields the header alone.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Unlike WriteAncestorsToFile, this returns the written path so it can be passed straight
        /// to ReadProteinAnnotationsFromFile.
        /// </summary>
        public string WriteProteinAnnotationsToFile(Dictionary<string, HashSet<string>> proteinAnnotationsPerGOTerm)
        {
            string inputToWrite = CreateMultilineStringForProteinAnnotationData(proteinAnnotationsPerGOTerm);
            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);

            string filepath = storageDirectory + "ProteinAnnotations.txt";
            using (StreamWriter sw = new StreamWriter(filepath))
            {
                sw.Write(inputToWrite);
            }
            return filepath;
        }
        /// <summary>
        /// Writes one count per GO term under the header "GO ID;#Proteins"; the lines have the
        /// shape ReadProteinCountFromFile parses, and the written path is returned.
        /// </summary>
        public string WriteProteinAnnotationCountsToFile(Dictionary<string, int> proteinAnnotationCountPerGOTerm)
        {
            string inputToWrite = CreateMultilineStringForProteinAnnotationCountData(proteinAnnotationCountPerGOTerm);
            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);

            string filepath = storageDirectory + "ProteinAnnotationCounts.txt";
            using (StreamWriter sw = new StreamWriter(filepath))
            {
                sw.Write(inputToWrite);
            }
            return filepath;
        }

        /// <summary>
        /// Saves the whole map in one SaveItems call; the returned path, which has no extension, is
        /// what ReadProteinAnnotationsMapFromFile takes.
        /// </summary>
        public string WriteProteinAnnotationsMapToFile(Dictionary<string, HashSet<string>> proteinAnnotationsMap)
        {
            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);
            string filePath = storageDirectory + "ProteinAnnotationsMap";
            SerializedStoreManager<HashSet<string>>.SaveItems(proteinAnnotationsMap, filePath);
            return filePath;
        }

        /// <summary>
        /// Saves the map in parts of at most 10000 entries, with one SaveItems call per part, and
        /// returns the paths used in the order the parts were saved.
        /// </summary>
        public List<string> WriteProteinAnnotationsMapToFile_SplitMap(Dictionary<string, HashSet<string>> proteinAnnotationsMap)
        {
            var splitMaps = SplitProteinAnnotationMap(proteinAnnotationsMap);

            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);
            string filePath = storageDirectory + "ProteinAnnotationsMap";

            List<string> storageFilePaths = new List<string>();
            int i = 1;
            foreach (var map in splitMaps)
            {
                filePath = filePath + i;
                storageFilePaths.Add(filePath);
                SerializedStoreManager<HashSet<string>>.SaveItems(map, filePath);
            }
            return storageFilePaths;
        }

        /// <summary>
        /// Cuts the map into consecutive slices in dictionary enumeration order: 25000 entries give
        /// parts of 10000, 10000 and 5000, and an empty map gives an empty list. Each part is a new
        /// dictionary, but its HashSet values are the same objects as in the input.
        /// </summary>
        internal List<Dictionary<string, HashSet<string>>> SplitProteinAnnotationMap(Dictionary<string, HashSet<string>> proteinAnnotationsMap)
        {
            List<Dictionary<string, HashSet<string>>> mapParts = new List<Dictionary<string, HashSet<string>>>();
            int groupsize = 10000;
            for (int k = 0; k < proteinAnnotationsMap.Count; k = k + groupsize)
            {
                var mapPart = proteinAnnotationsMap.Skip(k)
                        .Take(groupsize)
                        .ToDictionary(kv => kv.Key, kv => kv.Value);
                mapParts.Add(mapPart);
            }
            return mapParts;
        }


        /// <summary>
        /// This map is stored through SerializedStoreManager despite the .txt name, so it is read
        /// back with ReadProteinAnnotationCountsMapFromFile, not with ReadProteinCountFromFile.
        /// </summary>
        public string WriteProteinAnnotationCountsMapToFile(Dictionary<string, int> proteinAnnotationCountsMap)
        {
            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);
            string filePath = storageDirectory + "ProteinAnnotationCountsMap.txt";
            SerializedStoreManager<int>.SaveItems(proteinAnnotationCountsMap, filePath);
            return filePath;
        }

        /// <summary>
        /// Produces the same line shape as the ancestor data, with protein IDs after the semicolon,
        /// e.g. "GO:1;P1,P2".
        /// </summary>
        internal string CreateMultilineStringForProteinAnnotationData(Dictionary<string, HashSet<string>> proteinAnnotationsPerGOTerm)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GO ID;Protein IDs"); //Header line of the file
            foreach (var proteinAnnotationForGOTermKeyValuePair in proteinAnnotationsPerGOTerm)
            {
                string goTermID = proteinAnnotationForGOTermKeyValuePair.Key;

                StringBuilder builder = new StringBuilder();
                // A comma is appended after every ID and the last one is removed below, so
                // {"P1","P2"} becomes "P1,P2".
                foreach (string proteinID in proteinAnnotationForGOTermKeyValuePair.Value)
                {
                    builder.Append(proteinID);
                    builder.Append(",");
                }
                // Each set must hold at least one ID: with an empty set the builder is already
                // empty, and shortening its length below zero throws.
                builder.Length--;
                string concatenatedProteinIDs = builder.ToString();

                sb.AppendLine(string.Format("{0};{1}", goTermID, concatenatedProteinIDs));
            }
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Each entry becomes a line such as "GO:1;42" under the "#Proteins" header.
        /// </summary>
        internal string CreateMultilineStringForProteinAnnotationCountData(Dictionary<string, int> proteinAnnotationCountsPerGOTerm)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GO ID;#Proteins"); //Header line of the file
            foreach (var proteinCountPerGOTerm in proteinAnnotationCountsPerGOTerm)
            {
                string goTermID = proteinCountPerGOTerm.Key;
                int proteinCount = proteinCountPerGOTerm.Value;
                sb.AppendLine(string.Format("{0};{1}", goTermID, proteinCount));
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// The output has the same shape as WriteProteinAnnotationCountsToFile but a different
        /// header and the file name ProteinCountsMap.txt. ReadProteinCountFromFile skips whatever
        /// header is present, so it parses either file.
        /// </summary>
        public void WriteProteinCountsToFile(Dictionary<string, int> proteinCountsPerGOTerm)
        {
            string inputToWrite = CreateMultilineStringForProteinData(proteinCountsPerGOTerm);
            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);
            using (StreamWriter sw = new StreamWriter(storageDirectory + "ProteinCountsMap.txt"))
            {
                sw.Write(inputToWrite);
            }
        }

        internal string CreateMultilineStringForProteinData(Dictionary<string, int> proteinCountsPerGOTerm)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GO ID;Protein Count"); //Header line of the file
            foreach (var proteinCountPerGOTerm in proteinCountsPerGOTerm)
            {
                string goTermID = proteinCountPerGOTerm.Key;
                int proteinCount = proteinCountPerGOTerm.Value;
                sb.AppendLine(string.Format("{0};{1}", goTermID, proteinCount));
            }
            return sb.ToString().Trim();
        }

        public void WriteDescendantsToFile(Dictionary<string, HashSet<string>> descendantsPerGOTerm)
        {
            string inputToWrite = CreateMultilineStringForDescendantData(descendantsPerGOTerm);
            string storageDirectory = ".." + Path.DirectorySeparatorChar + "PreparedData" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storageDirectory);
            using (StreamWriter sw = new StreamWriter(storageDirectory + "Descendants.txt"))
            {
                sw.Write(inputToWrite);
            }
        }

        internal string CreateMultilineStringForDescendantData(Dictionary<string, HashSet<string>> descendantsPerGOTerm)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GO ID;Descendant IDs");//Header line of the file
           
            foreach (var descendantsForGOTermKeyValuePair in descendantsPerGOTerm)
            {
                string goTermID = descendantsForGOTermKeyValuePair.Key;
                HashSet<string> descendants = descendantsForGOTermKeyValuePair.Value;
                string concatenatedDescendantID = string.Join(",", descendants); 
                sb.AppendLine(string.Format("{0};{1}", goTermID, concatenatedDescendantID));

            }
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Expects the Write format: a header line first, then lines of the form "ID;a,b". A later
        /// line with an ID already seen replaces the earlier entry.
        /// </summary>
        public Dictionary<string, HashSet<string>> ReadAncestorsFromFile(string filepath)
        {
            Dictionary<string, HashSet<string>> ancestorsDictionary = new Dictionary<string, HashSet<string>>();
            using (StreamReader sr = new StreamReader(filepath))
            {
                sr.ReadLine();//First line contains header information. Skip it.
                string currentLine = "";
                while ((currentLine = sr.ReadLine()) != null)
                {
                    // Regex.Split with the plain pattern ";" splits on every semicolon. A line
                    // without one leaves no second element, so indexing [1] throws, and any text
                    // after a second semicolon is dropped.
                    string[] splittedLine = Regex.Split(currentLine, ";");
                    string goTermID = splittedLine[0];
                    // A line written from an empty set, "GO:1;", reads back as a set holding one
                    // empty string rather than as an empty set.
                    string[] ancestorIDs = splittedLine[1].Split(',');
                    ancestorsDictionary[goTermID] = new HashSet<string>(ancestorIDs);
                }
            }
            return ancestorsDictionary;
        }

        /// <summary>
        /// Parses the ProteinAnnotations.txt format; the ID list is split through
        /// SplitConcatenatedProteinIDs, with the same header, duplicate-line and missing-semicolon
        /// behaviour as the ancestor reader.
        /// </summary>
        public Dictionary<string, HashSet<string>> ReadProteinAnnotationsFromFile(string filepath)
        {
            Dictionary<string, HashSet<string>> proteinAnnotationsDictionary = new Dictionary<string, HashSet<string>>();
            using (StreamReader sr = new StreamReader(filepath))
            {
                sr.ReadLine();//First line contains header information. Skip it.
                string currentLine = "";
                while ((currentLine = sr.ReadLine()) != null)
                {
                    string[] splittedLine = Regex.Split(currentLine, ";");
                    string goTermID = splittedLine[0];
                    HashSet<string> proteinIDs = SplitConcatenatedProteinIDs(splittedLine[1]);
                    proteinAnnotationsDictionary[goTermID] = proteinIDs;
                }
            }
            return proteinAnnotationsDictionary;
        }

        /// <summary>
        /// Loads what WriteProteinAnnotationsMapToFile saved; each part written by the split writer
        /// has the same dictionary type and can be loaded through this method one path at a time.
        /// </summary>
        public Dictionary<string, HashSet<string>> ReadProteinAnnotationsMapFromFile(string filepath)
        {
            Dictionary<string, HashSet<string>> proteinAnnotationsMap = SerializedStoreManager<HashSet<string>>.LoadItems(filepath);
            return proteinAnnotationsMap;
        }

        public Dictionary<string, int> ReadProteinAnnotationCountsMapFromFile(string filepath)
        {
            Dictionary<string, int> proteinAnnotationCountsMap = SerializedStoreManager<int>.LoadItems(filepath);
            return proteinAnnotationCountsMap;
        }
        /// <summary>
        /// Splits a concatenated string of protein IDs by ','.
        /// </summary>
        private HashSet<string> SplitConcatenatedProteinIDs(string concatenatedProteinIDs)
        {
            // Duplicate IDs in the list collapse into a single set entry.
            return new HashSet<string>(concatenatedProteinIDs.Split(','));
        }

        /// <summary>
        /// Reads the "GO ID;count" lines written by WriteProteinCountsToFile or
        /// WriteProteinAnnotationCountsToFile into a dictionary, skipping the header.
        /// </summary>
        public Dictionary<string, int> ReadProteinCountFromFile(string filepath)
        {
            Dictionary<string, int> proteinCountDictionary = new Dictionary<string, int>();
            using (StreamReader sr = new StreamReader(filepath))
            {
                sr.ReadLine();//First line contains header information. Skip it.
                string currentLine = "";
                while ((currentLine = sr.ReadLine()) != null)
                {
                    string[] splittedLine = Regex.Split(currentLine, ";");
                    string goTermID = splittedLine[0];
                    // A count that fails to parse is stored as 0, because TryParse sets its out
                    // value to 0 on failure, and no error is raised.
                    Int32.TryParse(splittedLine[1], out int proteinCount);
                    proteinCountDictionary[goTermID] = proteinCount;
                }
            }
            return proteinCountDictionary;
        }

        /// <summary>
        /// Mirrors ReadAncestorsFromFile for the Descendants.txt format, including how empty lists
        /// and repeated GO IDs are handled.
        /// </summary>
        public Dictionary<string, HashSet<string>> ReadDescendantsFromFile(string filepath)
        {
            Dictionary<string, HashSet<string>> descendantsDictionary = new Dictionary<string, HashSet<string>>();
            using (StreamReader sr = new StreamReader(filepath))
            {
                sr.ReadLine();//First line contains header information. Skip it.
                string currentLine = "";
                while ((currentLine = sr.ReadLine()) != null)
                {
                    string[] splittedLine = Regex.Split(currentLine, ";");
                    string goTermID = splittedLine[0];
                    string[] descendantIDs = splittedLine[1].Split(',');
                    descendantsDictionary[goTermID] = new HashSet<string>(descendantIDs);
                }
            }
            return descendantsDictionary;
        }
    }
}
