/*
 * Code-behind for a user control. It passes the tree view's selected item to its TestViewerModel
 * data context and stores null when the item is not a Checkable.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.DevTools
{
    public partial class TestViewer : UserControl
    {
        public TestViewer()
        {
            InitializeComponent();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = this.DataContext as TestViewerModel;
            if (vm != null)
            {
                vm.SelectedItem = e.NewValue as Checkable;
            }
        }
    }
}
