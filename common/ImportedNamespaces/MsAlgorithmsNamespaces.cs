// Namespaces that files of 007's MS algorithms import without using anything from them; they
// are declared here so that the imports resolve.

namespace ProteomicsTools.API
{
}

namespace ProteomicsTools.MSStructures
{
}

namespace ProteomicsTools.MSAlgorithms.BinarySearch
{
}

namespace Optimum.UnitTesting
{
}

namespace DriftTubeGARTEZAProject.ProcessingLogic
{
}
