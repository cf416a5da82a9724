using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Passive items will yield mouse clicks et al. This allows controls within the item to get them.
    /// </summary>
    public class BraverenPassiveTreeViewItem : TreeViewItem
    {
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The base handler marks the press handled, so the flag is cleared afterwards to let
            // the press continue routing.
            base.OnMouseLeftButtonDown(e);
            // Make sure that the unhandled press doesn't go up the tree.
            e.Handled = false;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new BraverenPassiveTreeViewItem();
        }
    }
}
