using System.Text;

namespace ProteomicsTools.DB
{
    /// <summary>
    /// Amino acid sequences in which modified residues are marked by ASCII symbols written next to
    /// them, such as "PEPM&amp;K" or "AC@DEK". Residues are upper-case letters; every other
    /// printable ASCII character that is not a letter, digit or blank is a modification symbol.
    /// </summary>
    public static class AminoAcidSequenceWithASCIIMod
    {
        public static bool isModificationSymbol(char c)
        {
            return c > ' ' && c < 127 && !char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// True when the sequence holds residues and at least one modification symbol, and
        /// nothing else.
        /// </summary>
        public static bool isAminoAcidSequenceWithAsciiMod(string sequence)
        {
            if (string.IsNullOrEmpty(sequence))
            {
                return false;
            }
            bool hasResidue = false;
            bool hasModification = false;
            foreach (char c in sequence)
            {
                if (c >= 'A' && c <= 'Z')
                {
                    hasResidue = true;
                }
                else if (isModificationSymbol(c))
                {
                    hasModification = true;
                }
                else
                {
                    return false;
                }
            }
            return hasResidue && hasModification;
        }

        /// <summary>
        /// The residues of the sequence, without its modification symbols.
        /// </summary>
        public static string getStrippedAminoAcidSequence(string sequence)
        {
            StringBuilder stripped = new StringBuilder(sequence.Length);
            foreach (char c in sequence)
            {
                if (!isModificationSymbol(c))
                {
                    stripped.Append(c);
                }
            }
            return stripped.ToString();
        }
    }
}
