/*
 * Holds back a button's release handling until the system double-click time passes, so a double
 * click never runs it, while mouse events keep routing to outer handlers.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF {
	public class DraggableButton : Button {
		MouseButtonEventArgs _currentMouseEvent;
		DispatcherTimer _clickTimer;

		#region Overrided methods
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonDown(e);
			// Clearing Handled after the base handling lets the press keep bubbling to ancestors.
			e.Handled = false;
		}
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
			// A first release starts a timer instead of running the base handling; a second
			// release cancels that timer and releases capture, so the base release never runs.
			if (e.ClickCount == 1) {
				StartClickTimer(e);
			} else {
				StopClickTimer();
				ReleaseMouseCapture();
			}
			e.Handled = false;
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			e.Handled = false;
		}
		#endregion Overrided methods

		#region Private methods
		private void StartClickTimer(MouseButtonEventArgs e) {
			_currentMouseEvent = e;

			_clickTimer = new DispatcherTimer();
			// The interval equals the system double-click time in milliseconds.
			_clickTimer.Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
			_clickTimer.Tick += OnClickTimerTick;
			_clickTimer.Start();
		}
		private void OnClickTimerTick(object sender, EventArgs e) {
			if (_clickTimer != null) {
				StopClickTimer();
				// Replays the stored release through the base handler once the timer elapses
				// without a second click.
				base.OnMouseLeftButtonUp(_currentMouseEvent);
			}
		}
		private void StopClickTimer() {
			if (_clickTimer == null) {
				return;
			}
			_clickTimer.Stop();
			_clickTimer = null;
		}
		#endregion
	}
}
