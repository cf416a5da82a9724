/*
 * Wraps a caller-supplied function as a one-way multi-value converter. Convert hands all four of
 * its arguments straight to that function and returns its result.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;



namespace Braveren.AppFramework.WPF
{
   public class DelegateMultiValueConverter : IMultiValueConverter
   {
      #region IMultiValueConverter Members
      /// <summary>
      /// Set once by the constructor, which rejects null, so Convert never has to check it.
      /// </summary>
      private Func<object[], Type, object, CultureInfo, object> _conversionFunction;
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         return _conversionFunction.Invoke(values, targetType, parameter, culture);
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }
      #endregion 

      public DelegateMultiValueConverter(Func<object[], Type, object, CultureInfo, object> conversionFunction)
      {
         if (conversionFunction == null)
            throw new ArgumentNullException("conversionFunction");
         _conversionFunction = conversionFunction;
      }
   }
}
