/*
 * Exercises the Gene Ontology stack end to end on a ten-term ontology and small GAF, CSV and text
 * files written into the test folder. Enrichment tests build a background set, comparisons and
 * annotation files, run the overrepresentation analyzer, and check its counts, binomial p-values,
 * corrections and report format against hand-derived numbers. Other tests read the ontology,
 * import, save and reload annotation files, and validate input formats. Clustering tests first
 * prepare whole-UniProt annotation counts, then cluster user GO lists and check which terms stay
 * as representatives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ProteomicsTools.GOClustering;
using ProteomicsTools.GOEnrichment.Process;
using ProteomicsTools.GOEnrichment.Tests;
using ProteomicsTools.GOManager;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GO ontology, annotation files, enrichment and clustering on a toy ontology and GAF files
    /// that the tests write.
    /// </summary>
    public class GeneOntologyTests : TempFolderTests
    {
        /// <summary>
        /// Ten terms: three namespace roots, a chain metabolic to lipid to fatty acid under the
        /// process root, signaling beside it, an obsolete term with no parent, kinase under the
        /// function root, and nucleus under the component root by both is_a and part_of. The date
        /// header is what the update test changes to force a replacement.
        /// </summary>
        private const string Obo =
            "format-version: 1.2\ndate: 01:01:2020 10:00\n\n" +
            "[Term]\nid: GO:0008150\nname: biological_process\nnamespace: biological_process\n\n" +
            "[Term]\nid: GO:0003674\nname: molecular_function\nnamespace: molecular_function\n\n" +
            "[Term]\nid: GO:0005575\nname: cellular_component\nnamespace: cellular_component\n\n" +
            "[Term]\nid: GO:0000001\nname: metabolic process\nnamespace: biological_process\nis_a: GO:0008150 ! biological_process\n\n" +
            "[Term]\nid: GO:0000002\nname: lipid metabolic process\nnamespace: biological_process\nis_a: GO:0000001 ! metabolic process\n\n" +
            "[Term]\nid: GO:0000003\nname: fatty acid metabolic process\nnamespace: biological_process\ndef: \"Reactions of fatty acids.\" [GOC:go, PMID:123]\nis_a: GO:0000002\n\n" +
            "[Term]\nid: GO:0000004\nname: signaling\nnamespace: biological_process\nis_a: GO:0008150\n\n" +
            "[Term]\nid: GO:0000005\nname: obsolete old process\nnamespace: biological_process\nis_obsolete: true\n\n" +
            "[Term]\nid: GO:0000010\nname: kinase activity\nnamespace: molecular_function\nis_a: GO:0003674\n\n" +
            "[Term]\nid: GO:0000020\nname: nucleus\nnamespace: cellular_component\nis_a: GO:0005575\nrelationship: part_of GO:0005575\n\n" +
            "[Typedef]\nid: part_of\nname: part of\n";

        /// <summary>
        /// Builds one tab-separated GAF row of 15 columns: database, accession, symbol, qualifier,
        /// GO id, reference, evidence, an empty with/from, aspect, name, empty synonym, type,
        /// taxon, date and assigner. Only accession, qualifier, GO id, evidence and aspect vary
        /// between tests.
        /// </summary>
        private static string GafLine(string accession, string goID, string aspect, string qualifier = "", string evidence = "IDA")
        {
            return "UniProtKB\t" + accession + "\tSYM\t" + qualifier + "\t" + goID + "\tPMID:1\t" + evidence + "\t\t" + aspect + "\tname\t\tprotein\ttaxon:9606\t20200101\tUniProt\n";
        }

        /// <summary>
        /// P00001-P00003 fatty acid, P00005 lipid, P00002 and P00004-P00010 signaling, P00001 and P00006
        /// kinase, P00007 the function root; a NOT line and an unknown id that must not count.
        /// </summary>
        private string WriteEnrichmentGaf()
        {
            // The two '!' lines are header; the import test expects them back, without the mark,
            // as the file description.
            StringBuilder gaf = new StringBuilder("!gaf-version: 2.2\n!toy file\n");
            foreach (string acc in new[] { "P00001", "P00002", "P00003" })
                gaf.Append(GafLine(acc, "GO:0000003", "P"));
            gaf.Append(GafLine("P00005", "GO:0000002", "P"));
            // The list starts at 2, so P00002 carries both fatty acid and signaling, while P00003
            // has no signaling line.
            foreach (int i in new[] { 2, 4, 5, 6, 7, 8, 9, 10 })
                gaf.Append(GafLine("P" + i.ToString("00000"), "GO:0000004", "P"));
            // A NOT qualifier negates the annotation, so P00001 must not be counted for signaling
            // anywhere.
            gaf.Append(GafLine("P00001", "GO:0000004", "P", "NOT|involved_in"));
            // An id the ontology lacks; the raw file keeps it but ontology-based lookups and the
            // enrichment drop it.
            gaf.Append(GafLine("P00002", "GO:0999999", "P"));
            gaf.Append(GafLine("P00001", "GO:0000010", "F", "enables", "IEA"));
            gaf.Append(GafLine("P00006", "GO:0000010", "F"));
            gaf.Append(GafLine("P00007", "GO:0003674", "F"));
            // Seventeen data lines over ten accessions; after the NOT line is dropped, 16 entries
            // remain.
            return Write("toy.gaf", gaf.ToString());
        }

        private GeneOntology LoadOntology()
        {
            return new GeneOntology(Write("toy.obo", Obo), false);
        }

        /// <summary>
        /// Exact binomial probability P(X = k). The loop builds n choose k one factor at a time;
        /// Binomial(4, 3, 0.3) gives c = 4, 6, 4 and then 4 * 0.027 * 0.7 = 0.0756.
        /// </summary>
        private static double Binomial(int n, int k, double p)
        {
            double c = 1;
            for (int i = 0; i < k; i++)
                c = c * (n - i) / (i + 1);
            return c * Math.Pow(p, k) * Math.Pow(1 - p, n - k);
        }

        /// <summary>
        /// Runs the analyzer on eleven background proteins (P00011 unannotated) and three
        /// comparisons numbered in file order; P00099 is outside the background.
        /// </summary>
        private List<GOReportEntry> RunEnrichment(AnalysisMode mode)
        {
            MockInputDataPreparer mock = new MockInputDataPreparer();
            HashSet<string> background = mock.CreateInputData_BackgroundProteins(
                Write("background.txt", "P00001;P00002;P00003;P00004;P00005\nP00006;P00007;P00008;P00009;P00010\nP00011\n"));
            Dictionary<string, HashSet<string>> candidates = mock.CreateInputData_CandidateProteinsFromSeveralComparisons(
                Write("candidates.txt", "A/B,P00001;P00002;P00003;P00004;P00099\nC/D,P00011;P00099\nE/F,P00004;P00005\n"));
            ManagedGeneAnnotationFile[] files = mock.GetManagedGeneAnnotationFileFromGAFfiles(new[] { WriteEnrichmentGaf() });
            return new GOTermOverrepresentationAnalyzer(candidates, background, files, LoadOntology(), mode).AnalyzeGOTermOverrepresentation();
        }

        [Fact]
        public void EnrichmentReportsEachComparisonByNamespaceWithBinomialPValues()
        {
            List<GOReportEntry> rows = RunEnrichment(AnalysisMode.AnalyzeAllBackgroundGOTerms);

            // A/B: 4 annotated candidates (P00099 is no background protein), 10 annotated in BP.
            List<GOReportEntry> ab = rows.Where(r => r.ComparisonNo == 1).ToList();
            // Rows are grouped by namespace, process first: three process terms and, for function,
            // kinase and the function root that P00007 carries.
            Assert.Equal(new[] { "biological_process", "biological_process", "biological_process", "molecular_function", "molecular_function" },
                ab.Select(r => r.GONamespace).ToArray());
            GOReportEntry fattyAcid = ab.Single(r => r.GOID == "GO:0000003");
            Assert.Equal(3, fattyAcid.ProteinCountInBGProteome);
            Assert.Equal(3, fattyAcid.ProteinCountInCandidates);
            // Expected count is candidates times background share: 4 * 3 / 10 = 1.2.
            Assert.Equal(1.2, fattyAcid.ProteinCountInCandidatesExpected, 6);
            Assert.Equal(GOEnrichmentRepresentation.OverRepresentation, fattyAcid.Representation);
            // For overrepresentation the p-value is the upper tail P(X >= 3) with n = 4 and p =
            // 0.3: 0.0756 + 0.0081.
            Assert.Equal(Binomial(4, 3, 0.3) + Binomial(4, 4, 0.3), fattyAcid.Pvalue, 9);
            Assert.Equal(0.0837, fattyAcid.Pvalue, 9);

            // The NOT line of P00001 does not count: 8 background proteins, 2 candidates.
            GOReportEntry signaling = ab.Single(r => r.GOID == "GO:0000004");
            // P00002 and P00004 to P00010 give 8 of 10 background proteins, so p = 0.8 and 3.2
            // candidates are expected.
            Assert.Equal(8, signaling.ProteinCountInBGProteome);
            Assert.Equal(2, signaling.ProteinCountInCandidates);
            Assert.Equal(GOEnrichmentRepresentation.UnderRepresentation, signaling.Representation);
            // Underrepresentation uses the lower tail P(X <= 2) instead.
            Assert.Equal(Binomial(4, 0, 0.8) + Binomial(4, 1, 0.8) + Binomial(4, 2, 0.8), signaling.Pvalue, 9);
            Assert.Equal(0.1808, signaling.Pvalue, 9);

            GOReportEntry lipid = ab.Single(r => r.GOID == "GO:0000002");
            Assert.Equal(0, lipid.ProteinCountInCandidates);
            // Lipid counts only its direct annotation, 1 of 10, so p = 0.1 and seeing zero of four
            // has probability 0.9^4 = 0.6561.
            Assert.Equal(Math.Pow(0.9, 4), lipid.Pvalue, 9);

            // Function: 3 annotated background proteins, one annotated candidate (P00001).
            GOReportEntry kinase = ab.Single(r => r.GOID == "GO:0000010");
            // With one annotated candidate and p = 2/3, P(X >= 1) = 2/3, and fold enrichment is
            // observed over expected: 1 / (2/3) = 1.5.
            Assert.Equal(2.0 / 3, kinase.Pvalue, 9);
            Assert.Equal(1.5, kinase.FoldEnrichment);

            // C/D has no annotated background candidate; E/F keeps its number 3.
            Assert.DoesNotContain(rows, r => r.ComparisonNo == 2);
            // E/F has P00004 and P00005, both annotated in process only, so three process rows and
            // no function rows.
            Assert.Equal(3, rows.Count(r => r.ComparisonNo == 3));
            Assert.DoesNotContain(rows, r => r.GOID == "GO:0999999");
        }

        [Fact]
        public void EnrichmentCorrectsForMultipleTestsWithinOneNamespace()
        {
            List<GOReportEntry> bp = RunEnrichment(AnalysisMode.AnalyzeAllBackgroundGOTerms)
                .Where(r => r.ComparisonNo == 1 && r.GONamespace == "biological_process").ToList();
            double p = 0.0837, pSignaling = 0.1808, pLipid = Math.Pow(0.9, 4);
            GOReportEntry fattyAcid = bp.Single(r => r.GOID == "GO:0000003");
            GOReportEntry signaling = bp.Single(r => r.GOID == "GO:0000004");
            GOReportEntry lipid = bp.Single(r => r.GOID == "GO:0000002");
            // Correction counts the m = 3 tests of the process namespace only, not the two
            // function rows.
            Assert.Equal(3 * p, fattyAcid.Pvalue_Bonferroni, 9);
            // 3 * 0.6561 is above 1, so the corrected value is capped at 1.
            Assert.Equal(1.0, lipid.Pvalue_Bonferroni);
            // p*m/rank gives 3p, 1.5 pSignaling and pLipid, already monotone.
            Assert.Equal(3 * p, fattyAcid.Pvalue_BenjaminiHochberg, 9);
            Assert.Equal(1.5 * pSignaling, signaling.Pvalue_BenjaminiHochberg, 9);
            Assert.Equal(pLipid, lipid.Pvalue_BenjaminiHochberg, 9);

            // Only the candidates' terms: lipid is not tested, so m is 2.
            List<GOReportEntry> onlyCandidates = RunEnrichment(AnalysisMode.AnalyzeOnlyCandiateGOTerms)
                .Where(r => r.ComparisonNo == 1 && r.GONamespace == "biological_process").ToList();
            Assert.Equal(new[] { "GO:0000003", "GO:0000004" }, onlyCandidates.Select(r => r.GOID).OrderBy(x => x).ToArray());
            // Fatty acid and signaling are the only process terms of A/B candidates, so m drops to
            // 2; the first row is taken to be fatty acid.
            Assert.Equal(2 * p, onlyCandidates[0].Pvalue_Bonferroni, 9);
        }

        [Fact]
        public void TiedPValuesGetTheSameBenjaminiHochbergValue()
        {
            // Fatty acid and signaling: 2 of 5 annotated background proteins and 1 of 2
            // candidates each, p = 1 - 0.6^2 = 0.64; lipid 0 of 2, p = 0.36.
            MockInputDataPreparer mock = new MockInputDataPreparer();
            HashSet<string> background = mock.CreateInputData_BackgroundProteins(Write("background.txt", "P00001;P00002;P00003;P00004;P00005\n"));
            Dictionary<string, HashSet<string>> candidates = mock.CreateInputData_CandidateProteinsFromSeveralComparisons(Write("candidates.txt", "A/B,P00001;P00003\n"));
            string gaf = Write("tied.gaf", "!gaf-version: 2.2\n" + GafLine("P00001", "GO:0000003", "P") + GafLine("P00002", "GO:0000003", "P")
                + GafLine("P00003", "GO:0000004", "P") + GafLine("P00004", "GO:0000004", "P") + GafLine("P00005", "GO:0000002", "P"));
            List<GOReportEntry> rows = new GOTermOverrepresentationAnalyzer(candidates, background, mock.GetManagedGeneAnnotationFileFromGAFfiles(new[] { gaf }),
                LoadOntology(), AnalysisMode.AnalyzeAllBackgroundGOTerms).AnalyzeGOTermOverrepresentation();
            GOReportEntry[] tied = rows.Where(r => r.GOID == "GO:0000003" || r.GOID == "GO:0000004").ToArray();
            // Fatty acid and signaling each have 1 of 2 candidates against a background share of
            // 2/5, so both come out at 0.64.
            Assert.Equal(new[] { 0.64, 0.64 }, tied.Select(r => Math.Round(r.Pvalue, 9)));
            // Ranked by p-value, the larger of two tied values has rank m and keeps 0.64 * m / m;
            // the lower-ranked twin would get p * m / rank, which is more, but the step-up minimum
            // over higher ranks brings it back to 0.64, so both match.
            Assert.Equal(new[] { 0.64, 0.64 }, tied.Select(r => Math.Round(r.Pvalue_BenjaminiHochberg, 9)));
        }

        [Fact]
        public void EnrichmentWithoutAnnotatedBackgroundGivesNoRows()
        {
            ManagedGeneAnnotationFile[] files = { ManagedGeneAnnotationFile.CreateFromGAF(WriteEnrichmentGaf()) };
            Dictionary<string, HashSet<string>> candidates = new Dictionary<string, HashSet<string>> { { "A/B", new HashSet<string> { "P00011" } } };
            // A background with no annotated protein, or none at all, leaves nothing to test for
            // any comparison; this analyzer uses the constructor without a mode.
            Assert.Empty(new GOTermOverrepresentationAnalyzer(candidates, new HashSet<string> { "P00011" }, files, LoadOntology()).AnalyzeGOTermOverrepresentation());
            Assert.Empty(new GOTermOverrepresentationAnalyzer(candidates, new HashSet<string>(), files, LoadOntology()).AnalyzeGOTermOverrepresentation());
        }

        [Fact]
        public void EnrichmentReportIsATableOf16Columns()
        {
            GOReportEntry row = RunEnrichment(AnalysisMode.AnalyzeAllBackgroundGOTerms).First(r => r.GOID == "GO:0000003");
            // Sixteen tab-separated headers, the first being the selection flag for clustering.
            Assert.Equal("Selected For GO Clustering\tComparison No.\tComparison (condition 1 / condition 2)\tNamespace\tGO Name\tGO Id\t"
                + "Representation\tPvalue\tPvalue Bonferroni\tPvalue Benjamini-Hochberg\tFold Enrichment\tLog2 Fold Enrichment\t"
                + "Absolute Log2 Fold Enrichment\tBackground\tCandidates\tExpected", GOReportEntry.GetReportHeader());
            string[] cells = row.ToReportString().Split('\t');
            Assert.Equal(16, cells.Length);
            // The first cell is the selection flag, so the six checked cells start after it.
            Assert.Equal(new[] { "1", "A/B", "biological_process", "fatty acid metabolic process", "GO:0000003", "OverRepresentation" }, cells.Skip(1).Take(6).ToArray());
            Assert.NotNull(row.EnrichmentIndicator);
            string tooltip;
            // Tooltips are looked up by header text.
            Assert.True(GOReportEntry.TryGetToolTip("Pvalue Bonferroni", out tooltip));
        }

        [Fact]
        public void MockInputFilesAreReadAsBackgroundAndComparisons()
        {
            MockInputDataPreparer mock = new MockInputDataPreparer();
            // Lines are split on newlines and ';'; the blank line yields an empty string that
            // stays in the set.
            HashSet<string> background = mock.CreateInputData_BackgroundProteins(Write("bg.txt", "P1;P2\n\nP3\n"));
            Assert.True(background.SetEquals(new[] { "P1", "P2", "P3", "" }));
            // Each line is a comparison name, a comma, then ';'-separated proteins; a repeated
            // name merges into the first, and keys keep first-seen order.
            Dictionary<string, HashSet<string>> candidates = mock.CreateInputData_CandidateProteinsFromSeveralComparisons(Write("c.txt", "X,P1;P2\nY,P3\nX,P3\n"));
            Assert.Equal(new[] { "X", "Y" }, candidates.Keys.ToArray());
            Assert.True(candidates["X"].SetEquals(new[] { "P1", "P2", "P3" }));
            // A line without a comma has no second field after the split, which shows as an index
            // error.
            Assert.Throws<IndexOutOfRangeException>(() => mock.CreateInputData_CandidateProteinsFromSeveralComparisons(Write("bad.txt", "P1;P2\n")));
        }

        [Fact]
        public void OntologyIsReadWithNavigationAndCustomHeaderFields()
        {
            GeneOntology go = LoadOntology();
            // The obsolete term is counted too.
            Assert.Equal(10, go.getAllTerms().Count);
            GOTerm fattyAcid = go.getTermById("GO:0000003");
            Assert.Equal(GONamespace.biological_process, fattyAcid.NameSpace);
            Assert.Equal("Reactions of fatty acids.", fattyAcid.Def.Description);
            // The bracketed references are split at the colon into prefix and id lists.
            Assert.Equal(new[] { "go" }, fattyAcid.Def.References["GOC"]);
            Assert.Equal(new[] { "123" }, fattyAcid.Def.References["PMID"]);
            Assert.Equal("GO:0000002", fattyAcid.getParents_IsA().Single().getTerm().Id);
            Assert.Equal("GO:0000003", go.getTermById("GO:0000002").getChildren_IsA().Single().getTerm().Id);
            Assert.Equal("GO:0000020", go.CelCompRoot.getChildren_PartOf().Single().getTerm().Id);
            Assert.Equal("GO:0008150", go.BioProcRoot.Id);
            // Within two is_a steps below the process root: metabolic and signaling at one, lipid
            // at two; fatty acid, three steps down, is outside, giving 3.
            Assert.Equal(3, go.BioProcRoot.countNeighboursUpToDistanceK_IsA(2));
            GOTerm unknown;
            Assert.False(go.tryGetTermById("GO:0999999", out unknown));
            Assert.Throws<KeyNotFoundException>(() => go.getTermById("GO:0999999"));

            // Custom fields are written into the file, so a new instance read from the same path
            // sees them.
            Assert.True(go.setGoUsername("my GO"));
            go.UpdateLink = "http://localhost/go.obo";
            GeneOntology header = new GeneOntology(go.FilePath, true);
            Assert.Equal("my GO", header.getGoUsername());
            Assert.Equal("http://localhost/go.obo", header.UpdateLink);
            Assert.Equal(10, header.getAllTerms().Count);
            // A read-only flag line placed before the standard header marks the ontology
            // read-only.
            Assert.True(new GeneOntology(Write("ro.obo", "telvotro_readonly:true\n" + Obo), true).Readonly);

            // Only a newer date replaces the file; the custom fields stay on top.
            Assert.False(go.TryUpdate(new MemoryStream(Encoding.UTF8.GetBytes(Obo))));
            string newer = Obo.Replace("01:01:2020", "02:02:2021").Replace("name: signaling", "name: signalling");
            Assert.True(go.TryUpdate(new MemoryStream(Encoding.UTF8.GetBytes(newer))));
            GeneOntology updated = new GeneOntology(go.FilePath, false);
            Assert.Equal("signalling", updated.getTermById("GO:0000004").Name);
            Assert.Equal("my GO", updated.getGoUsername());
        }

        [Fact]
        public void AnnotationFilesAreImportedSavedAndReloaded()
        {
            ManagedGeneAnnotationFile gaf = ManagedGeneAnnotationFile.CreateFromGAF(WriteEnrichmentGaf());
            // Counts distinct accessions, P00001 to P00010, not lines.
            Assert.Equal(10, gaf.NrOfEntries);
            Assert.Equal("gaf-version: 2.2" + Environment.NewLine + "toy file", gaf.Description);
            // The NOT line is no annotation.
            Assert.Equal(new[] { "GO:0000003", "GO:0000010" }, gaf.getAllGOIDs("P00001").OrderBy(x => x).ToArray());
            ManagedGeneAnnotationFile.GeneAnnotationEntry kinase = gaf.Entries["P00001"].Single(e => e.OntologyID == "GO:0000010");
            Assert.Equal(GOEvidence.IEA, kinase.Evidence);
            Assert.Equal(GONamespace.Function, kinase.Namespace);
            // The file can act as its own list of annotation files.
            gaf.AnnotationFiles = new[] { gaf };
            Assert.Same(gaf, gaf.AnnotationFiles.Single());

            string saved = Path.Combine(dir, "toy" + ManagedGeneAnnotationFile.GENEANNOTATIONFILEEXTENSION);
            gaf.saveAs(saved);
            gaf.Flush();
            // Entries are still available after saving and flushing.
            Assert.Equal(2, gaf.getAnnotation("P00001").Count);

            // Opening a saved file by path gives header data, count and source name included,
            // before the entries are loaded.
            ManagedGeneAnnotationFile headerOnly = new ManagedGeneAnnotationFile(saved);
            Assert.Equal(10, headerOnly.NrOfEntries);
            Assert.EndsWith("toy.gaf", headerOnly.OriginalFileName);
            // a progress handler that reads the entries sees them whole, not half loaded
            int seen = -1;
            // The guard lets only the first event read the entries; setting seen before reading
            // Entries means a nested event raised by that read skips the body.
            headerOnly.DataEntriesLoading += (sender, e) => { if (seen < 0) { seen = 0; seen = headerOnly.Entries.Count; } };
            Assert.Equal(2, headerOnly.getAnnotation("P00001").Count);
            // The handler already saw all ten accessions, not a partial count.
            Assert.Equal(10, seen);

            // a header-only file saved elsewhere takes its entries along; a failed save is reported
            string copy = Path.Combine(dir, "copy" + ManagedGeneAnnotationFile.GENEANNOTATIONFILEEXTENSION);
            ManagedGeneAnnotationFile moved = new ManagedGeneAnnotationFile(saved);
            moved.saveAs(copy);
            // Saving a file whose entries are still on disk copies all 16 entries to the new
            // place.
            Assert.Equal(16, ManagedGeneAnnotationFile.load(copy, false).getAllEntriesAsList().Count);
            // A folder that does not exist makes the save throw an IOException-derived error.
            Assert.ThrowsAny<IOException>(() => moved.saveAs(Path.Combine(dir, "missing", "x")));
            // entries of a file that is gone are an error, not an empty answer
            ManagedGeneAnnotationFile gone = new ManagedGeneAnnotationFile(copy);
            File.Delete(copy);
            Assert.ThrowsAny<IOException>(() => gone.getAnnotation("P00001"));
            ManagedGeneAnnotationFile full = ManagedGeneAnnotationFile.load(saved, false);
            // A fully loaded file equals the GAF it was saved from.
            Assert.True(full.Equals(gaf));
            Assert.Equal(16, full.getAllEntriesAsList().Count);

            ManagedGeneAnnotationFile generic = ManagedGeneAnnotationFile.CreateFromGeneric(
                Write("table.csv", "Protein,Term,Namespace,Evidence\nP1,kinase activity,F,IDA\nP1,nucleus,C,TAS\nP2,signaling,P,XYZ\n"), ',', 0, 1, 2, 3);
            Assert.Equal("table.csv", generic.Name);
            Assert.Equal(new[] { "kinase activity", "nucleus" }, generic.getAnnotation("P1").Select(a => a.Annotation).ToArray());
            // An evidence code that is not recognised maps to Unknown.
            Assert.Equal(GOEvidence.Unknown, generic.Entries["P2"].Single().Evidence);
            // A filter on cellular_component matches entries whose namespace is Component.
            Assert.Equal(GONamespace.Component, generic.getAnnotation("P1", new HashSet<GONamespace> { GONamespace.cellular_component }).Cast<ManagedGeneAnnotationFile.GeneAnnotationEntry>().Single().Namespace);
        }

        [Fact]
        public void AnnotationsAreLookedUpThroughTheOntology()
        {
            GeneOntology go = LoadOntology();
            ManagedGeneAnnotationFile gaf = ManagedGeneAnnotationFile.CreateFromGAF(WriteEnrichmentGaf());
            OntologyAnnotationProvider provider = new OntologyAnnotationProvider(go, new[] { gaf });
            // The unknown id of P00002 is dropped, unless a filter keeps its raw entry.
            Assert.Equal(new[] { "GO:0000003", "GO:0000004" }, provider.getAnnotation("P00002").Select(a => a.OntologyID).ToArray());
            Assert.Equal("fatty acid metabolic process", provider.getAnnotation("P00002")[0].getGOTerm().Name);
            Assert.Equal(new[] { "GO:0000010" }, provider.getAnnotation("P00001", new HashSet<GONamespace> { GONamespace.molecular_function }).Select(a => a.OntologyID).ToArray());
            // The raw id list keeps all three ids of P00002, the one the ontology lacks included.
            Assert.Equal(3, provider.getAllGOIDs("P00002").Count);

            // Each accession is replaced by its process term names joined by commas, with the ',',
            // ';' and '|' separators of the input kept; an id the ontology lacks shows as
            // "Requires Ontology", and P00001's NOT line adds nothing.
            Assert.Equal("fatty acid metabolic process,fatty acid metabolic process,signaling,Requires Ontology;fatty acid metabolic process|signaling",
                ManagedGeneAnnotationFile.getConcatinatedAnnotationString("P00001,P00002;P00003|P00004", GONamespace.biological_process, provider));
        }

        [Fact]
        public void GafFilesAreChecked()
        {
            string good = WriteEnrichmentGaf();
            GOAFileReader_Clustering.CheckFirstLineIfColumnsAreOK(good);
            // Dropping the first column moves every field one place left, so the column check must
            // throw.
            string shifted = Write("shifted.gaf", "!h\n" + GafLine("P00001", "GO:0000003", "P").Substring("UniProtKB\t".Length));
            Assert.Throws<Exception>(() => GOAFileReader_Clustering.CheckFirstLineIfColumnsAreOK(shifted));
            // A GO id without its prefix fails the check as well.
            Assert.Throws<Exception>(() => GOAFileReader_Clustering.CheckFirstLineIfColumnsAreOK(Write("noid.gaf", GafLine("P00001", "0000003", "P"))));
            Assert.True(GOAFileReader_Clustering.IsPartOfHeader("!gaf-version: 2.2"));
            // A GO identifier needs seven digits; three are too few.
            Assert.False(GOAFileReader_Clustering.IsGOIdentifier("GO:123"));
            Assert.True(GOAFileReader_Clustering.IsUniProtAccessionNo("Q9H0H5"));
        }

        [Fact]
        public void UserGOTermListIsParsed()
        {
            // Each line is an id with an optional p-value after a comma; a missing value becomes
            // 0, and CRLF or blank lines are accepted.
            List<Tuple<string, double>> terms = GOTermsFromUserFileReader.ReadGOIdAndPValueFromTextBox("GO:0000003,0.01\r\nGO:0000002\n\n");
            Assert.Equal(new[] { Tuple.Create("GO:0000003", 0.01), Tuple.Create("GO:0000002", 0.0) }, terms.ToArray());
            Assert.Throws<Exception>(() => GOTermsFromUserFileReader.ReadGOIdAndPValueFromTextBox("GO:123"));
            Assert.Throws<Exception>(() => GOTermsFromUserFileReader.ReadGOIdAndPValueFromTextBox("GO:0000003,x"));
            // A repeated id is rejected.
            Assert.Throws<Exception>(() => GOTermsFromUserFileReader.ReadGOIdAndPValueFromTextBox("GO:0000003\nGO:0000003"));
        }

        /// <summary>
        /// Whole-UniProt counts: 100 proteins on the process root, 10 on metabolic, 1 on lipid, 2
        /// on fatty acid, 1 on signaling (and a NOT line); the user file adds 1 on lipid.
        /// </summary>
        private string PrepareCounts()
        {
            StringBuilder gaf = new StringBuilder("!uniprot\n");
            // Accessions are numbered from P10000 in tuple order, so lipid's only protein is
            // P10000, the one that also gets the NOT line.
            int next = 10000;
            foreach (var count in new[] { Tuple.Create("GO:0000002", 1), Tuple.Create("GO:0008150", 100), Tuple.Create("GO:0000001", 10), Tuple.Create("GO:0000003", 2), Tuple.Create("GO:0000004", 1) })
                for (int i = 0; i < count.Item2; i++)
                    gaf.Append(GafLine("P" + next++, count.Item1, "P"));
            // The NOT line must not raise signaling's count.
            gaf.Append(GafLine("P10000", "GO:0000004", "P", "NOT"));
            string gafPath = Write("uniprot.gaf", gaf.ToString());
            // GetFullPath resolves a relative result against the working directory, so that is
            // switched to a fresh folder under the test directory for the call and restored in
            // finally for the other tests.
            string cwd = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(Path.Combine(dir, "run"));
            try
            {
                Directory.SetCurrentDirectory(Path.Combine(dir, "run"));
                return Path.GetFullPath(new GOClusteringAnalyzer().PrepareProteinMapForWholeUniProt(gafPath));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        /// <summary>
        /// Adds a user file with one more lipid protein, parses the term list and wires progress
        /// reporting before clustering.
        /// </summary>
        private List<ClusterRepresentativeReportEntry> Cluster(string countsPath, double cutoff, string terms, List<int> progress = null)
        {
            ManagedGeneAnnotationFile user = ManagedGeneAnnotationFile.CreateFromGAF(Write("user.gaf", GafLine("P20000", "GO:0000002", "P")));
            GOClusteringAnalyzer analyzer = new GOClusteringAnalyzer();
            if (progress != null)
                analyzer.ProgressChangedInClusteringAnalyzer += (s, e) => progress.Add(e.Progress);
            return analyzer.ClusterGOTerms(countsPath, cutoff, GOTermsFromUserFileReader.ReadGOIdAndPValueFromTextBox(terms), LoadOntology(), new[] { user });
        }

        [Fact]
        public void WholeUniProtCountsAreStoredAndReadBack()
        {
            // Five distinct terms with their direct counts; the NOT line leaves signaling at 1.
            Dictionary<string, int> counts = new PreparedDataReaderWriter_Clustering().ReadProteinAnnotationCountsMapFromFile(PrepareCounts());
            Assert.Equal(100, counts["GO:0008150"]);
            Assert.Equal(1, counts["GO:0000004"]);
            Assert.Equal(5, counts.Count);
        }

        [Fact]
        public void ClusteringKeepsRepresentativesAndListsWhatTheyDispense()
        {
            List<int> progress = new List<int>();
            // At 0.7 the fatty acid and lipid pair, at about 0.87, clusters. Signaling shares only
            // the root with them; with f = 1 the similarity is 0, so it stays.
            List<ClusterRepresentativeReportEntry> rows = Cluster(PrepareCounts(), 0.7, "GO:0000003,0.01\nGO:0000002,0.001\nGO:0000004,0.02\nGO:0000005,0.001\nGO:0999999,0.001\n", progress);
            // Obsolete and unknown ids are dropped; fatty acid goes to lipid, its better p-value.
            Assert.Equal(new[] { "GO:0000002", "GO:0000004" }, rows.Select(r => r.GOID).ToArray());
            Assert.Equal("biological_process", rows[0].GONamespace);
            Assert.Equal("lipid metabolic process", rows[0].GOTermName);
            Assert.Equal("GO:0000003-fatty acid metabolic process", rows[0].DispensedGOTerms);
            Assert.Equal("", rows[1].DispensedGOTerms);
            Assert.Equal(0, rows[1].Dispensability);
            Assert.Equal(100, progress.Last());
            // Progress values must never go down.
            Assert.True(progress.SequenceEqual(progress.OrderBy(p => p)));
            string tooltip;
            Assert.True(ClusterRepresentativeReportEntry.TryGetToolTip("Dispensability", out tooltip));

            GOClusteringAnalyzer aborted = new GOClusteringAnalyzer();
            // Aborting before the run makes clustering return nothing.
            aborted.abort();
            Assert.Empty(aborted.ClusterGOTerms(PrepareCounts(), 0.7, new List<Tuple<string, double>> { Tuple.Create("GO:0000003", 0.01) }, LoadOntology(), new ManagedGeneAnnotationFile[0]));
        }

        [Fact]
        public void ClusteringDispensesByGeneralityPValueAndParentage()
        {
            string counts = PrepareCounts();
            // Frequencies over the root's 115: fatty acid 2, lipid 4 (with the user file),
            // metabolic 14 (above 5%).
            double f3 = 2.0 / 115, f2 = 4.0 / 115, f1 = 14.0 / 115;
            // Similarity of two terms: twice the log frequency of their shared ancestor, here the
            // parent, over the sum of both log frequencies, times one minus the ancestor's
            // frequency. These numbers give sim32 about 0.87 and sim21 about 0.68; each cutoff is
            // set 0.01 away so the pair falls on the intended side.
            double sim32 = 2 * Math.Log(f2) / (Math.Log(f3) + Math.Log(f2)) * (1 - f2);
            double sim21 = 2 * Math.Log(f1) / (Math.Log(f2) + Math.Log(f1)) * (1 - f1);

            // Too general loses even with the better p-value.
            List<ClusterRepresentativeReportEntry> rows = Cluster(counts, sim21 - 0.01, "GO:0000001,0.001\nGO:0000002,0.01");
            Assert.Equal("GO:0000002", rows.Single().GOID);
            Assert.Equal("GO:0000001-metabolic process", rows.Single().DispensedGOTerms);
            // The higher p-value loses, even the parent's.
            Assert.Equal("GO:0000003", Cluster(counts, sim32 - 0.01, "GO:0000003,0.001\nGO:0000002,0.01").Single().GOID);
            // Equal p-values: the child loses to its parent.
            Assert.Equal("GO:0000002", Cluster(counts, sim32 - 0.01, "GO:0000003,0.01\nGO:0000002,0.01").Single().GOID);
            // Below the cutoff both stay; the dispensable one shows the similarity it would go at.
            rows = Cluster(counts, sim32 + 0.01, "GO:0000003,0.01\nGO:0000002,0.001");
            // Dispensability is the similarity at which the term would be dropped, rounded to two
            // places; a kept representative has 0.
            Assert.Equal(Math.Round(sim32, 2), rows.Single(r => r.GOID == "GO:0000003").Dispensability);
            Assert.Equal(0, rows.Single(r => r.GOID == "GO:0000002").Dispensability);
        }
    }
}
