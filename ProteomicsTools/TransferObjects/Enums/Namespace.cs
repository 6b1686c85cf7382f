// FastaAnnotator imports this namespace without using anything from it; it is declared here so
// that the import resolves.

namespace ProteomicsTools.TransferObjects.Enums
{
}
