/*
 * Reads one side of a Thickness as a double and builds a Thickness back from a double, the reverse
 * of DoubleToThicknessConverter. A Dock parameter chooses the side; without one, Left is read and
 * all four sides are written.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(Thickness), typeof(double))]
   public class ThicknessToDoubleConverter : IValueConverter
   {
      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Non-Thickness input, including null, gives 0.0.
         if (!(value is Thickness))
            return 0.0;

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

         return ((Thickness)value).Left;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Only the chosen side is set and the others become zero, so writing back replaces the
         // whole source Thickness. For example, Thickness 1,2,3,4 with Dock.Right reads 3 and
         // writes back 0,0,3,0.
         if (parameter is Dock)
         {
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

      #endregion
   }
}
