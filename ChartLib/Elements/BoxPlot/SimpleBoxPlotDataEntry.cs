/*
 * Builds the figures for one box in a box plot. It either takes ready-made quartiles and extremes,
 * or computes them from raw samples. Raw samples are copied and sorted, and the quartiles are read
 * at fixed fractional indices. Values beyond 1.5 IQR of the box become high or low outliers, and
 * the whiskers stretch to the furthest samples still inside those limits. Every getter can return
 * its value in log10 space.
 */
using TELVOTROStatistics.Stats;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ChartLib.Elements.BoxPlot
{
    public class SimpleBoxPlotDataEntry
    {
        /// <summary>
        /// False when the float[] constructor gets null, or when the sample array has fewer than
        /// two values; the computed statistics are then never filled in.
        /// </summary>
        public bool IsValid { get { return isValid; } }

        /// <summary>
        /// With useLogScale true this is log10(q3) minus log10(q1), not the log of the linear IQR;
        /// getMaxValues and getMinValues rely on this to place their log-space limits.
        /// </summary>
        public double IQR(bool useLogScale)
        {
            double dReturn  = Q3(useLogScale) - Q1(useLogScale);
            return dReturn;
        }
        /// <summary>
        /// Both stay NaN unless init runs on at least two samples, so the quartile constructor
        /// leaves Mean NaN.
        /// </summary>
        private double mean = double.NaN; 
        private double meanOfLogs = double.NaN;
        private double median, q1, q3, max, min;
        /// <summary>
        /// High and low outliers in linear units, in ascending order because they come from the
        /// sorted copy; they are null unless init ran on valid samples.
        /// </summary>
        private double[] maxValues;
        private double[] minValues;
        private double lowerWhiskers;
        private double upperWhiskers;
        private bool isValid = true;

        public readonly string Label;
        public readonly string Comment;
        public double x;

        /// <summary>
        ///     for operanding initialization only
        /// </summary>
        private SimpleBoxPlotDataEntry(double x, string label, string comment, Color? boxBorderColor, Color? boxFillColor = null)
        {
            // Unset colours fall back to a black border and a white fill.
            this.x = x;
            Label = label;
            Comment = comment;
            BoxBorderColor = boxBorderColor ?? Color.Black;
            BoxFillColor = boxFillColor ?? Color.White;
        }

        public SimpleBoxPlotDataEntry(double x, double median, double q1, double q3, string label, double min, double max, string comment = "", Color? boxColor = null, Color? boxFillColor = null) : this(x, label, comment, boxColor, boxFillColor)
        {
            this.median = median;
            this.q1 = q1;
            this.q3 = q3;
            Label = label;
            this.min = min;
            this.max = max;
        }

        public SimpleBoxPlotDataEntry(double x, float[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null) : this(x, label, comment, boxBorderColor, boxFillColor)
        {
            if (values != null)
            {
                double[] converted = new double[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    converted[i] = values[i];
                }
                init(converted);
            }
            else
            {
                isValid = false;
            }
        }

        public SimpleBoxPlotDataEntry(double x, double[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null) : this(x, label, comment, boxBorderColor, boxFillColor)
        {
            init(values);
        }

        private void init(double[] values)
        {
            double[] clone;
            isValid = values.Length > 1;
            if (isValid)
            {
                clone = new double[values.Length];
                // BlockCopy counts bytes, so the length is scaled by 8 per double; sorting the
                // copy leaves the caller's array unchanged.
                System.Buffer.BlockCopy(values, 0, clone, 0, clone.Length * sizeof(double));
                System.Array.Sort(clone);
                min = clone[0];
                max = clone[clone.Length - 1];
                                
                // The indices truncate without interpolation. With 10 samples q1 is clone[2],
                // median is clone[5] and q3 is clone[7]; with 2 samples q1 is clone[0] and both
                // median and q3 are clone[1].
                q1 = clone[(int)(clone.Length * .25)];
                q3 = clone[(int)(clone.Length * .75)];
                median = clone[(int)(clone.Length * .5)];
                mean = Stats.average(values, false);
                // This averages the log10 of each sample. Any sample of zero or less yields
                // -Infinity or NaN.
                meanOfLogs = Stats.average(values.Select(x => System.Math.Log10(x)), false);

                List<double> outliersHigh = new List<double>();
                List<double> outliersLow = new List<double>();
                // Worked example: sorted samples 1..9 and 100 give q1 3 and q3 8, so IQR is 5 and
                // the limits are 15.5 and -4.5; 100 becomes a high outlier.
                double upperCapHigh = q3 + IQR(false) * 1.5;
                double upperCapLow = q1 - IQR(false) * 1.5;
                // The whiskers start at the box edges, so they collapse to q1 and q3 when no
                // sample lies between a box edge and its limit.
                lowerWhiskers = q1;
                upperWhiskers = q3;

                for (int i = 0; i < clone.Length; i++)
                {
                    if (clone[i] > upperCapHigh)
                    {
                        outliersHigh.Add(clone[i]);
                    }
                    else if (clone[i] < upperCapLow)
                    {
                        outliersLow.Add(clone[i]);
                    }
                }                
                initWhiskers(clone, upperCapLow, upperCapHigh, q1, q3);
                this.maxValues = outliersHigh.ToArray();
                this.minValues = outliersLow.ToArray();
            }
        }

        /// <summary>
        /// The comparisons are strict, so a sample exactly on a limit or a quartile never moves a
        /// whisker. In the example above the whiskers reach 1 and 9.
        /// </summary>
        private void initWhiskers(double[] data, double lowerBound, double upperBound, double q1, double q3)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > lowerBound && data[i] < q1)
                {
                    lowerWhiskers = System.Math.Min(data[i], lowerWhiskers);
                }
                if (data[i] < upperBound && data[i] > q3)
                {
                    upperWhiskers = System.Math.Max(data[i], upperWhiskers);
                }
            }
        }

        /// <summary>
        /// In log mode this recomputes the upper limit from log-space quartiles. It keeps only
        /// those linear outliers whose log10 exceeds that limit, and returns their logs. A sample
        /// inside the linear limit is never considered.
        /// </summary>
        public double[] getMaxValues(bool logScale = false)
        {
            if (logScale && maxValues != null)
            {
                double hMax = Q3(logScale) + IQR(logScale) * 1.5;
                List<double> filtered = new List<double>();
                for (int i = 0; i < maxValues.Length; i++)
                {
                    if (System.Math.Log10(maxValues[i]) > hMax)
                    {
                        filtered.Add(System.Math.Log10(maxValues[i]));
                    }
                }
                return filtered.ToArray();
            }
            return maxValues;
        }

        /// <summary>
        /// This mirrors getMaxValues for the lower side, returning log10 values below Q1(log) minus
        /// 1.5 times the log IQR.
        /// </summary>
        public double[] getMinValues(bool logScale = false)
        {
            if (logScale && minValues != null)
            {
                double hMin = Q1(logScale) - IQR(logScale) * 1.5;
                List<double> filtered = new List<double>();
                for (int i = 0; i < minValues.Length; i++)
                {
                    if (System.Math.Log10(minValues[i]) < hMin)
                    {
                        filtered.Add(System.Math.Log10(minValues[i]));
                    }
                }
                return filtered.ToArray();
            }
            return minValues;
        }

        public double getLowerWhiskers(bool logScale = false)
        {
            if (logScale)
            {
                return System.Math.Log10(lowerWhiskers);
            }
            return lowerWhiskers;
        }

        public double getUpperWhiskers(bool logScale = false)
        {
            if (logScale)
            {
                return System.Math.Log10(upperWhiskers);
            }
            return upperWhiskers;
        }

        /// <summary>
        /// For positive samples, log10 of the median equals the median of the logs, because log10
        /// keeps the sort order.
        /// </summary>
        public double Median(bool logScale = false)
        {
            if (logScale)
            {
                return System.Math.Log10(median);
            }
            return median;
        }

        /// <summary>
        /// The log mode returns the stored mean of logs, which differs from log10 of the arithmetic
        /// mean unless all samples are equal.
        /// </summary>
        public double Mean(bool logScale = false)
        {
            if (logScale)
            {
                return meanOfLogs;
            }
            return mean;
        }

        public double Q1(bool logScale = false)
        {
            if (logScale)
            {
                return System.Math.Log10(q1);
            }
            return q1;
        }

        public double Q3(bool logScale = false)
        {
            if (logScale)
            {
                return System.Math.Log10(q3);
            }
            return q3;
        }

        public double Min(bool logScale = false)
        {
            if (logScale)
            {
                return System.Math.Log10(min);
            }
            return min;
        }

        public double Max(bool logScale = false)
        {
            if (logScale)
            {
                return System.Math.Log10(max);
            }
            return max;
        }

        public Color BoxBorderColor { get; set; }
        public Color BoxFillColor { get; set; }
    }
}
