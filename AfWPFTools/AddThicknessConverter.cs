using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
  /// <summary>
  /// Adds two Thickness values side by side. Both must already be Thickness objects. Plain text in
  /// ConverterParameter arrives as a string, and then Binding.DoNothing leaves the target
  /// unchanged.
  /// </summary>
  public class AddThicknessConverter : IValueConverter
  {
    public object Convert(object value, Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      if (!(value is Thickness) || !(parameter is Thickness))
        return Binding.DoNothing;
      Thickness value1 = (Thickness) value;
      Thickness value2 = (Thickness) parameter;

      return new Thickness(
          value1.Left + value2.Left,
          value1.Top + value2.Top,
          value1.Right + value2.Right,
          value1.Bottom + value2.Bottom);
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
