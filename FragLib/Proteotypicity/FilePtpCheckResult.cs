using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using FragLib.Digest;

namespace FragLib.Proteotypicity {
    /// <summary>
    /// Writes one tab-separated line per checked peptide to a file, plus an optional separate
    /// summary file. Open must be called before any Add call, because the writer is created only
    /// there; Close and Dispose may be called any number of times.
    /// </summary>
    public class FilePtpCheckResult : IPtpCheckResult, IDisposable {
        private const string IN_FIELD_SEPARATOR = ";";
        public const string DEFAULT_COLUMN_SEPARATOR = "\t";
        /// <summary>
        /// Name of the protein sequence column, used both on its own and wrapped as
        /// "Count(PROTEIN_SEQUENCEs)".
        /// </summary>
        private const string ANNOTATION_SEQ = "PROTEIN_SEQUENCEs";
        /// <summary>
        /// Separator for output columns (default=TAB)
        /// </summary>
        private string COL_SEPARATOR = DEFAULT_COLUMN_SEPARATOR;
        /// <summary>
        /// Should the output line hold all protein sequences? (default=FALSE)
        /// </summary>
        public bool includeProteinSequencesInOutput { get; set; }
        /// <summary>
        /// Current headers to write per row.
        /// </summary>
        private List<string> _headerTypes = null;
        /// <summary>
        /// Writer (File access) for output file
        /// </summary>
        private StreamWriter _writer = null;
        /// <summary>
        /// Lockobject for file access
        /// </summary>
        private object FILE_WRITE_LOCK = new object();
        /// <summary>
        /// File path of output file
        /// </summary>
        private string _filePath = null;

        private DigestOptions _digestOptions;
        private List<string> _fastaFilePaths;
        private string _inputPeptideListFilePath;
        private bool _isRestrictedToInputPeptides;
        private SequenceDigest _digest;
        private TimeSpan _duration;

        private string _peptideColumn;

        /// <summary>
        /// Initializes the file output to the given file path (optionally including protein
        /// sequences of the argument peptides).
        /// </summary>
        /// <param name="outfilePath">File path to output file (will be created and overwritten
        /// with <c>Open(string)</c> or <c>Open()</c>).</param>
        /// <param name="includeProteinSequencesInOutput">Defines whether or not protein sequences
        /// will (<c>true</c>) or will not (<c>false</c>) be included in the output file.</param>
        public FilePtpCheckResult(string outfilePath, bool includeProteinSequencesInOutput, 
                List<string> fastaFilePaths, string inputPeptideListFilePath, 
                bool isRestrictedToInputPeptides, SequenceDigest digest, TimeSpan duration, string peptideColumnName) {
            // The digest and the inputs are only stored here; they are read back when writeSummary
            // is called.
            this._fastaFilePaths = fastaFilePaths;
            this._inputPeptideListFilePath = inputPeptideListFilePath;
            this._peptideColumn = peptideColumnName;

            this._isRestrictedToInputPeptides = isRestrictedToInputPeptides;
            this._digest = digest;
            this._duration = duration;

            // setFile runs Close first, but no writer exists yet at this point, so that call does
            // nothing here.
            setFile(outfilePath, includeProteinSequencesInOutput);
        }

        /// <summary>
        /// The duration is usually known only after the check finishes, so it can be set again
        /// before writeSummary is called.
        /// </summary>
        public void setDuration(TimeSpan duration)
        {
            this._duration = duration;
        }
        
        

        /// <summary>
        /// This function will close the inner file (if open) and set it to the new file path.
        /// The new file will be opened with
        /// <see cref="FilePtpCheckResult.Open(string)"/> method calls.
        /// 
        /// If <paramref name="outfilePath"/> is <c>null</c>, an <see cref="ArgumentNullException"/>
        /// is thrown.
        /// </summary>
        /// <param name="outfilePath">New file where output of test result wil be written to.
        /// (Must be valid!)</param>
        public void setFile(string outfilePath, bool includeProteinSequencesInOutput) {
            // Close runs before the null check, so a null path still closes the current file
            // before the exception is thrown.
            Close();

            if (outfilePath == null) {
                throw new ArgumentNullException("outfilePath");
            }

            this._filePath = outfilePath;
            this.includeProteinSequencesInOutput = includeProteinSequencesInOutput;
        }

        /// <summary>
        /// Digest options used in this calculation
        /// </summary>
        /// <param name="options"></param>
        public void setDigestOptions(DigestOptions options) {
            this._digestOptions = options;
        }

        /// <summary>
        /// Output line about a peptide that was not found in the digest.
        /// </summary>
        /// <param name="peptide"></param>
        /// <param name="linePrefix"></param>
        public void AddPeptideNotInDigest(string peptide, string linePrefix) {
            List<string> cols = new List<string>();
            // The first column uses the line prefix when there is one (for example the whole input
            // line), and the peptide only otherwise.
            cols.Add((string.IsNullOrWhiteSpace(linePrefix) ? peptide : linePrefix));
            cols.Add((false).ToString());

            // The column count must match writeHeader exactly. Without types there are four
            // columns: peptide, false, "0", "". With two types and sequences included there are
            // nine: peptide, false, 0, 0, 0, "", "", "", then descriptions and FASTA files.
            if (_headerTypes == null) {
                cols.Add("0");
                cols.Add("");
            } else {
                foreach (string t in _headerTypes)
                    cols.Add("0");
                // This "0" is the protein sequence count. It sits between the per-type counts and
                // the per-type value columns.
                cols.Add("0");
                foreach (string t in _headerTypes)
                    cols.Add("");
                if (includeProteinSequencesInOutput)
                    cols.Add("");
            }

            // These are the empty ProteinDescription(s) and FASTA(s) columns.
            cols.Add("");
            cols.Add("");

            writeLine(cols.ToArray());
        }

        /// <summary>
        /// Write information for a peptide found in the digest.
        /// </summary>
        /// <param name="qryPepSeq">Searched peptide sequence</param>
        /// <param name="annotationSet">Annotations for searched peptide</param>
        /// <param name="protSequences">Found protein sequences for peptide</param>
        /// <param name="linePrefix">Optinal prefix for log-output</param>
        public void AddPeptideInDigest(string qryPepSeq, Dictionary<string, List<string>> annotationSet,
            List<string> protSequences, string linePrefix) {
                bool useCustomLinePrefix = !string.IsNullOrWhiteSpace(linePrefix);
                
                // This collects the FASTA files of all protein sequences hit by the peptide. It is
                // used as a column and also restricts the description lookup below.
                HashSet<string> protSeqFastaSet = new HashSet<string>();

                // Get all FASTA files these protein sequences came from
                foreach (string protSeq in protSequences) {
                    List<string> fastaFiles = _digest.getFastaFileForProteinSequence(protSeq);
                    foreach (string x in fastaFiles) {
                        // The test checks the sequence, not the file name, against the set. In
                        // practice every file is added, and the HashSet itself removes duplicates.
                        if(!protSeqFastaSet.Contains(protSeq))
                            protSeqFastaSet.Add(x);
                    }
                }

                // Build each individual column
                List<string> newColValues = new List<string>();
                List<string> proteinDescriptions = new List<string>();

                if (useCustomLinePrefix)
                    newColValues.Add(linePrefix);
                else
                    newColValues.Add(qryPepSeq);
                newColValues.Add((true).ToString());

                // Without annotation types the layout is count plus joined sequences, and the
                // includeProteinSequencesInOutput flag is not checked.
                if (_headerTypes == null) {
                    newColValues.Add(protSequences.Count.ToString());
                    newColValues.Add(string.Join(IN_FIELD_SEPARATOR, protSequences.ToArray()));
                } else {
                    // The count columns follow the order of _headerTypes. A type missing for this
                    // peptide counts as 0, so the row stays aligned with the header.
                    foreach (string head in _headerTypes) {
                        if (annotationSet.ContainsKey(head)) {
                            newColValues.Add(annotationSet[head].Count.ToString());
                        }
                        else {
                            newColValues.Add("0");
                        }
                    }
                    newColValues.Add(protSequences.Count.ToString());
                    // The value columns follow the same header order. A missing type gives an
                    // empty cell instead of a skipped one.
                    foreach (string head in _headerTypes) {
                        if (annotationSet.ContainsKey(head)) {
                            newColValues.Add(string.Join(";", annotationSet[head].ToArray()));
                            
                            // Special handling for FASTA_IDs
                            if (head.Equals("FASTA_ID")) {
                                foreach (string fastaID in annotationSet[head]) {
                                    List<string> descriptions = _digest.getProteinDescription(fastaID, protSeqFastaSet);
                                    if (descriptions != null && descriptions.Count > 0) {
                                        foreach (string desc in descriptions)
                                            if(!proteinDescriptions.Contains(desc))
                                                proteinDescriptions.Add(desc);
                                    }
                                }
                            }
                        }
                        else {
                            newColValues.Add("");
                        }
                    }
                    if (includeProteinSequencesInOutput) {
                        newColValues.Add(string.Join(IN_FIELD_SEPARATOR, protSequences.ToArray()));
                    }
                }

                // Both columns are always written, even when empty, so that every row has as many
                // columns as the header.
                newColValues.Add(string.Join(IN_FIELD_SEPARATOR, proteinDescriptions));
                newColValues.Add(string.Join(IN_FIELD_SEPARATOR, protSeqFastaSet));

            writeLine(newColValues.ToArray());
        }

        /// <summary>
        /// Write a single result line to output file.
        /// </summary>
        /// <param name="cols">Values to be written in the seperate columns.</param>
        private void writeLine(params string[] cols) {
            // Lock access to file
            lock (FILE_WRITE_LOCK) {
                // The lock keeps lines from interleaving when several threads write at once.
                // _writer must already be set by Open.
                _writer.WriteLine(string.Join(COL_SEPARATOR, cols));
            }
        }

        /// <summary>
        /// Write results file headline (according to input options).
        /// </summary>
        /// <param name="linePrefix">Optional prefix, if filtered by input file.</param>
        private void writeHeader(string linePrefix) {
            List<string> header = new List<string>();
            // When the input file has a header, its first line takes the place of the first
            // column's title.
            if (!string.IsNullOrWhiteSpace(linePrefix))
                header.Add(linePrefix);
            else
                header.Add("PeptideSequence");
            header.Add("FoundInDigest");

            if (_headerTypes != null) {
                foreach (string t in _headerTypes)
                    header.Add("Count(" + t + ")");
                header.Add("Count(" + ANNOTATION_SEQ + ")");
                header.AddRange(_headerTypes);
                if (includeProteinSequencesInOutput)
                    header.Add(ANNOTATION_SEQ);
            } else {
                header.Add("Count(" + ANNOTATION_SEQ + ")");
                header.Add(ANNOTATION_SEQ);
            }

            header.Add("ProteinDescription(s)");
            header.Add("FASTA(s)");

            writeLine(header.ToArray());
        }

        /// <summary>
        /// Set the values of the annotations that were searched for.
        /// </summary>
        /// <param name="types">collection of annotation names</param>
        public void setTypesForHeader(IEnumerable<string> types) {
            // This must be called before Open, because writeHeader and every row read
            // _headerTypes. Null means the layout without annotation types.
            _headerTypes = types.ToList();
        }

        /// <summary>
        /// Create / overwrite output file. Then open it for writing.
        /// </summary>
        /// <param name="linePrefix"></param>
        public void Open(string linePrefix = "") {
            // Create target folder if missing
            if (Path.GetDirectoryName(_filePath).Length > 0 && !Directory.Exists(Path.GetDirectoryName(_filePath))) {
                // The containing folder is created first, because StreamWriter fails when the
                // directory does not exist.
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            }
            
            // Lock to file
            lock (FILE_WRITE_LOCK) {
                // StreamWriter creates the file or overwrites an existing one. A second Open
                // without a Close replaces _writer and leaves the old one open.
                _writer = new StreamWriter(_filePath);
            }
            // The header line is always the first line of the file.
            writeHeader(linePrefix);
        }

        /// <summary>
        /// Close writer and allow other write access to file.
        /// </summary>
        public void Close() {
            lock (FILE_WRITE_LOCK) {
                if (_writer != null) {
                    // _writer is not cleared, so a later Add call after Close fails on the closed
                    // writer.
                    _writer.Close();
                }
            }
        }

        public void Dispose() {
            Close();
        }


        /// <summary>
        /// Writes a nice summary file, listing all parameters used
        /// </summary>
        /// <param name="summaryFilePath"></param>
        public void writeSummary(string summaryFilePath) {
            StreamWriter writer = null;
            try {
                writer = new StreamWriter(summaryFilePath);

                writer.Write("Proteotypicity Check - ");
                // Uses the local time when the summary is written, not the time of the check.
                writer.WriteLine(DateTime.Now);
                writer.WriteLine("\nInput:");
                writer.WriteLine(" FastaFile(s):");
                foreach (string fasta in _fastaFilePaths) {
                    writer.Write("  - ");
                    writer.WriteLine(fasta);
                }

                writer.WriteLine(" Peptide list file:");
                if (_inputPeptideListFilePath != null) {
                    writer.Write("  - ");
                    writer.WriteLine(_inputPeptideListFilePath);
                    // _peptideColumn is only meaningful when an input file was used, so it is
                    // printed only in that case.
                    writer.WriteLine("  - Peptides extracted from column `{0}`", _peptideColumn);
                }
                else
                    writer.WriteLine("  - No file given.");

                writer.WriteLine(" Digest:");
                if (_digest != null && _digest.Options != null) {
                    writer.Write("  - Protease: ");
                    // Only the first enzyme is listed. An empty enzyme collection makes First
                    // throw.
                    writer.WriteLine(_digest.Options.Enzymes.First());

                    writer.Write("  - Digest type: ");
                    writer.WriteLine((_digest.Options.IncludeSemiCleavedPeptides ? "Semi" : "Full"));

                    writer.Write("  - Min peptide length: ");
                    writer.WriteLine(_digest.Options.MinPeptideLength.ToString());

                    writer.Write("  - Max peptide length: ");
                    writer.WriteLine(_digest.Options.MaxPeptideLength.ToString());

                    writer.Write("  - Max number of missed cleavage sites: ");
                    writer.WriteLine(_digest.Options.MaxMissedCleavageSites.ToString());

                    writer.Write("  - Keep only peptides from input-relevant proteins: ");
                    writer.WriteLine(_isRestrictedToInputPeptides.ToString());
                }
                else {
                    writer.WriteLine("  - No information about digest options found!");
                }

                // The hh format shows hours from 0 to 23 and drops whole days, so a duration of 25
                // hours prints as 01:00:00.
                writer.WriteLine("\nDuration: {0:hh\\:mm\\:ss}", _duration);

                writer.WriteLine("\nResults:");
                if (_digest != null) {
                    writer.Write(" Number of protein sequences digested: ");
                    writer.WriteLine(_digest.Sequences.Count);
                    writer.Write(" Number of distinct peptides after digest: ");
                    // This counts distinct peptide keys, not peptide occurrences.
                    writer.WriteLine(_digest.PepSeqToProtSeqIds.Count);
                }
                else {
                    writer.WriteLine("  - No successful digest found!");
                }
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                if (writer != null) {
                    // Runs on both success and failure, so the summary file is not left open.
                    writer.Close();
                }
            }
        }
    }
}
