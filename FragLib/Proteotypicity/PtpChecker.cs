/*
 * Runs a peptide observability check against a finished protein digest and streams one row per
 * peptide to an IPtpCheckResult. PtpChecker takes query peptides from a collection, from a
 * delimited input file, or from the digest itself. For each peptide it finds the owning protein
 * sequences, collects their annotations, and passes them to the result writer. Every check opens
 * the writer, writes rows and closes it, and observers get progress text along the way.
 * Cancellation is a flag that the loops poll. PtpTable<T> is a separate column-major table keyed
 * by header name with one peptide label per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using FragLib.Digest;
using EnvironmentVariables;

namespace FragLib.Proteotypicity {
    /// <summary>
    /// Class used to control empirical observability analysis for a given protein digest.
    /// </summary>
    public class PtpChecker : AbstractObservable<string> {
        /// <summary>
        /// Outputs progress (if more than <c>UPDATE_INTERVAL</c> peptides are checked).
        /// </summary>
        private const int UPDATE_INTERVAL = 6431;
        /// <summary>
        /// Protein digest (input)
        /// </summary>
        private SequenceDigest _digest;

        /// <summary>
        /// Receives every output row. It stays null after the one-argument constructor until
        /// ResultWriter is set, and it must be set before any check method runs.
        /// </summary>
        private IPtpCheckResult _result;

        /// <summary>
        /// Cached set of every annotation field name in the digest. It is filled lazily by
        /// getAnnotationTypes and used as the column list of the full check.
        /// </summary>
        private HashSet<string> _annotations;

        // Variable and object to use for checking for cancellation
        private bool _cancellationPending = false;
        private object cancellationLock = new object();

        /// <summary>
        /// Requests a stop. The filtered summary loop, the file-reading loop and the
        /// annotation-type scan poll the flag and leave at their next iteration.
        /// </summary>
        public void cancelAsap() {
            lock (cancellationLock) {
                _cancellationPending = true;
            }
        }

        /* == readonly properties == */
        public SequenceDigest Digest { get { return _digest; } }
        // --
        /* == constructors == */
        public PtpChecker(SequenceDigest digest, IPtpCheckResult resultWriter) {
            if (digest == null) {
                throw new ArgumentNullException("digest", "Argument can not be null.");
            }
            if (resultWriter == null) {
                throw new ArgumentNullException("resultWriter", "Argument can not be null.");
            }
            // A check reads the digest's peptide and sequence maps directly, so an incomplete
            // digest is refused up front.
            if(!digest.IsDigestComplete) {
                throw new ArgumentException("Digest must be complete!", "digest");
            }
            _digest = digest;
            _result = resultWriter;
        }

        public PtpChecker(SequenceDigest digest) {
            if (digest == null) {
                throw new ArgumentNullException("digest", "Argument can not be null.");
            }
            if (!digest.IsDigestComplete) {
                throw new ArgumentException("Digest must be complete!", "digest");
            }

            _digest = digest;
        }

        // --
        /* == methods == */

        /// <summary>
        /// Writes filtered PTP information to an open result.
        /// </summary>
        /// <param name="queryPeptides"></param>
        /// <param name="ptpFilterAnnotations"></param>
        /// <param name="ptpFilterProteinSequence"></param>
        /// <param name="annotationsToKeep"></param>
        public void GetFilteredPtpSummary(List<string> queryPeptides, List<string> ptpFilterAnnotations,
            bool ptpFilterProteinSequence, List<string> annotationsToKeep, bool keepOrderOfAnnotations) {
            // The kept annotation names become the writer's header columns, so the row layout is
            // fixed before Open writes the header line.
            _result.setTypesForHeader(annotationsToKeep);
            _result.Open("");

            int currPepi = 0;
            int totalNPep = (queryPeptides == null) ? 0 : queryPeptides.Count;

            if (queryPeptides != null) {
                foreach (string qryPepSeq in queryPeptides) {
                    if (_cancellationPending) {
                        break;
                    }

                    string pepSeq = qryPepSeq;
                    ICollection<uint> proteinIds = null;

                    currPepi++;
                    notifyOfStatus(ref totalNPep, ref currPepi);
                    // A peptide that is absent from the digest produces no row here, unlike the
                    // full check, which writes a not-found line.
                    if (_digest.GetPeptides().TryGetValue(qryPepSeq, out proteinIds)) {
                        // With the protein filter on, only peptides whose ids reduce to one
                        // distinct protein id pass. For example, ids {4,4} pass and ids {4,9} are
                        // dropped.
                        if (!ptpFilterProteinSequence || proteinIds.Distinct().Count() == 1) {
                            List<string> proteinSequences = null;
                            Dictionary<string, List<string>> hitAnnotations = null;

                            // The ordered variant keeps per-field value lists aligned with the
                            // protein sequence order, padding missing values with empty strings.
                            if (keepOrderOfAnnotations) {
                                calculateAnnotationsInOrder(ref proteinIds, ref pepSeq, out hitAnnotations, out proteinSequences, annotationsToKeep);
                            }
                            else {
                                calculateAnnotations(ref proteinIds, ref pepSeq, out hitAnnotations, out proteinSequences);
                            }

                            // Check if current peptide fits all filter annotations
                            bool isPtpAnnotated = true;
                            // Every filter annotation must exist for the hit and carry exactly one
                            // distinct non-empty value. For example, ["P1","P1",""] passes and
                            // ["P1","P2"] fails. Empty strings are ignored because the ordered
                            // variant inserts them as padding. An empty filter list lets every hit
                            // through.
                            foreach (string annot in ptpFilterAnnotations) {
                                List<string> vals = null;
                                bool foundAnnot = hitAnnotations.TryGetValue(annot, out vals);

                                // Count unique values of annotation
                                HashSet<string> valSet = new HashSet<string>();
                                if (foundAnnot) {
                                    foreach (string val in vals) {
                                        if (val.Length > 0)
                                            valSet.Add(val);
                                    }
                                }

                                // Final check result: save it is concerning this annotation
                                isPtpAnnotated = isPtpAnnotated && (foundAnnot && valSet.Count == 1);
                            }

                            if (isPtpAnnotated) {
                                _result.AddPeptideInDigest(qryPepSeq, hitAnnotations, proteinSequences, "");
                            }
                        }
                    } 
                }
            }

            // The writer is closed even when the loop ended early through cancellation.
            _result.Close();
        }

        /// <summary>
        /// Filtered output for a list of peptides.
        /// </summary>
        /// <param name="queryPeptides"></param>
        /// <param name="annotationsToKeep"></param>
        public void GetTotalUniqueCounts(List<string> queryPeptides, List<string> annotationsToKeep) {
            // No annotation filter and no protein filter are applied, so every query peptide that
            // is found in the digest is written with unordered annotations. The query list is
            // copied before use.
            GetFilteredPtpSummary(new List<string>(queryPeptides), new List<string>(), false, annotationsToKeep, false);
        }

        /// <summary>
        /// Empirical observability analysis for all originally digested peptides.
        /// </summary>
        public void CheckProteotypicity(ICollection<string> queryPeptideSequences) {
            // A null or empty query means checking every digested peptide. The method recurses
            // with the digest's own peptide keys. If the digest holds no peptides, nothing is
            // opened or written and no completion is signalled.
            if (queryPeptideSequences == null || !queryPeptideSequences.Any()) {
                if (_digest.GetPeptides() != null && _digest.GetPeptides().Count > 0) {
                    // EOa all digested peptides
                    CheckProteotypicity(_digest.PepSeqToProtSeqIds.Keys);
                }
            }
            else {
                // The column set here is every annotation field in the digest, not a caller-chosen
                // subset.
                this.NotifyObservers("Starting PTP Check.");

                _annotations = getAnnotationTypes();
                _result.setTypesForHeader(_annotations);
                _result.Open("");

                string linePrefix = "";

                // Build dictionary with all peptides that are not filtered...
                int currPepi = 0;
                // Used only for the progress text.
                int totalNPep = queryPeptideSequences.Count;

                Dictionary<string, ICollection<uint>> digestPeps = _digest.GetPeptides();

                // ...as long as there is no filter...
                foreach (string qryPepSeq in queryPeptideSequences) {
                    currPepi++;
                    notifyOfStatus(ref totalNPep, ref currPepi);

                    // ...go and get all the peptides from the dictionary of the query...
                    doPtpCheck(ref linePrefix, ref digestPeps, qryPepSeq);
                }

                // done!
                _result.Close();
                // Observers are told the check finished only on this path. The recursive call
                // above signals completion from its own inner invocation.
                NotifyObserversComplete();
            }
            // ---
        }
        /// <summary>
        /// Empirical observability analysis for peptides in input file.
        /// </summary>
        /// <param name="queryPeptideFilePath">A file (outside the digest) containing peptides to be checked.</param>
        /// <param name="peptideColumnIndex">Column (0-based index) from file containing peptide sequences.</param>
        /// <param name="hasHeader"><c>true</c> iff file has a header line.</param>
        public void CheckProteotypicity(string queryPeptideFilePath, int peptideColumnIndex, bool hasHeader, char SPLIT_SEPARATOR, int totalNPeptides) {
            // A missing path or a negative column index falls back to checking every digested
            // peptide, just as the collection overload does.
            if (queryPeptideFilePath == null || peptideColumnIndex < 0) {
                if (_digest.GetPeptides() != null && _digest.GetPeptides().Count > 0) {
                    // PEa all digested peptides
                    CheckProteotypicity(_digest.PepSeqToProtSeqIds.Keys);
                }
            }
            else {
                this.NotifyObservers("Starting PTP Check.");

                _annotations = getAnnotationTypes();
                _result.setTypesForHeader(_annotations);

                StreamReader reader = null;
                try {
                    // The digest's peptide map is fetched once and passed by reference into every
                    // doPtpCheck call.
                    Dictionary<string, ICollection<uint>> digestPeps = _digest.GetPeptides();

                    /* read input file */
                    reader = new StreamReader(queryPeptideFilePath);
                    string line = reader.ReadLine();
                    string linePrefix = "";
                    if (hasHeader) {
                        // The input header line becomes the first output header cell. For an empty
                        // file the first ReadLine is null, and the writer then falls back to its
                        // default peptide column name.
                        linePrefix = line;
                        line = reader.ReadLine();
                    }
                    _result.Open(linePrefix);

                    // get all lines from input file... 
                    int currPepi = 0;
                    while (line != null) {
                        if (_cancellationPending) {
                            break;
                        }

                        currPepi++;
                        notifyOfStatus(ref totalNPeptides, ref currPepi);

                        // ...read file line and split columns...
                        string[] cols = line.Split(new char[] { SPLIT_SEPARATOR });
                        // A line with too few columns for the requested index is skipped with no
                        // output row, but it still counts toward progress.
                        if (cols.Length >= 0 && (peptideColumnIndex < cols.Length)) {
                            // ...get column with peptide...
                            string qryPepSeq = cols[peptideColumnIndex];

                            // ...all possible proteotypicity cases
                            doPtpCheck(ref line, ref digestPeps, qryPepSeq);
                        }

                        line = reader.ReadLine();
                    }

                }
                catch (Exception ex) {
                    // Rethrowing from here still runs the finally block first, so the writer and
                    // the reader are closed on failure. NotifyObserversComplete is skipped in that
                    // case.
                    throw ex;
                }
                finally {
                    _result.Close();
                    if (reader != null) {
                        reader.Close();
                    }
                }

                // done!
                NotifyObserversComplete();
            }
            // ---
        }

        private void notifyOfStatus(ref int totalNPeptides, ref int curri) {
            // Progress is reported only at exact multiples of UPDATE_INTERVAL, so with 10000
            // peptides one message is sent, at peptide 6431.
            if (curri % UPDATE_INTERVAL == 0) {
                base.NotifyObservers(String.Format("Checking Proteotypicity of Peptide {0:N0} of {1:N0}.", 
                        curri, totalNPeptides));
            }
        }

        /// <summary>
        /// Annotation field names are the entries of each protein's inner value sets. They are
        /// gathered across every protein sequence once and then served from the cache on later
        /// calls.
        /// </summary>
        public HashSet<string> getAnnotationTypes() {
            if (_annotations == null) {
                HashSet<string> annotations = new HashSet<string>();

                foreach (Dictionary<string, HashSet<string>> annotMap in _digest.Sequences.Values) {
                    if (_cancellationPending) {
                        break;
                    }
                    foreach (HashSet<string> valueSet in annotMap.Values) {
                        foreach (string annot in valueSet)
                            annotations.Add(annot);
                    }
                }

                _annotations = annotations;
            }

            return _annotations;
        }


        // Internal PTP check
        private void doPtpCheck(ref string linePrefix, ref Dictionary<string, ICollection<uint>> digestPeps, string qryPepSeq) {
            // Found peptides get a full row with their annotations, and missing ones get a
            // not-found row. Either way, every query produces one line.
            bool pepInDigest = digestPeps.ContainsKey(qryPepSeq);

            if (pepInDigest) {
                // The protein ids come from PepSeqToProtSeqIds, which is keyed by the same peptide
                // sequence.
                ICollection<uint> protSequenceKeys = _digest.PepSeqToProtSeqIds[qryPepSeq];

                // add proteotypic peptide with possible multiple references (A) ... 
                // ... or unique-to-proteine peptide (B)
                List<string> protSequences = null;
                Dictionary<string, List<string>> annotationsForHits;

                getAnnotations(ref protSequenceKeys, ref qryPepSeq, out annotationsForHits, out protSequences);

                _result.AddPeptideInDigest(qryPepSeq, annotationsForHits, protSequences, linePrefix);
            }
            else {
                // Write a nice line about the peptide not found in the digest
                _result.AddPeptideNotInDigest(qryPepSeq, linePrefix);
            }
        }

        // Try to read the annotations from the pepSeqAnnotations of the digest first (no calculation).
        // Else calculate.
        private void getAnnotations(ref ICollection<uint> protSequenceIds, ref string qryPepSeq, 
                out Dictionary<string, List<string>> annotationSet, out List<string> proteinSequences) {
            // A PtpCheckDigest carries peptide-level annotations that were computed in advance, so
            // they can be copied directly. Any other digest needs a per-protein merge.
            PtpCheckDigest pcDigest = _digest as PtpCheckDigest;
            if (pcDigest == null) {
                calculateAnnotations(ref protSequenceIds, ref qryPepSeq, out annotationSet, out proteinSequences);
            }
            else {
                gatherAnnotations(ref pcDigest, ref protSequenceIds, ref qryPepSeq, out annotationSet,
                        out proteinSequences);
            }
        }

        // Get protein sequences first, then gather all annotations for the peptide in the digest. 
        // No looking up of SequenceDigest required, only PtpCheckDigest.
        private void gatherAnnotations(ref PtpCheckDigest ptpCheckDigest, ref ICollection<uint> protSequenceIds, 
                ref string qryPepSeq, out Dictionary<string, List<string>> annotationSet,
                out List<string> protSequences) {
            annotationSet = new Dictionary<string, List<string>>();

            // get proteinSeqs proteinSequenceIDsToSeq
            protSequences = getProteinSequences(ref protSequenceIds);

            // Each field's value set is copied into a new list, so the result does not share the
            // digest's sets.
            Dictionary<string, HashSet<string>> pepSeqAnnots = ptpCheckDigest.PepSeqAnnotation[qryPepSeq];
            foreach (KeyValuePair<string, HashSet<string>> pair in pepSeqAnnots) {
                    annotationSet.Add(pair.Key, new List<string>(pair.Value));
            }
        }

        // Get protein sequences first, then read all annotations for that protein sequence from 
        // the Digest's Sequences map. No need for PtpCheckDigest.
        private void calculateAnnotations(ref ICollection<uint> protSequenceIds, ref string qryPepSeq, 
                out Dictionary<string, List<string>> annotationSet,
                out List<string> proteinSequences) {
            // Builds a map from field name to the distinct values seen across the peptide's
            // proteins. tempSets mirrors each list as a set so that repeats are skipped. For
            // example, proteins A and B both having value X in field F give F → [X].
            annotationSet = new Dictionary<string, List<string>>();
            Dictionary<string, HashSet<string>> tempSets = new Dictionary<string, HashSet<string>>();

            HashSet<string> protSeqSet = new HashSet<string>();
            proteinSequences = new List<string>();
            foreach (uint protSeqId in protSequenceIds) {
                string protSeq = _digest.ProteinSequenceIDsToSeq[protSeqId];
                // Proteins are deduplicated by sequence text, so different ids with identical
                // sequences are processed once.
                if (!protSeqSet.Contains(protSeq)) {
                    protSeqSet.Add(string.Intern(protSeq));
                    proteinSequences.Add(string.Intern(protSeq));

                    foreach (KeyValuePair<string, HashSet<string>> entry in _digest.Sequences[protSeq]) {
                        // entry.Key => annotation value
                        // entry.Value => annotation field names

                        foreach (string value in entry.Value) {
                            HashSet<string> v;
                            List<string> l;
                            // Known field: the value is added only if it is new, and the set and
                            // the list are kept in step.
                            if (tempSets.TryGetValue(value, out v)) {
                                if(!v.Contains(entry.Key)) {
                                    v.Add(string.Intern(entry.Key));
                                    annotationSet[value].Add(string.Intern(entry.Key));
                                }
                            }
                            else {
                                v = new HashSet<string>();
                                l = new List<string>();
                                v.Add((entry.Key));
                                l.Add((entry.Key));
                                tempSets.Add(string.Intern(value), v);
                                annotationSet.Add(string.Intern(value), l);
                            }
                        }
                    }
                }
            }
        }
        // Get protein sequences first, then read all annotations for that protein sequence from 
        // the Digest's Sequences map in order.
        private void calculateAnnotationsInOrder(ref ICollection<uint> protSequenceIds,
                ref string qryPepSeq, out Dictionary<string, List<string>> annotationSet,
                out List<string> proteinSequences, ICollection<string> annotations) {
            // Produces per-field lists whose positions match proteinSequences. For example, with
            // annotations [F,G], protein 1 having F=a and protein 2 having G=b and F=c, the result
            // is F → [a,c] and G → ["",b].
            annotationSet = new Dictionary<string, List<string>>();

            HashSet<string> protSeqSet = new HashSet<string>();
            proteinSequences = new List<string>();

            // Counts the distinct proteins handled so far. This is the position that a field first
            // seen later must be padded up to.
            int poiIndex = 0;

            // Step through all protein sequences found in the digest for the current peptide sequence
            foreach (uint protSeqId in protSequenceIds) {
                string protSeq = _digest.ProteinSequenceIDsToSeq[protSeqId];

                // If no ref annot sequences saved yet
                if (protSeqSet.Add(string.Intern(protSeq))) {
                    // Step through all annotations of that protein sequence, saving values in the right order.
                    HashSet<string> missedFields = new HashSet<string>(annotations);
                    // missedFields starts as the requested names, and each field this protein
                    // supplies is removed from it. What remains gets an empty placeholder below.
                    foreach (KeyValuePair<string, HashSet<string>> entry in _digest.Sequences[protSeq]) {
                        // entry.Key => annotation value
                        // entry.Value => annotation field names

                        foreach (string value in entry.Value) {
                            missedFields.Remove(value);

                            List<string> result = null;
                            if (annotationSet.ContainsKey(value)) {
                                annotationSet[value].Add(string.Intern(entry.Key));
                            }
                            else {
                                result = new List<string>();
                                // A field first met at protein k receives k empty entries before
                                // its value, so its value lands at index k.
                                for (int i = 0; i < poiIndex; i++)
                                    result.Add(string.Intern(""));

                                result.Add(entry.Key);
                                annotationSet.Add(string.Intern(value), result);
                            }
                        }
                    }

                    // save empty fields as well
                    foreach (string a in missedFields) {
                        // Requested fields that this protein lacks get an empty string, which
                        // keeps their list length equal to the number of proteins handled so far.
                        if (annotationSet.ContainsKey(a)) {
                            annotationSet[a].Add(string.Intern(""));
                        }
                        else {
                            List<string> empty = new List<string>();
                            empty.Add(string.Intern(""));
                            annotationSet.Add(string.Intern(a), empty);
                        }
                    }
                    poiIndex++;

                    // The sequence is appended after its annotations, so the two stay at matching
                    // indexes.
                    proteinSequences.Add(string.Intern(protSeq));
                }
            }
        }

        // PROTEINSEQUENCES //
        private List<string> getProteinSequences(ref ICollection<uint> protSequenceIds) {
            List<string> protSeqs = null;
                protSeqs = new List<string>();
                HashSet<uint> ids = new HashSet<uint>();
                // Deduplicates by id rather than by sequence text, and preserves the first-seen
                // order.
                foreach (uint id in protSequenceIds) {
                    if (ids.Add(id)) {
                        protSeqs.Add(_digest.ProteinSequenceIDsToSeq[id]);
                    }
                }
            return protSeqs;
        }
    
        // ---
        
        protected override void onSubscribe() {
            // nothing to do here
        }

        public override void Dispose() {
            // Nothing to do here.
        }

        /// <summary>
        /// Lets a checker built without a writer be given one later, or have its writer swapped
        /// between runs.
        /// </summary>
        public IPtpCheckResult ResultWriter {
            get { return _result; }
            set { _result = value;  }
        }

        // ---
    }

    /// <summary>
    /// Stores values column by column: one list per header entry, with each list holding one value
    /// per peptide row.
    /// </summary>
    public class PtpTable<T> {
        private List<String> _header = new List<string>();
        private List<String> _peptides = new List<string>();
        private List<List<T>> _columns = new List<List<T>>();

        public PtpTable(List<String> header, List<String> peptides, List<List<T>> columns) {
            if (header == null || header.Count == 0) {
                throw new ArgumentException("Header must not be null or empty!", "header");
            }
            if (peptides == null || peptides.Count == 0) {
                throw new ArgumentException("Peptides must not be null or empty!", "peptides");
            }
            if (columns == null || columns.Count == 0) {
                throw new ArgumentException("Columns must not be null or empty!", "columns");
            }
            // Construction enforces a rectangular shape: one column per header and one entry per
            // peptide in every column. The given lists are kept by reference, not copied.
            if (header.Count != columns.Count) {
                throw new ArgumentException("A column is required for each header value!");
            }
            foreach (var column in columns) {
                if (column.Count != peptides.Count)
                    throw new ArgumentException("A column entry (row) is required for each peptide!");
            }

            _header = header;
            _peptides = peptides;
            _columns = columns;
        }

        public PtpTable(List<string> header) {
            if (header == null || header.Count == 0) {
                throw new ArgumentException("Header must not be null or empty!", "header");
            }
            _header = header;
            // Starts with no rows but one empty column per header, so AddRow can append at every
            // index.
            initEmptyColumns();
        }

        private void initEmptyColumns() {
            for(int i=0; i<_header.Count; i++) {
                _columns.Add(new List<T>());
            }
        }

        public List<string> Header {
            get { return _header; }
            set { 
                // A null or empty header is ignored silently. When the count stays the same,
                // existing rows are kept under the new names.
                if(value != null  && value.Count>0) {
                    _header = value;
                    // Columns are rebuilt only when the count differs, and then the old rows
                    // and columns are replaced by new empty ones.
                    if(_header.Count!=_columns.Count) {
                        _peptides = new List<string>();
                        _columns = new List<List<T>>();
                        initEmptyColumns();
                    }
                }
            }
        }

        public void AddRow(string peptide, List<T> rowValues) {
            // Appending to the peptide list and every column together keeps all column lengths
            // equal to the peptide count. Rows should be added only through this method.
            if (rowValues == null || rowValues.Count != this._header.Count()) {
                throw new ArgumentException("Invalid number of items in row!");
            }
            if (peptide == null) {
                throw new ArgumentException("Peptide is null!");
            }
            _peptides.Add(peptide);
            for (int i = 0; i < rowValues.Count; i++) {
                _columns[i].Add(rowValues[i]);
            }
        }

        public List<String> Peptides {
            get { return _peptides; }
        }

        public List<T> GetColumn(string header) {
            // An unknown name gives IndexOf -1, which the index overload turns into null.
            return GetColumn(_header.IndexOf(header));
        }

        public List<T> GetColumn(int headerIndex) {
            // Out-of-range indexes return null instead of throwing. The returned list is the
            // table's own column.
            if (headerIndex < 0 || headerIndex >= _header.Count)
                return null;
            return _columns[headerIndex];
        }

        public List<T> this[int headerIndex] {
            get { return GetColumn(headerIndex); }
        }

        /// <summary>
        /// Name lookup goes through the first matching header, so with duplicate header names the
        /// later ones cannot be reached.
        /// </summary>
        public List<T> this[string header] {
            get { return GetColumn(header); }
        }
    }
}
