/*
 * Builds a decoy protein sequence by keeping the first and last residues and reversing the
 * residues between them. If special residues were supplied, each special residue in that result is
 * then moved one place earlier, ahead of the non-special residue before it.
 */
using System;
using System.Linq;
using System.Text;

namespace ProteomicsTools.TransferObjects.SearchEngine
{
    public class DecoyGenerator
    {
        private char[] specialAA;
        public DecoyGenerator(char[] specialAA)
        {
            this.specialAA = specialAA;
        }
        public DecoyGenerator()
        {
            this.specialAA = null;
        }
        public string GenerateDecoyProtein(string originalSequence)
        {
            // An empty special array acts like null.
            if (specialAA == null || specialAA.Length == 0) {
                return GenerateSimpleDecoy(originalSequence);
            } else {
                return GenerateDecoyWithSpecialAA(originalSequence);
            }
        }
        private string GenerateSimpleDecoy(string originalSequence)
        {
            return inverseSequence(originalSequence);
        }
        private string GenerateDecoyWithSpecialAA(string originalSequence)
        {
            string s1 = inverseSequence(originalSequence);
            return exchangeSpecialAA(s1);
        }
        private string inverseSequence(string sequence)
        {
            // Example: "MPEPTIDEK" becomes "MEDITPEPK". A two-residue sequence is returned
            // unchanged, and the sequence must not be empty.
            if (sequence.Length == 1) { return sequence; }
            char[] tarray = sequence.Substring(1, sequence.Length - 2).ToCharArray();
            Array.Reverse(tarray);
            return sequence[0] + new string(tarray) + sequence[sequence.Length - 1];
        }
        /// <summary>
        /// special amino acido no change site position
        /// </summary>
        /// <param name="sequence"></param>
        /// <returns></returns>
        private string exchangeSpecialAA(string sequence)
        {
            // aa1 holds the latest non-special residue until the next non-special one replaces it,
            // while special residues are written at once. With special K, "ADKCBE" becomes
            // "AKDCBE". The first residue is always held, even when it is special.
            StringBuilder sb = new StringBuilder();
            char aa1 = sequence[0];
            for (int i = 1; i < sequence.Length; i++)
            {
                if (specialAA.Contains(sequence[i]))
                {
                    sb.Append(sequence[i]);
                }
                else
                {
                    sb.Append(aa1);
                    aa1 = sequence[i];
                }
            }
            sb.Append(aa1);
            return sb.ToString();
        }
    }
}
