/*
 * Code-behind for a WPF user control that builds its markup in the constructor and reads its data
 * context as a media library model.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public partial class GroupSortMenus : UserControl
    {
        #region Construction

        public GroupSortMenus()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Private Methods

        private IMediaLibraryModel LibModel
        {
            // Yields null when the data context is unset or not an IMediaLibraryModel, because the
            // as cast does not throw.
            get { return this.DataContext as IMediaLibraryModel; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }


        #endregion
    }
}
