/*
 * Learns how m/z tolerance varies with m/z from the spacing of neighbouring points in scans. For
 * centroided data, each scan yields, per 10-unit m/z bin, the smallest gap in ppm between adjacent
 * points. These values are merged into a running minimum over all scans. Training drops outlier
 * bins, fits a Theil-Sen line of ppm against m/z, and turns its predictions into absolute
 * tolerances held in an interpolation regression, which getMZTolerance builds on first use if
 * needed. UniversalTolerancePredictor routes scans to a centroid or a profile predictor by a flag,
 * counts each kind, and picks which regression to prefer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BGSStatistics.Stats;

namespace ProteomicsTools
{
    namespace MSAlgorithms.Resolution
    {

        /// Class predicts the measurement tolerance for m/z values in a centroided mass spec.
        /// This is done by analyzing the differences between the measured Da values and caches the 
        /// results for future use.
        /// 

        public class CentroidedPMMTolerancePredictor : IEmpiricalTolerancePredictor
        {

            /// <summary>
            /// Running minimum ppm gap per bin, where bin i covers m/z values that round to i * 10;
            /// 0 marks a bin with no data. The 3000 bins stop just below m/z 29995, and higher
            /// values are dropped.
            /// </summary>
            private Double[] minPPMDeltaPer10Th = new Double[3000];
            private Object mergelock = new Object();

            private IRegression mzToleranceRegression;
            private Boolean hasData;
            private Int32 trainingData;

            /// <summary>
            /// Bins whose minimum is 10 or more times globalMin are left out of the quartiles and
            /// of the export.
            /// </summary>
            private static readonly double MAXMINFACTOR = 10;
            /// <summary>
            /// Smallest value that improved any bin so far; it stays at double.MaxValue until a
            /// positive gap is merged.
            /// </summary>
            private Double globalMin = double.MaxValue;
            /// <summary>
            /// Holds one scan and its own bin array, so scans can be measured in parallel without
            /// shared state; addResults merges each array afterwards.
            /// </summary>
            private class CentroidTolerenceProcessTask
            {
                private readonly Single[,] scan;
                public readonly Double[] minPPMDeltaPer10Th = new Double[3000];

                public CentroidTolerenceProcessTask(Single[,] scan)
                {
                    this.scan = scan;
                }

                public void doProcess()
                {
                    /*
                     * Doesn't need to be exact, we just need an average 
                     */
                    for (var i = 1; i < scan.GetLength(1); i++)
                    {
                        var mz = scan[0, i];
                        // For example, m/z 500.00 after 499.99 gives 0.01 * 1E6 / 500 = 20 ppm,
                        // filed under bin Math.Round(50.0) = 50.
                        var ppmDiff = Math.Abs(scan[0, i] - scan[0, i - 1])*1E6 / mz;

                        var regressionKey = (Int32)(Math.Round(mz / 10f, 0));
                        if (regressionKey >= 0 && regressionKey < minPPMDeltaPer10Th.Length)
                        {
                            // A bin holding 0 counts as empty, so a zero gap from two equal m/z
                            // values is stored but is replaced by the next gap in that bin.
                            if (minPPMDeltaPer10Th[regressionKey].Equals(0) || ppmDiff < minPPMDeltaPer10Th[regressionKey])
                            {
                                minPPMDeltaPer10Th[regressionKey] = ppmDiff;
                            }
                        }
                    }
                }

                public static void Process(CentroidTolerenceProcessTask task)
                {
                    task.doProcess();
                }
            }

            /// <summary>
            /// Measures the scan on the calling thread and merges it straight into the shared bins.
            /// </summary>
            public void addScan(Single[,] scan)
            {
                hasData = true;
                /*
                 * Doesn't need to be exact, we just need an average 
                 */

                var processTask = new CentroidTolerenceProcessTask(scan);
                processTask.doProcess();

                addResults(processTask.minPPMDeltaPer10Th);
                trainingData++;
            }

            public Boolean HasData
            {
                get { return hasData; }
            }

            public Int32 TrainingCount
            {
                get { return trainingData; }
            }
            /// <summary>
            /// Only positive values are merged, so one scan's empty bins never overwrite data. The
            /// lock keeps concurrent merges from interleaving on the shared array and globalMin.
            /// </summary>
            private void addResults(Double[] scanResults)
            {
                /*
                 * Doesn't need to be exact, we just need an average 
                 */
                lock (mergelock)
                {
                    for (var i = 0; i < scanResults.Length; i++)
                    {
                        if (scanResults[i] > 0)
                        {
                            if (minPPMDeltaPer10Th[i].Equals(0) || scanResults[i] < minPPMDeltaPer10Th[i])
                            {
                                minPPMDeltaPer10Th[i] = scanResults[i];
                                globalMin = Math.Min(globalMin, scanResults[i]);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// All tasks are built first, so scans is enumerated once. The tasks are measured in
            /// parallel and then merged one at a time.
            /// </summary>
            public void addScans(IEnumerable<Single[,]> scans)
            {
                hasData = true;
                var processTasks = scans.Select(x => new CentroidTolerenceProcessTask(x)).ToList();

                Parallel.ForEach(processTasks, CentroidTolerenceProcessTask.Process);

                foreach (var task in processTasks)
                    addResults(task.minPPMDeltaPer10Th);
                trainingData += processTasks.Count;
            }

            /// <summary>
            /// Writes one tab-separated row per bin that passes the globalMin cutoff: the bin's
            /// m/z, its minimum ppm gap and the predicted ppm tolerance. Computing that prediction
            /// trains the model if needed; nothing is written when no scans were added.
            /// </summary>
            public void Export(String dest)
            {
                if (hasData)
                {
                    var writer = new StreamWriter(dest);
                    writer.WriteLine("M/Z\tTrainingValue\tPPMTolerance");
                    for (var i = 1; i < minPPMDeltaPer10Th.Length; i++)
                    {
                        if (minPPMDeltaPer10Th[i] > 0 && minPPMDeltaPer10Th[i] < globalMin * MAXMINFACTOR)
                        {
                            var mz = (Double)i * 10;
                            writer.WriteLine(mz + "\t" + minPPMDeltaPer10Th[i] + "\t" + getPPMTolerance(mz));
                        }
                    }
                    writer.Close();
                }
            }


            public IRegression getToleranceRegression()
            {
                return mzToleranceRegression;
            }

            /// <summary>
            /// factor scales every resulting tolerance; for example, 2 doubles them.
            /// </summary>
            private void buildToleranceRegression(double factor = 1)
            {
                var trainingList = new List<Double>();
                for (var i = 0; i < minPPMDeltaPer10Th.Length; i++)
                {
                    if (minPPMDeltaPer10Th[i] > 0 && minPPMDeltaPer10Th[i] < globalMin * MAXMINFACTOR)
                    {
                        trainingList.Add(minPPMDeltaPer10Th[i]);
                    }
                }

                // Sets Tukey fences from the bins under the globalMin cutoff. With Q1 = 10 and Q3
                // = 14 ppm, IQR is 4, giving fences of 4 and 20; the fit below then uses every
                // positive bin inside them.
                var Q1 = Stats.quantile(trainingList, .25);
                var Q3 = Stats.quantile(trainingList, .75);
                var IQR = Q3 - Q1;
                var UpperBound = Q3 + (1.5 * IQR);
                var LowerBound = Q1 - (1.5 * IQR);


                /*
                 * First we to figure out the intial estimate of the m/z tolerance
                 * to do so we assign build a linear regression based on the observed data
                 * and then make estimates at the midpoint of the 10 Da interval
                 */
                var x = new List<Double>();
                var y = new List<Double>();
                for (var i = 0; i < minPPMDeltaPer10Th.Length; i++)
                {
                    if (minPPMDeltaPer10Th[i] > 0 && Stats.between(minPPMDeltaPer10Th[i], LowerBound, UpperBound))
                    {
                        // Bin i is centred on m/z i * 10 because keys come from rounding m/z / 10.
                        var midpoint = (Double)i * 10;
                        var mzTolerance = minPPMDeltaPer10Th[i];
                        x.Add(midpoint);
                        y.Add(mzTolerance);
                    }
                }

                // Theil-Sen takes the median of pairwise slopes, so the line is less affected by
                // outliers that remain in the data.
                var regression = new TheilSenRegression(x.ToArray(), y.ToArray());


                /*
                 * Not with the initial linear regression built make predictions at each point (in ppm)
                 * Note: the prediction is only accurate as a slope, the actual y-value doesn't mean anything
                 */
                y.Clear();
                foreach (var mz in x)
                {
                    var slope = regression.predict(mz);
                    // Each predicted ppm value becomes an absolute tolerance: 20 ppm at m/z 500
                    // gives 500 * 20 / 1E6 = 0.01, or 0.02 with factor 2.
                    y.Add(slope * mz / 1E6 * factor);
                }

                // This regression is assigned only at the end, so a failure earlier in training
                // leaves any earlier regression unchanged.
                mzToleranceRegression = new DirectInterpolationRegression(x.ToArray(), y.ToArray());
            }

            public Double getMZTolerance(Double mz)
            {
                // Trains on demand with factor 1 if no regression exists yet.
                if (mzToleranceRegression == null)
                    train();

                return mzToleranceRegression.predict(mz);
            }

            public Double getPPMTolerance(Double mz)
            {
                // Converts back to ppm; for example, a tolerance of 0.01 at m/z 500 gives 20 ppm.
                return getMZTolerance(mz) * 1E6 / mz;
            }

            public void train(double factor = 1)
            {
                buildToleranceRegression(factor);
            }
        }

        #region ProfileTolerancePredictors
        /// <summary>
        /// Keeps centroided and profile scans in separate predictors and tracks how many of each
        /// were added, to choose between them later.
        /// </summary>
        public class UniversalTolerancePredictor
        {
            private CentroidedPMMTolerancePredictor centroidPredictor = new CentroidedPMMTolerancePredictor();
            private ResolutionBasedPPMTolerancePredictor profilePredictor = new ResolutionBasedPPMTolerancePredictor(80f);
            private Int32 profileScansCount, centroidScansCount;


            public void addScans(IEnumerable<Single[,]> scans, Boolean centroid)
            {
                if (centroid)
                {
                    centroidPredictor.addScans(scans);
                    // Count() enumerates scans a second time, after the predictor has already
                    // consumed it.
                    centroidScansCount += scans.Count();
                }
                else
                {
                    profilePredictor.addScans(scans);
                    profileScansCount += scans.Count();
                }
            }

            public void addScan(Single[,] scan, Boolean centroid)
            {
                if (centroid)
                {
                    centroidPredictor.addScan(scan);
                    centroidScansCount++;
                }
                else
                {
                    profilePredictor.addScan(scan);
                    profileScansCount++;
                }
            }

            public IEmpiricalTolerancePredictor getTolerancePredictor(Boolean centroid)
            {
                return centroid ? (IEmpiricalTolerancePredictor)centroidPredictor : profilePredictor;
            }

            /// <summary>
            /// Each predictor trains separately, and an exception from one is swallowed so the
            /// other still trains.
            /// </summary>
            public void Train(double factor = 1)
            {
                try
                {
                    centroidPredictor.train(factor);
                }
                catch
                {
                }

                try
                {
                    profilePredictor.train(factor);
                }
                catch
                {
                }
            }

            public IRegression getToleranceRegression(bool centroid)
            {
                if (centroid)
                    return centroidPredictor.getToleranceRegression();
                else
                    return profilePredictor.getToleranceRegression();
            }

            public IRegression getPreferredToleranceRegression()
            {
                // The centroid regression is chosen only when strictly more centroid scans were
                // added; a tie goes to profile.
                return centroidScansCount > profileScansCount ? centroidPredictor.getToleranceRegression() : getToleranceRegression(false);
            }

            public Boolean HasCentroidData
            {
                get { return centroidScansCount > 0; }
            }

            public Boolean HasProfileData
            {
                get { return profileScansCount > 0; }
            }

            public ResolutionBasedPPMTolerancePredictor ProfilePredictor
            {
                get { return profilePredictor; }
            }

            public CentroidedPMMTolerancePredictor CentroidPredictor
            {
                get { return centroidPredictor; }
            }

        }

        #endregion
    }
}
