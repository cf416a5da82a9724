/*
 * Runs a callback once on a given dispatcher after a delay, using a DispatcherTimer at the chosen
 * priority that is stopped and dropped on its first tick.
 */
namespace Braveren.AppFramework.WPF
{
#region Using Directives
	using System;
	using System.Windows.Threading;
#endregion

public class DelayedInvoke
{
	#region Private Data Members

	private DispatcherTimer _timer;
	private Action _callback;
	private Dispatcher _dispatcher;
	private DispatcherPriority _priority;

	#endregion

	#region Construction/Initialization

	public DelayedInvoke(Dispatcher dispatcher, DispatcherPriority prio)
	{
		_dispatcher = dispatcher;
		_priority = prio;
	}

	#endregion

	#region Functions

	public void Trigger(TimeSpan interval, Action callback)
	{
		// While a timer is pending, later calls are ignored, including their interval and
		// callback.
		if (_timer == null)
		{
			_timer = new DispatcherTimer(interval, _priority, TimerElapsed, _dispatcher);
			_callback = callback;
			_timer.Start();
		}
	}

	public void TimerElapsed(Object sender, EventArgs e)
	{
		if (_timer != null)
		{
			_timer.Stop();
			// Cleared before the callback runs, so the callback can call Trigger again.
			_timer = null;

            _callback();
		}
	}

	#endregion
}
}
