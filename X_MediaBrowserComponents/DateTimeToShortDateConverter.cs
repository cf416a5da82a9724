/*
 * Turns a date into a short localized label for how far back it lies from today; the date range
 * slider uses it for its tooltip. The control's minimum date reads as "All". Other dates are
 * grouped as years, months, weeks or days, counted from the whole number of days back to the date.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class DateTimeToShortDateConverter : IValueConverter
    {
        SimpleDateRangeControl m_Control;

        public DateTimeToShortDateConverter(SimpleDateRangeControl control)
        {
            m_Control = control;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed DateTime, because the cast throws on anything else.
            var date = (DateTime)value;

            if (date == m_Control.MinimumDate)
            {
                return "All";
            }

            // TotalDays is truncated toward zero, so 1.9 days back counts as 1 and gives the
            // yesterday label.
            var days = (int)DateTime.Today.Subtract(date).TotalDays;

            // The thresholds are checked from the largest down, so each range gets its own unit.
            // For example, 800 days gives 800 / 365 = 2 years, 100 days gives 100 / 30.5 = 3
            // months, 30 days gives 30 / 7 = 4 weeks, and 5 days stays as 5 days.
            if (days > 730)
            {
                return string.Format(StringTranslator.GetString("dateRangeLastYearsString"), days / 365);
            }

            if (days > 63)
            {
                return string.Format(StringTranslator.GetString("dateRangeLastMonthsString"), (int)(days / 30.5));
            }

            if (days > 10)
            {
                return string.Format(StringTranslator.GetString("dateRangeLastWeeksString"), days / 7);
            }

            if (days == 0)
            {
                return StringTranslator.GetString("dateRangeTodayString");
            }

            if (days == 1)
            {
                return StringTranslator.GetString("dateRangeYesterdayString");
            }

            return string.Format(StringTranslator.GetString("dateRangeLastDaysString"), days);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
