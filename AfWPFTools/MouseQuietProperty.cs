using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;


#region PROGRAM NAMESPACE

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// MouseQuietProperty encapsulates the mouse tracking logic.
	/// </summary>
    public class MouseQuietProperty
    {
		#region Private Static Members

		/// <summary>
		/// The default quiet time is 500 ms. The mouse counts as quiet once it has not moved within
		/// that window.
		/// </summary>
		private const double MOUSE_QUIET_THRESHOLD = 500.0;
		/// <summary>
		/// Each attached element holds its own handler, so every element has its own timer, unlike
		/// the single shared timer in auto scroll.
		/// </summary>
		private static readonly DependencyProperty MouseQuietHandlerProperty =
			DependencyProperty.RegisterAttached("MouseQuietHandler", typeof(MouseQuietHandler), typeof(MouseQuietProperty));

		/// <summary>
		/// The last position defaults to (0,0), so the first move anywhere except the origin counts
		/// as movement and starts the timer.
		/// </summary>
		private static readonly DependencyProperty LastMousePosProperty =
			DependencyProperty.RegisterAttached("LastMousePos", typeof(Point), typeof(MouseQuietProperty));

		/// <summary>
		/// Gets the MouseQuietHandlerProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		private static MouseQuietHandler GetMouseQuietHandler(DependencyObject d)
		{
			return (MouseQuietHandler)d.GetValue(MouseQuietHandlerProperty);
		}

		/// <summary>
		/// Sets the MouseQuietHandlerProperty of a control.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		private static void SetMouseQuietHandler(DependencyObject d, MouseQuietHandler value)
		{
			d.SetValue(MouseQuietHandlerProperty, value);
		}

		/// <summary>
		/// Gets the last recorded position of the mouse.
		/// </summary>
		private static Point GetLastMousePos(DependencyObject d)
		{
			return (Point)d.GetValue(LastMousePosProperty);
		}

		/// <summary>
		/// Sets the mouse position in a control - typically DependencyObject.
		/// </summary>
		/// <param name="d">Any class derived from DependencyObject will fit the bill because DependencyObject is
		/// the base class for all dependency classes there is.
		/// </param>
		/// <param name="value">Mouse x,y as a Point</param>
		private static void SetLastMousePos(DependencyObject d, Point value)
		{
			d.SetValue(LastMousePosProperty, value);
		}

		#endregion

		#region HandleMouseMoveProperty, Helpers and event trap - OnMouseMove

		/// <summary>
		/// Defines whether the control will deal with mouse move operations
		/// </summary>
		/// <remarks>
		/// Setting this property will setup a handler for controls (typically used in XAML) like plugins
		/// that need to stop any rendering tasks while the mouse is moving, or e.g. want to start
		/// the a visualisation only after the mouse has beem stationary.
		/// </remarks>
		public static readonly DependencyProperty HandleMouseMoveProperty =
			DependencyProperty.RegisterAttached("HandleMouseMove", typeof(bool), typeof(MouseQuietProperty),
				new PropertyMetadata(OnHandleMouseMoveChanged));

		/// <summary>
		/// Gets the HandleMouseMove property of a control.
		/// </summary>
		public static bool GetHandleMouseMove(DependencyObject d)
		{
			return (bool)d.GetValue(HandleMouseMoveProperty);
		}

		/// <summary>
		/// Sets the HandleMouseMove property of a control.
		/// </summary>
		public static void SetHandleMouseMove(DependencyObject d, bool value)
		{
			d.SetValue(HandleMouseMoveProperty, value);
		}
	
		/// <summary>
		/// OnHandleMouseMoveChanged event trap. Start or stops mouse tracking by setting up or removing an handler.
		/// </summary>
		static void OnHandleMouseMoveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// The handler is created before the mouse move handler is added, because
				// OnMouseMove reads it without checking for null.
				SetMouseQuietHandler(d, new MouseQuietHandler(d, TimeSpan.FromMilliseconds(GetMouseQuietThreshold(d))));

				SetObjectMouseMoveHandling(d as UIElement, (bool)e.NewValue);
			}
			else
			{
				// When tracking is turned off, the handler's timer is left as it is, so a pending
				// tick can still set IsMouseQuiet to true afterwards.
				SetObjectMouseMoveHandling(d as UIElement, (bool)e.NewValue);
			}
		}

		/// <summary>
		/// Sets or removes an object's move handler method.
		/// </summary>
		private static void SetObjectMouseMoveHandling(UIElement uiElement, bool handleMouseMove)
		{
			if (handleMouseMove)
				uiElement.AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnMouseMove), true);
			else
				uiElement.RemoveHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnMouseMove));
		}

		/// <summary>
		/// OnMouseMove event trap - records the mouse position.
		/// </summary>
		static void OnMouseMove(object sender, MouseEventArgs e)
		{
			DependencyObject d = sender as DependencyObject;

			if (d == null)
				return;

			Point lastPoint = GetLastMousePos(d);
			Point newPoint = e.GetPosition(d as IInputElement);

			// DoubleUtil.AreClose ignores tiny floating point differences, so a position that did
			// not really change does not reset the quiet timer.
			if (!DoubleUtil.AreClose(newPoint.X, lastPoint.X) || 
				!DoubleUtil.AreClose(newPoint.Y, lastPoint.Y))
			{
				// IsMouseQuiet is cleared on every real move, and it only becomes true again after
				// a full threshold passes with no further movement.
				SetIsMouseQuiet(d, false);

				MouseQuietHandler handler = GetMouseQuietHandler(d);
				// Restarting the timer pushes the quiet moment back. Example: with a 500 ms
				// threshold, continuous movement keeps IsMouseQuiet false until 500 ms after the
				// last move.
				handler.Restart();
			}

			// The position is saved even when it counts as unchanged, so tiny drifts can add up
			// without ever tripping the comparison.
			SetLastMousePos(d, newPoint);
		}
		#endregion

		#region MouseQuietThresholdProperty and helpers

		/// <summary>
		/// Defines the threhold before the mouse is defined "quiet" (has stopped moving)
		/// </summary>
		public static DependencyProperty MouseQuietThresholdProperty =
			DependencyProperty.RegisterAttached("MouseQuietThreshold", typeof(double), typeof(MouseQuietProperty),
				new PropertyMetadata(MOUSE_QUIET_THRESHOLD, OnWaitIntervalPropertyChanged));

		/// <summary>
		/// Gets the "MouseQuietThreshold" Property in milliseconds. This threshold determines when
		/// the mouse is "quiet" (not moving) - in order to perform visualisation.
		/// </summary>
		public static double GetMouseQuietThreshold(DependencyObject d)
		{
			return (double)d.GetValue(MouseQuietThresholdProperty);
		}

		/// <summary>
		/// Sets the "MouseQuietThreshold" property in Milliseconds.
		/// </summary>
		public static void SetMouseQuietThreshold(DependencyObject d, double value)
		{
			d.SetValue(MouseQuietThresholdProperty, value);
		}

		/// <summary>
		/// OnWaitIntervalPropertyChanged event trap - gets the MouseQuietHandler of a control and sets its threshold.
		/// </summary>
		static void OnWaitIntervalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MouseQuietHandler handler = GetMouseQuietHandler(d);

			// This callback also runs when the threshold is set before HandleMouseMove creates a
			// handler. In that case the value is picked up when the handler is created.
			if (handler != null)
				handler.MouseQuietThreshold = TimeSpan.FromMilliseconds(GetMouseQuietThreshold(d));
		}

		/// <summary>
		/// IsMouseQuietProperty - the main check for whether the mouse is moving or not (has stopped moving).
		/// </summary>
		public static DependencyProperty IsMouseQuietProperty =
			DependencyProperty.RegisterAttached("IsMouseQuiet", typeof(bool), typeof(MouseQuietProperty));

		/// <summary>
		/// Gets whether the mouse has stopped moving over the control
		/// </summary>
		public static bool GetIsMouseQuiet(DependencyObject d)
		{
			return (bool)d.GetValue(IsMouseQuietProperty);
		}

		/// <summary>
		/// Sets whether the mouse has stopped moving over the control
		/// </summary>
		public static void SetIsMouseQuiet(DependencyObject d, bool value)
		{
			d.SetValue(IsMouseQuietProperty, value);
		}

		#endregion

		#region MouseQuietHandler

		// handler class -- one for each attached object.
		private class MouseQuietHandler
		{
			/// <summary>
			/// The weak reference keeps the timer from keeping a removed element alive through the
			/// dispatcher.
			/// </summary>
			private readonly WeakReference _attachedObject;
			private readonly DispatcherTimer	_mouseQuietTimer;

			/// <summary>
			/// Setter to reset threshold after a restart.
			/// </summary>
			public TimeSpan MouseQuietThreshold
			{
				// Setting Interval on a running DispatcherTimer restarts its countdown.
				set { _mouseQuietTimer.Interval = value; }
			}

			/// <summary>
			/// Helper class that handles the mouse quiet action.
			/// </summary>
			public MouseQuietHandler(DependencyObject attachedObject, TimeSpan mouseQuietThreshold)
			{
				_attachedObject = new WeakReference(attachedObject);
				_mouseQuietTimer = new DispatcherTimer();
				_mouseQuietTimer.IsEnabled = false;
				_mouseQuietTimer.Tick += new EventHandler(OnTimerTick);

				MouseQuietThreshold = mouseQuietThreshold;
			}

			/// <summary>
			/// Event trap for _mouseQuietTimer.
			/// </summary>
			private void OnTimerTick(object sender, EventArgs e)
			{
				if (_attachedObject.IsAlive)
				{
					// The tick checks IsAlive first. If the element has already been collected,
					// only the timer is stopped.
					SetIsMouseQuiet(_attachedObject.Target as DependencyObject, true);
				}

				// The timer is stopped after one tick, so IsMouseQuiet is set true once per quiet
				// period and not again on every interval.
				_mouseQuietTimer.Stop();
			}

			public void Start()
			{
				_mouseQuietTimer.Start();
			}

			public void Stop()
			{
				_mouseQuietTimer.Stop();
			}

			public void Restart()
			{
				// Stopping before starting resets the elapsed time. Calling Start alone on a timer
				// that is already running would not reset its countdown.
				Stop();
				Start();
			}
		}
		#endregion
    }
}
#endregion
