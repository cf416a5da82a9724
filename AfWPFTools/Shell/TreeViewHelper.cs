/*
 * Extension methods that either expand every node of a WPF TreeView or find and select the node
 * holding a given data item. Both walk item containers recursively. When a node's child containers
 * are not yet generated after it is expanded, the walk waits on that generator's StatusChanged
 * event, continues from the handler, and then unsubscribes. Items whose containers don't exist yet
 * are skipped.
 */
using System;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF.Shell
{
    public static class TreeViewHelper
    {
        public static void ExpandAll(this TreeView treeView)
        {
            ExpandSubContainers(treeView);
        }

        private static void ExpandSubContainers(ItemsControl parentContainer)
        {
            foreach (object item in parentContainer.Items)
            {
                // ContainerFromItem returns null for items with no generated container, and those
                // items are skipped.
                TreeViewItem? currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (currentContainer is not null && currentContainer.Items.Count > 0)
                {
                    currentContainer.IsExpanded = true;

                    // Setting IsExpanded does not generate child containers at once, and until
                    // they exist ContainerFromItem returns null for the children, so the recursion
                    // is deferred.
                    if (currentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        EventHandler? eh = null;
                        // The handler refers to itself through eh so that it can unsubscribe once
                        // the status first reaches ContainersGenerated. Earlier status changes
                        // leave it attached.
                        eh = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status ==
                            System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                            {
                                ExpandSubContainers(currentContainer);
                                currentContainer.ItemContainerGenerator.StatusChanged -= eh!;
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                    }
                    else
                    {
                        ExpandSubContainers(currentContainer);
                    }
                }
            }
        }




        /// <summary>
        /// Selection completes synchronously only when every container on the path already exists;
        /// otherwise it finishes later from StatusChanged handlers.
        /// </summary>
        public static void SelectItem(this TreeView treeView, object item)
        {
            ExpandAndSelectItem(treeView, item);
        }

        /// <summary>
        /// Returns true only if the item was found and selected synchronously. A deferred search
        /// returns false here even if it succeeds later.
        /// </summary>
        private static bool ExpandAndSelectItem(ItemsControl parentContainer, object? itemToSelect)
        {
            // Direct children are checked first, so a match at this level wins over a deeper one.
            foreach (object item in parentContainer.Items)
            {
                TreeViewItem? currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                // Objects are compared with ==, which is reference equality, so an equal but
                // distinct instance does not match.
                if (item == itemToSelect && currentContainer is not null)
                {
                    currentContainer.IsSelected = true;
                    currentContainer.BringIntoView();
                    currentContainer.Focus();
                    return true;
                }
            }

            foreach (object item in parentContainer.Items)
            {
                TreeViewItem? currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (currentContainer is not null && currentContainer.Items.Count > 0)
                {
                    // The previous expansion state is kept so that a branch opened only for the
                    // search can be restored if the item is not inside it.
                    bool bExpanded = currentContainer.IsExpanded;
                    currentContainer.IsExpanded = true;

                    if (currentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        EventHandler? eh = null;
                        eh = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status ==
                            System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                            {
                                if (!ExpandAndSelectItem(currentContainer, itemToSelect))
                                {
                                    // In the deferred path, the branch is collapsed rather than
                                    // restored to bExpanded when the item is not found beneath it.
                                    currentContainer.IsExpanded = false;
                                }
                                currentContainer.ItemContainerGenerator.StatusChanged -= eh!;
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                    }
                    else
                    {
                        if (!ExpandAndSelectItem(currentContainer, itemToSelect))
                        {
                            currentContainer.IsExpanded = bExpanded;
                        }
                        else
                        {
                            // Stops at the first branch that contains the item and leaves that
                            // branch expanded.
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
