using System.Collections.Generic;
using System.IO;
using ProteomicsTools.Parser.Fasta;
using Xunit;

namespace Tests
{
    public class FastaTests
    {
        internal const string UNIPROT_FASTA =
            ">sp|P02768|ALBU_HUMAN Serum albumin OS=Homo sapiens OX=9606 GN=ALB PE=1 SV=2\n" +
            "MKWVTFISLLFLFSSAYSRGVFRRDAHKSEVAHRFKDLGEENFKALVLIAFAQYLQQCPF\n" +
            "EDHVKLVNEVTEFAKT\n" +
            ">tr|Q9XYZ1|Q9XYZ1_HUMAN Uncharacterized protein OS=Homo sapiens OX=9606 PE=3 SV=1\n" +
            "MSTNPKPQRKTKRNTNRRPQDVKFPGG*\n" +
            ">sp|P01308|INS_HUMAN Insulin OS=Homo sapiens OX=9606 GN=INS PE=1 SV=1\n" +
            "MALWMRLLPLLALLALWGPDPAAAFVNQHLCGSHLVEALYLVCGERGFFYTPKT\n";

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
            var sequences = parser.getAnnotatedSequences(WriteFile("small.fasta", UNIPROT_FASTA));
            Assert.Equal(3, sequences.Count);
            var albumin = sequences["MKWVTFISLLFLFSSAYSRGVFRRDAHKSEVAHRFKDLGEENFKALVLIAFAQYLQQCPFEDHVKLVNEVTEFAKT"];
            Assert.Contains("PROTEIN_ID", albumin["P02768"]);
            Assert.Contains("ENTRY_NAME_SPROT", albumin["ALBU_HUMAN"]);
            Assert.Contains("GENENAME", albumin["ALB"]);
            Dictionary<string, HashSet<string>> kvp = new KvpAnnotatedFastaParser().getProteinAnnotation(">PROT1 GENE=abc ORG=human");
            Assert.Contains("GENE", kvp["abc"]);
            Assert.Contains("ORG", kvp["human"]);
        }
    }
}
