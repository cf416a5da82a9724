/*
 * Shell browser set up to list folders from the file system only, exposing the chosen folder as
 * SelectedShellFolder. When the base class reports a new selected item that is an SbShellItem, a
 * ShellFolder is built from its PIDL path. Any other new value, including null, leaves
 * SelectedShellFolder unchanged.
 */
using Braveren.AppFramework.WPF.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This class mangages a collection of shell providers and the shell items retreived from
    /// the providers.  The items are presented in an grouped list that is similar to the
    /// "places bar" in Windows Places.  
    /// </summary>
    [TemplatePart(Name = "PART_Selector", Type = typeof(Selector))]
    public class FolderSelectControl : ShellBrowseControl
    {
        public static readonly DependencyProperty SelectedShellFolderProperty;

        static FolderSelectControl()
        {
            SelectedShellFolderProperty = DependencyProperty.Register("SelectedShellFolder", typeof(ShellFolder), typeof(FolderSelectControl),
                                                                      new FrameworkPropertyMetadata(null));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FolderSelectControl), new FrameworkPropertyMetadata(typeof(FolderSelectControl)));
        }

        public FolderSelectControl()
        {
            // This configuration is set in the constructor, so a caller can still replace it after
            // construction.
            ShellBrowseConfig = ShellBrowseConfig.ShowFolder | ShellBrowseConfig.ShowFileSystemOnly;
        }

        public ShellFolder SelectedShellFolder
        {
            get { return (ShellFolder)GetValue(SelectedShellFolderProperty); }
            set { SetValue(SelectedShellFolderProperty, value); }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The same part is tried as both types, and because TreeView and ListBox are
            // unrelated, at most one of the two fields ends up non-null.
            object templateChild = GetTemplateChild("PART_Selector");
            m_SelectorTreeView = templateChild as TreeView;
            m_SelectorListBox = templateChild as ListBox;
        }

        protected override void OnSelectedShellItemChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handling runs first, before the folder is derived from the new item.
            base.OnSelectedShellItemChanged(e);

            var shellItem = e.NewValue as SbShellItem;
            if (shellItem != null)
            {
                // A new ShellFolder is created on each qualifying change, so SelectedShellFolder
                // never holds the same instance for two selections.
                SelectedShellFolder = new ShellFolder(shellItem.PIDL.Path, null);
            }
        }

        private TreeView m_SelectorTreeView;
        private ListBox m_SelectorListBox;
    }
}
