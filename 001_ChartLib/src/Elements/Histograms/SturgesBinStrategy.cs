using System;

namespace ChartLib.Elements.Histograms
{
    public class SturgesBinStrategy : AHistogramBinStrategy
    {
        public override int getAppropriateBinNr(double[] allData)
        {
            double n = (double)allData.Length;
            // For example, n=100 gives ceil(22.07)+1=24. Empty input gives log of 0, which is
            // negative infinity.
            double bins = Math.Ceiling(3.322 * Math.Log(n, 2) ) + 1;

            return (int)bins;
        }

        protected override string getName() { return "Sturges' Rule"; }
    }
}
