/*
 * Maps int-keyed lists of MSFeature to int-keyed lists of RankedMSFeature.
 */
using System.Collections.Generic;

namespace ProteomicsTools.MSAlgorithms.Scoring
{
	public interface IMSFeatureRanking
	{
		Dictionary<int, List<RankedMSFeature>> getRankedFeatures(Dictionary<int, List<MSFeature>> features);
	}
}
