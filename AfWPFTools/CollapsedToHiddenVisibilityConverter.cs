/*
 * Turns Collapsed into Hidden in Convert, so the element keeps its layout space. ConvertBack turns
 * every non-Visible value into Collapsed, and Visible passes through both ways.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class CollapsedToHiddenVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility collapsedValue = Visibility.Hidden;

            // Only a boxed Visibility is converted. Null or any other type yields UnsetValue,
            // which lets the binding fall back.
            if (value == null || value.GetType() != typeof(Visibility))
                return DependencyProperty.UnsetValue;


            return ((Visibility)value) == Visibility.Visible ? Visibility.Visible : collapsedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility collapsedValue = Visibility.Collapsed;

            if (value == null || value.GetType() != typeof(Visibility))
                return DependencyProperty.UnsetValue;

            // Hidden and Collapsed both come back as Collapsed.
            return ((Visibility)value) == Visibility.Visible ? Visibility.Visible : collapsedValue;

        }

        #endregion
    }
}
