using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   // This converter takes a boolean value and returns an int state index (1 for true, 0 for false). 
   // Note that it can be flipped if an "inv" is passed as a parameter
   [ValueConversion(typeof(bool), typeof(int))]
   public class BooleanToStateConverter : IValueConverter
   {
      /// <summary>
      /// Returns 1 for true and 0 for false. Passing "inv" as the parameter, in any letter case,
      /// swaps them.
      /// </summary>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {

         bool inv = false;
         if (parameter is string)
         {
            inv = (parameter as string).ToLower() == "inv";
         }
         if (value == null || value.GetType() != typeof(bool))
         {
            // A value that is not a bool leaves the target unchanged instead of writing 0.
            return Binding.DoNothing;
         }
         if (inv)
         {
            return ((bool)value == true) ? 0 : 1;
         }
         return ((bool)value == true) ? 1 : 0;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         bool inv = false;
         if (parameter is string)
         {
            inv = (parameter as string).ToLower() == "inv";
         }
         if (value == null || value.GetType() != typeof(int))
         {
            return Binding.DoNothing;
         }
         // Only 0 maps back to false (or to true with "inv"). Every other int counts as the
         // nonzero state.
         if ((int)value == 0)
         {
            return inv;
         }
         return !inv;
      }
   }
}
