/*
 * Turns one or more FASTA files into a set of distinct protein sequences and digests each one with
 * every enzyme in the options. Each enzyme's peptide set for a protein goes to the subclass
 * through doAddResult, and the subclass exposes its collected results as the T returned by
 * GetPeptides. Parsing fills _sequences (sequence to identifier to annotation tags), gives each
 * new sequence a numeric id and records the names of the files it came from. Observers receive
 * progress text, per-sequence errors and a completion signal. Digest must run before the
 * annotation, id and file lookups, which all read the state it fills.
 */
using FragLib.Digest.Modifications;
using FragLib.TransferObjects;
using ProteomicsTransferObjects;
using ProteomicsTools.Parser.Fasta;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FragLib.Digest {
    public abstract class AbstractSequenceBasedDigest<T> : EnvironmentVariables.AbstractObservable<string> {
        private Boolean _isDigestComplete = false;
        private T  _results;
        private DigestOptions _digestOptions;
        private HashSet<string> _referencePeptideSeqs = null;
        private const Int32 UPDATE_INTERVAL = 121;
        private PeptideMasses _pMasses = new PeptideMasses(null);
        private List<string> _fastaFilesDigested = new List<string>();
        /// <summary>
        /// Maps each distinct protein sequence to its id; ids continue from the count at the start
        /// of a Digest call, so the very first sequence gets 1.
        /// </summary>
        protected Dictionary<string, uint> _protSeqIds = new Dictionary<string, uint>();
        /// <summary>
        /// Protein sequence to identifier to the set of annotation tags (such as PROTEIN_ID or
        /// FASTA_ID) the parser gave that identifier; each Digest call replaces it.
        /// </summary>
        private Dictionary<string, Dictionary<string, HashSet<string>>> _sequences;
        private Dictionary<uint, string> _protSeqIdsToSeq = null;
        /// <summary>
        /// Keyed by file name without directory, then by identifier, giving the description text
        /// the parser collected for that entry.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _fastaFileTofastaIdToProtDescriptions = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Looks the id up in each given file by its bare file name, so directories in fastaFiles
        /// are ignored; gives null while no file has been parsed, otherwise one entry per file
        /// holding the id, possibly none.
        /// </summary>
        public List<string> getProteinDescription(string fastaId, ICollection<String> fastaFiles) {
            if (_fastaFileTofastaIdToProtDescriptions != null && _fastaFileTofastaIdToProtDescriptions.Count > 0) {
                List<string> desc = new List<string>();
                string currDesc = null;

                foreach (string file in fastaFiles) {
                    Dictionary<string, string> dict = null;
                    string fileName = System.IO.Path.GetFileName(file);
                    if (_fastaFileTofastaIdToProtDescriptions.TryGetValue(fileName, out dict)) {
                        if (dict.TryGetValue(fastaId, out currDesc)) {
                            desc.Add(currDesc);
                        }
                    }
                }

                return desc;
            }
            return null;
        }

        public List<string> getFastaFileForProteinSequence(String proteinSequence) {
            // With a single digested file every sequence came from it, so the stored path list is
            // returned, holding the path as passed to Digest rather than the bare file name the id
            // lookup yields.
            if(_fastaFilesDigested.Count == 1) {
                return _fastaFilesDigested;
            }
            // Unknown sequences give an empty list rather than null.
            if (_protSeqIds.ContainsKey(proteinSequence)) {
                return getFastaFileForProteinSequence(_protSeqIds[proteinSequence]);
            } else {
                return new List<string>();
            }
        }

        public List<string> getFastaFileForProteinSequence(UInt32 proteinSequenceId) {
            if (_fastaFilesDigested.Count == 1) {
                return _fastaFilesDigested;
            }
            List<String> fileNames = null;
            if (_protSeqIdsToFastaFile.TryGetValue(proteinSequenceId, out fileNames)) {
                return fileNames;
            } else {
                return new List<string>();
            }
        }

        /// <summary>
        /// Appends the interned file name to the id's list, creating the list for the first file;
        /// interning lets the many entries for one file share a single string instance.
        /// </summary>
        private void addFastaFileLink(UInt32 currProtSeqId, String fileName) {
            List<String> fileNames = null;
            if (_protSeqIdsToFastaFile.TryGetValue(currProtSeqId, out fileNames)) {
                _protSeqIdsToFastaFile[currProtSeqId].Add(System.String.Intern(fileName));
            } else {
                fileNames = new List<String>();
                fileNames.Add(String.Intern(fileName));
                _protSeqIdsToFastaFile.Add(currProtSeqId, fileNames);
            }
        }

        /// <summary>
        /// A null or empty reference list leaves _referencePeptideSeqs null, which turns the
        /// reference-peptide filter in AbstractEnzyme off; otherwise each enzyme returns no
        /// peptides for a protein that yields none of these sequences. Null options throw
        /// ArgumentNullException.
        /// </summary>
        public AbstractSequenceBasedDigest(DigestOptions options, List<string> referencePeptides = null) {
            if ( options == null ) {
                throw new System.ArgumentNullException("options", "Argument can not be null.");
            }
            if(referencePeptides != null && referencePeptides.Count > 0) {
                _referencePeptideSeqs = new HashSet<string>();
                foreach (string seq in referencePeptides) _referencePeptideSeqs.Add(seq);
            }
            _digestOptions = options;
        }

        /// <summary>
        /// The key-value parser is held in the Swissprot parser variable, so both return the same
        /// annotated-sequence map shape.
        /// </summary>
        public void Digest(String fastaFilePath, bool isKeyValuePairAnnotatedFastaFiles = false) {
            base.NotifyObservers("Parsing FASTA-file.");
            AdvancedSwissprotFastaParser simpleFastaParser = null;
            if (isKeyValuePairAnnotatedFastaFiles) {
                simpleFastaParser = new KvpAnnotatedFastaParser();
            } else {
                simpleFastaParser = new AdvancedSwissprotFastaParser();
            }

            string fileName = System.IO.Path.GetFileName(fastaFilePath);
            // Replaces sequences from any earlier call, so only this file is digested; the
            // descriptions map keeps growing, and its Add throws if the same file name is parsed
            // twice.
            _sequences = simpleFastaParser.getAnnotatedSequences(fastaFilePath);
            _fastaFileTofastaIdToProtDescriptions.Add(fileName, simpleFastaParser.FastaId2Desc);

            _fastaFilesDigested.Add(fastaFilePath);

            // Ids continue after those already assigned: with 10 known sequences and three new
            // ones, the pre-increment gives 11, 12 and 13.
            UInt32 protSeqId = (UInt32)_protSeqIds.Count;

            foreach (string str in _sequences.Keys) {
                _protSeqIds.Add(System.String.Intern(str), ++protSeqId);
                addFastaFileLink(protSeqId, fileName);
            }

            // Prints the last id assigned, which equals the number of ids because they run without
            // gaps from 1.
            Console.WriteLine("n proteins sequences (according to ID): {0}", protSeqId);
            base.NotifyObservers("Starting Digest.");

            // IsDigestComplete turns true once doDigest returns even if some sequences failed,
            // since the base doDigest reports those errors instead of throwing.
            this.doDigest();
            _isDigestComplete = true;
            base.NotifyObserversComplete();
        }

        /// <summary>
        /// Merges all files into one sequence map before a single digest run, so a sequence found
        /// in several files is digested once per enzyme and linked to each of those files.
        /// </summary>
        public void Digest(List<string> fastaFilePaths, bool isKeyValuePairAnnotatedFastaFiles = false) {
            AdvancedSwissprotFastaParser simpleFastaParser = null;
            if(isKeyValuePairAnnotatedFastaFiles) {
                simpleFastaParser = new KvpAnnotatedFastaParser();
            } else {
                simpleFastaParser = new AdvancedSwissprotFastaParser();
            }
            // The caller's list itself becomes the digested-file list, so with exactly one path
            // the single-file shortcut returns that same list.
            _fastaFilesDigested = fastaFilePaths;

            _sequences = new Dictionary<string, Dictionary<string, HashSet<string>>>();
            UInt32 protSeqId = (UInt32)_protSeqIds.Count;
            for (int i = 0; i < fastaFilePaths.Count; i++) {
                string curr = fastaFilePaths[i];
                string fileName = System.IO.Path.GetFileName(curr);
                base.NotifyObservers(String.Format("Parsing FASTA-file {0} of {1}", i+1, fastaFilePaths.Count));
                Dictionary<string, Dictionary<string, HashSet<string>>> tmp = simpleFastaParser.getAnnotatedSequences(curr);
                _fastaFileTofastaIdToProtDescriptions.Add(fileName, simpleFastaParser.FastaId2Desc);
                base.NotifyObservers(String.Format("Organising Data from FASTA-file {0} of {1}", i+1, fastaFilePaths.Count));
                foreach (KeyValuePair<string, Dictionary<string, HashSet<string>>> kvp in tmp) {
                    //Add Protein Seq id only if sequence does not exist (; shared peptides imply overlapping entries!)
                    if (!_protSeqIds.ContainsKey(kvp.Key)) {                        
                        _protSeqIds.Add(String.Intern(kvp.Key), ++protSeqId);
                    }
                    // Runs for new and repeated sequences alike, so the id gathers every file name
                    // the sequence appears in.
                    addFastaFileLink(_protSeqIds[kvp.Key], fileName);
                    
                    //append protein annotation
                    if (_sequences.ContainsKey(kvp.Key)) {
                        // For a sequence already seen, tags of a known identifier are unioned and
                        // new identifiers are added with the parser's own tag set.
                        Dictionary<string, HashSet<string>> curDesc = _sequences[kvp.Key];
                        foreach (KeyValuePair<string, HashSet<string>> innerkvp in kvp.Value) {
                            if (curDesc.ContainsKey(innerkvp.Key)) {
                                foreach (var newDesc in innerkvp.Value) {
                                    curDesc[innerkvp.Key].Add(newDesc);
                                }
                            } else {
                                curDesc.Add(innerkvp.Key, innerkvp.Value);
                            }
                        }
                    } else {
                        _sequences.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            
            Console.WriteLine("n proteins sequences (according to ID): {0}", protSeqId);
            base.NotifyObservers("Starting Digest.");

            this.doDigest();
            _isDigestComplete = true;
            base.NotifyObserversComplete();
        }

        public Dictionary<string, Dictionary<string, HashSet<string>>> Sequences {
            get {
                return this._sequences;
            }
        }

        /// <summary>
        /// Needs a prior Digest, as Sequences is null until then. Each identifier lands only in the
        /// first list whose tag it carries, tested in the order PROTEIN_ID, FASTA_ID, GENENAME,
        /// ENTRY_NAME_SPROT, FASTA_HEADER; descriptions from the files in ff are gathered only for
        /// protein and FASTA ids.
        /// </summary>
        public void getSeqAnnotation(String proteinSeq, List<String> ff, 
            ref List<String> proteinID, ref List<String> fastaID, ref List<String> geneID,
            ref List<String> swissProtID, ref List<String> description, ref List<String> headerList) {

            Dictionary<string, HashSet<string>> seqIds;
            if (Sequences.TryGetValue(proteinSeq, out seqIds)) {
                foreach (var kvp in seqIds) {
                    if (kvp.Value.Contains("PROTEIN_ID")) {
                        proteinID.Add(kvp.Key);
                        description.AddRange(this.getProteinDescription(kvp.Key, ff));
                    } else if (kvp.Value.Contains("FASTA_ID")) {
                        fastaID.Add(kvp.Key);
                        description.AddRange(this.getProteinDescription(kvp.Key, ff));
                    } else if (kvp.Value.Contains("GENENAME")) {
                        geneID.Add(kvp.Key);
                    } else if (kvp.Value.Contains("ENTRY_NAME_SPROT")) {
                        swissProtID.Add(kvp.Key);
                    } else if (kvp.Value.Contains("FASTA_HEADER")) {
                        headerList.Add(kvp.Key);
                    }
                }
            }
        }

        public Dictionary<string, uint> ProteinSequenceIDs {
            get { return _protSeqIds; }
        }
        /// <summary>
        /// Built on first access by inverting _protSeqIds and then cached, so ids assigned by later
        /// Digest calls do not appear in it.
        /// </summary>
        public Dictionary<uint, string> ProteinSequenceIDsToSeq {
            get {
                if (_protSeqIdsToSeq == null) {
                    _protSeqIdsToSeq = new Dictionary<uint, string>();
                    foreach (var kvp in _protSeqIds) {
                        _protSeqIdsToSeq.Add(kvp.Value, kvp.Key);
                    }
                }
                return _protSeqIdsToSeq;
            }
        }

        /// <summary>
        /// Runs every enzyme over every sequence, so with several enzymes doAddResult receives the
        /// same protein id once per enzyme. The counter counts enzyme-sequence pairs and sends a
        /// progress message every 121 of them. A sequence that throws is reported to observers and
        /// skipped, and the loop goes on.
        /// </summary>
        protected virtual void doDigest() {
            int cntUIp = 0;
            int len = this._sequences.Keys.Count;

            foreach (AbstractEnzyme protease in this.Options.Enzymes) {
                // Hands the reference set to the enzyme so its digest drops proteins lacking any
                // reference peptide; a null set disables that check.
                protease.ReferencePeptides = _referencePeptideSeqs;
                foreach (string seq in this._sequences.Keys) {
                    // A copy is needed because a foreach iteration variable cannot be passed by
                    // ref to addResult.
                    string temp = seq;
                    try {
                        if (++cntUIp % UPDATE_INTERVAL == 0) {
                            base.NotifyObservers(String.Format("Digesting and Filtering @ Sequence {0:N0} of {1:N0}", cntUIp, len));
                        }

                        addResult(protease.digest(temp, this.Options), _protSeqIds[seq], ref temp);
                    } catch (Exception ex) {
                        base.NotifyObserversError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one task per sequence, runs them with Parallel.ForEach, then adds the results one
        /// sequence at a time on the calling thread; during the parallel phase each task writes
        /// only to its own results set.
        /// </summary>
        private void doParallelDigest() {
            var startTime = DateTime.Now;
            //create taskList and start parallel execution
            List<DigestTask> taskList = new List<DigestTask>();
            foreach (string seq in this._sequences.Keys) {
                taskList.Add(new DigestTask(seq, this.Options));
            }
            Parallel.ForEach(taskList, DigestTask.digest);

            //add results
            foreach (var task in taskList) {
                string temp = task.seq;
                this.addResult(task.results, _protSeqIds[task.seq], ref temp);
            }

            Console.WriteLine("Time spent on parallel digest: " + DateTime.Now.Subtract(startTime).TotalSeconds + " (s)");
        }

        private class DigestTask {
            public readonly string seq;
            public readonly DigestOptions option;
            public readonly HashSet<Peptide> results = new HashSet<Peptide>();

            public DigestTask(string seq, DigestOptions option) {
                this.seq = seq;
                this.option = option;
            }

            /// <summary>
            /// Unions the peptides from all enzymes into one set, so a peptide that two enzymes
            /// both produce, equal under Peptide's equality, is kept once as the first one added.
            /// </summary>
            internal static void digest(DigestTask task) {
                foreach (AbstractEnzyme protease in task.option.Enzymes) {
                    var digestedPeptideSet = protease.digest(task.seq, task.option);
                    foreach (Peptide pep in digestedPeptideSet) {
                        task.results.Add(pep);
                    }
                }
            }
        }

        private Dictionary<uint, List<String>> _protSeqIdsToFastaFile = new Dictionary<uint, List<string>>();

        private object LOCK_RESULTS = new object();
        public abstract T GetPeptides();

        /// <summary>
        /// The id parameter is a local copy, so passing it by ref lets the subclass change it
        /// without affecting the caller.
        /// </summary>
        private void addResult(HashSet<Peptide> peptides, uint proteinSequenceId, ref string proteinSequence) {
            this.doAddResult(peptides, ref proteinSequenceId, ref proteinSequence);
        }
        /// <summary>
        /// Subclass hook that receives one enzyme's peptide set for one protein sequence together
        /// with that sequence's id.
        /// </summary>
        protected abstract void doAddResult(HashSet<Peptide> peptides, ref uint proteinSequenceId, ref string proteinSequence);

        public DigestOptions Options {
            get { return _digestOptions; }
        }
        public Boolean IsDigestComplete {
            get { return _isDigestComplete; }
        }
        protected override void onSubscribe() {
            
        }
        public override void Dispose() {
            
        }
    }
}
