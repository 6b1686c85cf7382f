/*
 * Walks a folder tree of tab-separated substitution files and pairs each one with a panel file
 * from a parallel tree. For each pair it rewrites protein IDs in every stored version of that
 * panel. replaceRecursive finds the pairs and recurses into same-named subfolders. replaceHistory
 * reads the old-to-new mapping, loads each kit version and parses its rows into key dictionaries.
 * It then swaps protein IDs, builds a new kit file from the first version that has rows, and
 * updates and saves that kit with each later version.
 */
using MessageLoggerNS;
using static ProteomicsTools.Data.TransitionMeasurement;
using ReaderInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KitFilePackageManagement
{
    public class PanelModification
    {
        [STAThread()]
        private static void Main(string[] args)
        {
            string newFolder = "V:\\panel";
            string oldFolder = "X:\\Transfer folder\\Jordan\\For Casey";


            // Panels are looked up under the first folder, and substitution files come from the
            // second.
            replaceRecursive(newFolder, oldFolder);

        }


        private static void replaceRecursive(string folder1, string folder2)
        {
            // Only .txt files at this level count as substitution files; subfolders are handled
            // after the loop.
            foreach (string file in System.IO.Directory.GetFiles(folder2, "*.txt"))
            {
                FileInfo fileInfo = new FileInfo(file);
                foreach (string file_k in System.IO.Directory.GetFiles(folder1))
                {
                    // Matching is by substring. For example, "A.txt" gives "A", which matches any
                    // panel file whose name contains "A", so the first such file in listing order
                    // is used.
                    if (new FileInfo(file_k).Name.Contains(fileInfo.Name.Replace(fileInfo.Extension, "")))
                    {
                        // A matched file whose path lacks this marker is not processed; either
                        // way, the search for this substitution file stops at the first match.
                        if (!file.Contains("1004_IC_Hs_LiS_DiDi"))
                        {
                            break;
                        }
                        replaceHistory(file_k, file);
                        break;
                    }
                }
            }
            foreach (string subFolder in System.IO.Directory.GetDirectories(folder2))
            {
                DirectoryInfo dinfo = new DirectoryInfo(subFolder);
                // Recursion follows only subfolders that exist under the same name in both trees.
                if (Directory.Exists(folder1 + "/" + dinfo.Name))
                {
                    replaceRecursive(folder1 + "/" + dinfo.Name, subFolder);
                }
            }
        }



        private static void replaceHistory(string panel, string substituionFile)
        {

            Dictionary<string, string> repl = new Dictionary<string, string>();

            // The first line is read and discarded as a header. Each later line needs at least two
            // tab-separated columns, old ID then new ID, and a repeated old ID makes Add throw.
            StreamReader reader1 = new StreamReader(substituionFile);
            string line = reader1.ReadLine();
            while ((line = reader1.ReadLine()) != null)
            {
                string[] parts = line.Split('\t');
                repl.Add(parts[0], parts[1]);
            }



            KitFileManager instance = new KitFileManager(panel);
            string[] availableVersions = instance.getKitVersions();
            // Stays null until the first version with rows is built; later versions update this
            // same instance.
            KitFileManager newInstance = null;


            for (int i = 0; i < availableVersions.Length; i++)
            {
                KitFileManager versioned_kit = instance.loadVersion(availableVersions[i]);



                // arrange data
                List<Dictionary<EnumMTFKeys, object>> entries = new List<Dictionary<EnumMTFKeys, object>>();
                // The reader's first line is the header, and each of its column names must parse
                // as an EnumMTFKeys name or Enum.Parse throws.
                AReader reader = versioned_kit.getKitReader(true);
                line = reader.ReadLine();
                string[] hkeys = line.Split('\t');
                while ((line = reader.ReadLine()) != null)
                {
                    string[] values = line.Split('\t');
                    Dictionary<EnumMTFKeys, object> entry = new Dictionary<EnumMTFKeys, object>();
                    // Each value is keyed by the header column at the same position and kept as a
                    // raw string.
                    for (int k = 0; k < values.Length; k++)
                    {
                        EnumMTFKeys key = (EnumMTFKeys)Enum.Parse(typeof(EnumMTFKeys), hkeys[k]);
                        entry[key] = values[k];
                    }

                    // A row without a mapping keeps its original protein ID, is logged, and is
                    // still added.
                    if (repl.ContainsKey(entry[EnumMTFKeys.PG_ProteinId].ToString()))
                    {
                        entry[EnumMTFKeys.PG_ProteinId] = repl[entry[EnumMTFKeys.PG_ProteinId].ToString()];
                    }
                    else
                    {
                        MessageLogger.getInstance().logLine("Replacement not Found for: " + entry[EnumMTFKeys.PG_ProteinId].ToString());
                    }

                    entries.Add(entry);
                }
                // A version without transitions is reported and skipped.
                if (entries == null || entries.Count <= 0)
                {
                    Telerik.WinControls.RadMessageBox.Show("Selection does not contain any transitions!", "Invalid Selection", System.Windows.Forms.MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Error);
                    continue;
                }

                System.Threading.Thread.Sleep(5000);

                FileInfo fInfo = new FileInfo(panel);

                FileInfo hfInfo = new FileInfo(substituionFile);
                if (newInstance == null)
                {
                    // The new kit is written into the substitution file's folder under the panel's
                    // file name, starting from the first version that has rows.
                    newInstance = KitFileManager.build(entries, versioned_kit.getMetaData(), hfInfo.Directory.FullName + "/" + fInfo.Name, null, null, null);
                }
                else
                {
                    // Later versions are applied as updates with the default fragment-ID columns,
                    // and the kit is saved after each one.
                    newInstance.update(entries, versioned_kit.getMetaData(), false, KitFileManager.getDefaultColumnsForFragmentID(), null);
                    newInstance.save();
                }


            }
        }

    }
}
