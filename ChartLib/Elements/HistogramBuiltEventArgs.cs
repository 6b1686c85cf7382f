/*
 * Carries a finished histogram to event handlers: its data sets, whether they were normalized, and
 * the ZedGraph pane they were drawn on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using ZedGraph;
using GuiTemplates;
using GuiTemplates.Coloring;
using TELVOTROStatistics;
using EnvironmentVariables;

namespace ChartLib.Elements
{
    [Serializable]
    public class HistogramBuiltEventArgs : EventArgs
    {
        public readonly List<DataSet1D> Data = null;
        public readonly bool Normalized = false;
        public readonly GraphPane GraphPane = null;
        /// <summary>
        /// Fields are readonly and set only here, so handlers see the constructor's values.
        /// </summary>
        public HistogramBuiltEventArgs(GraphPane graphPane, List<DataSet1D> data, bool normalized)
        {
            this.GraphPane = graphPane;
            this.Data = data;
            this.Normalized = normalized;
        }
    }
}
