/*
 * Lys-C cleavage rule: cuts after K unless the next residue is P, both when scanning a sequence
 * for sites and when testing one position; a peptide starting with P is not start-specific.
 */
using System;

namespace FragLib.Digest {
    public class LysC : LysC_P {

        public LysC() : base("LysC", "Cleaves after K but not before P") {

        }

        /// <summary>
        /// Uses indexOfNextNoP, which skips any K followed by an uppercase P and returns -1 once no
        /// site remains.
        /// </summary>
        protected override int indexOfNextCleavageSite(string sequence, int lastI) {
            int lastIFound = indexOfNextNoP(sequence, "K", lastI);
            return lastIFound;

        }

        protected override bool isCleavageSite(int indexAfterCleave, string sequence) {

            if (sequence == null || indexAfterCleave < 0 || indexAfterCleave > sequence.Length)
                return false;

            if (indexAfterCleave == 0 || indexAfterCleave == sequence.Length)
                return true;

            Char prevOne = sequence[indexAfterCleave - 1];
            Char atAfter = sequence[indexAfterCleave];

            if ((prevOne == 'K' || prevOne == 'k') && (atAfter != 'P' && atAfter != 'p')) {
                return true;
            } else {
                return false;
            }
        }

        protected override bool isPeptideStartCleavageSpecific(string peptide, string proteinSeq) {
            return !peptide.StartsWith("P", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
