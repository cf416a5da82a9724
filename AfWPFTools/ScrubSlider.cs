/*
 * Extends the WPF slider so that dragging its thumb sets IsScrubbing true until the drag ends, and
 * each drag step sends the current Value, as a string, to SeekCommand. Both are dependency
 * properties, so they can be bound.
 */
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	public class ScrubSlider : Slider
	{
		public static readonly System.Windows.DependencyProperty SeekCommandProperty = System.Windows.DependencyProperty.Register("SeekCommand",
            typeof(System.Windows.Input.ICommand), typeof(ScrubSlider));

		/// <summary>
		/// Starts false. Drag start sets it and drag completion clears it, so bindings can tell a
		/// user drag apart from other Value changes.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IsScrubbingProperty = System.Windows.DependencyProperty.Register("IsScrubbing",
			typeof(bool), typeof(ScrubSlider),
			new System.Windows.FrameworkPropertyMetadata(false));

		public System.Windows.Input.ICommand SeekCommand
		{
			get
			{
				return (System.Windows.Input.ICommand)GetValue(SeekCommandProperty);
			}
			set
			{
				SetValue(SeekCommandProperty, value);
			}
		}

		public bool IsScrubbing
		{
			get
			{
				return (bool)GetValue(IsScrubbingProperty);
			}
			set
			{
				SetValue(IsScrubbingProperty, value);
			}
		}

		protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			IsScrubbing = true;
			base.OnThumbDragStarted(e);
		}

		protected override void OnThumbDragCompleted(System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			IsScrubbing = false;
			base.OnThumbDragCompleted(e);
		}

		protected override void OnThumbDragDelta(System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			// The base call runs first so the slider updates Value for this drag step before it is
			// passed on.
			base.OnThumbDragDelta(e);
			if (SeekCommand != null)
			{
				// A RoutedCommand needs an element to route from, so this slider is given as the
				// target. Other commands get only the parameter.
				if (SeekCommand is System.Windows.Input.RoutedCommand)
					(SeekCommand as System.Windows.Input.RoutedCommand).Execute(Value.ToString(), this);
				else
					SeekCommand.Execute(Value.ToString());
			}
		}
	}
}
