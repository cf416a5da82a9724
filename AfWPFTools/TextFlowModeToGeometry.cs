/*
 * Binding converter that maps each text flow mode to a Geometry stored in the application's
 * resources under a key named for that mode. It returns null for a null value, a target type other
 * than Geometry, a mode outside the eight listed cases, a missing key, or a resource that is not a
 * Geometry. Converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
	[ValueConversion(typeof(BraverenFontAttributeTextFlowModes), typeof(System.Windows.Media.Geometry))]
	public class TextFlowModeToGeometry : IValueConverter
	{
		#region IValueConverter Members

		public Object Convert(Object value, Type targetType, 
							Object parameter, CultureInfo cultureInfo)
		{
			if (value == null || targetType != typeof(System.Windows.Media.Geometry))
			{
				return null;
			}

			BraverenFontAttributeTextFlowModes mode = (BraverenFontAttributeTextFlowModes) value;
			string resourceName = "";
			switch( mode )
			{
				case BraverenFontAttributeTextFlowModes.LeftRightTopBottom :
					resourceName = "Skin_TextFlowLeftRightTopBottom_Geometry";
					break;
				case BraverenFontAttributeTextFlowModes.RightLeftTopBottom :
					resourceName = "Skin_TextFlowRightLeftTopBottom_Geometry";
					break;
				case BraverenFontAttributeTextFlowModes.LeftRightBottomTop :
					resourceName = "Skin_TextFlowLeftRightBottomTop_Geometry";
					break;
				case BraverenFontAttributeTextFlowModes.RightLeftBottomTop :
					resourceName = "Skin_TextFlowRightLeftBottomTop_Geometry";
					break;
				case BraverenFontAttributeTextFlowModes.TopBottomLeftRight :
					resourceName = "Skin_TextFlowTopBottomLeftRight_Geometry";
					break;
				case BraverenFontAttributeTextFlowModes.BottomTopLeftRight :
					resourceName = "Skin_TextFlowBottomTopLeftRight_Geometry";
					break;
				case BraverenFontAttributeTextFlowModes.TopBottomRightLeft :
					resourceName = "Skin_TextFlowTopBottomRightLeft_Geometry";
					break;
				case BraverenFontAttributeTextFlowModes.BottomTopRightLeft :
					resourceName = "Skin_TextFlowBottomTopRightLeft_Geometry";
					break;
				default :
					return null; 
			}
			// Only Application.Current.Resources is searched; a window's or control's own
			// resources are not consulted.
			if ( Application.Current.Resources.Contains( resourceName ) == false )
			{
				return null; 
			}

			object geoObj = Application.Current.Resources[resourceName];
			// The type check keeps a same-named resource of another kind from reaching a Geometry
			// target.
			if ( geoObj is Geometry )
			{
				return geoObj;
			}

			return null;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw new NotSupportedException(); 
		}

		#endregion
	}
}
