/*
 * Maps a bool to one of two integers and an integer back to a bool. An Int32Collection parameter
 * gives the false value first and the true value second; without it, 0 and 1 are used.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(bool), typeof(int), ParameterType=typeof(Int32Collection))]
   public class BoolToIntConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         int falseValue = 0;
         int trueValue = 1;
         Int32Collection colValue = parameter as Int32Collection;
         if (colValue != null)
         {
            falseValue = colValue[0];
            trueValue = colValue[1];
         }
         // Value must be a boxed bool. With parameter 5,9, true gives 9 and false gives 5.
         return (bool) value ?trueValue : falseValue;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         int falseValue = 0;
         Int32Collection colValue = parameter as Int32Collection;
         if (colValue != null)
         {
            falseValue = colValue[0];
            int trueValue = colValue[1];
         }
         // Only the false value maps back to false, so with 5,9 an input of 7 also gives true.
         return !((int) value == falseValue);
      }
   }
}
