/*
 * Opens a tooltip on a target only after a delay chosen by the caller. ShowToolTip stores the
 * content and starts a one-shot timer. TimerExpired attaches the tooltip on first use and opens
 * it. HideToolTip, or the mouse leaving the target, stops the timer and closes the tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	public class InlayToolTip
	{
		FrameworkElement _target = null;
		DispatcherTimer _timer = null;

		CustomToolTip _tt = null;
		object _ttContent = null;
		object _ttCaption = null;
		bool _hasToolTipShown = false;

		public InlayToolTip(FrameworkElement Target, int ToolTipOpenDelay)
		{
			_target = Target;
			if (null != _target)
			{
				_target.MouseLeave += OnMouseLeave;
			}

			// The delay is in milliseconds, so 500 gives half a second; this DispatcherTimer
			// constructor starts the timer at once, hence the Stop right after.
			_timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, ToolTipOpenDelay), DispatcherPriority.Send, TimerExpired, Application.Current.Dispatcher);
			_timer.Stop();
		}

		public bool HasToolTipShown
		{
			get { return _hasToolTipShown; }
		}

		private void TimerExpired(object sender, EventArgs e)
		{
			_hasToolTipShown = true;

			_timer.Stop();

			CreateToolTip(_ttContent, _ttCaption);
			if (null != _tt)
			{
				_tt.IsOpen = true;
			}
		}

		public void ShowToolTip(object TTContent, object TTCaption = null)
		{
			HideToolTip();

			_ttContent = TTContent;
			_ttCaption = TTCaption;
			_timer.Start();
		}

		private void CreateToolTip(object TTContent, object TTCaption)
		{
			if (null == _target)
			{
				return;
			}

			if (_tt == null)
			{
				// A tooltip already present on the target is left alone: nothing is attached and
				// the tooltip never opens.
				if (_target.ToolTip != null)
				{
					String s = "Target (" + _target + ") already has tooltip attached.";
					ResDebug.wPrintf(RD.User, RD.Error, s + "\n");
					return;
				}

				_target.AttachToolTip();
				_tt = (CustomToolTip)_target.ToolTip;
				// Pushes WPF's own hover delays to the maximum so that only this class's timer
				// opens the tooltip.
				ToolTipService.SetInitialShowDelay(_target, Int32.MaxValue);
				ToolTipService.SetBetweenShowDelay(_target, Int32.MaxValue);
			}

			// set tooltip content
			CustomToolTipService.SetCaption(_target, TTCaption);
			CustomToolTipService.SetContent(_target, TTContent);
		}

		public void HideToolTip()
		{
			_timer.Stop();

			if (null != _tt)
			{
				_tt.IsOpen = false;
			}
		}

		void OnMouseLeave(object sender, MouseEventArgs e)
		{
			HideToolTip();
			_hasToolTipShown = false;
		}
	}
}
