/*
 * Multi-value converter that maps a normalized point and a pixel size to one canvas coordinate,
 * coordinate * size + Offset. The parameter "Vertical" picks Y, and anything else picks X.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	public class BraverenColorWheelToCanvasPosition : IMultiValueConverter
	{
		public double Offset { get; set; }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Returns 0 unless it gets exactly a Point followed by a double.
			if (values == null || values.Count() != 2) return 0;
			if (!(values[1] is double)) return 0;
			var size = (double)values[1];

			var objectTmp = values[0];
			if (!(objectTmp is Point)) return 0;
			var point = (Point)objectTmp;

			if (parameter is string && parameter as string == "Vertical")
			{
				return point.Y * size + Offset;
			}

			return point.X * size + Offset;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// No need for this one, don't implement it 
			return null;
		}
	}
}
