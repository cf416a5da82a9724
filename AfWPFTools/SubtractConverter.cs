/*
 * Subtracts every later binding value from the first and raises the result to at least MinValue.
 * Each value may be a double or a string that parses as one; anything else counts as zero.
 */
using System;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Subtracts two values. Inputs can be doubles or parect strings.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class SubtractConverter : IMultiValueConverter
    {
        public double MinValue { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With fewer than two values there is nothing to subtract, so the binding receives
            // null.
            if (values.Length < 2)
                return null;

            double toRet = 0;
            if (values[0] is double)
                toRet = (double)values[0];
            else
            {
                double val;
                // TryParse uses the current culture, not the culture argument; a null or
                // unparsable string leaves the start at 0.
                if (Double.TryParse(values[0] as string, out val))
                    toRet = val;
            }

            int len = values.Length;
            for (int i = 1; i < len; i++)
            {
                object cur = values[i];
                if (cur is double)
                    toRet -= (double)cur;
                else
                {
                    double val;
                    if (Double.TryParse(cur as string, out val))
                        toRet -= val;
                }
            }
            // Example: the values 100, "30" and 25 give 45, and with MinValue 50 the result
            // becomes 50.
            return Math.Max(toRet, MinValue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
