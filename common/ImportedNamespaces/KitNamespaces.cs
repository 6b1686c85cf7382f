// Namespaces that files of 003 and 005 import without using anything from them; they are
// declared here so that the imports resolve.

namespace ProteomicsTransferObjects
{
}

namespace Digestion.DigestTransferObject
{
}

namespace TransferObjects
{
}
