/*
 * Maps an item count to visibility for a binding: null or zero collapses the element and any other
 * count shows it. Conversion goes one way only.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DesktopNS
{
    public class ItemsCountToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            // A non-null value that is not a boxed int throws InvalidCastException.
            var count = (int)value;
            if (count == 0)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
