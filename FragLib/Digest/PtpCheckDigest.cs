/*
 * Extends SequenceDigest by also recording annotations for each peptide, taken from the base's
 * Sequences entry for the protein the peptide came from and grouped as annotation type to a set of
 * ids. The hook runs once per peptide stored by SequenceDigest.doAddResult.
 */
using FragLib.TransferObjects;
using System.Collections.Generic;

namespace FragLib.Digest
{
    public class PtpCheckDigest : SequenceDigest
    {
        public Dictionary<string, Dictionary<string, HashSet<string>>> PepSeqAnnotation
        {
            get
            {
                return _pepSeqAnnotation;
            }
        }
        private Dictionary<string, Dictionary<string, HashSet<string>>> _pepSeqAnnotation = new Dictionary<string, Dictionary<string, HashSet<string>>>();
        public PtpCheckDigest(DigestOptions options, List<string> referencePeptides = null) : base(options, referencePeptides)
        {

        }

        /// <summary>
        /// Proteins without an entry in Sequences add nothing. Each entry's key is passed as the id
        /// and its value set as the types, so Sequences[protein] = {"P1": {"acc", "gene"}} yields
        /// {"acc": {"P1"}, "gene": {"P1"}} for the peptide.
        /// </summary>
        protected override void doStoreAdditionalInformation(string pepSequence, ref string proteinSequence)
        {
            if (Sequences.ContainsKey(proteinSequence))
            {
                foreach (KeyValuePair<string, HashSet<string>> idType in Sequences[proteinSequence])
                {
                    addPepSeqAnnotation(ref pepSequence, idType.Value,  idType.Key);
                }
            }
        }

        /// <summary>
        /// Stored strings are interned, so repeated ids and type names share one instance each, and
        /// a repeated id collapses in its HashSet.
        /// </summary>
        private void addPepSeqAnnotation(ref string pepSeq, HashSet<string> idTypes, string id)
        {
            foreach (string idType in idTypes)
            {
                Dictionary<string, HashSet<string>> annotations = null;
                if (_pepSeqAnnotation.TryGetValue(pepSeq, out annotations))
                {
                    if (annotations.ContainsKey(idType))
                    {
                        annotations[idType].Add(string.Intern(id));
                    }
                    else
                    {
                        HashSet<string> ids = new HashSet<string>();
                        ids.Add(string.Intern(id));
                        annotations.Add(string.Intern(idType), ids);
                    }
                }
                else
                {
                    HashSet<string> ids = new HashSet<string>();
                    ids.Add(string.Intern(id));
                    annotations = new Dictionary<string, HashSet<string>>();
                    annotations.Add(string.Intern(idType), ids);
                    _pepSeqAnnotation.Add(string.Intern(pepSeq), annotations);
                }
            }
        }
    }
}
