/*
 * Removes a leading methionine, M or m, from a sequence. The two Requires checks decide whether it
 * applies, and a peptide qualifies only when flagged N-terminal. Callers must run a check first,
 * because both modifying methods throw InvalidOperationException when the sequence does not start
 * with M.
 */
using System;
using System.Collections.Generic;

namespace FragLib.Digest.Modifications
{
    public class NTerminalMethionineCleavingModification : AbstractCleavingSequenceModification
    {
        /// <summary>
        /// Marks the modification as N-terminal only.
        /// </summary>
        public NTerminalMethionineCleavingModification() : base(true, false)
        {

        }

        public override bool PeptideRequiresModification(string peptideSequence, bool peptideIsNTerminal, bool peptideIsCTerminal)
        {
            return peptideIsNTerminal ? startsWithM(peptideSequence) : false;
        }

        public override bool ProteinRequiresModification(string proteinSequence)
        {
            return startsWithM(proteinSequence);
        }

        protected override List<string> doGetModifiedSequences(string sequence)
        {
            List<string> list = new List<string>();
            if (startsWithM(sequence))
            {
                list.Add(dropLeadingM(sequence));
            }
            else
            {
                throw new InvalidOperationException("No modification required on this sequence. Please use one of the methods to check if a modification is required before modifying a sequence!");
            }
            return list;
        }

        protected override string doGetModifiedSequence(string sequence)
        {
            if (startsWithM(sequence))
            {
                return dropLeadingM(sequence);
            }
            else
            {
                throw new InvalidOperationException("No modification required on this sequence. Please use one of the methods to check if a modification is required before modifying a sequence!");
            }
        }

        private string dropLeadingM(string sequence)
        {
            // Drops the first character, e.g. MKLV becomes KLV.
            return sequence.Substring(1);
        }

        private bool startsWithM(string sequence)
        {
            // Reads index 0 without a length check, so an empty string throws
            // IndexOutOfRangeException and null throws NullReferenceException.
            return sequence[0] == 'M' || sequence[0] == 'm';
        }
    }
}
