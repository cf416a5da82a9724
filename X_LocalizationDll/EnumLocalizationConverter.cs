/*
 * Shows enum values as localized text by passing every conversion to ObjectLocalizationConverter,
 * which looks up a key of the form type name, slash, value.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Braveren.LocalizationTools
{
	public class EnumLocalizationConverter : EnumConverter
	{
		public EnumLocalizationConverter(Type type)
			: base(type)
		{
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return new ObjectLocalizationConverter().ConvertToString(context, culture, value);
		}
	}
}
