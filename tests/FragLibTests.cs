/*
 * Runs FragLib end to end on literal sequences and on FASTA files written to the test folder. It
 * covers enzyme digests under DigestOptions (missed cleavages, semi-specific ends, length, m/z and
 * mass bounds, charges, fixed and variable modifications), FASTA digests that map peptides to
 * proteins and their header annotations, proteotypicity checks that write tables and summaries,
 * and fragment ion and peptide mass calculation. Expected masses are traced from monoisotopic
 * residue masses, a water of 18.01056 and a proton of 1.00728, so the neutral 927.4549 of PEPTIDEK
 * gives (927.4549 + z × 1.00728) / z at charge z.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FragLib;
using FragLib.Digest;
using FragLib.Digest.Modifications;
using FragLib.Fragments;
using FragLib.Proteotypicity;
using FragLib.TransferObjects;
using ProteomicsTools.Molecule;
using ProteomicsTools.MSAlgorithms.Interfaces;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FragLib: digests, proteotypicity checks and fragment ions on small FASTA files and peptide
    /// lists that the tests write, with masses checked against monoisotopic values.
    /// </summary>
    public class FragLibTests : TempFolderTests
    {
        // Trypsin: PEPTIDEK | AGSWLRPQLLK (R before P stays) | MAGVNR
        private const string Seq = "PEPTIDEKAGSWLRPQLLKMAGVNR";

        /// <summary>
        /// P00001's sequence is Seq split over two lines. P00002 starts with the same PEPTIDEK, so
        /// that peptide maps to two proteins and two gene names, while WQHNVLLR belongs to P00002
        /// only. The third entry is P00001's first 19 residues reversed under a Rev accession, and
        /// the tests expect it to come out as a decoy.
        /// </summary>
        private const string Fasta =
            ">sp|P00001|ONE_HUMAN First protein OS=Homo sapiens GN=ONE PE=1 SV=1\n" +
            "PEPTIDEKAGSWLRPQLLK\nMAGVNR\n" +
            ">sp|P00002|TWO_HUMAN Second protein OS=Homo sapiens GN=TWO PE=1 SV=1\n" +
            "PEPTIDEKWQHNVLLRGGGYDFSAK\n" +
            ">sp|RevP00001|ONE_HUMAN Decoy OS=Homo sapiens GN=ONE PE=1 SV=1\n" +
            "KLLQPRLWSGAKEDITPEP\n";

        /// <summary>
        /// Builds options for one enzyme with the given missed cleavages and semi flag and a
        /// peptide length of 6 to 25. The two ranges from 0 to double.MaxValue leave m/z and mass
        /// open. Callers may pass no charges at all, as the TrypsinP and CNBr digests do.
        /// </summary>
        private static DigestOptions Options(AbstractEnzyme enzyme, int missed = 0, bool semi = false, params int[] charges)
        {
            return new DigestOptions(new List<AbstractEnzyme> { enzyme }, null, missed, 6, 25, 0, double.MaxValue, 0, double.MaxValue, semi, charges);
        }

        /// <summary>
        /// A digest returns one Peptide per sequence and charge, so this set drops the charges and
        /// duplicates and compares sequences only.
        /// </summary>
        private static HashSet<string> Sequences(IEnumerable<Peptide> peptides)
        {
            return new HashSet<string>(peptides.Select(p => p.Sequence));
        }

        /// <summary>
        /// Collects what an observable job reports.
        /// </summary>
        private class Recorder : IObserver<string>
        {
            /// <summary>
            /// OnNext and OnError lock their list, so reports made from more than one thread do not
            /// collide in List.Add. Completed is a plain flag, read after the job returns.
            /// </summary>
            public readonly List<string> Messages = new List<string>();
            public readonly List<Exception> Errors = new List<Exception>();
            public bool Completed;

            public void OnNext(string value) { lock (Messages) Messages.Add(value); }
            public void OnError(Exception error) { lock (Errors) Errors.Add(error); }
            public void OnCompleted() { Completed = true; }
        }

        // ---- Digests, protease lookup, cleavage analysis, modifications ----

        [Fact]
        public void TrypsinDigestGivesPeptidesWithTheirMasses()
        {
            // With charges 1 and 2, every peptide comes twice. Mass is the singly protonated
            // value, 927.4549 + 1.00728 = 928.4622, which equals the charge 1 Mz. At charge 2, Mz
            // is (927.4549 + 2 × 1.00728) / 2 = 464.7347.
            HashSet<Peptide> peptides = new Trypsin().digest(Seq, Options(new Trypsin(), 0, false, 1, 2));

            Assert.Equal(new HashSet<string> { "PEPTIDEK", "AGSWLRPQLLK", "MAGVNR" }, Sequences(peptides));
            Peptide single = peptides.Single(p => p.Sequence == "PEPTIDEK" && p.Charge == 1);
            Peptide doubly = peptides.Single(p => p.Sequence == "PEPTIDEK" && p.Charge == 2);
            Assert.Equal(928.4622, single.Mass, 3);
            Assert.Equal(928.4622, single.Mz, 3);
            Assert.Equal(464.7347, doubly.Mz, 3);
        }

        [Fact]
        public void EnzymesCutAtTheirOwnSites()
        {
            // TrypsinP also cuts after R before P, giving AGSWLR | PQLLK, and PQLLK (5 residues)
            // falls below the minimum length of 6.
            Assert.Equal(new HashSet<string> { "PEPTIDEK", "AGSWLR", "MAGVNR" }, Sequences(new TrypsinP().digest(Seq, Options(new TrypsinP()))));
            // K before P: LysC and Trypsin keep it, LysC/P cuts; only Trypsin cuts after R.
            const string kp = "PEPTIDEKPAGSWKPEPRAK";
            // Trypsin skips K before P and cuts after R, leaving PEPTIDEKPAGSWKPEPR and the
            // too-short AK. LysC cuts only at the final K, and LysC/P cuts after every K.
            Assert.Equal(new HashSet<string> { "PEPTIDEKPAGSWKPEPR" }, Sequences(new Trypsin().digest(kp, Options(new Trypsin()))));
            Assert.Equal(new HashSet<string> { kp }, Sequences(new LysC().digest(kp, Options(new LysC()))));
            Assert.Equal(new HashSet<string> { "PEPTIDEK", "PAGSWK", "PEPRAK" }, Sequences(new LysC_P().digest(kp, Options(new LysC_P()))));
            // CNBr cuts after M, giving PEPTIDEKAGSWLRPQLLKM; the remaining AGVNR has only 5
            // residues.
            Assert.Equal(new HashSet<string> { "PEPTIDEKAGSWLRPQLLKM" }, Sequences(new CNBr().digest(Seq, Options(new CNBr()))));
        }

        [Fact]
        public void MissedCleavagesSemiSpecificAndLengthBounds()
        {
            // One missed cleavage adds each pair of neighbouring peptides, 8 + 11 and 11 + 6
            // residues.
            HashSet<string> missed = Sequences(new Trypsin().digest(Seq, Options(new Trypsin(), 1)));
            Assert.Equal(new HashSet<string> { "PEPTIDEK", "AGSWLRPQLLK", "MAGVNR", "PEPTIDEKAGSWLRPQLLK", "AGSWLRPQLLKMAGVNR" }, missed);

            // A semi-specific peptide needs one cleaved end: PEPTID keeps the protein start, and
            // EPTIDEK keeps the K site. EPTIDE has neither end, PEPTIDEKA would need a missed
            // cleavage at K, and PEPTI is under 6 residues.
            HashSet<string> semi = Sequences(new Trypsin().digest("PEPTIDEKAGSWLR", Options(new Trypsin(), 0, true)));
            Assert.Contains("PEPTID", semi);
            Assert.Contains("EPTIDEK", semi);
            Assert.Contains("AGSWLR", semi);
            Assert.DoesNotContain("EPTIDE", semi);
            Assert.DoesNotContain("PEPTIDEKA", semi);
            Assert.DoesNotContain("PEPTI", semi);
        }

        [Fact]
        public void ProteasesAreFoundByName()
        {
            // Lookup by name ignores case, and an unknown name gives null. Exactly these five
            // proteases are known.
            Assert.Equal("LysC/P", AbstractEnzyme.getProtease("lysc/p").name);
            Assert.Null(AbstractEnzyme.getProtease("Pepsin"));
            Assert.Equal(new HashSet<string> { "Trypsin", "TrypsinP", "LysC", "LysC/P", "CNBr" },
                new HashSet<string>(AbstractEnzyme.getProteases().Select(e => e.name)));
        }

        [Fact]
        public void CleavageAnalysisOfPeptides()
        {
            Trypsin trypsin = new Trypsin();
            // In the lower-case sequence, the cut after K at position 8 and the cut after the K
            // before M count. R before P is no site, and the final R ends the sequence, so the
            // count is 2.
            Assert.Equal(2, trypsin.getNumberOfCleavageSites("peptidekagswlrpqllkmagvnr"));
            Assert.False(trypsin.hasMissedCleavages("AGSWLRPQLLK"));
            Assert.True(trypsin.hasMissedCleavages("PEPTIDEKAGSWLR"));
            // AGSWLRPQLLK follows a K and ends before M in Seq, so it is fully cleaved and
            // therefore not semi-cleaved. AGSWLRPQ has only its N-terminal end at a site.
            // isOfThisDigest accepts either kind, so GSWLRP, with no cleaved end, fails.
            Assert.True(trypsin.isFullyCleavedByThis("AGSWLRPQLLK", Seq));
            Assert.False(trypsin.isSemiCleavedByThis("AGSWLRPQLLK", Seq));
            Assert.True(trypsin.isSemiCleavedByThis("AGSWLRPQ", Seq));
            Assert.True(trypsin.isOfThisDigest("PEPTID", Seq));
            Assert.False(trypsin.isOfThisDigest("GSWLRP", Seq));
        }

        [Fact]
        public void ModificationsMakeModifiedSequences()
        {
            // The modification swaps each C for the given code 'c', and the methionine
            // modification drops a leading M.
            Assert.Equal("AcDcK", new AminoAcidModification('C', "[+C2+H3+N+O]", 'c').getModifiedSequence("ACDCK"));
            Assert.Equal("PEPK", new NTerminalMethionineCleavingModification().getModifiedSequence("MPEPK"));

            // A fixed carbamidomethyl Cys through the digest: residue char registered with its mass.
            DigestOptions options = Options(new Trypsin());
            // The fixed modification is written back in bracket notation in Sequence, and the mass
            // grows by 57.02146 for each C; ACDEFCK has two.
            options.AminoAcidModifications = new List<AminoAcidModification> { (AminoAcidModification)ModificationFactory.getModification(ModificationFactory.CommonModification.CARBAMIDOMETHYL_CYS) };
            Peptide peptide = new Trypsin().digest("MAGVNRACDEFCK", options).Single(p => p.Sequence.StartsWith("A"));
            Assert.Equal("AC[+C2+H3+N+O]DEFC[+C2+H3+N+O]K", peptide.Sequence);
            Assert.Equal(new PeptideMasses().getPepMass("ACDEFCK", 1) + 2 * 57.02146, peptide.Mass, 3);

            // The initiator methionine is cleaved off the protein's N-terminal peptide only.
            options = Options(new Trypsin());
            options.SequenceModifications = new List<AbstractSequenceModification> { new NTerminalMethionineCleavingModification() };
            // With unmodified peptides dropped, MAGSVNR appears only as AGSVNR, while the M of the
            // internal MPEPTIDEK stays.
            options.KeepUnmodifiedPeptides = false;
            Assert.Equal(new HashSet<string> { "AGSVNR", "MPEPTIDEK" }, Sequences(new Trypsin().digest("MAGSVNRMPEPTIDEK", options)));
        }

        // ---- FASTA digests and proteotypicity ----

        [Fact]
        public void ProteinDigestOfAFastaFile()
        {
            // A fourth entry with X in its sequence is added. The digest reports it through
            // OnError and returns the other three proteins.
            string fasta = Write("one.fasta", Fasta + ">sp|P00003|BAD_HUMAN Holds B OS=Homo sapiens GN=BAD\nPEPTXDEKAGSWLR\n");
            ProteinDigest digest = new ProteinDigest(Options(new Trypsin()));
            Recorder recorder = new Recorder();
            digest.Subscribe(recorder);

            HashSet<CleavedProtein> proteins = digest.Digest(fasta);

            Assert.Equal(3, proteins.Count);
            // Accession, gene name and decoy flag are all taken from the header.
            CleavedProtein first = proteins.Single(p => p.Protein.AccessionId == "P00001");
            Assert.Equal("ONE", first.Protein.GeneName);
            Assert.False(first.Protein.Decoy);
            Assert.Equal(new HashSet<string> { "PEPTIDEK", "AGSWLRPQLLK", "MAGVNR" }, Sequences(first.Peptides));
            Assert.Equal(2805.496, first.Protein.Mass, 2);
            Assert.True(proteins.Single(p => p.Protein.AccessionId == "RevP00001").Protein.Decoy);
            // The protein with an unknown residue is reported and left out.
            Assert.IsType<InvalidAminoAcidException>(recorder.Errors.Single());
        }

        [Fact]
        public void SequenceDigestMapsPeptidesToProteinsAndAnnotations()
        {
            string fasta = Write("one.fasta", Fasta);
            // SequenceDigest keeps ids for protein sequences. PepSeqToProtSeqIds maps a peptide to
            // ids and ProteinSequenceIDsToSeq maps an id back, so PEPTIDEK leads to the full
            // sequences of P00001 and P00002. Subscribing before Digest lets the recorder see
            // completion.
            SequenceDigest digest = new SequenceDigest(Options(new Trypsin()));
            Recorder recorder = new Recorder();
            digest.Subscribe(recorder);
            digest.Digest(fasta);

            Assert.True(digest.IsDigestComplete && recorder.Completed);
            ICollection<uint> ids = digest.PepSeqToProtSeqIds["PEPTIDEK"];
            Assert.Equal(2, ids.Count);
            Assert.Equal(new HashSet<string> { "PEPTIDEKAGSWLRPQLLKMAGVNR", "PEPTIDEKWQHNVLLRGGGYDFSAK" },
                new HashSet<string>(ids.Select(id => digest.ProteinSequenceIDsToSeq[id])));

            List<string> proteinIds = new List<string>(), fastaIds = new List<string>(), genes = new List<string>(),
                entries = new List<string>(), descriptions = new List<string>(), headers = new List<string>();
            // getSeqAnnotation fills the ref lists for one protein sequence from the listed FASTA
            // files; this sequence belongs to P00002 alone.
            digest.getSeqAnnotation("PEPTIDEKWQHNVLLRGGGYDFSAK", new List<string> { fasta }, ref proteinIds, ref fastaIds, ref genes, ref entries, ref descriptions, ref headers);
            Assert.Equal(new[] { "P00002" }, proteinIds);
            Assert.Equal(new[] { "TWO" }, genes);
            Assert.Equal(new[] { "TWO_HUMAN" }, entries);
            Assert.Equal(new List<string> { fasta }, digest.getFastaFileForProteinSequence("PEPTIDEKWQHNVLLRGGGYDFSAK"));

            // a second file digested by the same object gives its protein an id of its own
            digest.Digest(Write("two.fasta", ">sp|P00009|NINE_HUMAN Ninth protein OS=Homo sapiens GN=NINE PE=1 SV=1\nMAGVNRACDEFK\n"));
            // Ids continue across calls on one object: three from the first file plus one new one
            // give four distinct values.
            Assert.Equal(4, digest.ProteinSequenceIDs.Values.Distinct().Count());
        }

        [Fact]
        public void PtpCheckDigestKeepsPeptideAnnotations()
        {
            // PepSeqAnnotation maps peptide → annotation kind → values. A peptide found in two
            // proteins gathers the ids and gene names of both.
            PtpCheckDigest digest = new PtpCheckDigest(Options(new Trypsin()));
            digest.Digest(new List<string> { Write("one.fasta", Fasta) });

            Dictionary<string, HashSet<string>> annotations = digest.PepSeqAnnotation["PEPTIDEK"];
            Assert.Equal(new HashSet<string> { "P00001", "P00002" }, annotations["PROTEIN_ID"]);
            Assert.Equal(new HashSet<string> { "ONE", "TWO" }, annotations["GENENAME"]);
            Assert.Equal(new HashSet<string> { "P00002" }, digest.PepSeqAnnotation["WQHNVLLR"]["PROTEIN_ID"]);
        }

        [Fact]
        public void ProteotypicityCheckIsWrittenToATableWithSummary()
        {
            string fasta = Write("one.fasta", Fasta);
            PtpCheckDigest digest = new PtpCheckDigest(Options(new Trypsin()));
            digest.Digest(fasta);
            string output = Path.Combine(dir, "out", "ptp.tsv");
            // The table goes to an "out" subfolder. The summary reports the protease, the protein
            // count and the given duration of 3 s as 00:00:03.
            FilePtpCheckResult result = new FilePtpCheckResult(output, true, new List<string> { fasta }, null, false, digest, TimeSpan.FromSeconds(3), null);
            PtpChecker checker = new PtpChecker(digest, result);

            // After the header, each queried peptide gets a row in query order, whether it was
            // found or not.
            checker.CheckProteotypicity(new List<string> { "PEPTIDEK", "WQHNVLLR", "NOTINIT" });
            result.writeSummary(Path.Combine(dir, "summary.txt"));

            string[] lines = File.ReadAllLines(output);
            Assert.Equal(4, lines.Length);
            List<string> header = lines[0].Split('\t').ToList();
            Assert.Equal(new[] { "PeptideSequence", "FoundInDigest" }, header.Take(2));
            string[] shared = lines[1].Split('\t');
            Assert.Equal("True", shared[1]);
            // Count columns hold the number of distinct values. List columns join the values with
            // ';' in no fixed order, hence the set comparison.
            Assert.Equal("2", shared[header.IndexOf("Count(PROTEIN_ID)")]);
            Assert.Equal("2", shared[header.IndexOf("Count(PROTEIN_SEQUENCEs)")]);
            Assert.Equal(new HashSet<string> { "P00001", "P00002" }, new HashSet<string>(shared[header.IndexOf("PROTEIN_ID")].Split(';')));
            Assert.Equal("1", lines[2].Split('\t')[header.IndexOf("Count(PROTEIN_ID)")]);
            // A peptide missing from the digest still fills every column, so its row splits into
            // as many cells as the header.
            Assert.Equal(new[] { "NOTINIT", "False" }, lines[3].Split('\t').Take(2));
            Assert.Equal(header.Count, lines[3].Split('\t').Length);

            string summary = File.ReadAllText(Path.Combine(dir, "summary.txt"));
            Assert.Contains("Protease: Trypsin", summary);
            Assert.Contains("Number of protein sequences digested: 3", summary);
            Assert.Contains("Duration: 00:00:03", summary);
        }

        [Fact]
        public void FilteredSummaryCountsUniquePeptidesAndAnnotations()
        {
            PtpCheckDigest digest = new PtpCheckDigest(Options(new Trypsin()));
            digest.Digest(Write("one.fasta", Fasta));
            List<string> query = new List<string> { "PEPTIDEK", "WQHNVLLR", "AGSWLRPQLLK", "NOTINIT" };

            // PEPTIDEK maps to two proteins, so with the unique filter only WQHNVLLR and
            // AGSWLRPQLLK remain, each from a single protein. NOTINIT is not in the digest.
            FilterSummaryCheckResult unique = new FilterSummaryCheckResult(true);
            new PtpChecker(digest, unique).GetFilteredPtpSummary(query, new List<string> { "GENENAME" }, true, new List<string> { "PROTEIN_ID" }, true);
            Assert.Equal(2, unique.FilterSummary.UniquePeptides);
            Assert.Equal(2, unique.FilterSummary.UniqueSequences);
            Assert.Equal(2, unique.FilterSummary.UniqueByAnnotation["PROTEIN_ID"]);

            FilterSummaryCheckResult total = new FilterSummaryCheckResult(false);
            // Without the filter, all three found peptides count, and their gene names give two
            // distinct values, ONE and TWO.
            new PtpChecker(digest, total).GetTotalUniqueCounts(query, new List<string> { "PROTEIN_ID", "GENENAME" });
            Assert.Equal(3, total.FilterSummary.UniquePeptides);
            Assert.Equal(2, total.FilterSummary.UniqueByAnnotation["GENENAME"]);

            string edges = Path.Combine(dir, "edges.tsv");
            // The edges file writes one row for each peptide and annotation value, so PEPTIDEK
            // gives two rows and NOTINIT none. The summary takes its counts from the FilterSummary
            // passed in, here the total one with 3 peptides.
            PeptideEdgesFileCheckResult edgeResult = new PeptideEdgesFileCheckResult(edges, false, new List<string>(), false, total.FilterSummary);
            new PtpChecker(digest, edgeResult).GetFilteredPtpSummary(query, new List<string>(), false, new List<string> { "PROTEIN_ID" }, true);
            edgeResult.writeSummary(Path.Combine(dir, "edges.txt"));
            Assert.Equal(new[] { "PeptideSequence\tPROTEIN_ID", "PEPTIDEK\tP00001", "PEPTIDEK\tP00002", "WQHNVLLR\tP00002", "AGSWLRPQLLK\tP00001" }, File.ReadAllLines(edges));
            // an annotation no protein has leaves its cell empty, so the others stay under their headers
            string gaps = Path.Combine(dir, "gaps.tsv");
            PeptideEdgesFileCheckResult gapResult = new PeptideEdgesFileCheckResult(gaps, false, new List<string>(), false, total.FilterSummary);
            new PtpChecker(digest, gapResult).GetFilteredPtpSummary(new List<string> { "WQHNVLLR" }, new List<string>(), false, new List<string> { "ORGANISM", "PROTEIN_ID" }, false);
            Assert.Equal(new[] { "PeptideSequence\tORGANISM\tPROTEIN_ID", "WQHNVLLR\t\tP00002" }, File.ReadAllLines(gaps));
            Assert.Contains("Peptide Sequence: 3 of 3", File.ReadAllText(Path.Combine(dir, "edges.txt")));
        }

        // ---- Fragments and masses ----

        private static LossType Loss(CommonLossTypes type)
        {
            // Loss types come from one shared factory instance.
            return CommonFragmentLossTypesFactory.getInstance().getCommonLossType(type);
        }

        /// <summary>
        /// SingleOrDefault gives null when no ion matches and throws when several do, so each
        /// lookup also checks that type, position, charge and loss pick out a single ion. A null
        /// loss means NoLoss.
        /// </summary>
        private static FragmentIon Ion(List<FragmentIon> ions, IonTypes type, int position, int charge, LossType loss = null)
        {
            return ions.SingleOrDefault(f => f.Type == type && f.Position == position && f.Charge == charge
                && f.LossType.Equals(loss ?? Loss(CommonLossTypes.NoLoss)));
        }

        [Fact]
        public void FragmentIonsOfPlainAndModifiedSequences()
        {
            FragmentationOptions options = new FragmentationOptions(new HashSet<IonTypes> { IonTypes.b, IonTypes.y, IonTypes.precursor },
                new[] { Loss(CommonLossTypes.NoLoss), Loss(CommonLossTypes.H2O) });
            // Lower-case input is accepted. b2 = P 97.05276 + E 129.04259 + 1.00728 = 227.1026. y1
            // = K 128.09496 + water 18.01056 + proton = 147.1128. y3 (DEK) at charge 2 is
            // (372.16449 + 18.01056 + 2 × 1.00728) / 2 = 196.0948.
            List<FragmentIon> ions = Fragmentation.DefaultInstance.getFragments("peptidek", 2, options);

            Assert.Equal(227.1026, Ion(ions, IonTypes.b, 2, 1).Mz, 3);
            Assert.Equal(147.1128, Ion(ions, IonTypes.y, 1, 1).Mz, 3);
            Assert.Equal(196.0948, Ion(ions, IonTypes.y, 3, 2).Mz, 3);
            // The precursor sits at position 8, the full length, with the peptide's charge 2 Mz.
            Assert.Equal(464.7347, Ion(ions, IonTypes.precursor, 8, 2).Mz, 3);
            // Water is lost only once the ion holds S, T, E or D.
            Assert.Equal(209.0921, Ion(ions, IonTypes.b, 2, 1, Loss(CommonLossTypes.H2O)).Mz, 3);
            // b2 minus water is 227.1026 − 18.0106 = 209.0921. b1 (P) and y1 (K) hold none of S,
            // T, E or D.
            Assert.Null(Ion(ions, IonTypes.b, 1, 1, Loss(CommonLossTypes.H2O)));
            Assert.Null(Ion(ions, IonTypes.y, 1, 1, Loss(CommonLossTypes.H2O)));

            // Underscores mark the termini, and the bracket adds phosphate to T. y5 is TIDEK:
            // 586.29623 + 18.01056 + 79.9663 + 1.00728 = 685.2804. The options keep only positions
            // 2 to 6 and m/z 200 to 1000.
            List<FragmentIon> phospho = Fragmentation.DefaultInstance.getFragments("_PEPT[+H+O3+P]IDEK_", 1,
                new FragmentationOptions(new HashSet<IonTypes> { IonTypes.y }, null, 200, 1000, 6, 2));
            Assert.Equal(685.2804, Ion(phospho, IonTypes.y, 5, 1).Mz, 3);
            Assert.All(phospho, f => Assert.InRange(f.Position, 2, 6));
            Assert.All(phospho, f => Assert.InRange(f.Mz, 200, 1000));

            // an N-terminal acetyl adds 42.0106 / 2 to the doubly charged precursor
            List<FragmentIon> acetylated = Fragmentation.DefaultInstance.getFragments("_[+C2+H2+O]PEPTIDEK_", 2, options);
            // 464.7347 + 42.0106 / 2 = 464.7347 + 21.0053 = 485.7400.
            Assert.Equal(485.7400, Ion(acetylated, IonTypes.precursor, 8, 2).Mz, 3);
            // without the precursor loss combinations the plain precursor comes once
            FragmentationOptions plainPrecursor = new FragmentationOptions(new HashSet<IonTypes> { IonTypes.precursor }, null, 0, double.MaxValue, int.MaxValue, 0, false);
            Assert.Single(Fragmentation.DefaultInstance.getFragments("PEPTIDEK", 2, plainPrecursor), f => f.Type == IonTypes.precursor);
            // a loss that needs no particular residue reaches every y ion
            LossType phosphate = CommonFragmentLossTypesFactory.getInstance().getNewLossType("+H3+P+O4");
            List<FragmentIon> lossy = Fragmentation.DefaultInstance.getFragments("PEPTIDEK", 1, new FragmentationOptions(new HashSet<IonTypes> { IonTypes.y }, new[] { phosphate }));
            // PEPTIDEK has y1 to y7, and each carries the phosphate loss once.
            Assert.Equal(7, lossy.Count(f => f.LossType == phosphate));
        }

        [Fact]
        public void MzIsFilledInForAGivenIonList()
        {
            LossType noLoss = Loss(CommonLossTypes.NoLoss);
            // The ions are given with Mz unset, and the ref overload fills it in place.
            List<FragmentIon> ions = new List<FragmentIon>
            {
                new FragmentIon(IonTypes.y, 3, 0, 1, noLoss),
                new FragmentIon(IonTypes.b, 2, 0, 1, Loss(CommonLossTypes.H2O)),
                new FragmentIon(IonTypes.b, 8, 0, 1, noLoss),
                new FragmentIon(IonTypes.precursor, 8, 0, 3, noLoss)
            };
            Fragmentation.DefaultInstance.getFragments("PEPTIDEK", ref ions);

            // y3 is DEK at 391.1823, and b2 − H2O is 209.0921. The charge 3 precursor is (927.4549
            // + 3 × 1.00728) / 3 = 310.1589. b8 would span the whole peptide, which no b ion does,
            // so its Mz stays NaN.
            Assert.Equal(391.1823, ions[0].Mz, 3);
            Assert.Equal(209.0921, ions[1].Mz, 3);
            Assert.True(double.IsNaN(ions[2].Mz));
            Assert.Equal(310.1589, ions[3].Mz, 3);
        }

        [Fact]
        public void FragmentationServesAsFragmentCalculator()
        {
            IFragmentCalculator calculator = new Fragmentation();
            // Neutral running sum of PE plus one water, as the fragment loops keep it.
            double sum = 97.05276 + 129.04259 + 18.01056;
            // getMz takes the sum with its water. For a b ion it removes the water and adds a
            // proton, 244.10591 − 18.01056 + 1.00728 = 227.1026, and removes one more water for
            // the H2O loss. getLosstypeMzFromIon takes the sum without the water and gives the
            // same b2.
            Assert.Equal(227.1026, calculator.getMz(sum, IonTypes.b, 1, Loss(CommonLossTypes.NoLoss)), 3);
            Assert.Equal(209.0921, calculator.getMz(sum, IonTypes.b, 1, Loss(CommonLossTypes.H2O)), 3);
            Assert.Equal(227.1026, calculator.getLosstypeMzFromIon(sum - 18.01056, IonTypes.b, 1, Loss(CommonLossTypes.NoLoss)), 3);
        }

        [Fact]
        public void EasyFragmentCalculatorGivesFilteredBAndYIons()
        {
            // The calculator returns only b and y ions from position 3 on, and doubly charged ions
            // only with a mass of at least 800, so y7 appears at charge 2 but y3 does not.
            List<FragmentIon> ions = new EasyFragmentCalculator().GenerateFragments("_PEPTIDEK_");

            Assert.NotEmpty(ions);
            Assert.All(ions, f => Assert.True(f.Type == IonTypes.b || f.Type == IonTypes.y));
            Assert.All(ions, f => Assert.True(f.Position >= 3));
            Assert.All(ions.Where(f => f.Charge == 2), f => Assert.True(f.Mass >= 800));
            Assert.Equal(391.1823, Ion(ions, IonTypes.y, 3, 1).Mz, 3);
            Assert.NotNull(Ion(ions, IonTypes.y, 7, 2));
            Assert.Null(Ion(ions, IonTypes.y, 3, 2));
            // Ammonia needs R, K, N or Q; the y ions hold K from position 1 on, the b ions never do.
            Assert.NotNull(Ion(ions, IonTypes.y, 3, 1, Loss(CommonLossTypes.NH3)));
            Assert.Null(Ion(ions, IonTypes.b, 3, 1, Loss(CommonLossTypes.NH3)));
        }

        [Fact]
        public void PeptideAndModificationMasses()
        {
            PeptideMasses masses = new PeptideMasses();
            // getPepMass is neutral: residues plus one water. getPeptideMass of DEK at charge 1
            // with the flag set gives the y3 value, and getPepMz reads underscore notation.
            Assert.Equal(927.4549, masses.getPepMass("PEPTIDEK"), 3);
            Assert.Equal(391.1823, masses.getPeptideMass("DEK", 1, true), 3);
            Assert.Equal(464.7347, masses.getPepMz("_PEPTIDEK_", 2), 3);
            Assert.Equal(927.4549 + 79.9663, masses.getPepMass("_PEPT[+H+O3+P]IDEK_"), 3);
            Assert.Equal(79.9663, masses.getModificationMass("+H+O3+P"), 3);
            // An unknown residue J and an unclosed bracket raise distinct exceptions. applyCharge
            // only adds z protons and does not divide by z.
            Assert.Throws<InvalidAminoAcidException>(() => masses.getPepMass("PEPTJDEK"));
            Assert.Throws<InvalidCmidParseException>(() => masses.getPepMass("_PEPT[+H+O3+PIDEK_"));
            Assert.Equal(1000 + 2 * 1.00728, PeptideMasses.applyCharge(1000, 2), 4);

            // the building block cache can be filled eagerly before it was ever read
            PeptideMasses eager = new PeptideMasses();
            // Filling the cache eagerly gives one mass for each of the 20 standard residues.
            eager.initializeBuildingBlockMasses(1, false, true);
            Assert.Equal(20, eager.getBuildingBlockMasses().Count);
        }

        [Fact]
        public void ResidueMassTableAndModificationRegistration()
        {
            AminoAcidMasses masses = new AminoAcidMasses();
            Assert.Equal(186.0793, masses.getAminoAcidMass('W'), 3);
            Assert.Equal(113.0841, masses.getAll()['L'], 3);

            // A modified residue is registered under a new char with a code of 128 or more,
            // outside the ASCII letters. Its mass is C 103.00919 + 57.02146 = 160.0306.
            // Registering the same string again returns the same char.
            char cam = masses.registerModificationAsOneLetterCode("C[+C2+H3+N+O]");
            Assert.True(cam >= 128);
            Assert.Equal(160.0306, masses.getAminoAcidMass(cam), 3);
            Assert.Equal("C[+C2+H3+N+O]", masses.getMapping(cam));
            Assert.Equal(cam, masses.registerModificationAsOneLetterCode("C[+C2+H3+N+O]"));
            PeptideMasses peptideMasses = new PeptideMasses(masses);
            Assert.Equal(57.02146, peptideMasses.getPepMass("AC" + cam + "K") - peptideMasses.getPepMass("ACCK"), 3);
        }

        // ---- Rules the digests and fragments rest on ----

        [Fact]
        public void DigestOptionsChargesAndBoundsAreApplied()
        {
            // Each charge gets its own mass, the high one too.
            DigestOptions options = Options(new Trypsin(), 0, false, 1, 2, 3);
            // MinMz 100 keeps all three charges; charge 3 gives (927.4549 + 3 × 1.00728) / 3 =
            // 310.1589.
            options.MinMz = 100;
            HashSet<Peptide> peptides = new Trypsin().digest("PEPTIDEK", options);
            Assert.Equal(310.1589, peptides.Single(p => p.Charge == 3).Mz, 3);
            Assert.Equal(464.7347, peptides.Single(p => p.Charge == 2).Mz, 3);
            Assert.Equal(928.4622, peptides.Single(p => p.Charge == 1).Mass, 3);

            // One charge with a bound set, and a charge list changed afterwards.
            options = new DigestOptions();
            options.Enzymes = new HashSet<AbstractEnzyme> { new Trypsin() };
            options.MaxMz = 1000;
            Assert.Single(new Trypsin().digest("PEPTIDEK", options));
            options.Charges = new List<ushort> { 2 };
            options.Charges = new List<ushort> { 1, 2 };
            Assert.Equal(2, new Trypsin().digest("PEPTIDEK", options).Count);
            // Duplicate charges are merged: 2, 1, 2 yields charges 1 and 2.
            options.Charges = new List<ushort> { 2, 1, 2 };
            ushort[] charges;
            double[] masses;
            Assert.True(options.isInAnyMzAndMassRange("PEPTIDEK", out charges, out masses));
            Assert.Equal(new ushort[] { 1, 2 }, charges.OrderBy(c => c));

            // The mass bounds (neutral mass) are applied.
            options = Options(new Trypsin(), 0, false, 1, 2);
            options.MinMass = 5000;
            options.MaxMass = 6000;
            // The bounds are compared with the neutral 927.4549, so 5000 to 6000 keeps nothing,
            // while 927 to 928 below keeps both charges.
            Assert.Empty(new Trypsin().digest("PEPTIDEK", options));
            options = Options(new Trypsin(), 0, false, 1, 2);
            options.MinMass = 927;
            options.MaxMass = 928;
            Assert.Equal(2, new Trypsin().digest("PEPTIDEK", options).Count);
        }

        [Fact]
        public void VariableAndFixedModificationsCombine()
        {
            // A variable modification replaces the residue.
            List<string> variants = new AminoAcidModification('M', "[+O]", 'x', true, 2).getModifiedSequences("AMM");
            Assert.Equal(new HashSet<string> { "AMM", "AxM", "AMx", "Axx" }, new HashSet<string>(variants));
            Assert.Equal(4, variants.Count);
            DigestOptions options = Options(new Trypsin());
            options.MinPeptideLength = 4;
            options.AminoAcidModifications = new List<AminoAcidModification> { (AminoAcidModification)ModificationFactory.getModification(ModificationFactory.CommonModification.OXYDIZEDMETHIONINE_MET) };
            // MinPeptideLength 4 admits AMMK. The expected set has one oxidised M at a time.
            // AM[+O]MK weighs 71.03711 + 2 × 131.04049 + 15.99491 + 128.09496 + 18.01056 + 1.00728
            // = 496.2258.
            HashSet<Peptide> peptides = new Trypsin().digest("AMMK", options);
            Assert.Equal(new HashSet<string> { "AMMK", "AM[+O]MK", "AMM[+O]K" }, Sequences(peptides));
            Assert.Equal(496.2258, peptides.Single(p => p.Sequence == "AM[+O]MK").Mass, 3);

            // The fixed modification holds in every variable combination.
            options = Options(new Trypsin());
            options.MinPeptideLength = 4;
            options.AminoAcidModifications = new List<AminoAcidModification>
            {
                (AminoAcidModification)ModificationFactory.getModification(ModificationFactory.CommonModification.CARBAMIDOMETHYL_CYS),
                (AminoAcidModification)ModificationFactory.getModification(ModificationFactory.CommonModification.OXYDIZEDMETHIONINE_MET)
            };
            // The fixed carbamidomethyl C appears in every result, so plain ACMK is absent. The
            // mass is 71.03711 + 103.00919 + 57.02146 + 131.04049 + 15.99491 + 128.09496 +
            // 18.01056 + 1.00728 = 525.2160.
            peptides = new Trypsin().digest("ACMK", options);
            Assert.Equal(new HashSet<string> { "AC[+C2+H3+N+O]MK", "AC[+C2+H3+N+O]M[+O]K" }, Sequences(peptides));
            Assert.Equal(525.2160, peptides.Single(p => p.Sequence == "AC[+C2+H3+N+O]M[+O]K").Mass, 3);

            // Each options object keeps its own masses when another registers other modifications.
            Options(new Trypsin()).AminoAcidModifications = new List<AminoAcidModification> { (AminoAcidModification)ModificationFactory.getModification(ModificationFactory.CommonModification.OXYDIZEDMETHIONINE_MET) };
            Assert.Equal(525.2160, new Trypsin().digest("ACMK", options).Single(p => p.Sequence == "AC[+C2+H3+N+O]M[+O]K").Mass, 3);
        }

        [Fact]
        public void ProteinDigestOfSeveralFastaFiles()
        {
            // Parallel files no longer modify the result while it is merged.
            List<string> files = new List<string>();
            // Six files of 40 entries each. Substring(j % 5) trims 0 to 4 residues, so the same
            // sequences recur under different accessions, and all 240 accessions must come back
            // distinct.
            for (int i = 0; i < 6; i++)
            {
                string text = "";
                for (int j = 0; j < 40; j++)
                {
                    text += ">sp|Q" + i + "_" + j + "|P" + j + "_HUMAN Protein GN=G" + j + "\n" + "PEPTIDEKAGSWLRPQLLKMAGVNR".Substring(j % 5) + "GGGYDFSAKWQHNVLLR\n";
                }
                files.Add(Write("f" + i + ".fasta", text));
            }
            HashSet<CleavedProtein> proteins = new ProteinDigest(Options(new Trypsin())).Digest(files);
            Assert.Equal(240, proteins.Count);
            Assert.Equal(240, proteins.Select(p => p.Protein.AccessionId).Distinct().Count());
        }

        [Fact]
        public void ModificationLossesReachTheirIons()
        {
            // The losses array has one slot per residue plus a pad at each end, 8 + 2 = 10. Slot 9
            // is the C-terminal pad, so y1 to y7 carry the loss and the b ions never do.
            LossType phosphate = CommonFragmentLossTypesFactory.getInstance().getNewLossType("H3PO4");
            FragmentationOptions options = new FragmentationOptions(new HashSet<IonTypes> { IonTypes.b, IonTypes.y }, null);

            // A loss on the C-terminal pad reaches y1 and every later y ion, as the N-terminal
            // pad's loss reaches b1.
            List<LossType>[] losses = new List<LossType>[10];
            losses[9] = new List<LossType> { phosphate };
            List<FragmentIon> ions = Fragmentation.DefaultInstance.getFragments("PEPTIDEK", 1, options, new ModificationOptions("PEPTIDEK", losses));
            Assert.NotNull(Ion(ions, IonTypes.y, 1, 1, phosphate));
            Assert.NotNull(Ion(ions, IonTypes.y, 7, 1, phosphate));
            Assert.Null(Ion(ions, IonTypes.b, 7, 1, phosphate));

            // A loss on a residue below the minimum fragment number still reaches the later ions.
            losses = new List<LossType>[10];
            // Slot 1 is the first residue, P. With MinFragmentNumber 3, b1 and b2 are not
            // produced, yet b3 to b7 still carry the loss. y3 (DEK) does not contain P.
            losses[1] = new List<LossType> { phosphate };
            options.MinFragmentNumber = 3;
            ions = Fragmentation.DefaultInstance.getFragments("PEPTIDEK", 1, options, new ModificationOptions("PEPTIDEK", losses));
            Assert.NotNull(Ion(ions, IonTypes.b, 3, 1, phosphate));
            Assert.NotNull(Ion(ions, IonTypes.b, 7, 1, phosphate));
            Assert.Null(Ion(ions, IonTypes.y, 3, 1, phosphate));
        }

        [Fact]
        public void ProteotypicityResultsAndFilters()
        {
            // The digest is semi-specific with charges 1 and 2, so PEPTIDEK and WQHNVLLR appear
            // once per charge. Only WQHNVLLR belongs to a single protein.
            PtpCheckDigest digest = new PtpCheckDigest(Options(new Trypsin(), 0, true, 1, 2));
            digest.Digest(Write("one.fasta", Fasta));

            // A peptide of one protein stays unique though the digest lists its id per charge.
            FilterSummaryCheckResult unique = new FilterSummaryCheckResult(false);
            new PtpChecker(digest, unique).GetFilteredPtpSummary(new List<string> { "WQHNVLLR", "PEPTIDEK" }, new List<string>(), true, new List<string> { "PROTEIN_ID" }, false);
            Assert.Equal(1, unique.FilterSummary.UniquePeptides);

            // A bare output file name is written to the current folder.
            string current = Environment.CurrentDirectory;
            // CurrentDirectory is process-wide, so it is restored in finally even when the check
            // throws. The file must hold a header and one row.
            try
            {
                Environment.CurrentDirectory = dir;
                FilePtpCheckResult result = new FilePtpCheckResult("bare.tsv", false, new List<string>(), null, false, digest, TimeSpan.Zero, null);
                new PtpChecker(digest, result).CheckProteotypicity(new List<string> { "WQHNVLLR" });
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            Assert.Equal(2, File.ReadAllLines(Path.Combine(dir, "bare.tsv")).Length);
        }
    }
}
