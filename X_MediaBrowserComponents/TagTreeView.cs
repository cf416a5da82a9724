using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// The tree of the hierarchical tag editor: a drag-and-drop tree whose containers are
    /// TagTreeViewItems.
    /// </summary>
    class TagTreeView : BraverenTreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TagTreeViewItem();
        }
    }

    /// <summary>
    /// The check box of one tag in the hierarchical tag editor; its DataContext is the Tag.
    /// </summary>
    public class TagSelectCheckBox : System.Windows.Controls.CheckBox
    {
    }

    /// <summary>
    /// Picks the order of the tag list: it offers the TagListSortOrder values and shows and sets
    /// the tag editor model's ActiveSortOrder.
    /// </summary>
    public class TagEditorSortControl : System.Windows.Controls.ComboBox
    {
        public TagEditorSortControl()
        {
            ItemsSource = System.Enum.GetValues(typeof(Braveren.NGStudio.Api.TagListSortOrder));
            SetBinding(SelectedItemProperty, new System.Windows.Data.Binding("ActiveSortOrder"));
        }
    }
}
