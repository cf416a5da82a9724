using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Base of the group tree items: finds the items keyboard focus moves to across the nested
    /// trees. The outer tree holds the categories (MainGroupTreeViewItem); each category holds
    /// items that carry a sub-tree of groups.
    /// </summary>
    class GroupTreeViewItemBase : TreeViewItem
    {
        /// <summary>
        /// The deepest visible item at the bottom of the item's sub-tree, or the item itself when
        /// it is collapsed or has no children.
        /// </summary>
        protected static TreeViewItem FindLastFocusableItem(TreeViewItem item)
        {
            while (item != null && item.IsExpanded && item.Items.Count > 0)
            {
                TreeViewItem last = item.ItemContainerGenerator.ContainerFromIndex(item.Items.Count - 1) as TreeViewItem;
                if (last == null)
                    break;
                item = last;
            }
            return item;
        }

        /// <summary>
        /// The last visible group of the category before the one holding the item, or that
        /// category's header when it shows no groups; null when the item's category is the first.
        /// </summary>
        protected static TreeViewItem FindLastFocusableItemInPreviousCategory(TreeViewItem item)
        {
            MainGroupTreeViewItem category = VisualTree.FindAssignableParent<MainGroupTreeViewItem>(item, true);
            TreeView mainTreeView = VisualTree.FindAssignableParent<TreeView>(category);
            if (category == null || mainTreeView == null)
                return null;

            int index = mainTreeView.ItemContainerGenerator.IndexFromContainer(category);
            if (index <= 0)
                return null;

            TreeViewItem previousCategory = mainTreeView.ItemContainerGenerator.ContainerFromIndex(index - 1) as TreeViewItem;
            if (previousCategory == null || !previousCategory.IsExpanded)
                return previousCategory;

            // The category's groups sit in the sub-trees of its items; the last visible one wins.
            for (int sub = previousCategory.Items.Count - 1; sub >= 0; --sub)
            {
                TreeViewItem holder = previousCategory.ItemContainerGenerator.ContainerFromIndex(sub) as TreeViewItem;
                TreeView subTree = holder == null ? null : VisualTree.FindAssignableChild<TreeView>(holder);
                if (subTree == null || subTree.Visibility != Visibility.Visible || subTree.Items.Count == 0)
                    continue;
                TreeViewItem lastTop = subTree.ItemContainerGenerator.ContainerFromIndex(subTree.Items.Count - 1) as TreeViewItem;
                if (lastTop != null)
                    return FindLastFocusableItem(lastTop);
            }
            return previousCategory;
        }
    }
}
