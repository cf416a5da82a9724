/*
 * Converts a bound number to an MTime and back, and throws InvalidOperationException for any other
 * target type.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// double to MTime converter
    /// </summary>

    [ValueConversion(typeof(double), typeof(MTime))]
    public class DoubleToMTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(MTime))
            {
                throw new InvalidOperationException("The target must be a MTime!");
            }

            return new MTime(System.Convert.ToDouble(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                throw new InvalidOperationException("The target must be a Double!");
            }

            // Both a NaN time and a value that is not an MTime come back as 0.
            if (value is MTime)
            {
                MTime mt = (MTime)value;

                if (Double.IsNaN(mt.Seconds))
                    return (Double)0;

                // This uses MTime's explicit conversion to double.
                return (Double)mt;
            }

            return (Double)(0);
        }
    }
}
