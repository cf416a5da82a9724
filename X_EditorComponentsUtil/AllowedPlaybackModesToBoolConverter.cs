/*
 * Turns a list of allowed playback display modes into a bool for a WPF binding: true when the mode
 * given as the converter parameter is in the list, or when there is no list.
 */
namespace Braveren.NGStudio.EditorComponents.Util
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Braveren.TaltaNia;
    using System.Windows.Data;
    public class AllowedPlaybackModesToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable<PlaybackDisplayMode> modeList = value as IEnumerable<PlaybackDisplayMode>;
            PlaybackDisplayMode parameterMode;

            // The parameter's runtime type must be exactly PlaybackDisplayMode, so a string or
            // boxed int naming the same mode fails this check and gives false.
            if (parameter != null && parameter.GetType() == typeof(PlaybackDisplayMode))
            {
                parameterMode = (PlaybackDisplayMode)parameter;
            }
            else
            {
                return false; // the converter should never get a wrong parameter, but if it does, for safety, always return false
            }

            // A null value, or one that is not an IEnumerable<PlaybackDisplayMode>, allows every
            // mode, while an empty list gives false. For example, the list {A, B} gives true for B
            // and false for C.
            return (modeList == null || (modeList.Count() > 0 && modeList.Contains(parameterMode)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
