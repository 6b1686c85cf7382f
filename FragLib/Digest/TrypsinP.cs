/*
 * Defines a digest rule that cuts after lysine or arginine, with no proline exception; any peptide
 * start is accepted, and a peptide end must be K or R in either case.
 */
using System;

namespace FragLib.Digest
{
    public class TrypsinP : AbstractEnzyme
    {
        public TrypsinP() : base("TrypsinP", "Cleaves after K or R")
	    {
	    }
        
        protected TrypsinP(string name, string shortDesc) : base(name, shortDesc)
        {
        }

        /// <summary>
        /// Scans from lastI for uppercase K or R only and returns that residue's own index, or -1
        /// if none follows.
        /// </summary>
        protected override int indexOfNextCleavageSite(string sequence, int lastI)
        {
            for (int i = lastI; i < sequence.Length; i++)
                if (sequence[i] == 'K' || sequence[i] == 'R')
                    return i;
            return -1;
        }

        protected override bool isCleavageSite(int indexAfterCleave, string sequence)
        {
            // Valid cut positions run from 0 to Length inclusive; null or out-of-range input is
            // not a site, while both ends of a non-null sequence are.
            if (sequence != null && indexAfterCleave >= 0 && indexAfterCleave <= sequence.Length)
            {
                if (indexAfterCleave == 0 || indexAfterCleave == sequence.Length)
                    return true;

                // For "ARG" and index 2 this reads 'R', so a cut falls between R and G.
                char current = sequence[indexAfterCleave - 1];

                if (current == 'K' || current == 'R' || current == 'k' || current == 'r')
                    return true;
                else
                    return false;
            }

            return false;
        }

        protected override bool isPeptideEndCleavageSpecific(string peptide, string proteinSeq)
        {
            return peptide.EndsWith("K", StringComparison.InvariantCultureIgnoreCase) ||
                    peptide.EndsWith("R", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override bool isPeptideStartCleavageSpecific(string peptide, string proteinSeq)
        {
            return true;
        }
    }
}
