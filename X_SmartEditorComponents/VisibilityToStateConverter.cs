/*
 * Maps a Visibility to a boxed int state for bindings: 1 for Visible, 0 for Hidden or Collapsed;
 * it converts one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class VisibilityToStateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // The cast throws when value is null or is not a Visibility.
            Visibility visibility = (Visibility)value;
            switch ( visibility )
            {
                case Visibility.Visible:
                    return 1;
                case Visibility.Hidden:
                case Visibility.Collapsed:
                    return 0;
                // Reached only by values outside the three defined members.
                default:
                    return null;
            }
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
