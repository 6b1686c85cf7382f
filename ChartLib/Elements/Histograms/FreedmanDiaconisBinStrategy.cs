/*
 * Chooses bins by the Freedman–Diaconis rule. It sorts a copy of the data, takes the full range
 * and the interquartile range from Stats.quantile, and divides the range into bins of width
 * 2·IQR·n^(-1/3), rounding up.
 */
using System;
using System.Collections.Generic;
using TELVOTROStatistics.Stats;

namespace ChartLib.Elements.Histograms
{
    public class FreedmanDiaconisBinStrategy : AHistogramBinStrategy
    {
        public override int getAppropriateBinNr(double[] allData)
        {
            List<double> sortedData = new List<double>(allData);
            sortedData.Sort();

            // Needs at least one value; with an empty array this index throws.
            double minimum = sortedData[0];
            double maximum = sortedData[sortedData.Count - 1];
            double range = maximum - minimum;

            double q1 = Stats.quantile(sortedData, 0.25);
            double q3 = Stats.quantile(sortedData, 0.75);

            double iq2 = q3 - q1;

            // Width is 2*IQR*n^(-1/3). When IQR is zero the width is zero, so a single bin is
            // returned instead of dividing.
            var binWidth = 2 * iq2 * Math.Pow(sortedData.Count, -1.0 / 3);

            // Written as a negated test so that a NaN width also falls through to one bin.
            if (!(binWidth > 0))
                return 1;

            // Example: n=8, range 14 and IQR 6 give a width of 6, so ceil(2.33)=3 bins.
            var bins = Math.Ceiling(range / binWidth);

            return (int)bins;
        }

        protected override string getName() { return "Freedman-Diaconis Rule"; }
    }
}
