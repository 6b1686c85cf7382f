/*
 * Defines a digest rule that cuts after lysine, with no exception when proline follows; the site
 * search, the site test and the peptide-end check all match K or k.
 */
using System;

namespace FragLib.Digest
{
    public class LysC_P : AbstractEnzyme
    {
        public LysC_P() : base("LysC/P", "Cleaves after K also if a Proline is present")
        {
        }

        protected LysC_P(string name, string shortDesc) : base(name, shortDesc)
        {
        }

        /// <summary>
        /// Returns the index of the K itself, or -1 from IndexOf when no K remains from lastI
        /// onward.
        /// </summary>
        protected override int indexOfNextCleavageSite(string sequence, int lastI)
        {
            return sequence.IndexOf("K", lastI, StringComparison.InvariantCultureIgnoreCase);
        }

        protected override bool isCleavageSite(int indexAfterCleave, string sequence)
        {
            if (sequence != null && indexAfterCleave >= 0 && indexAfterCleave <= sequence.Length)
            {
                // Index 0 and Length mark the two sequence ends and count as sites; this also
                // keeps the index-1 read below in bounds.
                if (indexAfterCleave == 0 || indexAfterCleave == sequence.Length)
                    return true;

                // For "AKP" and index 2 this reads 'K', so the P after it does not block the cut.
                char current = sequence[indexAfterCleave - 1];

                if (current == 'K' || current == 'k')
                    return true;
                else
                    return false;
            }

            return false;
        }

        protected override bool isPeptideEndCleavageSpecific(string peptide, string proteinSeq)
        {
            return peptide.EndsWith("K", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override bool isPeptideStartCleavageSpecific(string peptide, string proteinSeq)
        {
            return true;
        }
    }
}
