/*
 * Reads sequence lines from a text file into a set, then times one call that collects unique
 * modification IDs from all of them with CustomModifiedSequenceParser.
 */
using ProteomicsTools.Parser.CustomModificationParsing;
using System;
using System.Collections.Generic;
using System.IO;

namespace ProteomicsTools.TestClasses
{
    public class TestProteomicsTools
    {
        [STAThread]
        static void Main(string[] args)
        {
            run();
        }
        public static void run()
        {
            // Reads from a fixed absolute path.
            StreamReader sr = new StreamReader(@"D:\modifications.txt");
            CustomModifiedSequenceParser parser = new CustomModifiedSequenceParser(false);
            // The first line is read here and then overwritten by the loop's first ReadLine, so it
            // never enters the set.
            string s = sr.ReadLine();
            // The HashSet drops repeated lines, so the reported count is of distinct sequences.
            HashSet<string> sequences = new HashSet<string>();
            while ((s = sr.ReadLine()) != null)
            {
                sequences.Add(s);
            }
            sr.Close();

            // Timing starts after the file is read, so it measures only the parsing call.
            DateTime start = DateTime.Now;
            List<ParsingError> unrecoverableErrors = null;
            parser.GetAllUniqueModificationIDs(sequences, out unrecoverableErrors);
            Console.WriteLine(sequences.Count + " sequences processed in " + DateTime.Now.Subtract(start).TotalMilliseconds + "ms");
        }
    }
}
