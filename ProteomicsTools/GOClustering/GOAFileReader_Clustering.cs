/*
 * Reads a tab-separated GO annotation file and maps each GO ID to the set of protein accessions
 * annotated with it. Lines starting with '!' are header and are skipped, as are lines whose fourth
 * column contains "NOT". FastSplit5 pulls the second and fifth columns by locating the first five
 * tabs rather than splitting the whole line. Only the first kept line is checked against the
 * UniProt accession and GO ID patterns. CheckFirstLineIfColumnsAreOK offers the same check up
 * front, and HowManyLinesBelongToHeader counts the leading '!' lines.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using Statistics.EnrichmentController;

namespace ProteomicsTools.GOClustering
{
    public class GOAFileReader_Clustering
    {

        public static Dictionary<string, HashSet<string>> ReadGOIdAndProteinIdFromFile_UsingReadLines(string filepath
            )
        {

            Dictionary<string, HashSet<string>> myAnnotatedProteins = new Dictionary<string, HashSet<string>>();

            //if some line starts with !, it is a comment and will be ignored

            string[] annotationLineInColumns = new string[14];


            // Counts only lines that pass the header and "NOT" filters, so the format checks below
            // run once, on the first kept line.
            int lineNo = 0; //Used to do some calculations only with the first and not all annotation lines

            // File.ReadLines streams lines lazily, so the whole file is not loaded at once.
            foreach (string line in File.ReadLines(filepath))
            {
                // Splitting with a limit of 5 keeps the rest of the line in the last element;
                // index 3 is the qualifier column, and a line whose qualifier is "NOT" or
                // "NOT|contributes_to" is skipped as a negated annotation.
                if (IsPartOfHeader(line) == false && !line.Split(new char[] { '\t' }, 5)[3].Contains("NOT"))
                {
                    lineNo++;

                    string proteinID;
                    string goID;
                    FastSplit5(line, out proteinID, out goID);


                    
                    // A shifted layout would put something else in column 1; in that case the
                    // first kept line fails here and the whole read stops with an exception.
                    if (lineNo == 1 && !IsUniProtAccessionNo(proteinID))
                    {
                        throw new Exception("This is not a UniProt accession no. . Are columns shifted in the .gaf file?");
                    }

                    if (lineNo == 1 && !IsGOIdentifier(goID))
                    {

                        throw new Exception("This is not a GO ID. Are columns shifted in the .gaf file?");
                    }


                    HashSet<string> assoicatedProteinIDs = null;



                    // The first time a GO ID appears its set is created and stored; later lines
                    // for the same ID add to it, and the HashSet ignores a protein listed twice
                    // for one term.
                    if (!myAnnotatedProteins.TryGetValue(goID, out assoicatedProteinIDs))
                    {
                        assoicatedProteinIDs = new HashSet<string>();
                        myAnnotatedProteins[goID] = assoicatedProteinIDs;
                    }
                    myAnnotatedProteins[goID].Add(proteinID);

                }


            }


            return myAnnotatedProteins;

        }

        
        /// <summary>
        /// Counts consecutive leading lines that begin with '!' and stops at the first line that
        /// does not, including an empty line; returns the total line count if the file is all
        /// header.
        /// </summary>
        internal static int HowManyLinesBelongToHeader( string filepath)
        {
            //if some line starts with !, it is a comment and will be ignored

            string[] annotationLineInColumns = new string[14];

            string line = "";

            int headerLines = 0;


            using (StreamReader streamReader = new StreamReader(filepath))
            {
                while ((line = streamReader.ReadLine()) != null)
                {
                    if (IsPartOfHeader(line) == true)
                    {
                        headerLines++;
                    }
                    else
                    {
                        return headerLines;
                    }

                }


            }

            return headerLines;

        }

        /// <summary>
        /// Checks only the first non-header line: column 1 must be a UniProt accession and column 4
        /// a GO ID; returns without error if there is no such line.
        /// </summary>
        public static void CheckFirstLineIfColumnsAreOK(string filepath)
        {

            //if some line starts with !, it is a comment and will be ignored

            string[] annotationLineInColumns = new string[14];

            string line = "";

            using (StreamReader streamReader = new StreamReader(filepath))
            {
                while ((line = streamReader.ReadLine()) != null)
                {
                    if (IsPartOfHeader(line) == false)
                    {
                        try
                        {
                            annotationLineInColumns = line.Split('\t');
                        }
                        catch (IndexOutOfRangeException)
                        {
                            throw new Exception("Unexpected separator or number of columns. Is it a .gaf file?");
                        }


                        if (!IsUniProtAccessionNo(annotationLineInColumns[1]))
                        {
                            throw new Exception("This is not a UniProt accession no. . Are columns shifted in the .gaf file?");
                        }

                        if (!IsGOIdentifier(annotationLineInColumns[4]))
                        {

                            throw new Exception("This is not a GO ID. Are columns shifted in the .gaf file?");
                        }

                        return; //Finish after checking the first line of non-header part

                    }

                }

                

            }

        }


        /// <summary>
        /// Example: for "UniProtKB\tP12345\tABC\t\tGO:0005515\t..." the tabs sit at 9, 16, 20, 21
        /// and 32, so proteinID is Substring(10, 6) = "P12345" and goID is Substring(22, 10) =
        /// "GO:0005515". The line is expected to contain at least five tabs.
        /// </summary>
        public static void FastSplit5(string line, out string proteinID, out string goID)
        {
           
            int[] startIndexSep = new int[5];

            int i = 0;

            int startIndex = line.IndexOf('\t');
            while (i < 5)
            {
                startIndexSep[i] = startIndex;
                i++;
                startIndex = line.IndexOf('\t', startIndex + 1);
            }

            //DB_Object_Id
            int startIndexTmp = startIndexSep[0] + 1;
            
            //ref proteinID
            int length = startIndexSep[1] - startIndexTmp;

            proteinID = line.Substring(startIndexTmp, length);

            //GO_ID
            startIndexTmp = startIndexSep[3] + 1;
            int endIndex = startIndexSep[4];

            //ref goID
            length = endIndex - startIndexTmp;
            goID = line.Substring(startIndexTmp, length);

        }


        public static bool IsUniProtAccessionNo(string uniProtID)
        {
            var regexItem = new Regex("^[OPQ][0-9][A-Z0-9]{3}[0-9]|[A-NR-Z][0-9]([A-Z][A-Z0-9]{2}[0-9]){1,2}$");


            // The literal string "NaN" is rejected before the pattern is tried.
            return ((uniProtID != "NaN") && (regexItem.IsMatch(uniProtID)));
        }




        /// <summary>
        /// An empty line counts as data, not header; any other line is header only when its first
        /// character is '!'.
        /// </summary>
        public static bool IsPartOfHeader(string line)
        {
            if (line == "")
            {
                return false;
            }
            else
            {
                return (line[0] == '!');
            }
        }

        public static bool IsGOIdentifier(string goID)
        {
            // Anchored to exactly "GO:" plus seven digits: "GO:0010740" passes, while "GO:10740"
            // or " GO:0010740" fails.
            var regexGOId = new Regex(@"^GO:\d{7}$");
            return regexGOId.IsMatch(goID);
        }

    }
}
