using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ProteomicsTools.TransferObjects.Interfaces;
using CachingFramework;
using ProteomicsTools.TransferObjects.SearchEngine;
using ProteomicsTools.TransferObjects.Parsing;

namespace ProteomicsTools.TransferObjects {
    /// <summary>
    /// Protein entry that can drop its header, sequence and meta data once written to the parent's
    /// cache file and reload them on first access.
    /// </summary>
    public class FASTAFileProteinEntry : IProtein, IInferenceGroupingObject {
        public string _header;
        string _proteinsequence;
        int parentFastaIndex;
        ManagedFASTAFile parent;
        string inferenceId;
        bool isDecoy;
        private long offset = -1;
        private bool isIRT;
        private Dictionary<string, string> _meta;

        public FASTAFileProteinEntry(string header, StringBuilder proteinsequence, int parentFastaIndex, ManagedFASTAFile parent, bool isDecoy = false) {
            _header = header;
            // Sequences are upper-cased so later comparisons do not depend on input case; one
            // trailing stop marker '*' is removed.
            _proteinsequence = proteinsequence.ToString().ToUpper();
            if (_proteinsequence.EndsWith("*")) {
                _proteinsequence = _proteinsequence.Substring(0, _proteinsequence.Length - 1);
            }

            this.parentFastaIndex = parentFastaIndex;
            this.parent = parent;
            this.isDecoy = isDecoy;

            initMeta();
        }


        /// <summary>
        /// Unlike the StringBuilder overload, this one keeps a trailing '*' in the sequence.
        /// </summary>
        public FASTAFileProteinEntry(string header, string proteinsequence, int parentFastaIndex, ManagedFASTAFile parent, bool isDecoy = false) {
            _header = header;
            _proteinsequence = proteinsequence.ToUpper();
            this.parentFastaIndex = parentFastaIndex;
            this.parent = parent;
            this.isDecoy = isDecoy;

            initMeta();
        }

        public void ReplaceIsolycineWithLycine() {
            // Only upper-case 'I' is replaced, which covers every sequence because both
            // constructors upper-case it.
            _proteinsequence = Sequence.Replace("I", "L");
        }

        private void initMeta() {
            // Meta and InferenceId are only set when the parent has a parsing rule and a header
            // exists; otherwise InferenceId falls back to the index.
            if (parent != null && parent.ParsingRule != null && FastaDescription != null) {
                var parsingRule = parent.ParsingRule;
                Meta = parsingRule.Parse(FastaDescription);
                InferenceId = parsingRule.getInferenceGroup(Meta);
            }
        }

        /// <summary>
        /// serializes the protein to a cache stream
        /// </summary>
        /// <param name="stream"></param>
        internal void ToCacheStream(Stream stream) {
            // The start position is remembered so LoadFromCache can seek straight back to this
            // record; a non-negative offset marks the entry as cached.
            offset = stream.Position;
            byte[] tmp = _header.toByte();
            // Record layout is a length prefix followed by the bytes, first for the header, then
            // for the sequence; LoadFromCache reads in the same order.
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
            tmp = _proteinsequence.toByte();
            stream.write(tmp.Length.toByte());
            stream.write(tmp);
        }

        /// <summary>
        /// deserializes the protein from a cache stream
        /// </summary>
        /// <param name="stream"></param>
        internal void LoadFromCache(Stream stream) {
            // Needs a stream that can seek, and the record must have been written by ToCacheStream
            // at this offset.
            stream.Seek(offset, SeekOrigin.Begin);
            int length = stream.readInt();
            _header = stream.readString(length);
            length = stream.readInt();
            _proteinsequence = stream.readString(length);
            // Meta is rebuilt from the reloaded header because ClearCachableObjects drops it as
            // well.
            string keptInferenceId = inferenceId;
            initMeta();
            inferenceId = keptInferenceId ?? inferenceId;
        }

        /// <summary>
        /// returns true if the protein has been cached... false otherwise
        /// </summary>
        public bool IsCached {
            get { return offset >= 0; }
        }

        /// <summary>
        /// erases all runtimeobjects that are cached (loading has to be possible)
        /// </summary>
        public void ClearCachableObjects() {
            // Data is only dropped when it can be read back, meaning the entry was cached and the
            // parent still has a cache location.
            if (IsCached && parent != null && parent.cacheLocation != null) {
                _proteinsequence = null;
                _header = null;
                _meta = null;
            }
        }

        /// <summary>
        /// The peptide bond sequence of the protein
        /// </summary>
        public string Sequence {
            get {
                onTheFlyCacheLoading();
                return _proteinsequence;
            }
        }

        private void onTheFlyCacheLoading() {
            // A null sequence alone triggers the reload, so header and meta are assumed to have
            // been cleared along with it.
            if (_proteinsequence == null && IsCached && parent != null && parent.cacheLocation != null) {
                // A new read-only file handle is opened for each reload and closed afterwards.
                var stream = new FileStream(parent.cacheLocation, FileMode.Open, FileAccess.Read, FileShare.Read);
                LoadFromCache(stream);
                stream.Close();
            }
        }

        /// <summary>
        /// The FASTA file this proteins belongs to.
        /// </summary>
        public ManagedFASTAFile FASTAFile {
            get { return parent; }
        }

        /// <summary>
        /// The index relation to the FASTA file this protein belongs to.
        /// </summary>
        public int Index {
            get { return parentFastaIndex; }
            set { parentFastaIndex = value; }
        }

        /// <summary>
        /// The header of the FASTA entry
        /// </summary>
        public string FastaDescription {
            get {
                onTheFlyCacheLoading();
                return _header;
            }
        }

        /// <summary>
        /// All meta information that can be extracted from the fasta description
        /// </summary>
        public Dictionary<string, string> Meta {
            get {
                onTheFlyCacheLoading();
                return _meta;
            }
            set { _meta = value; }
        }

        public FASTAParsingRule ParsingRule {
            get { return parent.ParsingRule; }
        }

        /// <summary>
        /// The parent FASTA file
        /// </summary>
        internal ManagedFASTAFile FASTA {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Sets the inference Group of the ProteinGroup
        /// </summary>
        public string InferenceId {
            // Without an explicit group, each protein forms its own group keyed by its index.
            get { return inferenceId == null ? Index.ToString() : inferenceId; }
            set {
                this.inferenceId = value;
            }
        }

        /// <summary>
        /// returns whether this protein is a reverse decoy or not
        /// </summary>
        public bool IsDecoy {
            get { return isDecoy; }
        }

        /// <summary>
        /// In case this protein is an iRT Library protein, this flag is set to true (for calculations). Default = false.
        /// </summary>
        public bool IsIRT {
            get { return isIRT; }
            set { isIRT = value; }
        }

        /// <summary>
        /// returns a decoy protein generated from the current protein
        /// </summary>
        /// <returns></returns>
        public FASTAFileProteinEntry createDecoy(DecoyGenerator decoyGenerator, int index) {
            try {
                // This reads Sequence, so a cleared entry is reloaded here.
                string newProteinSeq = decoyGenerator.GenerateDecoyProtein(Sequence);
                // The decoy stays in the same inference group as its source protein; the
                // constructor's initMeta may overwrite the id, so the initializer reapplies it
                // afterwards.
                FASTAFileProteinEntry decoyEntry = new FASTAFileProteinEntry("INV_" + FastaDescription, newProteinSeq, index, FASTA, true) { InferenceId = InferenceId };
                return decoyEntry;
            } catch(Exception e) {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// returns a copy of the current protein
        /// </summary>
        /// <returns></returns>
        public IProtein copy() {
            // The copy does not keep the cache offset, IsIRT or an explicitly set InferenceId; its
            // InferenceId is rebuilt from the header through the parsing rule.
            return new FASTAFileProteinEntry(FastaDescription, Sequence, parentFastaIndex, parent, IsDecoy);
        }

    }
}
