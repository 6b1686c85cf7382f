/*
 * Counts bins from the spread inside the 1.5·IQR fences. The range runs between the most extreme
 * values that lie strictly between each quartile and its fence, bins are IQR·n^(-1/3) wide, and
 * the count is rounded up.
 */
using System;
using System.Collections.Generic;
using TELVOTROStatistics.Stats;

namespace ChartLib.Elements.Histograms
{
    public class OMBQuantileHistogramBinStrategy : AHistogramBinStrategy
    {
        public override int getAppropriateBinNr(double[] allData)
        {
            List<double> sortedData = new List<double>(allData);
            sortedData.Sort();

            double q1 = Stats.quantile(sortedData, 0.25);
            double q3 = Stats.quantile(sortedData, 0.75);

            var iqr = (q3 - q1);

            double upp_far = q3 + iqr * 1.5;
            double low_far = q1 - iqr * 1.5;

            // Starting at the quartiles means that, with no values past them, the range equals the
            // IQR.
            double minimum = q1;
            double maximum = q3;
            for (int i = 0; i < allData.Length; i++)
            {
                if ((allData[i] > low_far) && (allData[i] < q1))
                    minimum = Math.Min(allData[i], minimum);

                if ((allData[i] < upp_far) && (allData[i] > q3))
                    maximum = Math.Max(allData[i], maximum);

            }

            var range = maximum - minimum;
            var binWidth = iqr * Math.Pow(sortedData.Count, -1.0 / 3.0);


            // Coinciding quartiles leave no spread inside the fences, so everything fits one bin.
            if (binWidth <= 0)
                return 1;

            // Example: q1=10, q3=20, n=8 and values 0 and 28 give a range of 28 and a width of 5,
            // so 6 bins.
            var bins = Math.Ceiling( range / binWidth);

            return (int) bins;
        }

        protected override string getName() { return "OMB Quantile Rule"; }
    }
}
