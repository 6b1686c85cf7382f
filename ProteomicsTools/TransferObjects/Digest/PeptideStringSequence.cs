using ProteomicsTools.TransferObjects.Interfaces;

namespace ProteomicsTools.TransferObjects.Digest
{
    /// <summary>
    /// A peptide as a view into its protein's sequence: the residues from offset on, length of
    /// them, without copying the text.
    /// </summary>
    public class PeptideStringSequence
    {
        private IProtein protein;
        private ushort offset;
        private ushort length;

        public PeptideStringSequence(IProtein protein, ushort offset, ushort length)
        {
            this.protein = protein;
            this.offset = offset;
            this.length = length;
        }

        public IProtein Protein
        {
            get { return protein; }
        }

        public ushort Offset
        {
            get { return offset; }
        }

        public int Length
        {
            get { return length; }
        }

        public char this[int index]
        {
            get { return protein.Sequence[offset + index]; }
        }

        public override string ToString()
        {
            return protein.Sequence.Substring(offset, length);
        }
    }
}
