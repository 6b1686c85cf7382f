using System;
using System.Collections.Generic;
using ZedGraph;

namespace ChartLib.Elements {
  /// <summary>This event arg gets passed on once a histogram has been built.</summary>
  [Serializable]
  public class SimpleHistogramBuiltEventArgs : EventArgs {
    /// <summary>
    /// Data refers to the panel's own list, so handlers see and may change the live data.
    /// </summary>
    public readonly GraphPane GraphPane = null;
    public readonly List<DataSet1D> Data = null;
    public readonly bool Normalized = false;

    public SimpleHistogramBuiltEventArgs(GraphPane graphPane, List<DataSet1D> data, bool normalized) {
      this.GraphPane = graphPane;
      this.Data = data;
      this.Normalized = normalized;
    }

  }

}
