/*
 * Turns raw left-button MouseDown/MouseUp on an element into a bubbling MouseClick routed event
 * that reports how many clicks formed one gesture. AddMouseClickHandler stores a per-element
 * helper in an attached property and hooks static mouse handlers, which find that helper and pass
 * left-button events to its instance methods. A press and release at the same point starts a timer
 * set to the double-click time. A further release before the timer fires raises one MouseClick
 * with the accumulated count; otherwise the tick raises it. The DoubleClickTime attached property
 * sets the timer interval, both at construction and when it changes.
 */
namespace Braveren.AppFramework.WPF
{
    #region Using Directives
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Runtime.InteropServices;
    #endregion

    // This code shows a way how to define new bubbling events attached to
    // an element by the parent element and how to generate these events out of
    // mouse events.

    public class MouseEventsHelper
    {
        #region Attached Property
        /// <summary>
        /// Holds the helper for each element; the static mouse handlers read it to route events,
        /// and null means the element has no click logic.
        /// </summary>
        public static readonly DependencyProperty MouseEventsHelperProperty =
            DependencyProperty.RegisterAttached("MouseEventsHelper", typeof(MouseEventsHelper), typeof(MouseEventsHelper),
            new UIPropertyMetadata(null));

        public static MouseEventsHelper GetMouseEventsHelper(DependencyObject obj)
        {
            return (MouseEventsHelper)obj.GetValue(MouseEventsHelperProperty);
        }

        public static void SetMouseEventsHelper(DependencyObject obj, MouseEventsHelper value)
        {
            obj.SetValue(MouseEventsHelperProperty, value);
        }

        /// <summary>
        /// Shared static handler for every hooked element: it looks up that element's helper and
        /// forwards only left-button presses.
        /// </summary>
        private static void OnAttachedElementMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = sender as UIElement;
            MouseEventsHelper helper = GetMouseEventsHelper(element);
            if (element != null && helper != null && e.ChangedButton == MouseButton.Left)
            {
                helper.OnMouseLeftButtonDown(element, e);
            }
        }

        private static void OnAttachedElementMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIElement element = sender as UIElement;
            MouseEventsHelper helper = GetMouseEventsHelper(element);
            if (element != null && helper != null && e.ChangedButton == MouseButton.Left)
            {
                helper.OnMouseLeftButtonUp(element, e);
            }
        }
        #endregion

        #region Class Data Members
        /// <summary>
        /// Native call returning the system double-click time in milliseconds; it is used only as
        /// the default of DoubleClickTime.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();
        /// <summary>
        /// Runs while a finished click waits for a possible follow-up; its IsEnabled flag is the
        /// "click pending" state that the down and up handlers test.
        /// </summary>
        private DispatcherTimer _clickDetermineTimer;
        /// <summary>
        /// Position of the latest left press relative to the element; releases are compared with
        /// it, and it is reported as ClickedPoint.
        /// </summary>
        private Point _clickedPoint;
        private int _clickCount;
        private UIElement _UIElement;
        private MouseButtonEventArgs _lastMouseEvent = null;
        #endregion

        #region Construction
        private MouseEventsHelper(UIElement element)
        {
            _UIElement = element;
            _clickDetermineTimer = new DispatcherTimer();
            // The interval is read in milliseconds from the element's DoubleClickTime attached
            // property, so a value set before AddMouseClickHandler is honoured.
            _clickDetermineTimer.Interval = new TimeSpan(0, 0, 0, 0, (Int32) MouseEventsHelper.GetDoubleClickTime(element));
            _clickDetermineTimer.Tick += new EventHandler(_clickTimer_Tick);
            _clickDetermineTimer.IsEnabled = false;

        }
        #endregion

        #region Double Click Time Property
        /// <summary>
        /// The default is read from the system once, at registration, so elements left at the
        /// default keep that value.
        /// </summary>
        public static readonly DependencyProperty DoubleClickTimeProperty =
                                    DependencyProperty.RegisterAttached("DoubleClickTime", typeof(int), typeof(MouseEventsHelper),
                                    new UIPropertyMetadata((int)GetDoubleClickTime(), OnDoubleClickTimeChanged));

        public static int GetDoubleClickTime(DependencyObject obj)
        {
            return (int)obj.GetValue(DoubleClickTimeProperty);
        }

        public static void SetDoubleClickTime(DependencyObject obj, int value)
        {
            obj.SetValue(DoubleClickTimeProperty, value);
        }

        /// <summary>
        /// Only an already attached helper is updated; a helper created later reads the value in
        /// its constructor.
        /// </summary>
        private static void OnDoubleClickTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            MouseEventsHelper helper = GetMouseEventsHelper(element);
            if (element != null && helper!=null)
            {
                helper._clickDetermineTimer.Interval = new TimeSpan(0, 0, 0, 0, (Int32) MouseEventsHelper.GetDoubleClickTime(helper._UIElement));
            }
        }
        #endregion

        #region Click Event
        public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent("MouseClick", RoutingStrategy.Bubble,
            typeof(MouseClickHelperEventHandler), typeof(MouseEventsHelper));

		/// <summary>
		/// Fires when the double-click time passes after a release with no further release;
		/// disabling the timer makes each wait one-shot.
		/// </summary>
		private void _clickTimer_Tick(object sender, EventArgs e)
        {
            _clickDetermineTimer.IsEnabled = false;

            //this is for slow double click, that should not lead to single click event
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                RaiseClickEvent(_UIElement, _lastMouseEvent);
        }

        /// <summary>
        /// Points count as equal when both axis offsets are strictly below the system drag
        /// thresholds; e.g. with thresholds of 4, (10,10) and (13,12) match, but (10,10) and
        /// (14,10) do not.
        /// </summary>
        private bool ArePointsEqual(Point p1, Point p2)
        {
            Vector difference = p1 - p2;
            return Math.Abs(difference.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(difference.Y) < SystemParameters.MinimumVerticalDragDistance;
        }

        private void OnMouseLeftButtonDown(UIElement element, MouseButtonEventArgs e)
        {
            // A new press far from the previous one while a click is pending ends that gesture at
            // once. The pending click is raised with the old count and point, and the stopped
            // timer makes the count below restart at 1.
            if (_clickDetermineTimer.IsEnabled && !ArePointsEqual(_clickedPoint, e.GetPosition(element)))
            {
                _clickDetermineTimer.IsEnabled = false;
                RaiseClickEvent(element, e);
            }
            _lastMouseEvent = e;
            _clickedPoint = e.GetPosition(element);
            // A press inside the pending window extends the gesture: down, up, down gives count 2,
            // and a third quick press gives 3.
            if (_clickDetermineTimer.IsEnabled)
                _clickCount++;
            else
                _clickCount = 1;
        }

        private void OnMouseLeftButtonUp(UIElement element, MouseButtonEventArgs e)
        {
            // Unlike ArePointsEqual, this compares exact positions: any movement between press and
            // release stops the timer and raises nothing, dropping a pending click.
            if (e.GetPosition(element) != _clickedPoint)
            {
                _clickDetermineTimer.IsEnabled = false;
                return;
            }

            // A release within the window, e.g. down (count 1), up (timer starts), down (count 2),
            // then this up raises one MouseClick with ClickCount 2.
            if (_clickDetermineTimer.IsEnabled)
            {
                _clickDetermineTimer.IsEnabled = false;
                RaiseClickEvent(element, e);
            }
            else
            {
                _clickDetermineTimer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reports the current _clickCount and _clickedPoint, so callers raise before updating
        /// them; the button is always Left.
        /// </summary>
        private void RaiseClickEvent(UIElement element, MouseButtonEventArgs e)
        {
            MouseClickHelperEventArgs clickEventArgs = new MouseClickHelperEventArgs(MouseClickEvent, _clickCount,
                _clickedPoint, MouseButton.Left, e);
            element.RaiseEvent(clickEventArgs);
        }

        public static void AddMouseClickHandler(DependencyObject d, MouseClickHelperEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                // Each call installs a fresh helper, which discards any pending click state of an
                // earlier one.
                SetMouseEventsHelper(element, new MouseEventsHelper(element));
                // Removing before adding keeps each mouse handler registered once when several
                // click handlers are added to one element.
                element.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnAttachedElementMouseDown));
                element.RemoveHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(OnAttachedElementMouseUp));
                // The true argument makes these handlers run even for presses that a child control
                // has already marked handled.
                element.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnAttachedElementMouseDown), true);
                element.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(OnAttachedElementMouseUp), true);
                element.AddHandler(MouseClickEvent, handler);
            }
        }

        public static void RemoveMouseClickHandler(DependencyObject d, MouseClickHelperEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                // Detaches the helper and both mouse handlers, so the element raises no more
                // MouseClick events, even for other handlers still added.
                SetMouseEventsHelper(element, null);
                element.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnAttachedElementMouseDown));
                element.RemoveHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(OnAttachedElementMouseUp));
                element.RemoveHandler(MouseClickEvent, handler);
            }
        }
        
        #endregion
    }

    /// <summary>
    /// MouseEvent is the down or up event that completed the gesture, or the last press when the
    /// timer raised the click.
    /// </summary>
    public class MouseClickHelperEventArgs : RoutedEventArgs
    {
        public int ClickCount { get; set; }
        public Point ClickedPoint { get; set; }
        public MouseButton ChangedButton { get; set; }
        public MouseButtonEventArgs MouseEvent { get; set; }

        public MouseClickHelperEventArgs(RoutedEvent routedEvent, int clickCount, Point clickedPoint, MouseButton changedButton, MouseButtonEventArgs mouseEvent)
            : base(routedEvent)
        {
            ClickCount = clickCount;
            ClickedPoint = clickedPoint;
            ChangedButton = changedButton;
            MouseEvent = mouseEvent;
        }
    }    
}
