namespace FragLib.TransferObjects
{
    /// <summary>
    /// The protein a digest cuts: accession, gene name, sequence, mass and decoy flag, taken over
    /// from a ProteomicsTools.Molecule.Protein read from a FASTA file.
    /// </summary>
    public class Protein
    {
        public Protein(string accessionId, string geneName, string sequence, double mass, bool decoy)
        {
            AccessionId = accessionId;
            GeneName = geneName;
            Sequence = sequence;
            Mass = mass;
            Decoy = decoy;
        }

        public string AccessionId { get; private set; }

        public string GeneName { get; private set; }

        public string Sequence { get; private set; }

        public double Mass { get; private set; }

        public bool Decoy { get; private set; }
    }
}
