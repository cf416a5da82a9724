/*
 * Translates mouse, keyboard, wheel and drag-and-drop input on the timeline into edit actions on
 * the sequence model. Each pointer position is mapped to a track by hit testing and to a time by
 * GetTimeFromX, then classified by GetEditStateUnderMouse into an EditStates value held by the
 * nested EditStateMachine. Mouse down advances that state, mouse move sends simulateIt actions
 * while a drag is in progress, and mouse up commits with doIt and then re-derives the state from
 * the pointer. Every state change refreshes CursorMode, IsDragMode, selection rectangle visibility
 * and the track tooltip. External drags are coalesced: DragOver stores its arguments and the next
 * rendered frame simulates the insert, while Drop commits it. Dragging near the left or right edge
 * drives AutoScroll, and OnStartTimeChanged re-simulates the current drag as the view moves under
 * a still pointer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Documents;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.ComponentModel;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for BasicTimelineControl.xaml
    /// </summary>
    public partial class BasicTimelineControl : BasicSelectionControl, IBasicControlInfo
    {
        #region Fields

        private const Int32 DRAGOVERINSERTTRACKDELAYCOUNTER = 8;
        /// <summary>
        /// Horizontal tolerance in pixels for a copy-move. With Control held and the pointer still
        /// on the mouse-down track, moves that stay within 5 pixels either side of the mouse-down X
        /// do not start a clip move. For example, a mouse down at X 400 ignores X 404, but X 406
        /// starts the move.
        /// </summary>
        private const Double CLIPCOPY_MOVEPIXEL = 5;
        /// <summary>
        /// Upper and lower pixel bounds passed to IsMouseInMoveRegion outside trim mode. A clip
        /// narrower than the lower bound has no move region, and the edge margin around a clip is
        /// capped at the upper bound.
        /// </summary>
        private const Double ADJUST_DISTANCEPIXELS_MAX = 15;
        private const Double ADJUST_DISTANCEPIXELS_MIN = 2;
        /// <summary>
        /// Pixel cap on the margin that separates a gap's move region from the neighbouring clips,
        /// and on the gap tolerance in IsMouseInTrimPointRegion.
        /// </summary>
        private const Double ADJUST_DISTANCEPIXELSGAP_MAX = 15;
        /// <summary>
        /// Wider bounds that replace the normal ones while the model is in trim mode. They make the
        /// edge zones larger, so edges are easier to hit when picking trim points.
        /// </summary>
        private const Double ADJUST_TRIMMODE_DISTANCEPIXELS_MAX = 200;
        private const Double ADJUST_TRIMMODE_DISTANCEPIXELS_MIN = 20;
        /// <summary>
        /// Pixel distances on each side of an edit point within which IsMouseInAdjustBothRegion
        /// reports a hit.
        /// </summary>
        private const Double ADJUSTBOTH_DISTANCEPIXELS_LEFT = 4;
        private const Double ADJUSTBOTH_DISTANCEPIXELS_RIGHT = 4;
        const bool TRIMBOTH = false;

        /// <summary>
        /// Feature switch source, consulted in the constructor and when a header drag begins to
        /// decide whether tracks may be copied or reordered.
        /// </summary>
        private IPixieHandler _pixie;
        /// <summary>
        /// Supplies the mouse distance and rate figures that IsMouseFast multiplies.
        /// </summary>
        private IStatistics _istat;
        private Double _trackHeaderWidth;
        private Double _trackWidth;
        /// <summary>
        /// Track range found by the selection-rectangle hit test. GetTracksInRect first resets them
        /// to Int32.MaxValue and Int32.MinValue, so a rectangle that hits no track leaves the
        /// maximum negative and DoSelectionRect sends no select action.
        /// </summary>
        private Int32 _minTrackIndex;
        private Int32 _maxTrackIndex;
        /// <summary>
        /// Set whenever the visible time span or start changes outside auto-scroll. DoClipMove
        /// consumes it to shift the mouse-down time so a moving clip keeps its offset from the
        /// pointer after the view changes.
        /// </summary>
        private Boolean _viewHasChanged;
        /// <summary>
        /// The insert action last started by a drag; doNothing means there is nothing to cancel.
        /// DoDragInsertCancel resets it, which makes repeated cancels harmless.
        /// </summary>
        private EditActions _insertAction = EditActions.doNothing;
        private String _tlToolTipInfo = String.Empty;
        private Boolean _allowDropOnRuler;

        /// <summary>
        /// Runs once for the type. It registers the width routed events and the dependency
        /// properties, and hooks PreviewKeyDown and PreviewKeyUp for every UIElement with
        /// handledEventsToo set to true. Modifier changes are therefore seen even after other
        /// handlers have marked the key events handled. The class handlers forward to the static
        /// KeyboardKeyStateChanged event, which each loaded instance subscribes to.
        /// </summary>
        static BasicTimelineControl()
        {
            TrackHeaderWidthChangedEvent = EventManager.RegisterRoutedEvent("TrackHeaderWidthChanged", RoutingStrategy.Bubble, typeof(Api.TrackWidthChangedEventHandler), typeof(BasicTimelineControl));
            TrackWidthChangedEvent = EventManager.RegisterRoutedEvent("TrackWidthChanged", RoutingStrategy.Bubble, typeof(Api.TrackWidthChangedEventHandler), typeof(BasicTimelineControl));

            // The default of -1 means no scroll request. The change callback ignores negative
            // values, and, as with any dependency property, setting the same index twice in a row
            // does not call the callback again.
            ScrollToTrackIndexProperty = DependencyProperty.Register("ScrollToTrackIndex", typeof(Int32), typeof(BasicTimelineControl), new UIPropertyMetadata((Int32)(-1), new PropertyChangedCallback(OnScrollToTrackIndexPropertyChanged)));

            // Normally we would explicitly call OnPropertyChanged in the IsDragMode property set handler, however in this instance it was easier to raise the property changed event implicitly.
            IsDragModePropertyKey = DependencyProperty.RegisterReadOnly("IsDragMode", typeof(bool), typeof(BasicTimelineControl), new PropertyMetadata(false));
            IsDragModeProperty = IsDragModePropertyKey.DependencyProperty;

            CursorModePropertyKey = DependencyProperty.RegisterReadOnly("CursorMode", typeof(CursorModes), typeof(BasicTimelineControl), new PropertyMetadata(CursorModes.None));
            CursorModeProperty = CursorModePropertyKey.DependencyProperty;

            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnKeyboardKeyStateChanged), true); 
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewKeyUpEvent, new KeyEventHandler(OnKeyboardKeyStateChanged), true); 
        }

        /// <summary>
        /// Subscribes lifecycle and focus handlers before InitializeComponent, and uses named
        /// elements such as trackHeaderTree only after it, once they exist. The edit state machine
        /// is created by its field initializer before this body runs, which is why its event can be
        /// subscribed here.
        /// </summary>
        public BasicTimelineControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // handledEventsToo is true so a deferred focus request is still applied when a child
            // has already handled the focus event.
            AddHandler(UIElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus), true);

            ZoomByWheelCallback = new Action<Int32>(DoZoomByWheel);
            ScrubByWheelCallback = new Action<Int32, Boolean>(DoScrubByWheel);

            InitializeComponent();

            _istat = PublicInterface.Get<IStatistics>();
            _pixie = PublicInterface.Get<IPixieHandler>();

            // Removes the header tree's self-copy and self-reposition drag abilities when the
            // matching features are switched off, so track copy and reorder cannot start from the
            // headers.
            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.AMA_TRACK_COPY))
                trackHeaderTree.AllowDragFlags -= DragFlags.CopySelf;
            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.AMA_TRACK_REORDER))
                trackHeaderTree.AllowDragFlags -= DragFlags.RepositionSelf;

            _editStateMachine.EditStateChangeEvent += OnEditStateChanged;

            // The DispatcherTimer constructor that takes a callback also starts the timer, so it
            // is stopped right away. From then on it runs only as a one-shot 50 ms delay that
            // DoClipMove starts for fast pointer moves.
            _moveTimer = new System.Windows.Threading.DispatcherTimer(
                        new System.TimeSpan(0, 0, 0, 0, 50),
                        System.Windows.Threading.DispatcherPriority.Send,
                        MoveTimerTick,
                        this.Dispatcher);

            _moveTimer.Stop();


            // Clipboard commands are routed to this control while it holds logical focus.
            // Activated decides which commands are available, and the other three handlers turn
            // them into selection edit actions.
            _clipboardMgr = new ClipboardManager(this, ClipboardManager.Activation.LogicalFocus);
            _clipboardMgr.Activated += OnClipboardManagerActivated;
            _clipboardMgr.Copy += OnCopy;
            _clipboardMgr.Paste += OnPaste;
            _clipboardMgr.Cut += OnCut;

        }
        #endregion

        #region dependency events
        /// <summary>
        /// Copies the measured header width into TrackHeaderWidth, which notifies bindings and
        /// raises the bubbling routed event only when the width really changed.
        /// </summary>
        private void OnTrackHeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TrackHeaderWidth = e.NewSize.Width;
        }

        private void OnTrackSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TrackWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Both width properties follow the same pattern: an equality guard, then a
        /// property-changed notification, then a bubbling TrackWidthChangedEventArgs carrying the
        /// new width. Identical sizes produce no event.
        /// </summary>
        public Double TrackHeaderWidth
        {
            get
            {
                return _trackHeaderWidth;
            }
            set
            {
                if (_trackHeaderWidth != value)
                {
                    _trackHeaderWidth = value;
                    OnPropertyChanged("TrackHeaderWidth");
                    RaiseEvent(new Api.TrackWidthChangedEventArgs(TrackHeaderWidthChangedEvent, _trackHeaderWidth));
                }
            }
        }

        public Double TrackWidth
        {
            get
            {
                return _trackWidth;
            }
            set
            {
                if (_trackWidth != value)
                {
                    _trackWidth = value;
                    OnPropertyChanged("TrackWidth");
                    RaiseEvent(new Api.TrackWidthChangedEventArgs(TrackWidthChangedEvent, _trackWidth));
                }
            }
        }
        #endregion

        #region Routed Events

        public static readonly RoutedEvent TrackHeaderWidthChangedEvent;
        public static readonly RoutedEvent TrackWidthChangedEvent;

        #endregion

        #region Dependency properties

        #region ScrollToTrackIndexProperty

        /// <summary>
        /// Identifies the ScrollToTrackIndex dependency property.
        /// </summary>
        public static readonly DependencyProperty ScrollToTrackIndexProperty;

        /// <summary>
        /// ScrollToTrackIndex property
        /// </summary>
        public Int32 ScrollToTrackIndex
        {
            get { return (Int32)GetValue(ScrollToTrackIndexProperty); }
            set { SetValue(ScrollToTrackIndexProperty, value); }
        }

        /// <summary>
        /// Negative indices, including the -1 default, are treated as "no request" and do nothing.
        /// </summary>
        private static void OnScrollToTrackIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((Int32)e.NewValue > -1)
                ((BasicTimelineControl)d).OnScrollToTrackIndexChanged();
        }

        /// <summary>
        /// Looks up the track's visual through trackTree and asks WPF to scroll it into view. An
        /// index with no realised control is silently ignored.
        /// </summary>
        private void OnScrollToTrackIndexChanged()
        {
            FrameworkElement trackControl = trackTree.GetTrackControl(ScrollToTrackIndex);

            if (trackControl != null)
            {
                trackControl.BringIntoView();
            }
        }

        #endregion

        #endregion

        #region public properties

        /// <summary>
        /// Exposes the sequence model itself as the feature service. Mouse up uses it to decide
        /// whether a filter clip may open its editor.
        /// </summary>
        public Api.IFeatureService FeatureServiceHelper
        {
            get
            {
                return (SequenceModel);
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Plain as-cast, so it is null when the sequence model is not a TimelineModel. Most
        /// members below dereference it without checking.
        /// </summary>
        TimelineModel MyModel
        {
            get
            {
                return (SequenceModel as TimelineModel);
            }
        }


        /// <summary>
        /// The getter reads the pixel position from the selection rectangle control, while the
        /// setter stores a fraction of that control's height in the model, clamped to 0..1. With a
        /// height of 200, setting 50 stores 0.25 and setting 250 stores 1. The height guard avoids
        /// dividing by zero before layout.
        /// </summary>
        Double SelectionRectTop
        {
            get
            {
                return selectionRectControl.SelectionRectTop;
            }
            set
            {
                if (selectionRectControl.ActualHeight <= 0) return;
                MyModel.SelectionRectTopPercent = Math.Max(0, Math.Min(1, value / selectionRectControl.ActualHeight));
            }
        }

        /// <summary>
        /// Same scheme as SelectionRectTop for the lower edge. Reading back after a set returns the
        /// control's value, which follows the model's clamped fraction.
        /// </summary>
        Double SelectionRectBottom
        {
            get
            {
                return selectionRectControl.SelectionRectBottom;
            }
            set
            {
                if (selectionRectControl.ActualHeight <= 0) return;
                MyModel.SelectionRectBottomPercent = Math.Max(0, Math.Min(1, value / selectionRectControl.ActualHeight));
            }
        }

        #endregion

        #region private functions


        /// <summary>
        /// Moves the rectangle's bottom edge and end time to the pointer, then scrolls vertically
        /// so that edge stays visible. For example, with offset 100 and viewport 300, a bottom of
        /// 450 scrolls to 150 and a bottom of 80 scrolls to 80. A null argument means the current
        /// pointer position, as used during auto-scroll.
        /// </summary>
        private void UpdateSelectionRect(MouseEventArgs e)
        {
            Point p = GetMousePoint(e, selectionRectControl);
            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::UpdateSelectionRect:" + p.ToString() + "\n");

            SelectionRectBottom = p.Y;
            MyModel.SelectionRectEndTime = selectionRectControl.GetTimeFromX(p.X);

            if (SelectionRectBottom > (timelineScroller.VerticalOffset + timelineScroller.ViewportHeight))
            {
                timelineScroller.ScrollToVerticalOffset(SelectionRectBottom - timelineScroller.ViewportHeight);
            }
            else if (SelectionRectBottom < timelineScroller.VerticalOffset)
            {
                timelineScroller.ScrollToVerticalOffset(SelectionRectBottom);
            }

        }

        /// <summary>
        /// Orders the start and end times so a right-to-left drag still gives start &lt;= end. If
        /// the rectangle has no height (a click without vertical drag), the clip selection is
        /// cleared instead.
        /// </summary>
        private void DoSelectionRect()
        {
            Double startTime = Math.Min(MyModel.SelectionRectStartTime, MyModel.SelectionRectEndTime);
            Double endTime = Math.Max(MyModel.SelectionRectStartTime, MyModel.SelectionRectEndTime);

            if (SelectionRectBottom != SelectionRectTop)
            {
                // Builds a band one unit wide at x = 0 covering the rectangle's vertical extent.
                // Only the track range is taken from the hit test; the time range comes from the
                // model's start and end times.
                Rect rect = (SelectionRectTop <= SelectionRectBottom)

                ? new Rect(0.0, SelectionRectTop, 1.0, SelectionRectBottom - SelectionRectTop)

                : new Rect(0.0, SelectionRectBottom, 1.0, SelectionRectTop - SelectionRectBottom);

                GetTracksInRect(rect);

                if ((_maxTrackIndex >= 0) && (_minTrackIndex >= 0))
                {
                    SequenceModel.DoEditAction(EditActions.clipSelect, EditActionType.doIt, new EditActionParameterSelect((UInt32)_minTrackIndex, (UInt32)_maxTrackIndex, startTime, endTime, KeyboardSelectionType));
                }
            }
            else SequenceModel.DoEditAction(EditActions.clearClipSelection, EditActionType.doIt);
        }

        /// <summary>
        /// Fills _minTrackIndex and _maxTrackIndex rather than returning them. The filter callback
        /// records the index of each GenericTrackPanel the geometry hit test visits, and the result
        /// callback only lets the walk continue.
        /// </summary>
        public void GetTracksInRect(Rect rect)
        {
            _minTrackIndex = Int32.MaxValue;
            _maxTrackIndex = Int32.MinValue;

            GeometryHitTestParameters hitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(rect));

            VisualTreeHelper.HitTest(trackTreeGrid,new HitTestFilterCallback(HitTestTrackFilterCB),new HitTestResultCallback(HitTestTrackResultCB),hitTestParameters);

        }

        /// <summary>
        /// Widens the min/max range with each track panel reached and always continues, so nested
        /// panels are visited too. Panels without a TrackStructure are skipped.
        /// </summary>
        HitTestFilterBehavior HitTestTrackFilterCB(DependencyObject d)
        {
            if (d is GenericTrackPanel)
            {
                GenericTrackPanel trackPanel = (d as GenericTrackPanel);

                if (trackPanel.TrackStructure != null)
                {
                    Int32 trackIndex = (Int32)trackPanel.TrackStructure.TrackIndex;

                    if (trackIndex > _maxTrackIndex)
                        _maxTrackIndex = trackIndex;

                    if (trackIndex < _minTrackIndex)
                        _minTrackIndex = trackIndex;
                }
            }

            return HitTestFilterBehavior.Continue;
        }

        HitTestResultBehavior HitTestTrackResultCB(HitTestResult result)
        {
            return HitTestResultBehavior.Continue;
        }

        #endregion

        #region Focus handling
        /// <summary>
        /// Allows focus when nothing has focus, when the focused element has no window, when it is
        /// in the same window as the destination, or when no modal loop runs on the thread. The
        /// only refusal is moving focus across windows while a modal dialog is open.
        /// </summary>
        private Boolean CanSetFocusOnElement(DependencyObject focusDestination)
        {
            DependencyObject focusedElement = Keyboard.FocusedElement as DependencyObject;

            if (focusedElement == null)
                return true;

            Window windowOfCurrentFocus = Window.GetWindow(focusedElement);

            return (windowOfCurrentFocus == null) ||
                   (windowOfCurrentFocus == Window.GetWindow(focusDestination)) ||
                   (!ComponentDispatcher.IsThreadModal);
        }
        /// <summary>
        /// Does nothing before Loaded. When focus cannot move now, the grid is remembered and
        /// applied by OnGotKeyboardFocus the next time an element inside this control gains
        /// keyboard focus. Setting the scope's focused element as well makes the grid the logical
        /// focus that ClipboardManager.Activation.LogicalFocus follows.
        /// </summary>
        private void DoFocusOnTimeline()
        {
            if (_isLoaded)
            {
                if (CanSetFocusOnElement(trackFocusGrid))
                {
                    trackFocusGrid.Focus();
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(trackFocusGrid), trackFocusGrid);
                }
                else
                {
                    SetPendingFocusRequest(trackFocusGrid);
                }
            }
        }

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                DoFocusOnTimeline();
            }
        }

        /// <summary>
        /// Only the most recent deferred focus target is kept; a null request never overwrites it.
        /// </summary>
        private IInputElement _pendingLastFocusRequest;

        private void SetPendingFocusRequest(IInputElement focusRequest)
        {
            if (null != focusRequest)
                _pendingLastFocusRequest = focusRequest;
        }

        /// <summary>
        /// Applies the deferred focus request when keyboard focus arrives and the move is now
        /// allowed. The request is cleared even if the target was not focusable, so it is tried at
        /// most once per successful check.
        /// </summary>
        private void OnGotKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e)
        {
            DependencyObject obj = (e.NewFocus as DependencyObject);

            if (obj == null) return;

            if ((_pendingLastFocusRequest != null) && CanSetFocusOnElement(_pendingLastFocusRequest as DependencyObject))
            {
                if (_pendingLastFocusRequest.Focusable)
                {
                    _pendingLastFocusRequest.Focus();
                }

                DependencyObject d = _pendingLastFocusRequest as DependencyObject;
                if (d != null)
                {
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(d), _pendingLastFocusRequest);
                }
                _pendingLastFocusRequest = null;
            }
        }

        #endregion

        #region View times

        /// <summary>
        /// Marks the view as changed for DoClipMove, which corrects the mouse-down time on the next
        /// move.
        /// </summary>
        private void OnViewTimesChanged()
        {
            _viewHasChanged = true;
        }

        protected override void OnTimeSpanChanged()
        {
            base.OnTimeSpanChanged();
            OnViewTimesChanged();
        }

        /// <summary>
        /// While auto-scrolling, the pointer stays still but the time under it changes, so no mouse
        /// move arrives. Each state's simulation is therefore re-issued here with the current
        /// pointer time, and the method returns before _viewHasChanged is set. DoClipMove,
        /// DoClipAdjust and DoClipTrim skip their own simulation while AutoScroll is non-zero, so
        /// this path is what keeps the preview moving.
        /// </summary>
        protected override void OnStartTimeChanged()
        {
            base.OnStartTimeChanged();

            if (AutoScroll != 0)
            {
                switch (_editStateMachine.EditState)
                {
                    case EditStates.trimMovingRec:
                    case EditStates.trimMovingFade:
                        {
                            // Trim delta is the current pointer time minus the mouse-down time.
                            // For example, a mouse down at 12 s and a pointer now at 14.5 s give a
                            // delta of 2.5.
                            Double time = GetMouseTime(null) - _editStateMachine.MouseDownTime;
                            Boolean? fadeArea = (_editStateMachine.EditState == EditStates.trimMovingFade);
                            Double? mouseDownTime = null;
                            UInt32? trackIndex = null;
                            // fadeArea is built from a comparison, so it is never null here, and
                            // the mouse-down time and track are always passed along.
                            if (fadeArea != null)
                            {
                                mouseDownTime = _editStateMachine.MouseDownTime;
                                trackIndex = _editStateMachine.MouseDownTrackIndex;
                            }

                            SequenceModel.DoEditAction(EditActions.clipTrim, EditActionType.simulateIt, new EditActionParameterTrim(time, fadeArea, mouseDownTime, trackIndex));
                        }
                        break;
                    case EditStates.clipAdjustingLeft:
                    case EditStates.clipAdjustingRight:
                    case EditStates.clipAdjustBothing:
                        _editStateMachine.MouseToTime = GetMouseTime(null);
                        SequenceModel.DoEditAction(EditActions.clipAdjust, EditActionType.simulateIt, new EditActionParameterClipAdjust(_editStateMachine.MouseToTime - _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, _editStateMachine.EditState == EditStates.clipAdjustBothing));
                        break;
                    case EditStates.clipAdjustFadeing:
                        _editStateMachine.MouseToTime = GetMouseTime(null);
                        SequenceModel.DoEditAction(EditActions.clipAdjustFade, EditActionType.simulateIt, new EditActionParameterClipAdjust(_editStateMachine.MouseToTime - _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, false));
                        break;
                    case EditStates.clipMoving:
                        _editStateMachine.MouseToTime = GetMouseTime(null);
                        SequenceModel.DoEditAction(EditActions.clipMove, EditActionType.simulateIt, new EditActionParameterClipMove(_editStateMachine.MouseDownTrackIndex, _editStateMachine.MouseToTrackIndex, _editStateMachine.MouseDownTime, _editStateMachine.MouseToTime, false));
                        break;
                    case EditStates.selectionRectSelecting:
                        UpdateSelectionRect(null);
                        break;
                }
                return;
            }

            OnViewTimesChanged();
        }

        #endregion

        #region States

        /// <summary>
        /// Guards against Loaded and Unloaded arriving more than once, so the static key event is
        /// subscribed and unsubscribed exactly once per load.
        /// </summary>
        private Boolean _isLoaded;
        private Boolean _showDragFeedback = true;

        public EditStateMachine StateMachine
        {
            get
            {
                return _editStateMachine;
            }
        }

        #endregion
        #region loaded and unloaded
        /// <summary>
        /// Subscribing to the static key event makes the type hold a reference to this instance
        /// until Unloaded removes it. Resetting the state machine starts every load in
        /// selectionRect.
        /// </summary>
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                 KeyboardKeyStateChanged += OnKeyStateChanged;

                _editStateMachine.Reset();
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Clearing ReceiveDragOver detaches the per-frame rendering handler, and clearing
        /// IsListenToDragging detaches from DragManager.QueryContinueDrag, so no drag callback
        /// reaches an unloaded control.
        /// </summary>
        private void OnUnloaded(Object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                KeyboardKeyStateChanged -= OnKeyStateChanged;

                _isLoaded = false;
                ReceiveDragOver = false;
                IsListenToDragging = false;
                
            }
        }
        #endregion

        #region Track Header

        /// <summary>
        /// Toggles all tracks: if every track is already protected the action unprotects them,
        /// otherwise it protects them all.
        /// </summary>
        private void masterLockStateButton_Click(Object sender, RoutedEventArgs e)
        {
            SequenceModel.DoEditAction(EditActions.trackProtectAll, EditActionType.doIt, new EditActionParameterBool(!AllTracksLocked));
        }

        /// <summary>
        /// Sends a video source change with the track count as its track argument and the current
        /// "all video off" state as the flag, so the button acts on the state of the whole set of
        /// tracks.
        /// </summary>
        private void masterRedEyeStateButton_Click(Object sender, RoutedEventArgs e)
        {
            SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt,
                new EditActionParameterTrackSourceSet(SourceCategories.Video, Sequence.GetTrackCount(), AllTracksVideoOffMonitoring));
        }

        private void masterAudioStateButton_Click(Object sender, RoutedEventArgs e)
        {
            SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt,
                new EditActionParameterTrackSourceSet(SourceCategories.Audio, Sequence.GetTrackCount(), AllTracksAudioOffMonitoring));
        }

        /// <summary>
        /// False without a sequence. An empty sequence counts as all locked, because the loop finds
        /// no unprotected track and falls through to true.
        /// </summary>
        public Boolean AllTracksLocked
        {
            get
            {
                if (Sequence == null)
                    return false;

                UInt32 trackCount = Sequence.GetTrackCount();

                for (UInt32 trackIndex = 0; trackIndex < trackCount; trackIndex++)
                {
                    if (!Sequence.IsTrackProtected(trackIndex))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True when no track is monitored as exactly Audio or exactly Video plus Audio; any other
        /// category value counts as off. An empty sequence returns true, while no sequence returns
        /// false.
        /// </summary>
        public Boolean AllTracksAudioOffMonitoring
        {
            get
            {
                if (Sequence == null)
                    return false;

                UInt32 trackCount = Sequence.GetTrackCount();

                for (UInt32 trackIndex = 0; trackIndex < trackCount; trackIndex++)
                {
                    SourceCategories sources = Sequence.GetTrackSourceCategories(trackIndex);
                    if (sources == (SourceCategories.Video | SourceCategories.Audio) || sources == SourceCategories.Audio)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Mirror of the audio check: a track whose sources are exactly Video or Video plus Audio
        /// makes the result false.
        /// </summary>
        public Boolean AllTracksVideoOffMonitoring
        {
            get
            {
                if (Sequence == null)
                    return false;

                UInt32 trackCount = Sequence.GetTrackCount();

                for (UInt32 trackIndex = 0; trackIndex < trackCount; trackIndex++)
                {
                    SourceCategories sources = Sequence.GetTrackSourceCategories(trackIndex);

                    if (sources == (SourceCategories.Video | SourceCategories.Audio) || sources == SourceCategories.Video)
                        return false;
                }

                return true;
            }
        }

        #endregion

        #region IClipboardClient interface implementation
        /// <summary>
        /// Copy and cut are always offered, and paste only when the clipboard currently holds a
        /// data object.
        /// </summary>
        private void OnClipboardManagerActivated(Object sender, ClipboardEventArgs e)
        {
            ClipboardManager msender = sender as ClipboardManager;

            msender.CanCopy = true;
            msender.CanCut = true;
            msender.CanPaste = e.DataObject != null;
        }

        /// <summary>
        /// After the cut, paste availability is refreshed by asking the model directly whether a
        /// selection paste can now be done.
        /// </summary>
        private void OnCut(Object sender, ClipboardEventArgs e)
        {
            SequenceModel.DoEditAction(EditActions.selectionCut);
            
            // need to simulate clipboard change here since no BasicTimeline is listening to the clipboard switch from IClipboardRelatedModel
            ClipboardManager msender = sender as ClipboardManager;
            msender.CanPaste = SequenceModel.CanDoEditAction(EditActions.selectionPaste).CanDo;
        }


        private void OnCopy(Object sender, ClipboardEventArgs e)
        {
            SequenceModel.DoEditAction(EditActions.selectionCopy);
            // need to simulate clipboard change here since no BasicTimeline is listening to the clipboard switch from IClipboardRelatedModel
            ClipboardManager msender = sender as ClipboardManager;
            msender.CanPaste = SequenceModel.CanDoEditAction(EditActions.selectionPaste).CanDo;
        }

        private void OnPaste(Object sender, ClipboardEventArgs e)
        {
            SequenceModel.DoEditAction(EditActions.selectionPaste);
        }
        #endregion

        #region IBasicControlViewInfo implementation

        #region Track Names Editing
        private Boolean _trackNameEditMode = false;

        /// <summary>
        /// While true, trackHeaderTree_CanDrag refuses to start header drags, so editing a name
        /// does not turn into a track move.
        /// </summary>
        public Boolean TrackNameEditMode
        {
            get
            {
                return _trackNameEditMode;
            }
            set
            {
                _trackNameEditMode = value;
            }

        }
        #endregion

        /// <summary>
        /// Modifier and trim-mode changes refresh the cursor even when the edit state stays the
        /// same. Document and focus-request changes put keyboard focus on the track grid.
        /// </summary>
        protected override void OnSequenceModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            base.OnSequenceModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "AltMode":
                case "ControlMode":
                case "IsTrimMode":
                    UpdateCursorMode();
                    break;
                case "Document":
                case "DoFocusOnTimeline":
                    DoFocusOnTimeline();
                    break;
            }
        }

        #endregion

        #region TLToolTip

        /// <summary>
        /// Raises a property change only when the text actually differs.
        /// </summary>
        public String TLToolTipInfo
        {
            get
            {
                return _tlToolTipInfo;
            }
            private set
            {
                if (_tlToolTipInfo != value)
                {
                    _tlToolTipInfo = value;
                    OnPropertyChanged("TLToolTipInfo");
                }
            }
        }
        #endregion

        #region IsDragMode dependency property

        /// <summary>
        /// True while a clip is being moved and while an external drag is being simulated.
        /// OnEditStateChanged and IsInDragSimulateMode both write it.
        /// </summary>
        public Boolean IsDragMode
        {
            get
            {
                return (Boolean)GetValue(IsDragModeProperty);
            }
            private set
            {
                SetValue(IsDragModePropertyKey, value);
            }
        }

        private static readonly DependencyPropertyKey IsDragModePropertyKey;
        public static readonly DependencyProperty IsDragModeProperty;
        #endregion

        #region CursorMode and CursorMode dependency property

        private static readonly DependencyPropertyKey CursorModePropertyKey;
        public static readonly DependencyProperty CursorModeProperty;

        /// <summary>
        /// Derived entirely from the edit state, plus the trim and control modes, by
        /// UpdateCursorMode.
        /// </summary>
        public CursorModes CursorMode
        {
            get
            {
                return (CursorModes)GetValue(CursorModeProperty);
            }
            private set
            {
                SetValue(CursorModePropertyKey, value);
            }
        }
        #endregion

        #region drag functions
        /// <summary>
        /// Only drags that started from the header tree itself may drop on it; anything else is
        /// shown as not droppable.
        /// </summary>
        private void trackHeaderTree_CanDrop(object sender, Braveren.AppFramework.WPF.DropEventArgs e)
        {
            if (!e.IsSelfDrop)
                e.DragEventArgs.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// The track menu acts on the track header under the pointer; off the headers it does not
        /// open.
        /// </summary>
        private void trackHeaderTree_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            FrameworkElement header = ItemsControl.ContainerFromElement(trackHeaderTree, e.OriginalSource as DependencyObject) as FrameworkElement;
            if (header == null)
            {
                e.Handled = true;
                return;
            }
            // Gives the shared context menu the data of the header under the pointer, so its
            // commands act on that track.
            trackHeaderTree.ContextMenu.DataContext = header.DataContext;
        }

        /// <summary>
        /// Handles header reordering and cloning. Presence is tested with one data format string,
        /// and the payload is read with the selection format string. Both the dragged item and its
        /// source list must be present before a trackMove action is sent.
        /// </summary>
        private void trackHeaderTree_Dropped(object sender, Braveren.AppFramework.WPF.DropEventArgs e)
        {
            if (e.DropFlags == DropFlags.None)
                return;

            string dataFormat = "DragHandleSelfBraverenTreeView";
            string braverenTreeViewSelection = "BraverenTreeViewSelection";

            IDataObject data = e.DragEventArgs.Data;
            if (data.GetDataPresent(dataFormat))
            {
                BraverenTreeView.BraverenTreeViewDragData dragData = (BraverenTreeView.BraverenTreeViewDragData)data.GetData(braverenTreeViewSelection);

                if ((dragData.Item != null) && (dragData.NodeItemsSource != null))
                {
                    ItemsControl itemsControl = trackHeaderTree.GetParentNode(e.RelatedTarget as DependencyObject);
                    int newItemIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);

                    int itemIndexToChange = dragData.NodeItemsSource.IndexOf(dragData.Item);

                    // if ctrl-button is pressed, clone the track
                    bool isCloneMode = (Keyboard.Modifiers == ModifierKeys.Control);
                    if (!isCloneMode)
                    {
                        // Adjusts the target when dropping below a header. Moving index 1 below
                        // index 3 targets 2, and moving index 4 below index 2 targets 3. If the
                        // adjusted target equals the source index, nothing is sent.
                        if (itemIndexToChange < newItemIndex && e.DropFlags == DropFlags.BelowChild)
                        {
                            newItemIndex--;
                        }
                        else if (newItemIndex < itemIndexToChange && e.DropFlags == DropFlags.BelowChild)
                        {
                            newItemIndex++;
                        }
                        if (newItemIndex == itemIndexToChange)
                        {
                            return; // we don't need to move anything if the target and the list index is the same
                        }
                    }
                    else if (e.DropFlags == DropFlags.BelowChild)
                    {
                        // A clone dropped below a header is inserted after it. No equality check
                        // is made here because a clone is always added, even at the source
                        // position.
                        newItemIndex++; // insert below of the current position
                    }

                    SequenceModel.DoEditAction(EditActions.trackMove, EditActionType.doIt, new EditActionParameterTrackMove(itemIndexToChange, newItemIndex, isCloneMode));
                    e.DragEventArgs.Handled = true;
                }
            }
        }

        private Boolean IsDraggingAllowed(DragEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Hiding feedback installs an empty FrameworkElement as the drag manager's feedback
        /// override, so its drag visual is replaced by nothing while the timeline shows its own
        /// simulated insert. Showing feedback removes the override. An existing override is kept
        /// rather than replaced.
        /// </summary>
        private Boolean ShowDragFeedback
        {
            get
            {
                return _showDragFeedback;
            }
            set
            {
                _showDragFeedback = value;
                if (_showDragFeedback)
                {
                    DragManager.DragFeedbackOverride = null;
                }
                else
                {
                    if (DragManager.DragFeedbackOverride == null)
                    {
                        DragManager.DragFeedbackOverride = new FrameworkElement();
                    }
                }

            }
        }

        private void ResetDragManagerFeedback()
        {
            DragManager.DragFeedbackOverride = null;
            ShowDragFeedback = true;
        }

        /// <summary>
        /// The Copy effect is offered only for browser drag data. Any other payload shows None even
        /// inside the track area.
        /// </summary>
        private void DropFeedbackOn(DragEventArgs e)
        {
            e.Effects = (MyModel.IsBrowserDragData(e.Data) == true) ? DragDropEffects.Copy : DragDropEffects.None;
            ShowDragFeedback = false;
        }

        private void DropFeedbackOff(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            ShowDragFeedback = true;
        }

        private void ResetDrag()
        {
            ShowDragFeedback = true;
            this.AutoScroll = 0;
        }

        /// <summary>
        /// Decides by the Name of the element under the pointer: names starting with "trim" count
        /// as handles, and those starting with "trimFade" mark the fade part. A null argument
        /// reports no handle.
        /// </summary>
        private Boolean IsMouseOverTrimHandles(MouseEventArgs e, out Boolean fadeArea)
        {
            fadeArea = false;
            if (e != null)
            {
                string name = ((FrameworkElement)(e.OriginalSource)).Name;
                if (name.StartsWith("trim"))
                {
                    fadeArea = name.StartsWith("trimFade");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false while the containing window is inactive. Otherwise x is measured against
        /// the track tree and y against the scroller. The allowed y range runs from minus the ruler
        /// height (only when dropping on the ruler is allowed) to the smaller of the track tree and
        /// scroller heights. For example, with a 30-pixel ruler, a 400-pixel scroller and a
        /// 250-pixel track tree, y from -30 up to just below 250 qualifies.
        /// </summary>
        private Boolean IsMouseInTrackArea(MouseEventArgs e)
        {
            Window win = VisualTree.FindAssignableParent<Window>(this);

            if ((win != null) && !win.IsActive)
                return false;

            Point p = GetMousePoint(e, timelineScroller);

            Double pScrollerY = p.Y;

            p = GetMousePoint(e, trackTree);

            Double pTrackTreeX = p.X;

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::IsMouseInTrackArea pScrollerY: " + pScrollerY.ToString() + " pTrackTreeX : " + pTrackTreeX.ToString() + " \n");

            Double visibleRulerHeight = 0.0;

            if (AllowDropOnRuler)
            {
                visibleRulerHeight = ruler.ActualHeight;
            }

            Double bottomLimitY = Math.Min(trackTree.ActualHeight, timelineScroller.ActualHeight);    // deal with custom track heights

            return ((pTrackTreeX >= 0) && (pTrackTreeX < trackTree.ActualWidth) && (pScrollerY >= -visibleRulerHeight) && (pScrollerY < bottomLimitY));
        }

        /// <summary>
        /// Keeps IsDragMode in step with the simulated external insert, so bindings see a drag in
        /// progress.
        /// </summary>
        private Boolean IsInDragSimulateMode
        {
            get
            {
                return _isInDragSimulateMode;
            }
            set
            {
                _isInDragSimulateMode = value;
                IsDragMode = value;
            }
        }

        /// <summary>
        /// The pointer counts as fast when distance times rate exceeds 100. For example, 5 times 30
        /// gives 150, which is fast. A fast pointer makes DoClipMove defer its simulation to the 50
        /// ms timer instead of simulating on every move.
        /// </summary>
        private bool IsMouseFast()
        {
            double dist;
            int mps;

            _istat.GetMouseStatistics (out dist, out mps);

            ResDebug.wPrintf(RD.User, RD.MouseStats, "MouseStatistics dist=" + dist.ToString() + " mps=" + mps.ToString() + " dist*mps=" + (dist * mps).ToString() + "\n");

            bool fast = false;
            if (dist * mps > 100)
            {
                ResDebug.wPrintf(RD.User, RD.MouseStats, "Mouse is fast! \n");
                fast = true;
            }

            return fast;
        }
        #endregion

        #region Drag helper functions

        /// <summary>
        /// Runs once per rendered frame during an external drag. Inside the track area it shows
        /// Copy feedback and simulates the insert. On the first frame outside the area it cancels
        /// the simulated insert and stops auto-scroll; later frames outside do nothing, because
        /// IsInDragSimulateMode is then false.
        /// </summary>
        private void DoDragInsertSimulate(DragEventArgs e)
        {
            DoAutoScroll();

            if (IsMouseInTrackArea(null))
            {
                DropFeedbackOn(e);
                IsInDragSimulateMode = true;
                DoDragInsert(e, EditActionType.simulateIt);
                e.Handled = true;
            }
            else if (IsInDragSimulateMode)
            {
                DropFeedbackOff(e);

                DoDragInsertCancel();

                ResetDrag();

                IsInDragSimulateMode = false;
            }
        }

        /// <summary>
        /// Cancels only when an insert is pending, then forgets it, so calling this several times
        /// sends one cancel at most.
        /// </summary>
        private void DoDragInsertCancel()
        {
            if (_insertAction != EditActions.doNothing)
            {
                SequenceModel.DoEditAction(_insertAction, EditActionType.cancel);
                ResetDrag();
                _insertAction = EditActions.doNothing;
            }
        }

        /// <summary>
        /// The target track is found by walking up from the drop element, and the time comes from
        /// the current pointer position rather than the event. Filter payloads become effectAdd on
        /// that track, and other browser payloads become clipInsert with the shift, magnetic and
        /// linked modes read at this moment. A cancel request goes straight to DoDragInsertCancel.
        /// </summary>
        private void DoDragInsert(DragEventArgs e, EditActionType actionType)
        {
            this.Focus();

            if (actionType == EditActionType.cancel)
            {
                DoDragInsertCancel();
                return;
            }

            BasicTrackControl trackControl = VisualTree.FindAssignableParent<BasicTrackControl>(e.OriginalSource as DependencyObject);

            if ((trackControl != null) && MyModel.IsBrowserDragData(e.Data))
            {
                Double mouseTime = GetMouseTime(null);

                ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::DoDragInsert Time:" + mouseTime.ToString() + "\n");

                if (MyModel.IsFilterDragData(e.Data))
                {
                    UInt32 trackIndex = trackControl.TrackStructure.TrackIndex;

                    _insertAction = EditActions.effectAdd;
                    SequenceModel.DoEditActionHandleErrors(_insertAction, actionType, new EditActionParameterEffectAdd(trackIndex, mouseTime, e.Data));

                    e.Handled = true;
                }
                else
                {
                    Boolean wasShiftDown = MyModel.ShiftMode;
                    UInt32 trackIndex = trackControl.TrackStructure.TrackIndex;
                    Boolean magneticMode = MyModel.IsMagneticMode;
                    Boolean linkedMode = SequenceModel.KeyboardModeShift;

                    _insertAction = EditActions.clipInsert;
                    SequenceModel.DoEditActionHandleErrors(_insertAction, actionType, new EditActionParameterClipInsert(trackIndex, e.Data, mouseTime, false, true, wasShiftDown, magneticMode, linkedMode));

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Inserts into a new track at the given index, using fixed flag values instead of the
        /// keyboard modes. It also switches on the drag-simulate mode, so IsDragMode is raised as
        /// well.
        /// </summary>
        private void DoDragInsertNewTrack(DragEventArgs e, EditActionType actionType, UInt32 trackIndex)
        {
            this.Focus();

            if (actionType == EditActionType.cancel)
            {
                DoDragInsertCancel();
                return;
            }

            if (MyModel.IsBrowserDragData(e.Data))
            {
                IsInDragSimulateMode = true;
                Double mouseTime = GetMouseTime(null);

                _insertAction = EditActions.clipInsert;
                SequenceModel.DoEditAction(_insertAction, actionType, new EditActionParameterClipInsert(trackIndex, e.Data, mouseTime, true, true, false));

                e.Handled = true;
            }
        }

        /// <summary>
        /// Adds Copy to the allowed effects so holding Control can clone a track when copying is
        /// enabled.
        /// </summary>
        private void trackHeaderTree_BeginDrag(object sender, Braveren.AppFramework.WPF.DraggingEventArgs e)
        {
            if (_pixie.IsFeatureEnabled(PixieFeatureenum.AMA_TRACK_COPY))
                e.AllowedEffects |= DragDropEffects.Copy; // allow control key -> copy
        }

        private void trackHeaderTree_CanDrag(object sender, CanDragEventArgs e)
        {
            e.CanDrag = !_trackNameEditMode;
            e.Handled = true;
        }
        #endregion
        #region Drag handling

        /// <summary>
        /// Index of a new track to insert into during drag-over; -1 means insert into the existing
        /// track under the pointer, which is the only value DragOver passes.
        /// </summary>
        private int _dragOverInsertTrack = -1;
        /// <summary>
        /// Latest drag-over arguments, kept after the event returns so the next rendered frame can
        /// use them.
        /// </summary>
        private DragEventArgs _dragOverArgs = null;
        private int _dragOverCount = 0;
        private Boolean _receiveDragOver = false;
        private Boolean _isInDragArea = false;
        private Boolean _isListenToDragging = false;
        private Boolean _isInDragSimulateMode = false;

        /// <summary>
        /// Always removes the rendering handler first and re-adds it only when true, so repeated
        /// sets never attach it twice.
        /// </summary>
        private Boolean ReceiveDragOver
        {
            get
            {
                return _receiveDragOver;
            }
            set
            {
                _receiveDragOver = value;

                CompositionTarget.Rendering -= OnCompositionTargetRendering;

                if (_receiveDragOver)
                {
                    CompositionTarget.Rendering += OnCompositionTargetRendering;
                }
            }
        }

        /// <summary>
        /// Turns any number of DragOver events into at most one simulated insert per rendered
        /// frame, then clears the flag, which also detaches this handler until the next DragOver.
        /// </summary>
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            if (ReceiveDragOver)
            {
                if (_dragOverInsertTrack >= 0)
                {
                    DoDragInsertNewTrack(_dragOverArgs, EditActionType.simulateIt, (UInt32)_dragOverInsertTrack);
                }
                else
                {
                    DoDragInsertSimulate(_dragOverArgs);
                }

                ReceiveDragOver = false;
            }
        }

        private void TriggerDragOverDisplay(DragEventArgs e, Int32 insertTrack)
        {
            _dragOverInsertTrack = insertTrack;
            _dragOverArgs = e;
            ReceiveDragOver = true;
        }

        private Int32 DragOverCounter
        {
            get
            {
                return _dragOverCount;
            }
            set
            {
                _dragOverCount = value;
            }
        }

        /// <summary>
        /// When not listening (the payload was not browser data), shows None and handles the event.
        /// Outside the track area the event is left unhandled. Holding P inverts the magnetic tool
        /// mode for this drag-over.
        /// </summary>
        private void OnBasicTimelineControlDragOver(object sender, DragEventArgs e)
        {
            if (!IsListenToDragging)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if (!IsMouseInTrackArea(null)) return;

            if (Keyboard.IsKeyDown(Key.P))
                MyModel.IsMagneticMode = !MyModel.IsMagneticToolMode;
            else
                MyModel.IsMagneticMode = MyModel.IsMagneticToolMode;

            DropFeedbackOn(e);
            DragOverCounter = 0;
            TriggerDragOverDisplay(e, -1);
            e.Handled = true;
        }

        /// <summary>
        /// Entering the area restores the drag manager's feedback and resets the counter. Leaving
        /// it cancels any simulated insert and stops listening, which also unsubscribes
        /// QueryContinueDrag from inside that very callback.
        /// </summary>
        private Boolean IsInDragArea
        {
            get
            {
                return _isInDragArea;
            }
            set
            {
                if (_isInDragArea != value)
                {
                    _isInDragArea = value;
                    if (_isInDragArea)
                    {
                        ResetDragManagerFeedback();
                        DragOverCounter = 0;
                    }
                    else
                    {
                        DoDragInsertCancel();
                        IsListenToDragging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Ties the QueryContinueDrag subscription to the flag. The equality guard ensures one
        /// subscription at most and one unsubscription per change.
        /// </summary>
        private Boolean IsListenToDragging
        {
            get
            {
                return _isListenToDragging;
            }
            set
            {
                if (_isListenToDragging != value)
                {
                    if (_isListenToDragging)
                    {
                        DragManager.QueryContinueDrag -= OnQueryContinueDrag;
                    }
                    _isListenToDragging = value;
                    if (_isListenToDragging)
                    {
                        DragManager.QueryContinueDrag += OnQueryContinueDrag;
                    }
                }
            }
        }

        /// <summary>
        /// Only browser drag data starts listening; other payloads leave the control inert, and
        /// DragOver then rejects them.
        /// </summary>
        private void OnBasicTimelineControlDragEnter(object sender, DragEventArgs e)
        {
            if (MyModel.IsBrowserDragData(e.Data))
            {
                IsListenToDragging = true;
            }
        }

        /// <summary>
        /// Pressing Escape counts as leaving the area, which cancels the simulated insert. Alt,
        /// Control and Shift are copied from the drag key states into the model on every query, so
        /// the insert flags follow the keys during the drag.
        /// </summary>
        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            IsInDragArea = IsMouseInTrackArea(null) && !e.EscapePressed;

            MyModel.KeyboardModeAlt = ((int)e.KeyStates & (int)DragDropKeyStates.AltKey) > 0;
            MyModel.KeyboardModeControl = ((int)e.KeyStates & (int)DragDropKeyStates.ControlKey) > 0;
            MyModel.KeyboardModeShift = ((int)e.KeyStates & (int)DragDropKeyStates.ShiftKey) > 0;
        }

        /// <summary>
        /// Listening and per-frame simulation stop before the commit, so no queued frame can
        /// simulate after the doIt. The field is assigned directly rather than through
        /// IsInDragArea, which skips that setter's cancel and listener teardown.
        /// </summary>
        private void OnBasicTimelineControlDrop(object sender, DragEventArgs e)
        {
            IsListenToDragging = false;
            ReceiveDragOver = false;
            DoDragInsert(e, EditActionType.doIt);
            e.Handled = true;
            _isInDragArea = false;
            this.AutoScroll = 0;
        }

        #endregion

        #region private variables

        private ClipboardManager _clipboardMgr;

        /// <summary>
        /// Initialised here rather than in the constructor, so the constructor can subscribe to its
        /// state-change event.
        /// </summary>
        private EditStateMachine _editStateMachine = new EditStateMachine();

        #endregion


        #region EditStateChange
        /// <summary>
        /// Holds the mouse-down anchor (point, time and track), the current target time and track,
        /// and the current EditState. It raises EditStateChangeEvent only when the state really
        /// changes. Most states follow the pattern Area (hover), then WaitForMove (button down, no
        /// movement yet), then the -ing state (dragging), advanced by SwitchToNextState.
        /// </summary>
        public class EditStateMachine
        {
            #region member variables

            private Double _mouseDownTime;
            private Double _mouseToTime;
            private UInt32 _mouseDownTrackIndex;
            private UInt32 _mouseToTrackIndex;
            /// <summary>
            /// Track under the pointer when it was last classified over an edge. OnEditStateChanged
            /// uses it to read that track's trim selection for the tooltip.
            /// </summary>
            private UInt32 _mouseMoveToTrackIndex;
            private Point _mouseDownPoint;
            private Boolean _selected = false;
            /// <summary>
            /// Whether the last edge classification was over an existing gap trim point. It picks
            /// between the two trim-mode tooltips.
            /// </summary>
            private Boolean _isMouseInTrimRegion = false;

            #endregion
            public delegate void EditStateChangeEventHandler();

            public event EditStateChangeEventHandler EditStateChangeEvent;

            #region public properties

            public System.Windows.Point MouseDownPoint
            {
                get
                {
                    return _mouseDownPoint;
                }
                set
                {
                    _mouseDownPoint = value;
                }
            }

            public Double MouseDownTime
            {
                get
                {
                    return _mouseDownTime;
                }
                set
                {
                    _mouseDownTime = value;
                }
            }

            public Double MouseToTime
            {
                get
                {
                    return _mouseToTime;
                }
                set
                {
                    _mouseToTime = value;
                }
            }

            public UInt32 MouseDownTrackIndex
            {
                get
                {
                    return _mouseDownTrackIndex;
                }
                set
                {
                    _mouseDownTrackIndex = value;
                }
            }

            public UInt32 MouseToTrackIndex
            {
                get
                {
                    return _mouseToTrackIndex;
                }
                set
                {
                    _mouseToTrackIndex = value;
                }
            }

            public UInt32 MouseMoveToTrackIndex
            {
                get
                {
                    return _mouseMoveToTrackIndex;
                }
                set
                {
                    _mouseMoveToTrackIndex = value;
                }
            }

            public Boolean Selected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    _selected = value;
                }
            }

            public Boolean IsMouseInTrimRegion
            {
                get
                {
                    return _isMouseInTrimRegion;
                }
                set
                {
                    _isMouseInTrimRegion = value;
                }
            }

            public EditStates EditState
            {
                get
                {
                    return _editState;
                }
                // Assigning the current state again is ignored, so listeners such as the cursor
                // update run only on real transitions.
                set
                {
                    if (value != _editState)
                    {
                        _editState = value;

                        ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "EditStates::EditState " + _editState.ToString() + "\n");

                        OnEditStateChanged();
                    }
                }
            }

            /// <summary>
            /// States where the button is down but the pointer has not moved yet. Together with
            /// IsStateMoving, these block hover reclassification.
            /// </summary>
            public Boolean IsStateWaiting
            {
                get
                {
                    switch (_editState)
                    {
                        case EditStates.clipAdjustWaitForMoveLeft:
                        case EditStates.clipAdjustWaitForMoveRight:
                        case EditStates.clipMoveWaitForMove:
                        case EditStates.clipAdjustFadeWaitForMoveLeft:
                        case EditStates.clipAdjustFadeWaitForMoveRight:
                        case EditStates.clipAdjustBothWaitForMove:
                            return true;
                        default:
                            return false;
                    }
                }
            }

            /// <summary>
            /// Dragging states. clipMoveArea and clipMoveWaitForMove are listed explicitly as
            /// false; a waiting move is covered by IsStateWaiting instead.
            /// </summary>
            public Boolean IsStateMoving
            {
                get
                {
                    switch (_editState)
                    {
                        case EditStates.trimMovingRec:
                        case EditStates.trimMovingFade:
                        case EditStates.clipAdjustingLeft:
                        case EditStates.clipAdjustingRight:
                        case EditStates.clipAdjustFadeing:
                        case EditStates.clipAdjustBothing:
                        case EditStates.clipMoving:
                        case EditStates.clipMovingCancel:
                        case EditStates.selectionRectSelecting:
                            return true;
                        case EditStates.clipMoveArea:
                        case EditStates.clipMoveWaitForMove:
                        default:
                            return false;
                    }
                }
            }

            /// <summary>
            /// While true, UpdateEditStateIfNotMoving leaves the state alone, so a drag keeps its
            /// state even when the pointer passes over other regions.
            /// </summary>
            public Boolean IsStateWaitingOrMoving
            {
                get
                {
                    return (IsStateWaiting || IsStateMoving);
                }
            }

            public void Reset()
            {
                EditState = EditStates.selectionRect;
            }

            /// <summary>
            /// Advances one step along each chain. For example, clipMoveArea becomes
            /// clipMoveWaitForMove on mouse down, and that becomes clipMoving on the first move.
            /// Both selection areas become selectionRectSelecting, while unlisted states such as
            /// selectionSetArea stay unchanged.
            /// </summary>
            public void SwitchToNextState()
            {
                switch (EditState)
                {
                    case EditStates.clipAdjustAreaLeft:
                        EditState = EditStates.clipAdjustWaitForMoveLeft;
                        break;
                    case EditStates.clipAdjustAreaRight:
                        EditState = EditStates.clipAdjustWaitForMoveRight;
                        break;
                    case EditStates.clipAdjustWaitForMoveLeft:
                        EditState = EditStates.clipAdjustingLeft;
                        break;
                    case EditStates.clipAdjustWaitForMoveRight:
                        EditState = EditStates.clipAdjustingRight;
                        break;
                    case EditStates.clipAdjustFadeAreaLeft:
                        EditState = EditStates.clipAdjustFadeWaitForMoveLeft;
                        break;
                    case EditStates.clipAdjustFadeAreaRight:
                        EditState = EditStates.clipAdjustFadeWaitForMoveRight;
                        break;
                    case EditStates.clipAdjustFadeWaitForMoveLeft:
                    case EditStates.clipAdjustFadeWaitForMoveRight:
                        EditState = EditStates.clipAdjustFadeing;
                        break;
                    case EditStates.clipAdjustBothArea:
                        EditState = EditStates.clipAdjustBothWaitForMove;
                        break;
                    case EditStates.clipAdjustBothWaitForMove:
                        EditState = EditStates.clipAdjustBothing;
                        break;
                    case EditStates.clipMoveArea:
                        EditState = EditStates.clipMoveWaitForMove;
                        break;
                    case EditStates.clipMoveWaitForMove:
                        EditState = EditStates.clipMoving;
                        break;
                    case EditStates.selectionClearArea:
                    case EditStates.selectionRect:
                        EditState = EditStates.selectionRectSelecting;
                        break;
                    default:
                        break;
                }

            }

            #endregion

            #region private functions

            private void OnEditStateChanged()
            {
                if (EditStateChangeEvent != null)
                {
                    EditStateChangeEvent();
                }
            }

            #endregion

            #region private variables

            /// <summary>
            /// Initial state, the same one Reset returns to.
            /// </summary>
            private EditStates _editState = EditStates.selectionRect;

            #endregion
        }

        #endregion

        #region Cursor
        public enum CursorModes
        {
            None,
            Move,
            MoveAlt,
            MoveAltCopy,
            MoveCopy,
            AdjustLeft,
            AdjustRight,
            AdjustFadeLeft,
            AdjustFadeRight,   
            TrimMode,
            TrimPointMode,
            TrimHandleClear,
            TrimAdjustLeft,
            TrimAdjustRight,
            TrimAdjustBoth,
            Adjusting,
        }

        /// <summary>
        /// Names follow the hover, waiting and moving pattern for adjust, fade adjust, adjust-both
        /// and move. The trim states are entered from the adjust waiting states when the model is
        /// in trim mode.
        /// </summary>
        public enum EditStates
        {
            off,
            trimPointEmptyTrack,
            trimPointFade,
            trimMovingRec,
            trimMovingFade,
            clipAdjustAreaLeft,
            clipAdjustAreaRight,
            clipAdjustWaitForMoveLeft,
            clipAdjustWaitForMoveRight,
            clipAdjustingLeft,
            clipAdjustingRight,
            clipAdjustFadeAreaLeft,
            clipAdjustFadeAreaRight,
            clipAdjustFadeWaitForMoveLeft,
            clipAdjustFadeWaitForMoveRight,
            clipAdjustFadeing,
            clipAdjustBothArea,
            clipAdjustBothWaitForMove,
            clipAdjustBothing,
            clipMoveArea,
            clipMoveWaitForMove,
            clipMoving,
            clipMovingCancel,
            selectionClearArea,
            selectionRect,
            selectionRectSelecting,
            selectionSetArea,
            openClipEditor
        }
        /// <summary>
        /// One-shot timer. Starting it again before it fires delays the deferred simulation, and
        /// each tick stops it after one simulate.
        /// </summary>
        private DispatcherTimer _moveTimer;

        /// <summary>
        /// Set when mouse down has already placed a trim point in static trim mode, so the matching
        /// mouse up does not place another. Any mouse move clears it first, so only an immediate
        /// release is skipped.
        /// </summary>
        Boolean _skipMouseUp = false;
        /// <summary>
        /// Set when mouse up has placed a trim point, so the next mouse move is swallowed entirely.
        /// </summary>
        Boolean _skipMouseMove = false;

        #region cursorMode control 
        /// <summary>
        /// Runs on every state change and on each global view refresh. It updates the cursor, shows
        /// the selection rectangle only while selecting, raises IsDragMode only while moving a
        /// clip, and sets the track tooltip for edge states.
        /// </summary>
        private void OnEditStateChanged()
        {
            UpdateCursorMode();
            if (MyModel != null)
            {
                MyModel.SelectionRectVisible = _editStateMachine.EditState == EditStates.selectionRectSelecting;
            }

            this.IsDragMode = _editStateMachine.EditState == EditStates.clipMoving;

            UInt32 trackIndex, clipIndex;
            TrimType trimType, trimSide;

            switch (_editStateMachine.EditState)
            {
                case EditStates.clipAdjustAreaLeft:
                case EditStates.clipAdjustAreaRight:
                case EditStates.clipAdjustWaitForMoveLeft:
                case EditStates.clipAdjustWaitForMoveRight:
                case EditStates.clipAdjustBothArea:
                    // In trim mode the tooltip depends on the hovered track. If it has a trim
                    // selection, one text is used when the pointer is over an existing trim point
                    // at the matching edge and another otherwise; a track without a trim selection
                    // gets a third text. A missing track leaves the tooltip unchanged.
                    if (MyModel.IsTrimMode)
                    {
                        ITrack track = Sequence.GetTrack(_editStateMachine.MouseMoveToTrackIndex);
                        if (track == null)
                        {
                            return;
                        }
                        if (track.Trim_GetSelection(out trackIndex, out trimType, out clipIndex, out trimSide))
                        {
                            Boolean onRecTrimIn  = (_editStateMachine.EditState == EditStates.clipAdjustAreaLeft && _editStateMachine.IsMouseInTrimRegion);
                            Boolean onRecTrimOut = (_editStateMachine.EditState == EditStates.clipAdjustAreaRight && _editStateMachine.IsMouseInTrimRegion);

                            if (onRecTrimIn || onRecTrimOut)
                            {
                                MyModel.ToolTipTrackInfo = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeOverPoint");
                            }
                            else
                            {
                                MyModel.ToolTipTrackInfo = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeCurrentTrack");
                            }
                        }
                        else
                        {
                            MyModel.ToolTipTrackInfo = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeOtherTrack");
                        }
                    }
                    else
                    {
                        // Outside trim mode the tooltip depends on the project's dynamic trim
                        // setting. If the settings service is unavailable, the tooltip is left
                        // unchanged.
                        IProjectSettingsInspectorControlPanelModel projSettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();

                        if (projSettings != null)
                        {
                            if (projSettings.IsDynamicTrimMode)
                            {
                                MyModel.ToolTipTrackInfo = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.StartTrimMode");
                            }
                            else
                            {
                                MyModel.ToolTipTrackInfo = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.AdjustCut");
                            }
                        }
                    }
                    break;
                default:
                    MyModel.ToolTipTrackInfo = null;
                    break;
            }
        }

        /// <summary>
        /// Maps the state to a cursor. Edge states show trim cursors when dynamic trim or trim mode
        /// is on and plain adjust cursors otherwise, and a clip move shows the copy cursor while
        /// Control mode is active. Unlisted states, including waiting to move, show None.
        /// </summary>
        private void UpdateCursorMode()
        {
            switch (_editStateMachine.EditState)
            {
                case EditStates.trimPointEmptyTrack:
                    {
                        this.CursorMode = CursorModes.None;
                    }
                    break;
                case EditStates.trimPointFade:
                case EditStates.trimMovingRec:
                case EditStates.trimMovingFade:
                    {
                        this.CursorMode = CursorModes.TrimMode;
                    }
                    break;
                case EditStates.clipAdjustAreaLeft:
                case EditStates.clipAdjustWaitForMoveLeft:
                    {
                        this.CursorMode = ((MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode) ? CursorModes.TrimAdjustLeft : CursorModes.AdjustLeft);
                    }
                    break;
                case EditStates.clipAdjustAreaRight:
                case EditStates.clipAdjustWaitForMoveRight:
                    {
                        this.CursorMode = ((MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode) ? CursorModes.TrimAdjustRight : CursorModes.AdjustRight);
                    }
                    break;
                case EditStates.clipAdjustFadeAreaLeft:
                case EditStates.clipAdjustFadeWaitForMoveLeft:
                    {
                        this.CursorMode = CursorModes.AdjustFadeLeft;
                    }
                    break;
                case EditStates.clipAdjustFadeAreaRight:
                case EditStates.clipAdjustFadeWaitForMoveRight:
                    {
                        this.CursorMode = CursorModes.AdjustFadeRight;
                    }
                    break;
                case EditStates.clipAdjustBothArea:
                case EditStates.clipAdjustBothWaitForMove:
                    {
                        this.CursorMode = CursorModes.TrimAdjustBoth;
                    }
                    break;
                case EditStates.clipAdjustingLeft:
                case EditStates.clipAdjustingRight:
                case EditStates.clipAdjustFadeing:
                case EditStates.clipAdjustBothing:
                    {
                        this.CursorMode = CursorModes.Adjusting;
                    }
                    break;
                case EditStates.clipMoving:
                    {
                        this.CursorMode = (MyModel.ControlMode) ? CursorModes.MoveCopy : CursorModes.Move;
                    }
                    break;
                default:
                    {
                        this.CursorMode = CursorModes.None;
                    }
                    break;
            }
        }

        #endregion
        #endregion

        #region IKeyStateListener

        /// <summary>
        /// A single static event fed by the class-wide key handlers, so every preview key event in
        /// the process reaches every loaded timeline.
        /// </summary>
        private static event Action<object, KeyEventArgs> KeyboardKeyStateChanged;

        private static void OnKeyboardKeyStateChanged(object sender, KeyEventArgs e)
        {
            if (KeyboardKeyStateChanged != null)
            {
                KeyboardKeyStateChanged(sender, e);
            }
        }
        /// <summary>
        /// Ignores auto-repeat of system keys. Insert is tracked from the key itself, including
        /// when it arrives as the system key while Alt is held. The three modifiers are read from
        /// Keyboard.Modifiers at the time of the event, not from the key that changed.
        /// </summary>
        void OnKeyStateChanged(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.IsRepeat) return;
            ModifierKeys modifierKeys = Keyboard.Modifiers;
            if (e.Key == Key.System && e.SystemKey == Key.Insert || e.Key == Key.Insert) 
            {
                MyModel.KeyboardModeIns     = e.IsDown;
            }
            MyModel.KeyboardModeAlt     = ((modifierKeys & ModifierKeys.Alt) > 0);
            MyModel.KeyboardModeControl = ((modifierKeys & ModifierKeys.Control) > 0);
            MyModel.KeyboardModeShift   = ((modifierKeys & ModifierKeys.Shift) > 0);
        }
        #endregion

        #region SequenceModel Property Changed

        /// <summary>
        /// Moves the GlobalRefreshEvent subscription from the old model to the new one, so only the
        /// current model refreshes this view. It then renotifies the all-track states and reapplies
        /// the feature flags.
        /// </summary>
        protected override void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnSequenceModelChanged(e);

            RefreshSequenceProperties();

            if (e.OldValue != null)
            {
                (e.OldValue as SequenceModel).GlobalRefreshEvent -= OnViewRefresh;
            }

            if (e.NewValue != null)
            {
                (e.NewValue as SequenceModel).GlobalRefreshEvent += OnViewRefresh;
            }

            UpdateFeatures();
        }

        private void RefreshSequenceProperties()
        {
            OnPropertyChanged("AllTracksLocked");
            OnPropertyChanged("AllTracksAudioOffMonitoring");
            OnPropertyChanged("AllTracksVideoOffMonitoring");
        }

        /// <summary>
        /// Re-runs the state-change logic so the cursor and tooltip reflect edits made elsewhere.
        /// For the listed phases, the all-track properties are renotified only if this sequence is
        /// among the changed objects.
        /// </summary>
        private void OnViewRefresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            this.OnEditStateChanged();

            switch (viewChangeState)
            {
                case ViewChangeStates.Initiated:
                case ViewChangeStates.document:
                case ViewChangeStates.UpdateMedia:
                case ViewChangeStates.UpdateComplete:
                    if (RefreshDetection.IsSequenceInChangedInfos(this.Sequence, changeInfos))
                    {
                        RefreshSequenceProperties();
                    }
                    break;
            }


        }
        #endregion

        #region TimelineControl interface

        /// <summary>
        /// Zero when there is no sequence or no active range. Otherwise it is the range start,
        /// converted from the sequence's time type.
        /// </summary>
        public double RangeStartTime
        {
            get
            {
                if (Sequence != null)
                {
                    MTime startRec, endRec;

                    if (Sequence.GetActiveRange(out startRec, out endRec))
                    {
                        return startRec;
                    }
                    return 0;
                }
                return 0;
            }
        }

        public double RangeEndTime
        {
            get
            {
                if (Sequence != null)
                {
                    MTime startRec, endRec;

                    if (Sequence.GetActiveRange(out startRec, out endRec))
                    {
                        return endRec;
                    }
                    return 0;
                }
                return 0;
            }
        }

        /// <summary>
        /// First looks for a BasicTrackControl above the hit element. If there is none, a hit on
        /// trim arrows gives that arrows' track. On a false result the index is 0, so callers must
        /// check the return value before using it.
        /// </summary>
        private Boolean GetTrackIndexUnderMouse(MouseEventArgs e, out UInt32 trackIndex)
        {
            trackIndex = 0;

            BasicTrackControl trackControl = GetTrackControlUnderMouse(e, typeof(BasicTrackControl)) as BasicTrackControl;

            if (trackControl != null)
            {
                trackIndex = trackControl.TrackStructure.TrackIndex;
                return true;
            }

            Point p = GetMousePoint(e, trackTree);

            HitTestResult htr = VisualTreeHelper.HitTest(trackTree, p);

            if (htr == null)
            {
                return false;
            }

            TrimArrowsControl trimArrows = VisualTree.FindAssignableParent<TrimArrowsControl>(htr.VisualHit);

            if (trimArrows != null)
            {
                trackIndex = trimArrows.TrackStructure.TrackIndex;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The point is taken relative to the whole control, which is why GetTimeFromX subtracts
        /// the header width.
        /// </summary>
        private Double GetMouseTime(MouseEventArgs e)
        {
            Point p = GetMousePoint(e, this);
            Double xPos = p.X;

            return GetTimeFromX(xPos);
        }

        /// <summary>
        /// Maps a control-relative x to time. With a header of 100, a track width of 800, a visible
        /// start of 10 s and a span of 40 s, x = 300 gives 10 + 200 * 40 / 800 = 20 s. Before
        /// layout, with zero width, it returns 0.
        /// </summary>
        public override double GetTimeFromX(double x)
        {
            //Subtract header width to account for the relative <<x>> position within the track panel
            Double relativeX = x - trackHeaderTree.ActualWidth;

            Double trackWidth = trackTree.ActualWidth;

            if (trackWidth > 0)
            {
                return VisibleStartTime + relativeX * VisibleTimespan / trackWidth;
            }
            return 0;
        }

        /// <summary>
        /// Inverse of GetTimeFromX. With the same figures, 20 s maps to (10 / 40) * 800 + 100 =
        /// 300. A zero span returns the header edge.
        /// </summary>
        public override Double GetXFromTime(Double time)
        {
            if (VisibleTimespan > 0)
            {
                return ((time - VisibleStartTime) / VisibleTimespan) * trackTree.ActualWidth + trackHeaderTree.ActualWidth;
            }

            return trackHeaderTree.ActualWidth;
        }

        /// <summary>
        /// Converts a duration to pixels without the header offset. With a span of 40 s over 800
        /// pixels, 5 s is 100 pixels.
        /// </summary>
        private Double GetWidthFromTime(Double time)
        {
            if (VisibleTimespan > 0)
            {
                return (time / VisibleTimespan) * trackTree.ActualWidth;
            }
            return 0;
        }

        /// <summary>
        /// Converts pixels to a duration. With the same figures, 100 pixels is 5 s, and a zero
        /// width returns 0.
        /// </summary>
        public Double GetTimeFromWidth(Double w)
        {
            Double dw = trackTree.ActualWidth;

            if (dw > 0)
            {
                return (w * VisibleTimespan / dw);
            }
            return 0;
        }

        /// <summary>
        /// Queries a zero-length range at the pointer time. A non-empty result means a clip lies
        /// there, and its index is returned. In a gap, callers use the returned index as the next
        /// clip's position: 0 before the first clip and the clip count after the last.
        /// </summary>
        private Boolean GetClipIndexUnderMouse(MouseEventArgs e, out UInt32 clipIndex, UInt32 trackIndex)
        {
            Double mouseTime = GetMouseTime(e);

            if (Sequence == null)
            {
                clipIndex = 0;
                return false;
            }

            UInt32 foundInRange, foundOutRange;

            Sequence.GetRange(trackIndex, (MTime)mouseTime, (MTime)mouseTime, out foundInRange, out foundOutRange);

            clipIndex = foundInRange;
            return (foundOutRange - foundInRange) != 0;
        }

        /// <summary>
        /// Classifies the pointer in priority order: no sequence gives off; outside the track area
        /// gives selectionRect; no track gives off; a protected track gives selectionRect; a
        /// fade-adjust spot (outside trim mode) gives a fade edge state; a transition gives
        /// selectionSetArea; the interior of a clip or gap gives move or clear; a clip edge gives
        /// an adjust state; anything else gives off.
        /// </summary>
        private EditStates GetEditStateUnderMouse(MouseEventArgs e)
        {
            if (Sequence == null)
            {
                return EditStates.off;
            }

            if (IsMouseInTrackArea(e))
            {
                UInt32 trackIndexUnderMouse;

                if (GetTrackIndexUnderMouse(e, out trackIndexUnderMouse))
                {
                    if (Sequence.IsTrackProtected(trackIndexUnderMouse))
                    {
                        return EditStates.selectionRect;
                    }
                }
                else
                {
                    return EditStates.off;
                }

                // The area info comes from the nearest ancestor of the hit element that implements
                // IBasicClipInternalAreaInfo, so it is null when the pointer is not over a clip's
                // inner area.
                IBasicClipInternalAreaInfo areaInfo = e.OriginalSource is DependencyObject ? VisualTree.FindAssignableParent((DependencyObject)e.OriginalSource, typeof(IBasicClipInternalAreaInfo)) as IBasicClipInternalAreaInfo : null;

                if (!MyModel.IsTrimMode && (areaInfo != null) && areaInfo.IsMouseInAdjustFadeRegion(e))
                {

                    Boolean isPointingToRight;

                    if (IsMousePointingToLeftOrRight(e, out isPointingToRight) && isPointingToRight)
                    {
                        return EditStates.clipAdjustFadeAreaRight;
                    }

                    return EditStates.clipAdjustFadeAreaLeft;
                }

                if ((areaInfo != null) && areaInfo.IsOverTransition)
                {
                    return EditStates.selectionSetArea;
                }

                // Trim mode swaps in the wider bounds, so edge zones grow and the clip interior
                // that counts as a move region shrinks.
                Double distanceMaxPixels = ADJUST_DISTANCEPIXELS_MAX;
                Double distanceMinPixels = ADJUST_DISTANCEPIXELS_MIN;

                if (MyModel.IsTrimMode)
                {
                    distanceMaxPixels = ADJUST_TRIMMODE_DISTANCEPIXELS_MAX;
                    distanceMinPixels = ADJUST_TRIMMODE_DISTANCEPIXELS_MIN;
                }

                Boolean isInGap;
                Int32 nearClipIndex;

                if (IsMouseInMoveRegion(e, out isInGap, out nearClipIndex, distanceMinPixels, distanceMaxPixels, ADJUST_DISTANCEPIXELSGAP_MAX))
                {
                    // In static trim mode, clip interiors are not treated as move areas and fall
                    // through to the edge test; gaps still give selectionClearArea.
                    if (!MyModel.IsStaticTrimMode || isInGap)
                    {
                        return !isInGap ? EditStates.clipMoveArea : EditStates.selectionClearArea;
                    }
                }

                // Reached for clip edges, and for gaps too narrow for a clear area. The trim-point
                // flag and hovered track are stored for the tooltip logic.
                Boolean isPointingToRightForAdj;
                if (IsMousePointingToLeftOrRight(e, out isPointingToRightForAdj))
                {
                    // check if the mouse is over an existing trimpoint and set the variable
                    _editStateMachine.IsMouseInTrimRegion = IsMousePointingToTrimPoint(e, isPointingToRightForAdj);
                    _editStateMachine.MouseMoveToTrackIndex = trackIndexUnderMouse;

                    return isPointingToRightForAdj ? EditStates.clipAdjustAreaRight : EditStates.clipAdjustAreaLeft;
                }

                return EditStates.off;
            }
            return EditStates.selectionRect;
        }

        /// <summary>
        /// True when the pointer sits just inside a trim point. For points whose value is true,
        /// that means (key, key + tolerance); for false, (key - tolerance, key). Over a clip, the
        /// tolerance is the smaller of a third of the clip length and the pixel cap as time. At
        /// 0.05 s per pixel, a 6 s clip gives min(2, 0.75) = 0.75 s.
        /// </summary>
        private Boolean IsMouseInTrimPointRegion(MouseButtonEventArgs args)
        {
            UInt32 trackIndexUnderMouse;

            if (GetTrackIndexUnderMouse(args, out trackIndexUnderMouse))
            {
                Double mouseTime = GetMouseTime(args);
                ITrack track = Sequence.GetTrack(trackIndexUnderMouse);

                // get trim points for tracks that are not currently in trim mode
                List<KeyValuePair<Double, Boolean>> trimPoints = MyModel.GetTrimPoints(track);

                if (trimPoints.Count > 0)
                {
                    UInt32 nearClipIndex;

                    Double distanceMinSeconds;

                    if (GetClipIndexUnderMouse(args, out nearClipIndex, trackIndexUnderMouse))
                    {
                        Double distanceMaxPixels = MyModel.IsTrimMode ? ADJUST_TRIMMODE_DISTANCEPIXELS_MAX : ADJUST_DISTANCEPIXELS_MAX;

                        MTime clipLength = track.GetDuration(nearClipIndex);
                        Double timeFromWidthMax = GetTimeFromWidth(distanceMaxPixels);

                        distanceMinSeconds = Math.Min((Double)clipLength / 3, timeFromWidthMax);
                    }
                    else
                    {
                        // In a gap, the tolerance uses the gap width, with an infinite side when
                        // there is no neighbour. For example, with a clip ending at 10 s, the next
                        // starting at 13 s and the pointer at 11 s, dst is 3 and dst / 3 is 1.
                        // Capped at 15 pixels (0.75 s) and floored at 20 pixels (1.0 s), that
                        // gives 1.0 s.
                        Double dstNext = (Double)((track.GetClipCount() > nearClipIndex) ? track.GetRecIn(nearClipIndex) - (MTime)(Double)mouseTime : MTime.PInfinity);
                        Double dstPrev = (Double)((nearClipIndex > 0) ? (MTime)(Double)mouseTime - (track.GetRecIn(nearClipIndex - 1) + track.GetDuration(nearClipIndex - 1)) : MTime.PInfinity);

                        Double dst = dstPrev + dstNext;

                        distanceMinSeconds = Math.Max(GetTimeFromWidth(ADJUST_TRIMMODE_DISTANCEPIXELS_MIN), Math.Min((Double)dst / 3, GetTimeFromWidth(ADJUST_DISTANCEPIXELSGAP_MAX)));
                    }

                    foreach (KeyValuePair<Double, Boolean> trimPoint in trimPoints)
                    {
                        if ((trimPoint.Value == true) && (trimPoint.Key + distanceMinSeconds) > mouseTime && mouseTime > trimPoint.Key)
                        {
                            return true;
                        }
                        else if ((trimPoint.Value == false) && (trimPoint.Key - distanceMinSeconds) < mouseTime && mouseTime < trimPoint.Key)
                        {
                            return true;
                        }

                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Over a clip, the move region is its interior minus an edge margin of one sixth of its
        /// span, clamped to between 1 and the maximum pixels. In trim mode over a fade area, the
        /// fade-in and fade-out times bound the span instead. For example, a 0-12 s clip at 0.05 s
        /// per pixel gives 2 s = 40 pixels, clamped to 15 pixels = 0.75 s, so the move region is
        /// (0.75, 11.25).
        /// </summary>
        private Boolean IsMouseInMoveRegion(MouseEventArgs e, out Boolean isInGap, out Int32 nearClipIndex, 
            double distanceMinPixels, double distanceMaxPixels, double distanceMaxPixelsGap)
        {
            isInGap = false;
            nearClipIndex = -1;

            UInt32 trackIndexUnderMouse;

            if (GetTrackIndexUnderMouse(e, out trackIndexUnderMouse))
            {
                Double mouseTime = GetMouseTime(e);
                UInt32 clipIndex;
                ITrack track = Sequence.GetTrack(trackIndexUnderMouse);

                if (GetClipIndexUnderMouse(e, out clipIndex, trackIndexUnderMouse))
                {
                    Double clipLength = track.GetDuration(clipIndex);
                    Double widthLength = GetWidthFromTime(clipLength);

                    // Clips drawn narrower than the minimum pixel width never count as movable,
                    // leaving the whole clip to the edge tests.
                    if (widthLength < distanceMinPixels)
                    {
                        return false;
                    }
                    else
                    {
                        Boolean hasFades = IsMouseInFadeArea(e);

                        Double start = (hasFades && MyModel.IsTrimMode) ? track.GetRecFadeIn(clipIndex) : track.GetRecIn(clipIndex);
                        Double end   = (hasFades && MyModel.IsTrimMode) ? (Double)track.GetRecFadeOut(clipIndex) : start + clipLength;

                        Double diff = (end - start) / 6;

                        Double d = Math.Max(1, Math.Min(GetWidthFromTime(diff), distanceMaxPixels));

                        diff = GetTimeFromWidth(d);

                        nearClipIndex = (Int32)clipIndex;
                        return (mouseTime > start + diff) && (mouseTime < end - diff);
                    }
                }
                else
                {
                    // In a gap, the result says whether the pointer is farther from the nearest
                    // clip than a margin of a third of the gap's reference length, clamped between
                    // the minimum pixels and the gap cap. An empty track or a point with no track
                    // counts as fully movable gap.
                    isInGap = true;

                    UInt32 clipCount = track.GetClipCount();
                    Double dst = 0.0;
                    Double clipLength = 0.0;

                    if (clipCount == 0)
                    {
                        // empty track so let it move the gap
                        return true;
                    }
                    else if (clipIndex == 0)
                    {
                        // Before the first clip, the gap runs from time zero to its start, and the
                        // distance is measured to that start.
                        clipLength = track.GetRecIn(0);
                        dst = clipLength - mouseTime;
                        nearClipIndex = 0;
                    }
                    else if (clipIndex == clipCount)
                    {
                        // After the last clip, the reference length is the last clip's end time,
                        // and the distance is measured from that end.
                        clipLength = (track.GetRecIn(clipCount - 1) + track.GetDuration(clipCount - 1));
                        dst = mouseTime - clipLength;
                        nearClipIndex = (Int32)(clipCount - 1);
                    }
                    else
                    {
                        // Between clips, the gap is the sum of both distances, and the nearer
                        // neighbour supplies the distance. For example, with clips ending at 10 s
                        // and starting at 13 s and the pointer at 12 s, the distances are 2 and 1,
                        // so the next clip is nearest at distance 1.
                        Double dstPrev = (Double)((MTime)(Double)mouseTime - (track.GetRecIn(clipIndex - 1) + track.GetDuration(clipIndex - 1)));
                        Double dstNext = (Double)(track.GetRecIn(clipIndex) - (MTime)(Double)mouseTime);
                        clipLength = dstPrev + dstNext;
                        nearClipIndex = (Int32)((dstPrev > dstNext) ? clipIndex : clipIndex - 1);
                        dst = (dstPrev > dstNext) ? dstNext : dstPrev;
                    }

                    // Continuing the example, a 3 s gap gives 1 s = 20 pixels, clamped to 15
                    // pixels = 0.75 s. Since 1 > 0.75, the pointer is in the gap's move region.
                    clipLength = (clipLength) / 3;

                    Double d = Math.Max(distanceMinPixels, Math.Min(GetWidthFromTime(clipLength), distanceMaxPixelsGap));

                    clipLength = GetTimeFromWidth(d);

                    return (dst > clipLength);
                }
            }
            else
            {
                isInGap = true;
                return true;
            }
        }

        /// <summary>
        /// Finds the nearer edge of the clip under the pointer and its neighbour across that edge.
        /// The result is true within 4 pixels of the edge. noGap reports whether the edge time and
        /// the neighbour's facing boundary differ. Outside any clip the result is false.
        /// </summary>
        private Boolean IsMouseInAdjustBothRegion(MouseEventArgs e, out UInt32 leftClipIndex, out UInt32 rightClipIndex, out Boolean nearRightClip, out Boolean noGap)
        {
            rightClipIndex = 0;
            leftClipIndex = 0;
            nearRightClip = false;
            noGap = false;

            UInt32 trackIndexUnderMouse;

            if (GetTrackIndexUnderMouse(e, out trackIndexUnderMouse))
            {
                UInt32 clipIndex;
                ITrack track = Sequence.GetTrack(trackIndexUnderMouse);

                if (GetClipIndexUnderMouse(e, out clipIndex, trackIndexUnderMouse))
                {
                    Double mouseTime = GetMouseTime(e);

                    MTime clipStart = track.GetRecIn(clipIndex);
                    MTime clipEnd = clipStart + track.GetDuration(clipIndex);

                    MTime diffRight = clipEnd - (MTime)(Double)mouseTime;
                    MTime diffLeft = (MTime)(Double)mouseTime - clipStart;

                    if (diffRight < diffLeft)
                    {
                        // mouse has been most recently over this clip's right edge

                        leftClipIndex = clipIndex;
                        // At the last clip the neighbour index is clamped to the clip itself,
                        // since clip count minus one is that clip.
                        rightClipIndex = Math.Min(clipIndex + 1, track.GetClipCount() - 1);
                        noGap = (clipEnd != track.GetRecIn(rightClipIndex));

                        // check for 'ADJUSTBOTH_DISTANCEPIXELS_LEFT' pixels around the edit point
                        if (GetWidthFromTime(diffRight) < ADJUSTBOTH_DISTANCEPIXELS_LEFT)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // mouse has been most recently over this clip's left edge

                        rightClipIndex = clipIndex;

                        // prevent underflow by using a signed conversion and checking against 0
                        leftClipIndex = (UInt32)Math.Max(((Int32)clipIndex) - 1, 0);

                        nearRightClip = true;
                        noGap = ((clipStart) != track.GetRecIn(leftClipIndex) + track.GetDuration(leftClipIndex));

                        // check for 'ADJUSTBOTH_DISTANCEPIXELS_RIGHT' pixels around the edit point
                        if (GetWidthFromTime(diffLeft) < ADJUSTBOTH_DISTANCEPIXELS_RIGHT)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Over a clip, true means the pointer is nearer the clip's end (or its fade-out in a fade
        /// area). For example, a clip from 10 to 20 with the pointer at 17 gives 3 &lt; 7, so true.
        /// In a gap, true means nearer the following clip and false nearer the preceding one. An
        /// empty track or a missing track returns false.
        /// </summary>
        private Boolean IsMousePointingToLeftOrRight(MouseEventArgs e, out Boolean isPointingToRight)
        {
            isPointingToRight = false;

            UInt32 trackIndexUnderMouse;

            if (GetTrackIndexUnderMouse(e, out trackIndexUnderMouse))
            {
                UInt32 clipIndex;
                ITrack track = Sequence.GetTrack(trackIndexUnderMouse);
                Double mouseTime = GetMouseTime(e);

                if (GetClipIndexUnderMouse(e, out clipIndex, trackIndexUnderMouse))
                {
                    Boolean hasFades = IsMouseInFadeArea(e);

                    MTime start = (hasFades) ? track.GetRecFadeIn(clipIndex) : track.GetRecIn(clipIndex);
                    MTime end = (hasFades) ? track.GetRecFadeOut(clipIndex) : start + track.GetDuration(clipIndex);

                    MTime dstRight = end - (MTime)(Double)mouseTime;
                    MTime dstLeft = (MTime)(Double)mouseTime - start;
                    isPointingToRight = dstRight < dstLeft;
                    return true;
                }
                else
                {
                    if (track.GetClipCount() == 0)
                    {
                        return false;
                    }

                    UInt32 lastClipIndex = track.GetClipCount() - 1;

                    UInt32 foundInRange, foundOutRange;

                    Double timeAfter = (track.GetRecIn(lastClipIndex) + track.GetDuration(lastClipIndex));

                    // At or after the end of the last clip, only a preceding clip exists, so the
                    // result is false.
                    if (mouseTime >= timeAfter)
                    {
                        isPointingToRight = false;
                        return true;
                    }

                    Sequence.GetRange(trackIndexUnderMouse, (MTime)mouseTime, (MTime)timeAfter, out foundInRange, out foundOutRange);

                    if (foundOutRange - foundInRange == 0)
                    {
                        isPointingToRight = false;
                        return true;
                    }

                    // At or before time zero, or with no clip before the pointer, only a following
                    // clip exists, so the result is true.
                    if (mouseTime <= 0)
                    {
                        isPointingToRight = true;
                        return true;
                    }

                    Sequence.GetRange(trackIndexUnderMouse, (MTime)0.0, (MTime)mouseTime, out foundInRange, out foundOutRange);

                    if (foundOutRange - foundInRange == 0)
                    {
                        isPointingToRight = true;
                        return true;
                    }

                    // Both distances are negative in a gap. For example, with the previous clip
                    // ending at 10, the next starting at 13 and the pointer at 12, the values are
                    // -2 and -1. Since -2 < -1 the result is true, meaning the following clip is
                    // nearer. The search for the next clip stops at the visible end time.
                    MTime prevGap = track.GetRecIn(foundOutRange - 1) + track.GetDuration(foundOutRange - 1);

                    Sequence.GetRange(trackIndexUnderMouse, (MTime)mouseTime, (MTime)(VisibleStartTime + VisibleTimespan), out foundInRange, out foundOutRange);

                    MTime nextGap = track.GetRecIn(foundInRange);

                    MTime dstRight = prevGap - (MTime)(Double)mouseTime;
                    MTime dstLeft = (MTime)(Double)mouseTime - nextGap;
                    isPointingToRight = dstRight < dstLeft;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Only gaps are checked: over a clip, and on empty tracks, the result is false. A boundary
        /// time is chosen from the pointing direction, and the result is true when it matches a gap
        /// trim point within DoubleUtil's zero tolerance.
        /// </summary>
        private Boolean IsMousePointingToTrimPoint(MouseEventArgs e, Boolean isPointingToRight)
        {
            UInt32 trackIndexUnderMouse, clipIndex;

            if (GetTrackIndexUnderMouse(e, out trackIndexUnderMouse))
            {
                ITrack track = Sequence.GetTrack(trackIndexUnderMouse);

                List<KeyValuePair<Double, Boolean>> trimPoints = MyModel.GetGapTrimPoints(track);

                if (trimPoints.Count == 0)
                {
                    return false;
                }

                Double mouseTime = GetMouseTime(e);

                if (!GetClipIndexUnderMouse(e, out clipIndex, trackIndexUnderMouse))
                {
                    if (track.GetClipCount() == 0)
                    {
                        return false;
                    }

                    UInt32 lastClipIndex = track.GetClipCount() - 1;

                    UInt32 foundInRange, foundOutRange;
                    MTime start;

                    // Pointing right: with no clip before the pointer, the first clip's start is
                    // used; otherwise the start of the last clip found between the pointer and the
                    // end of the track.
                    if (isPointingToRight)
                    {
                        Sequence.GetRange(trackIndexUnderMouse, (MTime)0.0, (MTime)mouseTime, out foundInRange, out foundOutRange);

                        if (foundOutRange - foundInRange == 0)
                        {
                            start = track.GetRecIn(foundInRange);
                        }
                        else
                        {
                            Double timeAfter = (track.GetRecIn(lastClipIndex) + track.GetDuration(lastClipIndex));

                            Sequence.GetRange(trackIndexUnderMouse, (MTime)mouseTime, (MTime)timeAfter, out foundInRange, out foundOutRange);

                            start = track.GetRecIn(foundOutRange - 1);
                        }
                    }
                    else
                    {
                        // Pointing left uses the end of the last clip before the pointer.
                        Sequence.GetRange(trackIndexUnderMouse, (MTime)0.0, (MTime)mouseTime, out foundInRange, out foundOutRange);
                        start = track.GetRecIn(foundOutRange - 1) + track.GetDuration(foundOutRange - 1);
                    }


                    foreach (KeyValuePair<Double, Boolean> trimPoint in trimPoints)
                    {
                        if (DoubleUtil.IsZero(Math.Abs(trimPoint.Key - start.Seconds)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when the clip area under the pointer says the pointer is in its fade trim-point
        /// selection zone; false when no clip area is found.
        /// </summary>
        private Boolean IsMouseInFadeArea(MouseEventArgs e)
        {
            IBasicClipInternalAreaInfo areaInfo = VisualTree.FindAssignableParent(e.OriginalSource as DependencyObject, typeof(IBasicClipInternalAreaInfo)) as IBasicClipInternalAreaInfo;

            if (areaInfo != null && areaInfo.IsMouseInFadeTrimPointSelectionArea(e))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the pointer is over a clip on a track and that clip is selected. Mouse
        /// down records this so a drag of an unselected clip selects it first.
        /// </summary>
        private Boolean IsClipSelectedUnderMouse(MouseEventArgs e)
        {
            UInt32 trackIndex;
            UInt32 clipIndex;

            if (GetTrackIndexUnderMouse(e, out trackIndex) && GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
            {
                ITrack track = Sequence.GetTrack(trackIndex);

                return track.IsSelected(clipIndex);
            }
            return false;
        }

        #endregion

        #region private funcions


        /// <summary>
        /// Sends the pointer's time offset from the mouse-down time. The callers always pass a
        /// non-null fade flag, so the mouse-down time and track always accompany it. Simulations
        /// are skipped while auto-scrolling because OnStartTimeChanged issues them then, while
        /// commits and cancels always go through.
        /// </summary>
        private void DoClipTrim(MouseEventArgs e, EditActionType editActionType, Boolean? fadeArea)
        {
            Double time = (Double)GetMouseTime(e) - _editStateMachine.MouseDownTime;

            Double? mouseday = null;
            UInt32? trackIndex = null;
            if (fadeArea != null)
            {
                mouseday = _editStateMachine.MouseDownTime;
                trackIndex = _editStateMachine.MouseDownTrackIndex;
            }

            DoAutoScroll();

            if (!this.IsAutoScrolling || (editActionType != EditActionType.simulateIt))
            {
                SequenceModel.DoEditAction(EditActions.clipTrim, editActionType, new EditActionParameterTrim(time, fadeArea, mouseday, trackIndex));
            }
        }

        /// <summary>
        /// Performs the deferred simulation with whatever target the last move stored, then stops,
        /// so a burst of fast moves yields one simulate after the pointer pauses 50 ms.
        /// </summary>
        private void MoveTimerTick(object sender, EventArgs e)
        {           
            SequenceModel.DoEditAction(EditActions.clipMove, EditActionType.simulateIt, new EditActionParameterClipMove(_editStateMachine.MouseDownTrackIndex, _editStateMachine.MouseToTrackIndex, _editStateMachine.MouseDownTime, _editStateMachine.MouseToTime, false));
            _moveTimer.Stop();
        }

        /// <summary>
        /// Returns false only on the initial call when no track is under the pointer; later calls
        /// keep the last target track when the pointer leaves all tracks. When the view changed,
        /// the mouse-down time is shifted by the same amount as the pointer time. For example, down
        /// 15 and to 20 become down 18 and to 23 after a 3 s scroll, keeping the 5 s offset.
        /// </summary>
        private Boolean DoClipMove(MouseEventArgs e, EditActionType editActionType, Boolean noMove, Boolean init)
        {
            UInt32 trackIndex = 0;
            Boolean isInTrackArea = GetTrackIndexUnderMouse(e, out trackIndex);

            if (isInTrackArea || init == false)
            {
                if (isInTrackArea == true)
                {
                    _editStateMachine.MouseToTrackIndex = trackIndex;
                }
                if (_viewHasChanged)
                {
                    Double timeDif = GetMouseTime(e) - _editStateMachine.MouseToTime;
                    _editStateMachine.MouseDownTime += timeDif;
                    _viewHasChanged = false;
                }

                _editStateMachine.MouseToTime = GetMouseTime(e);

                DoAutoScroll();

                if (!this.IsAutoScrolling || (editActionType != EditActionType.simulateIt))
                {
                    SequenceModel.DoEditAction(EditActions.clipMove, editActionType, new EditActionParameterClipMove(_editStateMachine.MouseDownTrackIndex, _editStateMachine.MouseToTrackIndex, _editStateMachine.MouseDownTime, _editStateMachine.MouseToTime, noMove));
                    // A noMove simulate schedules the timer, which the next fast move restarts;
                    // any other sent action stops it so no stale simulate follows a commit.
                    if (noMove && editActionType == EditActionType.simulateIt)
                    {
                        _moveTimer.Start();
                    }
                    else
                    {
                        _moveTimer.Stop();
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the offset from the mouse-down time along with the mouse-down time and track. The
        /// both flag selects the two-sided edge adjustment. Simulations pause while auto-scrolling,
        /// as in DoClipTrim.
        /// </summary>
        private void DoClipAdjust(MouseEventArgs e, EditActionType editActionType, Boolean both)
        {
            DoAutoScroll();

            if (!this.IsAutoScrolling || (editActionType != EditActionType.simulateIt))
            {
                _editStateMachine.MouseToTime = GetMouseTime(e);

                SequenceModel.DoEditAction(EditActions.clipAdjust, editActionType, new EditActionParameterClipAdjust(_editStateMachine.MouseToTime - _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, both));
            }
        }

        /// <summary>
        /// Same flow as DoClipAdjust but for fade edges, which never use the two-sided mode.
        /// </summary>
        private void DoClipAdjustFade(MouseEventArgs e, EditActionType editActionType)
        {
            DoAutoScroll();

            if (!this.IsAutoScrolling || (editActionType != EditActionType.simulateIt))
            {
                _editStateMachine.MouseToTime = GetMouseTime(e);

                SequenceModel.DoEditAction(EditActions.clipAdjustFade, editActionType, new EditActionParameterClipAdjust(_editStateMachine.MouseToTime - _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, false));
            }
        }

        /// <summary>
        /// Hover reclassification happens only while no button-driven waiting or dragging state is
        /// active.
        /// </summary>
        private void UpdateEditStateIfNotMoving(MouseEventArgs e)
        {
            if (!_editStateMachine.IsStateWaitingOrMoving)
            {
                _editStateMachine.EditState = GetEditStateUnderMouse(e);
            }
        }
        #endregion

        #region timeline mouse

        /// <summary>
        /// Entry point for every gesture. Extra buttons pressed while the left button is held are
        /// swallowed. A pending editor open ignores further presses. Presses in the header column
        /// are left to the headers, and a double-click is handled before normal classification.
        /// </summary>
        private void OnTimelineMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton != MouseButton.Left)
            {
                // skip other handling if the left key is already pressed
                e.Handled = true;
                return;
            }

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::basicTimelineControl_MouseDown \n");

            if (_editStateMachine.EditState == EditStates.openClipEditor)
            {
                return;
            }

            _viewHasChanged = false;

            _editStateMachine.MouseDownPoint = GetMousePoint(e, this);

            if (_editStateMachine.MouseDownPoint.X < trackHeaderTree.ActualWidth) return;

            _editStateMachine.MouseDownTime = GetTimeFromX(_editStateMachine.MouseDownPoint.X);
            UInt32 trackIndexUnderMouse;
            UInt32 tmpClipIndex;
            Boolean valid = GetTrackIndexUnderMouse(e, out trackIndexUnderMouse);
            _editStateMachine.MouseDownTrackIndex = trackIndexUnderMouse;
            // A left double-click on a clip, away from its edge zones, leaves trim mode if needed
            // and marks openClipEditor. The editor itself opens on the following mouse up.
            if (e.ClickCount == 2)
            {
                if (valid && (e.ChangedButton == MouseButton.Left) && GetClipIndexUnderMouse(e, out tmpClipIndex, trackIndexUnderMouse) && _editStateMachine.EditState != EditStates.clipAdjustAreaLeft && _editStateMachine.EditState != EditStates.clipAdjustAreaRight)
                {
                    if (MyModel.IsTrimMode)
                    {
                        MyModel.ToggleTrimModeCommand.Execute(null);
                    }
                    _editStateMachine.EditState = EditStates.openClipEditor;
                }
                e.Handled = true;
                return;
            }
            _editStateMachine.EditState = GetEditStateUnderMouse(e);
            _editStateMachine.Selected = IsClipSelectedUnderMouse(e);
            switch (_editStateMachine.EditState)
            {
                case EditStates.clipAdjustAreaLeft:
                case EditStates.clipAdjustAreaRight:
                    if (e.ChangedButton != MouseButton.Left) return;
                    // In static trim mode, pressing on an edge that is not already near a trim
                    // point places one immediately, and _skipMouseUp stops the release from
                    // placing a second.
                    if (MyModel.IsStaticTrimMode && IsMouseInTrimPointRegion(e) == false)
                    {
                        Boolean fade = IsMouseInFadeArea(e);

                        SequenceModel.DoEditAction(EditActions.setTrimPoint, EditActionType.doIt, new EditActionParameterSetTrimPoint(_editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, fade, false));
                        _skipMouseUp = true;
                    }
                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    break;
                case EditStates.clipAdjustFadeAreaLeft:
                case EditStates.clipAdjustFadeAreaRight:
                    if (e.ChangedButton != MouseButton.Left) return;
                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    break;
                case EditStates.clipAdjustBothArea:
                    if (e.ChangedButton != MouseButton.Left) return;
                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    break;
                // Unlike the edge states, a clip move can start with any button.
                case EditStates.clipMoveArea:
                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    break;
                case EditStates.selectionRectSelecting:
                default:
                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    break;
                case EditStates.selectionClearArea:
                case EditStates.selectionRect:
                case EditStates.selectionSetArea:
                    // A non-left press on a selection area resets the state and leaves the event
                    // unhandled, so the context menu can still open.
                    if (e.ChangedButton != MouseButton.Left)
                    {
                        _editStateMachine.Reset();
                        return;
                    }

                    Point p = GetMousePoint(e, selectionRectControl);
                    // Anchors a zero-size rectangle and zero-length time range at the press point.
                    // Mouse capture keeps the selection drag going outside the control.
                    // selectionSetArea stays unchanged through SwitchToNextState, so it is not
                    // captured.
                    SelectionRectTop = SelectionRectBottom = p.Y;
                    MyModel.SelectionRectStartTime = MyModel.SelectionRectEndTime = _editStateMachine.MouseDownTime;
                    _editStateMachine.SwitchToNextState();
                    if (_editStateMachine.EditState != EditStates.selectionSetArea)
                    {
                        CaptureMouse();
                    }
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Clears the one-release skip on any movement and swallows one move after a trim point was
        /// placed on release. Hover reclassification runs for every move, while drag handling runs
        /// only with the left button down.
        /// </summary>
        private void OnTimelineMouseMove(object sender, MouseEventArgs e)
        {
            if (_skipMouseUp)
            {
                _skipMouseUp = false;
            }

            if (_skipMouseMove)
            {
                _skipMouseMove = false;
                return;
            }

            if (_editStateMachine.EditState == EditStates.openClipEditor)
            {
                return;
            }

            UpdateEditStateIfNotMoving(e);

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            ResDebug.wPrintf(RD.User, RD.MouseMove, "BasicTimelineControl::basicTimelineControl_MouseMove \n");

            Point p = GetMousePoint(e, this);

            switch (_editStateMachine.EditState)
            {
                case EditStates.trimMovingRec:
                    DoClipTrim(e, EditActionType.simulateIt, false);
                    e.Handled = true;
                    break;
                case EditStates.trimMovingFade:
                    DoClipTrim(e, EditActionType.simulateIt, true);
                    e.Handled = true;
                    break;
                case EditStates.clipMoveWaitForMove:
                    {
                        UInt32 trackIndexUnderMouse;

                        GetTrackIndexUnderMouse(e, out trackIndexUnderMouse);

                        // With Control held on the mouse-down track, small horizontal jitter does
                        // not start a copy-move (see CLIPCOPY_MOVEPIXEL).
                        if (MyModel.ControlMode && (trackIndexUnderMouse == _editStateMachine.MouseDownTrackIndex))
                        {
                            if ((p.X >= (_editStateMachine.MouseDownPoint.X - CLIPCOPY_MOVEPIXEL)) && (p.X <= (_editStateMachine.MouseDownPoint.X + CLIPCOPY_MOVEPIXEL)))
                            {
                                break;
                            }
                        }

                        UInt32 clipIndex;

                        // A clip that was not selected at mouse down is selected at its mouse-down
                        // position, so the move acts on it rather than on an older selection.
                        if (!_editStateMachine.Selected && GetClipIndexUnderMouse(e, out clipIndex, trackIndexUnderMouse))
                        {
                            SequenceModel.DoEditAction(EditActions.clipSelect, EditActionType.doIt,
                                new EditActionParameterSelect(_editStateMachine.MouseDownTrackIndex,
                                                              _editStateMachine.MouseDownTrackIndex,
                                                              _editStateMachine.MouseDownTime,
                                                              _editStateMachine.MouseDownTime,
                                                              KeyboardSelectionType));
                        }

                        // The first successful simulate enters clipMoving and captures the mouse.
                        // If no track is under the pointer, the state keeps waiting.
                        if (DoClipMove(e, EditActionType.simulateIt, false, true))
                        {
                            _editStateMachine.SwitchToNextState();
                            CaptureMouse();
                            e.Handled = true;
                        }
                    }
                    break;
                case EditStates.clipMoving:
                case EditStates.clipMovingCancel:
                    if (e.LeftButton != MouseButtonState.Pressed)
                    {
                        _editStateMachine.Reset();
                        break;
                    }

                    // Leaving the track area cancels the simulated move once and parks the state
                    // in clipMovingCancel. Coming back returns it to clipMoving with a fresh
                    // simulate, and a release while parked commits nothing.
                    if (!IsMouseInTrackArea(e))
                    {
                        if (_editStateMachine.EditState == EditStates.clipMoving)
                        {
                            _moveTimer.Stop();
                            SequenceModel.DoEditAction(EditActions.clipMove, EditActionType.cancel);
                        }
                        _editStateMachine.EditState = EditStates.clipMovingCancel;
                        AutoScroll = 0;
                        e.Handled = true;
                        break;
                    }

                    _editStateMachine.EditState = EditStates.clipMoving;

                    // A fast pointer passes noMove, which defers the actual simulate to the timer.
                    if (DoClipMove(e, EditActionType.simulateIt, IsMouseFast(), false))
                    {
                        e.Handled = true;
                    }
                    break;
                case EditStates.trimPointFade:
                case EditStates.clipAdjustWaitForMoveLeft:
                case EditStates.clipAdjustWaitForMoveRight:
                case EditStates.clipAdjustBothWaitForMove:
                    // In trim mode the first drag from an edge becomes a trim. Over a track
                    // control, the upper half of its Height means fade and the lower half means
                    // record; elsewhere the trim handle names decide. For example, with a Height
                    // of 60, a y of 20 gives fade.
                    if (MyModel.IsTrimMode)
                    {
                        Boolean fadeArea = false;

                        BasicTrackControl trackControlUnderMouse = (BasicTrackControl)GetTrackControlUnderMouse(e, typeof(BasicTrackControl));

                        //when the fades are collapsed, using the fadearea definition based on where mouse is will
                        //allow the 'editStates' to be set to either trimMovingFade or trimMovingRec
                        //either right after the previous state or right after mousedown...
                        //so determine fade area based on whether the mouse is over a track
                        //else, then fade area is determined based on whether the mouse is over a trim handle
                        if (trackControlUnderMouse != null)
                        {
                            Point pos = e.GetPosition(trackControlUnderMouse);

                            fadeArea = pos.Y < (trackControlUnderMouse.Height / 2);
                        }
                        else
                        {
                            IsMouseOverTrimHandles(e, out fadeArea);
                        }

                        DoClipTrim(e, EditActionType.simulateIt, fadeArea);

                        if (fadeArea)
                        {
                            _editStateMachine.EditState = EditStates.trimMovingFade;
                        }
                        else
                        {
                            _editStateMachine.EditState = EditStates.trimMovingRec;
                        }
                    }
                    else
                    {
                        // Outside trim mode the first movement simulates an adjust and moves to
                        // the matching adjusting state, so later moves go through the adjusting
                        // case.
                        DoClipAdjust(e, EditActionType.simulateIt, _editStateMachine.EditState == EditStates.clipAdjustBothWaitForMove);

                        _editStateMachine.SwitchToNextState();
                    }

                    CaptureMouse();
                    e.Handled = true;
                    break;
                case EditStates.clipAdjustingLeft:
                case EditStates.clipAdjustingRight:
                case EditStates.clipAdjustBothing:
                    if (e.LeftButton != MouseButtonState.Pressed)
                    {
                        _editStateMachine.Reset();
                        break;
                    }

                    DoClipAdjust(e, EditActionType.simulateIt, _editStateMachine.EditState == EditStates.clipAdjustBothing);
                    e.Handled = true;
                    break;
                case EditStates.clipAdjustFadeWaitForMoveLeft:
                case EditStates.clipAdjustFadeWaitForMoveRight:
                    DoClipAdjustFade(e, EditActionType.simulateIt);
                    _editStateMachine.SwitchToNextState();
                    CaptureMouse();
                    e.Handled = true;
                    break;
                case EditStates.clipAdjustFadeing:
                    if (e.LeftButton != MouseButtonState.Pressed)
                    {
                        _editStateMachine.Reset();
                        break;
                    }

                    DoClipAdjustFade(e, EditActionType.simulateIt);
                    break;
                // Selection drags extend the rectangle and may start auto-scroll, which
                // OnStartTimeChanged keeps updating.
                case EditStates.selectionRectSelecting:
                    UpdateSelectionRect(e);
                    DoAutoScroll();
                    e.Handled = true;
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Commits or finishes the gesture for the current state. Afterwards it reclassifies from
        /// the pointer, releases capture and stops auto-scroll, so every release leaves a hover
        /// state.
        /// </summary>
        private void OnTimelineMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton != MouseButton.Left)
            {
                // skip other handling if the left key is already pressed
                e.Handled = true;
                return;
            }

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::basicTimelineControl_MouseUp \n");

            switch (_editStateMachine.EditState)
            {
                case EditStates.openClipEditor:
                    {
                        UInt32 clipIndex;

                        // Opens the editor only if the release is still over a clip on the
                        // mouse-down track. A protected track shows the lock error instead. Filter
                        // clips open only when the timeline effects interface feature is enabled
                        // or no feature service is available.
                        if (GetClipIndexUnderMouse(e, out clipIndex, _editStateMachine.MouseDownTrackIndex))
                        {
                            if (Sequence.IsTrackProtected(_editStateMachine.MouseDownTrackIndex))
                            {
                                SequenceModel.ShowTrackLockErrorMessage();
                            }
                            else
                            {
                                ITrack currentTrack = Sequence.GetTrack(_editStateMachine.MouseDownTrackIndex);
                                IBaseClip baseClip = currentTrack.GetClip(clipIndex);

                                // get default to open editor
                                if (baseClip.ObjectType != ObjectType.Filter || FeatureServiceHelper == null || FeatureServiceHelper.IsFeatureEnabled[PixieFeatureenum.AMA_TIMELINEFX_USERINTERFACE.ToString()])
                                {
                                    SequenceModel.OpenEditor(_editStateMachine.MouseDownTrackIndex, clipIndex, null, null);
                                }
                            }
                        }

                        e.Handled = true;
                    }
                    break;
                case EditStates.trimMovingRec:
                    {
                        DoClipTrim(e, EditActionType.doIt, false);
                        e.Handled = true;
                    }
                    break;
                case EditStates.trimMovingFade:
                    {
                        DoClipTrim(e, EditActionType.doIt, true);
                        e.Handled = true;
                    }
                    break;
                case EditStates.clipMovingCancel:
                    e.Handled = true;
                    break;
                case EditStates.clipMoving:
                    if (DoClipMove(e, EditActionType.doIt, false, false))
                    {
                        e.Handled = true;
                    }
                    break;
                case EditStates.clipAdjustingLeft:
                case EditStates.clipAdjustingRight:
                case EditStates.clipAdjustBothing:
                    DoClipAdjust(e, EditActionType.doIt, _editStateMachine.EditState == EditStates.clipAdjustBothing);
                    e.Handled = true;
                    break;
                case EditStates.clipAdjustFadeing:
                    DoClipAdjustFade(e, EditActionType.doIt);
                    e.Handled = true;
                    break;
                case EditStates.selectionRectSelecting:
                case EditStates.selectionSetArea:
                    DoSelectionRect();
                    AutoScroll = 0;
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        e.Handled = true;
                    }
                    break;
                // A click on a clip edge without dragging places a trim point at the press time
                // when dynamic trim or trim mode is on, unless mouse down already placed one.
                // _skipMouseMove then swallows the next move.
                case EditStates.clipAdjustWaitForMoveLeft:
                case EditStates.clipAdjustWaitForMoveRight:
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        if (_skipMouseUp)
                        {
                            _skipMouseUp = false;
                        }
                        else
                        {
                            Boolean fade = IsMouseInFadeArea(e);

                            if (MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode)
                            {
                                SequenceModel.DoEditAction(EditActions.setTrimPoint, EditActionType.doIt, new EditActionParameterSetTrimPoint(_editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, fade, false));
                                _skipMouseMove = true;
                            }
                            e.Handled = true;
                        }
                    }
                    break;
                case EditStates.clipAdjustFadeWaitForMoveLeft:
                case EditStates.clipAdjustFadeWaitForMoveRight:
                   // A click on a fade edge places a fade trim point, passing true for both flags.
                   if (e.ChangedButton != MouseButton.Right)
                   {
                     if (MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode)
                     {
                         SequenceModel.DoEditAction(EditActions.setTrimPoint, EditActionType.doIt, new EditActionParameterSetTrimPoint(_editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, true,true));
                     }
                     e.Handled = true;
                 }
                 break;
                case EditStates.clipAdjustBothWaitForMove:
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        if (MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode)
                        {
                            SequenceModel.DoEditAction(EditActions.setTrimPoint, EditActionType.doIt, new EditActionParameterSetTrimPoint(_editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex, false, true));
                        }
                        e.Handled = true;
                    }
                    break;
                case EditStates.clipMoveWaitForMove:
                    // A click on a clip without dragging selects it with the current keyboard
                    // selection type. A right-click on an already selected clip skips this, which
                    // keeps a multi-selection for the context menu.
                    if (e.ChangedButton != MouseButton.Right || !_editStateMachine.Selected)
                    {
                        UInt32 clipIndex;

                        if (GetClipIndexUnderMouse(e, out clipIndex, _editStateMachine.MouseDownTrackIndex))
                        {
                            SequenceModel.DoEditAction(EditActions.clipSelect, EditActionType.doIt,
                                new EditActionParameterSelect(_editStateMachine.MouseDownTrackIndex,
                                                              _editStateMachine.MouseDownTrackIndex,
                                                              _editStateMachine.MouseDownTime,
                                                              _editStateMachine.MouseDownTime,
                                                              KeyboardSelectionType)
                                );
                        }

                        if (e.ChangedButton != MouseButton.Right)
                        {
                            e.Handled = true;
                        }
                    }
                    break;
            }

            _editStateMachine.EditState = GetEditStateUnderMouse(e);
            ReleaseMouseCapture();
            AutoScroll = 0;
        }
        #endregion

        #region auto scroll
        /// <summary>
        /// Auto-scrolls inside 50-pixel bands at the right edge and just right of the headers, with
        /// speed proportional to how far into the band the pointer is, scaled by the visible span /
        /// 120. For example, with a width of 1000 and a span of 60 s, x = 980 gives 0.3. With a
        /// 100-pixel header, x = 120 gives -0.3, but only while the view does not start at time 0.
        /// </summary>
        private void DoAutoScroll()
        {
            Point p = GetMousePoint(null, this);

            Double pX = p.X;

            Double scrollFactor = VisibleTimespan / 120;

            if (pX > (this.ActualWidth - 50))
            {
                AutoScroll = ((pX - (this.ActualWidth - 50)) / 50) * scrollFactor;
                return;
            }
            else if (pX < (50 + trackHeaderTree.ActualWidth) && (VisibleStartTime > 0))
            {
                AutoScroll = ((pX - (50 + trackHeaderTree.ActualWidth)) / 50) * scrollFactor;
                return;
            }
            else
            {
                AutoScroll = 0;
            }
        }

        protected Boolean IsAutoScrolling
        {
            get
            {
                return AutoScroll != 0;
            }
        }
        #endregion

        #region common util functions
        /// <summary>
        /// Mirrors the auto-scroll state into the model whenever AutoScroll changes.
        /// </summary>
        protected override void OnAutoScrollChanged()
        {
            if (this.SequenceModel != null)
            {
                (this.SequenceModel as TimelineModel).IsAutoScrolling = IsAutoScrolling;
            }
        }

        /// <summary>
        /// A null event means the live pointer position, which lets timers, frame callbacks, drag
        /// handlers and start-time changes reuse the same helpers.
        /// </summary>
        private Point GetMousePoint(MouseEventArgs e, FrameworkElement visual)
        {

            if (e == null)
            {
                return MouseUtil.GetPosition(visual);
            }
            else
            {
                return e.GetPosition(visual);
            }

        }

        /// <summary>
        /// Point hit test on the track tree, then a walk up to the first ancestor of the requested
        /// type; null when nothing or no such ancestor is hit.
        /// </summary>
        private DependencyObject GetTrackControlUnderMouse(MouseEventArgs e, Type type)
        {
            Point mousePosition = GetMousePoint(e, trackTree);

            HitTestResult htr = VisualTreeHelper.HitTest(trackTree, mousePosition);

            if (htr == null)
            {
                return null;
            }

            DependencyObject track = VisualTree.FindAssignableParent(htr.VisualHit, type);

            if (track == null)
            {
                return null;
            }

            return track;
        }

        #endregion

        #region util functions
        /// <summary>
        /// Collapses the headers and the expander and zeroes the scrubber grid's first column.
        /// UpdateFeatures only ever hides them.
        /// </summary>
        private void DisableTrackHeaders()
        {
            trackHeaderTree.Visibility = Visibility.Collapsed;
            trackExpanderGrid.Visibility = Visibility.Collapsed;
            scrubberGrid.ColumnDefinitions[0].Width = new GridLength(0);
        }
        #endregion

        #region features

        /// <summary>
        /// Also turns on drops on the ruler control itself, and IsMouseInTrackArea then extends its
        /// top limit up by the ruler height.
        /// </summary>
        private Boolean AllowDropOnRuler
        {
            get
            {
                return _allowDropOnRuler;
            }
            set
            {
                _allowDropOnRuler = value;
                ruler.AllowDrop = _allowDropOnRuler;
            }

        }

        /// <summary>
        /// Applies the model's feature flags when a sequence model is attached; without a model,
        /// nothing changes.
        /// </summary>
        private void UpdateFeatures()
        {
            if (this.SequenceModel != null)
            {
                TimelineFeatures features = (this.SequenceModel as TimelineModel).Features;
                if ((features & TimelineFeatures.HideTrackHeader) != 0)
                {
                    DisableTrackHeaders();
                }

                AllowDropOnRuler = ((features & TimelineFeatures.AllowDropOnRuler) != 0);
            }
        }

        #endregion

        #region wheel mouse

        /// <summary>
        /// Both delegates are created in the constructor and exposed read-only, so other code can
        /// drive zoom and scrub through this control's logic.
        /// </summary>
        public Action<Int32> ZoomByWheelCallback
        {
            get;
            private set;
        }

        public Action<Int32, Boolean> ScrubByWheelCallback
        {
            get;
            private set;
        }

        /// <summary>
        /// Works only with the pointer over the track area and strictly inside the visible range.
        /// It zooms around the pointer time with a factor of 1.3 for negative wheel deltas and 1 /
        /// 1.3 (about 0.77) otherwise.
        /// </summary>
        private void DoZoomByWheel(Int32 diff)
        {
            if (IsMouseInTrackArea(null))
            {
                Double factor = (diff < 0) ? 1.3 : 1 / 1.3;

                MTime mouseTime = (MTime)(Double)GetTimeFromX(MouseUtil.GetPosition(this).X);

                if ((mouseTime > (MTime)(Double)VisibleStartTime) && (mouseTime < (MTime)(Double)VisibleEndTime))
                    MyModel.Zoom(factor, mouseTime, true);
            }
        }

        /// <summary>
        /// The step grows with the visible span: one frame up to 120, ten frames above 120 up to
        /// 300, 1 above 300 up to 1200, and 10 beyond that. A forced frame scrub always steps one
        /// frame, and a negative wheel delta scrubs forward.
        /// </summary>
        private void DoScrubByWheel(Int32 deltaSign, Boolean bForceFrameScrub)
        {
            Double scrubAmount = MyModel.FrameLength;

            if (!bForceFrameScrub)
            {
                if (VisibleTimespan > 120 && VisibleTimespan <= 300)
                    scrubAmount = 10 * MyModel.FrameLength;
                else if (VisibleTimespan > 300 && VisibleTimespan <= 1200)
                    scrubAmount = 1;
                else if (VisibleTimespan > 1200)
                    scrubAmount = 10;
            }

            MyModel.Scrub((MTime)(deltaSign < 0 ? scrubAmount : -scrubAmount));
        }

        #endregion

        #region Master Audio Knob

        /// <summary>
        /// Only a double-click on the knob itself resets the volume and ends the dial's editing
        /// state. Marking the event handled stops the click from being processed again.
        /// </summary>
        private void OnMasterVolumeKnobClick(Object sender, AudioComboMouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && e.ClickedArea == AudioComboKnobClickedArea.Knob)
            {
                if (MyModel.ResetVolumeCommand != null)
                {
                    MyModel.ResetVolumeCommand.Execute(null);
                }

                InspectorItemMutableAudioComboSliderA dialControl = sender as InspectorItemMutableAudioComboSliderA;
                if (dialControl != null)
                {
                    dialControl.SetEditingState(false);
                }

                e.Handled = true; // prevents the click handler for being executed again
            }
        }

        #endregion

        #region Operator Menu

        /// <summary>
        /// Suppresses the menu while the left button is down and leaves the default handling
        /// outside the track area. When the click did not land on a clip render element but a track
        /// and clip lie under the pointer, a clip context menu is built for that clip and opened
        /// directly. Otherwise the base handler runs.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
            if (!IsMouseInTrackArea(null))
            {
                return;
            }

            IBasicClipRenderInfo clip = VisualTree.FindAssignableParent(e.OriginalSource as DependencyObject, typeof(IBasicClipRenderInfo)) as IBasicClipRenderInfo;

            UInt32 trackIndex;
            UInt32 clipIndex;
            if (clip == null && GetTrackIndexUnderMouse(null, out trackIndex) && GetClipIndexUnderMouse(null, out clipIndex, trackIndex))
            {
                ISequenceClipModel baseModel = new TimelineClipModel((SequenceModel)MyModel, trackIndex, clipIndex);
                IModel operatorModel = new ClipContextMenuModel(baseModel);
                BaseContextMenuView view = ModelViewManager.GetView(operatorModel, new MvViewHint()) as BaseContextMenuView;
                if (view != null)
                {
                    view.PrepareOpen();
                    view.MenuElement.IsOpen = true;
                    e.Handled = true;
                    return;
                }
            }
            
            base.OnContextMenuOpening(e);
        }
        #endregion
    }
}
