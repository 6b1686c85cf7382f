/*
 * Declares an attribute for methods and fields that supplies a histogram's title, x-axis label,
 * optional class-method name, sort order and minimum SoftwareVersionType. It also declares three
 * EventArgs types: one carries a processed entry, one a finished HistogramPanel with its
 * HistogramData, and one a payload passed while charts are being finalized.
 */
using System;
using EnvironmentVariables;

namespace ChartLib.Elements.Histograms
{
    [AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Field)]
    public class HistogramValue : Attribute
    {

        readonly string xLabel;
        readonly string classMethodName;
        readonly string title = null;
        readonly int order = 0;
        /// <summary>
        /// Lowest version at which the histogram appears; PRO unless the constructor is given
        /// another.
        /// </summary>
        readonly SoftwareVersionType version = SoftwareVersionType.PRO;

        public HistogramValue(string title, string xLabel, string classMethodName = null, int order = 0, SoftwareVersionType softwareVersion = SoftwareVersionType.PRO)
        {
            this.title = title;
            this.xLabel = xLabel;
            this.classMethodName = classMethodName;
            this.order = order;
            this.version = softwareVersion;
        }


        public String getTitle()
        {
            return title;
        }

        public String getXLabel()
        {
            return xLabel;
        }

        public String getClassMethodName()
        {
            return classMethodName;
        }

        public int getOrder()
        {
            return order;
        }

        /// <summary>
        /// Compares the enums by their underlying integers, so this relies on later versions having
        /// larger values; the histogram is shown when the current version is at least the required
        /// one.
        /// </summary>
        public bool isShown(SoftwareVersionType currentVersion)
        {
            return ((int)currentVersion >= (int)version);
        }
    }


    [Serializable]
    public class HistogramEntryProcessedEventArgs : EventArgs
    {
        public readonly Object ProcessedObject = null;

        public HistogramEntryProcessedEventArgs(Object processedObject)
        {
            this.ProcessedObject = processedObject;

        }
    }

    [Serializable]
    public class HistogramChartPostProcessEventArgs : EventArgs
    {
        public readonly HistogramPanel Histogram = null;
        public readonly HistogramData Data = null;

        public HistogramChartPostProcessEventArgs(HistogramPanel histogram, HistogramData data)
        {
            this.Histogram = histogram;
            this.Data = data;

        }
    }

    [Serializable]
    public class ChartsFinalizingArgs : EventArgs
    {
        public readonly Object Data = null;

        public ChartsFinalizingArgs(Object data)
        {
            this.Data = data;

        }
    }

}
