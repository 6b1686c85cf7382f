namespace ProteomicsTools.TransferObjects.Defines
{
    // Imported by OntologyBasedAnnotation; it holds no type of its own.
}
