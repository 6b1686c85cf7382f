/*
 * xUnit tests that pin down how modified peptide sequences, modification definition XML,
 * tab-separated library rows, single transition field values and transition annotation strings are
 * parsed. Each test builds its own parser or reader and checks the exact values, positions, row
 * numbers and error kinds it reports. The file-based tests pass the path returned by
 * FastaTests.WriteFile to the handler under test. The spreadsheet tests share LibraryReader, which
 * maps header names to column indices and calls setSelection before any LoadData call. A reader is
 * reused after Clear, and the culture-sensitive test restores the thread culture in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataImportGridNS;
using FragLib.TransferObjects;
using ObserverLib;
using ProteomicsTools.Data;
using ProteomicsTools.Molecule;
using ProteomicsTools.Parser;
using ProteomicsTools.Parser.CustomModificationParsing;
using ProteomicsTools.Parser.MaxQuantModificationFile;
using ProteomicsTools.Parser.SpreadSheetParser;
using ProteomicsTools.Parser.TransitionAnnotation;
using ProteomicsTools.Parser.UnimodModificationFile;
using ProteomicsTools.TransferObjects.SearchEngine.Modification;
using Xunit;
using static ProteomicsTools.Data.TransitionMeasurement;

namespace Tests
{
    public class SequenceParsingTests
    {
        [Fact]
        public void ParseStripsBracketedModifications()
        {
            // Position keys index the stripped string: Acetyl sits before the first residue, so it
            // binds to the leading underscore at index 0, and +O follows M, which is index 4 in
            // "_PEPMK_" (_=0, P=1, E=2, P=3, M=4).
            ParsingResult result = new CustomModifiedSequenceParser(false).Parse("_[Acetyl]PEPM[+O]K_");
            Assert.Equal("_PEPMK_", result.StrippedCMID);
            Assert.Empty(result.Errors);
            Assert.Equal(new[] { "Acetyl", "+O" }, result.Modifications.Select(m => m.Value));
            Assert.Equal(new[] { 0, 4 }, result.Modifications.Select(m => m.Key));
        }

        [Fact]
        public void UniqueModificationIdsSkipSequencesWithBracketErrors()
        {
            List<ParsingError> errors;
            // Of the five inputs, the last three are malformed in different ways: an unclosed
            // bracket, a closing bracket with no opener, and a nested bracket. The parser is built
            // with false, so it reports these as errors instead of throwing.
            HashSet<string> ids = new CustomModifiedSequenceParser(false).GetAllUniqueModificationIDs(
                new[] { "_PEPM[Oxidation]K_", "_M[Oxidation]C[CAM]K_", "_PEP[Bad_", "_PE]P_", "_P[a[b]]K_" }, out errors);
            // IDs are collected only from the two well-formed sequences, and the repeated
            // Oxidation counts once because the result is a set.
            Assert.Equal(new HashSet<string> { "Oxidation", "CAM" }, ids);
            Assert.Equal(3, errors.Count);
            // Every bracket problem is expected to be a BacketsParsingError flagged Unrecoverable,
            // and errors keep the input order of their sequences.
            Assert.All(errors, e => Assert.True(e is BacketsParsingError && e.Unrecoverable));
            Assert.Equal(new[] { "_PEP[Bad_", "_PE]P_", "_P[a[b]]K_" }, errors.Select(e => e.InputSequence));
        }

        [Fact]
        public void StrictParserThrowsOnUnbalancedBrackets()
        {
            // Passing true to the constructor makes the same kind of bracket problem throw
            // FormatException rather than being recorded in Errors.
            Assert.Throws<System.FormatException>(() => new CustomModifiedSequenceParser(true).Parse("_PEP[+O_"));
        }

        /// <summary>
        /// Holds five modification entries, but the reader is expected to return four: the "No
        /// position" entry has no position element and is dropped. The other four keep their file
        /// order, so the test reads them by index.
        /// </summary>
        internal const string MAXQUANT_XML =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<modifications>\n" +
            " <modification title=\"Oxidation (M)\" description=\"Oxidation\" composition=\"O\">\n" +
            "  <position>anywhere</position>\n" +
            "  <modification_site site=\"M\"><neutralloss_collection><neutralloss name=\"MetOx\" shortname=\"MetOx\" composition=\"C H4 O S\" /></neutralloss_collection><diagnostic_collection /></modification_site>\n" +
            "  <type>Standard</type>\n  <terminus_type>none</terminus_type>\n </modification>\n" +
            " <modification title=\"Acetyl (Protein N-term)\" description=\"Acetylation\" composition=\"C(2) H(2) O\">\n" +
            "  <position>proteinNterm</position>\n" +
            "  <modification_site site=\"-\"><neutralloss_collection /><diagnostic_collection /></modification_site>\n" +
            "  <type>Standard</type>\n </modification>\n" +
            " <modification title=\"Phospho (STY)\" description=\"Phosphorylation\" composition=\"H O(3) P\">\n" +
            "  <position>anywhere</position>\n" +
            "  <modification_site site=\"S\"><neutralloss_collection><neutralloss name=\"H3O4P\" shortname=\"H3O4P\" composition=\"H(3) O(4) P\" /></neutralloss_collection><diagnostic_collection /></modification_site>\n" +
            "  <modification_site site=\"Y\"><neutralloss_collection /><diagnostic_collection><diagnostic name=\"Y\" shortname=\"Y\" composition=\"C(8) H(10) N O(4) P\" /></diagnostic_collection></modification_site>\n" +
            "  <type>Standard</type>\n </modification>\n" +
            " <modification title=\"No position\" description=\"skipped\" composition=\"O\">\n  <type>Standard</type>\n </modification>\n" +
            " <modification title=\"Label:18O(1)\" description=\"heavy water\" composition=\"Ox O(-1)\">\n" +
            "  <position>anyCterm</position>\n" +
            "  <modification_site site=\"-\"><neutralloss_collection /><diagnostic_collection /></modification_site>\n" +
            "  <type>Label</type>\n  <terminus_type>cterm</terminus_type>\n </modification>\n" +
            "</modifications>\n";

        /// <summary>
        /// Acetyl carries three specificities and should yield three objects. The Broken entry has
        /// a composition that cannot be parsed ("Qq(2)") and is expected to be left out. The label
        /// entry stays even though its specificity is hidden="1".
        /// </summary>
        internal const string UNIMOD_XML =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<umod:unimod xmlns:umod=\"http://www.unimod.org/xmlns/schema/unimod_2\">\n<umod:modifications>\n" +
            "<umod:mod title=\"Acetyl\" full_name=\"Acetylation\" record_id=\"1\">\n" +
            " <umod:specificity hidden=\"0\" site=\"K\" position=\"Anywhere\" classification=\"Multiple\" spec_group=\"1\"/>\n" +
            " <umod:specificity hidden=\"0\" site=\"N-term\" position=\"Any N-term\" classification=\"Multiple\" spec_group=\"2\"/>\n" +
            " <umod:specificity hidden=\"0\" site=\"N-term\" position=\"Protein N-term\" classification=\"Post-translational\" spec_group=\"3\"/>\n" +
            " <umod:delta mono_mass=\"42.010565\" avge_mass=\"42.0367\" composition=\"H(2) C(2) O\"/>\n" +
            "</umod:mod>\n" +
            "<umod:mod title=\"Label:13C(6)15N(2)\" full_name=\"13C(6) 15N(2) Silac label\" record_id=\"259\">\n" +
            " <umod:specificity hidden=\"1\" site=\"K\" position=\"Anywhere\" classification=\"Isotopic label\" spec_group=\"1\"/>\n" +
            " <umod:delta mono_mass=\"8.014199\" avge_mass=\"7.9427\" composition=\"C(-6) 13C(6) N(-2) 15N(2)\"/>\n" +
            "</umod:mod>\n" +
            "<umod:mod title=\"Broken\" full_name=\"unparsable\" record_id=\"9999\">\n" +
            " <umod:specificity hidden=\"1\" site=\"K\" position=\"Anywhere\" classification=\"Other\" spec_group=\"1\"/>\n" +
            " <umod:delta mono_mass=\"1\" avge_mass=\"1\" composition=\"Qq(2)\"/>\n" +
            "</umod:mod>\n" +
            "</umod:modifications>\n</umod:unimod>\n";

        [Fact]
        public void MaxQuantModificationsFileGivesModificationObjects()
        {
            List<ModificationObject> mods = new MaxQuantModificationsFileHandler(FastaTests.WriteFile("modifications.xml", MAXQUANT_XML)).readModificationsXML();
            Assert.Equal(4, mods.Count);
            ModificationObject ox = mods[0];
            Assert.Equal("Oxidation (M)", ox.Title);
            // The mass is that of one oxygen atom, 15.9949, taken from composition "O".
            Assert.Equal(15.9949, ox.mass, 3);
            Assert.Contains("M[16]", ox.ExpandedSynonyms);
            Assert.Contains("[+16.0]", ox.Synonyms);
            Assert.Contains("standard", ox.Categories);
            Assert.Equal(ModificationSource.maxquant, ox.getSources().Keys.Single());
            // The neutral loss C H4 O S sums to 12 + 4×1.00783 + 15.99491 + 31.97207 ≈ 63.998. The
            // tooltip rounds this to "64.0".
            Assert.Equal(63.998, ox.getSiteSpecificLossType("M")[0].DeltaMass.Value, 3);
            Assert.True(ox.isActive("M", false, false, false, false));
            Assert.False(ox.isActive("C", false, false, false, false));
            Assert.StartsWith("Delta Mass: 15.99\nPosition Type: anywhere\n", ox.getTooltipText());
            Assert.Contains("Neutral Losses: 64.0", ox.getTooltipText());

            ModificationObject acetyl = mods[1];
            Assert.True(acetyl.isActiveProteinNterm());
            // This is the eight-argument overload with its final flag set. It accepts the terminal
            // "_" for this protein N-terminal entry, while the call on the next line with its
            // first flag set rejects it.
            Assert.True(acetyl.isActive("_", false, false, false, false, -1, null, true));
            Assert.False(acetyl.isActive("_", true, false, false, false));
            // For a sequence length of 5, an N-terminal modification maps to index 0. A C-terminal
            // one maps to the last index, 4 (see label below), and a non-terminal one gives -1
            // (see ox).
            Assert.Equal(0, acetyl.getTermPosition(5));

            ModificationObject phospho = mods[2];
            Assert.Equal(new[] { "S", "Y" }, phospho.getSites().Keys.OrderBy(k => k));
            // The site-less canonical key is the formula string plus "|anywhere". The full
            // CanonicalKey adds per-site parts such as "|S NL: ", so it differs between
            // modifications whose sites or losses differ.
            Assert.Equal(phospho.TotalChemicalFormulaString + "|anywhere", phospho.getCanonicalKeyWithoutSite());
            // The Y diagnostic peak C(8) H(10) N O(4) P works out to 96 + 10.0783 + 14.0031 +
            // 63.9797 + 30.9738 ≈ 215.035.
            Assert.Equal(215.035, phospho.getSiteSpecificDiagnosticPeak("Y")[0].DeltaMass.Value, 3);
            Assert.Contains("|S NL: ", phospho.CanonicalKey);

            ModificationObject label = mods[3];
            Assert.Equal(TerminusType.cterm, label.NewTerminus);
            Assert.Equal(ModificationType.label, label.Type);
            // The composition "Ox O(-1)" swaps one oxygen for its x isotope. That isotope reads as
            // 18O, following the suffix mapping in the next test, giving 17.99916 − 15.99491 ≈
            // 2.0042.
            Assert.Equal(2.0042, label.mass, 3);
            Assert.Equal(-1, ox.getTermPosition(5));
            // The constructor escapes brackets and commas in the title with backslashes, so
            // "A[1],B" becomes A\[1\]\,B.
            Assert.Equal("A\\[1\\]\\,B", new ModificationObject("A[1],B", "+O", ModificationPositionType.anywhere, ModificationType.custom, 16f).Title);
            Assert.Equal(4, label.getTermPosition(5));
        }

        [Fact]
        public void MaxQuantCompositionReadsIsotopeSuffixes()
        {
            string add = "", subtract = "";
            // Suffix x or y marks an isotope: Cx becomes (13)C, Oy becomes (17)O and Hx becomes H2
            // in the add string. Negative plain counts go to the subtract string without their
            // minus sign. Oy has no negative partner, so no O is subtracted.
            MaxQuantModificationsFileHandler.parseMaxQuantComposition("Cx(6) C(-6) Oy Hx(2) H(-2)", ref add, ref subtract);
            Assert.Equal("(13)C6(17)O(2)H2", add);
            Assert.Equal("C6H2", subtract);
        }

        [Fact]
        public void UnimodFileGivesOneModificationPerTitleAndPosition()
        {
            List<ModificationObject> mods = new UnimodModificationsFileHandler(FastaTests.WriteFile("unimod.xml", UNIMOD_XML)).readModificationsXML();
            // An "Anywhere" specificity keeps the bare title, while terminal positions get the
            // position appended in parentheses. One object is made per specificity, in file order.
            Assert.Equal(new[] { "Acetyl", "Acetyl (Any N-term)", "Acetyl (Protein N-term)", "Label:13C(6)15N(2)" }, mods.Select(m => m.Title));
            ModificationObject proteinN = mods[2];
            Assert.True(proteinN.isActiveProteinNterm());
            Assert.True(proteinN.isActiveOnTerm());
            Assert.True(mods[1].isActiveNterm());
            Assert.Equal(42.0106, proteinN.mass, 3);
            Assert.Equal("Acetyl", proteinN.ExternalCode);
            Assert.Equal(ModificationSource.UNIMOD, proteinN.getSources().Keys.Single());
            Assert.Equal(8.0142, mods[3].mass, 3);
            // Only the isotopic label entry is expected to be cumulative. The Acetyl variants are
            // not.
            Assert.True(mods[3].cumulative);
            Assert.False(mods[0].cumulative);
        }

        /// <summary>
        /// Writes a header plus four data rows: one valid, then a bad charge "x", a sequence
        /// containing "*", and an unknown fragment type "q".
        /// </summary>
        private static GenericSpreadSheetDAO LibraryReader(out Dictionary<string, int> columns)
        {
            string path = FastaTests.WriteFile("library.tsv",
                "PeptideSequence\tPrecursorCharge\tProductMz\tFragmentType\tFragmentNumber\n" +
                "PEPTIDEK\t2\t500.25\ty\t5\n" +
                "PEPTIDEK\tx\t600.3\ty\t6\n" +
                "PEP*K\t3\t700.4\ty\t7\n" +
                "LLK\t1\t300.2\tq\t2\n");
            GenericSpreadSheetDAO dao = new GenericSpreadSheetDAO(path);
            string[,] matrix = dao.loadMatrix(1);
            columns = new Dictionary<string, int>();
            // The matrix is indexed column first, so matrix[i, 0] is the header text of column i.
            // The loop maps each header name to its column index.
            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                columns[matrix[i, 0]] = i;
            }
            dao.setSelection(columns, new LibraryHeaders());
            return dao;
        }

        /// <summary>
        /// Each keyword is paired by position with the synonym array at the same index. The
        /// keywords use the EnumMTFKeys names, so row values come back keyed by those enum members.
        /// </summary>
        private class LibraryHeaders : SynonymeHandler
        {
            public LibraryHeaders()
            {
                keywords = new[] { "eg_aminoAcidSequence", "tg_precursorCharge", "t_Q3", "t_fragmentIonSeries", "t_fragmentIonNumber" };
                synonymes = new[] { new[] { "PeptideSequence" }, new[] { "PrecursorCharge" }, new[] { "ProductMz" }, new[] { "FragmentType" }, new[] { "FragmentNumber" } };
            }
        }

        [Fact]
        public void SpreadsheetRowsAreReadBySynonymsAndChecked()
        {
            Dictionary<string, int> columns;
            GenericSpreadSheetDAO dao = LibraryReader(out columns);
            Assert.Equal('\t', dao.Seperator);
            List<ProcessMessage> progress = new List<ProcessMessage>();
            dao.MessageReceived += m => progress.Add(m);
            List<Dictionary<EnumMTFKeys, string>> rows = dao.LoadData();
            // Only the first data row survives, because rows with validation errors are excluded
            // unless ExcludeLinesWithValidationErrors is turned off.
            Assert.Single(rows);
            Assert.Equal("PEPTIDEK", rows[0][EnumMTFKeys.eg_aminoAcidSequence]);
            Assert.Equal("500.25", rows[0][EnumMTFKeys.t_Q3]);
            // Rows are counted from 1 over the data lines, and the column in the message is
            // zero-based. The "q" on the fourth data row sits in FragmentType, column 3 after
            // sequence 0, charge 1 and m/z 2.
            Assert.Equal(new[] { 2, 3, 4 }, dao.ValidationErrors.Select(e => e.Row));
            Assert.Equal(new[] { EnumMTFKeys.tg_precursorCharge, EnumMTFKeys.eg_aminoAcidSequence, EnumMTFKeys.t_fragmentIonSeries }, dao.ValidationErrors.Select(e => e.Key).ToArray());
            Assert.Equal("Parsing error @ row 4, column 3: Invalid fragment ion type 'q'", dao.ValidationErrors[2].ErrorMessage);
            Assert.Equal(4, progress.Count);
            Assert.Equal(100.0, progress.Last().Percent);
            dao.Close();

            GenericSpreadSheetDAO aborted = LibraryReader(out columns);
            bool abort = true;
            // Aborting from inside the first progress callback makes LoadData return null instead
            // of a partial list.
            aborted.MessageReceived += m => { if (abort) aborted.Abort(); };
            Assert.Null(aborted.LoadData());
            Assert.True(aborted.wasAborted());
            abort = false;
            aborted.ExcludeLinesWithValidationErrors = false;
            // After clearing, the same reader loads again. With exclusion switched off, all four
            // rows come back, including the three invalid ones.
            aborted.Clear();
            Assert.Equal(4, aborted.LoadData().Count);
        }

        [Fact]
        public void ValidityCheckerReportsBadNumbersAndLossTypes()
        {
            // The map gives each key its column index, which the checker uses when it reports
            // errors.
            Dictionary<EnumMTFKeys, int> map = new Dictionary<EnumMTFKeys, int> { { EnumMTFKeys.eg_iRT, 0 }, { EnumMTFKeys.t_fragmentIonNumber, 1 }, { EnumMTFKeys.eg_isDecoy, 2 }, { EnumMTFKeys.t_fragmentIonLossType, 3 } };
            LibraryImportValidityChecker checker = new LibraryImportValidityChecker(map);
            List<LibraryImportValidityChecker.LibraryParsingError> errors = checker.ParseAll(new List<Dictionary<EnumMTFKeys, string>>
            {
                new Dictionary<EnumMTFKeys, string> { { EnumMTFKeys.eg_iRT, "12.5" }, { EnumMTFKeys.t_fragmentIonNumber, "3" }, { EnumMTFKeys.eg_isDecoy, "1" }, { EnumMTFKeys.t_fragmentIonLossType, "H2O" } },
                new Dictionary<EnumMTFKeys, string> { { EnumMTFKeys.eg_iRT, "NaN" }, { EnumMTFKeys.t_fragmentIonNumber, "3.5" }, { EnumMTFKeys.eg_isDecoy, "yes" }, { EnumMTFKeys.t_fragmentIonLossType, " " } },
            });
            // Only the second row fails. "NaN" is rejected for iRT, "3.5" for an integer fragment
            // number and "yes" for the decoy flag, while a blank loss type raises no error.
            Assert.Equal(new[] { EnumMTFKeys.eg_iRT, EnumMTFKeys.t_fragmentIonNumber, EnumMTFKeys.eg_isDecoy }, errors.Select(e => e.Key).ToArray());
            Assert.All(errors, e => Assert.Equal(2, e.Row));
        }

        [Fact]
        public void TransitionFieldsParseByKind()
        {
            string error;
            Assert.Equal(512.3, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.tg_Q1, "512.3", out error));
            Assert.Null(TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.tg_Q1, "abc", out error));
            Assert.NotNull(error);
            // An unparsable evidence count yields null with no error, unlike Q1, where "abc" sets
            // an error message.
            Assert.Null(TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.eg_evidenceCount, "n/a", out error));
            Assert.Null(error);
            // Values are split on "|", and an empty slot between two separators becomes NaN.
            // "1.5||3" gives three entries.
            float[] times = (float[])TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.eg_SourceSpecificiRT, "1.5||3", out error);
            Assert.Equal(new[] { 1.5f, float.NaN, 3f }, times);
            // dot decimals read the same under a culture that writes decimal commas
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The culture change is undone in finally so a failed assertion cannot leave de-DE on
            // this thread for later tests.
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(new[] { 1.5f, 3f }, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.eg_SourceSpecificiRT, "1.5|3", out error));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Null(TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.t_fragmentIonNumber, "x", out error));
            Assert.NotNull(error);
            Assert.Equal((byte)2, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.tg_precursorCharge, "2", out error));
            // Charge is returned as a byte, so 300 is beyond its 255 limit and gives null plus an
            // error.
            Assert.Null(TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.tg_precursorCharge, "300", out error));
            Assert.NotNull(error);
            Assert.Equal(ManualFragmentExclusionStatus.EXCLUDE, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.t_manuallyExcludedFromQuantification, "True", out error));
            // Text that is not recognised falls back to UNKOWN rather than producing null.
            Assert.Equal(ManualFragmentExclusionStatus.UNKOWN, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.t_manuallyExcludedFromQuantification, "maybe", out error));
            Assert.Equal(true, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.eg_isDecoy, "1", out error));
            Assert.Null(TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.eg_isDecoy, "yes", out error));
            Assert.NotNull(error);
            Assert.Equal(TransitionMeasurement.WorkFlow.LABEL, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.eg_workflow, "LABEL", out error));
            // The fragment series match ignores case, so "Y" maps to IonTypes.y, while an unknown
            // letter gives null and an error.
            Assert.Equal(IonTypes.y, TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.t_fragmentIonSeries, "Y", out error));
            Assert.Null(TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.t_fragmentIonSeries, "q", out error));
            Assert.NotNull(error);
            Assert.Equal("H2O", ((LossType)TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.t_fragmentIonLossType, "H2O", out error)).Label);
            // An unknown loss name still returns a LossType, one whose IsNoLoss is true, rather
            // than null.
            Assert.True(((LossType)TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.t_fragmentIonLossType, "NotALoss", out error)).IsNoLoss);
            // Comment text is returned trimmed of surrounding spaces.
            Assert.Equal("hi there", TransitionMeasurement.GenericParseMightyEnum(EnumMTFKeys.eg_comment, " hi there ", out error));
        }

        [Fact]
        public void TransitionAnnotationsDecodeInEachFormat()
        {
            TransitionAnnotationParser parser = new TransitionAnnotationParser();
            // In this dot-separated form, the "&" marker is removed for the plain sequence but
            // kept in the ASCII-mod field. "y5" supplies fragment number 5, the transition id
            // stays a string, and "iRT:12.5" is read as a double.
            Dictionary<EnumMTFKeys, object> bgs = parser.parse("P1.PEPM&K.2.y5.1.heavy.100.55.7.iRT:12.5");
            Assert.Equal("PEPMK", bgs[EnumMTFKeys.eg_aminoAcidSequence]);
            Assert.Equal("PEPM&K", bgs[EnumMTFKeys.tg_aminoAcidSequenceWithASCIIMod]);
            Assert.Equal(5, bgs[EnumMTFKeys.t_fragmentIonNumber]);
            Assert.Equal("7", bgs[EnumMTFKeys.t_transitionId]);
            Assert.Equal(12.5, bgs[EnumMTFKeys.eg_iRT]);

            // The semicolon form ending in "@" yields the relative intensity as a double and is
            // expected to set no elution group id.
            Dictionary<EnumMTFKeys, object> elution = parser.parse("7;PEPTIDEK;2;P1;y;5;1;100;12.5@");
            Assert.Equal("PEPTIDEK", elution[EnumMTFKeys.eg_aminoAcidSequence]);
            Assert.Equal(100.0, elution[EnumMTFKeys.t_relativeFragmentIonIntensity]);
            Assert.False(elution.ContainsKey(EnumMTFKeys.eg_elutionGroupId));

            Dictionary<EnumMTFKeys, object> mProphet = parser.parse("P1.PEPTIDEK.2_b3_1.light");
            // Here the fragment series comes back as the string "b", not an IonTypes value as in
            // GenericParseMightyEnum.
            Assert.Equal("b", mProphet[EnumMTFKeys.t_fragmentIonSeries]);
            Assert.Equal("light", mProphet[EnumMTFKeys.tg_syntheticIsotopeGroupLabel]);

            // A bracketed modified sequence in the semicolon form is detected as LPPIDFormat. The
            // full bracketed text is kept as the molecule id, and the sequence is stripped to
            // plain residues.
            Assert.Equal(TransitionAnnotationParser.ETransitionAnnotation.LPPIDFormat, parser.detectTransitionAnnotationFormat("7;_PEPM[+O]K_;2;P1;y;5;1;100;12.5@"));
            Dictionary<EnumMTFKeys, object> lppid = parser.parse("7;_PEPM[+O]K_;2;P1;y;5;1;100;12.5@");
            Assert.Equal("PEPMK", lppid[EnumMTFKeys.eg_aminoAcidSequence]);
            Assert.Equal("_PEPM[+O]K_", lppid[EnumMTFKeys.tg_moleculeId]);
            Assert.Equal(2, lppid[EnumMTFKeys.tg_precursorCharge]);

            // Assert.Throws matches the exact type, so unrecognised text must raise a plain
            // Exception. The next line expects FormatException for an unbalanced bracket, the same
            // type the strict sequence parser throws.
            Assert.Throws<Exception>(() => parser.parse("no annotation"));
            Assert.Throws<FormatException>(() => parser.parse("7;_PEPM[+O_;2;P1;y;5;1;100;12.5@"));
        }
    }
}
