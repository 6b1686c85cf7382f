using System;

namespace ChartLib.Elements
{
    /// <summary>
    /// Suggested file name for an image export; subscribers may replace it.
    /// </summary>
    public class RequestImageExportArgs : EventArgs
    {
        public string ExportFileName { get; set; }
    }
}
