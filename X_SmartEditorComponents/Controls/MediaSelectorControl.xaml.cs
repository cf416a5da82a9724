using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
	#region Routed event args

	/// <summary>
	/// Event args for notifying about double-click on media source item. <para/>
	/// It allows controller distinguish an media source type.
	/// </summary>
	public class MediaSourceDoubleClickedEventArgs : RoutedEventArgs
	{
        /// <summary>
        /// Tells the handler which box raised the double-click: Media for MediaBox, Audio for
        /// AudioBox.
        /// </summary>
        public MediaSelectorType SelectorType;

		public MediaSourceDoubleClickedEventArgs(RoutedEvent routedEvent, MediaSelectorType selectorType)
			: base(routedEvent)
		{
			SelectorType = selectorType;
		}
	}

	#endregion

	/// <summary>
	/// Media selector control container for MediaBox and AudioBox controls
	/// </summary>
	public partial class MediaSelectorControl : TabSelectionControl, IToolObserver
	{
		#region Constructors

		/// <summary>
		/// A simple constructor that initializes the object with the given parameters. 
		/// </summary>
		public MediaSelectorControl()
		{
			InitializeComponent();
		}
		#endregion
		#region Routed events

		/// <summary>
		/// This event is raised when user or media source issue double-clicked event.
		/// </summary>
        public event RoutedEventHandler MediaSourceDoubleClicked
		{
            add { AddHandler(MediaSourceDoubleClickedEvent, value); }
            remove { RemoveHandler(MediaSourceDoubleClickedEvent, value); }
        }

		/// <summary>
		/// Bubbles, so a parent can handle double-clicks from either box without subscribing to
		/// each one.
		/// </summary>
		public static readonly RoutedEvent MediaSourceDoubleClickedEvent =
			EventManager.RegisterRoutedEvent("MediaSourceDoubleClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaSelectorControl));

		#endregion

		/// <summary>
		/// Called by BarTool when the view is put into the library bar; forwarded to both boxes.
		/// </summary>
		public void Opening()
		{
			mediaBox.Opening();
			audioBox.Opening();
        }

		public void Closing()
		{
			mediaBox.Closing();
			audioBox.Closing();
		}


		private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-clicks from any sender other than the two boxes are dropped without raising
			// the event.
			if (sender is MediaBox)
			{
				RoutedEventArgs newEventArgs = new MediaSourceDoubleClickedEventArgs(MediaSourceDoubleClickedEvent, MediaSelectorType.Media);
				RaiseEvent(newEventArgs);
			}
			else if (sender is AudioBox)
			{
				RoutedEventArgs newEventArgs = new MediaSourceDoubleClickedEventArgs(MediaSourceDoubleClickedEvent, MediaSelectorType.Audio);
				RaiseEvent(newEventArgs);
			}
		}
	}                                                                                                     
}
