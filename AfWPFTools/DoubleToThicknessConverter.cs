/*
 * Builds a Thickness from a double and reads one side back. A Dock parameter chooses the single
 * side that gets the value; without one, all four sides get it.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(double), typeof(Thickness))]
   public class DoubleToThicknessConverter : IValueConverter
   {
      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {

         if (parameter is Dock)
         {
            // Thickness takes left, top, right and bottom in that order, so 5 with Dock.Top gives
            // 0,5,0,0. Bottom is handled by the default case.
            switch ((Dock)parameter)
            {
               case Dock.Left:
                  return new Thickness((double)value, 0, 0, 0);
               case Dock.Right:
                  return new Thickness(0, 0, (double)value, 0);
               case Dock.Top:
                  return new Thickness(0, (double)value, 0, 0);
               default:
                  return new Thickness(0, 0, 0, (double)value);

            }
         }
         return new Thickness((double)value);

      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // A non-Thickness input gives 0 instead of throwing.
         if (!(value is Thickness))
            return 0;

         if (parameter is Dock)
         {
            switch ((Dock)parameter)
            {
               case Dock.Left:
                  return ((Thickness)value).Left;
               case Dock.Right:
                  return ((Thickness)value).Right;
               case Dock.Top:
                  return ((Thickness)value).Top;
               default:
                  return ((Thickness)value).Bottom;

            }
         }
         // Without a Dock, only Left is read, which matches the uniform thickness Convert builds
         // in that case.
         return ((Thickness)value).Left;;
      }
   
      #endregion
   }
}
