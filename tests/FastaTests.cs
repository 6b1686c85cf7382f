/*
 * Runs the FASTA side of the proteomics library on small UniProt-style files that each test writes
 * to its own temporary folder. It covers header-token parsers, converting a text FASTA into a
 * managed file with a parsing rule, lazy loading and export, lookup and merging of header metadata
 * by inference id, digest peptide records and decoys, sequence hashes, rule serialisation, the
 * annotator and the folder-indexing database manager. UniProtRule and SaveManaged are the shared
 * setup: the rule names Accession as its inference token, so every lookup by id in the later tests
 * goes through accessions such as P02768.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProteomicsTools.Parser.Fasta;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.Digest;
using ProteomicsTools.TransferObjects.Interfaces;
using ProteomicsTools.TransferObjects.Parsing;
using ProteomicsTools.TransferObjects.SearchEngine;
using TokenizedParsingEditor;
using Xunit;

namespace Tests
{
    public class FastaTests
    {
        /// <summary>
        /// Three entries. Albumin's sequence spans two lines (60 + 16 residues) that must be
        /// joined. The unreviewed tr entry has no GN= field and ends in '*', which the managed file
        /// drops from the sequence. Insulin sits on one line. The exports and lookups below depend
        /// on these exact headers.
        /// </summary>
        internal const string UNIPROT_FASTA =
            ">sp|P02768|ALBU_HUMAN Serum albumin OS=Homo sapiens OX=9606 GN=ALB PE=1 SV=2\n" +
            "MKWVTFISLLFLFSSAYSRGVFRRDAHKSEVAHRFKDLGEENFKALVLIAFAQYLQQCPF\n" +
            "EDHVKLVNEVTEFAKT\n" +
            ">tr|Q9XYZ1|Q9XYZ1_HUMAN Uncharacterized protein OS=Homo sapiens OX=9606 PE=3 SV=1\n" +
            "MSTNPKPQRKTKRNTNRRPQDVKFPGG*\n" +
            ">sp|P01308|INS_HUMAN Insulin OS=Homo sapiens OX=9606 GN=INS PE=1 SV=1\n" +
            "MALWMRLLPLLALLALWGPDPAAAFVNQHLCGSHLVEALYLVCGERGFFYTPKT\n";

        /// <summary>
        /// Each call makes a fresh GUID-named folder under the temp path, so tests running in
        /// parallel never share or overwrite a file, and each written file sits alone in its
        /// folder; nothing deletes these folders afterwards.
        /// </summary>
        internal static string WriteFile(string name, string text)
        {
            string dir = Path.Combine(Path.GetTempPath(), "fastatests_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SwissprotParserMapsSequencesToHeaderTokens()
        {
            AdvancedSwissprotFastaParser parser = new AdvancedSwissprotFastaParser();
            // Keys are whole sequences with the wrapped lines joined; each value maps a header
            // token to the set of kinds it was recognised as.
            var sequences = parser.getAnnotatedSequences(WriteFile("small.fasta", UNIPROT_FASTA));
            Assert.Equal(3, sequences.Count);
            var albumin = sequences["MKWVTFISLLFLFSSAYSRGVFRRDAHKSEVAHRFKDLGEENFKALVLIAFAQYLQQCPFEDHVKLVNEVTEFAKT"];
            Assert.Contains("PROTEIN_ID", albumin["P02768"]);
            Assert.Contains("ENTRY_NAME_SPROT", albumin["ALBU_HUMAN"]);
            Assert.Contains("GENENAME", albumin["ALB"]);
            // a gene name equal to the header's id gives that token both kinds
            var custom = parser.getAnnotatedSequences(WriteFile("custom.fasta", ">ALB Serum albumin GN=ALB\nMKWVTF\n"));
            Assert.Equal(new HashSet<string> { "FASTA_ID", "GENENAME" }, custom["MKWVTF"]["ALB"]);
            // The key=value parser works on a single header string rather than a file and indexes
            // each value under its key name, so abc maps to GENE and human to ORG.
            Dictionary<string, HashSet<string>> kvp = new KvpAnnotatedFastaParser().getProteinAnnotation(">PROT1 GENE=abc ORG=human");
            Assert.Contains("GENE", kvp["abc"]);
            Assert.Contains("ORG", kvp["human"]);
        }
    
        /// <summary>
        /// '$' delimits each $[tag]$ placeholder, and every tag used must be in the set, or
        /// generate throws, as the rule test's last assertion shows. Accession and UniProtId sit
        /// next to each other with no literal between them; for the tr header the parsed result
        /// gives both the value Q9XYZ1.
        /// </summary>
        internal static FASTAParsingRule UniProtRule()
        {
            HashSet<string> tags = new HashSet<string> { "Database", "Accession", "UniProtId", "Protein Name", "Protein Description", "Organism", "Gene", "Protein Existence", "Sequence Version" };
            return new FASTAParsingRule(ParsingRule.generate(">$[Database]$|$[Accession]$[UniProtId]$|$[Protein Name]$ $[Protein Description]$ OS=$[Organism]$ GN=$[Gene]$ PE=$[Protein Existence]$ SV=$[Sequence Version]$", tags, '$', "UniProt FASTA", false), "Accession");
        }

        /// <summary>
        /// The small FASTA converted and saved as "name.bgsfasta"; returns the saved path.
        /// </summary>
        internal static string SaveManaged(string text, string name)
        {
            // The text file is read into a managed file. The parsing rule is set before saveAs so
            // the saved file carries it; Name and Organism are read back by the header-only open
            // in the next test.
            ManagedFASTAFile file = ManagedFASTAFile.fromTextFile(WriteFile(name + ".fasta", text));
            file.ParsingRule = UniProtRule();
            file.Name = name;
            file.Organism = "Human";
            // Backslashes are normalised to '/' so the comparison with FilePath holds for either
            // separator. The destination has no extension because saveAs appends
            // FASTAFILEEXTENSION, as the next assertion checks: .../small becomes
            // .../small.bgsfasta.
            string destination = Path.Combine(Path.GetDirectoryName(file.FilePath.Replace("\\", "/")), name);
            file.saveAs(destination);
            Assert.Equal(destination + ManagedFASTAFile.FASTAFILEEXTENSION, file.FilePath.Replace("\\", "/"));
            return destination + ManagedFASTAFile.FASTAFILEEXTENSION;
        }

        [Fact]
        public void ConvertedFastaOpensHeaderOnlyAndLoadsLazily()
        {
            string path = SaveManaged(UNIPROT_FASTA, "small");
            // Passing true opens only the header block: the name, the original text file name, the
            // organism, the entry count and the rule are available before any protein is loaded.
            ManagedFASTAFile opened = new ManagedFASTAFile(path, true);
            Assert.Equal("small", opened.Name);
            Assert.Equal("small.fasta", opened.OriginalFileName);
            Assert.Equal("Human", opened.Organism);
            Assert.Equal(3, opened.NrOfEntries);
            Assert.Equal("Accession", opened.ParsingRule.InferenceToken);
            // The reader walks the entries in file order and returns null once all three are read;
            // it is closed before the bulk load below.
            ManagedFASTAFile.ManagedFASTAProteinReader reader = opened.getProteinReader();
            Assert.Equal("P02768", reader.Read().InferenceId);
            Assert.NotNull(reader.Read());
            Assert.NotNull(reader.Read());
            Assert.Null(reader.Read());
            reader.Close();

            // The handlers are attached before Proteins is first read, because that read starts
            // the load. Progress arrives as (loaded, total) tuples ending at (3, 3), and
            // FinishedLoading fires once.
            List<Tuple<int, int>> progress = new List<Tuple<int, int>>();
            int finished = 0;
            opened.DataEntriesLoading += (sender, e) => progress.Add(e);
            opened.FinishedLoading += (sender, e) => finished++;
            IProtein[] proteins = opened.Proteins;
            Assert.Equal(3, proteins.Length);
            Assert.Equal(Tuple.Create(3, 3), progress.Last());
            Assert.Equal(1, finished);
            // The trailing '*' of the tr entry is stripped, and its Accession becomes the
            // inference id.
            Assert.Equal("MSTNPKPQRKTKRNTNRRPQDVKFPGG", proteins[1].Sequence);
            Assert.Equal("Q9XYZ1", proteins[1].InferenceId);
            Assert.Equal("ALB", proteins[0].Meta["Gene"]);

            // After the cache is cleared, Entries still yields all three entries, so the data is
            // read again on demand. The stream constructor gives the same headers in the same
            // order but has no FilePath.
            opened.clearCache();
            Assert.Equal(3, opened.Entries.Length);
            ManagedFASTAFile fromStream = new ManagedFASTAFile(new MemoryStream(File.ReadAllBytes(path)));
            Assert.Equal(proteins.Select(p => p.FastaDescription), fromStream.Proteins.Select(p => p.FastaDescription));
            Assert.Null(fromStream.FilePath);
        }

        [Fact]
        public void SaveAfterSaveAsWritesTheNewFile()
        {
            ManagedFASTAFile file = ManagedFASTAFile.fromTextFile(WriteFile("a.fasta", UNIPROT_FASTA));
            file.ParsingRule = UniProtRule();
            string destination = Path.Combine(Path.GetDirectoryName(file.FilePath.Replace("\\", "/")), "b.bgsfasta");
            // saveAs moves FilePath to the new file, so the later save() writes b.bgsfasta rather
            // than the converted original; reopening that file shows the changed organism.
            file.saveAs(destination);
            file.Organism = "Changed";
            file.save();
            Assert.Equal("Changed", new ManagedFASTAFile(destination).Organism);
            // The cache is cleared before the residue replacement. Afterwards the first protein,
            // albumin, which holds 'I' in FISLL, must contain none.
            file.clearCache();
            file.ReplaceIsolycineWithLycine();
            Assert.DoesNotContain('I', file.Proteins[0].Sequence);

            // A save that cannot be written fails and leaves the file where it was.
            Assert.ThrowsAny<IOException>(() => file.saveAs(Path.Combine(destination + "_missing", "c")));
            Assert.Equal(destination, file.FilePath.Replace("\\", "/"));
        }

        [Fact]
        public void ProteinsAndMetadataAreFoundByIdAndGroup()
        {
            // A fourth header reuses accession P02768. That inference group therefore holds two
            // headers, with GN=ALB and GN=ALB2, while P01308 and Q9XYZ1 hold one each.
            ManagedFASTAFile file = new ManagedFASTAFile(SaveManaged(UNIPROT_FASTA + ">sp|P02768|ALBU_HUMAN Albumin isoform OS=Homo sapiens GN=ALB2 PE=1 SV=1\nMKWV\n", "lookup"));
            IProtein protein;
            Assert.True(file.TryGetProtein("P01308", out protein));
            Assert.StartsWith(">sp|P01308|INS_HUMAN", protein.FastaDescription);
            Assert.False(file.TryGetProtein("NOPE", out protein));
            // getMetaValue joins the values from a group's headers with ';', but
            // getMergedHeaderMeta joins them with ','. getHeaderMeta gives one dictionary per
            // header, and each one also holds the managed file's name under FASTANAME_META_KEY.
            Assert.Equal("ALB;ALB2", file.getMetaValue("P02768", "Gene"));
            Assert.Equal("ALB,ALB2", file.getMergedHeaderMeta("P02768")["Gene"]);
            Assert.Equal("lookup", file.getHeaderMeta("P01308")[0][ManagedFASTAFile.FASTANAME_META_KEY]);

            // The supported keywords are the rule's keywords plus the raw header key, which the
            // rule itself does not list.
            HashSet<string> keywords = file.getAllSupportedMetaKeywords();
            Assert.Contains(ManagedFASTAFile.FASTAHEADER_META_KEY, keywords);
            Assert.Contains("Gene", keywords);
            Assert.DoesNotContain(ManagedFASTAFile.FASTAHEADER_META_KEY, file.ParsingRule.Keywords);

            ManagedFASTAFile[] fastas = new[] { file };
            // Ids may be separated by ';' or '|'. Three distinct ids give three entries even
            // though P02768 has two headers.
            Assert.Equal(3, ManagedFASTAFile.getAllProteins(fastas, "P02768;P01308|Q9XYZ1").Count);
            // ';' joins ids inside a group and '|' separates groups; the empty ids from the
            // leading and trailing ';' are skipped. For each field, one id's values are joined by
            // ',', ids by ';' and groups by '|'. Protein Existence therefore reads 1 (P01308),
            // then 1,1 (both P02768 headers), then 3 (Q9XYZ1). Gene has no '|' part because the
            // Q9XYZ1 header has no GN= field.
            ParsedHeader combined = ManagedFASTAFile.gatherAllCombinedMeta(";P01308;P02768|Q9XYZ1;", fastas);
            Assert.Equal("INS;ALB,ALB2", combined["Gene"]);
            Assert.Equal("Q9XYZ1_HUMAN", combined["Protein Name"].Split('|')[1]);
            Assert.Equal("1;1,1|3", combined["Protein Existence"]);
            Assert.Equal("Homo sapiens OX=9606", ManagedFASTAFile.gatherAllCombinedMeta("P01308;Q9XYZ1", fastas)["Organism"]);
            // By default a single unknown id makes the whole result null; passing false keeps the
            // values of the known ids instead.
            Assert.Null(ManagedFASTAFile.gatherAllCombinedMeta("P01308;UNKNOWN", fastas));
            Assert.Equal("INS", ManagedFASTAFile.gatherAllCombinedMeta("P01308;UNKNOWN", fastas, false)["Gene"]);
        }

        [Fact]
        public void ManagedFastaExportsAsFastaAndTable()
        {
            ManagedFASTAFile file = new ManagedFASTAFile(SaveManaged(UNIPROT_FASTA, "export"));
            string dir = Path.GetDirectoryName(file.FilePath.Replace("\\", "/"));
            file.exportAsFASTA(Path.Combine(dir, "plain.fasta"));
            file.exportAsFASTA(Path.Combine(dir, "reversed.fasta"), true);
            file.exportTable(Path.Combine(dir, "table.tsv"));

            string[] plain = File.ReadAllLines(Path.Combine(dir, "plain.fasta"));
            Assert.Equal(">sp|P02768|ALBU_HUMAN Serum albumin OS=Homo sapiens OX=9606 GN=ALB PE=1 SV=2", plain[0]);
            // Sequences are wrapped at 60 residues, so albumin's 76 residues give one 60-residue
            // line and a 16-residue tail.
            Assert.Equal(60, plain[1].Length);
            Assert.Equal("EDHVKLVNEVTEFAKT", plain[2]);
            string[] reversed = File.ReadAllLines(Path.Combine(dir, "reversed.fasta"));
            Assert.StartsWith(">tr|RevQ9XYZ1|", reversed[3]);
            Assert.Equal("GGPFKVDQPRRNTNRKTKRQPKPNTSM", reversed[4]);
            // The table has a header row and one row per protein. Columns are found by name, and
            // Sequence is the last one.
            string[] table = File.ReadAllLines(Path.Combine(dir, "table.tsv"));
            Assert.Equal(4, table.Length);
            string[] columns = table[0].Split('\t');
            Assert.Equal("Sequence", columns.Last());
            Assert.Equal("INS", table[3].Split('\t')[Array.IndexOf(columns, "Gene")]);
        }

        [Fact]
        public void DigestPeptidesPointIntoTheProteinDatabase()
        {
            ManagedFASTAFile file = new ManagedFASTAFile(SaveManaged(UNIPROT_FASTA, "digest"));
            // Read as protein index 1, start 2, length 5 and hash 42, plus three flags. Protein 1
            // is MSTNPKPQRK..., and the five residues from index 2 are TNPKP. The result can be
            // indexed like a string, and an index past the three proteins gives null.
            DigestPeptide peptide = new DigestPeptide(1, 2, 5, 42, true, false, true);
            Assert.Equal("TNPKP", file.getPeptideSequence(peptide).ToString());
            Assert.Equal('N', file.getPeptideSequence(peptide)[1]);
            Assert.Null(file.getPeptideSequence(new DigestPeptide(7, 0, 1, 0)));
            Assert.False(file.isDecoy(peptide));

            // A record is a fixed 17 bytes; reading it back gives an equal peptide with the same
            // hash and flags.
            byte[] record = peptide.ToByte();
            Assert.Equal(17, DigestPeptide.BYTE_SIZE);
            DigestPeptide copy = new DigestPeptide(record);
            Assert.Equal(peptide, copy);
            Assert.Equal(42, copy.SequenceHash);
            Assert.True(copy.IsSpecificN && !copy.IsSpecificC && copy.IsToggleMPeptide && copy.IsProteinNTerm);

            string[] headers = file.Proteins.Select(p => p.FastaDescription).ToArray();
            // Shuffling reorders the proteins but keeps the same set of headers, and renumbers
            // Index as 0, 1, 2 in the new order.
            file.ShuffleProteins();
            Assert.Equal(headers.OrderBy(h => h), file.Proteins.Select(p => p.FastaDescription).OrderBy(h => h));
            Assert.Equal(new[] { 0, 1, 2 }, file.Proteins.Select(p => p.Index));

            // The default generator keeps the first and last residue and reverses the rest, so
            // insulin M|ALW...TPK|T becomes M|KPT...WLA|T. The decoy keeps its inference id, and
            // its description gets the prefix INV_.
            FASTAFileProteinEntry decoy = ((FASTAFileProteinEntry)file.Proteins.First(p => p.InferenceId == "P01308")).createDecoy(new DecoyGenerator(), 3);
            Assert.True(decoy.IsDecoy);
            Assert.Equal("P01308", decoy.InferenceId);
            Assert.StartsWith("INV_>sp|P01308", decoy.FastaDescription);
            Assert.Equal("MKPTYFFGREGCVLYLAEVLHSGCLHQNVFAAAPDPGWLALLALLPLLRMWLAT", decoy.Sequence);

            // The same rule applied to PEPKTIDER gives P + reverse(EPKTIDE) + R = PEDITKPER. With
            // K and R passed to the generator, the result is PEDIKTPRE instead.
            DigestProtein protein = new DigestProtein(0, "PEPKTIDER", ">P1", "x.fasta");
            DigestProtein digestDecoy = protein.createDecoy(new DecoyGenerator(new[] { 'K', 'R' }), 1);
            Assert.Equal("PEDITKPER", new DecoyGenerator().GenerateDecoyProtein("PEPKTIDER"));
            Assert.Equal("INV_>P1", digestDecoy.FastaDescription);
            Assert.Equal("PEDIKTPRE", digestDecoy.Sequence);
            Assert.True(digestDecoy.IsDecoy);
            // BasicFasta indexes the given list directly: protein 0, start 3, length 3 of
            // PEPKTIDER is KTI.
            BasicFasta basic = new BasicFasta(new IProtein[] { protein, digestDecoy });
            Assert.Equal("KTI", basic.getPeptideSequence(new DigestPeptide(0, 3, 3, 0)).ToString());
        }

        [Fact]
        public void SequenceHashesOfASpanEqualTheHashOfThePeptide()
        {
            // Each hash must give a span of a longer string the same value as the span copied out:
            // start 3, length 5 of PEPTIDEKR is TIDEK. A change of one residue must change the
            // value.
            foreach (IDigestHash hash in new IDigestHash[] { new DefaultHash(), new ProteinHash(), new FNV1(), new DJB2(), new SDBM() })
            {
                Assert.Equal(hash.computeHash("TIDEK"), hash.computeHash("PEPTIDEKR", 3, 5));
                Assert.NotEqual(hash.computeHash("TIDEK"), hash.computeHash("TIDEL"));
            }
            // the rolling hash of a ten residue peptide depends on its first residue too
            RollingHash rolling = new RollingHash(10);
            Assert.NotEqual(rolling.computeHash("PEPTIDEKAR"), rolling.computeHash("AEPTIDEKAR"));
        }

        [Fact]
        public void ParsingRuleWithInferenceKeyIsSavedAndParsedBack()
        {
            FASTAParsingRule rule = UniProtRule();
            // The rule survives a round trip through its parsable string and BinaryConverter
            // bytes. The two are compared by equality, and the name and inference token come back
            // too.
            FASTAParsingRule parsed = FASTAParsingRule.ParseBytes(CachingFramework.BinaryConverter.toByte(rule.getParsableString()));
            Assert.Equal(rule, parsed);
            Assert.Equal("UniProt FASTA", parsed.RuleName);
            // The tr header has no GN= field, so Gene is missing from the result rather than
            // empty. A string that fits no part of the template gives an empty dictionary.
            Dictionary<string, string> meta = parsed.Parse(">tr|Q9XYZ1|Q9XYZ1_HUMAN Uncharacterized protein OS=Homo sapiens OX=9606 PE=3 SV=1");
            Assert.Equal("Q9XYZ1", parsed.getInferenceGroup(meta));
            Assert.Equal("Q9XYZ1", meta["UniProtId"]);
            Assert.Equal("Uncharacterized protein", meta["Protein Description"]);
            Assert.False(meta.ContainsKey("Gene"));
            Assert.Empty(parsed.Parse("no header"));
            // The inference token must be one of the rule's tags, and this is checked both in the
            // copying constructor and in the setter. generate likewise rejects a template tag that
            // is missing from the tag set.
            Assert.Throws<InvalidOperationException>(() => new FASTAParsingRule(rule, "Species"));
            Assert.Throws<InvalidOperationException>(() => rule.InferenceToken = "Species");
            Assert.Throws<ArgumentException>(() => ParsingRule.generate(">$[Accession]$ $[Species]$", new HashSet<string> { "Accession" }, '$', "bad", false));
        }
    
        [Fact]
        public void AnnotatorSetsMetaAndInferenceIdByRule()
        {
            // The two proteins come from different files, and first appears in both lists. The
            // rule dictionary is keyed by file name, so only the a.fasta protein is parsed.
            DigestProtein first = new DigestProtein(0, "PEPTIDEK", ">sp|P02768|ALBU_HUMAN Serum albumin OS=Homo sapiens GN=ALB PE=1 SV=2", "a.fasta");
            DigestProtein second = new DigestProtein(1, "PEPTIDER", ">sp|P01308|INS_HUMAN Insulin OS=Homo sapiens GN=INS PE=1 SV=1", "b.fasta");
            List<IProtein>[] lists = new[] { new List<IProtein> { first, second }, new List<IProtein> { first } };
            new FastaAnnotator(new Dictionary<string, FASTAParsingRule> { { "a.fasta", UniProtRule() } }).annotate(lists);
            Assert.Equal("P02768", first.InferenceId);
            Assert.Equal("ALB", first.Meta["Gene"]);
            // The b.fasta protein has no rule, so it gets no Meta and keeps the id "1". An
            // annotator built from a single rule then applies that rule to every file.
            Assert.Equal("1", second.InferenceId);
            Assert.Null(second.Meta);
            new FastaAnnotator(UniProtRule()).annotate(lists);
            Assert.Equal("P01308", second.InferenceId);
        }
    
        [Fact]
        public void FastaDatabaseManagerIndexesAFolderAndKeepsRules()
        {
            string folder = Path.GetDirectoryName(WriteFile("first.fasta", UNIPROT_FASTA));
            ManagedFASTAFile first = ManagedFASTAFile.fromTextFile(Path.Combine(folder, "first.fasta"));
            first.ParsingRule = UniProtRule();
            first.saveAs(Path.Combine(folder, "first"));
            string ruleFile = Path.Combine(folder, "rules.bin");

            // buildInstance sets the static instance that getInstance returns, so this test shares
            // it with any other caller in the run.
            FASTADBManager manager = FASTADBManager.buildInstance(folder, ruleFile);
            Assert.Same(manager, FASTADBManager.getInstance());
            // Original file names are matched after trimming and without regard to case; an
            // unknown name gives null rather than an empty collection.
            Assert.Equal(3, manager.getFASTAByOriginalFileName(" FIRST.fasta").Single().NrOfEntries);
            Assert.Null(manager.getFASTAByOriginalFileName("second.fasta"));
            // Premade rules such as WORMPEP and UNIPROT are present without being added.
            Assert.True(manager.isPremadeRule(FASTADBManager.WORMPEP));
            Assert.Equal("Accession", manager.FASTAParsingRuleDB[FASTADBManager.UNIPROT].InferenceToken);
            Assert.Equal("Q17665", manager.FASTAParsingRuleDB[FASTADBManager.WORMPEP].Parse(">BMAA0000002 trx-1 WBGene00020105 locus:trx-1 thioredoxin family member (trx-1) status:Live UniProt:Q17665 protein_id:CCD62369.1")["UniProtId"]);

            FASTAParsingRule mine = new FASTAParsingRule(ParsingRule.generate(">$[Accession]$ $[Species]$", new HashSet<string> { "Accession", "Species" }, '$', "x", false), "Accession");
            // AddRule writes the rule file at once, as a dictionary from name to rule bytes, and
            // the keyword set grows by the rule's tags; RemoveRule shrinks it again.
            manager.AddRule("Mine", mine);
            Assert.Contains("Species", manager.AllUsedKeywords);
            Dictionary<string, byte[]> stored = (Dictionary<string, byte[]>)CachingFramework.BinaryConverter.readObject(File.ReadAllBytes(ruleFile), typeof(Dictionary<string, byte[]>));
            Assert.Equal(mine, FASTAParsingRule.ParseBytes(stored["Mine"]));
            manager.RemoveRule("Mine");
            Assert.False(manager.ContainsRuleByName("Mine"));
            Assert.DoesNotContain("Species", manager.AllUsedKeywords);

            // The copy has the same original file name. The manager picks it up on its own, so the
            // loop polls up to 50 × 100 ms = 5 s before the count is checked.
            File.Copy(Path.Combine(folder, "first.bgsfasta"), Path.Combine(folder, "copy.bgsfasta"));
            for (int i = 0; i < 50 && manager.getAllManagedFASTAFiles().Count < 2; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal(2, manager.getFASTAByOriginalFileName("first.fasta").Count);
        }
    }
}
