/*
 * Draws a keyframe line ("rubberband") with diamond markers over a value lane, and turns mouse and
 * keyboard input into edit actions on a ViewKeyFrameList. Time maps to X through MarkInTime and
 * VisibleTimeSpan, and values from 0 to 1 map to Y inside the height, inset by the diamond radius.
 * While no button is held, each mouse move runs UpdateActionMode. It hit-tests the keyframes and
 * asks the list what lies under the pointer, then picks an action mode that sets the cursor and
 * the rendering. A left press records a start time and value and captures the mouse. Each move
 * then sends a simulateIt event, and the release sends doIt. The highlight index drives the
 * tooltip text and position, and the context menu commands reuse the pointer position stored when
 * the menu opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// This control displays a picture (a rubberband) over a parameter zone.
    /// The user can interact width this picture and create keyframes, move them around ... 
    /// </summary>
    public class KeyFramePanel : FrameworkElement, IKeyframeContextMenuImplementation
    {
        /// <summary>
        /// Cursors for the level, shift and insert action modes, loaded once in the constructor and
        /// swapped by UpdateCursor.
        /// </summary>
        private readonly Cursor _cursorLevel;
        private readonly Cursor _cursorShift;
        private readonly Cursor _cursorInsert;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyFramePanel"/> class.
        /// </summary>
        public KeyFramePanel()
        {
            // A highlight index of -1 means no keyframe is highlighted; every reader of the index
            // checks for it.
            _currentSnappedTime = new MTime(0);
            _currentSnappedTimeSpan = new MTime(0);
            _currentHighlightIndex = -1;

            // The context menu view is created once per panel and exposed read-only. Its Model is
            // replaced each time the menu opens; its menu is the panel's.
            SetValue(ContextMenuViewPropertyKey, new KeyframeContextMenuView());
            // The panel's own ContextMenu is the element owned by the view, so opening the menu
            // raises OnContextMenuOpening here, which installs a fresh model.
            ContextMenu = ContextMenuView.MenuElement;

            this.ClipToBounds = true;

            // IsEnabled follows AllowEditing one way, so while editing is off (the default) the
            // disabled panel receives no mouse or keyboard input.
            BindingOperations.SetBinding(this, IsEnabledProperty,
                new Binding("AllowEditing") { Source = this, Mode = BindingMode.OneWay });

            // Each resource must exist and be a CursorHelper, otherwise FindResource throws or the
            // Cursor access throws and construction fails.
            _cursorLevel = (Application.Current.FindResource("Skin02_TimelineCursorKeyFrameLevel") as CursorHelper).Cursor;
            _cursorShift = (Application.Current.FindResource("Skin02_TimelineCursorKeyFrameShift") as CursorHelper).Cursor;
            _cursorInsert = (Application.Current.FindResource("Skin02_TimelineCursorKeyFrameInsert") as CursorHelper).Cursor;
        }

        public KeyframeContextMenuView ContextMenuView
        {
            get { return (KeyframeContextMenuView)GetValue(ContextMenuViewProperty); }
        }

        /// <summary>
        /// The key is private, so only the panel can set the view; outside code can read it through
        /// ContextMenuViewProperty.
        /// </summary>
        private static readonly DependencyPropertyKey ContextMenuViewPropertyKey = DependencyProperty.RegisterReadOnly("ContextMenuView",
            typeof(KeyframeContextMenuView), typeof(KeyFramePanel), new PropertyMetadata(null));
        public static readonly DependencyProperty ContextMenuViewProperty = ContextMenuViewPropertyKey.DependencyProperty;

        /// <summary>
        /// Only consulted by UpdateActionMode: when true, the pointer over a keyframe gives Move
        /// and anywhere else gives Set, and the ramp/level analysis is skipped.
        /// </summary>
        public static readonly DependencyProperty IsAltModeProperty =
            DependencyProperty.Register("IsAltMode", typeof(bool), typeof(KeyFramePanel),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets a value indicating whether [is alt mode].
        /// </summary>
        /// <value><c>true</c> if [is alt mode]; otherwise, <c>false</c>.</value>
        public bool IsAltMode
        {
            get
            {
                return (bool)GetValue(IsAltModeProperty);
            }
            set
            {
                SetValue(IsAltModeProperty, value);
            }
        }

        /// <summary>
        /// Default false, which, through the IsEnabled binding in the constructor, keeps a new
        /// panel disabled until this is set.
        /// </summary>
        public static readonly DependencyProperty AllowEditingProperty =
            DependencyProperty.Register("AllowEditing", typeof(bool), typeof(KeyFramePanel), new UIPropertyMetadata(false));
        /// <summary>
        /// Gets or sets a value indicating whether [allow editing].
        /// </summary>
        /// <value><c>true</c> if [allow editing]; otherwise, <c>false</c>.</value>
        public bool AllowEditing
        {
            get
            {
                return (bool)GetValue(AllowEditingProperty);
            }
            set
            {
                SetValue(AllowEditingProperty, value);
            }
        }

        /// <summary>
        /// Pen for the line while the action mode is None; RubberbandHighlightPen replaces it in
        /// every other mode.
        /// </summary>
        public static readonly DependencyProperty RubberbandPenProperty =
            DependencyProperty.Register("RubberbandPen", typeof(Pen), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(new Pen(Brushes.White, 1), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the pen of the rubberband.
        /// </summary>
        /// <value>The rubberband pen.</value>
        public Pen RubberbandPen
        {
            get
            {
                return (Pen)GetValue(RubberbandPenProperty);
            }
            set
            {
                SetValue(RubberbandPenProperty, value);
            }
        }
        public static readonly DependencyProperty RubberbandHighlightPenProperty =
            DependencyProperty.Register("RubberbandHighlightPen", typeof(Pen), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(new Pen(Brushes.White, 1), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the highlight pen of the rubberband.
        /// </summary>
        /// <value>The highlight rubberband pen.</value>
        public Pen RubberbandHighlightPen
        {
            get
            {
                return (Pen)GetValue(RubberbandHighlightPenProperty);
            }
            set
            {
                SetValue(RubberbandHighlightPenProperty, value);
            }
        }

        /// <summary>
        /// Fill for the keyframe markers: small squares in mode None, full-size diamonds otherwise.
        /// </summary>
        public static readonly DependencyProperty DiamontFillBrushProperty =
            DependencyProperty.Register("DiamontFillBrush", typeof(Brush), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Gets or sets the fill brush of the keyframe diamonts.
        /// </summary>
        /// <value>The diamont fill brush.</value>
        public Brush DiamontFillBrush
        {
            get
            {
                return (Brush)GetValue(DiamontFillBrushProperty);
            }
            set
            {
                SetValue(DiamontFillBrushProperty, value);
            }
        }

        public static readonly DependencyProperty DiamontStrokeBrushProperty =
            DependencyProperty.Register("DiamontStrokeBrush", typeof(Brush), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Gets or sets the stroke brush of the keyframe diamonts.
        /// </summary>
        /// <value>The DIAMONT stroke brush.</value>
        public Brush DiamontStrokeBrush
        {
            get
            {
                return (Brush)GetValue(DiamontStrokeBrushProperty);
            }
            set
            {
                SetValue(DiamontStrokeBrushProperty, value);
            }
        }

        /// <summary>
        /// Fill used only for the marker at CurrentHighlightIndex, which is drawn last so it sits
        /// above the others.
        /// </summary>
        public static readonly DependencyProperty DiamontHighlightBrushProperty =
            DependencyProperty.Register("DiamontHighlightBrush", typeof(Brush), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Gets or sets the highlight brush of the keyframe diamonts.
        /// </summary>
        /// <value>The DIAMONT highlight brush.</value>
        public Brush DiamontHighlightBrush
        {
            get
            {
                return (Brush)GetValue(DiamontHighlightBrushProperty);
            }
            set
            {
                SetValue(DiamontHighlightBrushProperty, value);
            }
        }

        /// <summary>
        /// AffectsRender reacts to replacing the list object; changes made inside the list do not
        /// change this property value.
        /// </summary>
        public static readonly DependencyProperty KeyFrameListProperty =
            DependencyProperty.Register("KeyFrameList", typeof(ViewKeyFrameList), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the key frames.
        /// </summary>
        /// <value>The key frames.</value>
        public ViewKeyFrameList KeyFrameList
        {
            get
            {
                return (ViewKeyFrameList)GetValue(KeyFrameListProperty);
            }
            set
            {
                SetValue(KeyFrameListProperty, value);
            }
        }

        /// <summary>
        /// Length of time shown across the full ActualWidth; X/time conversions divide by it, so a
        /// value of 0 or below makes GetXFromTime return 0.
        /// </summary>
        public static readonly DependencyProperty VisibleTimeSpanProperty =
            DependencyProperty.Register("VisibleTimeSpan", typeof(double), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Gets or sets the visible time span.
        /// </summary>
        /// <value>The visible time span.</value>
        public double VisibleTimeSpan
        {
            get
            {
                return (double)GetValue(VisibleTimeSpanProperty);
            }
            set
            {
                SetValue(VisibleTimeSpanProperty, value);
            }
        }

        /// <summary>
        /// Time at the panel's left edge (x = 0); every conversion subtracts or adds it.
        /// </summary>
        public static readonly DependencyProperty MarkInTimeProperty =
            DependencyProperty.Register("MarkInTime", typeof(MTime), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(new MTime(0), FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Gets or sets the mark in time.
        /// </summary>
        /// <value>The mark in time.</value>
        public MTime MarkInTime
        {
            get
            {
                return (MTime)GetValue(MarkInTimeProperty);
            }
            set
            {
                SetValue(MarkInTimeProperty, value);
            }
        }

        /// <summary>
        /// When true, dragging a keyframe in Move mode updates the displayed value and keeps the
        /// tooltip open.
        /// </summary>
        public static readonly DependencyProperty VisibleKeyFrameLevelProperty =
            DependencyProperty.Register("VisibleKeyFrameLevel", typeof(bool), typeof(KeyFramePanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Gets or sets a value indicating whether [visible key frame level].
        /// </summary>
        /// <value><c>true</c> if [visible key frame level]; otherwise, <c>false</c>.</value>
        public bool VisibleKeyFrameLevel
        {
            get
            {
                return (bool)GetValue(VisibleKeyFrameLevelProperty);
            }
            set
            {
                SetValue(VisibleKeyFrameLevelProperty, value);
            }
        }

        /// <summary>
        /// Suffix appended to the displayed value in the KeyFrameValue setter, for example 50 and
        /// "%" give "50%".
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(KeyFramePanel));
        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public string Unit
        {
            get
            {
                return (string)GetValue(UnitProperty);
            }
            set
            {
                SetValue(UnitProperty, value);
            }
        }

        /// <summary>
        /// Text shown instead of a number when the mapped value is infinite.
        /// </summary>
        public static readonly DependencyProperty MuteTextProperty =
            DependencyProperty.Register("MuteText", typeof(string), typeof(KeyFramePanel));
        public string MuteText
        {
            get
            {
                return (string)GetValue(MuteTextProperty);
            }
            set
            {
                SetValue(MuteTextProperty, value);
            }
        }

        /// <summary>
        /// FrameLength of this format is the step that pointer times are aligned to; the default
        /// comes from the first entry of VideoFormatPresets.Presets.
        /// </summary>
        public static readonly DependencyProperty VideoFormatProperty =
            DependencyProperty.Register("VideoFormat", typeof(VideoFormat), typeof(KeyFramePanel),
                new UIPropertyMetadata(VideoFormatPresets.Presets[0].VideoSourceInfo.VideoFormat));
        /// <summary>
        /// Gets or sets the frame rate.
        /// </summary>
        /// <value>The frame rate.</value>
        public VideoFormat VideoFormat
        {
            get
            {
                return (VideoFormat)GetValue(VideoFormatProperty);
            }
            set
            {
                SetValue(VideoFormatProperty, value);
            }
        }

        /// <summary>
        /// Changing this flag enables or disables the tooltip service for the panel through
        /// IsToolTipActiveChanged.
        /// </summary>
        public static readonly DependencyProperty IsToolTipActiveProperty =
            DependencyProperty.Register("IsToolTipActive", typeof(bool), typeof(KeyFramePanel),
                                        new UIPropertyMetadata(false, (d, e) => ((KeyFramePanel)d).IsToolTipActiveChanged(e)));
        public bool IsToolTipActive
        {
            get
            {
                return (bool)GetValue(IsToolTipActiveProperty);
            }
            set
            {
                SetValue(IsToolTipActiveProperty, value);
            }
        }

        private void IsToolTipActiveChanged(DependencyPropertyChangedEventArgs e)
        {
            ToolTipService.SetIsEnabled(this, (bool)e.NewValue);
            // The panel itself is the placement target, so the tooltip offsets are measured from
            // the panel.
            ToolTipService.SetPlacementTarget(this, this);
        }

        /// <summary>
        /// Read-only text for the highlighted value, written only by the KeyFrameValue setter.
        /// </summary>
        private static readonly DependencyPropertyKey KeyFrameTextValuePropertyKey =
            DependencyProperty.RegisterReadOnly("KeyFrameTextValue", typeof(string), typeof(KeyFramePanel),
                                                new PropertyMetadata(null));
        public static DependencyProperty KeyFrameTextValueProperty = KeyFrameTextValuePropertyKey.DependencyProperty;

        public string KeyFrameTextValue
        {
            get
            {
                return (string)GetValue(KeyFrameTextValueProperty);
            }
        }

        /// <summary>
        /// Pixel position of the highlighted keyframe, from GetXFromTime and GetYFromValue; its
        /// change callback refreshes the tooltip offsets.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentKeyFramePositionPropertyKey =
            DependencyProperty.RegisterReadOnly("CurrentKeyFramePosition", typeof(Point), typeof(KeyFramePanel),
                new PropertyMetadata(default(Point), (d, e) => ((KeyFramePanel)d).CurrentKeyFramePositionChanged(e)));
        public static DependencyProperty CurrentKeyFramePositionProperty = CurrentKeyFramePositionPropertyKey.DependencyProperty;
        public Point CurrentKeyFramePosition
        {
            get
            {
                return (Point)GetValue(CurrentKeyFramePositionProperty);
            }
        }

        private void CurrentKeyFramePositionChanged(DependencyPropertyChangedEventArgs e)
        {
            // Nothing to refresh until a ToolTip object has been assigned to the panel.
            if (ToolTipInternal == null)
                return;

            // Copies the attached ToolTipService offsets of the panel onto the ToolTip object each
            // time the highlight position changes.
            ToolTipInternal.VerticalOffset = ToolTipService.GetVerticalOffset(this);
            ToolTipInternal.HorizontalOffset = ToolTipService.GetHorizontalOffset(this);
        }

        /// <summary>
        /// Optional converter from the stored 0..1 value to the number shown in KeyFrameTextValue;
        /// without it the raw value is shown.
        /// </summary>
        public static readonly DependencyProperty VolumeMapperProperty =
            DependencyProperty.Register("VolumeMapper", typeof(IValueConverter), typeof(KeyFramePanel));
        public IValueConverter VolumeMapper
        {
            get
            {
                return (IValueConverter)GetValue(VolumeMapperProperty);
            }
            set
            {
                SetValue(VolumeMapperProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the highlight keyframe.
        /// </summary>
        /// <value>The key frame value.</value>
        private double KeyFrameValue
        {
            get
            {
                return _keyFrameValue;
            }
            // Besides storing the value, the setter rebuilds the display text and, when a valid
            // keyframe is highlighted, moves CurrentKeyFramePosition to that keyframe's time at
            // the new value.
            set
            {
                _keyFrameValue = value;

                double convertedValue = value;
                if (VolumeMapper != null)
                {
                    // The converter result is rounded to whole units, for example 12.6 becomes 13;
                    // the converter's parameter and culture arguments are passed as null.
                    convertedValue = Math.Round(Convert.ToDouble(VolumeMapper.Convert(value, null, null, null)), 0);
                }

                // An infinite mapped value (either sign) shows MuteText; any other value is
                // formatted as number followed by Unit.
                string displayValue = double.IsInfinity(convertedValue) ? MuteText
                                          : string.Format("{0}{1}", convertedValue, Unit);

                SetValue(KeyFrameTextValuePropertyKey, displayValue);
                
                // Guards against -1 and against an index left over after the list shrank.
                if(CurrentHighlightIndex != -1 && KeyFrameList != null && CurrentHighlightIndex < KeyFrameList.Count)
                {   
                    SetValue(CurrentKeyFramePositionPropertyKey, 
                        new Point(GetXFromTime(KeyFrameList[CurrentHighlightIndex].Time), GetYFromValue(_keyFrameValue)));
                }
            }
        }

        /// <summary>
        /// Value 1 maps to the top inset and 0 to the bottom. Example: height 70 gives
        /// DiamondRadius 5 and a usable span of 60, so 1 → y 5, 0.5 → y 35, 0 → y 65.
        /// </summary>
        private double GetYFromValue(double value)
        {
            return (1.0 - value) * (ActualHeight - DiamondRadius * 2.0) + DiamondRadius;
        }

        /// <summary>
        /// Inverse of GetYFromValue: with height 70, y 35 → 1 - 30/60 = 0.5. Results can fall
        /// outside 0..1 when y is inside the inset; a height of 0 returns 0.
        /// </summary>
        private double GetValueFromY(double y)
        {
            if (ActualHeight > 0)
            {
                return 1.0 - (y - DiamondRadius) / (ActualHeight - DiamondRadius * 2.0);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Example: MarkInTime 10, VisibleTimeSpan 4, width 400 → time 12 gives (12 - 10) / 4 * 400
        /// = 200 pixels.
        /// </summary>
        private double GetXFromTime(double time)
        {
            if (VisibleTimeSpan > 0)
            {
                return ((time - MarkInTime) / VisibleTimeSpan * ActualWidth);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Inverse of GetXFromTime: with the same numbers x 200 gives 200 * 4 / 400 + 10 = 12; a
        /// zero width returns MarkInTime.
        /// </summary>
        private double GetTimeFromX(double x)
        {
            if (ActualWidth > 0)
            {
                return x * VisibleTimeSpan / ActualWidth + MarkInTime;
            }
            else
            {
                return MarkInTime;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Cleared before the early returns, so a press that starts no drag can't leave an old
            // drag active for OnMouseMove.
            _isMouseDragging = false;

            if (KeyFrameList == null)
                return;

            if (e.ChangedButton != MouseButton.Left)
                return;

            // Re-evaluates the mode at the press point, so the mode chosen here fixes how the drag
            // is interpreted.
            UpdateActionMode();

            Point pos = e.GetPosition(this);
            _mouseStartValue = GetValueFromY(pos.Y);
            // In these modes the start time is the time of the hit keyframe, or of the small ramp
            // for VerticalSlipWaitForMove, so the drag delta is measured from that time and not
            // from the pointer's slightly offset time.
            if (_actionMode == ViewKeyFrameListAction.Ramp || _actionMode == ViewKeyFrameListAction.Move ||
                _actionMode == ViewKeyFrameListAction.VerticalSlipWaitForMove)
            {
                _mouseStartTime = CurrentSnappedTime;
            }
            else
            {
                // Otherwise the start is the pointer time aligned to the frame length, matching
                // the aligned current time computed on move and release.
                _mouseStartTime = new MTime(GetTimeFromX(pos.X));
                _mouseStartTime.Align(VideoFormat.FrameLength);
            }

            _isMouseDragging = true;
            // Capture keeps delivering moves and the release to the panel even when the pointer
            // leaves it during the drag.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (_isMouseDragging)
                {
                    Point pos = e.GetPosition(this);
                    // The release time gets the same frame alignment as the start, so the delta
                    // sent below is a whole number of frame lengths.
                    MTime mouseCurrentTime = new MTime(GetTimeFromX(pos.X));// push in context not necessary
                    mouseCurrentTime.Align(VideoFormat.FrameLength);

                    double mouseCurrentValue = GetValueFromY(pos.Y);
                    switch (ActionMode)
                    {
                        // Level or ramp press released without the drag having turned it into
                        // another mode is committed as a plain Set.
                        case ViewKeyFrameListAction.LevelWaitForMove:
                        case ViewKeyFrameListAction.RampWaitForMove:
                            //just move the current level slightly without creating a keyframe
                            ActionMode = ViewKeyFrameListAction.Set;
                            break;
                    }
                    // Only when the DataContext supplies a feature service with Feature0094
                    // disabled is a Set release left uncommitted; without a service every release
                    // is committed.
                    bool onlyMove = FeatureService != null &&
                        !FeatureService.IsFeatureEnabled[PixieFeatureenum.Feature0094.ToString()] &&
                        ActionMode == ViewKeyFrameListAction.Set;
                    if (!onlyMove)
                    {
                        // The commit sends the start time, the time delta (current minus start)
                        // and the release value with doIt, after move events sent only simulateIt.
                        KeyFrameList.OnActionEvent(ActionMode, _mouseStartTime, mouseCurrentTime - _mouseStartTime, mouseCurrentValue, EditActionType.doIt);
                    }
                }
                // Capture is released on every left-button release, whether or not a drag was in
                // progress.
                ReleaseMouseCapture();
                e.Handled = true;
            }
            _isMouseDragging = false;
        }

        /// <summary>
        /// Time of the keyframe or small ramp under the pointer, set in UpdateActionMode; used as
        /// the drag start time and as the target of Delete.
        /// </summary>
        private MTime CurrentSnappedTime
        {
            get
            {
                return _currentSnappedTime;
            }
            set
            {
                _currentSnappedTime = value;
            }
        }

        /// <summary>
        /// Time tolerance for hit-testing, recomputed in GetKeyFrameFromMousePosition as
        /// DiamondRadius pixels converted to time.
        /// </summary>
        private MTime CurrentSnappedTimeSpan
        {
            get
            {
                return _currentSnappedTimeSpan;
            }
            set
            {
                _currentSnappedTimeSpan = value;
            }
        }

        /// <summary>
        /// Setter acts only on a real change; it then updates the tooltip value and position and
        /// requests a redraw.
        /// </summary>
        private int CurrentHighlightIndex
        {
            get
            {
                return _currentHighlightIndex;
            }
            set
            {
                if (value != _currentHighlightIndex)
                {
                    _currentHighlightIndex = value;

                    OnCurrentHighlightIndexChanged(_currentHighlightIndex);
                    InvalidateVisual();
                }
            }
        }

        private void OnCurrentHighlightIndexChanged(int newIndex)
        {
            // The index must be valid in KeyFrameList; -1 closes the tooltip instead.
            if (newIndex != -1)
            {
                // Setting KeyFrameValue also builds the display text; the index field is already
                // updated, so its position step uses the new keyframe.
                KeyFrameValue = KeyFrameList[newIndex].Value;
                IsToolTipActive = true;
                if (ToolTipInternal != null)
                {
                    ToolTipInternal.IsOpen = true;
                }

                SetValue(CurrentKeyFramePositionPropertyKey, new Point(GetXFromTime(KeyFrameList[newIndex].Time), GetYFromValue(KeyFrameValue)));
            }
            else
            {
                CloseInternalToolTip();
            }
        }

        private void UpdateActionMode()
        {
            // Without editing rights or a list the mode is left as it is.
            if (!AllowEditing || KeyFrameList == null)
                return;

            // Mode None means the pointer is outside the panel; only OnMouseEnter sets a non-None
            // mode, which lets this method run again.
            if (ActionMode == ViewKeyFrameListAction.None)
                return;

            Point mousePos = Mouse.GetPosition(this);

            // A keyframe hit snaps the start time and highlights it; a miss leaves both alone
            // here, and only the non-alt branch below clears them.
            ViewKeyFrame keyFrame = GetKeyFrameFromMousePosition(mousePos);
            if (keyFrame != null)
            {
                CurrentSnappedTime = keyFrame.Time;
                CurrentHighlightIndex = KeyFrameList.IndexOf(keyFrame);
            }

            // Alt mode picks Move over a keyframe and Set elsewhere, without asking the list about
            // ramps or levels.
            if (IsAltMode)
            {
                if (keyFrame != null)
                {
                    ActionMode = ViewKeyFrameListAction.Move;
                }
                else
                {
                    ActionMode = ViewKeyFrameListAction.Set;
                }
            }
            else
            {
                if (keyFrame != null)
                {
                    ActionMode = ViewKeyFrameListAction.Move;
                }
                else
                {
                    // Asks the list what kind of segment lies under the pointer; the time is
                    // passed by reference, so the list may change it before it is used for the
                    // small-ramp test.
                    MTime time = new MTime(GetTimeFromX(mousePos.X));
                    ViewKeyFrameListAction actionMode = KeyFrameList.OnAskForFaderKeyType(ref time, new MTime(0));

                    // Pointer is not on a keyframe, so snap and highlight are reset.
                    CurrentSnappedTime = new MTime(0);
                    CurrentHighlightIndex = -1;

                    if (actionMode == ViewKeyFrameListAction.Level)
                    {
                        // Tolerance of DiamondRadius pixels in time units: DiamondRadius 5, span
                        // 4, width 400 → 0.05.
                        double slipAllSize = DiamondRadius * VisibleTimeSpan / ActualWidth;
                        ViewKeyFrame smallRamp = KeyFrameList.IsPositionInSmallRamp(time, slipAllSize);
                        if (smallRamp != null)
                        {
                            // Shift alone (no other modifier) on a small ramp slips everything;
                            // without it, the ramp's time is snapped so a later drag slips that
                            // ramp.
                            if (IsShiftPressed)
                            {
                                ActionMode = ViewKeyFrameListAction.SlipAll;
                            }
                            else
                            {
                                CurrentSnappedTime = smallRamp.Time;
                                ActionMode = ViewKeyFrameListAction.VerticalSlipWaitForMove;
                            }
                        }
                        else
                        {
                            // On a level segment, Shift alone gives LevelAll; otherwise the mode
                            // waits for the drag to decide between Level and Ramp.
                            if (IsShiftPressed)
                            {
                                ActionMode = ViewKeyFrameListAction.LevelAll;
                            }
                            else
                            {
                                ActionMode = ViewKeyFrameListAction.LevelWaitForMove;
                            }
                        }
                    }
                    else if (actionMode == ViewKeyFrameListAction.Ramp)
                    {
                        // On a ramp, Shift alone gives SlipAll; otherwise the mode waits for a
                        // horizontal drag to become Slip.
                        if (IsShiftPressed)
                        {
                            ActionMode = ViewKeyFrameListAction.SlipAll;
                        }
                        else
                        {
                            ActionMode = ViewKeyFrameListAction.RampWaitForMove;
                        }

                    }
                    else
                    {
                        // Any other answer from the list means a click here inserts a keyframe.
                        ActionMode = ViewKeyFrameListAction.AddKey;
                    }
                }
            }
        }

        /// <summary>
        /// Start time of the current drag, written on mouse down; moves and the release send their
        /// delta relative to it.
        /// </summary>
        MTime _mouseStartTime = new MTime(0);

        private void UpdateCursor()
        {
            // Modes not named below, such as SlipAll and LevelAll, keep whatever cursor was set
            // last.
            switch (_actionMode)
            {
                case ViewKeyFrameListAction.Set:
                case ViewKeyFrameListAction.Ramp:
                case ViewKeyFrameListAction.Highlight:
                case ViewKeyFrameListAction.Move:
                case ViewKeyFrameListAction.None:
                Cursor = Cursors.Arrow;
                    break;
                case ViewKeyFrameListAction.AddKey:
                    Cursor = _cursorInsert;
                    break;
                case ViewKeyFrameListAction.Level:
                case ViewKeyFrameListAction.LevelWaitForMove:
                    Cursor = _cursorLevel;
                    break;
                case ViewKeyFrameListAction.Slip:
                case ViewKeyFrameListAction.RampWaitForMove:
                case ViewKeyFrameListAction.VerticalSlipWaitForMove:
                    Cursor = _cursorShift;
                    break;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys are ignored while the pointer is outside the panel (mode None).
            if (ActionMode == ViewKeyFrameListAction.None)
                return;

            switch (e.Key)
            {
                case Key.Delete:
                    // Delete removes the keyframe at CurrentSnappedTime only while one is
                    // highlighted; the key is marked handled either way.
                    if (CurrentHighlightIndex >= 0)
                    {
                        KeyFrameList.OnActionEvent(ViewKeyFrameListAction.DeleteKey, CurrentSnappedTime, new MTime(0), 0, EditActionType.doIt);
                    }

                    // Flag the event as being handled so that any event handlers
                    // higher up the tree (e.g. a window that creates key frames based
                    // on key strokes, which would think that a Del creates a new 
                    // keyframe) will know to ignore the event.
                    e.Handled = true;
                    break;

                // Q inserts a keyframe at the pointer, subject to the feature check in
                // ExecuteAddKeyFrame; the key is marked handled even when nothing is added.
                case Key.Q:
                    ExecuteAddKeyFrame();
                    e.Handled = true;
                    break;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Releasing Shift or Ctrl can change the mode picked for the current pointer position,
            // so it is re-evaluated.
            UpdateActionMode();
        }

        private ViewKeyFrameListAction ActionMode
        {
            get
            {
                return _actionMode;
            }
            set
            {
                // Cursor update and redraw happen only on a real change, so repeated assignments
                // during mouse moves cost nothing.
                if (_actionMode != value)
                {
                    _actionMode = value;
                    UpdateCursor();
                    InvalidateVisual();
                }
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (!AllowEditing)
                return;
            
            // Requests keyboard focus so the key handlers can get Delete and Q; the Highlight mode
            // then lets UpdateActionMode run.
            Focus();
            ActionMode = ViewKeyFrameListAction.Highlight;
        }

        private ViewKeyFrame GetKeyFrameFromMousePosition(Point mousePos)
        {
            // The hit test uses the pointer time without frame alignment.
            MTime time = new MTime(GetTimeFromX(mousePos.X));
            CurrentSnappedTimeSpan = new MTime(DiamondRadius * VisibleTimeSpan / ActualWidth);
            // Y grows downward, so the value at y - r minus the value at y + r is positive: with
            // height 70 and r 5 this is 10/60 ≈ 0.167.
            double valueSpan = GetValueFromY(mousePos.Y - DiamondRadius) - GetValueFromY(mousePos.Y + DiamondRadius);
            ViewKeyFrame keyFrame = null;
            if (KeyFrameList != null)
            {
                keyFrame = KeyFrameList.GetKeyFrameFromTimeAndValue(time, CurrentSnappedTimeSpan, GetValueFromY(mousePos.Y), valueSpan);
            }

            return keyFrame;
        }

        private bool IsCtrlPressed
        {
            get
            {
                // Exact comparison: Ctrl held together with any other modifier counts as not
                // pressed; the same holds for Shift below.
                return (Keyboard.Modifiers == ModifierKeys.Control);
            }
        }

        private bool IsShiftPressed
        {
            get
            {
                return (Keyboard.Modifiers == ModifierKeys.Shift);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Clears the drag flag; mouse capture is not touched here.
            _isMouseDragging = false;

            if (!AllowEditing)
                return;

            // The tooltip is disabled on every leave while editing is allowed, before the
            // context-menu check.
            IsToolTipActive = false;

            Point mousePos = e.GetPosition(this);
            HitTestResult result = VisualTreeHelper.HitTest(this, mousePos);
            // When the pointer still hits this panel exactly where the context menu opened, the
            // highlight and mode are kept, so menu commands such as DeleteKeyframe still find the
            // highlighted keyframe.
            if (result != null && result.VisualHit == this && _contextMenuMousePos == mousePos)
                return;

            // A real leave drops the highlight and sets mode None, which switches rendering to the
            // passive pen and small markers.
            CurrentHighlightIndex = -1;
            ActionMode = ViewKeyFrameListAction.None;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_isMouseDragging)
            {
                Point pos = e.GetPosition(this);
                MTime mouseCurrentTime = new MTime(GetTimeFromX(pos.X));// push in context not necessary
                mouseCurrentTime.Align(VideoFormat.FrameLength);
                double mouseCurrentValue = GetValueFromY(pos.Y);

                // Wait modes turn into real actions here once the drag shows intent; until then
                // the move is swallowed and no simulate event is sent.
                switch (ActionMode)
                {
                    case ViewKeyFrameListAction.LevelWaitForMove:
                        // Ctrl turns a level drag into a ramp at any point in the drag, even
                        // before the value changes.
                        if (IsCtrlPressed) // anytime
                        {
                            ActionMode = ViewKeyFrameListAction.Ramp;
                        }
                        else if (!DoubleUtil.AreClose(mouseCurrentValue, _mouseStartValue))
                        {
                            ActionMode = ViewKeyFrameListAction.Level;
                        }
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                        break;
                    case ViewKeyFrameListAction.RampWaitForMove:
                    case ViewKeyFrameListAction.VerticalSlipWaitForMove:
                        // Both times are frame-aligned, so the slip starts only once the drag
                        // crosses into another frame.
                        if (Math.Abs(mouseCurrentTime - _mouseStartTime) == 0)
                        {
                            e.Handled = true;
                            return;
                        }

                        ActionMode = ViewKeyFrameListAction.Slip;
                        break;
                    case ViewKeyFrameListAction.Move:
                        // Move drags update the shown value from the pointer; the keyframe itself
                        // changes through the simulate event below.
                        if (VisibleKeyFrameLevel)
                        {
                            KeyFrameValue = mouseCurrentValue;
                            IsToolTipActive = true;
                            if (ToolTipInternal != null)
                            {
                                ToolTipInternal.IsOpen = true;
                            }
                        }
                        break;
                }

                // Every drag move sends a simulateIt preview with the delta from the start;
                // OnMouseUp commits with doIt.
                KeyFrameList.OnActionEvent(ActionMode, _mouseStartTime, mouseCurrentTime - _mouseStartTime, mouseCurrentValue, EditActionType.simulateIt);
                e.Handled = true;
            }
            else
            {
                // Hovering without a drag keeps the mode, cursor and highlight in step with the
                // pointer.
                UpdateActionMode();
            }
        }

        private double ActiveAreaRadius
        {
            get
            {
                // One seventh of the height: 70 pixels give 10; used as the width of the
                // transparent pen that widens the line's hit area.
                return ActualHeight / 7.0;
            }
        }
        
        /// <summary>
        /// Example: height 70 → 10 / 2 = 5; height 35 → 2.5, raised to 3; height 140 → 10, capped
        /// at 5. The same radius insets the value range in GetYFromValue.
        /// </summary>
        private double DiamondRadius
        {
            get
            {
                // Half the active area radius, clipped between 3.0 and 5.0.
                return Math.Min(5.0, Math.Max(3.0, ActiveAreaRadius / 2.0));
            }
        }
        /// <summary>
        /// Fixed radius of the small markers drawn while the mode is None.
        /// </summary>
        private double DiamondPassiveRadius
        {
            get
            {
                return 2.0;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // In AddKey mode a transparent rectangle covers the panel, so every point of it takes
            // part in hit testing, not only the line.
            if (_actionMode == ViewKeyFrameListAction.AddKey)
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            }

            if (KeyFrameList == null)
                return;

            // An empty list is drawn as a flat line at the list's ResetValue across the full
            // width.
            if (KeyFrameList.Count == 0)
            {
                double level = KeyFrameList.ResetValue;

                Point startPoint = new Point(0, GetYFromValue(level));
                Point endPoint = new Point(ActualWidth, GetYFromValue(level));

                // The guideline set snaps the line ends to device pixels to keep the 1-pixel line
                // sharp.
                var guideLineSet = new GuidelineSet(new[] { startPoint.X, endPoint.X }, new[] { startPoint.Y, endPoint.Y });

                dc.PushGuidelineSet(guideLineSet);
                // draw the rubberband larger than it really is (ActiveAreaRadius wide) and transparent 
                // to allow mouse moves near the rubberband to be registered (ActiveAreaRadius high)
                dc.DrawLine(new Pen(Brushes.Transparent, ActiveAreaRadius), startPoint, endPoint);
                // The highlight pen is used in every mode except None, that is while the pointer
                // is over the panel.
                dc.DrawLine(ActionMode == ViewKeyFrameListAction.None ? RubberbandPen : RubberbandHighlightPen, startPoint, endPoint);
                dc.Pop();
                return;
            }

            // The first segment starts at x 0 at the first keyframe's value, so the line is flat
            // up to the first keyframe.
            Point p1 = new Point(0, GetYFromValue(KeyFrameList[0].Value));
            foreach (ViewKeyFrame keyFrame in KeyFrameList)
            {
                Point p2 = new Point(GetXFromTime(keyFrame.Time), GetYFromValue(keyFrame.Value));

                var guideLineSet = new GuidelineSet(new[] { p1.X, p2.X }, new[] { p1.Y, p2.Y });

                dc.PushGuidelineSet(guideLineSet);
                dc.DrawLine(new Pen(new SolidColorBrush(Colors.Transparent), ActiveAreaRadius), p1, p2);
                dc.DrawLine(ActionMode == ViewKeyFrameListAction.None ? RubberbandPen : RubberbandHighlightPen, p1, p2);
                dc.Pop();

                // Each segment starts where the previous one ended, chaining keyframes in list
                // order.
                p1 = p2;
            }

            // When the last keyframe lies before the time at the right edge, the line continues
            // flat at its value to the edge.
            if (KeyFrameList[KeyFrameList.Count - 1].Time < GetTimeFromX(ActualWidth))
            {
                Point p2 = new Point(ActualWidth, GetYFromValue(KeyFrameList[KeyFrameList.Count - 1].Value));

                var guideLineSet = new GuidelineSet(new[] { p1.X, p2.X }, new[] { p1.Y, p2.Y });

                dc.PushGuidelineSet(guideLineSet);
                dc.DrawLine(new Pen(new SolidColorBrush(Colors.Transparent), ActiveAreaRadius), p1, p2);
                dc.DrawLine(ActionMode == ViewKeyFrameListAction.None ? RubberbandPen : RubberbandHighlightPen, p1, p2);
                dc.Pop();
            }

            foreach (ViewKeyFrame keyFrame in KeyFrameList)
            {
                Point diamondPos = new Point(GetXFromTime(keyFrame.Time), GetYFromValue(keyFrame.Value));

                var guideLineSet = new GuidelineSet(new[] { diamondPos.X }, new[] { diamondPos.Y });

                dc.PushGuidelineSet(guideLineSet);

                // With mode None all markers are small filled squares without a stroke; otherwise
                // they are full-size with a stroke.
                if (ActionMode == ViewKeyFrameListAction.None)
                {
                    dc.DrawRoundedRectangle(DiamontFillBrush, null,
                                            new Rect(diamondPos.X - DiamondPassiveRadius, diamondPos.Y - DiamondPassiveRadius, DiamondPassiveRadius * 2.0, DiamondPassiveRadius * 2.0),
                                            1, 1);
                }
                else
                {
                    // The highlighted keyframe is skipped here and drawn last below, so it is
                    // never covered by a neighbour.
                    if (CurrentHighlightIndex != KeyFrameList.IndexOf(keyFrame))//not the highlighted keyframe
                        dc.DrawRoundedRectangle(DiamontFillBrush, new Pen(DiamontStrokeBrush, 1),
                                                new Rect(diamondPos.X - DiamondRadius, diamondPos.Y - DiamondRadius, DiamondRadius * 2.0, DiamondRadius * 2.0),
                                                1, 1);
                }
                dc.Pop();
            }

            // The bounds check covers -1 and an index left over after the list shrank.
            if (CurrentHighlightIndex >= 0 && CurrentHighlightIndex < KeyFrameList.Count)
            {
                ViewKeyFrame keyFrame = KeyFrameList[CurrentHighlightIndex];
                Point highlightPos = new Point(GetXFromTime(keyFrame.Time), GetYFromValue(keyFrame.Value));

                var guideLineSet = new GuidelineSet(new[] { highlightPos.X }, new[] { highlightPos.Y });

                dc.PushGuidelineSet(guideLineSet);
                dc.DrawRoundedRectangle(DiamontHighlightBrush, new Pen(DiamontStrokeBrush, 1),
                                        new Rect(highlightPos.X - DiamondRadius, highlightPos.Y - DiamondRadius, DiamondRadius * 2.0, DiamondRadius * 2.0),
                                        1, 1);
                dc.Pop();
            }
        }

        private void ExecuteAddKeyFrame()
        {
            // With a feature service in the DataContext, the Feature0094 change notification is
            // raised and the insertion stops when that feature is disabled; without a service it
            // always proceeds.
            if(FeatureService != null)    
            {
                FeatureService.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.Feature0094.ToString());
                if(!FeatureService.IsFeatureEnabled[PixieFeatureenum.Feature0094.ToString()])
                {
                    return;
                }
            }

            // Refreshes the mode so a pointer outside the panel (mode None) blocks the insertion
            // below.
            UpdateActionMode();

            if (ActionMode != ViewKeyFrameListAction.None && KeyFrameList != null)
            {
                Point mousePos = Mouse.GetPosition(this);
                MTime time = new MTime(GetTimeFromX(mousePos.X));// push in context not necessary
                time.Align(VideoFormat.FrameLength);
                double val = GetValueFromY(mousePos.Y);
                // Inserts at the frame-aligned pointer time and the pointer value, with a zero
                // time delta.
                KeyFrameList.OnActionEvent(ViewKeyFrameListAction.AddKey, time, 0, val, EditActionType.doIt);
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // Stored for the menu commands and for the check in OnMouseLeave that keeps the
            // highlight while the menu is shown.
            _contextMenuMousePos = Mouse.GetPosition(this);
            // A new model per opening, built around this panel as the command implementation.
            ContextMenuView.Model = new KeyframeContextMenuModel(this);
        }

        /// <summary>
        /// With testOnly set, the method reports whether the command is available and changes
        /// nothing; the same pattern holds for the two delete methods.
        /// </summary>
        public bool AddKeyframe(bool testOnly)
        {
            if (testOnly)
                return KeyFrameList != null;

            // Inserts at the position where the menu was opened, not at the current pointer.
            KeyFrameList.OnActionEvent(ViewKeyFrameListAction.AddKey, new MTime(GetTimeFromX(_contextMenuMousePos.X)), 0,
                GetValueFromY(_contextMenuMousePos.Y), EditActionType.doIt);
            return true;
        }

        public bool DeleteKeyframe(bool testOnly)
        {
            if (testOnly)
                return CurrentHighlightIndex >= 0;

            // CurrentSnappedTime holds the highlighted keyframe's time, set when the highlight was
            // made.
            KeyFrameList.OnActionEvent(ViewKeyFrameListAction.DeleteKey, CurrentSnappedTime, 0, 0, EditActionType.doIt);
            return true;
        }

        public bool DeleteAllKeyframes(bool testOnly)
        {
            if (testOnly)
                return KeyFrameList != null;

            // Clears the list with zero times and value; availability depends only on a list being
            // set.
            KeyFrameList.OnActionEvent(ViewKeyFrameListAction.DeleteAllKeys, new MTime(0), new MTime(0), 0, EditActionType.doIt);
            return true;
        }

        private MTime _currentSnappedTime;
        private MTime _currentSnappedTimeSpan;
        private int _currentHighlightIndex;
        private double _keyFrameValue;
        /// <summary>
        /// Starts at None so the panel draws passive markers and ignores keys until the pointer
        /// enters.
        /// </summary>
        private ViewKeyFrameListAction _actionMode = ViewKeyFrameListAction.None;

        private ToolTip _intToolTip;
        /// <summary>
        /// Caches the first ToolTip object assigned to the panel and copies the service placement
        /// settings onto it; a ToolTip assigned later is not picked up.
        /// </summary>
        private ToolTip ToolTipInternal
        {
            get
            {
                ToolTip tip = this.ToolTip as ToolTip;
                if (_intToolTip == null && tip != null)
                {
                    _intToolTip = tip;
                    _intToolTip.PlacementTarget = ToolTipService.GetPlacementTarget(this);
                    _intToolTip.Placement = ToolTipService.GetPlacement(this);
                }

                return _intToolTip;
            }
        }

        /// <summary>
        /// Closes the open tooltip, if any, and disables the tooltip service through
        /// IsToolTipActive.
        /// </summary>
        private void CloseInternalToolTip()
        {
            if (ToolTipInternal != null)
            {
                ToolTipInternal.IsOpen = false;
            }
            IsToolTipActive = false;
        }

        /// <summary>
        /// A DataContext that is not an IFeatureService yields null, which the callers treat as "no
        /// feature gating".
        /// </summary>
        private IFeatureService FeatureService
        {
            get
            {
                //try to get a features service from data context
                IFeatureService feature = null;
                if (DataContext != null)
                {
                    feature = DataContext as IFeatureService;
                }
                return feature;
            }
        }

        /// <summary>
        /// Pointer position captured in OnContextMenuOpening.
        /// </summary>
        private Point _contextMenuMousePos;
        /// <summary>
        /// True between a left press that passed the checks in OnMouseDown and the release or
        /// leave; OnMouseMove reads it to choose between dragging and hovering.
        /// </summary>
        private bool _isMouseDragging;
        /// <summary>
        /// Value under the pointer at the press; a level drag becomes Level only after the value
        /// moves away from it.
        /// </summary>
        private double _mouseStartValue;
    }
}
