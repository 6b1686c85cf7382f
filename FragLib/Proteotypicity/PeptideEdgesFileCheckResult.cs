/*
 * Writes a tab-separated table with one row per protein sequence of each peptide found in the
 * digest. Every call is also forwarded to an inner FilterSummaryCheckResult, which collects
 * distinct counts. writeSummary uses those counts to produce a text report that lists the filters
 * and columns and compares the filtered counts with optional totals. Calls must come in this
 * order: setTypesForHeader, Open, the Add calls, Close, and only then writeSummary, because the
 * inner summary object exists only after Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FragLib.Proteotypicity
{
    public class PeptideEdgesFileCheckResult : IPtpCheckResult, IDisposable
    {
        private const string DEFAULT_COL_SEPARATOR = "\t";
        private string COL_SEPARATOR = DEFAULT_COL_SEPARATOR;
        /// <summary>
        /// This path is where the table is written, and it is also named in the summary report.
        /// </summary>
        string _fileName;
        List<string> _header;
        List<string> _annotationsInOutput;
        
        bool _keepProteinSequences = false;
        StreamWriter _sw = null;

        /// <summary>
        /// Optional overall counts. When present, each summary line reads as "filtered of total".
        /// </summary>
        PtpFilterSummary _totalCounts;

        FilterSummaryCheckResult _filterSummary;

        bool _sequencePtpFilter;
        List<string> _annotationsFilters;



        #region Constructor

        public PeptideEdgesFileCheckResult(string outFilePath, bool keepSequences, List<string> annotationFilters, bool sequencePtpfilter, PtpFilterSummary totalCounts)
        {
            _sequencePtpFilter = sequencePtpfilter;
            _annotationsFilters = annotationFilters;

            _fileName = outFilePath;
            _keepProteinSequences = keepSequences;
            _totalCounts = totalCounts;
            // The inner collector always keeps protein sequences, so UniqueSequences is counted
            // even when the table has no sequence column.
            _filterSummary = new FilterSummaryCheckResult(true); 
        }
        #endregion Constructor

        public void setTypesForHeader(IEnumerable<string> annotationsToKeep)
        {
            _filterSummary.setTypesForHeader(annotationsToKeep);

            // Fixes the column order of the annotation cells. Each data row follows it so rows
            // line up with the header.
            _annotationsInOutput = new List<string>(annotationsToKeep);

            _header = new List<string>();
            _header.Add("PeptideSequence");
            _header.AddRange(annotationsToKeep);

            if (_keepProteinSequences)
            {
                _header.Add("ProteinSequence");
            }
        }

        public void Open(string linePrefix = "")
        {
            _filterSummary.Open(linePrefix);
            // Creates the file, or overwrites an existing one, and writes the header row
            // immediately.
            _sw = new StreamWriter(_fileName);
            writeHeader();
        }

        public void AddPeptideNotInDigest(string peptide, string linePrefix = "")
        {
            _filterSummary.AddPeptideNotInDigest(peptide, linePrefix);
        }

        public void AddPeptideInDigest(string qryPepSeq, Dictionary<string, List<string>> annotationSet, 
            List<string> protSequences, string linePrefix = "")
        {
            _filterSummary.AddPeptideInDigest(qryPepSeq, annotationSet, protSequences, linePrefix);

            var protSequenceCopy = new List<string>(protSequences);
            printLines(ref qryPepSeq, ref annotationSet, ref _annotationsInOutput, ref protSequenceCopy);
        }

        private void printLines(ref string qryPepSeq, ref Dictionary<string, List<string>> annotationSet, ref List<string> annotations, ref List<string> proteinSequences)
        {
            List<string> headerCopy = new List<string>();
            // One row per protein sequence: a peptide with two protein sequences gives two rows,
            // and a peptide with none gives no row.
            for (int p = 0; p < proteinSequences.Count; p++)
            {
                headerCopy.Clear();

                headerCopy.Add(qryPepSeq); // top left value

                for (int i = 0; i < annotations.Count; i++)
                {
                    List<string> values = null;
                    // Annotations missing from the set add an empty cell, so the row stays aligned
                    // with the header.
                    if (annotationSet.TryGetValue(annotations[i], out values))
                    {
                        // Annotation value lists are indexed in step with the protein sequences,
                        // so each list must hold at least as many entries as there are sequences.
                        headerCopy.Add(values[p]);
                    }
                    else
                    {
                        headerCopy.Add(string.Empty);
                    }
                }
                // Matches the optional ProteinSequence column added to the header.
                if (_keepProteinSequences)
                {
                    headerCopy.Add(proteinSequences[p]);
                }
                writeLine(headerCopy.ToArray());
            }
        }

        private void writeHeader()
        {
            writeLine(_header.ToArray());
        }


        private void writeLine(params string[] values)
        {
            // Cells are joined with tabs as they are, without quoting.
            _sw.WriteLine(string.Join(COL_SEPARATOR, values));
        }

        public void writeSummary(string summaryFilePath)
        {
            StreamWriter summaryWriter = null;
            try
            {
                summaryWriter = new System.IO.StreamWriter(summaryFilePath);

                summaryWriter.Write("Proteotypicity Count Details - ");
                // The report begins with a timestamp and the path of the table it describes.
                summaryWriter.WriteLine(DateTime.Now);
                summaryWriter.WriteLine("This file accompanies ");
                summaryWriter.Write("\t");
                summaryWriter.WriteLine(_fileName);

                summaryWriter.WriteLine("\nSelected PTP filters (each peptide is unique to these annotations):");
                foreach (string annotation in _annotationsFilters)
                {
                    summaryWriter.Write("\t- ");
                    summaryWriter.WriteLine(annotation);
                }
                // The sequence filter is listed alongside the annotation filters as "Protein
                // Sequence".
                if (_sequencePtpFilter)
                {
                    summaryWriter.Write("\t- ");
                    summaryWriter.WriteLine("Protein Sequence");
                }

                summaryWriter.WriteLine("\nSelected Columns:");
                foreach (string column in _header)
                {
                    summaryWriter.Write("\t- ");
                    summaryWriter.WriteLine(column);
                }

                summaryWriter.WriteLine("\nNumbers of unique values for the shown annotations after the selected PTP filters were applied (only includes information from peptides of proteins that were found in the digest):");

                summaryWriter.Write("\t- Peptide Sequence: ");
                // Reads the inner summary, which is built by Close.
                summaryWriter.Write(_filterSummary.FilterSummary.UniquePeptides);
                if (_totalCounts != null)
                {
                    summaryWriter.Write(" of ");
                    summaryWriter.Write(_totalCounts.UniquePeptides);
                }
                summaryWriter.WriteLine();

                summaryWriter.Write("\t- Protein Sequence: ");
                summaryWriter.Write(_filterSummary.FilterSummary.UniqueSequences);
                if (_totalCounts != null)
                {
                    summaryWriter.Write(" of ");
                    summaryWriter.Write(_totalCounts.UniqueSequences);
                }
                summaryWriter.WriteLine();


                foreach (var annotationInfo in _filterSummary.FilterSummary.UniqueByAnnotation)
                {
                    summaryWriter.Write("\t- ");
                    summaryWriter.Write(annotationInfo.Key);
                    summaryWriter.Write(": ");
                    summaryWriter.Write(annotationInfo.Value);
                    if (_totalCounts != null)
                    {
                        summaryWriter.Write(" of ");
                        // The totals are looked up by the same annotation key, so they must
                        // contain every annotation that was counted.
                        summaryWriter.Write(_totalCounts.UniqueByAnnotation[annotationInfo.Key]);
                    }
                    summaryWriter.WriteLine();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The report file is closed whether or not writing succeeded.
                if (summaryWriter != null)
                    summaryWriter.Close();
            }
          
        }

        public void Close()
        {
            // The counts are finalized before the table file is closed. _sw is still null if Open
            // was never called.
            _filterSummary.Close();
            if (_sw != null)
                _sw.Close();
        }

        public void Dispose()
        {
            // Dispose only closes. Calling it after Close rebuilds the summary from the same sets
            // and closes the writer again.
            Close();
        }
    }
}
