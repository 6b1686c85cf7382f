using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static ProteomicsTools.Data.TransitionMeasurement;

namespace KitFilePackageManagement
{
    public class KitUtil
    {
        /// <summary>
        /// Maps each header column name that parses as an EnumMTFKeys value to its column index.
        /// Unrecognised names are skipped, and if a name repeats, the later column wins.
        /// </summary>
        public static Dictionary<EnumMTFKeys,int> InitializeHeader(string[] header)
        {
            var result = new Dictionary<EnumMTFKeys,int>();
            for(int i=0;i<header.Length;++i)
            {
                EnumMTFKeys key;
                if(Enum.TryParse(header[i],out key))
                {
                    result[key] = i;
                }
            }
            return result;
        }

        #region Fixing Kit Libraries

        /// <summary>
        /// The version of speclib.kit files that split the meta data into unique data sets 
        /// was not coded well in retrospect.  This code fixes all kit files so that basic meta data
        /// is in the meta table and extensive meta data is in the extensive meta data.
        /// </summary>
        public static void FixAllOldLibrariesToSplitBasicFromExtensiveMeta(string parentDir, bool crawl = true)
        {
            // Kit files directly in this directory are fixed before any subdirectory is visited.
            foreach (string kitPath in Directory.GetFiles(parentDir, "*.kit"))
            {
                FixOldLibrariesToSplitBasicFromExtensiveMeta(kitPath);
            }
            if (crawl)
            {
                foreach (string subDir in Directory.GetDirectories(parentDir))
                {
                    FixAllOldLibrariesToSplitBasicFromExtensiveMeta(subDir, crawl);
                }
            }
        }
        /// <summary>
        /// The version of speclib.kit files that split the meta data into unique data sets 
        /// was not coded well in retrospect.  This code fixes all kit files so that basic meta data
        /// is in the meta table and extensive meta data is in the extensive meta data.
        /// </summary>
        public static void FixOldLibrariesToSplitBasicFromExtensiveMeta(string kitPath)
        {
            Console.WriteLine(new FileInfo(kitPath).Name);
            try
            {
                KitFileManager kit = new KitFileManager(kitPath);
                // Only files whose type version is below 7 are rewritten, so running this again
                // over the same tree leaves already-split files alone.
                if ((int)kit.getKitFileTypeVersion() < 7)
                {
                    //fix this
                    var basicMeta = kit.getMetaData();
                    var newBasicMeta = new Dictionary<string, string>();
                    var newExtensiveMeta = kit.getExtensiveMetaData();
                    // Any key in the old meta table that is not a basic key moves to the extensive
                    // table. It overwrites an existing extensive entry of the same name.
                    var basicKeys = KitFileManager.getBasicMetaKeys();
                    foreach (var kvp in basicMeta)
                    {
                        if (basicKeys.Contains(kvp.Key))
                        {//basic meta
                            newBasicMeta[kvp.Key] = kvp.Value;
                        }
                        else
                        {
                            newExtensiveMeta[kvp.Key] = kvp.Value;
                        }
                    }
                    // Extensive meta is set before the basic table is replaced and committed, so
                    // both halves reach the file in the same commit.
                    kit.setExtensiveMetaData(newExtensiveMeta);
                    kit.update(null, newBasicMeta, false);
                    kit.commitMetaChanges();
                }
            }
            catch (Exception e)
            {
                MessageLoggerNS.MessageLogger.getInstance().logLine("Error updating Kit File: " + e.Message, MessageLoggerNS.ErrorLevel.Error, MessageLoggerNS.MessageType.File, e);
            }
        }
        #endregion
    }
}
