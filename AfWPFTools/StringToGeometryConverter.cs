using System;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;


namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Implements a value converter for turning a string into a Geometry object. This converter
    /// requires that the geometry be defined as a static resource in xaml, so this converter
    /// just returns the named resource.
    /// </summary>
    public class StringToGeometryConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not a string, or code running without a WPF Application, yields null
        /// rather than a lookup.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TryFindResource returns null for an unknown key instead of throwing.
            if(value is string && System.Windows.Application.Current != null)
                return System.Windows.Application.Current.TryFindResource(value);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
