namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// The plain time range control: its width shows the visible window (VisibleStartTime,
	/// VisibleTimespan) of the range, and a move of x pixels is that share of the whole range.
	/// </summary>
	public class TimeRangeControl : TimeRangeControlBase
	{
		protected override double GetTimeFromX(double x)
		{
			return ActualWidth > 0 ? VisibleStartTime + x * VisibleTimespan / ActualWidth : 0;
		}

		protected override double GetXFromTime(double time)
		{
			return VisibleTimespan > 0 ? (time - VisibleStartTime) / VisibleTimespan * ActualWidth : 0;
		}

		protected override double GetDiffTimeFromX(double x)
		{
			return ActualWidth > 0 ? x * (RangeEnd - RangeStart) / ActualWidth : 0;
		}
	}
}
