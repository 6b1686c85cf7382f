/*
 * Stores an array of x positions and an array of label sets as given, without copying them or
 * checking that their lengths match.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using ZedGraph;
using TELVOTROStatistics.Stats;

namespace ChartLib
{
    public class EventTagDataSet
    {
        public double[] XDataPoints;
        public HashSet<string>[] LabelSets;

        public EventTagDataSet(double[] XDataPoints, HashSet<string>[] labelSets)
        {
            this.XDataPoints = XDataPoints;
            LabelSets = labelSets;
        }

    }
}
