using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Handles Up and Down so keyboard focus crosses from one category's sub-tree to the next or
	/// previous category, and out into the outer tree.
	/// </summary>
	class GroupTreeViewItem : GroupTreeViewItemBase
	{
		/// <summary>
		/// Child containers are GroupTreeViewItems, so nested items get the same key handling.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new GroupTreeViewItem();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Down is handled only when this is the last visible item; otherwise the base
			// TreeViewItem navigation applies.
			if (e.Key == Key.Down)
			{
				bool isAtBottomOftree;
				GroupTreeViewItem parentTreeViewItem = VisualTree.FindAssignableParent<GroupTreeViewItem>(this);
                if (parentTreeViewItem == null)
				{
					// This is a main group node
					TreeView parentTreeView = VisualTree.FindAssignableParent<TreeView>(this);
                    // A top-level node is last when it is the final item of its tree and shows no
                    // children, either because it has none or because it is collapsed.
                    isAtBottomOftree = parentTreeView.ItemContainerGenerator.IndexFromContainer(this) == (parentTreeView.Items.Count - 1) &&
                                       (Items.Count == 0 || IsExpanded == false);
				}
				else
				{
					// We have to go through the main items in the tree to see if this is the last visible item
					TreeView mainTreeView = VisualTree.FindAssignableParent<TreeView>(parentTreeViewItem);

                    TreeViewItem lastTreeItem = mainTreeView.ItemContainerGenerator.ContainerFromIndex(mainTreeView.Items.Count - 1) as TreeViewItem;
					TreeViewItem lastFocusableItem = FindLastFocusableItem(lastTreeItem);

					isAtBottomOftree = (lastFocusableItem == this);
				}
				if (isAtBottomOftree)
				{
					// Move to the next category (if there is one)
					int index;
					MainGroupTreeViewItem mainGroupTreeViewItem = GetMainGroupTreeViewItemAndIndex(out index);
					bool didSetFocus = false;
					// Walks the following categories and skips any whose sub-tree is hidden,
					// because that category is empty.
					while (!didSetFocus && index < mainGroupTreeViewItem.Items.Count - 1)
					{
						TreeViewItem nextTreeViewItem = mainGroupTreeViewItem.ItemContainerGenerator.ContainerFromIndex(index + 1) as TreeViewItem;
						TreeView subTreeView = VisualTree.FindAssignableChild<TreeView>(nextTreeViewItem);
						if (subTreeView.Visibility != Visibility.Visible)
						{
							// If the subtreeview is not visible then the main group item is empty
							++index;
						}
						else
						{
							// Find the first item in the tree and set focus
							TreeViewItem firstTreeItem = VisualTree.FindAssignableChild<TreeViewItem>(nextTreeViewItem, false);
							Keyboard.Focus(firstTreeItem);
							didSetFocus = true;
						}
					}

					if (!didSetFocus)
					{
						// There are no focusable items in the categories below
						// Go through the following items of the main view until one of them can take focus
						TreeView mainTreeView = VisualTree.FindAssignableParent<TreeView>(mainGroupTreeViewItem);
						// Tries each later item of the outer tree in turn. Keyboard.Focus returns
						// the element that holds focus afterwards, so getting this back means that
						// item refused focus.
						for (int mainIx = mainTreeView.ItemContainerGenerator.IndexFromContainer(mainGroupTreeViewItem); mainIx < (mainTreeView.Items.Count - 1); ++mainIx)
						{
                            TreeViewItem nextTreeViewItem = mainTreeView.ItemContainerGenerator.ContainerFromIndex(mainIx + 1) as TreeViewItem;
							System.Windows.IInputElement inputElement = Keyboard.Focus(nextTreeViewItem);
							if (inputElement != this)
							{
								// Keyboard.Focus returns the item that has focus after the call
								// Break if focus was set to something else than this
								break;
							}
						}
					}

					// Marked handled so the base handler does not move focus a second time.
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Up)
			{
				GroupTreeViewItem parentTreeViewItem = VisualTree.FindAssignableParent<GroupTreeViewItem>(this);
				if (parentTreeViewItem == null)
				{
					// This is a main group node
					TreeView parentTreeView = VisualTree.FindAssignableParent<TreeView>(this);

                    // Up is handled only on the first top-level node of a sub-tree.
                    if (parentTreeView.ItemContainerGenerator.IndexFromContainer(this) == 0)
					{
						// It's the first item. Iterate up
						int index;
						MainGroupTreeViewItem mainGroupTreeViewItem = GetMainGroupTreeViewItemAndIndex(out index);
						bool didSetFocus = false;
						// Walks the earlier categories and skips any whose sub-tree is hidden,
						// because that category is empty.
						while (!didSetFocus && index > 0)
						{
							// Not the first item. Set focus to the previous item (or down to the last focusable item in it)
							TreeViewItem prevTreeViewItem = mainGroupTreeViewItem.ItemContainerGenerator.ContainerFromIndex(index - 1) as TreeViewItem;
							TreeView subTreeView = VisualTree.FindAssignableChild<TreeView>(prevTreeViewItem);
							if (subTreeView.Visibility != Visibility.Visible)
							{
								// If the subtreeview is not visible then the main group item is empty
								--index;
							}
							else
							{
								TreeViewItem topTreeViewItemInPrev = subTreeView.ItemContainerGenerator.ContainerFromIndex(subTreeView.Items.Count - 1) as TreeViewItem;
								// Lands on the deepest visible item of the previous category, not on
								// its header.
								Keyboard.Focus(FindLastFocusableItem(topTreeViewItemInPrev));
								didSetFocus = true;
							}
						}
						if (!didSetFocus)
						{
							// No earlier category has items. Try to set focus to the main group item itself
							System.Windows.IInputElement inputElement = Keyboard.Focus(mainGroupTreeViewItem);
							// If the category header cannot take focus, falls back to the last
							// item of the previous category, if there is one.
							if (inputElement != mainGroupTreeViewItem)
							{
								TreeViewItem lastItemInPrev = FindLastFocusableItemInPreviousCategory(mainGroupTreeViewItem);
								if (lastItemInPrev != null)
								{
									Keyboard.Focus(lastItemInPrev);
								}
							}
						}

						e.Handled = true;
					}
				}
			}

			if (!e.Handled)
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Climbs from this item to its TreeView, then to the TreeViewItem holding that tree, then
		/// to the category. Index is the position of that holder within the category.
		/// </summary>
		private MainGroupTreeViewItem GetMainGroupTreeViewItemAndIndex(out int index)
		{
			TreeView parentTreeView = VisualTree.FindAssignableParent<TreeView>(this);
            TreeViewItem parentTreeViewItem = VisualTree.FindAssignableParent<TreeViewItem>(parentTreeView);
            MainGroupTreeViewItem mainGroupTreeViewItem = VisualTree.FindAssignableParent<MainGroupTreeViewItem>(parentTreeViewItem);
            
            index = mainGroupTreeViewItem.ItemContainerGenerator.IndexFromContainer(parentTreeViewItem);

			return mainGroupTreeViewItem;
		}
	}
}
