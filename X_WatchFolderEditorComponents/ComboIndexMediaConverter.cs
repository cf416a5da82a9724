/*
 * Maps a watch folder's media flags to a combo box index and back for a WPF binding. Convert masks
 * the options down to the audio, picture and video bits, so other bits never change the index, and
 * ConvertBack returns media bits only. Indexes 0 to 4 mean audio, video, picture, all and none.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Braveren.TaltaNia.AssetWatcherService;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// Converts the media options of a watch folder to the index of the entry
    /// in the options list and back.
    /// </summary>
    internal class ComboIndexMediaConverter : IValueConverter
    {
        private const FolderWatcherOptions NoMedia = 0;

        private const FolderWatcherOptions AllMedia =
            FolderWatcherOptions.WatchAudioFiles | FolderWatcherOptions.WatchPictureFiles | FolderWatcherOptions.WatchVideoFiles;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var options = (FolderWatcherOptions)value;
            // Only a single kind, all three kinds or no media has an index; a pair such as audio
            // plus video falls to the default.
            switch (options & AllMedia)
            {
                case FolderWatcherOptions.WatchAudioFiles:
                    return 0;
                case FolderWatcherOptions.WatchVideoFiles:
                    return 1;
                case FolderWatcherOptions.WatchPictureFiles:
                    return 2;
                case AllMedia:
                    return 3;
                case NoMedia:
                    return 4;
                default:
                    // Binding.DoNothing leaves the target as it is, so the combo keeps its
                    // previous selection.
                    return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = (int)value;
            switch (index)
            {
                case 0:
                    return FolderWatcherOptions.WatchAudioFiles;
                case 1:
                    return FolderWatcherOptions.WatchVideoFiles;
                case 2:
                    return FolderWatcherOptions.WatchPictureFiles;
                case 3:
                    return AllMedia;
                case 4:
                    return NoMedia;
                default:
                    // An index outside 0 to 4, such as -1 when nothing is selected, leaves the
                    // source property untouched.
                    return Binding.DoNothing;
            }
        }
    }
}
