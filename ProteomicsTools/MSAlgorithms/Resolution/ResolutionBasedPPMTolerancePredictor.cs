/*
 * Learns an m/z-dependent tolerance from the resolution measured in real scans. Each scan goes
 * through ResolutionCalculator, and the best 100 resolution entries per scan are pooled into
 * trainingSet. train then keeps the best 5000, fits a resolution regression in log10 space, and
 * builds a tolerance curve of half the predicted peak width, sampled at training m/z values. Scans
 * must be added and train called before getMZTolerance, getPPMTolerance, getToleranceRegression or
 * Export are used, since these read the fitted regressions. getResolutionAt works directly from
 * the training set instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGSStatistics.Stats;
using System.Threading.Tasks;
using EnvironmentVariables;
using System.IO;

namespace ProteomicsTools.MSAlgorithms.Resolution
{
    public class ResolutionBasedPPMTolerancePredictor : EnvironmentVariables.IEmpiricalTolerancePredictor
    {
        private BGSStatistics.Stats.ARegression resolutionRegression;

        private BGSStatistics.Stats.IRegression toleranceRegression;

        private List<ResolutionCalculator.ResolutionEntry> trainingSet = new List<ResolutionCalculator.ResolutionEntry>();


        /// <summary>
        /// The constructor replaces this calculator with one built from the caller's ppm value.
        /// </summary>
        private ResolutionCalculator resolutionCalculator = new ResolutionCalculator(80);


        public ResolutionBasedPPMTolerancePredictor(float ppmTolerance = 80)
        {

            resolutionCalculator = new ResolutionCalculator(ppmTolerance);
        }

        /// <summary>
        /// True as soon as any entries exist, whether or not train has run.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return trainingSet.Count > 0;
            }
        }

        public int TrainingCount
        {
            get
            {
                return trainingSet.Count;
            }
        }

        /// <summary>
        /// Trimming comes first, so both regressions are fitted on the same 5000 or fewer entries.
        /// The tolerance curve then needs the resolution regression fitted just before it. factor
        /// scales every tolerance; for example, 2.0 doubles it.
        /// </summary>
        public void train(double factor = 1.0)
        {
            trainingSet = resolutionCalculator.takeBestN(trainingSet, 5000);
            resolutionRegression = resolutionCalculator.getResolutionEstimator(trainingSet);
            toleranceRegression = buildToleranceRegression(factor);
        }

        /// <summary>
        /// Writes one tab-separated line per entry under a header, and nothing at all for an empty
        /// set. The PPMTolerance column uses the fitted resolution regression, so train must have
        /// run first.
        /// </summary>
        public void Export(string dest)
        {
            if (trainingSet != null && trainingSet.Count > 0)
            {
                StreamWriter stream = new StreamWriter(dest);
                stream.WriteLine("M/Z\tIntensity\tfwhm\tLogMZ\tLogResolution\tResolution\tPPMTolerance");

                foreach (ResolutionCalculator.ResolutionEntry entry in trainingSet)
                {
                    stream.WriteLine(entry.mz + "\t" + entry.intensity + "\t" + entry.fwhm + "\t" + entry.LogMZ + "\t" + entry.LogResolution + "\t" + entry.Resolution+"\t"+getPPMTolerance(entry.mz));
                }

                stream.Close();

            }
        }

        /// <summary>
        /// Returns NaN when there is no training data or when the estimate throws.
        /// </summary>
        public float getResolutionAt(float mz)
        {

            try
            {
                if (trainingSet.Count > 0)
                {

                    return (float)resolutionCalculator.EstimateResolution(trainingSet, mz);
                }
            }
            catch
            {
            }
            return float.NaN;
        }

        public void addScans(IEnumerable<float[,]> scans)
        {
            // More than 500 scans are shuffled and cut to the first 500, so at most 500 scans are
            // analysed per call.
            if (scans.Count() > 500) // do sampling.
            {

                List<float[,]> shuffeled = scans.ToList();
                shuffeled.Shuffle();
                scans = shuffeled.Take(500);
            }

            List<ScanTrainingTask> trainingTasks = scans.Select(scan => new ScanTrainingTask(scan, resolutionCalculator)).ToList();

            // Each task fills its own list in parallel. The lists are merged into trainingSet one
            // by one afterwards, so the shared list is only written from this thread.
            Parallel.ForEach(trainingTasks, ScanTrainingTask.Run);
            foreach (var task in trainingTasks)
            {
                trainingSet.AddRange(task.TrainingSet);
            }
        }

        public void addScans(IEnumerable<double[,]> scans)
        {
            if (scans.Count() > 500) // do sampling.
            {

                List<double[,]> shuffeled = scans.ToList();
                shuffeled.Shuffle();
                scans = shuffeled.Take(500);
            }

            List<ScanTrainingTask> trainingTasks = scans.Select(scan => new ScanTrainingTask(scan, resolutionCalculator)).ToList();

            Parallel.ForEach(trainingTasks, ScanTrainingTask.Run);
            foreach (var task in trainingTasks)
            {
                trainingSet.AddRange(task.TrainingSet);
            }
        }

        public List<ResolutionCalculator.ResolutionEntry> getTrainingSet()
        {
            return trainingSet;
        }

        public void addScan(float[,] scan)
        {
            ScanTrainingTask task = new ScanTrainingTask(scan, resolutionCalculator);
            task.doRun();
            trainingSet.AddRange(task.TrainingSet);
        }

        public void addScan(double[,] scan)
        {
            ScanTrainingTask task = new ScanTrainingTask(scan, resolutionCalculator);
            task.doRun();
            trainingSet.AddRange(task.TrainingSet);
        }

        public IRegression getToleranceRegression()
        {
            return toleranceRegression;
        }

        public BGSStatistics.Stats.IRegression buildToleranceRegression(double factor = 1)
        {
            try
            {
                // With more than 1000 entries, the curve is sampled at 100 sorted m/z values
                // spaced step apart. For example, 5000 entries give step 50 and points at
                // positions 0, 50, ..., 4950.
                if (trainingSet.Count > 1000)
                {
                    const int numSteps = 100;
                    double[] allMZs = trainingSet.Select(x => x.mz).ToArray();
                    Array.Sort(allMZs);

                    int nSteps = Math.Min(allMZs.Length, numSteps);
                    int step = allMZs.Length / nSteps;

                    double[] xPoints = new double[nSteps];
                    double[] yPoints = new double[nSteps];

                    for (int i = 0; i < xPoints.Length; i++)
                    {
                        int index = Math.Min(allMZs.Length, i * step);

                        xPoints[i] = allMZs[index];
                        yPoints[i] = getMZTolerance(xPoints[i]) * factor;
                    }

                    BGSStatistics.Stats.IRegression regression = new DirectInterpolationRegression(xPoints, yPoints);
                    return regression;
                }
                else if (trainingSet.Count > 0)
                {
                    double[] allMZs = new double[trainingSet.Count];
                    double[] mzTolerance = new double[trainingSet.Count];
                    int i = 0;
                    foreach (var entry in trainingSet)
                    {
                        allMZs[i] = entry.mz;
                        mzTolerance[i] = getMZTolerance(entry.mz) * factor;
                        i++;
                    }

                    BGSStatistics.Stats.IRegression regression = new DirectInterpolationRegression(allMZs, mzTolerance);
                    return regression;
                }
            }
            catch
            {
            }
            // Reached with an empty set or when any step throws, so callers can get null.
            return null;
        }


        public double getPPMTolerance(double mz)
        {
            return getMZTolerance(mz) / mz * 1e6;
        }

        /// <summary>
        /// Resolution is predicted in log10 space, and the tolerance is half of mz / resolution. At
        /// m/z 500 and resolution 50000 that gives 0.005, which getPPMTolerance turns into 0.005 /
        /// 500 × 1e6 = 10 ppm.
        /// </summary>
        public double getMZTolerance(double mz)
        {
            double resolution = Math.Pow(10, resolutionRegression.predict(Math.Log10(mz)));
            return mz / resolution * 0.5;
        }

        /// <summary>
        /// Holds one scan, either float or double, and the shared calculator. doRun fills
        /// TrainingSet with at most 100 best entries from whichever scan is set. TrainingSet stays
        /// null until doRun has run.
        /// </summary>
        private class ScanTrainingTask
        {
            private List<ResolutionCalculator.ResolutionEntry> trainingSet;
            private ResolutionCalculator resolutionCalculator;
            private float[,] scanF = null;
            private double[,] scanD = null;

            public ScanTrainingTask(float[,] scan, ResolutionCalculator resolutionCalculator)
            {
                this.scanF = scan;
                this.resolutionCalculator = resolutionCalculator;
            }

            public ScanTrainingTask(double[,] scan, ResolutionCalculator resolutionCalculator)
            {
                this.scanD = scan;
                this.resolutionCalculator = resolutionCalculator;
            }


            public static void Run(ScanTrainingTask task)
            {
                task.doRun();
            }

            public void doRun()
            {
                if (scanF != null)
                {
                    trainingSet = resolutionCalculator.takeBestN(resolutionCalculator.getResolutionTrainingSet(scanF), 100);
                }
                else if (scanD != null)
                {
                    trainingSet = resolutionCalculator.takeBestN(resolutionCalculator.getResolutionTrainingSet(scanD), 100);
                }

            }

            public List<ResolutionCalculator.ResolutionEntry> TrainingSet
            {
                get
                {
                    return trainingSet;
                }
            }


        }

    }
}
