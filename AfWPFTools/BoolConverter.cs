/*
 * Maps a bound value to one of three configurable objects: OnTrue for true, OnFalse for false, and
 * OnFailed when the value is not a bool. Deriving from DependencyObject lets the three outputs be
 * stored as dependency properties, each defaulting to null; ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
  [ValueConversion(typeof(bool), typeof(object))]
  public class BoolConverter : DependencyObject, IValueConverter
  {
    /// <summary>
    /// Result for a true value; stays null until set, like the other two outputs.
    /// </summary>
    public static readonly DependencyProperty OnTrueProperty =
            DependencyProperty.Register(
                "OnTrue",
                typeof(object),
                typeof(BoolConverter),
                new FrameworkPropertyMetadata(null));

    public object OnTrue
    {
      get
      {
        return GetValue(OnTrueProperty);
      }
      set
      {
        SetValue(OnTrueProperty, value);
      }
    }

    public static readonly DependencyProperty OnFalseProperty =
            DependencyProperty.Register(
                "OnFalse",
                typeof(object),
                typeof(BoolConverter),
                new FrameworkPropertyMetadata(null));

    public object OnFalse
    {
      get
      {
        return GetValue(OnFalseProperty);
      }
      set
      {
        SetValue(OnFalseProperty, value);
      }
    }

    /// <summary>
    /// Result for anything that is not a bool, null included, so a binding that has no value yet
    /// still gets a defined output.
    /// </summary>
    public static readonly DependencyProperty OnFailedProperty =
      DependencyProperty.Register(
      "OnFailed",
      typeof(object),
      typeof(BoolConverter),
      new FrameworkPropertyMetadata(null));

    public object OnFailed
    {
      get
      {
        return GetValue(OnFailedProperty);
      }
      set
      {
        SetValue(OnFailedProperty, value);
      }
    }

    #region IValueConverter Members

    public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
    {
      if (value != null && value is bool)
      {
        // A boxed false picks OnFalse and true picks OnTrue; the property is read on each call, so
        // a change takes effect at the next conversion.
        return !(bool)value ? OnFalse : OnTrue;
      }
      else
      {
        return OnFailed;
      }
    }

    public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
    #endregion

  }

}
