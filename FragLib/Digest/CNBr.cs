/*
 * Cyanogen bromide cleavage rule for AbstractEnzyme: sequences are cut after each methionine,
 * matched in either case, and a peptide counts as end-specific when it ends in M while any start
 * counts as specific.
 */
using System;

namespace FragLib.Digest {
    public class CNBr : AbstractEnzyme {

        public CNBr() : base("CNBr", "Cyanogen Bromide, cleaves after M") {

        }

        protected override int indexOfNextCleavageSite(string sequence, int lastI) {
            int lastIFound = sequence.IndexOf("M", lastI, StringComparison.InvariantCultureIgnoreCase);
            return lastIFound;
        }

        /// <summary>
        /// Positions 0 and sequence.Length are always sites; a null sequence or out-of-range
        /// position gives false, and any other position is a site when the residue before it is M
        /// or m.
        /// </summary>
        protected override bool isCleavageSite(int indexAfterCleave, string sequence) {

            if (sequence == null || indexAfterCleave < 0 || indexAfterCleave > sequence.Length)
                return false;

            if (indexAfterCleave == 0 || indexAfterCleave == sequence.Length)
                return true;

            Char prevOne = sequence[indexAfterCleave - 1];

            if (prevOne == 'M' || prevOne == 'm') {
                return true;
            } else {
                return false;
            }
        }

        protected override bool isPeptideEndCleavageSpecific(string peptide, string proteinSeq) {
            return peptide.EndsWith("M", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override bool isPeptideStartCleavageSpecific(string peptide, string proteinSeq) {
            return true;
        }
    }
}
