/*
 * Hosts one piece of content on a canvas-like parent and lets a PanAndZoomCalculator decide where
 * it sits and how large it is. When loaded, it feeds the parent's actual size into the calculator
 * and keeps it current through SizeChanged. Whenever the calculator reports a new ContentRect,
 * Update moves this item to the rect's corner with Canvas attached properties and resizes the
 * content to the rect. Mouse handlers, attached or detached according to
 * IsCanvasInteractionEnabled, turn a left-button drag into panning, the wheel into zooming around
 * the pointer, and a double click into a switch to fit mode or back to the previous state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class EditorCanvasPanAndZoomItem : ContentControl
    {
        #region data members

        /// <summary>
        /// Defaults to true; its change callback attaches or removes the mouse handlers, and
        /// OnLoaded attaches them when the item loads while it is true.
        /// </summary>
        public static readonly DependencyProperty IsCanvasInteractionEnabledProperty =
            DependencyProperty.Register("IsCanvasInteractionEnabled", typeof(bool), typeof(EditorCanvasPanAndZoomItem), 
                new FrameworkPropertyMetadata(true, OnIsCanvasInteractionEnabledChanged));

        public bool IsCanvasInteractionEnabled
        {
            get { return (bool)GetValue(IsCanvasInteractionEnabledProperty); }
            set { SetValue(IsCanvasInteractionEnabledProperty, value); }
        }

        /// <summary>
        /// Acts as a trigger: only a change to true has an effect, putting the calculator into fit
        /// mode; a change back to false does nothing.
        /// </summary>
        public static readonly DependencyProperty MoveToDefaultPositionProperty =
            DependencyProperty.Register("MoveToDefaultPosition", typeof(bool), typeof(EditorCanvasPanAndZoomItem),
                 new PropertyMetadata(false, MoveToDefaultPositionChanged));

        public bool MoveToDefaultPosition
        {
            get { return (bool)GetValue(MoveToDefaultPositionProperty); }
            set { SetValue(MoveToDefaultPositionProperty, value); }
        }

        /// <summary>
        /// The change callback routes every new value, including one set by a binding, through the
        /// PnZ setter, so the event subscription and the handoff of state from the old calculator
        /// happen either way.
        /// </summary>
        public static readonly DependencyProperty PnZProperty =
            DependencyProperty.Register("PnZ", typeof(PanAndZoomCalculator), typeof(EditorCanvasPanAndZoomItem),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, PnZPropChanged));

        /// <summary>
        /// Reads the calculator through the PnZ dependency property rather than the _PnZ field, and
        /// assigns ZoomMode only when it is not already Fit.
        /// </summary>
        static void MoveToDefaultPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorCanvasPanAndZoomItem owner = d as EditorCanvasPanAndZoomItem;
            if (owner == null)
                throw new ArgumentException();

            if ((bool)e.NewValue)
            {
                if (owner.PnZ.ZoomMode != ZoomModes.Fit)
                    owner.PnZ.ZoomMode = ZoomModes.Fit;
            }
        }

        static void OnIsCanvasInteractionEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditorCanvasPanAndZoomItem)d).OnIsCanvasInteractionEnabledChanged(e);
        }

        /// <summary>
        /// Derived classes may override this; the base version attaches the handlers when the
        /// property turns true and removes them when it turns false.
        /// </summary>
        protected virtual void OnIsCanvasInteractionEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            if (IsCanvasInteractionEnabled)
                EnableCanvasInteraction();
            else
                DisableCanvasInteration();
        }

        private Cursor PanCursor = Cursors.SizeAll;
        /// <summary>
        /// Used by SetCursor while a drag is in progress; both cursor fields start as the size-all
        /// arrow, and the constructor replaces them with the application's OpenHandCursor resource
        /// when that resource exists.
        /// </summary>
        private Cursor PanningCursor = Cursors.SizeAll;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public EditorCanvasPanAndZoomItem()
        {
            // Starts hidden; Update makes the item visible only once the calculator is initialized
            // and the content is a FrameworkElement.
            Visibility = System.Windows.Visibility.Collapsed;
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            // Gives OnLoaded, the size handler and the mouse handlers a calculator to work with
            // before one is assigned through PnZ; its PropertyChanged is subscribed only by the
            // PnZ setter.
            _PnZ = new PanAndZoomCalculator();

            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
            // The resource must be a CursorHelper; its Cursor becomes both the pan and the panning
            // cursor.
            if (System.Windows.Application.Current.Resources.Contains("OpenHandCursor"))
            {
                PanningCursor = ((CursorHelper)System.Windows.Application.Current.Resources["OpenHandCursor"]).Cursor;
                PanCursor = ((CursorHelper)System.Windows.Application.Current.Resources["OpenHandCursor"]).Cursor;
            }

            // Content is still null at this point, so this returns without effect; the cursor is
            // applied again when interaction is enabled or the mouse enters.
            SetCursor();

            // This constructor overload starts the timer at once, so Stop leaves it idle; a first
            // click enables it for 0.5 seconds, the window in which a second click counts as a
            // double click.
            DblClickTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.Normal, DblClickTimerTick, Dispatcher);
            DblClickTimer.Stop();
        }

        #endregion

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only a FrameworkElement parent supplies a size; it is read now and then refreshed by
            // SizeChanged until OnUnloaded removes the handler.
            if (Parent is FrameworkElement)
            {
                FrameworkElement canvas = Parent as FrameworkElement;
                canvas.SizeChanged += new SizeChangedEventHandler(EditorCanvasPanAndZoomItem_SizeChanged);
                _PnZ.CanvasSize = new Size(canvas.ActualWidth, canvas.ActualHeight);
            }

            if (IsCanvasInteractionEnabled)
                EnableCanvasInteraction();
        }

        private void EnableCanvasInteraction()
        {
            // Removing first keeps each handler attached at most once, since both the property
            // callback and OnLoaded can call this method.
            DisableCanvasInteration();

            // PreviewMouseDown and PreviewMouseUp fire for any mouse button, not only the left
            // one.
            this.PreviewMouseDown += MouseLeftButtonDowned;
            this.MouseMove += new MouseEventHandler(MouseMoved);
            this.PreviewMouseUp += MouseLeftButtonUppped;
            this.MouseWheel += MouseWheeled;
            this.MouseEnter += MouseEntered;
            this.MouseLeave += MouseLeaved;

            SetCursor();
        }

        private void DisableCanvasInteration()
        {
            this.PreviewMouseDown -= MouseLeftButtonDowned;
            this.MouseMove -= MouseMoved;
            this.PreviewMouseUp -= MouseLeftButtonUppped;
            this.MouseWheel -= MouseWheeled;
            this.MouseEnter -= MouseEntered;
            this.MouseLeave -= MouseLeaved;

            SetCursor();
        }

        /// <summary>
        /// Mirrors OnLoaded, so the parent stops calling into this item and the mouse handlers are
        /// removed while it is not loaded.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.Parent is FrameworkElement)
            {
                FrameworkElement canvas = this.Parent as FrameworkElement;
                canvas.SizeChanged -= EditorCanvasPanAndZoomItem_SizeChanged;
            }

            DisableCanvasInteration();
        }

        void EditorCanvasPanAndZoomItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_PnZ != null)
                _PnZ.CanvasSize = e.NewSize;
        }

        /// <summary>
        /// The pan and zoom calculator
        /// </summary>
        public PanAndZoomCalculator PnZ
        {
            get
            {
                return GetValue(PnZProperty) as PanAndZoomCalculator;
            }
            set
            {
                //set the value.
                SetValue(PnZProperty, value);

                // Setting the dependency property above runs PnZPropChanged, which calls this
                // setter again with the same value; that inner call performs the swap, so when
                // control returns here _PnZ already equals value and this block is skipped.
                if (_PnZ != value)
                {
                    // remove event handler from current PnZ if assigned
                    if (_PnZ != null)
                        _PnZ.PropertyChanged -= PnZChanged;

                    // save current PnZ object
                    PanAndZoomCalculator oldPnZ = _PnZ;

                    // set datamember to real PnZ value now
                    _PnZ = value;

                    // in case the new value is not null, perform appropriate actions on it if needed 
                    if (_PnZ != null)
                    {
                        // if old PnZ was intialized before, we should pass all relevant attributes to the new PnZ object
                        if (oldPnZ != null)
                        {
                            // if the canvas size was initialized by PnZCalc itself use the old value othervise
                            // use the one from the new PnZ Object 
                            Size oldObjCanvasSize = oldPnZ.CanvasSize;

                            if (oldObjCanvasSize.IsEmpty == false)
                                _PnZ.CanvasSize = oldPnZ.CanvasSize;

                            if ( !oldPnZ.OriginalContentSize.IsEmpty )
                                _PnZ.OriginalContentSize = oldPnZ.OriginalContentSize;

                            // update ZoomFactor and ZoomMode - existing values
                            _PnZ.ZoomFactor = oldPnZ.ZoomFactor;
                            // ZoomMode is copied after ZoomFactor, so the old mode is the last
                            // value the new calculator receives.
                            _PnZ.ZoomMode = oldPnZ.ZoomMode;
                        }

                        // install event handler to the property change
                        _PnZ.PropertyChanged += PnZChanged;
                    }
                    // Runs even when the new value is null, in which case Update collapses the
                    // item.
                    Update();
                }
            }
        }

        static void PnZPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorCanvasPanAndZoomItem pnzi = d as EditorCanvasPanAndZoomItem;

            // The callback is registered for this type, so d is this class or a subclass, and the
            // cast succeeds.
            pnzi.PnZ = e.NewValue as PanAndZoomCalculator;
        }

        void PnZChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ContentRect changes move or resize the content; other calculator properties are
            // ignored here.
            if (e.PropertyName == "ContentRect")
                Update();
        }

        /// <summary>
        /// An event raised when the content changes.
        /// </summary>
        /// <param name="oldContent"></param>
        /// <param name="newContent"></param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (newContent is FrameworkElement)
            {
                FrameworkElement elem = newContent as FrameworkElement;
                if (!elem.IsLoaded)
                {
                    elem.Loaded += new RoutedEventHandler(ContentLoaded);
                }
            }
            // Runs on every content change, so replacing the content with null or with something
            // that is not a FrameworkElement collapses the item.
            Update();
        }

        void ContentLoaded (object sender, RoutedEventArgs e)
        {
            if ( sender is FrameworkElement )
            {
                FrameworkElement elem = sender as FrameworkElement;
                elem.Loaded -= ContentLoaded;
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        private void Update()
        {
            // There may not yet be content or sufficient data to do an update.
            if ((_PnZ == null) || (!_PnZ.IsInitialized) || !(Content is FrameworkElement))
            {
                Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            Visibility = System.Windows.Visibility.Visible;

            // Position is applied to this item and size to the content; Canvas.Left and Canvas.Top
            // take effect only when the parent is a Canvas.
            FrameworkElement elem = Content as FrameworkElement;

            // Set the location of the object.
            Canvas.SetLeft(this, _PnZ.ContentRect.Left);
            Canvas.SetTop(this, _PnZ.ContentRect.Top);

            // When zoomed the width and height should reflect the current zoom factor.
            elem.Width  = _PnZ.ContentRect.Width;
            elem.Height = _PnZ.ContentRect.Height;
        }

        // Mouse ops:
 
        void SetCursor()
        {
            // The cursor is set on the content, not on this item; PanningCursor is shown only
            // while interaction is enabled and a drag is in progress, and the arrow is shown
            // otherwise.
            FrameworkElement cnvs = Content as FrameworkElement;
            if (cnvs == null)
                return;

            if (!IsCanvasInteractionEnabled)
                cnvs.Cursor = System.Windows.Input.Cursors.Arrow;
            else 
            {
                if (bPanning)
                    cnvs.Cursor = PanningCursor;
                else
                    cnvs.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Records a press so that the matching mouse up can count it as a click; handling the
        /// preview event keeps the bubbling MouseDown from reaching handlers in the content.
        /// </summary>
        void MouseLeftButtonDowned (object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            thisMouseDowned = true;
            e.Handled = true;
        }

        void MouseMoved(object sender, MouseEventArgs e)
        {
            FrameworkElement cnvs = Content as FrameworkElement;
            IInputElement parent = this.Parent as IInputElement;
            if (cnvs == null || parent == null)
                return;

            // A drag starts on the first move with the left button held; capturing on the content
            // keeps move and up events arriving even when the pointer leaves the item.
            if (!bPanning && e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.Capture(cnvs);
                bPanning = true;
                ptStart = e.GetPosition(parent);
            }

            SetCursor();

            if (bPanning)
            {
                System.Windows.Point pt = e.GetPosition(parent);

                // Adds only the movement since the last event, measured in parent coordinates,
                // then resets the start point; for example, a start of (10,10) and a move to
                // (15,12) add (5,2) to Pan.
                _PnZ.Pan = new Vector(_PnZ.Pan.X + (pt.X - ptStart.X), _PnZ.Pan.Y + (pt.Y - ptStart.Y));

                ptStart = pt;
            }

            e.Handled = true;
        }

        void MouseLeftButtonUppped(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ending a drag releases capture and is not counted as a click, so a drag does not
            // feed the double-click logic.
            if (bPanning)
            {
                Mouse.Capture(null);
                bPanning = false;
            }
            else if (thisMouseDowned)
            {
                thisMouseDowned = false;
                // double click
                if (DblClickTimer.IsEnabled)
                {
                    // we click on the item, not empty area
                    // change the zoom mode back to fit
                    if (_PnZ.ZoomMode != ZoomModes.Fit)
                    {
                        _PnZ.ZoomMode = ZoomModes.Fit;
                    }
                    else // go back to previous state
                    {
                        _PnZ.PopState();
                    }
                }

                // Toggles the window: the first click opens it for 0.5 seconds, and the second
                // click acts and then closes it, so a third click starts a new pair.
                DblClickTimer.IsEnabled = !DblClickTimer.IsEnabled;
            }

            SetCursor();

            e.Handled = true;
        }

        void DblClickTimerTick(object sender, EventArgs e)
        {
            // Closing the window when 0.5 seconds pass means a lone click has no effect.
            DblClickTimer.IsEnabled = false;
        }

        void MouseEntered (object sender, MouseEventArgs e)
        {
            SetCursor();
        }

        void MouseLeaved (object sender, MouseEventArgs e)
        {
        }

        void MouseWheeled (object sender, MouseWheelEventArgs e)
        {
            FrameworkElement cnvs = Content as FrameworkElement;
            if (cnvs == null)
                return;

            // While the factor is exactly 1, wheel events arriving within 100 ms of the previous
            // one are dropped, which briefly holds the zoom at 100 %; at any other factor, every
            // event zooms. Timestamps are in milliseconds.
            if (_PnZ.ZoomFactor != 1 || e.Timestamp - _LastMouseWheelTimeStamp > 100) // zoom really needed?
            {
                System.Windows.Point pt_focus = System.Windows.Input.Mouse.GetPosition(cnvs);
                // One standard notch of 120 changes the factor by 0.1: from 1.0, a notch forward
                // asks for 1.1 and a notch back for 0.9, zooming around the pointer position in
                // content coordinates.
                double newZoomFactor = _PnZ.ZoomFactor + e.Delta / (120 * 10.0);
                _PnZ.ZoomAroundPoint(newZoomFactor, pt_focus);
            }
            // Stored for every event, including dropped ones, so steady scrolling at factor 1
            // stays held until there is a pause longer than 100 ms.
            _LastMouseWheelTimeStamp = e.Timestamp;
        }

        #region Data

        /// <summary>
        /// Working calculator; it starts as the constructor's own instance and follows the PnZ
        /// dependency property once a value is assigned there.
        /// </summary>
        PanAndZoomCalculator _PnZ;
        /// <summary>
        /// bPanning is true from the first move with the left button held until the next mouse up;
        /// ptStart is the last pointer position in parent coordinates; thisMouseDowned records a
        /// press not yet matched by an up.
        /// </summary>
        bool bPanning;
        System.Windows.Point ptStart;
        bool thisMouseDowned;
        // for double click detection
        DispatcherTimer DblClickTimer;
        /// <summary>
        /// Timestamp of the previous wheel event, used only by the 100 ms check in MouseWheeled.
        /// </summary>
        int _LastMouseWheelTimeStamp;
        #endregion
    }
}
