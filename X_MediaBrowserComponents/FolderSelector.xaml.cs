/*
 * Hosts a media-folders element supplied from outside. SetMediaFoldersControl makes it the child
 * of mediaFoldersBorder, replacing any earlier child, and OnLoaded does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for FolderSelector.xaml
    /// </summary>
    public partial class FolderSelector : UserControl
    {
        public FolderSelector()
        {
            InitializeComponent();
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        public void SetMediaFoldersControl(UIElement mediaFoldersControl)
        {
            this.mediaFoldersBorder.Child = mediaFoldersControl;
        }
    }
}
