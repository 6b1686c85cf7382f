// Namespaces of the statistics library that files import without using a type from them
// (RunBasedLineChartPanel.cs: Statistics.Plots; GOAFileReader_Clustering.cs:
// Statistics.EnrichmentController).
namespace Statistics.Plots
{
}

namespace Statistics.EnrichmentController
{
}
