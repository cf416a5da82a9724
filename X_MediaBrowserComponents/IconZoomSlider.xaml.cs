/*
 * Code-behind for the icon zoom controls of the media library. Two buttons change how many items
 * fit in a row, within the model's display size limits, and a slider drag sets the model's zooming
 * flag. Each handler expects the DataContext to be a MediaLibraryView whose Model implements
 * IMediaLibraryModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public partial class IconZoomSlider : UserControl
    {
        public IconZoomSlider()
        {
            InitializeComponent();
        }

        #region event handler

        private void OnMoreItemsButtonClicked(object sender, RoutedEventArgs e)
        {
            var view = DataContext as MediaLibraryView;
            var tVModelFilter = view.Model as IMediaLibraryModel;
            // More items per row means smaller items, so a step is only taken while the current
            // size is still above the minimum.
            if (tVModelFilter.ItemDisplaySize > tVModelFilter.ItemDisplayMinSize)
            {
                view.ItemsPerRow += 1;
            }
        }

        private void OnFewerItemsButtonClicked(object sender, RoutedEventArgs e)
        {
            var view = DataContext as MediaLibraryView;
            var tVModelFilter = view.Model as IMediaLibraryModel;
            // Fewer items per row means larger items, so a step is only taken while the current
            // size is still below the maximum.
            if (tVModelFilter.ItemDisplaySize < tVModelFilter.ItemDisplayMaxSize)
            {
                view.ItemsPerRow -= 1;
            }
        }

        /// <summary>
        /// IsZooming stays true from the start of a drag to its end, which DragCompleted resets.
        /// </summary>
        void OnSliderDragStarted(object sender, DragStartedEventArgs e)
        {
            SetLibraryIsZooming(true);
        }

        void OnSliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            SetLibraryIsZooming(false);
        }

        #endregion

        #region helper

        void SetLibraryIsZooming(bool isZooming)
        {
            var view = DataContext as MediaLibraryView;
            IMediaLibraryModel filter = view.Model as IMediaLibraryModel;
            filter.IsZooming = isZooming;
        }

        #endregion
    }
}
