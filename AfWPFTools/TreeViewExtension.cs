/*
 * Makes a right click focus the tree item under the pointer when SelectOnRightClick is set on a
 * TreeView. Turning the property on adds a preview right-button-down handler to the tree and
 * turning it off removes it; the handler walks up from the clicked element to its TreeViewItem and
 * focuses it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public static class TreeViewExtension
    {
        public static readonly DependencyProperty SelectOnRightClickProperty =
            DependencyProperty.RegisterAttached("SelectOnRightClick",
                                            typeof(Boolean),
                                            typeof(TreeViewExtension),
                                            new PropertyMetadata(OnSelectOnRightClickChanged));

        public static Boolean GetSelectOnRightClick(DependencyObject d)
        {
            return (Boolean)d.GetValue(SelectOnRightClickProperty);
        }

        public static void SetSelectOnRightClick(DependencyObject d, Boolean value)
        {
            d.SetValue(SelectOnRightClickProperty, value);
        }

        private static void OnSelectOnRightClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeView tree = d as TreeView;

            if (tree == null)
            {
                return;
            }

            // Only changes run this, so a repeated true does not add a second handler; removal
            // matches because both delegates wrap the same static method.
            if ((Boolean)e.NewValue)
            {
                tree.AddHandler(UIElement.PreviewMouseRightButtonDownEvent,
                            new MouseButtonEventHandler(OnPreviewTreeViewMouseRightButtonDown));
            }
            else
            {
                tree.RemoveHandler(UIElement.PreviewMouseRightButtonDownEvent,
                                new MouseButtonEventHandler(OnPreviewTreeViewMouseRightButtonDown));
            }
        }

        private static void OnPreviewTreeViewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element hit, such as a TextBlock inside the item's
            // header.
            if (!(e.OriginalSource is DependencyObject dependencyObject)) return;

            TreeViewItem treeViewItem = VisualTree.FindAssignableParent<TreeViewItem>(dependencyObject);

            // When a TreeViewItem gets focus it selects itself. A click outside any item finds
            // none and nothing happens. The event is not marked handled, so the right click still
            // goes on to other handlers.
            treeViewItem?.Focus();
        }
    }
}
