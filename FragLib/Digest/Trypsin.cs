/*
 * Tryptic cleavage rules on top of TrypsinP: a site follows K or R unless P comes next. Its
 * methods search for the next site, test a given position and judge peptide starts.
 */
using ProteomicsTools.Molecule;
using System;
using System.Linq;

namespace FragLib.Digest
{
    public class Trypsin : TrypsinP
    {
        public Trypsin() : base("Trypsin", "Cleaves after K or R, but not before P")
        {
            
        }

        /// <summary>
        /// Returns the index of the cleaved residue itself, the nearer of R and K, or -1 when
        /// neither remains. For AKPLRG searched from 0, the K at 1 is skipped because P follows,
        /// the R at 4 is found, and Max(4, -1) gives 4.
        /// </summary>
        protected override int indexOfNextCleavageSite(string sequence, int lastI)
        {

            int idxR = indexOfNextNoP(sequence, "R", lastI);
            int idxK = indexOfNextNoP(sequence, "K", lastI);

           
            if (idxR >= 0 && idxK >= 0)
            {
                return Math.Min(idxR, idxK);
            }
            else
            {
                return Math.Max(idxR, idxK);
            }
        }

        protected override bool isCleavageSite(int indexAfterCleave, string sequence)
        {
            // indexAfterCleave is the position after the cut; 0 and the sequence length are the
            // protein ends and always count. For AKPLRG, 5 passes (R then G) and 2 fails (K then
            // P).
            if (sequence != null && indexAfterCleave >= 0 && indexAfterCleave <= sequence.Length)
            {
                if (indexAfterCleave == 0 || indexAfterCleave == sequence.Length)
                {
                    return true;
                }

                char aa = sequence[indexAfterCleave - 1];
                char aaAfter = sequence[indexAfterCleave];
                if ((aa == 'K' || aa == 'R' || aa == 'k' || aa == 'r') && !(aaAfter == 'P' || aaAfter == 'p'))
                {
                    return true;
                }
            }
            return false;

        }

        private int indexOfNextNoP(string sequence, string aa, int lastI)
        {
            int idxK = sequence.IndexOf(aa, lastI);
            // Skips occurrences followed by P; an occurrence at the last position is returned as
            // is.
            while (idxK >= 0 && idxK + 1 < sequence.Length && sequence[idxK + 1].Equals('P'))
            {
                idxK = sequence.IndexOf(aa, idxK + 1);
            }
            return idxK;
        }

        /// <summary>
        /// A peptide start is cleavage specific unless the peptide starts with proline.
        /// </summary>
        protected override bool isPeptideStartCleavageSpecific(string peptide, string proteinSeq)
        {
            return !peptide.StartsWith("P", StringComparison.InvariantCultureIgnoreCase);
        }


    }
}
