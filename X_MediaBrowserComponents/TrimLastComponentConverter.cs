/*
 * Binding converter that keeps a slash-separated path up to and including its last slash, dropping
 * the final component.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	[ValueConversion(typeof(string), typeof(string))]
	class TrimLastComponentConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string fullPath = (string) value;
			int slashPos = fullPath.LastIndexOf("/");
			if (slashPos >= 0)
			{
				// The slash is kept: "media/clips/a.mov" becomes "media/clips/", while a path
				// without slashes comes back unchanged.
				return fullPath.Substring(0, slashPos+1);
			}
			return fullPath;
		}

		/// <summary>
		/// The conversion is one-way; converting back always yields null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Not needed
			return null;
		}

		#endregion
	}
}
