/*
 * Checking this group check box also makes its enclosing TreeViewItem the focused element in that
 * item's focus scope. With no such ancestor, it behaves like the base class.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;

using System.Windows.Input;
namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal class GroupTreeCheckBox : GroupCheckBox
    {
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            var tvi = VisualTree.FindAssignableParent<TreeViewItem>(this);
            if (tvi != null)
            {
                DependencyObject fscope = FocusManager.GetFocusScope(tvi);
                FocusManager.SetFocusedElement(fscope, tvi);
            }
        }
    }
}
