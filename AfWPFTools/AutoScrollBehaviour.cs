using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


#region PROGRAM NAMESPACE

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This class encapsulates auto scrolling behaviour
    /// </summary>
    public class AutoScrollBehaviour
    {
        #region PRIVATE CONSTANTS

		// Define the AutoScroll interval in milliseconds. The AutoScroll interval
		// defines the interval timer between scrolling lines and is essentially the
		// number of milliseconds between scrolling events during a drag and drop operation
		// of an object to a scrollable panel.
		private const double AUTOSCROLLTIMEMS = 100.0;

		// Define the AutoScroll threshold. This value defines the number of pixels before
		// the edge of the control at whish the auto scrolling begins.
		private const double AUTOSCROLLAREAPIXEL = 50.0;

        #endregion

        #region PRIVATE MEMBERS

        /// <summary>
        /// One timer and one scroll viewer are shared by every instance, so only the most recently
        /// enabled ScrollViewer is auto scrolled at any time.
        /// </summary>
        static DispatcherTimer _autoScrollTimer;
        /// <summary>
        /// Enabling auto scroll on a second viewer replaces this reference, and disabling it on any
        /// viewer clears it and stops the timer for all.
        /// </summary>
        static ScrollViewer _attachedScrollViewer;

        #endregion

        #region BEHAVIOUR ATTACHED PROPERTIES

        /// <summary>
        /// The AutoScroll interval property defines the interval timer (in milliseconds) for scrolling lines of a panel
        /// </summary>
        public static readonly DependencyProperty AutoScrollIntervalProperty =
            DependencyProperty.RegisterAttached("AutoScrollInterval", 
                typeof(double), 
                typeof(AutoScrollBehaviour),
                new PropertyMetadata(AUTOSCROLLTIMEMS, new PropertyChangedCallback(OnAutoScrollIntervalChanged)));

        /// <summary>
        /// The AutoScroll area property defines the area of a panel that will start the auto scroll process
        /// </summary>
        public static readonly DependencyProperty AutoScrollAreaSizeProperty =
            DependencyProperty.RegisterAttached("AutoScrollAreaSize", 
                typeof(double), 
                typeof(AutoScrollBehaviour),
                new PropertyMetadata(AUTOSCROLLAREAPIXEL));

        /// <summary>
        /// The DoAutoScroll property for a Panel will enable auto scrolling of a panel using delayed scrolling if
        /// the mouse drags to the edge of the panel
        /// </summary>
        public static readonly DependencyProperty DoAutoScrollProperty =
            DependencyProperty.RegisterAttached("DoAutoScroll", 
                typeof(bool), 
                typeof(AutoScrollBehaviour),
                new PropertyMetadata(new PropertyChangedCallback(OnDoAutoScrollChanged)));
                
        /// <summary>
        /// The HandleDragDrop property for a Panel will enable auto scrolling of a panel when
        /// a drag drop operation moves to the edge of the panel
        /// </summary>
        public static readonly DependencyProperty HandleDragDropProperty =
            DependencyProperty.RegisterAttached("HandleDragDrop", 
                typeof(bool), 
                typeof(AutoScrollBehaviour),
                new PropertyMetadata(new PropertyChangedCallback(OnHandleDragDropChanged)));
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Static AutoScrollBehaviour constructor initialises the default timer
        /// </summary>
        static AutoScrollBehaviour()
        {
            // The timer starts disabled. It only runs once a ScrollViewer turns DoAutoScroll on or
            // a drag enters one with HandleDragDrop set.
            _autoScrollTimer = new DispatcherTimer();
            _autoScrollTimer.Tick += new EventHandler(OnAutoScroll);
            _autoScrollTimer.IsEnabled = false;
        }

        #endregion

		#region SetControlAutoScrollInterval

		/// <summary>
		/// Gets the AutoScrollInterval property of a control.
		/// </summary>
		public static double GetAutoScrollInterval(DependencyObject d)
		{
			return (double)d.GetValue(AutoScrollIntervalProperty);
		}

		/// <summary>
		/// Sets the AutoScrollInterval property of a control.
		/// </summary>
		public static void SetAutoScrollInterval(DependencyObject d, double value)
		{
			d.SetValue(AutoScrollIntervalProperty, value);
		}

		/// <summary>
		/// OnAutoScrollIntervalChanged event trap. This synchronises the auto scroll timer with the changed interval.
		/// </summary>
		static void OnAutoScrollIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The timer is shared, so whichever element changed its interval last sets the tick
			// rate for everyone, even an element that is not currently scrolling.
			_autoScrollTimer.Interval = TimeSpan.FromMilliseconds(GetAutoScrollInterval(d));
		}

		#endregion

		#region SetControlAutoScrollAreaSize

		/// <summary>
		/// Gets the AutoScroll Area Size in Pixels
		/// </summary>
		public static double GetAutoScrollAreaSize(DependencyObject d)
		{
			return (double)d.GetValue(AutoScrollAreaSizeProperty);
		}

		/// <summary>
		/// Sets the AutoScroll Area Size in Pixels 
		/// </summary>
		public static void SetAutoScrollAreaSize(DependencyObject d, double value)
		{
			d.SetValue(AutoScrollAreaSizeProperty, value);
		}

		#endregion

		#region SetControlDoAutoScroll

		/// <summary>
		/// DoAutoScroll property helper function.
		/// </summary>
		public static bool GetDoAutoScroll(DependencyObject d)
		{
			return (bool)d.GetValue(DoAutoScrollProperty);
		}

		/// <summary>
		/// Sets the DoAutoScroll property of any control
		/// </summary>
		public static void SetDoAutoScroll(DependencyObject d, bool value)
		{
			d.SetValue(DoAutoScrollProperty, value);
		}

		/// <summary>
		/// OnDoAutoScrollChanged event trap. This lets a control auto scroll during a drag operation that might
		/// have been started outside of a drag drop operation
		/// </summary>
		static void OnDoAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ScrollViewer scrollViewer = d as ScrollViewer;

			if (scrollViewer == null)
				return;

			// Elements that are not a ScrollViewer are ignored above, so setting DoAutoScroll on a
			// Panel or other container has no effect.
			SetScrollViewerAutoScroll(scrollViewer, (bool) e.NewValue);
		}

		#endregion

		#region SetControlHandleDragDrop

		/// <summary>
		/// HandleDragDrop property helper function.
		/// </summary>
		public static bool GetHandleDragDrop(DependencyObject d)
		{
			return (bool)d.GetValue(HandleDragDropProperty);
		}

		/// <summary>
		/// Sets the HandleDragDrop property of any control
		/// </summary>
		public static void SetHandleDragDrop(DependencyObject d, bool value)
		{
			d.SetValue(HandleDragDropProperty, value);
		}

		/// <summary>
		/// OnHandleDragDropChanged event trap. This control a drag drop control
		/// </summary>
		static void OnHandleDragDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ScrollViewer scrollViewer = d as ScrollViewer;

			if (scrollViewer == null)
				return;

			SetScrollViewerDragDropHandling(scrollViewer, (bool)e.NewValue);
		}

		/// <summary>
		/// Helper function that setups the control for auto scrolling.
		/// </summary>
		static void SetScrollViewerAutoScroll(ScrollViewer scrollViewer, bool bDoAutoScroll)
		{
			if (bDoAutoScroll)
			{
				_attachedScrollViewer = scrollViewer;
				// The interval is read again from the viewer being attached, so each viewer
				// scrolls at its own rate while it holds the shared timer.
				_autoScrollTimer.Interval = TimeSpan.FromMilliseconds(GetAutoScrollInterval(_attachedScrollViewer));
				_autoScrollTimer.IsEnabled = true;
			}
			else
			{
				// The timer is stopped before the reference is cleared, so a tick never runs
				// against a null viewer that was just detached.
				_autoScrollTimer.IsEnabled = false;
				_attachedScrollViewer = null;
			}
		}

		/// <summary>
		/// Helper function that setups the control for drag and drop operations
		/// </summary>
		static void SetScrollViewerDragDropHandling(ScrollViewer scrollViewer, bool bHandleDragDrop)
		{
			if (bHandleDragDrop)
			{
				// The handlers are added with handledEventsToo set to true. This way auto scroll
				// still starts and stops when a child control has already marked the drag event
				// handled.
				scrollViewer.AddHandler(ScrollViewer.PreviewDragEnterEvent, new DragEventHandler(OnScrollViewerDragEnter), true);
				scrollViewer.AddHandler(ScrollViewer.PreviewDragLeaveEvent, new DragEventHandler(OnScrollViewerDragLeave), true);
				scrollViewer.AddHandler(ScrollViewer.PreviewDropEvent, new DragEventHandler(OnScrollViewerDrop), true);
			}
			else
			{
				// RemoveHandler matches on the delegate's target and method, so a new delegate
				// built from the same static method removes the one added earlier.
				scrollViewer.RemoveHandler(ScrollViewer.PreviewDragEnterEvent, new DragEventHandler(OnScrollViewerDragEnter));
				scrollViewer.RemoveHandler(ScrollViewer.PreviewDragLeaveEvent, new DragEventHandler(OnScrollViewerDragLeave));
				scrollViewer.RemoveHandler(ScrollViewer.PreviewDropEvent, new DragEventHandler(OnScrollViewerDrop));
			}
		}

		#endregion

		#region DRAG & DROP HELPERS FUNCTIONS

		/// <summary>
		/// OnScrollViewerDragEnter event trap.
		/// </summary>
		static void OnScrollViewerDragEnter(object sender, DragEventArgs e)
		{
			ScrollViewer scrollViewer = sender as ScrollViewer;

			if (scrollViewer != null)
				SetScrollViewerAutoScroll(scrollViewer, true);
		}

		/// <summary>
		/// OnScrollViewerDragLeave event trap
		/// </summary>
		static void OnScrollViewerDragLeave(object sender, DragEventArgs e)
		{
			ScrollViewer scrollViewer = sender as ScrollViewer;

			if (scrollViewer != null)
				SetScrollViewerAutoScroll(scrollViewer, false);
		}

		/// <summary>
		/// OnScrollViewerDrop event trap
		/// </summary>
		static void OnScrollViewerDrop(object sender, DragEventArgs e)
		{
			ScrollViewer scrollViewer = sender as ScrollViewer;

			if (scrollViewer != null)
				SetScrollViewerAutoScroll(scrollViewer, false);
		}

		#endregion

		#region AUTOSCROLL HELPERS FUNCTIONS

		/// <summary>
		/// Generic helper event trap that does the actual auto scrolling
		/// </summary>
		static void OnAutoScroll(object sender, EventArgs e)
		{
			// If the scroll viewer is gone, we need to turn off the timer
			if (_attachedScrollViewer == null)
			{
				// The timer disables itself here once no viewer is attached. A hidden viewer is
				// skipped below but keeps the timer, so scrolling resumes when it is shown again.
				_autoScrollTimer.IsEnabled = false;
				return;
			}

			if (_attachedScrollViewer.IsVisible)
			{
				// Example with the default 50 pixel band on a viewer 400 pixels tall: it scrolls
				// down when mouse Y is above 350 and up when Y is below 50.
				double scrollAreaPixelSize = GetAutoScrollAreaSize(_attachedScrollViewer);

				// Check the auto scrolling horizontal (X) boundary
				if (_attachedScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
				{
					// The mouse position is read on each tick rather than taken from drag event
					// data, so the viewer keeps scrolling while the mouse is held still at the
					// edge.
					double mouseX = MouseUtil.GetPosition(_attachedScrollViewer).X;

					// The half-width check keeps a narrow viewer from treating the same point as
					// inside both edge bands. In a viewer 80 pixels wide, X = 40 is inside both 50
					// pixel bands, but it does not scroll right.
					if (mouseX > _attachedScrollViewer.ActualWidth - scrollAreaPixelSize && mouseX > _attachedScrollViewer.ActualWidth / 2)
						_attachedScrollViewer.LineRight();
					else if (mouseX < scrollAreaPixelSize && _attachedScrollViewer.HorizontalOffset > 0)
						_attachedScrollViewer.LineLeft();
				}

				// Check the auto scrolling vertical (Y) boundary
				if (_attachedScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
				{
					double mouseY = MouseUtil.GetPosition(_attachedScrollViewer).Y;

					// This applies the same rule as the horizontal check. Scrolling up is skipped
					// once VerticalOffset is already 0.
					if (mouseY > _attachedScrollViewer.ActualHeight - scrollAreaPixelSize && mouseY > _attachedScrollViewer.ActualHeight / 2)
						_attachedScrollViewer.LineDown();
					else if (mouseY < scrollAreaPixelSize && _attachedScrollViewer.VerticalOffset > 0)
						_attachedScrollViewer.LineUp();
				}
			}
		}

		#endregion
    }
}
#endregion
