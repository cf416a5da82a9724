/*
 * Binding converter that turns a text flow mode into a fixed English phrase naming the horizontal
 * and vertical reading directions, such as "Right to Left, Top to Bottom". A null value or a
 * target type other than string gives an empty string. So does any mode outside the eight listed
 * cases, because modeString keeps its initial value. Converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
	[ValueConversion(typeof(BraverenFontAttributeTextFlowModes), typeof(string))]
	public class TextFlowModeToString : IValueConverter
	{
		#region IValueConverter Members

		public Object Convert(Object value, Type targetType, 
							Object parameter, CultureInfo cultureInfo)
		{
			if (value == null || targetType != typeof(string ))
			{
				// Returning an empty string rather than null gives string targets a value even
				// when no mode can be shown.
				return "";
			}

			BraverenFontAttributeTextFlowModes mode = (BraverenFontAttributeTextFlowModes) value;
			string modeString = "";
			switch( mode )
			{
				case BraverenFontAttributeTextFlowModes.LeftRightTopBottom :
					modeString = "Left to Right, Top to Bottom";
					break;
				case BraverenFontAttributeTextFlowModes.RightLeftTopBottom :
					modeString = "Right to Left, Top to Bottom";
					break;
				case BraverenFontAttributeTextFlowModes.LeftRightBottomTop :
					modeString = "Left To Right, Bottom to Top";
					break;
				case BraverenFontAttributeTextFlowModes.RightLeftBottomTop :
					modeString = "Right to Left, Bottom to Top";
					break;
				case BraverenFontAttributeTextFlowModes.TopBottomLeftRight :
					modeString = "Top to Bottom, Left to Right";
					break;
				case BraverenFontAttributeTextFlowModes.BottomTopLeftRight :
					modeString = "Bottom to Top, Left to Right";
					break;
				case BraverenFontAttributeTextFlowModes.TopBottomRightLeft :
					modeString = "Top to Bottom, Right to Left";
					break;
				case BraverenFontAttributeTextFlowModes.BottomTopRightLeft :
					modeString = "Bottom to Top, Right to Left";
					break;
			}
			return modeString;
		}

		public Object ConvertBack(Object value, Type targetType, 
								Object parameter, CultureInfo culture)
		{
			throw new NotSupportedException(); 
		}

		#endregion
	}
}
