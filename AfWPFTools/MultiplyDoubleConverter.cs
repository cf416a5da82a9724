/*
 * Multiplies a double by a scale in Convert and divides by it in ConvertBack. The scale is the
 * Scale property unless a string parameter overrides it.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(double), typeof(double))]
   public class MultiplyDoubleConverter : IValueConverter
   {
      private double _scale = 1;

      public double Scale
      {
         get { return _scale; }
         set { _scale = value; }
      }

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         var scale = Scale;
         if(parameter is string)
         {
            // Parsed with the invariant culture, so "0.5" works in any locale. Text that isn't a
            // number throws.
            scale = double.Parse((string)parameter, CultureInfo.InvariantCulture);
         }
         return scale * (double)value;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         var scale = Scale;
         if (parameter is string)
         {
            scale = double.Parse((string)parameter, CultureInfo.InvariantCulture);
         }
         // With a scale of 2, 10 converts to 20 and back to 10. A scale of 0 gives infinity or NaN
         // instead of an exception.
         return (double)value / scale;
      }
   }
}
