using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.TaltaNia;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class TimeControlBase : UserControl
    {
        #region Constructor

        public TimeControlBase()
        {
        }

        #endregion
    }

    public partial class TimeControl
    {
        #region Fields

        /// <summary>
        /// Separates a single click from a double click within the timer interval.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer _clickTimer;
        /// <summary>
        /// Set while the IsInEditMode setter writes the property itself, so the property callback
        /// does not re-enter the setter.
        /// </summary>
        private bool _internalchange = false;
        private bool _ignoreFocus;
        /// <summary>
        /// Makes the IsInEditMode setter run even when the value has not changed. It is set by the
        /// property callback.
        /// </summary>
        private bool _bforceupdate = false;
        private bool _click = false;
        /// <summary>
        /// True gives FullEditMode, which keeps the current text. False gives FreeEditMode, which
        /// starts from empty text.
        /// </summary>
        private bool _bCellEditMode = true;
        private ValueConverterSecondsToTime s_t_conv = new ValueConverterSecondsToTime();
        private string oldText;
        private bool _showFrames;
        private bool _ignoreLostFocusAcceptEvent;
        private bool _changingControlType;

        #endregion

        #region Constructor

        public TimeControl()
        {
            InitializeComponent();
            Focusable = true;
            FocusVisualStyle = null;
            // Fills Text, and through it FormattedText, from the default Time of 0 seconds.
            UpdateTime();
            // A second click within 200 ms of the first opens free edit mode instead of cell edit
            // mode.
            _clickTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _clickTimer.IsEnabled = false;
            _clickTimer.Tick += new EventHandler(ClickTimerTick);
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Text Dependency Property
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TimeControl),
                new FrameworkPropertyMetadata("0",
                    new PropertyChangedCallback((d, e) => ((TimeControl)d).TextPropertyChangedCallback(e))));

        /// <summary>
        /// Gets or sets the Text property.  This dependency property 
        /// indicates the Text to be shown.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Text property.
        /// </summary>
        private void TextPropertyChangedCallback(
            DependencyPropertyChangedEventArgs e)
        {
            // Only Text changes refresh FormattedText, so a new TextFormat shows after the next
            // Text change.
            FormattedText = String.Format(TextFormat,Text);
        }


        /// <summary>
        /// Time Dependency Property
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(MTime), typeof(TimeControl),
                new FrameworkPropertyMetadata(new MTime(0.0),
                    new PropertyChangedCallback((d, e) => ((TimeControl)d).TimePropertyChanged(e))));

        /// <summary>
        /// Gets or sets the Time property.  This dependency property 
        /// indicates the Time to be shown.
        /// </summary>
        public MTime Time
        {
            get { return (MTime)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Time property.
        /// </summary>
        private void TimePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTime();
        }

        /// <summary>
        /// MinTime Dependency Property
        /// </summary>
        public static readonly DependencyProperty MinTimeProperty =
            DependencyProperty.Register("MinTime", typeof(MTime), typeof(TimeControl),
                new FrameworkPropertyMetadata(MTime.MInfinity,
                    new PropertyChangedCallback(TimeRangePropertyChanged)));

        /// <summary>
        /// Gets or sets the MinTime property. 
        /// </summary>
        public MTime MinTime
        {
            get { return (MTime)GetValue(MinTimeProperty); }
            set { SetValue(MinTimeProperty, value); }
        }

        /// <summary>
        /// MaxTime Dependency Property
        /// </summary>
        public static readonly DependencyProperty MaxTimeProperty =
            DependencyProperty.Register("MaxTime", typeof(MTime), typeof(TimeControl),
                new FrameworkPropertyMetadata(MTime.PInfinity,
                    new PropertyChangedCallback(TimeRangePropertyChanged)));

        /// <summary>
        /// Gets or sets the MaxTime property. 
        /// </summary>
        public MTime MaxTime
        {
            get { return (MTime)GetValue(MaxTimeProperty); }
            set { SetValue(MaxTimeProperty, value); }
        }

        /// <summary>
        /// Handles changes to the TimeRange properties.
        /// </summary>
        private static void TimeRangePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets whether Frames should be shown or not.
        /// </summary>
        public bool ShowFrames
        {
            // This is a plain CLR property, so it cannot be a binding target. Setting it
            // redisplays the current Time.
            get { return _showFrames; }
            set 
            {
                _showFrames = value;
                UpdateTime();
            }
        }

        /// <summary>
        /// Gets or sets whether we should ignore LostFocusAccept Events if the lost Focus is goind to be handled.
        /// </summary>
        public bool IgnoreLostFocusAcceptEvent
        {
            get { return _ignoreLostFocusAcceptEvent; }
            set { _ignoreLostFocusAcceptEvent = value; }
        }

        /// <summary>
        /// FrameRate Dependency Property
        /// </summary>
        public static readonly DependencyProperty FrameRateProperty =
            DependencyProperty.Register("FrameRate", typeof(double), typeof(TimeControl),
                new FrameworkPropertyMetadata(0.0,
                    new PropertyChangedCallback((d, e) => ((TimeControl)d).FrameRatePropertyChanged(e))));

        /// <summary>
        /// Gets or sets the FrameRate property.  This dependency property 
        /// indicates the FrameRate to be shown.
        /// </summary>
        public double FrameRate
        {
            get { return (double)GetValue(FrameRateProperty); }
            set { SetValue(FrameRateProperty, value); }
        }

        /// <summary>
        /// Handles changes to the FrameRate property.
        /// </summary>
        private void FrameRatePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTime();
        }

        /// <summary>
        /// SeekCommand Dependency Property
        /// </summary>
        public static readonly DependencyProperty SeekCommandProperty =
            DependencyProperty.Register("SeekCommand", typeof(ICommand), typeof(TimeControl),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the SeekCommand property.  This dependency property 
        /// indicates the SeekCommand to be called if the time changes in field mode.
        /// </summary>
        public ICommand SeekCommand
        {
            get { return (ICommand)GetValue(SeekCommandProperty); }
            set { SetValue(SeekCommandProperty, value); }
        }

        #endregion

        #region Routed Events

        // We can define a CLR event in the usual manner, and specify Bubble as
        // the routing strategy.
        public event RoutedEventHandler TimeAccepted
        {
            add { AddHandler(TimeAcceptedEvent, value); }
            remove { RemoveHandler(TimeAcceptedEvent, value); }
        }
        // Register a custom routed event using the Bubble routing strategy.
        public static readonly RoutedEvent TimeAcceptedEvent = EventManager.RegisterRoutedEvent(
            "TimeAccepted", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TimeControl));

        // We can define a CLR event in the usual manner, and specify Bubble as
        // the routing strategy.
        public event RoutedEventHandler TimeRejected
        {
            add { AddHandler(TimeRejectedEvent, value); }
            remove { RemoveHandler(TimeRejectedEvent, value); }
        }
        // Register a custom routed event using the Bubble routing strategy.
        public static readonly RoutedEvent TimeRejectedEvent = EventManager.RegisterRoutedEvent(
            "TimeRejected", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TimeControl));

        // We can define a CLR event in the usual manner, and specify Bubble as
        // the routing strategy.
        public event RoutedEventHandler TimeChanged
        {
            add { AddHandler(TimeChangedEvent, value); }
            remove { RemoveHandler(TimeChangedEvent, value); }
        }
        // Register a custom routed event using the Bubble routing strategy.
        public static readonly RoutedEvent TimeChangedEvent = EventManager.RegisterRoutedEvent(
            "TimeChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TimeControl));
        #endregion

        #region Code for Time Updates

        /// <summary>
        /// Convert time seconds to formatted string.
        /// </summary>
        public void UpdateTime()
        {
            double time = 0;
            
            // A null, unassigned or infinite Time is shown as 0.
            if (Time != null && Time.IsAssigned && !Time.IsInfinity)
            {
                time = Time.Seconds;
            }

            object converterParameter = null;
            // The frame rate is passed as the converter parameter only when frames are shown.
            if (ShowFrames)
                converterParameter = FrameRate;
            // While editing, the new value only replaces oldText. That way Escape or an empty
            // entry restores the latest time rather than the one shown when editing began.
            object res = s_t_conv.Convert(time, typeof(string), converterParameter, null);

            // don't overwrite text when in edit mode
            if (IsInEditMode)
                oldText = (string)res;
            else
                SetTextImpl((string)res);
        }

        /// <summary>
        /// Only use this function directly, and not in the convert function directly!
        /// </summary>
        private void SetTextImpl(string res)
        {
            Text = res;
        }

        /// <summary>
        /// Convert formatted string to time, enforce ranges and set Time.
        /// </summary>
        private void UpdateText()
        {
            object converterParameter = null;
            if (ShowFrames)
                converterParameter = FrameRate;

            double temptime = (double)s_t_conv.ConvertBack(Text, typeof(double), converterParameter, null);

            if (double.IsNaN(temptime) || double.IsInfinity(temptime))
                temptime = 0;

            // to display correctly again in case of out of bounds values entered
            string res = s_t_conv.Convert(temptime, typeof(string), converterParameter, null) as string;
            SetTextImpl(res);

            RaiseEvent(new RoutedEventArgs(TimeChangedEvent, this));
        }

        #endregion

        #region Code for Edit Mode

        /// <summary>
        /// IsEditable Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(TimeControl),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether the control is editable
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Interpretes Integer time format as time.
        /// Always assumes time is in positive Seconds format.
        /// </summary>
        /// <param name="iInput">Integer time value</param>
        /// <returns>Time in seconds</returns>
        private double IntepretIntInput(int iInput)
        {
            // Reads the typed digits from the right. With frames, the last two digits are frames
            // and then come pairs of seconds, minutes and hours. Example at 25 fps: 1021510 gives
            // 10 frames (0.4 s), 15 s, 2 min and 1 h, so 3735.4 s. Without frames, the last three
            // digits are milliseconds: 12345 gives 12.345 s. Pairs are not limited to 59, and
            // digits above the hour pair are dropped.
            double dInput = 0;
            double sgn = 1;

            // For int.MinValue the negation overflows and the value stays negative, so the result
            // is 0.
            if (iInput < 0)
            {
                sgn = -1;
                iInput *= -1;
            }

            if (iInput > 0)
            {
                int lastNumein = iInput;
                if (ShowFrames)
                {
                    iInput /= 100;
                    int frames = lastNumein - iInput * 100;

                    // With a frame rate of 0, the frame digits are dropped.
                    if (FrameRate > 0)
                        dInput += frames / FrameRate;
                }
                else
                {
                    iInput /= 1000;
                    int secMl = lastNumein - iInput * 1000;
                    dInput += secMl / 1000.0;
                }

                lastNumein = iInput;
                if (iInput > 0)
                {
                    // In seconds-only mode, everything above the fraction counts as seconds.
                    // Anything over 59 is replaced, fraction included, by the last frame of second
                    // 59. At 25 fps that is 59 + 24/25 = 59.96, or 59.999 without a frame rate.
                    if (ShowSecondsAndLess)
                    {
                        dInput += iInput;
                        if (dInput > 59)
                            if(FrameRate >0)
                                dInput = 59 + (FrameRate - 1) * (1 / FrameRate);
                            else
                                dInput = 59.999;
                    }
                    else
                    {
                        iInput /= 100;
                        int seconds = lastNumein - iInput * 100;
                        dInput += seconds;

                        lastNumein = iInput;
                        if (iInput > 0)
                        {
                            iInput /= 100;
                            int minutes = lastNumein - iInput * 100;
                            dInput += minutes * 60;

                            lastNumein = iInput;
                            if (iInput > 0)
                            {
                                iInput /= 100;
                                int hours = lastNumein - iInput * 100;
                                dInput += hours * 60 * 60;
                            }
                        }
                    }
                }

            }

            return sgn * dInput;
        }

        /// <summary>
        /// CurrentControlType Dependency Property
        /// </summary>
        public static readonly DependencyProperty CurrentControlTypeProperty =
            DependencyProperty.Register("CurrentControlType", typeof(CurrentControlType), typeof(TimeControl),
                new FrameworkPropertyMetadata(CurrentControlType.ViewMode));

        /// <summary>
        /// Gets or sets  the control type property. Best way what control is shown.
        /// </summary>
        public CurrentControlType CurrentControlType
        {
            get { return (CurrentControlType)GetValue(CurrentControlTypeProperty); }
            set
            {
                // The flag stays set for the duration of SetValue, so reject events raised while
                // the template swaps are ignored by TimeEditControlTimeRejected.
                _changingControlType = true;
                SetValue(CurrentControlTypeProperty, value);
                _changingControlType = false;
            }
        }

        /// <summary>
        /// IsInEditMode Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(TimeControl),
                new FrameworkPropertyMetadata(false,
                    new PropertyChangedCallback((d, e) => ((TimeControl)d).EditModePropertyChangedCallback(e))));

        /// <summary>
        /// Handles changes to the IsInEditMode property.
        /// </summary>
        private void EditModePropertyChangedCallback(
            DependencyPropertyChangedEventArgs e)
        {
            // An outside set, such as from a binding, has already stored the new value, so the
            // setter would see no change. The force flag makes it run the enter or leave steps
            // anyway.
            if (_internalchange)
                return;
            _bforceupdate = true;
            IsInEditMode = IsInEditMode;
        }

        /// <summary>
        /// ShowSecondsAndLess Dependency Property
        /// </summary>
        public static readonly DependencyProperty ShowSecondsAndLessProperty =
            DependencyProperty.Register("ShowSecondsAndLess", typeof(bool), typeof(TimeControl),
                new FrameworkPropertyMetadata(false,
                    new PropertyChangedCallback((d, e) => ((TimeControl)d).ShowSecondsAndLessPropertyChangedCallback(e))));

        /// <summary>
        /// Gets or sets if seconds and less should be shown.
        /// </summary>
        public bool ShowSecondsAndLess
        {
            get { return (bool)GetValue(ShowSecondsAndLessProperty); }
            set { SetValue(ShowSecondsAndLessProperty, value); }
        }

        /// <summary>
        /// Handles changes to the ShowSecondsAndLess property.
        /// </summary>
        private void ShowSecondsAndLessPropertyChangedCallback(
            DependencyPropertyChangedEventArgs e)
        {
            s_t_conv.OnlySecondsAndLess = ShowSecondsAndLess;
        }


        /// <summary>
        /// EditModeClickItem Dependency Property
        /// </summary>
        public static readonly DependencyProperty EditModeClickItemProperty =
            DependencyProperty.Register("EditModeClickItem", typeof(int), typeof(TimeControl),
                new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Sets the edit mode item that was selected as initial.
        /// </summary>
        public int EditModeClickItem
        {
            get { return (int)GetValue(EditModeClickItemProperty); }
            set { SetValue(EditModeClickItemProperty, value); }
        }

        /// <summary>
        /// Gets and sets whether the Control is currently in edit mode
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                // Always reads false while IsEditable is false, whatever the stored value.
                return IsEditable && (bool)GetValue(IsInEditModeProperty);
            }
            set
            {
                if(_internalchange)
                    return;

                if (IsEditable && (value != IsInEditMode || _bforceupdate))
                {
                    _bforceupdate = false;
                    if (value)
                    {
                        _ignoreFocus = false;
                        // Kept so that Escape, or an empty or "-" entry, can restore it.
                        oldText = Text;

                        if(_bCellEditMode)
                            CurrentControlType = CurrentControlType.FullEditMode;
                        else
                        {
                            // Free edit mode clears the text, so typing starts from nothing.
                            SetTextImpl("");
                            CurrentControlType = CurrentControlType.FreeEditMode;
                        }
                    }
                    else
                    {
                        // Set before focus moves, so the LostKeyboardFocus raised when the text
                        // box goes away does not commit a second time.
                        _ignoreFocus = true;

                        try
                        {
                            // An empty entry or a lone minus sign restores the previous text and
                            // leaves Time unchanged.
                            if (String.IsNullOrEmpty(Text) || Text == "-")
                                SetTextImpl(oldText);
                            else
                            {
                                double dInput=0;
                                int iInput;
                                // A plain integer goes through the digit interpretation. Any other
                                // text goes through the converter.
                                if (int.TryParse(Text, out iInput))
                                {
                                    dInput = IntepretIntInput(iInput);
                                }
                                else
                                {

                                    object converterParameter = null;
                                    if (ShowFrames)
                                        converterParameter = FrameRate;

                                    dInput = (double)s_t_conv.ConvertBack(Text, typeof(double), converterParameter, null);
                                }

                                MTime newTime = new MTime(dInput);

                                // first align to next frame
                                if (!double.IsNaN(FrameRate) && (FrameRate > 0))
                                {
                                    // When Align returns a time below the input, one frame is
                                    // added. Example at 25 fps: 1.01 s aligned to 1.00 s becomes
                                    // 1.04 s.
                                    MTime alignedTime = new MTime(dInput).Align(1.0 / FrameRate);
                                    newTime = alignedTime < newTime ? alignedTime + new MTime(1.0 / FrameRate) : alignedTime;
                                }

                                // then restrain to limits
                                if (newTime > MaxTime)
                                    newTime = MaxTime;
                                // The minimum is applied last, so MinTime wins if it exceeds
                                // MaxTime. Clamping runs after alignment, so a limit value is kept
                                // even when it is off a frame boundary.
                                if (newTime < MinTime)
                                    newTime = MinTime;

                                // to display current aligned edit mod time correctly
								object displayParam = null;
								if (ShowFrames)
									displayParam = FrameRate;
								// The text is rewritten with the aligned and clamped time, so the
								// view shows what was actually applied.
								object res = s_t_conv.Convert(newTime.Seconds, typeof(string), displayParam, null);
								SetTextImpl((string)res);

                                if (newTime != Time)
                                {
                                    // With a SeekCommand, Time is not set here. The command gets
                                    // the seconds as a string formatted with the current culture.
                                    if (SeekCommand != null)
                                        SeekCommand.Execute(newTime.Seconds.ToString());
                                    else
                                        Time = newTime;
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Any exception from parsing, seeking or setting Time is swallowed. The
                        // control still returns to view mode.
                        CurrentControlType = CurrentControlType.ViewMode;
                    }
                    // The flag covers both the property write and the focus move, so neither one
                    // re-enters the setter.
                    _internalchange = true;
                    SetValue(IsInEditModeProperty, value);
                    if (!value)
                        MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    _internalchange = false;
                }
            }
        }

        /// <summary>
        /// TextFormat Dependency Property
        /// </summary>
        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(TimeControl),
                new FrameworkPropertyMetadata("{0}", null,
                    new CoerceValueCallback((d, o) => ((TimeControl)d).TextFormatCoerceValue(o))));

        /// <summary>
        /// Gets or sets the TextFormat property.
        /// </summary>
        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set { SetValue(TextFormatProperty, value); }
        }
        private object TextFormatCoerceValue(object baseValue)
        {
            string value = baseValue as string;
            // A null or empty format is coerced to "{0}", so String.Format always has a format.
            if (string.IsNullOrEmpty(value))
                value = "{0}";
            return value;
        }

        /// <summary>
        /// FormattedText Dependency Property
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.Register("FormattedText", typeof(string), typeof(TimeControl),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets the FormattedText property.
        /// </summary>
        public string FormattedText
        {
            get { return (string)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }



        #endregion

        #region TextBox Event Handlers

        /// <summary>
        /// Handles the Load routed event of the text box, showing and selecting its
        /// contents when the text box is first displayed in edit mode.
        /// </summary>
        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Focus and select-all let the first keystroke replace the whole value.
            textBox.Focus();
            textBox.SelectAll();
        }

        /// <summary>
        /// Handles the LostFocus routed event of the text box.
        /// </summary>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the KeyboardFocusChangedEvent routed event of the text box, updating the Time 
        /// property and switching the edit mode to false if the LostKeyboardFocus is going to be handled.
        /// </summary>
        private void TextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving to the control itself does not commit. Any other target ends editing
            // and raises TimeAccepted.
            if (!_ignoreFocus && (e.NewFocus != this))
            {
                IsInEditMode = false;
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(TimeAcceptedEvent));
            }
        }

        /// <summary>
        /// Handles the PreviewTextInput routed event of the text box, 
        /// ensuring that only numerical or group separator text is entered.
        /// </summary>
        private void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int res;
            // Accepts "-" only as the first character in an empty box. Otherwise it accepts only
            // text that int.TryParse accepts.
            if ((e.Text == "-" && String.IsNullOrEmpty((sender as TextBox).Text))
                || int.TryParse(e.Text, out res))
            {
                e.Handled = false;
                base.OnPreviewTextInput(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the KeyDown routed event of the text box, updating the Time 
        /// property and switching to/from edit mode if the user presses Return/Esc.
        /// </summary>
        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(TimeAcceptedEvent));
            }
            else if (e.Key == Key.Escape)
            {
                // The commit path then parses the restored text. Time changes only if that text,
                // after alignment and limits, differs from Time.
                Text = oldText; // Text/Time unchanged
                IsInEditMode = false;
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(TimeRejectedEvent));
            }
        }

        private void TimeEditControlTimeAccepted(object sender, EventArgs e)
        {
            IsInEditMode = false;
            RaiseEvent(new RoutedEventArgs(TimeAcceptedEvent));
        }

        private void TimeEditControlTimeRejected(object sender, EventArgs e)
        {
            if (_changingControlType)
                return;

            Text = oldText; // Text/Time unchanged
            IsInEditMode = false;
            RaiseEvent(new RoutedEventArgs(TimeRejectedEvent));
        }

        #endregion

        #region TextBlock Events

        private void ViewModeTextBlockMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEditable)
                return;

            int x = 0;
            FrameworkElement text = sender as FrameworkElement;

            if (text != null && text.ActualWidth > 0d)
            {
                double ClickLocation = e.GetPosition(text).X;
                // The width is split into four equal parts numbered 0 to 3. A click at the right
                // edge would give 4, so it is capped at 3.
                x = Convert.ToInt32(Math.Floor(ClickLocation / (text.ActualWidth/4)));
                x = Math.Min(x,3);
            }

            // frames and mill seconds are not selectable in Sec/Frame-Mode
            if (ShowSecondsAndLess && x < 2)
                x = 2;

            EditModeClickItem = x;

            // The first click starts the timer. A second click before it ticks marks a double
            // click.
            if (!_clickTimer.IsEnabled)
            {
                _click = false;
                _clickTimer.Start();
            }
            else
            {
                _click = true;
            }

            e.Handled = true;
        }

        private void ClickTimerTick(object sender, EventArgs e)
        {
            _clickTimer.Stop();
            // A single click opens cell edit mode, and a double click opens free edit mode.
            _bCellEditMode = !_click;
            IsInEditMode = true;
        }
        #endregion
    }
}
