using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;

using TELVOTROStatistics.Stats;

namespace ChartLib.Elements.BoxPlot
{
    public class BoxPlotDataEntry
    {
        private double median;
        private double q1;
        private double q3;

        private double max;
        private double min;

        private double[] maxValues;
        private double[] minValues;

        private double lowerWhiskers;
        private double upperWhiskers;

        public bool IsValid { get { return isValid; } }

        public readonly string Label;
        public readonly string Comment;

        /// <summary>
        /// Get the IQR.
        /// </summary>
        /// <param name="useLogScale">If true, the IQR will be calculated in the log space.</param>
        /// <returns></returns>
        public double IQR(bool useLogScale)
        {
            // With logScale set, this is the difference of the logged quartiles, i.e. the log of
            // Q3/Q1.
            return Q3(useLogScale) - Q1(useLogScale);
        }

        double mean = double.NaN;
        double meanOfLogs = double.NaN;

        bool isValid = true;

        private BoxPlotDataEntry(string label, string comment, Color? boxBorderColor, Color? boxFillColor = null)
        {
            this.Label = label;
            this.Comment = comment;
            // Missing colours default to a black border and a white fill.
            this.BoxBorderColor = boxBorderColor ?? Color.Black;
            this.BoxFillColor = boxFillColor ?? Color.White;
        }

        /// <summary>
        /// Instantiate a box plot entry with manually specified values.
        /// </summary>
        /// <param name="q1"></param>
        /// <param name="q3"></param>
        /// <param name="median"></param>
        /// <param name="label"></param>
        /// <param name="comment"></param>
        /// <param name="boxColor"></param>
        public BoxPlotDataEntry(double median, double q1, double q3, string label, double min, double max, string comment = "", Color? boxColor = null, Color? boxFillColor = null) : this(label, comment, boxColor, boxFillColor) { 
            this.median = median;
            this.q1 = q1;
            this.q3 = q3;
            this.Label = label;
            this.min = min;
            this.max = max;
            this.lowerWhiskers = min;
            this.upperWhiskers = max;
        }

        /// <summary>
        /// Calculate box plot values from a dataset.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="label"></param>
        /// <param name="comment"></param>
        /// <param name="boxBorderColor"></param>
        public BoxPlotDataEntry(float[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null) : this(label, comment, boxBorderColor, boxFillColor) {
            // A null array marks the entry invalid instead of throwing.
            if (values != null) {
                double[] valuesD = new double[values.Length];
                for (int i = 0; i < values.Length; i++) {
                    // float widens to double exactly.
                    valuesD[i] = values[i];
                }

                init(valuesD);
            } else {
                isValid = false;
            }
        }

        /// <summary>
        /// Calculate box plot values from a dataset.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="label"></param>
        /// <param name="comment"></param>
        /// <param name="boxBorderColor"></param>
        public BoxPlotDataEntry(double[] values, string label, string comment = "", Color? boxBorderColor = null, Color? boxFillColor = null) : this(label, comment, boxBorderColor, boxFillColor) {
            // Values are handed straight to init, so a null array here reaches values.Length.
            init(values);
        }

        private void init(double[] values) {
            // At least two values are needed. With fewer, the entry is marked invalid and every
            // figure keeps its default, or NaN for the means.
            isValid = values.Length > 1;

            if (isValid) {
                // make a copy so that we don't get funny results when sorting.
                double[] valuesC = new double[values.Length];
                // BlockCopy counts bytes, not elements, so the length is scaled by sizeof(double);
                // sorting the copy leaves the caller's array in its original order.
                Buffer.BlockCopy(values, 0, valuesC, 0, valuesC.Length * sizeof(double));

                Array.Sort(valuesC);

                // find min and max.
                min = valuesC[0];
                max = valuesC[valuesC.Length - 1];

                // Calculate the Q1, Q3, and median (50th percentile, also known as Q2) values.
                q1 = valuesC[(int)(valuesC.Length * 0.25)];
                q3 = valuesC[(int)(valuesC.Length * 0.75)];
                median = valuesC[(int)(valuesC.Length * 0.5)];

                // find the mean
                mean = Stats.average(values, false);
                // This is the mean of the base-10 logs, not the log of the mean. Zero gives
                // -Infinity, and negative values give NaN.
                meanOfLogs = Stats.average(values.Select(x => Math.Log10((double)x)), false);

                // determine the whiskers.
                List<double> maxValuesL = new List<double>();
                List<double> minValuesL = new List<double>();

                // These are the Tukey fences at 1.5 IQR, taken in linear space. Values strictly
                // beyond them become outliers, and values exactly on a fence are kept inside.
                double upperBound = q3 + IQR(false) * 1.5;
                double lowerBound = q1 - IQR(false) * 1.5;

                // The whiskers start at the quartiles. If no data lies between a quartile and its
                // fence, the whisker collapses onto the box edge.
                lowerWhiskers = q1;
                upperWhiskers = q3;

                for (int i = 0; i < valuesC.Length; i++) {
                    if (valuesC[i] > upperBound) {
                        maxValuesL.Add(valuesC[i]);
                    } else if (valuesC[i] < lowerBound) {
                        minValuesL.Add(valuesC[i]);
                    }
                }

                initWhiskers(valuesC, lowerBound, upperBound, q1, q3);

                maxValues = maxValuesL.ToArray();
                minValues = minValuesL.ToArray();
            }
        }

        /// <summary>
        /// The whiskers move outward to the most extreme value between the quartile and the
        /// fence, fence included. The sort order of the data does not matter here, because Min and Max are
        /// used.
        /// </summary>
        private void initWhiskers(double[] data, double lowerBound, double upperBound, double q1, double q3) {
            // set the whiskers to the minimum and maximum non-outlier values.
            for (int i = 0; i < data.Length; i++) {
                if (data[i] >= lowerBound && data[i] < q1) {
                    lowerWhiskers = Math.Min(data[i], lowerWhiskers);
                }

                if (data[i] <= upperBound && data[i] > q3) {
                    upperWhiskers = Math.Max(data[i], upperWhiskers);
                }
            }
        }

        /// <summary>
        /// On log scale, the fence is recomputed from the log quartiles, and only values that were
        /// already linear outliers are tested against it. The result is a subset of maxValues,
        /// returned as logs.
        /// </summary>
        public double[] getMaxValues(bool logScale = false) {
            if (logScale && maxValues != null) {
                // This local shadows the field and holds a fence, not a whisker end.
                double upperWhiskers = Q3(logScale) + IQR(logScale) * 1.5;

                List<double> values = new List<double> ();
	            for (int i = 0; i < maxValues.Length; i++) {
                    if (Math.Log10(maxValues[i]) > upperWhiskers) {
                        values.Add(Math.Log10(maxValues[i]));
                    }
	            }

                return values.ToArray();
            } else {
                // This is null when the manual constructor was used or the entry is invalid.
                return maxValues;
            }
        }

        /// <summary>
        /// This mirrors getMaxValues. It keeps only linear low outliers that also fall below the
        /// log-space lower fence.
        /// </summary>
        public double[] getMinValues(bool logScale = false) {
            if (logScale && minValues != null) {
                // This local shadows the field and holds the lower fence in log space.
                double lowerWhiskers = Q1(logScale) - IQR(logScale) * 1.5;

                List<double> values = new List<double>();
                for (int i = 0; i < minValues.Length; i++) {
                    if (Math.Log10(minValues[i]) < lowerWhiskers) {
                        values.Add(Math.Log10(minValues[i]));
                    }
                }

                return values.ToArray();
            } else {
                return minValues;
            }
        }

        /// <summary>
        /// For a non-positive whisker, the log is -Infinity or NaN.
        /// </summary>
        public double getLowerWhiskers(bool logScale = false) {
            if (logScale) {
                return Math.Log10(lowerWhiskers);
            }
            return lowerWhiskers;
        }

        public double getUpperWhiskers(bool logScale = false) {
            if (logScale) {
                return Math.Log10(upperWhiskers);
            }
            return upperWhiskers;
        }

        /// <summary>
        /// Get the median.
        /// </summary>
        /// <param name="logScale">If true, the median will be in the log 10 space.</param>
        /// <returns></returns>
        public double Median(bool logScale = false) {
            if (logScale) {
                return Math.Log10(median);
            } 
            return median;
        }

        /// <summary>
        /// Return the mean.
        /// </summary>
        /// <param name="logScale">If true, the mean will be in the log (base 10) space.</param>
        /// <returns></returns>
        public double Mean(bool logScale = false) {
            // This returns the precomputed mean of logs, so it is not Math.Log10(mean), unlike the
            // other log getters.
            if (logScale) {
                return meanOfLogs;
            }
            return mean;
        }

        /// <summary>
        /// Get the first quartile.
        /// </summary>
        /// <param name="logScale">If true, the first quartile will be in the log 10 space.</param>
        /// <returns></returns>
        public double Q1(bool logScale = false) {
            if (logScale) {
                return Math.Log10(q1);
            } 
            return q1;
        }

        /// <summary>
        /// Get the third quartile.
        /// </summary>
        /// <param name="logScale">If true, the third quartile will be in the log 10 space.</param>
        /// <returns></returns>
        public double Q3(bool logScale = false) {
            if (logScale) {
                return Math.Log10(q3);
            } 
            return q3;
        }

        /// <summary>
        /// Get the minimum value.
        /// </summary>
        /// <param name="logScale">If true, the minimum value will be in the log 10 space.</param>
        /// <returns></returns>
        public double Min(bool logScale = false) {
            if (logScale) {
                return Math.Log10(min);
            } 
            return min;
        }

        /// <summary>
        /// Get the maximum value.
        /// </summary>
        /// <param name="logScale">If true, the maximim value will be in the log 10 space.</param>
        /// <returns></returns>
        public double Max(bool logScale = false) {
            if (logScale) {
                return Math.Log10(max);
            } 
            return max;
        }

        /// <summary>
        /// Get or set the border color of the box plot element.
        /// </summary>
        public Color BoxBorderColor { get; set; }

        /// <summary>
        /// Get or set the fill color of the box plot element.
        /// </summary>
        public Color BoxFillColor { get; set; }
    }
}
