using System;
using System.Linq;
using GuiTemplates;
using System.Windows.Forms;
using ZedGraph;
using System.Drawing;
using Telerik.WinControls.UI;

namespace ChartLib.PlottingFramework
{
    /// <summary>
    /// Base for everything that can be plotted. It keeps one outer panel and swaps in the inner
    /// panel built for each selected node.
    /// </summary>
    public abstract class APlottable : PlottingSelectionItem, IDisposable
    {
        public event RefreshRequestedEventHandler RefreshRequested;

        protected RadTreeNode selectedNode = null; // currently selected node
        protected RadTreeNode lastSelectedNode = null; // previously selected node

        private ASoftwareContext softwarePlottingContext = null;
        private BorderlessPanel mainReturnPanel = new BorderlessPanel();

        /// <summary>
        /// Private constructor forcing to choose softwarecontext
        /// </summary>
        private APlottable()
        {
            mainReturnPanel.Dock = DockStyle.Fill;
            mainReturnPanel.Text = "No Data to Display";
            mainReturnPanel.TextAlignment = ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// Constructor providing a softwarecontext
        /// </summary>
        public APlottable(ASoftwareContext softwareContext): this()
        {
            softwarePlottingContext = softwareContext;
            // softwareContext must not be null; it is dereferenced here.
            softwarePlottingContext.SetParent(this);
        }

        public ASoftwareContext SoftwareContext
        {
            get
            {
                return softwarePlottingContext;
            }
        }


        /// <summary>
        /// Resizes the live panel before capturing it, so the panel on screen is left at the new
        /// size.
        /// </summary>
        public virtual Bitmap DrawToBitmap(object selectedObject, int width, int height)
        {
            var panel = getPanel(selectedObject);

            panel.Width = width;
            panel.Height = height;

            panel.Invalidate();
            panel.Refresh();


            Bitmap image = new Bitmap(width, height);
            panel.DrawToBitmap(image, new Rectangle(0, 0, image.Width, image.Height));

            return image;
        }

        /// <summary>
        /// This methods checks if the event is not empty
        /// it triggers the event and declares the event to be handled.
        /// This is all wrapped up in the method
        /// </summary>
        /// <param Name="e"></param>
        public virtual bool OnRefreshRequested (RefreshRequestedEventArgs e)
        {
            // Returns false when no handler is attached, so callers can tell whether the refresh
            // request was handled.
            if (RefreshRequested != null)
            {
                RefreshRequested(this, e);
                return true;
            }
            else
                return false;
        }

        protected override void doUnselect()
        {
            base.doUnselect();

            if (softwarePlottingContext != null)
            {
                softwarePlottingContext.unselect();
            }

        }
      
        #region abstract methods
        protected abstract Boolean doesNeedDisposalOfOldUIObject(RadPanel lastPanel);
        protected abstract RadPanel doGetPanel(RadTreeNode node);
        #endregion
        #region implemented APlottablInterface methods
        public override  RadPanel  getPanel(Object selectedObject)
        {
            RadPanel lastPanel = null;

            // Only a RadPanel child counts as the previous panel, for the disposal check below.
            if (mainReturnPanel.Controls.Count > 0 && mainReturnPanel.Controls[0] is RadPanel)
            {
                lastPanel = (RadPanel)mainReturnPanel.Controls[0];
            }
        
            mainReturnPanel.Controls.Clear();

            if (selectedObject != null && selectedObject is RadTreeNode)
            {
                RadTreeNode node = (RadTreeNode)selectedObject;

                // The history and the context are updated only on a real change of node, so
                // rebuilding the same node keeps lastSelectedNode as it is.
                if(selectedNode != node)
                {
                    lastSelectedNode = selectedNode;
                    selectedNode = node;
                    if(softwarePlottingContext != null)
                    {
                        softwarePlottingContext.setSelectedNode(selectedNode, lastSelectedNode);
                    }
                }

               

                // Called for the same node too, so every getPanel call rebuilds the content.
                RadPanel panel = doGetPanel(selectedNode);

                // The return value is ignored; the call only lets subclasses react to the replaced
                // panel.
                if (panel != lastPanel && lastPanel != null)
                {
                    doesNeedDisposalOfOldUIObject(lastPanel);
                }

                if (panel != null)
                {
                    panel.Dock = DockStyle.Fill;
                    mainReturnPanel.Controls.Add(panel);
                }

              
               
            }


   
            // Always returns the same outer panel. A null or non-tree-node selection leaves it
            // empty, showing its "No Data to Display" text.
            return mainReturnPanel;
        }

        #endregion

        /// <summary>
        /// This method reconstructs/rebuilds the content of the chart panel from the current saved node
        /// This is rarely needed but important if a property of the in-memory on-screen chart was altered
        /// as this method assures that the UI will be rebuild based on the current state of the in-memory data representation of the graph
        /// </summary>
        public void TriggerFullRefresh()
        {
            // Hidden while the content is rebuilt. An error is only written to the console, and
            // the panel is shown again either way.
            mainReturnPanel.Visible = false;
            try
            {
                getPanel(selectedNode);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            mainReturnPanel.Visible = true;
        }


        public void Dispose()
        {
            // Drops all handlers and hands the context back so neither keeps this object
            // reachable.
            RefreshRequested = null;
            if (softwarePlottingContext != null)
            {
                softwarePlottingContext.Cleanup();
                softwarePlottingContext.SetParent(null);
                softwarePlottingContext = null;
            }
        }
    }
}
