using System;
using Telerik.WinControls.UI;
using GuiTemplates.TELVOTROFlatListViewComponents;
using Telerik.Data.Expressions;

namespace GuiTemplates.GenericTreeFiltering
{
    /// <summary>
    /// Handler type for filter changes, taking FilterChangedEventArgs.
    /// </summary>
    public delegate void FilterChangedEventHandler(object sender, FilterChangedEventArgs e);
    /// <summary>
    /// Delegate for the Event that gets fired when a FilterNode is processed (override removeNodeDueFilter
    /// with base.removeNodeDueFilter(node) or base.Processed(actNode)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void NodeProcessedEventHandler(object sender, NodeProcessedEventArgs e);
}
