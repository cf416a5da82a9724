/*
 * Maps points between a range of -180 to 180 on each axis and a unit range of 0 to 1, with Convert
 * going toward the unit range and ConvertBack reversing it; non-Point input falls back to the
 * centre of the respective range.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    [ValueConversion(typeof(Point), typeof(System.Windows.Point))]
    public class ModelRotatePointToControlPointConverter : IValueConverter

    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(System.Windows.Point)))
                throw new InvalidOperationException("The target must be a Point!");

            if (value is Point)
            {
                Point controlPoint = (Point)value;
                
                // Shifts by 180 and divides by 360: -180 gives 0, 0 gives 0.5, and 90 gives
                // 270/360 = 0.75.
                double realX = (180f + controlPoint.X) / 360f;
                double realY = (180f + controlPoint.Y) / 360f;
                
                System.Windows.Point modelPoint=  new System.Windows.Point(realX, realY);
                return modelPoint;

            }

            // (0.5, 0.5) is what a (0, 0) input would produce, so non-Point values map to the
            // centre.
            return new System.Windows.Point(0.5,0.5);
        }

       
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(System.Windows.Point)))
                throw new InvalidOperationException("The target must be a Point!");

            if (value is Point)
            {
                Point modelPoint = (Point)value;
                

                // Inverse of Convert: 0.75 gives 360 * 0.75 - 180 = 90, and 0.5 gives 0.
                double controlX = 360 * modelPoint.X - 180;
                double controlY = 360 * modelPoint.Y - 180;

                System.Windows.Point controlPoint = new System.Windows.Point(controlX,controlY);               
                return controlPoint;
            }

            // (0, 0) is what a (0.5, 0.5) input would produce, matching Convert's fallback.
            return new System.Windows.Point(0, 0);

        }

    }
}
