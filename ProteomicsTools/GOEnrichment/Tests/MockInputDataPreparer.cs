/*
 * Reads small text and GAF files into the shapes the enrichment code uses: a set of background
 * accessions, candidate sets keyed by comparison name, and one managed annotation file per GAF
 * path.
 */
using ProteomicsTools.TransferObjects;
using System;
using System.Collections.Generic;
using System.IO;

namespace ProteomicsTools.GOEnrichment.Tests
{
    public class MockInputDataPreparer
    {
        #region CTOR
        public MockInputDataPreparer()
        {

        }
        #endregion

        public HashSet<String> CreateInputData_BackgroundProteins(String filepath)
        {
            HashSet<String> result = new HashSet<string>();

            using (
                StreamReader file = new StreamReader(filepath))
            {
                string s = "";
                while ((s = file.ReadLine()) != null)
                {
                    // Each trimmed line may hold several accessions separated by ';', and all of
                    // them go into one set; an empty line adds an empty string.
                    foreach (String accession in s.Trim().Split(';'))
                    {
                        result.Add(accession);
                    }
                }
            }
            return result;
        }

        public Dictionary<string, HashSet<string>> CreateInputData_CandidateProteinsFromSeveralComparisons(String filepath)
        {
            Dictionary<string, HashSet<string>> result = new Dictionary<string, HashSet<string>>();

            using (
                StreamReader file = new StreamReader(filepath))
            {
                string s = "";
                while ((s = file.ReadLine()) != null)
                {
                    // Expects "comparisonName,acc1;acc2;..." on each line; a line without a comma
                    // throws IndexOutOfRangeException at index 1, and text after a second comma is
                    // ignored.
                    string[] lineSplitted = s.Trim().Split(',');
                    string comparisonName = lineSplitted[0];
                    string[] accessions = lineSplitted[1].Split(';');

                    HashSet<string> candidateIDs;
                    // Repeated comparison names reuse the same set, so their accessions are merged
                    // with duplicates removed.
                    if (!result.TryGetValue(comparisonName, out candidateIDs)){
                        candidateIDs = new HashSet<string>();
                        result[comparisonName] = candidateIDs;
                    }

                    foreach (String accession in accessions)
                    {
                        candidateIDs.Add(accession);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The result keeps the order of the input paths, one annotation file per path.
        /// </summary>
        public ManagedGeneAnnotationFile[] GetManagedGeneAnnotationFileFromGAFfiles(string[] goaFilePaths)
        {
            int count = goaFilePaths.Length;
            ManagedGeneAnnotationFile[] annotationArray = new ManagedGeneAnnotationFile[count];
            for (int i = 0; i < count; i++)
            {
                ManagedGeneAnnotationFile managedFile = ManagedGeneAnnotationFile.CreateFromGAF(goaFilePaths[i]);
                annotationArray[i] = managedFile;
            }

            return annotationArray;
        }
    }
}
