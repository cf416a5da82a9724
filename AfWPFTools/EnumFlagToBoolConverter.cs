/*
 * Reports whether an enum value shares any bit with the member named by the string parameter.
 * ConvertBack returns UnsetValue, so nothing is written back.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(Enum), typeof(bool))]
   public class EnumFlagToBoolConverter : IValueConverter
   {
      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if (value == null || !typeof(Enum).IsAssignableFrom(value.GetType()))
         {
            return System.Windows.DependencyProperty.UnsetValue;
         }
         if (parameter == null || !(parameter is string))
         {
            return System.Windows.DependencyProperty.UnsetValue;
         }
         // The name is parsed against the value's own enum type, and both sides are unboxed as
         // int, so the enum must have an int underlying type. For example, Read|Write with "Write"
         // gives true.
         return ((int)Enum.Parse(value.GetType(), parameter as string) & (int)value) != 0;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         return System.Windows.DependencyProperty.UnsetValue;
      }

      #endregion
   }
}
