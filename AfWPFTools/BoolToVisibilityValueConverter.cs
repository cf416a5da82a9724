/*
 * Maps a bool to Visible or to a hidden state for WPF bindings, and maps a Visibility back to a
 * bool.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Converts from bool into Visibility (false means Collapsed, true means Visible), vice versa
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityValueConverter : IValueConverter
    {
        public bool UseHiddenState { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-null converter parameter, whatever its value, selects Hidden just as
            // UseHiddenState does; otherwise false gives Collapsed, which also gives up the layout
            // space.
            Visibility unsetState = (UseHiddenState || parameter != null) ? Visibility.Hidden : Visibility.Collapsed;
            // The value must be a boxed bool; null or any other type makes the cast throw.
            return (bool)value ? Visibility.Visible : unsetState;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both map back to false.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
