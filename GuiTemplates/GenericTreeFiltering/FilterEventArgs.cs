using System;
using Telerik.WinControls.UI;

namespace GuiTemplates.GenericTreeFiltering
{
    /// <summary>Tells that the filter of a tree changed.</summary>
    public class FilterChangedEventArgs : EventArgs
    {
    }

    /// <summary>The node that the filter has just processed.</summary>
    public class NodeProcessedEventArgs : EventArgs
    {
        public NodeProcessedEventArgs(RadTreeNode node)
        {
            Node = node;
        }

        public RadTreeNode Node { get; private set; }
    }
}
