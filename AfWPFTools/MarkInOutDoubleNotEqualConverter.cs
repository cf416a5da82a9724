/*
 * Returns Visible when the first two bound values differ by at least 0.0001, and Collapsed when
 * they are closer. A boolean third value can force the result through the string parameter.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class MarkInOutDoubleNotEqualConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check if the third value forces the result regardless of the comparison.
            if (parameter is String && values != null && values.Length == 3)
            {
                // Each parameter word forces a result only when the third value matches its True
                // or False prefix; otherwise the comparison below still runs.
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
            // Unreadable input, such as null, a non-numeric string or fewer than two values, gives
            // Collapsed here just as in the equality converter, so this result is not its
            // opposite.
            if (values == null || values.Length < 2 || !double.TryParse(System.Convert.ToString(values[0]), out double1) || !double.TryParse(System.Convert.ToString(values[1]), out double2))
            {
                return Visibility.Collapsed;
            }
            // For example, 2.5 and 2.5002 differ by 0.0002 and show, while 2.5 and 2.50005 stay
            // collapsed.
            if (Math.Abs(double1 - double2) >= 0.0001)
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
