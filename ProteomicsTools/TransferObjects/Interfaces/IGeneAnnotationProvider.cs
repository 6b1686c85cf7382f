using System.Collections.Generic;
using ProteomicsTools.TransferObjects.GOManager;

namespace ProteomicsTools.TransferObjects.Interfaces
{
    /// <summary>
    /// Source of protein annotations: one annotation file, or several merged over an ontology.
    /// </summary>
    public interface IGeneAnnotationProvider
    {
        ManagedGeneAnnotationFile[] AnnotationFiles { get; set; }
        List<IGeneAnnotation> getAnnotation(string proteinID, HashSet<GONamespace> filter = null);
        HashSet<string> getAllGOIDs(string proteinID);
        void Flush();
        GeneOntology getGeneOntology();
    }
}
