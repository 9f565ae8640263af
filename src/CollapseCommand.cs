using System.Collections.Generic;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace Explorer
{
    /// <summary>
    /// Allows to collapse all items contained by the selected item.
    /// </summary>
    public class CollapseCommand : CommandBase
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The application object.</param>
        public CollapseCommand(DTE2 application) : base(application, "CollapseMenuCaption", "CollapseMenuTooltipText")
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs the command.
        /// </summary>
        public override void Perform()
        {
            _logger.Debug("Starting to perform 'CollapseCommand' command");
            UIHierarchy solutionExplorer = Application.ToolWindows.SolutionExplorer;

            // With no item in the tree, for example no open solution, nothing is done and nothing
            // is logged.
            if (solutionExplorer.UIHierarchyItems.Count > 0)
            {
                // The item selected on the first position (corresponds to the visual studio solution) will be the solution
                UIHierarchyItem solutionItem = solutionExplorer.UIHierarchyItems.Item(1);

                // This method is fast with little project (less than 50 projects) but with more time seems to be slow...
                Collapse(solutionItem, ref solutionExplorer);
           
                // Do that at the end an prevent a exception in Visual Studio because a previously accessed solution does not exists anymore
                solutionItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                // Leaves the host with its user interface prompts enabled once the walk and
                // selection are done.
                solutionItem.DTE.SuppressUI = false;
                _logger.Debug("Finished to perform 'CollapseCommand' command");
            }
        }

        /// <summary>
        /// Depth-first: each node's descendants are collapsed before the node itself, so expanded
        /// subfolders are not left open inside a closed parent.
        /// </summary>
        private void Collapse(UIHierarchyItem item, ref UIHierarchy solutionExplorer)
        {
            foreach (UIHierarchyItem childItem in item.UIHierarchyItems)
            {
                // Leaves are skipped; only nodes with children are visited and collapsed.
                if (childItem.UIHierarchyItems.Count > 0)
                {
                    Collapse(childItem, ref solutionExplorer);
                    if (childItem.UIHierarchyItems.Expanded)
                    {
                        childItem.UIHierarchyItems.Expanded = false;
                        // Setting Expanded may not take effect, so the state is read again. The
                        // fallback selects the node and invokes the tree's default action on it.
                        if (childItem.UIHierarchyItems.Expanded)
                        {
                            childItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                            solutionExplorer.DoDefaultAction();
                        }
                    }
                }
            }
        }

        private void CollapseItems(Dictionary<int, List<UIHierarchyItem>> itemsToCollapse)
        {
            for (int i = itemsToCollapse.Count - 1; i >= 0; i--)
            {
                foreach (UIHierarchyItem item in itemsToCollapse[i])
                {
                    item.UIHierarchyItems.Expanded = false;
                }
            }
            itemsToCollapse.Clear();
        }

        private Dictionary<int, List<UIHierarchyItem>> GetChildrenItems(UIHierarchyItem rootItem)
        {
            Dictionary<int, List<UIHierarchyItem>> itemsToCollapse = new Dictionary<int, List<UIHierarchyItem>>();
            SearchItemsToCollapse(itemsToCollapse, rootItem, 0);
            return itemsToCollapse;
        }

        private void SearchItemsToCollapse(Dictionary<int, List<UIHierarchyItem>> itemsToCollapse, UIHierarchyItem item, int depth)
        {
            if (item != null && item.UIHierarchyItems.Count > 0)
            {
                if (!itemsToCollapse.ContainsKey(depth))
                {
                    itemsToCollapse[depth] = new List<UIHierarchyItem>();
                }

                foreach (UIHierarchyItem childItem in item.UIHierarchyItems)
                {
                    itemsToCollapse[depth].Add(childItem);
                    SearchItemsToCollapse(itemsToCollapse, childItem, depth + 1);
                }
            }
        }

        #endregion
    }
}
