/*
 * Decides, a set delay after a press on a ScrollViewer, whether the pointer held still enough to
 * start a drag. It publishes the answer through KineticBehaviour.SetIsDragStarted. The caller
 * records the press point with SaveMousePosition and then calls ToggleTimer, which starts a
 * DispatcherTimer. Its tick compares the current pointer position with that point and sets
 * DragMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
	internal class DragTimer
	{
		private Point _startPoint;

		private DispatcherTimer _timer;

		private ScrollViewer _scrollView;

		private bool _dragMode;

		private bool _pressAndHoldToStartDrag = true;

		private TimeSpan _dragDelayTime = TimeSpan.FromMilliseconds(500);

		protected DragTimer()
		{ }

		/// <summary>
		/// interval is in milliseconds and replaces the 500 ms default; ToggleTimer reapplies it
		/// each time it starts the timer.
		/// </summary>
		public static DragTimer Create(ScrollViewer scrollView, int interval)
		{
			var instance = new DragTimer();
			instance._scrollView = scrollView;
			instance._dragDelayTime = TimeSpan.FromMilliseconds(interval);
			instance._timer = new DispatcherTimer { Interval = instance._dragDelayTime };
			instance._timer.Tick += instance.OnTimerTick;
			return instance;
		}

		public void Release()
		{
			if (_timer == null)
				return;
			_timer.Tick -= OnTimerTick;
			_timer = null;
		}

		/// <summary>
		/// Every tick stops the timer, so each start yields one decision. Example: press at
		/// (100,100), pointer now at (102,103), both limits 4: the move fits, so if no kinetic
		/// scroll runs and the callback allows it, capture is dropped and DragMode becomes true.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			Point mousePosition = Mouse.GetPosition(null);
			Vector delta = (this._startPoint - mousePosition);
			if (Mouse.LeftButton == MouseButtonState.Pressed || !_pressAndHoldToStartDrag)
			{
				if (Math.Abs(delta.X) <= SystemParameters.MinimumHorizontalDragDistance
					&& Math.Abs(delta.Y) <= SystemParameters.MinimumVerticalDragDistance
					&& !KineticBehaviour.GetIsScrolling(this._scrollView))
				{
					if (this._scrollView != null)
					{
						Func<bool> canDrag = KineticBehaviour.GetCanDragCallback(this._scrollView);
						if (canDrag == null || canDrag())
						{
							if (this._scrollView.IsMouseCaptured)
							{
								this._scrollView.ReleaseMouseCapture();
							}
							this.DragMode = true;
						}
					}
				}
				else
				{
					this.DragMode = false;
				}
			}
			else
			{
				this.DragMode = false;
			}

			if (_timer != null)
			{
				_timer.Stop();
			}
		}

		public bool DragMode
		{
			get
			{
				return this._dragMode;
			}
			set
			{
				this._dragMode = value;
				KineticBehaviour.SetIsDragStarted(this._scrollView, this._dragMode);
			}
		}

		public void SaveMousePosition(System.Windows.Point mousePosition)
		{
			this._startPoint = mousePosition;
		}

		/// <summary>
		/// Does nothing unless the scroll viewer supports drag and drop. Resetting Interval before
		/// Start makes the delay count from this call.
		/// </summary>
		public void ToggleTimer()
		{
			if (KineticBehaviour.GetSupportDragAndDrop(this._scrollView))
			{
				if (!_timer.IsEnabled)
				{
					_timer.Interval = _dragDelayTime;
					_timer.Start();
				}
				else
				{
					_timer.Stop();
					if (!this._pressAndHoldToStartDrag)
					{
						_timer.Start();
					}
				}
			}
		}

		public bool PressAndHoldToStartDrag
		{
			get { return this._pressAndHoldToStartDrag; }
		}
	}
}
