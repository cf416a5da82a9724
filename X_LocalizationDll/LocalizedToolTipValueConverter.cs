/*
 * A one-way WPF binding converter that turns a bound object into tooltip text. It searches the
 * value's type, including inherited attributes, for a LocalizedToolTipProviderAttribute that names
 * a TypeConverter. If found, it uses that converter. Otherwise LocalizedToolTipConverter looks up
 * "<Type>/<value>-toolTip" and returns null when the entry is missing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Braveren.LocalizationTools
{
	public class LocalizedToolTipValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var localizedToolTipProviderAttribute = value.GetType().GetCustomAttributes(typeof(LocalizedToolTipProviderAttribute), true).FirstOrDefault() as LocalizedToolTipProviderAttribute;
			if (localizedToolTipProviderAttribute != null &&
				localizedToolTipProviderAttribute.LocalizedToolTipProviderType != null &&
				typeof(TypeConverter).IsAssignableFrom(localizedToolTipProviderAttribute.LocalizedToolTipProviderType))
			{
				Type converterType = localizedToolTipProviderAttribute.LocalizedToolTipProviderType;
				// The provider type needs a public parameterless constructor, and a new instance
				// is created on every conversion.
				TypeConverter converter = (TypeConverter)Activator.CreateInstance(converterType);
				return converter.ConvertToString(value);
			}
			
			return new LocalizedToolTipConverter().ConvertToString(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
