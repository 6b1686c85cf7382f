/*
 * Holds result counts: distinct peptides, distinct protein sequences, and a count per annotation
 * name. The numbers are set by FilterSummaryCheckResult.Close and read by the summary report.
 */
using System.Collections.Generic;

namespace FragLib.Proteotypicity
{
    public class PtpFilterSummary
    {
        int _uniquePeptides = 0;
        int _uniqueSequences = 0;

        Dictionary<string, int> _uniqueByAnnotation = new Dictionary<string, int>();

        public PtpFilterSummary()
        { }

        /// <summary>
        /// Adding a name that is already present replaces its count instead of adding to it.
        /// </summary>
        public void AddAnnotationValue(string annotation, int count)
        {
            if (_uniqueByAnnotation.ContainsKey(annotation))
            {
                _uniqueByAnnotation[annotation] = count;
            }
            else
            {
                _uniqueByAnnotation.Add(annotation, count);
            }
        }

        public int UniquePeptides
        {
            get { return _uniquePeptides; }
            set { _uniquePeptides = value; }
        }

        public int UniqueSequences
        {
            get { return _uniqueSequences; }
            set { _uniqueSequences = value; }
        }


        /// <summary>
        /// Callers get the live dictionary, so they can read and change entries, but the dictionary
        /// itself cannot be replaced from outside.
        /// </summary>
        public Dictionary<string, int> UniqueByAnnotation
        {
            get { return _uniqueByAnnotation; }
            private set { _uniqueByAnnotation = value; }
        }

    }
}
