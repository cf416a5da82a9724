/*
 * Turns a double into a CornerRadius of half that value. The radius goes on all corners, or only
 * on the corners chosen by a CornerRadiusValueConverterParam bit mask in the parameter, and
 * ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(double), typeof(CornerRadius))]
   public class DoubleToCornerRadiusValueConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Value must be a boxed double. Halving means a height of 30 gives a radius of 15, so the
         // two short ends become fully round.
         double radius = (double)value / 2;
         if (parameter == null)
         {
            return new CornerRadius(radius);
         }
         else
         {
            // Corners whose bit is clear stay at zero. With a mask of BottomLeft|BottomRight and
            // 30 in, only the two bottom corners get 15.
            CornerRadius calculatedValue = new CornerRadius(0);
            CornerRadiusValueConverterParam inValidCornersFlag = (CornerRadiusValueConverterParam)parameter;            
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.TopLeft) != 0)
            {
               calculatedValue.TopLeft = radius;
            }
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.TopRight) != 0)
            {
               calculatedValue.TopRight = radius;
            }
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.BottomLeft) != 0)
            {
               calculatedValue.BottomLeft = radius;
            }
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.BottomRight) != 0)
            {
               calculatedValue.BottomRight = radius;
            }
            return calculatedValue;
         }           
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }
   }
}
