/*
 * Formats seconds as time text and maps a linear value onto an exponential curve.
 * ValueConverterSecondsToTime takes a frame rate as a double parameter to choose frame-based
 * formatting. It remembers the last converted value so that a failed parse in ConvertBack can fall
 * back to it.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	[ValueConversion(typeof(double), typeof(string))]
	public class ValueConverterSecondsToTime : IValueConverter
	{
		bool _OnlySecondsAndLess = false;
		public bool OnlySecondsAndLess { get { return _OnlySecondsAndLess; } set { _OnlySecondsAndLess = value; } }
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only a boxed double counts as a frame rate; anything else, or a value of zero or
			// less, selects plain time formatting.
			double f = (parameter is double) ? (double)parameter : 0;
			if (f <= 0)
			{
				if (!(value is double))
					return Braveren.AppFramework.WPF.TimeStringFormatter.SecondsToTimeString(0);
			}
			else
			{
				if (!(value is double))
					return Braveren.AppFramework.WPF.TimeStringFormatter.SecondsToTimeStringWithFrames(0.0, 0.0);
			}

			double newValue = (double)value;
            // Kept for ConvertBack, which returns it when the text cannot be parsed.
            _oldValue = newValue;

            if (OnlySecondsAndLess)
            {
                if (f <= 0)
                    return Braveren.AppFramework.WPF.TimeStringFormatter.SecondsToTimeStringS(newValue);
                else
                    return Braveren.AppFramework.WPF.TimeStringFormatter.SecondsToTimeStringWithFramesS(newValue, f);
            }
			else
			{
				if (f <= 0)
					return Braveren.AppFramework.WPF.TimeStringFormatter.SecondsToTimeString(newValue);
				else
					return Braveren.AppFramework.WPF.TimeStringFormatter.SecondsToTimeStringWithFrames(newValue, f);
			}
		}

		private double _oldValue;
	 

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double f = (parameter is double) ? (double)parameter : 0;
			object ret;
			try
			{
				if (f <= 0)
				{
					TimeSpan t = TimeSpan.Parse((string)value);
					ret = t.TotalSeconds;
				}
				else
				{
					TimeSpan t = TimeSpan.Parse((string)value);
					int i = (int)t.TotalSeconds;
					// The fractional second is read as hundredths and capped at f. Example:
					// "00:00:01.25" with f=30 gives i=1 and frames=25, so the result is
					// 1+25/30≈1.833. Adding 0.001 keeps floating-point error from truncating, say,
					// 29 down to 28.
					int frames = (int)((t.TotalSeconds - i + 0.001) * 100);
					if (frames > f) frames = (int)f;
					double d = frames / f;
					ret = i + d;
				}
			}
			catch
			{
				// Also covers a value that is not a string, whose cast throws inside the try.
				ret = _oldValue;
			}
			return ret;
		}

	}

    [ValueConversion(typeof(double), typeof(double))]
    public class LinToExpConverter : IValueConverter
    {
        double power(double x, double d )
        {
            if( d == 0 )
                return x;
            // Maps 0 to 0 and 1 to 1, with d setting how steep the curve is. Example: d=2 and
            // x=0.5 give (10-1)/(100-1)≈0.091.
            return (Math.Pow(10, x * d)-1) / (Math.Pow(10, d)-1) ;
        }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (!(parameter is string))
                return Binding.DoNothing;
            double d = double.Parse( (string) parameter, CultureInfo.InvariantCulture );
            return power((double)value, d );
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
