/*
 * Combines several bound booleans into one bool with AND or OR, optionally negating the first
 * input and the result. It supports only bool targets and one-way use.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.TextFormatting;

namespace Braveren.AppFramework.WPF
{
    public class BooleanMultiConverter : IMultiValueConverter
    {
        public bool AndOperation { get; set; }
        public bool InvertResult { get; set; }
        public bool IsInvertFirstValue { get; set; }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("Designed to convert to bool but not to " + targetType.Name);
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            // Any input that is still unset yields false before InvertResult is applied, so the
            // result stays false even when inverting.
            if (values.Length > 0 && values.Contains(DependencyProperty.UnsetValue))
            {
                return false;
            }
            if (IsInvertFirstValue == true)
            {
                // The first input must be a bool, or the result is false. Its negation is written
                // back into the values array itself.
                bool? firstValue = values[0] as bool?;
                if (firstValue != null)
                {
                    values[0] = !firstValue;
                }
                else
                {
                    return false;
                }
            }
            // Every element must be a bool, or Cast throws. An empty array gives false in both
            // modes, which InvertResult turns into true.
            bool isTrue;
            if (AndOperation)
            {
                isTrue = values.Length > 0 && !values.Cast<bool>().Contains(false);
            }
            else
            {
                isTrue = values.Length > 0 && values.Cast<bool>().Contains(true);
            }
            // For {true, false}, AND gives false and OR gives true, and InvertResult flips either.
            return InvertResult ? !isTrue : isTrue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
