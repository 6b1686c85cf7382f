using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGSMSEnums;
using EnvironmentVariables;
using MassRecalibrationLibrary;
using PropertiesManagerNS;
using ProteomicsTools.MSAlgorithms;
using ProteomicsTools.MSAlgorithms.XICConstruction;
using ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy;
using ProteomicsTools.SpeclibCaching;
using ProteomicsTools.ToleranceStrategies;
using ProteomicsTools.TransferObjects.BasicObjects;
using Xunit;

namespace Tests
{
    public class MsAlgorithmsTests
    {
        private const double PROTON = 1.007276;
        private const double NEUTRON = 1.0033548;

        /// <summary>
        /// A profile scan [2,n] (row 0 m/z, row 1 intensity) of Gaussian peaks at the given
        /// resolving power, sampled 20 points per FWHM over the given m/z range.
        /// </summary>
        private static float[,] profileScan(double from, double to, double resolution, params double[] mzIntensityPairs)
        {
            double step = from / resolution / 20;
            int n = (int)((to - from) / step);
            float[,] scan = new float[2, n];
            for (int i = 0; i < n; i++)
            {
                double mz = from + i * step;
                double y = 0;
                for (int p = 0; p < mzIntensityPairs.Length; p += 2)
                {
                    double sigma = mzIntensityPairs[p] / resolution / 2.3548;
                    double d = (mz - mzIntensityPairs[p]) / sigma;
                    y += mzIntensityPairs[p + 1] * Math.Exp(-0.5 * d * d);
                }
                scan[0, i] = (float)mz;
                scan[1, i] = (float)y;
            }
            return scan;
        }

        private static double[,] toDouble(float[,] scan)
        {
            double[,] d = new double[2, scan.GetLength(1)];
            for (int i = 0; i < scan.GetLength(1); i++)
            {
                d[0, i] = scan[0, i];
                d[1, i] = scan[1, i];
            }
            return d;
        }

        /// <summary>
        /// A centroided scan [2,n] of the given (m/z, intensity) pairs, sorted by m/z.
        /// </summary>
        private static float[,] centroidScan(params double[] mzIntensityPairs)
        {
            var pairs = new List<Tuple<double, double>>();
            for (int p = 0; p < mzIntensityPairs.Length; p += 2)
            {
                pairs.Add(Tuple.Create(mzIntensityPairs[p], mzIntensityPairs[p + 1]));
            }
            pairs = pairs.OrderBy(x => x.Item1).ToList();
            float[,] scan = new float[2, pairs.Count];
            for (int i = 0; i < pairs.Count; i++)
            {
                scan[0, i] = (float)pairs[i].Item1;
                scan[1, i] = (float)pairs[i].Item2;
            }
            return scan;
        }

        /// <summary>
        /// An isotope envelope as MSPeaks: the monoisotope at mz and charge, the heavier isotopes
        /// with the given relative intensities.
        /// </summary>
        private static List<MSPeak> envelope(double mz, int charge, float intensity, params double[] relative)
        {
            var peaks = new List<MSPeak>();
            for (int i = 0; i < relative.Length; i++)
            {
                float m = (float)(mz + i * NEUTRON / charge);
                peaks.Add(new MSPeak(m - 0.005f, m + 0.005f, (float)(intensity * relative[i]), 0, m));
            }
            return peaks;
        }

        private static IProperty property(object owner, string name)
        {
            PropertiesCollection collection = new PropertiesCollection(SoftwareVersionType.ALL, "", "", true);
            PropertiesCollection.parse(owner, collection);
            return collection.First(p => p.getName() == name);
        }

        // Job 2: the width of a Gaussian at half height is 2.3548 sigma, in double and float traces.
        [Fact]
        public void FWHMOfAGaussianTraceIsItsHalfHeightWidth()
        {
            double sigma = 0.2;
            int n = 81;
            double[,] trace = new double[2, n];
            for (int i = 0; i < n; i++)
            {
                trace[0, i] = 10 + i * 0.05;
                trace[1, i] = 1000 * Math.Exp(-0.5 * Math.Pow((trace[0, i] - 12) / sigma, 2));
            }
            double left, right;
            double width = FWHMCalculator.calculateFWHM(trace, 40, out left, out right);
            Assert.Equal(2.3548 * sigma, width, 2);
            Assert.Equal(12 - 1.1774 * sigma, left, 2);

            float[,] f = new float[2, n];
            for (int i = 0; i < n; i++)
            {
                f[0, i] = (float)trace[0, i];
                f[1, i] = (float)trace[1, i];
            }
            Assert.Equal(4.29 * sigma, FWHMCalculator.calculateFWHM(f, 40, out left, out right, 0.1), 1);
        }

        // Job 11: a feature seen in scans 0, 1, 2 and 4 is one trace with its apex in the most
        // intense scan; one seen in scans 0 and 3 only is no trace.
        [Fact]
        public void FeatureTrackingJoinsScansAndBridgesOneMissedScan()
        {
            RTFeatureGrouping grouping = new RTFeatureGrouping(10);
            float[] tracked = { 100, 400, 200, 0, 50 };
            for (int scan = 0; scan < tracked.Length; scan++)
            {
                var features = new List<MSFeature>();
                if (tracked[scan] > 0)
                {
                    features.Add(new MSFeature(envelope(800.4, 2, tracked[scan], 1, 0.8), 2));
                }
                if (scan == 0 || scan == 3)
                {
                    features.Add(new MSFeature(envelope(600.3, 1, 300, 1, 0.4), 1));
                }
                grouping.AddScan(features, scan * 0.1);
            }

            List<RTFeature> found = grouping.getDetectedFeatures();
            Assert.Single(found);
            Assert.Equal(4, found[0].FeatureLength);
            Assert.Equal(2, found[0].Charge);
            Assert.Equal(800.4, found[0].MZ, 3);
        }

        // Job 11: an MS3DFeature closes when the signal rises again after its valley and keeps
        // its apex; the isotopes' intensities correlate across scans.
        [Fact]
        public void MS3DFeatureStopsAtASecondElutionPeak()
        {
            MS3DFeature feature = new MS3DFeature();
            float[] elution = { 100, 500, 200, 600 };
            bool[] added = new bool[elution.Length];
            for (int scan = 0; scan < elution.Length; scan++)
            {
                added[scan] = feature.TryAddMSFeature(new MSFeature(envelope(500.25, 2, elution[scan], 1, 0.6), 2), scan * 0.1, scan + 1);
            }

            Assert.Equal(new[] { true, true, true, false }, added);
            Assert.Equal(800f, feature.Intensity);
            Assert.Equal(0.1f, feature.ApexRT, 3);
            Assert.True(feature.Close(5));
            Assert.True(feature.hasGoodCorrelation());
            Assert.Equal(3, feature.Features.Count);
        }

        // Job 16: a large ion set is extracted from every scan into one trace per ion, sorted by
        // m/z, with the calibration's tolerance; a lone point in the window is taken as it is.
        [Fact]
        public void LargeIonSetXICsHoldOneTracePerIon()
        {
            float[][,] scans = new float[3][,];
            for (int s = 0; s < 3; s++)
            {
                float k = s + 1;
                scans[s] = centroidScan(499.0, 10, 499.995, 100 * k, 500.0, 200 * k, 500.006, 400 * k, 500.1, 5, 699.998, 50 * k, 701, 10);
            }
            AMassRecalibration cal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.TOF, VendorType.ABSciex);
            var builder = new SimpleLargeIonSetXICBuilder(scans, new float[] { 1f, 1.1f, 1.2f }, true);

            BasicXIC[] xics = builder.extract(new float[] { 700f, 500f }, 0, 2, cal, new MaxIntensityStrategy());
            Assert.Equal(new float[] { 1f, 1.1f, 1.2f }, Enumerable.Range(0, 3).Select(i => xics[0].getRawTrace()[0, i]));
            Assert.Equal(new float[] { 400, 800, 1200 }, Enumerable.Range(0, 3).Select(i => xics[0].getRawTrace()[1, i]));
            Assert.Equal(new float[] { 50, 100, 150 }, Enumerable.Range(0, 3).Select(i => xics[1].getRawTrace()[1, i]));

            // Outside the 30 ppm window nothing is found, and noise imputation stays below 1.01.
            xics = builder.extract(new float[] { 600f }, 0, 2, cal, new MaxIntensityStrategy());
            Assert.All(Enumerable.Range(0, 3), i => Assert.InRange(xics[0].getRawTrace()[1, i], 0.001f, 1.01f));
        }

        // Job 17: each peak-selection strategy picks its own point in the same window.
        [Fact]
        public void PeakSelectionStrategiesPickTheirPoint()
        {
            // Within 500 +/- 0.015: the most intense point off centre, the nearest point on a
            // flank, the nearest local maximum just above 500.
            float[][,] scans = { centroidScan(499.0, 10, 499.988, 300, 499.994, 120, 500.001, 150, 500.005, 200, 500.009, 50, 500.1, 5) };
            AMassRecalibration cal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.TOF, VendorType.ABSciex);
            var builder = new SimpleLargeIonSetXICBuilder(scans, new float[] { 1f }, true);
            Func<SelectionStrategy, double> pick = st => builder.extract(new float[] { 500f }, 0, 0, cal, st)[0].getRawTrace()[1, 0];

            Assert.Equal(300, pick(new MaxIntensityStrategy()));
            Assert.Equal(150, pick(new NearestMZStrategy()));
            Assert.Equal(200, pick(new NearestPeakStrategy()));
            Assert.Equal(420, pick(new SumIntensitiesStrategy()));
            Assert.Equal(210, pick(new WeightedAverageStrategy()));
            Assert.Equal(145.7, pick(new InterpolationStrategy()), 1);

            // Full integration: the area of a profile Gaussian from about its 25% points, more than
            // the area between them and less than the whole.
            scans = new float[][,] { profileScan(499.9, 500.1, 20000, 500.0, 1000) };
            builder = new SimpleLargeIonSetXICBuilder(scans, new float[] { 1f }, true);
            double whole = 1000 * 500.0 / 20000 / 2.3548 * Math.Sqrt(2 * Math.PI);
            Assert.InRange(pick(new FullIntegrationStrategy()), 0.904 * whole, 0.95 * whole);
        }

        // Job 20: the calibration search of the main calibration raises the Dynamic factor to 2;
        // each analyzer has its own settings, and an analyzer without settings takes the Orbitrap's.
        [Fact]
        public void ToleranceParametersChooseTheAnalyzersSettings()
        {
            ToleranceParameters parameters = new ToleranceParameters();
            AMassRecalibration ms1 = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.ThermoOrbitrap, VendorType.ABSciex);
            AMassRecalibration ms2 = null;
            parameters.doSetCalibrationTolerance(MassAnalyzerType.ThermoOrbitrap, MassAnalyzerType.TOF, ref ms1, ref ms2, true);
            Assert.Equal(0.02, ms1.getTolerance(1000), 9);
            Assert.Null(ms2);

            DetectorToleranceSettings tof = (DetectorToleranceSettings)((ObjectProperty)property(parameters, "TOF")).get();
            ChoiceProperty main = (ChoiceProperty)property(tof, "Main Search");
            main.set(main.getChoices().First(c => c is StaticTolerance));
            ((DoubleProperty)property(main.get(), " MS2 Tolerance (Th)")).set(0.25);

            ms1 = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.TOF, VendorType.ABSciex);
            ms2 = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.TOF, VendorType.ABSciex);
            parameters.doSetMainTolerance(MassAnalyzerType.Any, MassAnalyzerType.TOF, ref ms1, ref ms2);
            Assert.Equal(0.03, ms1.getTolerance(1000), 9);
            Assert.Equal(0.25, ms2.getTolerance(1000), 9);
            Assert.Equal(1000.0, ms2.getRecalibratedMass(1000.0));
        }

        private class Run : ARunStoreOwner
        {
            public override long getID()
            {
                return ID;
            }
        }

        private class Fragment : AFragmentIon
        {
            public float mz;
        }

        private class PeptideItem : APeptideFragmentStorageItem
        {
            public CachedPeptidePrecursor precursor;
            public override bool Invalid { get; set; }

            public override void clearStorageItem()
            {
                precursor = null;
            }

            public override CachedPeptidePrecursor getCachedPrecursor()
            {
                return precursor;
            }

            public override void addPSMs(CachedPeptidePrecursor cachedPrecursor)
            {
                precursor = cachedPrecursor;
            }

            public override long getID()
            {
                return ID;
            }
        }

        /// <summary>
        /// A PSM as its fragment count followed by each fragment's m/z.
        /// </summary>
        private class Format : IPSMFormat
        {
            public string dir;

            public string getStoragePath(ARunStoreOwner r)
            {
                return dir;
            }

            public byte[] writeAPSMToByteArray(APSM psm)
            {
                var bytes = new List<byte>(BitConverter.GetBytes(psm.ObservedFragments.Count));
                foreach (Fragment f in psm.ObservedFragments)
                {
                    bytes.AddRange(BitConverter.GetBytes(f.mz));
                }
                return bytes.ToArray();
            }

            public APSM readAPSMFromByteArray(MemoryStream stream)
            {
                byte[] b = new byte[4];
                stream.Read(b, 0, 4);
                var fragments = new List<AFragmentIon>();
                for (int n = BitConverter.ToInt32(b, 0); n > 0; n--)
                {
                    stream.Read(b, 0, 4);
                    fragments.Add(new Fragment { mz = BitConverter.ToSingle(b, 0) });
                }
                return new BasicPSM(fragments);
            }
        }

        private class Store : PeptidePrecursorGroupStore
        {
            private readonly Format format;

            public Store(Run r, Format format) : base(r)
            {
                this.format = format;
            }

            public override IPSMFormat getPSMFormat()
            {
                return format;
            }
        }

        private static CachedPeptidePrecursor precursorTree(params float[][] psmsOfGroups)
        {
            var tree = new CachedPeptidePrecursor();
            foreach (float[] group in psmsOfGroups)
            {
                var g = new CachedPrecursor();
                foreach (float mz in group)
                {
                    g.addPSM(new List<AFragmentIon> { new Fragment { mz = mz }, new Fragment { mz = mz + 100 } });
                }
                tree.addPrecursor(g);
            }
            return tree;
        }

        // Job 21: precursor trees go to the run's store file and come back group by group, PSM by
        // PSM; an invalid item is not loaded, and releasing the run deletes the file.
        [Fact]
        public void PrecursorStoreWritesItemsToTheRunsFileAndReadsThemBack()
        {
            Format format = new Format { dir = Path.Combine(Path.GetTempPath(), "MsStore" + Guid.NewGuid().ToString("N")) };
            Run run = new Run();
            Store store = new Store(run, format);
            PeptidePrecursorGroupStore.stores[run.ID] = store;
            PeptideItem a = new PeptideItem { precursor = precursorTree(new float[] { 200, 300 }, new float[] { 400 }) };
            PeptideItem b = new PeptideItem { precursor = precursorTree(new float[] { 250 }) };

            Assert.True(store.store(a));
            Assert.True(store.store(b));
            Assert.Null(a.precursor);
            string file = store.getFileName();
            Assert.True(File.Exists(file));

            Assert.True(store.get(a));
            var fragments = a.precursor.getFragmentIonsForAllPSMsInAllPrecursors();
            Assert.Equal(new[] { 2, 1 }, fragments.Select(g => g.Count));
            Assert.Equal(new[] { 300f, 400f }, fragments[0][1].Cast<Fragment>().Select(f => f.mz));
            Assert.Equal(400f, ((Fragment)fragments[1][0][0]).mz);

            b.Invalid = true;
            Assert.True(store.get(b));
            Assert.Null(b.precursor);
            Assert.False(store.get(new PeptideItem()));

            PeptidePrecursorGroupStore.releaseInstance(run);
            Assert.False(File.Exists(file));
            Assert.False(PeptidePrecursorGroupStore.stores.ContainsKey(run.ID));
            Directory.Delete(format.dir, true);
        }
    }
}
