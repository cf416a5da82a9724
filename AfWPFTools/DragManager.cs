/*
 * Starts, tracks and ends drag-and-drop operations for one WPF element, and shows a feedback
 * element that follows the cursor during the drag. DragManager listens to the source's preview
 * mouse events. CanDrag handlers approve a press through CanDragEventArgs, and the press is kept
 * as pending until mouse movement turns it into a drag. The DraggingEventArgs built at that point
 * are filled in by the BeginDrag handler and then read back to run DragDrop.DoDragDrop and, if
 * feedback was given, a DragFeedback popup. While the drag runs, each QueryContinueDrag callback
 * moves the popup to the system cursor position. The pending press and the dragging flag belong to
 * each manager, while the feedback override, its offset and AttachedDragFeedback are static and
 * shared by every manager.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF.Controls;

using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
    #region public types
    
    /// <summary>
    /// Passed to CanDrag handlers for each left press. The handlers' final CanDrag value decides
    /// whether the press may become a drag, and RelatedSource and WantNoDragEvent are stored with
    /// the pending press.
    /// </summary>
    public class CanDragEventArgs:EventArgs
    {
        public CanDragEventArgs ( MouseButtonEventArgs mouseButtonEventArgs )
        {
            _MouseButtonEventArgs = mouseButtonEventArgs;
        }

        public MouseButtonEventArgs MouseButtonEventArgs
        {
            get { return _MouseButtonEventArgs; }
            set { _MouseButtonEventArgs = value; }
        }

        public object RelatedSource
        {
            get { return _RelatedSource; }
            set { _RelatedSource = value; }
        }

        public bool CanDrag
        {
            get { return _CanDrag; }
            set { _CanDrag = value; }
        }

        public bool Handled
        {
            get { return _Handled; }
            set { _Handled = value; }
        }

        /// <summary>
        /// When true, a press that is released before the mouse moves far enough raises NoDrag.
        /// </summary>
        public bool WantNoDragEvent
        {
			get { return _WantNoDragEvent; }
			set { _WantNoDragEvent = value; }
		}

        private MouseButtonEventArgs _MouseButtonEventArgs;
        private object _RelatedSource;
        private bool _CanDrag;
        private bool _Handled;
		private bool _WantNoDragEvent;
    }

    /// <summary>
    /// Built once per drag (or per NoDrag). The BeginDrag handler fills it in, DoDrag reads it
    /// back, and the same instance then goes to EndDrag and DragEnded with Result set.
    /// </summary>
    public class DraggingEventArgs:EventArgs
    {
        public DraggingEventArgs(UIElement uiElement, Point startPoint,
                                object originalSource, object relatedSource)
        {
            _UIElement = uiElement;
            _StartPoint = startPoint;
            _OriginalSource = originalSource;
            _RelatedSource = relatedSource;
            _DragFeedbackOpacity = DragManager.DefaultDragFeedbackOpacity;
            // A null offset lets DoDrag fall back to DragFeedbackOverrideOffset and then to (0,0).
            _DragFeedbackOffset = null;
        }

        /// <summary>
        /// Must be set to something other than None by the BeginDrag handler, or DoDrag abandons
        /// the drag.
        /// </summary>
        public DragDropEffects AllowedEffects
        {
            get { return _AllowedEffects; }
            set { _AllowedEffects = value; }
        }

        public UIElement UIElement
        {
            get { return _UIElement; }
        }

        public object OriginalSource
        {
            get { return _OriginalSource; }
        }

        public object RelatedSource
        {
            get { return _RelatedSource; }
        }

        public Point StartPoint
        {
            get { return _StartPoint; }
        }

        /// <summary>
        /// Must be non-null after BeginDrag, or no drag starts and EndDrag is not raised.
        /// </summary>
        public IDataObject DataObject
        {
            get { return _DataObject; }
            set { _DataObject = value; }
        }

        public UIElement DragFeedback
        {
            get { return _DragFeedback; }
            set { _DragFeedback = value; }
        }

        public double DragFeedbackOpacity
        {
            get { return _DragFeedbackOpacity; }
            set { _DragFeedbackOpacity = value; }
        }

        public UIElement DragFeedbackPlacementTarget
        {
            get { return _DragFeedbackPlacementTarget; }
            set { _DragFeedbackPlacementTarget = value; }
        }

        /// <summary>
        /// The cursor's position inside the feedback. Offset (10,20) with the cursor at screen
        /// (500,300) puts the feedback's top-left at (490,280).
        /// </summary>
        public Point? DragFeedbackOffset
        {
            get { return _DragFeedbackOffset; }
            set { _DragFeedbackOffset = value; }
        }

        public LayoutType DragFeedbackLayoutType
        {
            get { return _DragFeedbackLayoutType; }
            set { _DragFeedbackLayoutType = value; }
        }

        /// <summary>
        /// Filled with the effect returned by DragDrop.DoDragDrop before EndDrag and DragEnded are
        /// raised.
        /// </summary>
        public DragDropEffects Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        /// <summary>
        /// Setting this in BeginDrag stops the drag before DoDragDrop runs.
        /// </summary>
        public bool Canceled
        {
            get { return _Canceled; }
            set { _Canceled = value; }
        }

        /// <summary>
        /// Holds the move that started the drag, or the button-up event for NoDrag.
        /// </summary>
        public MouseEventArgs MouseEventArgs
        {
            get { return _MouseEventArgs; }
            internal set { _MouseEventArgs = value; }
        }

        private UIElement _UIElement;
        private object _OriginalSource;
        private object _RelatedSource;
        private Point _StartPoint;
        private DragDropEffects _AllowedEffects;
        private IDataObject _DataObject;
        private UIElement _DragFeedback;
        private LayoutType _DragFeedbackLayoutType;
        private double _DragFeedbackOpacity;
        private UIElement _DragFeedbackPlacementTarget;
        private Point? _DragFeedbackOffset;

        private DragDropEffects _Result;
        private bool _Canceled;
        private MouseEventArgs _MouseEventArgs;
    }


    /// <summary>
    /// Starts drags from its source element. A left press (or a RequestBeginDragEvent raised by an
    /// item) asks CanDrag's handlers, if any, to allow it; moving the mouse beyond the system drag
    /// distance raises BeginDrag, whose handler supplies the data, effects and feedback, then runs
    /// the OLE drag and raises EndDrag and DragEnded. A press that ends without a drag raises
    /// NoDrag when a CanDrag handler asked for it.
    /// </summary>
    public class DragManager
    {
        /// <summary>
        /// Copied into every new DraggingEventArgs and applied to the feedback element by
        /// DragFeedback.
        /// </summary>
        public const double DefaultDragFeedbackOpacity = 0.7;

        /// <summary>
        /// Lets an item that handles its own mouse press still start a drag by bubbling the press
        /// up to the manager.
        /// </summary>
        public static readonly RoutedEvent RequestBeginDragEvent =
            EventManager.RegisterRoutedEvent("RequestBeginDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragManager));

        /// <summary>
        /// Raised by items whose own mouse handling hides the press from the drag source.
        /// </summary>
        public class RequestBeginDragEventArgs : RoutedEventArgs
        {
            public RequestBeginDragEventArgs(RoutedEvent routedEvent)
                : base(routedEvent)
            {
            }

            public MouseButtonEventArgs MouseDownEventArgs { get; set; }
        }

        private static UIElement _DragFeedbackOverride;

        /// <summary>
        /// Replaces the shown drag feedback while set; null shows the drag's own feedback again.
        /// </summary>
        public static UIElement DragFeedbackOverride
        {
            get { return _DragFeedbackOverride; }
            set
            {
                // The change event fires on every set, even when the value is the same, and its
                // sender is null because the property is static.
                _DragFeedbackOverride = value;
                EventHandler handler = DragFeedbackOverrideChanged;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Where the cursor sits in the feedback, used when the drag gives no offset of its own.
        /// </summary>
        public static Point? DragFeedbackOverrideOffset { get; set; }

        /// <summary>
        /// The feedback element of the running drag, or null.
        /// </summary>
        public static UIElement AttachedDragFeedback { get; private set; }

        /// <summary>
        /// DragFeedback subscribes to this only while attached, so an override swaps the content of
        /// any running drag's popup.
        /// </summary>
        public static event EventHandler DragFeedbackOverrideChanged;
        public static event DraggingEventHandler DragEnded;
        public static event QueryContinueDragEventHandler QueryContinueDrag;

        public event CanDragEventHandler CanDrag;
        public event DraggingEventHandler BeginDrag;
        public event DraggingEventHandler EndDrag;
        public event DraggingEventHandler NoDrag;

        private readonly UIElement _Source;
        private MouseButtonEventArgs _PendingPress;
        private Point _StartPoint;
        private object _RelatedSource;
        private bool _WantNoDragEvent;
        private bool _IsDragging;
        private DragFeedback _Feedback;
        private Point _FeedbackOffset;

        /// <summary>
        /// Only a pending press and the dragging flag are kept between events, so one manager
        /// handles one drag at a time.
        /// </summary>
        public DragManager(UIElement source)
        {
            _Source = source;
            _Source.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _Source.PreviewMouseMove += OnPreviewMouseMove;
            _Source.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            _Source.QueryContinueDrag += OnQueryContinueDrag;
            // Registered with handledEventsToo so the request still arrives when an inner element
            // marks it handled.
            _Source.AddHandler(RequestBeginDragEvent, new RoutedEventHandler(OnRequestBeginDrag), true);
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Press(e);
        }

        private void OnRequestBeginDrag(object sender, RoutedEventArgs e)
        {
            RequestBeginDragEventArgs request = e as RequestBeginDragEventArgs;
            // Skips a request carrying the very press that OnPreviewMouseLeftButtonDown already
            // recorded, so CanDrag is not asked twice for it.
            if (request != null && request.MouseDownEventArgs != null && request.MouseDownEventArgs != _PendingPress)
            {
                Press(request.MouseDownEventArgs);
            }
        }

        private void Press(MouseButtonEventArgs e)
        {
            if (_IsDragging)
            {
                return;
            }

            // Cleared first so that a refused press leaves no earlier press pending.
            _PendingPress = null;
            CanDragEventArgs args = new CanDragEventArgs(e);
            if (CanDrag != null)
            {
                CanDrag(_Source, args);
            }
            // With no CanDrag handlers every press qualifies. With handlers, the CanDrag value
            // left on the shared args after the last handler runs decides.
            if (CanDrag != null && !args.CanDrag)
            {
                return;
            }

            _PendingPress = e;
            _StartPoint = e.GetPosition(_Source);
            _RelatedSource = args.RelatedSource;
            _WantNoDragEvent = args.WantNoDragEvent;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_PendingPress == null || _IsDragging)
            {
                return;
            }
            // The button was released without a button-up reaching this element, so the pending
            // press is dropped.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _PendingPress = null;
                return;
            }

            Vector moved = e.GetPosition(_Source) - _StartPoint;
            // The drag starts once either axis reaches its system minimum. With minimums of 4 and
            // 4, a move of (3,5) starts a drag and (3,3) does not.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // The pending press is cleared before DoDrag so that moves during the blocking drag
            // cannot start another one.
            MouseButtonEventArgs press = _PendingPress;
            _PendingPress = null;
            DoDrag(press, e);
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_PendingPress == null)
            {
                return;
            }

            MouseButtonEventArgs press = _PendingPress;
            _PendingPress = null;
            // A press that never turned into a drag ends here, and NoDrag is raised only if a
            // CanDrag handler asked for it.
            if (_WantNoDragEvent && NoDrag != null)
            {
                DraggingEventArgs args = new DraggingEventArgs(_Source, _StartPoint, press.OriginalSource, _RelatedSource);
                args.MouseEventArgs = e;
                NoDrag(_Source, args);
            }
        }

        private void DoDrag(MouseButtonEventArgs press, MouseEventArgs move)
        {
            DraggingEventArgs args = new DraggingEventArgs(_Source, _StartPoint, press.OriginalSource, _RelatedSource);
            args.MouseEventArgs = move;
            if (BeginDrag != null)
            {
                BeginDrag(_Source, args);
            }
            // With no BeginDrag handler, DataObject stays null, so the press is dropped without
            // any end events.
            if (args.Canceled || args.DataObject == null || args.AllowedEffects == DragDropEffects.None)
            {
                return;
            }

            // Setting this blocks new presses and moves and lets OnQueryContinueDrag act on this
            // drag.
            _IsDragging = true;
            try
            {
                if (args.DragFeedback != null)
                {
                    // The drag's own offset wins, then the override offset, then (0,0).
                    _FeedbackOffset = args.DragFeedbackOffset ?? DragFeedbackOverrideOffset ?? new Point(0, 0);
                    _Feedback = new DragFeedback(args);
                    AttachedDragFeedback = args.DragFeedback;
                    _Feedback.Attach();
                    // Places the popup at the cursor before the first QueryContinueDrag callback
                    // arrives.
                    MoveFeedback();
                }

                // DoDragDrop blocks until the drop or cancel, and the source's QueryContinueDrag
                // events keep the feedback moving meanwhile.
                args.Result = DragDrop.DoDragDrop(_Source, args.DataObject, args.AllowedEffects);
            }
            finally
            {
                // The finally block closes the popup and resets the shared state even if the drag
                // throws, but EndDrag and DragEnded are raised only after a normal return.
                if (_Feedback != null)
                {
                    _Feedback.Detach();
                    _Feedback = null;
                }
                AttachedDragFeedback = null;
                _IsDragging = false;
            }

            if (EndDrag != null)
            {
                EndDrag(_Source, args);
            }
            if (DragEnded != null)
            {
                DragEnded(_Source, args);
            }
        }

        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (!_IsDragging)
            {
                return;
            }
            // Escape cancels the drag. The static QueryContinueDrag subscribers run afterwards and
            // can still change e.Action.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
            }
            MoveFeedback();
            if (QueryContinueDrag != null)
            {
                QueryContinueDrag(_Source, e);
            }
        }

        /// <summary>
        /// The mouse does not report positions to WPF while OLE drags, so the cursor is read from
        /// the system.
        /// </summary>
        private void MoveFeedback()
        {
            if (_Feedback == null)
            {
                return;
            }
            POINT cursor;
            if (GetCursorPos(out cursor))
            {
                // While an override element with its own offset is shown, that offset replaces the
                // one chosen at drag start.
                Point offset = DragFeedbackOverride != null && DragFeedbackOverrideOffset.HasValue ? DragFeedbackOverrideOffset.Value : _FeedbackOffset;
                _Feedback.TopLeft = new Point(cursor.X - offset.X, cursor.Y - offset.Y);
            }
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Returns the cursor position in screen pixels, which matches the coordinates SetWindowPos
        /// takes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);
    }

    #endregion


    #region internal types

    /// <summary>
    /// A popup that hosts the drag feedback element and is moved directly through its native window
    /// handle so it can track the cursor during OLE drags.
    /// </summary>
    internal class DragFeedback:Popup
    {
        private const int GWL_EXSTYLE = -20;

        private const int WS_EX_TRANSPARENT = 0x0020;
        private const int WS_EX_LAYERED = 0x80000;

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_NOACTIVATE = 0x0010;

        public DragFeedback(DraggingEventArgs args)
        {
            _dragFeedback = args.DragFeedback;

            // PopupAnimation only has an effect when AllowsTransparency is true.
            AllowsTransparency = true;
            PopupAnimation = PopupAnimation.Fade;

            if(args.DragFeedbackPlacementTarget != null)
            {
                PlacementTarget = args.DragFeedbackPlacementTarget;
            }
            else
            {
                // Without a placement target from the handler, the popup is placed relative to the
                // element the press hit, or gets none if that was not a UIElement.
                PlacementTarget = args.OriginalSource as UIElement;
            }

            if(_dragFeedback != null)
            {
                // The opacity is set on the caller's element itself, not on the popup.
                args.DragFeedback.Opacity = args.DragFeedbackOpacity;

                Child = _dragFeedback;
            }
        }

        public void Attach()
        {
            // The popup subscribes to a static event, so it stays referenced until Detach removes
            // the handler.
            DragManager.DragFeedbackOverrideChanged += OnDragFeedbackOverrideChanged;
            IsOpen = true;
        }

        public void Detach()
        {
            IsOpen = false;
            DragManager.DragFeedbackOverrideChanged -= OnDragFeedbackOverrideChanged;
        }

        public Point TopLeft
        {
            set { SetPosition(value); }
        }

        /// <summary>
        /// Does nothing until the child is hosted in a window, which happens once the popup is
        /// open. NOSIZE keeps the current size, so the zero width and height are ignored, and
        /// NOACTIVATE keeps focus away from the popup.
        /// </summary>
        public void SetPosition(Point pos)
        {
            System.IntPtr hwnd=System.IntPtr.Zero;

            System.Windows.Interop.HwndSource hs =
                PresentationSource.FromVisual(Child) as System.Windows.Interop.HwndSource;

            if (hs != null)
            {
                hwnd = hs.Handle;
            }

            if (hwnd != System.IntPtr.Zero)
            {
                // The coordinates are truncated to whole pixels.
                SetWindowPos(hwnd, System.IntPtr.Zero,
                    (int) pos.X, (int) pos.Y,
                    0, 0,
                    SWP_NOSIZE | SWP_NOACTIVATE);
            }
        }

        private void OnDragFeedbackOverrideChanged(object sender, EventArgs e)
        {
            UpdateDragFeedbackOverride();
        }

        private void UpdateDragFeedbackOverride()
        {
            UIElement dragFeedbackOverride = DragManager.DragFeedbackOverride;

            // Swaps content in place, so the drag's own feedback comes back when the override is
            // set to null.
            if(dragFeedbackOverride != null)
                Child = dragFeedbackOverride;
            else
                Child = _dragFeedback;
        }

        protected override void OnOpened(EventArgs e)
        {
            System.IntPtr hwnd =
                ((System.Windows.Interop.HwndSource) PresentationSource.FromVisual(Child)).Handle;

            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);

            // The layered and transparent extended styles let mouse hit-testing pass through the
            // popup to the drop targets beneath the cursor.
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT | WS_EX_LAYERED);
        }

        [System.Runtime.InteropServices.DllImport("USER32.DLL", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(System.IntPtr hwnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("USER32.DLL", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(System.IntPtr hwnd, int nIndex, int nFlags);

        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SetWindowPos")]
        private static extern int SetWindowPos(System.IntPtr hwnd, System.IntPtr hwndInsertAfter,
            int x, int y, int cx, int cy, int wFlags);

        private System.Windows.UIElement _dragFeedback;
    }

    #endregion
}
