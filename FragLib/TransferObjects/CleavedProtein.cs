using System.Collections.Generic;

namespace FragLib.TransferObjects
{
    /// <summary>
    /// A protein with the peptides one enzyme cut from it. Two results are equal when they hold
    /// the same protein (accession, sequence, decoy flag) and the same peptides, so that a set of
    /// results keeps each enzyme's digest of a protein and merges only true repeats, such as the
    /// same protein read from two FASTA files.
    /// </summary>
    public class CleavedProtein
    {
        private HashSet<Peptide> _peptides = new HashSet<Peptide>();

        public CleavedProtein(Protein protein)
        {
            Protein = protein;
        }

        public Protein Protein { get; private set; }

        public string Sequence
        {
            get { return Protein.Sequence; }
        }

        public HashSet<Peptide> Peptides
        {
            get { return _peptides; }
            set { _peptides = value ?? new HashSet<Peptide>(); }
        }

        public void AddPeptide(Peptide peptide)
        {
            _peptides.Add(peptide);
        }

        public override bool Equals(object obj)
        {
            CleavedProtein other = obj as CleavedProtein;
            return other != null && other.Protein.Decoy == Protein.Decoy
                && string.Equals(other.Protein.AccessionId, Protein.AccessionId)
                && string.Equals(other.Sequence, Sequence)
                && other._peptides.SetEquals(_peptides);
        }

        /// <summary>
        /// From the protein alone, so that adding peptides does not move a stored result.
        /// </summary>
        public override int GetHashCode()
        {
            return (Protein.AccessionId == null ? 0 : Protein.AccessionId.GetHashCode()) * 31
                + (Sequence == null ? 0 : Sequence.GetHashCode());
        }
    }
}
