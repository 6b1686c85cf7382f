/*
 * Holds a series as separate x and y arrays, with optional point labels, a color, a style and
 * per-point version strings. VersionNormalizedYDataPoints rescales each y value by the ratio
 * between Stats.median over all non-NaN values and Stats.median over that point's version group.
 * It is computed lazily on first read and then cached. Only the first constructor derives visible
 * from the data; the second leaves visible false and the styles at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;
using ZedGraph;
using TELVOTROStatistics.Stats;

namespace ChartLib
{
    public class SimpleDataSet
    {
        public double[] XDataPoints;
        public double[] YDataPoints;
        public string[] PipelineVersions;
        /// <summary>
        /// This cache is filled on the first successful read and never recomputed, so later changes
        /// to YDataPoints or PipelineVersions are not reflected.
        /// </summary>
        private double[] versionNormalizedYDataPoints = null;

        public string[] pointLabels = null;
        public string label;
        public Color? userColor;
        public bool visible;

        public DashStyle dashStyle { get; set; }
        public SymbolType symbolType { get; set; }

        public SimpleDataSet(double[] XDataPoints, double[] YDataPoints, string label = "", Color? userColor = null, DashStyle dashStyle = DashStyle.Solid, SymbolType symbolType = SymbolType.None)
        {
            this.XDataPoints = XDataPoints;
            this.YDataPoints = YDataPoints;
            this.label = label;
            this.userColor = userColor;
            this.dashStyle = dashStyle;
            this.symbolType = symbolType;

            if (XDataPoints != null && XDataPoints.Length > 0)
            {
                this.visible = true;
            }
            else
            {
                this.visible = false;
            }
        }

        /// <summary>
        /// Keeps the text before the second dot, so "4.2.17" becomes "4.2". A string with fewer
        /// than two dots makes Substring receive -1 and throw.
        /// </summary>
        private string getCoreVersionFromFullVersion(string fullVersion)
        {
            return fullVersion.Substring(0, fullVersion.IndexOf(".", fullVersion.IndexOf(".") + 1));
        }

        public double[] VersionNormalizedYDataPoints
        {
            get
            {
                if (versionNormalizedYDataPoints != null) return versionNormalizedYDataPoints;
                // Returns null without caching, so PipelineVersions can still be assigned and used
                // on a later read.
                if (PipelineVersions == null) return null;
                // PipelineVersions must have at least as many entries as YDataPoints, because it
                // is indexed by the same i.
                versionNormalizedYDataPoints = new double[YDataPoints.Length];
                Dictionary<string, double> normalizeMap = new Dictionary<string, double>();
                Dictionary<string, List<double>> lists = new Dictionary<string, List<double>>();
                List<double> allDataPoints = new List<double>();
                for(int i = 0; i < YDataPoints.Count(); i++)
                {
                    // A null or empty version string puts the point in the group keyed "".
                    string ver = !string.IsNullOrEmpty(PipelineVersions[i]) ? getCoreVersionFromFullVersion(PipelineVersions[i]) : "";
                    // The group is created before the NaN test, so a version whose values are all
                    // NaN still gets a key and is later mapped to NaN.
                    if (!lists.ContainsKey(ver))
                    {
                        lists[ver] = new List<double>();
                       
                    }
                    if (Double.IsNaN(YDataPoints[i])) continue;
                    lists[ver].Add(YDataPoints[i]);
                    allDataPoints.Add(YDataPoints[i]);
                    
                }
                foreach(var key in lists.Keys)
                {
                    if (lists[key].Count == 0)
                    {
                        normalizeMap[key] = Double.NaN;
                        continue;
                    }
                    normalizeMap[key] = Stats.median(lists[key]);
                }
                for(int i = 0; i < YDataPoints.Length; i++)
                {
                    string ver = !string.IsNullOrEmpty(PipelineVersions[i]) ? getCoreVersionFromFullVersion(PipelineVersions[i]) : "";
                    // For example, if Stats.median gives 20 for a point's group and 30 over all
                    // points, a y of 10 becomes 30*10/20 = 15. A NaN y stays NaN, and a group
                    // value of 0 gives Infinity or NaN under double division.
                    versionNormalizedYDataPoints[i] = Stats.median(allDataPoints) * YDataPoints[i] / normalizeMap[ver];
                }

                return versionNormalizedYDataPoints;
            }
        }

        /// <summary>
        /// Sets only data, label and color, so visible stays false and pointLabels stays null.
        /// </summary>
        public SimpleDataSet(double[] XDataPoints, double[] YDataPoints, string barSeriesLabel, Color? userColor = null)
        {
            this.XDataPoints = XDataPoints;
            this.YDataPoints = YDataPoints;
            this.label = barSeriesLabel;
            this.userColor = userColor;

        }

        /// <summary>
        /// Not set by either constructor; it stays null until assigned.
        /// </summary>
        public string RunName { get; set; }
    }

   

}
