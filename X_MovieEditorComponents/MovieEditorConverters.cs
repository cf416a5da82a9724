using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The height of a clip's transition (peel) area from the clip's height and the transition's
    /// width: the area is as high as it is wide, up to the clip's height.
    /// </summary>
    public class TransitionAreaHeightWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double height = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
            double width = System.Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
            return Math.Max(0.0, Math.Min(height, width));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The height of a track's audio (volume) area from the track's height, whether the video part
    /// is shown and whether the audio part is shown: audio shares the height with video, fills it
    /// alone, or has none.
    /// </summary>
    public class AudioHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double height = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
            bool isVideoShown = (bool)values[1];
            bool isAudioShown = (bool)values[2];
            if (!isAudioShown)
                return 0.0;
            return isVideoShown ? height / 2 : height;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
