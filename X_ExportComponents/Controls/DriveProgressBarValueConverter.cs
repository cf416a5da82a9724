/*
 * Two multi-value converters turn bound drive sizes into progress-bar values. The first returns
 * the percentage of a maximum that the stored size plus the exported size fill. The second returns
 * the width of the exported part of a bar. Both read an unset binding as zero and cap the exported
 * size at the space left after the stored size.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.Export.Controls
{
    public class DriveProgressBarValueConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double percent = 0;

            // The values must arrive in binding order: maximum, stored, then optionally exported.
            if (values != null && values.Length > 0)
            {
                long maxValue = 0;
                if (values[0] != DependencyProperty.UnsetValue)
                {
                    maxValue = (long)values[0];
                }

                long stored = 0;
                if (values[1] != DependencyProperty.UnsetValue)
                {
                    stored = (long)values[1];
                }

                long exported = 0;
                // Exported size counts only when three values are bound; with two, the percentage
                // covers the stored size alone.
                if (values.Length == 3)
                {
                    long max = maxValue - stored;

                    if (values[2] != DependencyProperty.UnsetValue)
                    {
                        exported = (long)values[2];
                    }

                    // The cap keeps the total at or below the maximum. For example, maximum 1000,
                    // stored 400 and exported 800 gives max 600, so exported becomes 600 and the
                    // result is (400 + 600) / 1000 * 100 = 100.
                    exported = exported >= max ? max : exported;
                }

                percent = (System.Convert.ToDouble(stored) + System.Convert.ToDouble(exported)) / System.Convert.ToDouble(maxValue) * 100.0;
            }

            // When the maximum and the sum are both zero, 0/0 gives NaN, and 0.0 is returned
            // instead.
            return Double.IsNaN(percent) ? 0.0 : percent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Expects four values: maximum, stored, exported and the full bar width as a double.
    /// </summary>
    public class DriveProgressBarExportedValueConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double exportedWidth = 0;

            long maxValue = 0;
            if (values[0] != DependencyProperty.UnsetValue)
            {
                maxValue = (long)values[0];
            }

            long stored = 0;
            if (values[1] != DependencyProperty.UnsetValue)
            {
                stored = (long)values[1];
            }

            long exported = 0;
            if (values[2] != DependencyProperty.UnsetValue)
            {
                exported = (long)values[2];
            }

            long max = maxValue - stored;
            exported = exported >= max ? max : exported;

            double barWidth = 0;
            if (values[3] != DependencyProperty.UnsetValue)
            {
                barWidth = (double)values[3];
            }

            // A zero exported size, or a width that is not a number, yields width 0.
            if (!Double.IsNaN(barWidth) && exported != 0)
            {
                // Splits the bar in proportion to the exported share. For example, width 300,
                // stored 200 and exported 100 gives 300 / 300 * 100 = 100.
                exportedWidth = barWidth / (stored + exported) * exported;
            }

            return exportedWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
