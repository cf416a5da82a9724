/*
 * Computes the Margin that places a range slider's selection bar between its thumbs. The left and
 * right offsets are proportional to where the selection start and end lie in min..max.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{

    public class ValueRangeSliderMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The five values are selection start, selection end, minimum, maximum and total
            // width.
            if (values.Length < 5)
                return null;

            double thumbWidth = 0;
            // The parameter is the thumb width in pixels; double.Parse throws on a non-numeric
            // string.
            if (parameter is string)
                thumbWidth = double.Parse((string)parameter);

            // Any non-double input yields UnsetValue, so the binding falls back instead of
            // throwing on a cast.
            for (int i = 0; i < 5; i++)
                if (!(values[i] is double))
                    return DependencyProperty.UnsetValue;

            double selStart = (double)values[0];
            double selEnd = (double)values[1];
            double min = (double)values[2];
            double max = (double)values[3];
            // A thumb width is reserved at each end, and only the remaining width scales with the
            // value.
            double width = (double)values[4] - 2 * thumbWidth;
            if (width <= 0 || max <= min)
                return new Thickness(0, 0, 0, 0);
            
            // Example: thumb 10, width 220, range 0..100 and selection 25..75 give a usable width
            // of 200 and margins of 60 and 60.
            double leftPx = thumbWidth + (selStart - min) / (max - min) * width;
            double rightPx = thumbWidth + ((max - selEnd) / (max - min)) * width;

            return new Thickness(leftPx, 0, rightPx, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
