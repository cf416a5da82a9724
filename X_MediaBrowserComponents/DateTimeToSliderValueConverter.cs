/*
 * Maps a date between the control's minimum and maximum onto a slider position from 0 to 1, and
 * maps a position back to a date. The mapping is logarithmic, so most of the slider travel covers
 * the most recent part of the range.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class DateTimeToSliderValueConverter : IValueConverter
    {
        private SimpleDateRangeControl m_Control;

        public DateTimeToSliderValueConverter(SimpleDateRangeControl control)
        {
            m_Control = control;
        }

        /// <summary>
        /// Convert from days to slider value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double totalDays, days, sliderValue;

            // First the date becomes a linear fraction f of the range: 0 at MinimumDate and 1 at
            // MaximumDate.
            totalDays = m_Control.MaximumDate.Subtract(m_Control.MinimumDate).TotalDays;
            days = ((DateTime)value).Subtract(m_Control.MinimumDate).TotalDays;
            sliderValue = days/totalDays;

            // The fraction is then curved as (10^(3f) - 1) / 999, which still maps 0 to 0 and 1 to
            // 1, but f = 0.5 gives only about 0.031.
            sliderValue = (Math.Pow(10, 3 * sliderValue) - 1) / 999;

            return sliderValue;
        }

        /// <summary>
        /// Convert from slider value to days.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sliderValue = (double)value;
            // This is the inverse curve: slider 0.5 gives log10(500.5) / 3, about 0.9, so the
            // right half of the slider covers only the newest tenth of the date range.
            sliderValue = (Math.Log10(sliderValue * 999 + 1)) / 3;

            var minDate = m_Control.MinimumDate;
            var maxDate = m_Control.MaximumDate;
            var totalDays = maxDate.Subtract(minDate).TotalDays;
            var date = minDate.Add(TimeSpan.FromDays(totalDays * sliderValue));
            
            // ensures the value is in range. Issues appear when range is smaller than a day.
            if (date < minDate)
                return minDate;
            if (date > maxDate)
                return maxDate;

            return date;
        }
    }
}
