using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGSMSEnums;
using EnvironmentVariables;
using FragLib.Fragments;
using FragLib.TransferObjects;
using MassRecalibrationLibrary;
using PropertiesManagerNS;
using ProteomicsTools;
using ProteomicsTools.Molecule;
using ProteomicsTools.MSAlgorithms;
using ProteomicsTools.MSAlgorithms.Resolution;
using ProteomicsTools.MSAlgorithms.Scoring;
using ProteomicsTools.MSAlgorithms.XICConstruction;
using ProteomicsTools.MSAlgorithms.XICConstruction.MassShiftCalculator;
using ProteomicsTools.MSAlgorithms.XICPeakDetection;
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
        /// A profile scan [2,n] (row 0 m/z, row 1 intensity) of Gaussian peaks, each as wide as
        /// its m/z over the resolving power at it, sampled 20 points per width within 8 sigma of
        /// each peak; the scan has no points between peaks that far apart.
        /// </summary>
        private static float[,] profileScan(Func<double, double> resolution, params double[] mzIntensityPairs)
        {
            var points = new SortedDictionary<double, double>();
            for (int p = 0; p < mzIntensityPairs.Length; p += 2)
            {
                double fwhm = mzIntensityPairs[p] / resolution(mzIntensityPairs[p]);
                double step = fwhm / 20;
                for (double mz = Math.Round((mzIntensityPairs[p] - 3.4 * fwhm) / step) * step; mz < mzIntensityPairs[p] + 3.4 * fwhm; mz += step)
                {
                    double y = 0;
                    for (int q = 0; q < mzIntensityPairs.Length; q += 2)
                    {
                        double d = (mz - mzIntensityPairs[q]) / (mzIntensityPairs[q] / resolution(mzIntensityPairs[q]) / 2.3548);
                        y += mzIntensityPairs[q + 1] * Math.Exp(-0.5 * d * d);
                    }
                    points[Math.Round(mz, 6)] = y;
                }
            }
            float[,] scan = new float[2, points.Count];
            int i = 0;
            foreach (var kvp in points)
            {
                scan[0, i] = (float)kvp.Key;
                scan[1, i++] = (float)kvp.Value;
            }
            return scan;
        }

        private static float[,] profileScan(double resolution, params double[] mzIntensityPairs)
        {
            return profileScan(mz => resolution, mzIntensityPairs);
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

        /// <summary>
        /// An envelope whose isotope intensities are the ones predicted for its mass.
        /// </summary>
        private static List<MSPeak> predictedEnvelope(double mz, int charge, float intensity, int length)
        {
            double[] relative = FeatureDetectionUtil.getRelativeIntensities((mz - PROTON) * charge).Take(length).ToArray();
            return envelope(mz, charge, intensity / (float)relative.Max(), relative);
        }

        /// <summary>
        /// Orbitrap-like resolving power: 60000 at m/z 200, falling with the square root of m/z.
        /// </summary>
        private static double orbitrap(double mz)
        {
            return 60000 * Math.Sqrt(200 / mz);
        }

        /// <summary>
        /// (m/z, intensity) pairs of an envelope with the intensities predicted for its mass.
        /// </summary>
        private static double[] envelopePairs(double mz, int charge, double intensity, int length)
        {
            return predictedEnvelope(mz, charge, (float)intensity, length).SelectMany(p => new double[] { p.ApexMZ, p.Intensity }).ToArray();
        }

        private static IProperty property(object owner, string name)
        {
            PropertiesCollection collection = new PropertiesCollection(SoftwareVersionType.ALL, "", "", true);
            PropertiesCollection.parse(owner, collection);
            return collection.First(p => p.getName() == name);
        }

        // The width of a Gaussian at half height is 2.3548 sigma, in double and float traces.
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

        // A feature seen in scans 0, 1, 2 and 4 is one trace with its apex in the most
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

        // An MS3DFeature closes when the signal rises again after its valley and keeps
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

        // A large ion set is extracted from every scan into one trace per ion, sorted by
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

        // Each peak-selection strategy picks its own point in the same window.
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
            scans = new float[][,] { profileScan(20000, 500.0, 1000) };
            builder = new SimpleLargeIonSetXICBuilder(scans, new float[] { 1f }, true);
            double whole = 1000 * 500.0 / 20000 / 2.3548 * Math.Sqrt(2 * Math.PI);
            Assert.InRange(pick(new FullIntegrationStrategy()), 0.904 * whole, 0.95 * whole);
        }

        // Profile peaks are picked at their apex, in float and double scans and within an
        // m/z window; centroids are taken point by point above the cutoff.
        [Fact]
        public void ProfilePeaksArePickedAtTheirApex()
        {
            float[,] scan = profileScan(30000, 500.25, 1000, 750.40, 400, 900.1, 1.5);
            List<MSPeak> peaks = new FloatMSPeakDetector(20).detect(scan);
            Assert.Equal(new[] { 500.25, 750.40 }, peaks.Select(p => Math.Round(p.ApexMZ, 3)));
            Assert.InRange(peaks[0].Intensity, 990, 1000);
            Assert.True(peaks[0].StartMz < 500.245 && peaks[0].EndMz > 500.255);

            peaks = new DoubleMSPeakDetector(20).detect(toDouble(scan), 600, 800);
            Assert.Equal(750.40, Assert.Single(peaks).ApexMZ, 3);

            // The weighted centroid sums the intensities of the whole peak.
            MSPeak summed = new SimpleFloatMSPeakDetector(20).detect(scan, 400, 600).Single();
            Assert.Equal(500.25, summed.ApexMZ, 3);
            Assert.True(summed.Intensity > 10000);

            float[,] centroids = centroidScan(400.1, 50, 500.2, 1, 600.3, 80);
            Assert.Equal(new[] { 400.1f, 600.3f }, new FloatCentroidedMSPeakDetector(2).detect(centroids).Select(p => p.ApexMZ));
            Assert.Equal(new[] { 600.3 }, new DoubleCentroidedMSPeakDetector(2).detect(toDouble(centroids), 450.0, 700.0).Select(p => Math.Round(p.ApexMZ, 1)));
        }

        // The resolving power at an m/z is read from the fitted widths of the scan's peaks.
        [Fact]
        public void ResolutionIsEstimatedFromPeakWidths()
        {
            float[,] scan = profileScan(orbitrap, 300.1, 1000, 400.2, 800, 550.3, 900, 700.4, 600, 850.5, 700, 1000.6, 500, 1200.7, 300);
            double resolution = new ResolutionCalculator().EstimateResolution(scan, 250f);
            Assert.InRange(resolution, orbitrap(250) * 0.97, orbitrap(250) * 1.03);
            Assert.Equal(0, resolution % 100);
        }

        // Jobs 4-6: the universal predictor learns a profile tolerance of half a peak width and a
        // centroid tolerance from the smallest gap between centroids; the kind with more scans is
        // preferred.
        [Fact]
        public void UniversalTolerancePredictorLearnsProfileAndCentroidTolerances()
        {
            var centroidPairs = new List<double>();
            for (double mz = 300; mz < 1200; mz += 10)
            {
                centroidPairs.AddRange(new[] { mz + 1, 100, mz + 1 + mz * 8e-6, 100, mz + 5, 100 });
            }
            float[,] centroids = centroidScan(centroidPairs.ToArray());
            float[,] profile = profileScan(orbitrap, 300.1, 1000, 400.2, 800, 550.3, 900, 700.4, 600, 850.5, 700, 1000.6, 500, 1200.7, 300);

            UniversalTolerancePredictor predictor = new UniversalTolerancePredictor();
            predictor.addScan(profile, false);
            predictor.addScans(new[] { centroids, centroids }, true);
            predictor.Train();

            Assert.Equal(2, predictor.CentroidPredictor.TrainingCount);
            Assert.InRange(predictor.getTolerancePredictor(true).getPPMTolerance(600), 7.5, 8.5);
            Assert.Equal(600 * 8e-6, predictor.getPreferredToleranceRegression().predict(600), 4);
            double halfWidthPPM = 1e6 / orbitrap(600) / 2;
            Assert.InRange(predictor.getTolerancePredictor(false).getPPMTolerance(600), halfWidthPPM * 0.97, halfWidthPPM * 1.03);
            Assert.Equal(600 / orbitrap(600) / 2, predictor.getToleranceRegression(false).predict(600), 3);
        }

        // The first charge, from high to low, whose envelope matches the prediction; a
        // peak one isotope below the monoisotope, at 40% of its height, is shifted out of the feature.
        [Fact]
        public void FirstGenerationFeaturesFindTheMonoisotopeBehindALowerPeak()
        {
            var pairs = envelopePairs(600.30, 2, 1000, 5).Concat(envelopePairs(901.40, 3, 600, 5)).ToList();
            pairs.AddRange(new[] { 600.30 - NEUTRON / 2, 400 });
            List<MSFeature> features = new MSFeatureDetector(10).detectFeatures(profileScan(60000, pairs.ToArray()), 550f, 1000f);

            Assert.Equal(new[] { "600.30/2", "901.40/3" }, features.OrderBy(f => f.MZ).Select(f => f.MZ.ToString("F2") + "/" + f.Charge));
        }

        // The best-scoring charge per peak.
        [Fact]
        public void SecondGenerationFeaturesTakeTheBestCharge()
        {
            var pairs = envelopePairs(600.30, 2, 1000, 5).Concat(envelopePairs(901.40, 3, 600, 5)).ToArray();
            float[,] scan = profileScan(60000, pairs);
            List<MSFeature> features = new MSFeatureDetector_MKII(10).detectFeatures(scan);
            Assert.Equal(new[] { "600.30/2", "901.40/3" }, features.OrderBy(f => f.MZ).Select(f => f.MZ.ToString("F2") + "/" + f.Charge));
            Assert.Empty(new MSFeatureDetector_MKII(10).detectFeatures(new List<MSPeak>()));
        }

        // In a DDA precursor window only features whose monoisotope lies in the window.
        [Fact]
        public void DDAPrecursorWindowFeaturesLieInTheWindow()
        {
            var pairs = envelopePairs(600.30, 2, 1000, 5).Concat(envelopePairs(598.8, 1, 800, 4)).Concat(envelopePairs(901.40, 3, 600, 5)).ToArray();
            float[,] scan = profileScan(60000, pairs);
            List<MSFeature> features = new DDAMS1FeatureDetector(10).detectFeatures(scan, 599.5f, 601.5f, false, (double?)null);

            MSFeature f = Assert.Single(features);
            Assert.Equal(600.30, f.MZ, 2);
            Assert.Equal(2, f.Charge);
        }

        // Fragment isotope groups of an MS2 scan, with no charge above the precursor's.
        [Fact]
        public void DDAFragmentIsotopeGroupsStayWithinThePrecursorCharge()
        {
            var pairs = envelopePairs(450.25, 1, 1000, 4).Concat(envelopePairs(700.36, 2, 700, 4)).Concat(envelopePairs(820.41, 3, 500, 4)).ToArray();
            List<MSFeature> features = new DDAMS2FeatureDetector().detectFeatures(profileScan(60000, pairs), 2, 4);

            Assert.Equal(new[] { "450.25/1", "700.36/2" }, features.Where(x => x.Isotopes.Count(p => p != null) >= 3).OrderBy(x => x.MZ).Select(x => x.MZ.ToString("F2") + "/" + x.Charge));
            Assert.DoesNotContain(features, x => x.Charge > 2);
        }

        // XICs of profile scans with the mass shift of each match, by each mass-shift
        // calculator; a target without signal has no shift.
        [Fact]
        public void XICsRecordTheMassShiftOfEachMatch()
        {
            float[] elution = { 50, 400, 1000, 400, 50 };
            float[][,] scans = elution.Select(i => profileScan(30000, 500.004, i, 650.2, 5)).ToArray();
            float[] rts = { 2.0f, 2.1f, 2.2f, 2.3f, 2.4f };
            AMassRecalibration cal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.TOF, VendorType.ABSciex);
            float window = (float)cal.getTolerance(500);

            IXIC[] xics = new BasicXICBuilder(scans, rts).multiIontraceExtraction(new float[] { 500f, 700f }, 0, 4, cal, null, true);
            Assert.Equal(rts, Enumerable.Range(0, 5).Select(i => xics[0].getRawTrace()[0, i]));
            Assert.InRange(xics[0].getRawTrace()[1, 2], 990, 1000);
            Assert.InRange(xics[0].getRawTrace()[1, 0], 49, 50);
            float[,] shifts = xics[0].getMassShifts();
            Assert.Equal(500.004, shifts[2, 2], 3);
            Assert.Equal(0.004 / window, shifts[1, 2], 1);
            Assert.True(float.IsNaN(xics[1].getMassShifts()[1, 2]));

            xics = new BasicXICBuilder(scans, rts, massShiftCalculator: new XcorrelationShiftCalculator()).multiIontraceExtraction(new float[] { 500f, 700f }, 0, 4, cal, null, true);
            Assert.Equal(1f, xics[1].getMassShifts()[1, 2]);
            xics = new BasicXICBuilder(scans, rts, massShiftCalculator: new WeightedApexMassShiftCalculator()).multiIontraceExtraction(new float[] { 500f }, 0, 4, cal, null, true);
            Assert.Equal(500.004, xics[0].getMassShifts()[2, 2], 3);
            Assert.Equal(0.004 / window / 3, xics[0].getMassShifts()[1, 2], 1);
        }

        // The isotope targets of a precursor under a calibration with no shift lie one
        // neutron over the charge apart, the first at the precursor itself.
        [Fact]
        public void IsotopeTargetsStartAtThePrecursor()
        {
            AMassRecalibration cal = AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.TOF, VendorType.ABSciex);
            FragmentInfo[] isotopes = XICBuilderUtil.getIsotopicFragmentsUsingHeuristic(600.3f, 2, 7, 1, cal, true);

            Assert.Equal(6, isotopes.Length);
            Assert.Equal(600.3 - 1.008665 / 2, isotopes[0].RecalibratedMass, 3);
            Assert.Equal(600.3, isotopes[1].RecalibratedMass, 3);
            Assert.Equal(600.3 + NEUTRON / 2, isotopes[2].RecalibratedMass, 2);
            Assert.All(isotopes, f => Assert.Equal(7, f.FragmentIndex));
        }

        // The common elution peak of several XICs, with borders from the traces' widths
        // at 20% height, widened by 15%.
        [Fact]
        public void XICPeaksAreFoundAtTheCommonApex()
        {
            int n = 80;
            IXIC[] xics = new IXIC[3];
            for (int x = 0; x < xics.Length; x++)
            {
                float[,] trace = new float[2, n];
                for (int i = 0; i < n; i++)
                {
                    trace[0, i] = i * 0.05f;
                    trace[1, i] = (float)(3 + (x + 1) * 1000 * Math.Exp(-0.5 * Math.Pow((trace[0, i] - 2.5) / 0.1, 2)) + 200 * Math.Exp(-0.5 * Math.Pow((trace[0, i] - 1.0) / 0.1, 2)) * (x == 0 ? 1 : 0));
                }
                xics[x] = new BasicXIC(trace, null);
            }

            List<BasicXICPeak> peaks = new DynamicWindowXICPeakDetector(0.5f).detect(xics);
            BasicXICPeak best = peaks[0];
            Assert.Equal(2.5f, best.ApexRT, 2);
            double halfWidthAt20 = 0.1 * Math.Sqrt(2 * Math.Log(5));
            Assert.Equal(2.5 - halfWidthAt20 * 1.15, best.StartRT, 1);
            Assert.Equal(2.5 + halfWidthAt20 * 1.15, best.EndRT, 1);
            Assert.True(best.StartIndex < 50 && best.EndIndex > 50);
        }

        // XIC alignment: the same elution recorded 0.3 min later is 0.3 off the reference, with
        // the sign of the starting offset (negative where b's values lie above a's).
        [Fact]
        public void XICGroupsAreAlignedByTheirElution()
        {
            float[,] a = new float[2, 60], b = new float[2, 60];
            for (int i = 0; i < 60; i++)
            {
                a[0, i] = i * 0.1f;
                b[0, i] = a[0, i] + 0.3f;
                a[1, i] = b[1, i] = (float)(1000 * Math.Exp(-0.5 * Math.Pow((a[0, i] - 2.5) / 0.4, 2)));
            }
            float[] alignment = new ProteomicsTools.MSAlgorithms.XICAlignment.BasicAlignmentAlgorithm().AlignXICs(new[] {
                new ProteomicsTools.MSAlgorithms.XICAlignment.XICGroup(new[] { a }), new ProteomicsTools.MSAlgorithms.XICAlignment.XICGroup(new[] { b }) });
            Assert.Equal(new[] { 0f, -0.3f }, alignment.Select(o => (float)Math.Round(o, 4)));
        }

        /// <summary>
        /// Ranked features, one two-isotope feature per (m/z, intensity) pair at charge 1.
        /// </summary>
        private static Dictionary<int, List<RankedMSFeature>> rankedSpectrum(IEnumerable<Tuple<double, float>> peaks)
        {
            var features = peaks.Select(p => new MSFeature(envelope(p.Item1, 1, p.Item2, 1, 0.3), 1)).ToList();
            return new MSFeatureRanking().getRankedFeatures(new Dictionary<int, List<MSFeature>> { { 0, features } });
        }

        // A spectrum that holds a peptide's b and y ions among noise scores far higher for
        // it than for another peptide; an empty spectrum scores nothing.
        [Fact]
        public void BinomialScoreFavoursThePeptideWhoseIonsAreRankedHigh()
        {
            Fragmentation fragmentation = new Fragmentation();
            FragmentationOptions options = new FragmentationOptions(new HashSet<IonTypes> { IonTypes.b, IonTypes.y }, new LossType[0]);
            List<FragmentIon> ions = fragmentation.getFragments("PEPTIDEK", 2, options).Where(i => i.Charge == 1).ToList();
            List<FragmentIon> other = fragmentation.getFragments("GLSAWNQR", 2, options).Where(i => i.Charge == 1).ToList();
            Random random = new Random(7);
            var peaks = ions.Select(i => Tuple.Create(i.Mz, 1000f + random.Next(1000)))
                .Concat(Enumerable.Range(0, 40).Select(k => Tuple.Create(150 + random.NextDouble() * 800, (float)random.Next(10, 900)))).ToList();
            var ranked = rankedSpectrum(peaks);

            AndromedaScore score = new AndromedaScore(fragmentation);
            double own = score.score(ranked, 10, "PEPTIDEK", ions);
            double foreign = score.score(ranked, 10, "GLSAWNQR", other);
            Assert.True(own > 40, "own " + own);
            Assert.True(own > 3 * foreign, own + " vs " + foreign);
            Assert.Equal(double.Epsilon, score.score(new Dictionary<int, List<RankedMSFeature>>(), 10, "PEPTIDEK", ions));
        }

        // Rounds of best non-clashing candidates find each envelope once, at its
        // monoisotope and charge.
        [Fact]
        public void IsotopeFeaturesAreFoundAtTheirMonoisotopeAndCharge()
        {
            var peaks = new List<MSPeak>();
            peaks.AddRange(predictedEnvelope(600.30, 2, 1000, 5));
            peaks.AddRange(predictedEnvelope(1000.55, 1, 800, 4));
            peaks.AddRange(predictedEnvelope(901.40, 3, 500, 5));
            List<MSFeature> features = new MSFeatureDetector_MKIII(10).detectFeatures(peaks);

            Assert.Equal(new[] { "600.30/2", "901.40/3", "1000.55/1" }, features.OrderBy(f => f.MZ).Select(f => f.MZ.ToString("F2") + "/" + f.Charge));
            Assert.Empty(new MSFeatureDetector_MKIII(10).detectFeatures(new List<MSPeak>()));
        }

        // The best-scoring feature for each target m/z and charge; a target without
        // peaks gives none.
        [Fact]
        public void TargetedFeaturesAreFoundAtTheirTargets()
        {
            var peaks = predictedEnvelope(700.35, 2, 1000, 5).Concat(predictedEnvelope(850.42, 3, 600, 5)).OrderBy(p => p.ApexMZ).ToList();
            TargetedFeatureDetector detector = new TargetedFeatureDetector(10);

            MSFeature f = detector.getBestScoringFeature(peaks, 700.35, 2);
            Assert.Equal(700.35, f.MZ, 2);
            Assert.Equal(2, f.Charge);
            Assert.True(f.Isotopes.Count(p => p != null) >= 4);

            var found = detector.getBestScoringFeatures(peaks, new List<Pair<float, byte>>
            {
                new Pair<float, byte>(850.42f, 3), new Pair<float, byte>(500f, 2), new Pair<float, byte>(700.35f, 2)
            });
            Assert.Equal(new[] { 700.35, 850.42 }, found.Select(x => Math.Round(x.MZ, 2)));
        }

        // Features are ranked by intensity within each 100 Da bucket and keyed by mass
        // hash; the ranked dictionary knows the highest charge seen near a mass.
        [Fact]
        public void FeaturesAreRankedPerMassBucketWithTheirCharges()
        {
            var features = new Dictionary<int, List<MSFeature>>
            {
                { 0, new List<MSFeature> { new MSFeature(envelope(401.2, 2, 100, 1, 0.5), 2), new MSFeature(envelope(801.4, 1, 500, 1, 0.5), 1) } },
                { 1, new List<MSFeature> { new MSFeature(envelope(267.8, 3, 300, 1, 0.5), 3), new MSFeature(envelope(1500.6, 1, 50, 1, 0.5), 1) } }
            };
            var ranked = new MSFeatureRanking().getRankedFeatures(features);
            var byMass = ranked.Values.SelectMany(x => x).ToDictionary(r => Math.Round(r.MZ, 1), r => r.Rank);
            Assert.Equal(new[] { 1, 2, 3, 1 }, new[] { byMass[801.4], byMass[267.8], byMass[401.2], byMass[1500.6] });
            Assert.True(ranked.ContainsKey(FeatureDetectionUtil.MassToHash((401.2 - PROTON) * 2)));

            MassRankedFeatureDictionary dictionary = new MassRankedFeatureDictionary(features, new MSFeatureRanking());
            Assert.Equal(3, dictionary.getMaxObservedChargeAt(800.4));
            Assert.Equal(1, dictionary.getMaxObservedChargeAt(1499.6));
            Assert.Equal(3, dictionary.getMaxObservedChargeAt(20000));
        }

        // Centroids of several scans within 5 ppm merge into one, summed, at their
        // intensity-weighted m/z.
        [Fact]
        public void ScansMergeIntoOneCentroidScan()
        {
            ScanMerger merger = new ScanMerger();
            merger.AddScan(centroidScan(500.000, 100, 600.0, 10));
            merger.AddScan(centroidScan(500.002, 300, 600.1, 20));
            float[,] merged = merger.BuildScan();

            Assert.Equal(3, merged.GetLength(1));
            Assert.Equal(500.0015, merged[0, 0], 3);
            Assert.Equal(400f, merged[1, 0]);
            Assert.Equal(new[] { 10f, 20f }, new[] { merged[1, 1], merged[1, 2] });
            Assert.Equal(0, merger.BuildScan().GetLength(1));
        }

        // Peaks are kept under their m/z hash up to the table's maximum m/z.
        [Fact]
        public void PeakHashTableKeepsPeaksUnderTheirHash()
        {
            PeakHashTable table = new PeakHashTable(0, 1000);
            MSPeak peak = new MSPeak(500.19f, 500.21f, 10, 0, 500.2f);
            table.Add(table.ToHash(500.2), new List<MSPeak> { peak });

            List<MSPeak> found;
            Assert.True(table.TryGetValue(500, out found));
            Assert.Same(peak, found[0]);
            Assert.Equal(new[] { 500 }, table.Keys);
            // a copied array, sized by Count, holds the filled keys only
            Assert.Single(table.ToArray());
            Assert.False(table.ContainsKey(2000));
            Assert.Throws<IndexOutOfRangeException>(() => table.Add(2000, new List<MSPeak>()));
        }

        // The calibration search of the main calibration raises the Dynamic factor to 2;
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

        // Precursor trees go to the run's store file and come back group by group, PSM by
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
