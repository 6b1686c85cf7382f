using ProteomicsTools.TransferObjects.GOManager;

namespace ProteomicsTools.TransferObjects.Interfaces
{
    /// <summary>
    /// One annotation of a protein: its text, its GO id (null when the source has none) and, when
    /// resolved against an ontology, its GO term (else null).
    /// </summary>
    public interface IGeneAnnotation
    {
        string Annotation { get; }
        string OntologyID { get; }
        GOTerm getGOTerm();
    }
}
