/*
 * Binding converter that turns a FontFamily into a display name. A FontFamilyWithDisplayName gives
 * its DisplayName. Otherwise it uses the family name for the converter culture's language, then
 * the first available name, then an empty string. Converting back returns UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Globalization;
using System.Collections.Generic;

namespace Braveren.AppFramework.WPF
{
	[ValueConversion(typeof(System.Windows.Media.FontFamily), typeof(string))]
	public class FontFamilyToNameString : IValueConverter
	{
		#region IValueConverter Members

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo cultureInfo)
		{
			if (value == null || targetType != typeof(string))
			{
				return null;
			}
			
			if ( value is FontFamilyWithDisplayName )
			{
				return (value as FontFamilyWithDisplayName).DisplayName; 
			}

			FontFamily font = (System.Windows.Media.FontFamily)value;

			// The language key comes from the converter culture's name, so the chosen name follows
			// the binding's culture.
			XmlLanguage enUs = XmlLanguage.GetLanguage( cultureInfo.Name );
			LanguageSpecificStringDictionary languages = font.FamilyNames;
			if ( languages.ContainsKey( enUs ) )
			{
				return languages[enUs];
			}

			if ( languages.Count > 0 )
			{
				foreach ( KeyValuePair<XmlLanguage, string> pair in languages )
				{
					return pair.Value;
				}
			}

			return "";
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}

		#endregion
	}
}
