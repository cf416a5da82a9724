using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// A DockPanel whose children carry a HidePriority; when the measured width does not fit, the
	/// highest priorities are hidden first.
	/// </summary>
	public class DockPanelEx : DockPanel
	{
        /// <summary>
        /// The default hide priority; elements with this priority are never hidden
        /// </summary>
		private const int DEFPriority = -1;

        /// <summary>
        /// The priority of the element that was hidden last
        /// </summary>
		private int _currentPriority;

        /// <summary>
        /// The width of all elements with specified HidePriority property
        /// without dependency of the last call of the MeasureOverride method
        /// </summary>
		private double _fullWidth = 0d;


		public static readonly DependencyProperty HidePriorityProperty =
			 DependencyProperty.RegisterAttached(
				 "HidePriority",
				 typeof(int),
				 typeof(DockPanelEx),
				 new FrameworkPropertyMetadata(DEFPriority, FrameworkPropertyMetadataOptions.AffectsMeasure));

		public static void SetHidePriority(DependencyObject element, int priority)
		{
			element.SetValue(HidePriorityProperty, priority);
		}

		public static int GetHidePriority(DependencyObject element)
		{
			return (int)element.GetValue(HidePriorityProperty);
		}

		protected override Size MeasureOverride(Size avaliableSize)
		{
			Size finalSize = base.MeasureOverride(avaliableSize);

			double maxHeight = 0;
			_fullWidth = 0;
			// Measure process
			// * determining priority of hiding
			// * determining the full size of the panel
			foreach (FrameworkElement child in InternalChildren)
			{
				child.Measure(finalSize);

				int priority = GetHidePriority(child);
				// Children with int.MaxValue are measured but left out of the width sum, the
				// maximum height and the priority.
				if (priority != int.MaxValue) // Otherwise fixed the element size by reserved area
				{
					// _currentPriority is never reset here, so it only drops through the loop
					// below and may start from the previous pass's value.
					_currentPriority = Math.Max(_currentPriority, priority);
					_fullWidth += child.DesiredSize.Width;
					maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
				}
			}

			// Strips one priority level per pass from the highest down. Widths 50 at priority 1
			// and 80 at priority 0 give 130; with 100 available, priority 1 goes (80 left), then
			// priority 0 also goes because 80 is still not under 100 and the test uses >=.
			while ((_fullWidth >= avaliableSize.Width) && (_currentPriority >= 0))
			{
				// Going through the hidden elements and shrinking the panel
				foreach (FrameworkElement child in InternalChildren)
				{
					int priority = GetHidePriority(child);

					// Children at the default -1 never match while _currentPriority stays
					// non-negative, so their width is never removed.
					if (_currentPriority == priority)
					{
						_fullWidth -= child.DesiredSize.Width;
					}
				}
				_currentPriority--;
			}

			// The full available size is reported, not the width left after hiding; only an
			// infinite dimension falls back to the computed width or height.
			finalSize = avaliableSize;
            // if we get infinity, then it is better return desired size
			if (Double.IsInfinity(finalSize.Width))
				finalSize.Width = _fullWidth;
			if (Double.IsInfinity(finalSize.Height))
				finalSize.Height = maxHeight;

			return finalSize;
		}

		/// <summary>
		/// Layout based on DockPanel
		/// </summary>
		/// <param name="finalSize"></param>
		/// <returns></returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			double myLeft = 0.0;
			double myTop = 0.0;
			double myRight = 0.0;
			double myBottom = 0.0;
			int i = 0;
            // With LastChildFill the last child skips the docking switch and gets the whole
            // remaining rectangle.
            int count = InternalChildren.Count - (LastChildFill ? 1 : 0);

			foreach (FrameworkElement child in InternalChildren)
			{
				int priority = GetHidePriority(child);
				bool hide = priority >= 0 && priority != int.MaxValue && _currentPriority < priority;
				// Hidden rather than Collapsed: a hidden child still keeps its measured size but
				// is docked with no size, so it frees its space.
				if (priority >= 0)
				{
                    child.Visibility = hide ? 
                        Visibility.Hidden : Visibility.Visible;
				}

				Size desiredSize = hide ? new Size() : child.DesiredSize;
				Rect rcChild = new Rect(myLeft, myTop,
					Math.Max(0.0, finalSize.Width - (myLeft + myRight)),
					Math.Max(0.0, finalSize.Height - (myTop + myBottom)));
                if (i < count)
				{
					switch (GetDock(child))
					{
						case System.Windows.Controls.Dock.Left:
							myLeft += desiredSize.Width;
							rcChild.Width = desiredSize.Width;
							break;
						case System.Windows.Controls.Dock.Top:
							myTop += desiredSize.Height;
							rcChild.Height = desiredSize.Height;
							break;
						case System.Windows.Controls.Dock.Right:
							myRight += desiredSize.Width;
							rcChild.X = Math.Max(0.0, finalSize.Width - myRight);
							rcChild.Width = desiredSize.Width;
							break;
						case System.Windows.Controls.Dock.Bottom:
							myBottom += desiredSize.Height;
							rcChild.Y = Math.Max(0.0, finalSize.Height - myBottom);
							rcChild.Height = desiredSize.Height;
							break;
					}
				}
				child.Arrange(rcChild);
				++i;
			}
			return finalSize;
		}
	}
}
