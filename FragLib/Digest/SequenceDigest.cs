/*
 * Collects digest results as a map from each peptide sequence to the ids of the protein sequences
 * that yield it, and offers doStoreAdditionalInformation as a per-peptide hook for subclasses.
 * GetPeptides and PepSeqToProtSeqIds both return that live dictionary.
 */
using FragLib.TransferObjects;
using System.Collections.Generic;

namespace FragLib.Digest
{
    public class SequenceDigest : AbstractSequenceBasedDigest<Dictionary<string, ICollection<uint>>>
    {

        public override Dictionary<string, ICollection<uint>> GetPeptides()
        {
            return _pepSeqsToProtSeqIds;
        }
        public Dictionary<string, ICollection<uint>> PepSeqToProtSeqIds
        {
            get
            {
                return _pepSeqsToProtSeqIds;
            }
        }

        private Dictionary<string, ICollection<uint>> _pepSeqsToProtSeqIds = new Dictionary<string, ICollection<uint>>();
        private bool useSet = false;

        public SequenceDigest(DigestOptions options, List<string> referencePeptides = null) : base(options, referencePeptides)
        {
            // A HashSet stores each protein id once per peptide; a List keeps every add, so an id
            // added twice for one peptide appears twice. The set is chosen only when semi-cleaved
            // peptides are off and fewer than 3 missed cleavages are allowed.
            if (options != null && !options.IncludeSemiCleavedPeptides && options.MaxMissedCleavageSites < 3)
            {
                useSet = true;
            }
        }

        protected override void doAddResult(HashSet<Peptide> peptides, ref uint proteinSequenceId, ref string proteinSequence)
        {
            foreach (Peptide pep in peptides)
            {
                string pepSeq = pep.Sequence;
                ICollection<uint> prots = null;
                if (_pepSeqsToProtSeqIds.TryGetValue(pepSeq, out prots))
                {
                    prots.Add(proteinSequenceId);

                }
                else
                {
                    if (useSet)
                    {
                        prots = new HashSet<uint>();
                    }
                    else
                    {
                        prots = new List<uint>();
                    }
                    prots.Add(proteinSequenceId);
                    _pepSeqsToProtSeqIds.Add(pepSeq, prots);
                }
                // Runs once per peptide, after its protein id is stored.
                doStoreAdditionalInformation(pepSeq, ref proteinSequence);
            }
        }

        protected virtual void doStoreAdditionalInformation(string pepSequence, ref string proteinSequenceId)
        {

        }
    }
}
