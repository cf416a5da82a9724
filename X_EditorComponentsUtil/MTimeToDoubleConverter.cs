using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Util
{
    [ValueConversion(typeof(MTime), typeof(double))]
    public class MTimeToDoubleConverter : IValueConverter
    {
        /// <summary>
        /// Only double targets are accepted. Null, other types and NaN seconds all convert to 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
                throw new InvalidOperationException("The target must be a Double!");


            // do not split up in 2 if
            // if value is not-null and not MTime, this will throw an exception that go masked and lost => no log!
            if (value is MTime)
            {
                MTime dur = (MTime)value;
                return double.IsNaN(dur.Seconds) 
                    ? 0 
                    : (double) dur; // implicit cast MtoDouble
            }
            else
            {
                // nothing found, assuem duration is zero
                return 0.0;
            }
        }

        public object ConvertBack(object value,
            Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(MTime))
                throw new InvalidOperationException("The target must be a Double!");

            return new MTime(System.Convert.ToDouble(value));
        }
    }
}
