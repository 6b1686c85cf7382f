/*
 * Picks a bin count by Doane's rule: log2(n)+1 plus log2(1+|skew|/sg1), with the skew from
 * ExtendedNormalDistribution and sg1 from getSG1, rounded to the nearest integer.
 */
using System;
using System.Linq;
using TELVOTROStatistics;

namespace ChartLib.Elements.Histograms
{
    public class DoanesBinStrategy : AHistogramBinStrategy
    {
        public override int getAppropriateBinNr(double[] allData)
        {
            ExtendedNormalDistribution dist = new ExtendedNormalDistribution(allData.ToArray());
            double skew = dist.getSkewness();
            double n = allData.Length;
            double sg1 = getSG1(n);

            var k1 = 3.322 * Math.Log10(n) + 1;
            var tmp = 1 + Math.Abs(skew) / sg1;
            var k2 = Math.Log(tmp, 2);
            // Example: n=100 and skew 0.5 give 7.644 + log2(1+0.5/0.2377) ≈ 9.28, so 9 bins;
            // Math.Round sends exact halves to the even integer.
            var nBin = k1 + k2;
            return (int)Math.Round(nBin);
        }

        private double getSG1(double n)
        {
            return Math.Sqrt((6.0 * (n - 2) / ((n + 1) * (n + 3))));
        }

        protected override string getName() { return "Doane's Rule"; }
    }
}
