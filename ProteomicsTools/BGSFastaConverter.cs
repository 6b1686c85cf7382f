/*
 * Converts each .fasta file in a source directory into a .bgsfasta file in a destination
 * directory. One header-parsing rule is built up front and attached to every input file before it
 * is saved under its own base name. Main runs only when given exactly two arguments, the source
 * and destination directories, and otherwise does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProteomicsTools.Parser.Fasta;
using EnvironmentVariables;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.Parsing;
using TokenizedParsingEditor;

namespace ProteomicsTools
{
    public class BGSFastaConverter
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 2)
            {
                string path = args[0];
                string destination = args[1];

                // Starts from the predefined keywords and adds the extra tag names, among them
                // Database, UniProtId, Protein Existence and Sequence Version, which the header
                // template below uses.
                HashSet<string> supportedTags = new HashSet<string>(KeywordMightyEnumMap.PredefinedKeywords);
                supportedTags.Add("Sequence Version");
                supportedTags.Add("Protein Existence");
                supportedTags.Add("WBGene");
                supportedTags.Add("Locus");
                supportedTags.Add("Status");
                supportedTags.Add("UniProtId");
                supportedTags.Add("Database");

                // In the template, '$' is the delimiter: each $[Name]$ marks a tag, and the
                // literal text between tags, such as "|", " OS=" or " GN=", separates the fields.
                FASTAParsingRule parsingRule =
                    new FASTAParsingRule(ParsingRule.generate(">$[Database]$|$[Accession]$[UniProtId]$|$[Protein Name]$ $[Protein Description]$ OS=$[Organism]$ GN=$[Gene]$ PE=$[Protein Existence]$ SV=$[Sequence Version]$", supportedTags, '$', "UniProt FASTA", false), "Accession");

                // Directory.GetFiles with a pattern searches only the top directory, so subfolders
                // are not converted.
                foreach (string sourcePathname in Directory.GetFiles(path, "*.fasta"))
                {
                    Console.Write(EnvironmentVariables.FileUtil.getFileName(sourcePathname, true) + " Converting... ");

                    ManagedFASTAFile input = ManagedFASTAFile.fromTextFile(sourcePathname);
                    input.ParsingRule = parsingRule;
                    input.Name = FileUtil.getFileName(sourcePathname, false);

                    input.saveAs(Path.Combine(destination, input.Name + ".bgsfasta"));
                    // The carriage return and spaces blank out the "Converting..." text on the
                    // console line before writing "OK" over it.
                    Console.WriteLine("\r                                                                            \r" + EnvironmentVariables.FileUtil.getFileName(sourcePathname, true) + " OK");
                }
            }
        }
    }
}
