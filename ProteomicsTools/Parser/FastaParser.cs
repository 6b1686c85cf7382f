using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ProteomicsTools.Molecule;

namespace ProteomicsTools.Parser
{
    /// <summary>
    /// Reads the proteins of a FASTA file. A UniProt header (">sp|P02769|ALBU_BOVIN Serum albumin
    /// OS=... GN=ALB") gives the accession between the bars, otherwise the first word after '>' is
    /// the accession; GN= gives the gene name. Accessions starting with "Rev" (as written by the
    /// reversed FASTA export) or "REV_" mark decoys with reversed sequences.
    /// </summary>
    public class FastaParser
    {
        private static readonly Regex uniprotIdRegex = new Regex("^>\\s*\\w{2}\\|(?<UNQ_ID>[^|]+)\\|(?<ENTRY_ID>\\S*)\\s*(?<DESC>.*)$", RegexOptions.Compiled);
        private static readonly Regex backupRegex = new Regex("^>\\s*(?<UNQ_ID>\\S+)\\s*(?<DESC>.*)$", RegexOptions.Compiled);
        private static readonly Regex geneNameRegex = new Regex("\\sGN=(?<geneName>\\S+)", RegexOptions.Compiled);

        private string _fastaFilePath;

        public FastaParser(string fastaFilePath)
        {
            _fastaFilePath = fastaFilePath;
        }

        /// <summary>
        /// One protein per header, in file order; sequence lines are joined and stripped of
        /// whitespace and a trailing '*'. Headers without sequence are skipped.
        /// </summary>
        public List<Protein> getProteins()
        {
            List<Protein> proteins = new List<Protein>();
            using (StreamReader reader = new StreamReader(_fastaFilePath))
            {
                string header = null;
                StringBuilder sequence = new StringBuilder();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(">"))
                    {
                        addProtein(proteins, header, sequence.ToString());
                        header = line.Trim();
                        sequence.Clear();
                    }
                    else if (header != null)
                    {
                        sequence.Append(Regex.Replace(line, "\\s", "").TrimEnd('*'));
                    }
                }
                addProtein(proteins, header, sequence.ToString());
            }
            return proteins;
        }

        private static void addProtein(List<Protein> proteins, string header, string sequence)
        {
            if (header == null || sequence.Length == 0)
            {
                return;
            }
            Match idMatch = uniprotIdRegex.Match(header);
            if (!idMatch.Success)
            {
                idMatch = backupRegex.Match(header);
            }
            string accession = idMatch.Groups["UNQ_ID"].Value;
            Match geneMatch = geneNameRegex.Match(header);
            string geneName = geneMatch.Success ? geneMatch.Groups["geneName"].Value : null;
            bool decoy = accession.StartsWith("Rev") || accession.StartsWith("REV_");
            proteins.Add(new Protein(accession, null, geneName, idMatch.Groups["DESC"].Value, sequence, header, decoy,
                decoy ? Protein.EDecoyTypes.REVERSED_PROTEIN_SEQUENCE : Protein.EDecoyTypes.NONE));
        }
    }
}
