using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// A top-level group item with its own Up/Down handling, so keyboard focus can move across
    /// categories.
    /// </summary>
    class MainGroupTreeViewItem : GroupTreeViewItemBase
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new GroupTreeViewItem();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys raised by child items bubble through here and go straight to default handling.
            // Only keys aimed at this item are handled below.
            if (!(e.OriginalSource is MainGroupTreeViewItem))
            {
                base.OnKeyDown(e);
                return;
            }

            if (e.Key == Key.Down)
            {
                // Expanded with children: walk down to the first focusable descendant. Otherwise
                // try each later container in the parent TreeView. Keyboard.Focus still returning
                // this means the candidate refused focus, so the next index is tried.
                // IndexFromContainer gives -1 for a non-direct container, which starts that search
                // at index 0.
                if (this.IsExpanded && this.Items.Count > 0)
                {
                    TreeViewItem newFocus = this;

                    // Iterate over the TreeViewItems below this item until one is
                    // found that accepts being focused.
                    do
                    {
                        newFocus = VisualTree
                            .FindAssignableChild<TreeViewItem>(newFocus, false);

                    } while (newFocus != null && !newFocus.Focusable);

                    // If nothing below accepts focus, focus stays here but the key is still
                    // handled.
                    if (newFocus != null)
                        Keyboard.Focus(newFocus);
                }
                else
                {
                    // Get the TreeView parent.
                    TreeView myTreeView = VisualTree.FindAssignableParent<TreeView>(this);

                    // Get the TreeViewItem's location within the parent TreeView.
                    int myIndex = myTreeView.ItemContainerGenerator
                        .IndexFromContainer(this);

                    // Iterate over all remaining items in the TreeView, trying
                    // to focus each TreeViewItem until one is found that
                    // accepts the focus.
                    while (myIndex < myTreeView.Items.Count - 1)
                    {
                        // Increment the index.
                        myIndex++;

                        // Find the item.
                        TreeViewItem newFocus = myTreeView.ItemContainerGenerator
                            .ContainerFromIndex(myIndex) as TreeViewItem;

                        // Break the loop when an item successfully gets
                        // focus.
                        if (Keyboard.Focus(newFocus) != this)
                            break;
                    }
                }

                // Handle the keystroke so that category header items don't get it.
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                TreeViewItem newFocus = this;

                // Iterate over the TreeViewItems above this item until one is
                // found that accepts being focused.

                TreeViewItem nextFocusContender = null;
                // If the candidate refuses focus (focus stays where it was), the search continues
                // backwards from that candidate. It stops once focus moves or no earlier candidate
                // exists.
                do
                {
                    nextFocusContender = FindLastFocusableItemInPreviousCategory(newFocus);
                    if (nextFocusContender != null)
                    {
                        var nextFocus = Keyboard.Focus(nextFocusContender);
                        if (nextFocus == newFocus)
                            newFocus = nextFocusContender;
                    }
                } while (nextFocusContender != null && newFocus == nextFocusContender);

                // Marked handled even when nothing above could take focus.
                e.Handled = true;
            }

            if (!e.Handled)
                base.OnKeyDown(e);
        }
    }
}
