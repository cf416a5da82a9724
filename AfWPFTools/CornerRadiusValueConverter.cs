/*
 * Keeps the radius of the selected corners of a CornerRadius and sets the rest to zero. The
 * selection comes from a CornerRadiusValueConverterParam bit mask passed as the parameter, and
 * conversion is one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(CornerRadius), typeof(CornerRadius))]
   public class CornerRadiusValueConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if (parameter != null)
         {
            // A non-null parameter must be this mask type, and value must be a CornerRadius, or
            // the casts throw.
            CornerRadiusValueConverterParam inValidCornersFlag = (CornerRadiusValueConverterParam)parameter;
            CornerRadius initialValue = (CornerRadius)value;
            // Starting from zero leaves every corner whose bit is clear square. For example, mask
            // TopLeft|TopRight on a uniform radius of 4 gives 4 on both top corners and 0 on both
            // bottom corners.
            CornerRadius calculatedValue = new CornerRadius(0);
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.TopLeft) != 0)
            {
               calculatedValue.TopLeft = initialValue.TopLeft;
            }
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.TopRight) != 0)
            {
               calculatedValue.TopRight = initialValue.TopRight;
            }
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.BottomLeft) != 0)
            {
               calculatedValue.BottomLeft = initialValue.BottomLeft;
            }
            if ((inValidCornersFlag & CornerRadiusValueConverterParam.BottomRight) != 0)
            {
               calculatedValue.BottomRight = initialValue.BottomRight;
            }
            return calculatedValue;
         }
         // Without a parameter, the radius is passed on unchanged.
         return value;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }
   }
}
