/*
 * Wraps a fixed protein array as an IFasta with no decoys: isDecoy answers false for every
 * peptide.
 */
using ProteomicsTools.TransferObjects.Digest;
using ProteomicsTools.TransferObjects.Interfaces;

namespace ProteomicsTools.TransferObjects.Interfaces
{
    public class BasicFasta : IFasta
    {
        private IProtein[] proteins;

        public BasicFasta(IProtein[] proteins)
        {
            this.proteins = proteins;
        }

        public IProtein[] Proteins
        {
            get
            {
                return proteins;
            }
        }

        public PeptideStringSequence getPeptideSequence(DigestPeptide peptide)
        {
            // A peptide resolves only when its ProteinIndex lies from 0 to Length - 1; with three
            // proteins, for example, index 3 or -1 yields null instead of an exception.
            if(proteins.Length > peptide.ProteinIndex && peptide.ProteinIndex >= 0)
            {
                return new PeptideStringSequence(proteins[peptide.ProteinIndex], peptide.Offset, peptide.Length);
            }
            else
            {
                return null;
            }
        }

        public bool isDecoy(DigestPeptide peptide)
        {
            return false;
        }

        public void ShuffleProteins()
        {
        }
    }
}
