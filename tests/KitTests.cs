/*
 * Runs the kit file manager and its helpers end to end as xunit facts, each working in the
 * temporary folder `dir` inherited from TempFolderTests. Small helpers build a transition table of
 * two y-ion rows per peptide and a metadata dictionary, drain any reader into lines, and pull the
 * set of stripped peptides from a kit's current table. Most facts build a kit, update it to add
 * versions, save, reopen it, and then compare tables, metadata and version ids. Others cover table
 * commands, exports, QC definitions, the streaming writer, header synonyms, summary strings,
 * library import, the repair of older file versions and an external TestMain program.
 */
using KitFilePackageManagement;
using KitFilePackageManagement.FileFormatVersions;
using KitFilePackageManagement.SpecLib;
using ProteomicsTools.Data;
using ReaderInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TableVersioningFramework;
using TableVersioningFramework.TableCommands;
using Xunit;
using EnumMTFKeys = ProteomicsTools.Data.TransitionMeasurement.EnumMTFKeys;

namespace Tests
{
    public class KitTests : TempFolderTests
    {
        /// <summary>
        /// Every file a test creates is placed under the test's temporary folder, so the tests do
        /// not share paths.
        /// </summary>
        private string file(string name)
        {
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Two y ions for every peptide, charge 2, protein id P_ + the peptide's first letter.
        /// </summary>
        private static List<Dictionary<EnumMTFKeys, object>> transitions(params string[] peptides)
        {
            var rows = new List<Dictionary<EnumMTFKeys, object>>();
            foreach (string peptide in peptides)
            {
                // FragmentNumber runs over 3 and 4, giving two rows per peptide. For example,
                // transitions("PEPTIDEK", "LESSK") yields four rows, and a kit built from it reads
                // back as five lines once the header is counted. Each row gets PrecursorMz 400.5
                // plus the peptide length (408.5 for PEPTIDEK) and ProductMz 303.25 or 304.25.
                for (int number = 3; number <= 4; number++)
                {
                    // Rows of one peptide differ only in FragmentNumber and ProductMz. Calling
                    // transitions twice with the same peptide therefore gives identical rows,
                    // which the duplicate-removal test relies on.
                    rows.Add(new Dictionary<EnumMTFKeys, object>
                    {
                        { EnumMTFKeys.StrippedPeptide, peptide },
                        { EnumMTFKeys.ModifiedPeptide, "_" + peptide + "_" },
                        { EnumMTFKeys.PrecursorCharge, 2 },
                        { EnumMTFKeys.PrecursorMz, 400.5 + peptide.Length },
                        { EnumMTFKeys.FragmentType, "y" },
                        { EnumMTFKeys.FragmentNumber, number },
                        { EnumMTFKeys.ProductCharge, 1 },
                        { EnumMTFKeys.ProductMz, 300.25 + number },
                        { EnumMTFKeys.TELVOTROInferenceId, "P_" + peptide[0] },
                        { EnumMTFKeys.iRT, 10.5 }
                    });
                }
            }
            return rows;
        }

        private static Dictionary<string, string> meta(string name)
        {
            // The comment value holds a newline, a semicolon, an equals sign and double quotes.
            // Tests assert that it comes back unchanged, so the metadata store must keep such
            // characters intact.
            return new Dictionary<string, string>
            {
                { KitFileManager.NAME, name },
                { KitFileManager.TYPE, AssayTypes.IRT.ToString() },
                { KitFileManager.EXPORTVERSION, EnvironmentVariables.SoftwareVersionType.V4_1.ToString() },
                { KitFileManager.COMMENT, "first line\nsecond line; with = and \"quotes\"" }
            };
        }

        private static List<string> lines(AReader reader)
        {
            var result = new List<string>();
            string line;
            // Reads until ReadLine returns null and then closes the reader, so each reader can be
            // drained only once. An empty reader gives an empty list.
            while ((line = reader.ReadLine()) != null)
            {
                result.Add(line);
            }
            reader.Close();
            return result;
        }

        private static HashSet<string> peptidesOf(KitFileManager kit)
        {
            List<string> table = lines(kit.getKitReader());
            // The column is found by its header name. If StrippedPeptide were missing, IndexOf
            // would return -1 and the indexing below would throw.
            int column = table[0].Split('\t').ToList().IndexOf(EnumMTFKeys.StrippedPeptide.ToString());
            // Skip(1) drops the header. The set collapses the two rows per peptide and makes the
            // comparisons independent of row order.
            return new HashSet<string>(table.Skip(1).Select(row => row.Split('\t')[column]));
        }

        [Fact]
        public void BuiltKitOpensWithItsMetaDataAndTable()
        {
            string path = file("built.kit");
            KitFileManager.build(transitions("PEPTIDEK", "LESSK"), meta("Built"), path);

            Assert.True(KitFileManager.isValidKit(path));
            KitFileManager kit = new KitFileManager(path);
            Assert.True(kit.IsValid);
            Assert.Equal("Built", kit.getKitName());
            Assert.Equal("first line\nsecond line; with = and \"quotes\"", kit.getComment());
            Assert.True(kit.isIRTKit());
            Assert.Equal(AssayTypes.IRT, kit.getKitType());
            Assert.True(kit.allowExport(EnvironmentVariables.SoftwareVersionType.PRO));
            // A newly built kit carries the newest file header version, and building it creates
            // exactly one version.
            Assert.Equal(FileHeaderVersionLatest(), kit.getKitFileTypeVersion());
            Assert.Single(kit.getKitVersions());

            List<string> buffered = lines(kit.getKitReader(true));
            // The buffered and streamed readers must return identical lines.
            List<string> streamed = lines(kit.getKitReader(false));
            Assert.Equal(5, buffered.Count);
            Assert.Equal(buffered, streamed);
            Assert.Contains(EnumMTFKeys.PrecursorMz, KitFileManager.buildColumnDictionary(buffered[0]).Keys);
            Assert.Equal(new HashSet<string> { "PEPTIDEK", "LESSK" }, peptidesOf(kit));
        }

        private static Versions FileHeaderVersionLatest()
        {
            Versions[] all = (Versions[])Enum.GetValues(typeof(Versions));
            // Enum.GetValues returns the members sorted by their underlying value, so the last
            // element is the highest-valued Versions member.
            return all[all.Length - 1];
        }

        [Fact]
        public void NonKitFileIsRefused()
        {
            string path = file("plain.txt");
            File.WriteAllText(path, "just some text that is not a kit at all");
            // A file that exists but is not a kit makes the constructor throw. A path that does
            // not exist instead gives an object whose IsValid is false.
            Assert.ThrowsAny<Exception>(() => new KitFileManager(path));
            Assert.False(new KitFileManager(file("missing.kit")).IsValid);
        }

        [Fact]
        public void EveryVersionCanBeRestoredAndSavedAsAFile()
        {
            string path = file("versions.kit");
            KitFileManager kit = KitFileManager.build(transitions("AAAK", "CCCK", "DDDK"), meta("V"), path);
            var newMeta = meta("V2");
            // The update replaces the table: CCCK and DDDK are dropped and EEEK is added, giving
            // version two with the name V2.
            kit.update(transitions("AAAK", "EEEK"), newMeta);
            // With updateWithoutRemove set and null metadata, rows absent from the new table are
            // kept. FFFK is added to AAAK and EEEK, giving the third version's peptide set.
            kit.update(transitions("FFFK"), null, updateWithoutRemove: true);
            kit.save();

            KitFileManager reopened = new KitFileManager(path);
            string[] versions = reopened.getKitVersions();
            Assert.Equal(3, versions.Length);
            // After reopening, the last id in getKitVersions is both the latest version and the
            // selected one.
            Assert.Equal(versions[2], reopened.getLatestKitVersion());
            Assert.Equal(versions[2], reopened.getSelectedVersion());
            Assert.Equal(new HashSet<string> { "AAAK", "EEEK", "FFFK" }, peptidesOf(reopened));

            // loadVersion returns a separate manager holding that version's own table and
            // metadata, including the name of that version.
            KitFileManager first = reopened.loadVersion(versions[0]);
            Assert.Equal(new HashSet<string> { "AAAK", "CCCK", "DDDK" }, peptidesOf(first));
            Assert.Equal("V", first.getKitName());
            KitFileManager second = reopened.loadVersion(versions[1]);
            Assert.Equal(new HashSet<string> { "AAAK", "EEEK" }, peptidesOf(second));
            Assert.Equal("V2", second.getKitName());

            string copy = file("first.kit");
            // SaveVersionAs writes one version into a new file that holds only that version. The
            // only version of a kit cannot be deleted, so deleteVersion returns false.
            reopened.SaveVersionAs(versions[0], copy);
            KitFileManager single = new KitFileManager(copy);
            Assert.Single(single.getKitVersions());
            Assert.False(single.deleteVersion(single.getKitVersions()[0]));
            Assert.Equal(new HashSet<string> { "AAAK", "CCCK", "DDDK" }, peptidesOf(single));
        }

        [Fact]
        public void NewVersionAfterADeletionIsTheLatest()
        {
            string path = file("deleted.kit");
            KitFileManager kit = KitFileManager.build(transitions("AAAK"), meta("D"), path);
            kit.update(transitions("CCCK"), null);
            kit.update(transitions("DDDK"), null);
            string[] before = kit.getKitVersions();
            // Deleting the oldest version leaves two versions, and the update after it brings the
            // count back to three.
            Assert.True(kit.deleteVersion(before[0]));
            kit.update(transitions("EEEK"), null);
            kit.save();

            KitFileManager reopened = new KitFileManager(path);
            string[] after = reopened.getKitVersions();
            Assert.Equal(3, after.Length);
            // Version ids still sort ordinally in list order after a deletion, so the id created
            // after the deletion sorts last. after[1] is the DDDK version and after[2] is the EEEK
            // version.
            Assert.Equal(after.OrderBy(v => v, StringComparer.Ordinal), after);
            Assert.Equal(new HashSet<string> { "EEEK" }, peptidesOf(reopened));
            Assert.Equal(new HashSet<string> { "DDDK" }, peptidesOf(reopened.loadVersion(after[1])));
        }

        [Fact]
        public void FactoryVersionIsReturnedTo()
        {
            string path = file("factory.kit");
            KitFileManager kit = KitFileManager.build(transitions("AAAK"), meta("F"), path);
            // The current version is marked as the factory version before the update.
            kit.setThisVersionAsFactoryVersion();
            string factory = kit.getFactoryVersionId();
            Assert.True(kit.hasDefinedFactoryVersion());
            kit.update(transitions("CCCK"), null);
            Assert.True(kit.latestVersionIsNotFactoryVersion());
            // Returning to the factory version makes the factory id the latest version again and
            // restores its AAAK table.
            Assert.True(kit.returnToFactoryVersion());
            Assert.Equal(factory, kit.getLatestKitVersion());
            Assert.Equal(new HashSet<string> { "AAAK" }, peptidesOf(kit));
        }

        [Fact]
        public void UndoAndExecuteOfCommandsAreInverse()
        {
            var old = new List<string> { "id\tvalue", "a\t1", "b\t2", "c\t3" };
            var updated = new List<string> { "id\tvalue\textra", "b\t20\tx", "d\t4\ty" };
            // The table is keyed on the "id" column with tab as separator. The copy is taken
            // before the update so the commands can be replayed on the old state.
            TableUpdater table = new TableUpdater(old, new[] { "id" }, '\t');
            TableUpdater copy = table.getDeepCopy();
            // The update has to express a changed row (b), a new row (d), two rows gone (a, c) and
            // a new column (extra). Each command must survive Serialize followed by Parse
            // unchanged.
            List<ATableCommand> commands = table.update(updated, '\t', false, null);
            List<ATableCommand> parsed = commands.Select(c => ATableCommand.Parse(c.Serialize())).ToList();
            Assert.Equal(commands.Select(c => c.Serialize()), parsed.Select(c => c.Serialize()));
            Assert.Equal(new HashSet<string>(updated), new HashSet<string>(lines(table.getTableReader())));

            table.undo(parsed);
            // Undo restores the old table line for line, in its original order. The updated table
            // is compared only as a set, since its row order is not asserted.
            Assert.Equal(old, lines(table.getTableReader()));
            copy.execute(parsed);
            Assert.Equal(new HashSet<string>(updated), new HashSet<string>(lines(copy.getTableReader())));

            TableUpdater kept = new TableUpdater(old, new[] { "id" }, '\t');
            // With the third argument true, rows missing from the update are kept. Their cell in
            // the new column is filled with NaN, as "a\t1\tNaN" shows.
            kept.update(updated, '\t', true, null);
            Assert.Contains("a\t1\tNaN", lines(kept.getTableReader()));

            var metaOld = new Dictionary<string, string> { { "k", "v" }, { "gone", "x" } };
            TableUpdater metaTable = new TableUpdater(metaOld);
            // The dictionary form treats each key as a row. The new value contains a tab and a
            // newline, and the check shows it is stored unchanged. Undoing the parsed commands
            // brings back "gone", restores "k" and removes "new".
            List<ATableCommand> metaCommands = metaTable.update(new Dictionary<string, string> { { "k", "w\tz\nline" }, { "new", "n" } });
            Assert.Equal("w\tz\nline", metaTable.getDataDictionary()["k"]);
            metaTable.undo(metaCommands.Select(c => ATableCommand.Parse(c.Serialize())).ToList());
            Assert.Equal(metaOld, metaTable.getDataDictionary());
        }

        [Fact]
        public void AttachmentsSurviveSavingAndVersions()
        {
            string path = file("attached.kit");
            KitFileManager kit = KitFileManager.build(transitions("AAAK"), meta("A"), path);
            // These attachments are set on the first version before any update. The later checks
            // on the older version show they are still visible from it.
            kit.setExtensiveMetaData(new Dictionary<string, string> { { "big", "data" } });
            var options = new Digestion.DigestOptions();
            options.MaxMissedCleavageSites = 2;
            options.MinPeptideLength = 7;
            options.Charges = new List<ushort> { 2, 3 };
            options.AminoAcidModifications = new List<FragLib.Digest.Modifications.AminoAcidModification>
            {
                new FragLib.Digest.Modifications.AminoAcidModification('M', "[+O]", 'm', true, 2)
            };
            kit.setIcon(new System.Drawing.Bitmap(16, 16));
            var annotations = new List<ProteomicsTools.TransferObjects.ManagedGeneAnnotationFile>();
            for (int files = 1; files <= 3; files++)
            {
                string gaf = file("annotation" + files + ".gaf");
                // Annotation file n gets a header line plus 2n entry lines, so the three files
                // hold 2, 4 and 6 entries, matching the counts asserted after reopening.
                File.WriteAllText(gaf, "!gaf-version: 2.2\n" + string.Concat(Enumerable.Range(0, files * 2).Select(i =>
                    "UniProtKB\tP0000" + i + "\tSYM\t\tGO:000000" + files + "\tPMID:1\tIDA\t\tP\tname\t\tprotein\ttaxon:9606\t20200101\tUniProt\n")));
                annotations.Add(ProteomicsTools.TransferObjects.ManagedGeneAnnotationFile.CreateFromGAF(gaf));
            }
            kit.setGeneAnnotationData(annotations.ToArray());
            var managed = new ProteomicsTools.TransferObjects.ManagedFASTAFile(FastaTests.SaveManaged(">sp|P12345|TEST_HUMAN Test protein OS=Homo sapiens GN=TST\nMPEPTIDEKLESSK\n", "kit"), false);
            kit.setFastaData(new[] { managed }, options);
            kit.save();
            kit.update(transitions("CCCK"), null);
            kit.save();

            KitFileManager reopened = new KitFileManager(path);
            Assert.True(reopened.HasExtensiveMeta());
            Assert.Equal("data", reopened.getAllCombinedMeta()["big"]);
            Assert.NotNull(reopened.getIcon());
            Assert.Equal(new[] { 2, 4, 6 }, reopened.getUsedGeneAnnotationFiles(false).Select(a => a.NrOfEntries));
            Assert.True(reopened.hasProteinInferenceInformation());
            var attached = reopened.getUsedFASTAFiles();
            // The digest options are compared through their ToByte serialization, which covers the
            // missed cleavages, the minimum length, the charges and the modification.
            Assert.Equal(options.ToByte(), ((Digestion.DigestOptions)attached.Item1[0]).ToByte());
            Assert.Equal(1, attached.Item2[0].NrOfEntries);

            KitFileManager older = reopened.loadVersion(reopened.getKitVersions()[0]);
            Assert.True(older.hasProteinInferenceInformation());
            Assert.Equal("data", older.getExtensiveMetaData()["big"]);
            Assert.Equal(1, older.getUsedFASTAFiles().Item2[0].NrOfEntries);
            reopened.export(file("saved.tsv"));
            older.export(file("loaded.tsv"));
            // Only the header lines of the two exports are compared. The tables differ, since one
            // holds CCCK and the other AAAK.
            Assert.Equal(File.ReadLines(file("saved.tsv")).First(), File.ReadLines(file("loaded.tsv")).First());
        }

        [Fact]
        public void ExportsWriteTheTableAndDistinctPrecursors()
        {
            string path = file("export.kit");
            KitFileManager kit = KitFileManager.build(transitions("PEPTIDEK", "LESSK"), meta("E"), path);
            int finished = 0;
            // The handler counts FinishedExport events. The count is checked before the failing
            // exports, so only the two successful ones are counted.
            kit.FinishedExport += (s, e) => finished++;

            string tsv = file("export.tsv");
            kit.export(tsv);
            string[] exported = File.ReadAllLines(tsv);
            Assert.Equal(5, exported.Length);
            Assert.Contains(EnumMTFKeys.ProductMz.ToString(), exported[0].Split('\t'));

            string precursors = file("precursors.tsv");
            kit.exportPrecursors(precursors);
            string[] distinct = File.ReadAllLines(precursors);
            // Two peptides with one charge each give two distinct precursors plus a header line,
            // so three lines in total.
            Assert.Equal(3, distinct.Length);
            Assert.Contains("StrippedPeptide", distinct[0].Split('\t'));
            Assert.Equal(2, finished);
            // a destination that cannot be written is reported to the caller
            Assert.ThrowsAny<Exception>(() => kit.export(dir));
            Assert.ThrowsAny<Exception>(() => kit.exportPrecursors(dir));

            KitFileManager older = KitFileManager.build(transitions("AAAK"), meta("O"), file("old.kit"));
            older.update(transitions("CCCK"), null);
            older.save();
            string fromVersion = file("version.tsv");
            // Exporting a loaded older version writes that version's table, here the one with
            // AAAK, not the latest CCCK table.
            older.loadVersion(older.getKitVersions()[0]).export(fromVersion);
            Assert.Contains("AAAK", File.ReadAllText(fromVersion));
        }

        [Fact]
        public void QcDefinitionRoundTrips()
        {
            string path = file("qc.kit");
            KitFileManager kit = KitFileManager.build(transitions("AAAK"), meta("Q"), path);
            Assert.False(kit.hasQCInformation());
            kit.setQCDefinition(new Tuple<string, string>("PEPTIDES-CODE", "<qc>\n<gui/></qc>"));
            Assert.True(kit.hasQCInformation());
            // Setting a QC definition adds a new version to the kit.
            Assert.Equal(2, kit.getKitVersions().Length);
            string qc = file("qc.txt");
            kit.exportQCDefinition(qc);
            Tuple<string, string> read = KitFileManager.importQCDefinition(qc);
            Assert.Equal("PEPTIDES-CODE", read.Item1);
            // The definition read back loses the newline inside the XML text: "<qc>\n<gui/></qc>"
            // returns as "<qc><gui/></qc>".
            Assert.Equal("<qc><gui/></qc>", read.Item2);
        }

        [Fact]
        public void StreamingWriterWritesAOneVersionKit()
        {
            string path = file("streamed.kit");
            // The id columns passed to the writer end up in the metadata under IDCOLUMNS. The
            // written lines are read back verbatim, header included.
            VersionableKitFileWriter writer = KitFileManager.getKitFileWriter(path, new[] { "Id" });
            writer.WriteLine("Id\tValue");
            writer.WriteLine("a\t1");
            writer.WriteLine("b\t2");
            writer.Flush();
            // Metadata is set after the rows are flushed and before Close. The kit is opened only
            // once Close has run.
            writer.SetMeta(new Dictionary<string, string> { { KitFileManager.NAME, "Streamed" } });
            writer.Close();

            KitFileManager kit = new KitFileManager(path);
            Assert.Equal("Streamed", kit.getKitName());
            Assert.Equal("Id", kit.getMetaData()[KitFileManager.IDCOLUMNS]);
            Assert.Equal(new List<string> { "Id\tValue", "a\t1", "b\t2" }, lines(kit.getKitReader()));
        }

        [Fact]
        public void EntryIdsJoinTheIdFieldsAndDuplicatesGo()
        {
            var rows = transitions("AAAK");
            rows.Add(transitions("AAAK")[0]);
            // PEPTIDE_FORMULA is not in the rows. It adds nothing to the id, and the other fields
            // are joined with no separator, so "AAAK" and 3 give "AAAK3".
            var ids = new[] { EnumMTFKeys.StrippedPeptide, EnumMTFKeys.FragmentNumber, EnumMTFKeys.PEPTIDE_FORMULA };
            Assert.Equal("AAAK3", KitFileManager.getEntryIDString(rows[0], ids));
            // Two AAAK rows plus a copy of the first make three rows. Removing the duplicate
            // leaves two.
            Assert.Equal(2, KitFileManager.removeDuplicates(rows, ids).Count);
            Assert.Equal(11, KitFileManager.getDefaultColumnsForFragmentID().Length);
        }

        [Fact]
        public void LibraryHeadersMapToKeywords()
        {
            var info = new LibraryImportColumnInfo(false);
            Assert.Equal("Kit Import", info.getShortDisplayDescription());
            // Column headers from other formats map to keyword names, and a header with no mapping
            // gives null.
            Assert.Equal(EnumMTFKeys.PrecursorIndex.ToString(), info.parse("FG.CMID"));
            Assert.Equal(EnumMTFKeys.PG_ProteinName.ToString(), info.parse("protein_label"));
            Assert.Equal(EnumMTFKeys.eg_isDecoy.ToString(), info.parse("decoy"));
            Assert.Null(info.parse("no such column"));
            Assert.True(info.isSynonyme("StrippedSequence", EnumMTFKeys.PEPTIDE_SEQUENCE.ToString()));
        }

        [Fact]
        public void MetaStringsEncodeCountsAndHistograms()
        {
            string overview = SpectralLibraryExtension.getGenesisExperimentOverviewString(
                new Tuple<string, string>("1", "2"), new Tuple<string, string>("3", "4"), new Tuple<string, string>("5", "6"),
                new Tuple<string, string>("7", "8"), new Tuple<string, string>("9", "10"), new Tuple<string, string>("11", "12"),
                new Tuple<string, string>("13", "14"), new Tuple<string, string>("15", "16"), "1.0", "Imported", false, 3);
            var metaInfo = new Dictionary<string, string> { { SpectralLibraryExtension.KIT_EXPERIMENT_SUMMARY_INFO_KEY, overview } };
            Assert.Equal(overview, SpectralLibraryExtension.getKitExperimentSummaryInfo(metaInfo));
            // The last argument shows up as "&RunCount@3", and the sixth pair ("11", "12") as
            // "&Precursors@11@12".
            Assert.Contains("&RunCount@3", overview);
            Assert.Contains("&Precursors@11@12", overview);

            string histogram = SpectralLibraryExtension.fromHistogramDictionary(new Dictionary<int, int> { { 2, 5 }, { 3, 7 } });
            // The histogram {2:5, 3:7} round-trips to two entries whose counts sum to 12. Its keys
            // come back typed as object.
            Dictionary<object, int> back = SpectralLibraryExtension.toHistogramDictionary(histogram);
            Assert.Equal(2, back.Count);
            Assert.Equal(12, back.Values.Sum());
        }

        [Fact]
        public void SummaryCountsAreReadAndStored()
        {
            string path = file("summary.kit");
            KitFileManager kit = KitFileManager.build(transitions("AAAK"), meta("S"), path);
            string overview = SpectralLibraryExtension.getGenesisExperimentOverviewString(
                new Tuple<string, string>("1", "2"), new Tuple<string, string>("3", "4"), new Tuple<string, string>("5", "6"),
                new Tuple<string, string>("7", "8"), new Tuple<string, string>("9", "10"), new Tuple<string, string>("11", "12"),
                new Tuple<string, string>("13", "14"), new Tuple<string, string>("15", "16"), "1.0", "Imported", false, 1);
            SpeclibMetaManager manager = new SpeclibMetaManager(kit);
            // The precursor count reads -1 before any value has been set.
            Assert.Equal(-1, manager.getKitPrecursorCount());
            manager.setSummaryInfo(overview);
            manager.setKitPrecursorCount("42");

            // A fresh manager on a reopened file sees the stored count, so the setters write
            // through to the kit file. The value 16 is the second value of the eighth pair.
            SpeclibMetaManager reread = new SpeclibMetaManager(new KitFileManager(path));
            Assert.Equal(42, reread.getKitPrecursorCount());
            Assert.Equal(1, reread.getExperimentProteinGroupCount());
            Assert.Equal(16, reread.getKitActivePlusInactiveFragmentIonCount());
        }

        [Fact]
        public void OldKitsGetTheirMetaDataSplit()
        {
            string path = file("old.kit");
            var oldMeta = meta("Old");
            oldMeta["RunSummaryInfo:run1"] = "counts";
            KitFileManager.build(transitions("AAAK"), oldMeta, path);
            // an older file version of the same header size: VKV6_DigestOptions instead of VKV8_ExtensiveMeta
            byte[] bytes = File.ReadAllBytes(path);
            byte[] oldName = System.Text.Encoding.Unicode.GetBytes("VKV6_DigestOptions");
            // The replacement name is written as UTF-16 bytes starting at byte offset 4. The old
            // and new names both have 18 characters, so the byte length of the header is
            // unchanged.
            Array.Copy(oldName, 0, bytes, 4, oldName.Length);
            File.WriteAllBytes(path, bytes);
            Assert.True((int)new KitFileManager(path).getKitFileTypeVersion() < 7);

            // The repair works on every kit in the folder.
            KitUtil.FixAllOldLibrariesToSplitBasicFromExtensiveMeta(dir);

            KitFileManager fixedKit = new KitFileManager(path);
            Assert.Equal(FileHeaderVersionLatest(), fixedKit.getKitFileTypeVersion());
            // The repair adds a new version and raises the file version to the newest header
            // version. The RunSummaryInfo entry moves from the basic metadata to the extensive
            // metadata, while the kit name stays in place.
            Assert.Equal(2, fixedKit.getKitVersions().Length);
            Assert.False(fixedKit.getMetaData().ContainsKey("RunSummaryInfo:run1"));
            Assert.Equal("counts", fixedKit.getExtensiveMetaData()["RunSummaryInfo:run1"]);
            Assert.Equal("Old", fixedKit.getKitName());
        }

        [Fact]
        public void TestMainRestoresTheThirdNewestVersion()
        {
            KitFileManager kit = KitFileManager.build(transitions("AAAK"), meta("T"), file("test.kit"));
            kit.update(transitions("CCCK"), null);
            kit.update(transitions("DDDK"), null);
            kit.save();
            string[] versions = kit.getKitVersions();

            // TestMain.exe is expected next to the test assembly and is run through mono, with the
            // temporary folder as its working directory. An exit code of 0 is required.
            string program = Path.Combine(Path.GetDirectoryName(typeof(KitTests).Assembly.Location), "TestMain.exe");
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + program + "\"") { WorkingDirectory = dir, UseShellExecute = false };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            KitFileManager restored = new KitFileManager(file("test.kit"));
            // After the program has run, the oldest of the three versions is selected and holds
            // AAAK, and no version has been added or removed.
            Assert.Equal(versions[0], restored.getSelectedVersion());
            Assert.Equal(new HashSet<string> { "AAAK" }, peptidesOf(restored));
            Assert.Equal(3, restored.getKitVersions().Length);
        }

        [Fact]
        public void ImportPanelTurnsALibraryFileIntoAKit()
        {
            string library = file("library.tsv");
            // The library has a header and three rows from two runs and two peptides. PEPTIDEK
            // contributes two fragment rows.
            File.WriteAllLines(library, new[]
            {
                "R.RawFile\tPG.ProteinId\tStrippedSequence\tModifiedSequence\tprec_z\tPrecursorMz\tiRT\tFragmentMz\tfrg_z\tfrg_type\tfrg_nr\tFI.FrgLossType",
                "run1\tP1\tPEPTIDEK\t_PEPTIDEK_\t2\t465.7\t10.2\t147.1\t1\ty\t1\tnoloss",
                "run1\tP1\tPEPTIDEK\t_PEPTIDEK_\t2\t465.7\t10.2\t276.2\t1\ty\t2\tnoloss",
                "run2\tP2\tLESSK\t_LESSK_\t2\t289.2\t20.4\t147.1\t1\ty\t1\tnoloss"
            });
            string destination = file("imported.kit");
            // The panel is hosted in a shown form before generateKit is called.
            using (Form form = new Form())
            {
                KitImportPanel panel = new KitImportPanel(library, new[] { AssayTypes.SC, AssayTypes.IRT });
                form.Controls.Add(panel);
                form.Show();
                KitFileManager kit;
                Assert.Equal(DialogResult.OK, panel.generateKit(out kit, destination));
                Assert.NotNull(kit);
                // The kit name is the library's file name without its extension. The type is SC,
                // the first of the offered assay types.
                Assert.Equal("library", kit.getKitName());
                Assert.Equal(AssayTypes.SC, kit.getKitType());
                Assert.NotNull(kit.getIcon());
                List<string> table = lines(kit.getKitReader());
                // The header line plus the three library rows make four lines. The
                // StrippedSequence header arrives as PEPTIDE_SEQUENCE.
                Assert.Equal(4, table.Count);
                Assert.Contains(EnumMTFKeys.PEPTIDE_SEQUENCE.ToString(), table[0].Split('\t'));
                Dictionary<string, string> kitMeta = kit.getMetaData();
                // One run key is written per distinct run (run1 and run2), and the summary records
                // two precursors.
                Assert.Equal(2, kitMeta.Keys.Count(k => k.StartsWith(SpectralLibraryExtension.KIT_RUN_KEY_HEADER)));
                Assert.Contains("&Precursors@2@", kitMeta[SpectralLibraryExtension.KIT_EXPERIMENT_SUMMARY_INFO_KEY]);
            }
        }
    }
}
