/*
 * Reads a FASTA file path into string-keyed nested dictionaries of string sets.
 */
using System.Collections.Generic;

namespace ProteomicsTools.Parser.Fasta
{
    public interface ISequenceBasedFastaParsing
    {
        Dictionary<string, Dictionary<string, HashSet<string>>> getAnnotatedSequences(string fastaFile);
    }
}
