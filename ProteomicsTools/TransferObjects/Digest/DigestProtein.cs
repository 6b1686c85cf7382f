using ProteomicsTools.TransferObjects.SearchEngine;
using ProteomicsTools.TransferObjects.Interfaces;
using System;
using System.Collections.Generic;

namespace ProteomicsTools.TransferObjects.Digest
{
    /// <summary>
    /// A protein sequence with an internal database index referring to it's index in the proteins array
    /// </summary>
    public class DigestProtein : IInferenceGroupingObject, IProtein
    {
        private int index;
        private string sequence;
        private string fastaDescription;
        private string fastaPath;
        private Dictionary<string, string> meta;
        private bool isDecoy;
        private bool isIRT;

        /// <summary>
        /// Creates a new protein instance.
        /// </summary>
        /// <param name="index">The index of this protien in it's proteins array.</param>
        /// <param name="sequence">The raw protein sequence.</param>
        /// <param name="fastaDescription">The Fasta header for this sequence.</param>
        /// <param name="fastaPath">The path to the Fasta file which contained this protein.</param>
        public DigestProtein(int index, string sequence, string fastaDescription, string fastaPath, bool isDecoy = false)
        {
            this.index = index;
            this.sequence = sequence;
            this.fastaDescription = fastaDescription;
            this.FastaPath = fastaPath;
            // The inference id defaults to the array index, so ungrouped proteins each form their
            // own group.
            this.InferenceId = index.ToString();
            this.isDecoy = isDecoy;
        }

        /// <summary>
        /// Gets the index of this protein in it's arrays.
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        /// <summary>
        /// Gets the raw protein sequence.
        /// </summary>
        public string Sequence
        {
            get { return this.sequence; }
        }

        /// <summary>
        /// Gets the header for this protein in a fastA file.
        /// </summary>
        public string FastaDescription
        {
            get { return this.fastaDescription; }
        }

        public Dictionary<string, string> Meta
        {
            get
            {
                return this.meta;
            }
            set
            {
                this.meta = value;
            }
        }

        /// <summary>
        /// Gets the path to the fasta file that contains the protein
        /// </summary>
        public string FastaPath
        {
            get { return this.fastaPath; }
            // Interned because many proteins share a few file paths; a null path throws.
            set { this.fastaPath = String.Intern(value); }
        }

        public string InferenceId { get; set; }

        public bool IsDecoy { get { return isDecoy; } }

        public bool IsIRT
        {
            get { return isIRT; }
            set { isIRT = value; }
        }

        /// <summary>
        /// The decoy has the "INV_" header prefix, an empty fasta path and the given index, which
        /// should be its position in the proteins array.
        /// </summary>
        public DigestProtein createDecoy(DecoyGenerator decoyGenerator, int index)
        {
            string reversedProt = decoyGenerator.GenerateDecoyProtein(sequence);
            return new DigestProtein(index, reversedProt, "INV_" + fastaDescription, "", true);
        }

        /// <summary>
        /// The copy does not carry Meta, IsIRT or a changed InferenceId; InferenceId is reset to
        /// the index.
        /// </summary>
        public IProtein copy()
        {
            return new DigestProtein(index, sequence, fastaDescription, fastaPath, isDecoy);
        }
    }
}
