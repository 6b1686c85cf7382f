using System;

namespace ChartLib.Elements.Histograms
{
    public class SturgesBinStrategy : AHistogramBinStrategy
    {
        public override int getAppropriateBinNr(double[] allData)
        {
            double n = allData.Length;
            // 3.322 * log10(n) is log2(n): n=100 gives ceil(6.64)+1=8. Empty input gives log of 0,
            // which is negative infinity.
            double bins = Math.Ceiling(3.322 * Math.Log10(n) ) + 1;

            return (int)bins;
        }

        protected override string getName() { return "Sturges' Rule"; }
    }
}
