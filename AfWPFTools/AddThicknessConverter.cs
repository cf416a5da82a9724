/*
 * Adds a Thickness passed as the converter parameter to a bound Thickness, side by side, for
 * one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
  public class AddThicknessConverter : IValueConverter
  {
    public object Convert(object value, Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      // If either side is not a Thickness, Binding.DoNothing is returned and the target keeps its
      // value. Value (1,2,3,4) plus parameter (10,0,10,0) gives (11,2,13,4).
      if (!(value is Thickness) || !(parameter is Thickness))
        return Binding.DoNothing;
      Thickness thickness = (Thickness) value;
      Thickness added = (Thickness) parameter;

      return new Thickness(
          thickness.Left + added.Left,
          thickness.Top + added.Top,
          thickness.Right + added.Right,
          thickness.Bottom + added.Bottom);
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
