/*
 * Turns objects into localized display text. The key is built from the value's full type name and
 * its ToString result; for example, value Red of type App.Color gives "App.Color/Red". Subclasses
 * resolve that key. ObjectLocalizationConverter checks an override dictionary or the dictionary
 * for the value's type, and returns the key when nothing matches. LocalizedToolTipConverter adds
 * "-toolTip" to the key and returns null when nothing matches.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Braveren.LocalizationTools
{
	public abstract class ObjectLocalizationConverterBase : TypeConverter
	{
		protected abstract string GetString(string localizedStringKey, object originalValue);

		private string GetValueText(object value)
		{
			string localizedStringKey = EncodeLocalizedStringKey(value);
			return GetString(localizedStringKey, value);
		}

		protected virtual string EncodeLocalizedStringKey(object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			return String.Format("{0}/{1}", value.GetType().FullName, value.ToString());
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// A null value or a target type other than string is handled by the base
			// TypeConverter.
			if (value != null && destinationType == typeof(string))
			{
				return GetValueText(value);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	public class ObjectLocalizationConverter : ObjectLocalizationConverterBase
	{
		Uri _overrideLocalizationDictionaryUri;

		public ObjectLocalizationConverter(Uri overrideLocalizationDictionaryUri)
		{
			_overrideLocalizationDictionaryUri = overrideLocalizationDictionaryUri;
		}

		public ObjectLocalizationConverter()
		{
		}

		protected override string GetString(string localizedStringKey, object originalValue)
		{
			if (originalValue == null)
				throw new ArgumentNullException("originalValue");
			// An override URI, when given, takes precedence over any attribute on the value's
			// type.
			Uri localizationUri = _overrideLocalizationDictionaryUri ?? LocalizationHelper.GetLocalizationDictionaryUri(originalValue.GetType());
			if (LocalizationHelper.ContainsString(localizedStringKey, localizationUri))
				return LocalizationHelper.GetString(localizedStringKey, localizationUri);
			return localizedStringKey;
		}
	}

	public class LocalizedToolTipConverter : ObjectLocalizationConverter
	{
		protected override string EncodeLocalizedStringKey(object value)
		{
			return base.EncodeLocalizedStringKey(value) + "-toolTip";
		}

		protected override string GetString(string localizedStringKey, object originalValue)
		{
			if (originalValue == null)
				throw new ArgumentNullException("originalValue");
			// This override does not use the override URI; it reads the dictionary for the value's
			// type.
			Uri localizationUri = LocalizationHelper.GetLocalizationDictionaryUri(originalValue.GetType());
			if (LocalizationHelper.ContainsString(localizedStringKey, localizationUri))
				return LocalizationHelper.GetString(localizedStringKey, localizationUri);
			return null;
		}
	}
}
