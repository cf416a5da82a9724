/*
 * Maps a value within min..max to a point on a circle of radius 10 centred at (10, 10). An
 * ordinary range sweeps 278 degrees clockwise from the top.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    public class ValueMinMaxToPointConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (double)values[0];
            double min = (double)values[1];
            double max = (double)values[2];

            // True when the range is symmetric about zero, such as -10..10; each half then sweeps
            // 137 degrees from the top.
            bool centerPoint = (min + (max - min) / 2 == 0);

            double alfa;
            if (centerPoint)
                alfa = Math.Abs(val - min - (max - min) / 2) / ((max - min) / 2) * (360 - 86) / 2;
            else
                alfa = ((val - min) / (max - min)) * 278;

            alfa -= 90;
            // Converts degrees to radians, since this constant is pi/180.
            alfa *= 0.017453292519943295;
            
            double X;

            // Values at or below the midpoint mirror X, so -10 and 10 in -10..10 land at about
            // (3.2, 17.3) and (16.8, 17.3).
            if (centerPoint && val - min <= (max - min) / 2)
                X = 10 - 10 * Math.Cos(alfa);
            else
                X = 10 + 10 * Math.Cos(alfa);

            double Y = 10 + 10 * Math.Sin(alfa);
            
            return new Point(X, Y);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
