using System.Collections.Generic;

namespace ProteomicsTools.TransferObjects.Interfaces
{
    /// <summary>
    /// A protein of a sequence database: its sequence, FASTA header, position in the database and
    /// the metadata parsed from its header.
    /// </summary>
    public interface IProtein : IInferenceGroupingObject
    {
        string Sequence { get; }

        string FastaDescription { get; }

        int Index { get; set; }

        bool IsDecoy { get; }

        bool IsIRT { get; set; }

        Dictionary<string, string> Meta { get; set; }

        IProtein copy();
    }
}
