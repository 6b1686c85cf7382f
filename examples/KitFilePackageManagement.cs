/*
 * Walks a kit file through its life cycle. It builds the kit from generated transition rows,
 * applies two updates and saves. It then reopens the file from disk to list its versions, exports
 * the table to a .tsv and prints that file. Both files go to the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KitManager = KitFilePackageManagement.KitFileManager;
using EnumMTFKeys = ProteomicsTools.Data.TransitionMeasurement.EnumMTFKeys;

namespace Examples
{
    /// <summary>
    /// Builds test.kit (in the folder given as the first argument, else the working folder) from a few
    /// transitions, updates it twice, lists its versions and exports its table as test.tsv.
    /// </summary>
    public static class KitFilePackageManagement
    {
        /// <summary>
        /// Makes one row per peptide. Every row has the same charge, fragment type, fragment number
        /// and product m/z, so only the peptide differs between rows.
        /// </summary>
        private static List<Dictionary<EnumMTFKeys, object>> transitions(params string[] peptides)
        {
            var rows = new List<Dictionary<EnumMTFKeys, object>>();
            foreach (string peptide in peptides)
            {
                rows.Add(new Dictionary<EnumMTFKeys, object>
                {
                    { EnumMTFKeys.StrippedPeptide, peptide },
                    { EnumMTFKeys.PrecursorCharge, 2 },
                    { EnumMTFKeys.FragmentType, "y" },
                    { EnumMTFKeys.FragmentNumber, 3 },
                    { EnumMTFKeys.ProductMz, 347.2 }
                });
            }
            return rows;
        }

        public static void Run(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
            string kitPath = Path.Combine(folder, "test.kit");
            var meta = new Dictionary<string, string> { { KitManager.NAME, "Example kit" } };

            KitManager kit = KitManager.build(transitions("PEPTIDEK", "LESSK"), meta, kitPath);
            // PEPTIDEK appears in both this update and the initial build, while LESSK is left out
            // and ELVISK is new.
            kit.update(transitions("PEPTIDEK", "ELVISK"), null);
            // This update differs from the previous one in its peptide and in passing
            // updateWithoutRemove: true.
            kit.update(transitions("SAMPLER"), null, updateWithoutRemove: true);
            kit.save();

            // The kit is reopened from the saved file, so the listing below shows what was written
            // to disk rather than the in-memory object.
            kit = new KitManager(kitPath);
            Console.WriteLine("Kit " + kit.getKitName() + " in " + kitPath);
            foreach (string version in kit.getKitVersions())
            {
                Console.WriteLine("  version " + version + (version == kit.getSelectedVersion() ? " (selected)" : ""));
            }
            string tsv = Path.Combine(folder, "test.tsv");
            // The table is exported first, then read back whole and printed as it was written.
            kit.export(tsv);
            Console.WriteLine("Table exported to " + tsv + ":");
            Console.WriteLine(File.ReadAllText(tsv));
        }
    }
}
