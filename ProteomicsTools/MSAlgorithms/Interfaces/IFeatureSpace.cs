/*
 * Contract for a queryable set of features. PollRelevantFeatures takes an RT pair and an m/z range
 * and returns features. Other members expose MS1 and MS2 tolerance predictors, all features, a
 * lookup matrix and a scan index map typed as object.
 */
using ProteomicsTools.MSAlgorithms.FeatureDetectionAlgorithms;
using ProteomicsTools.MSAlgorithms.Resolution;
using CustomDataStructures;
using System.Collections.Generic;

namespace ProteomicsTools.MSAlgorithms.Interfaces
{
    public interface IFeatureSpace
    {
        List<IFeature> PollRelevantFeatures(double currentRT, double nextRT, double startMz, double endMz);
        UniversalTolerancePredictor getMS1TolerancePredictor();
        UniversalTolerancePredictor getMS2TolerancePredictor();

        List<IFeature> getAllFeatures();

        PrecursorWindowLookupMatrix getLookupMatrix();

        object getOriginalScanIndexMap();

        int Count { get; }
    }
}
