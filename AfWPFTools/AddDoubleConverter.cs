/*
 * Returns the parameter as an offset plus the bound double times ParamMultiplyer, for one-way
 * bindings; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
  [ValueConversion(typeof (double), typeof (double))]
  public class AddDoubleConverter : IValueConverter
  {
    double _paramMultiplyer = 1.0;
    public double ParamMultiplyer
    {
      get { return _paramMultiplyer; }
      set { _paramMultiplyer = value; }
    }
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
    {
      double paramValue=0.0;
      // Only a string parameter counts, parsed with invariant culture; anything else leaves the
      // offset at 0. Value 10, multiplier 0.5 and parameter "4" give 4 + 5 = 9.
      if (parameter is string)
        paramValue = double.Parse((string) parameter, CultureInfo.InvariantCulture);
      return paramValue + (double) value*ParamMultiplyer;
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
