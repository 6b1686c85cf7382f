/*
 * Digests proteins in parallel with every enzyme of a DigestOptions and collects each resulting
 * CleavedProtein into one instance-wide set. FASTA paths are parsed by FastaParser and fed into
 * the protein-list overload. The multi-file overload merges file results by adding the peptides of
 * an equal protein to the entry already held. One lock object guards both the instance set and the
 * merged set, because Parallel.ForEach runs loop bodies on several threads. Progress and errors go
 * to observers through the AbstractObservable base.
 */
using EnvironmentVariables;
using FragLib.TransferObjects;
using ProteomicsTools.Parser;
using ProteomicsTools.Parser.Fasta;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FragLib.Digest
{
    public class ProteinDigest : AbstractObservable<string>
    {
        
        private DigestOptions _digestOptions;
        /// <summary>
        /// Unlike DigestOptions, no modification mass table is set on this instance; it is used
        /// only for whole-protein masses.
        /// </summary>
        private PeptideMasses _pMasses = new PeptideMasses(null);
        /// <summary>
        /// Grows across every Digest call on this instance and is returned itself, not copied.
        /// </summary>
        private HashSet<CleavedProtein> _proteins = new HashSet<CleavedProtein>();

        private object LOCK_OUTER_RESULTS = new object();

        public ProteinDigest(DigestOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options", "Argument can not be null.");
            }
            _digestOptions = options;
        }

        public HashSet<CleavedProtein> Digest(string fastaFilePath)
        {
            return Digest(new FastaParser(fastaFilePath).getProteins());
        }

        public HashSet<CleavedProtein> Digest(List<string> fastaFilePaths)
        {
            HashSet<CleavedProtein> proteins = new HashSet<CleavedProtein>();
            Parallel.ForEach(fastaFilePaths, fastaFilePath =>
            {
                // The inner call returns the instance-wide _proteins set, which holds proteins
                // from every file digested so far; the lock below also holds back addResult while
                // the merge reads it.
                HashSet<CleavedProtein> innerProteins = Digest(new FastaParser(fastaFilePath).getProteins());
                lock (LOCK_OUTER_RESULTS)
                {
                    foreach (CleavedProtein innerProtein in innerProteins)
                    {
                        if (!proteins.Contains(innerProtein))
                        {
                            proteins.Add(innerProtein);
                        }
                        else
                        {
                            // An equal protein is already held, so its entry is found by Equals in
                            // a linear scan and receives the new peptides.
                            CleavedProtein existingProtein = proteins.Where(pr => pr.Equals(innerProtein)).First();
                            foreach (Peptide innerPeptide in innerProtein.Peptides)
                            {
                                existingProtein.AddPeptide(innerPeptide);
                            }
                        }
                    }
                }
                
            });
            return proteins;
        }
            /// <summary>
            /// Perform a digest of all specified proteins with every enzyme set in the options.
            /// </summary>
            /// <param name="proteins">The proteins to digest</param>
            /// <returns> The set of cleaved proteins collected by this instance.</returns>
        public HashSet<CleavedProtein> Digest(List<ProteomicsTools.Molecule.Protein> proteins)
        {
            if (proteins == null)
            {
                throw new ArgumentNullException("proteins", "Argument can not be null.");
            }

            int sequenceCount = 0;
            int maxSequences = proteins.Count;
            Parallel.ForEach(proteins, protein =>
            {
                foreach (var enzyme in Options.Enzymes)
                {
                    try
                    {
                        // The counter rises once per protein and enzyme pair, and a message goes
                        // out every 50 pairs.
                        if (++sequenceCount % 50 == 0)
                        {
                            NotifyObservers(string.Format("Digesting and Filtering @ Sequence {0} of {1}", sequenceCount, maxSequences));
                            Console.WriteLine("{1} sequences processed; approx Memory used: {0}MB", System.GC.GetTotalMemory(false) / (1024 * 1024), sequenceCount);
                        }

                        double mass = 0;
                        if (Options.CalculatePeptideMasses)
                        {
                            // Charge 0 is passed; without CalculatePeptideMasses the protein mass
                            // stays 0.
                            mass = _pMasses.getPeptideMass(protein.ProteinSeq, 0, false);
                        }


                        CleavedProtein result = enzyme.digest(new FragLib.TransferObjects.Protein(protein.AccessionId, protein.GeneName, protein.ProteinSeq, mass, protein.Decoy), Options);
                        addResult(result);
                    }
                    catch (Exception e)
                    {
                        // The failure is reported and the loop goes on with the next enzyme, so
                        // one bad protein does not stop the digest.
                        NotifyObserversError(e);
                    }
                }
            });
            return _proteins;
        }

        private void addResult(CleavedProtein prot)
        {
            
            lock (LOCK_OUTER_RESULTS)
            {
                // Needed because Parallel.ForEach runs bodies on several threads and HashSet is
                // not thread-safe; if an equal protein is already held, it is kept and the new one
                // is dropped.
                _proteins.Add(prot);
            }
        }

        public DigestOptions Options
        {
            get { return _digestOptions; }
        }

        protected override void onSubscribe()
        {
            
        }

        public override void Dispose()
        {
            
        }
    }
}
