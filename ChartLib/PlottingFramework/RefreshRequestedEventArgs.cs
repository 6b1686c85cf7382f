/*
 * Carries the tree nodes to refresh for APlottable.RefreshRequested. The nodes can be absent, in
 * which case getSelectedNodes returns null, a caller's list kept by reference, or a new
 * one-element list wrapping a single node.
 */
using System;
using System.Collections.Generic;
using Telerik.WinControls.UI;

namespace ChartLib.PlottingFramework
{
    public class RefreshRequestedEventArgs : EventArgs
    {
        private List<RadTreeNode> selectedNodes = null;

        public RefreshRequestedEventArgs()
        {
        }

        public RefreshRequestedEventArgs(List<RadTreeNode> selectedNodes)
        {
            this.selectedNodes = selectedNodes;
        }

        public RefreshRequestedEventArgs(RadTreeNode selectedNode)
        {
            selectedNodes = new List<RadTreeNode>();
            // A null node is still added, which gives a list holding one null entry.
            selectedNodes.Add(selectedNode);
        }

        public List<RadTreeNode> getSelectedNodes()
        {
            return selectedNodes;
        }
    }
}
