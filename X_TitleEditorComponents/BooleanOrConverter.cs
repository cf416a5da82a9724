using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// A MultiValueConverter that performs a BooleanOr
	/// </summary>
	public class BooleanOrConverter : IMultiValueConverter
	{
		/// <summary>
		/// Returns true as soon as any value is true; an empty values array yields false. A value
		/// that is neither UnsetValue nor a Boolean makes the cast throw.
		/// </summary>
		public object Convert(
		object[] values,
		Type targetType,
		object parameter,
		System.Globalization.CultureInfo culture
		)
		{
			foreach (object value in values)
			{
				Boolean result = false;
				// convert DependencyProperty.UnsetValue to false
				if (value != DependencyProperty.UnsetValue)
				{
					result = (Boolean)value;
				}

				// as soon as one value is true, stop evaluating and return true
				if (result == true)
				{
					return true;
				}
			}

			// only if all the bound values are false, return false
			return false;
		}

		/// <summary>
		/// The result is computed from several sources, so it cannot be split back into them.
		/// </summary>
		public object[] ConvertBack(
			object value,
			Type[] targetTypes,
			object parameter,
			System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
