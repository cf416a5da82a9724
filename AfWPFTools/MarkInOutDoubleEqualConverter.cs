/*
 * Returns Visible when the first two bound values are numerically equal within 0.0001, and
 * Collapsed otherwise. An optional boolean third value can force the outcome, depending on the
 * string parameter.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class MarkInOutDoubleEqualConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check if the third value forces the result regardless of the comparison.
            if (parameter is String && values != null && values.Length == 3)
            {
                // The parameter words are FalseAlwaysShow, TrueAlwaysShow, FalseAlwaysHide and
                // TrueAlwaysHide. When the flag doesn't match the word's prefix, the comparison
                // below decides, so TrueAlwaysHide with false still compares.
                if (parameter as String == "FalseAlwaysShow" && values[2] is Boolean && !((Boolean)values[2]))
                {
                    return Visibility.Visible;
                }
                if (parameter as String == "TrueAlwaysShow" && values[2] is Boolean && (Boolean)values[2])
                {
                    return Visibility.Visible;
                }
                if (parameter as String == "FalseAlwaysHide" && values[2] is Boolean && !((Boolean)values[2]))
                {
                    return Visibility.Collapsed;
                }
                if (parameter as String == "TrueAlwaysHide" && values[2] is Boolean && (Boolean)values[2])
                {
                    return Visibility.Collapsed;
                }
            }
            double double1, double2;
            // Both values go through Convert.ToString and double.TryParse in the current culture,
            // so ints, doubles and numeric strings all work. Null, fewer than two values, or text
            // that isn't a number gives Collapsed.
            if (values == null || values.Length < 2 || !double.TryParse(System.Convert.ToString(values[0]), out double1) || !double.TryParse(System.Convert.ToString(values[1]), out double2))
            {
                return Visibility.Collapsed;
            }
            // For example, 1.0 and 1.00005 count as equal, while 1.0 and 1.0002 do not.
            if (Math.Abs(double1 - double2) < 0.0001)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
