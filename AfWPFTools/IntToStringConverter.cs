/*
 * Formats an int between Prefix and Suffix, which default to parentheses. It returns an empty
 * string for 0 unless IsEmtyStringOn0 is turned off, and it converts one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
   public class IntToStringConverter : IValueConverter
   {
      public string Prefix
      {
         get;
         set;
      }

      public string Suffix
      {
         get;
         set;
      }

      public bool IsEmtyStringOn0
      {
         get;
         set;
      }

      public IntToStringConverter()
         :base()
      {
         Prefix = "(";
         Suffix = ")";
         IsEmtyStringOn0 = true;
      }

      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Anything that isn't a boxed int, including null, counts as 0. For example, 3 gives
         // "(3)", and null gives "" by default.
         var intValue = (value is int) ? (int)value : 0;
         if ((intValue == 0) && IsEmtyStringOn0)
         {
            return "";
         }
         return Prefix + intValue.ToString() + Suffix;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         return null;
      }

      #endregion
   }
}
