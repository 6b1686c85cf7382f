using ZedGraph;

namespace ChartLib.Elements.BoxPlot
{
    /// <summary>
    /// The ZedGraph objects drawn for one box of a box plot, with its label, comment and the
    /// tooltip text built for it.
    /// </summary>
    public class BoxPlotItem
    {
        public readonly BoxObj Box;
        public readonly LineObj Median;
        public readonly LineObj Vertical;
        public readonly LineObj Lower;
        public readonly LineObj Upper;
        public readonly string Label;
        public readonly string Comment;

        public BoxPlotItem(BoxObj box, LineObj median, LineObj vertical, LineObj lower, LineObj upper, string label, string comment)
        {
            Box = box;
            Median = median;
            Vertical = vertical;
            Lower = lower;
            Upper = upper;
            Label = label;
            Comment = comment;
        }

        public string Annotation { get; set; }
    }
}
