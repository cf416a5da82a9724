/*
 * One-way WPF value converter that unboxes the bound value as an int; converting back throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class ActionStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws unless value is a boxed int.
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
