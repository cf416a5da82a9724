/*
 * Draws a time ruler whose scale comes from FrameLength (seconds per frame) and whose window spans
 * VisibleTimespan seconds from VisibleStartTime. InitTimeScales fills two static candidate lists
 * of label intervals in frames, shared by every instance: divisors of the rounded frame rate up to
 * half a second, and fixed multiples from one second to thirty minutes. CalcTickValues picks the
 * first candidate that puts labels more than 80 pixels apart and derives the major and minor tick
 * steps from it. OnRender recomputes these values, then walks frames across the window drawing
 * ticks and hh:mm:ss.ff labels, dropping labels that would overlap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

namespace Braveren.AppFramework.WPF
{
    /// A WPF control that displays ruler marks with time inside.
    ///Format of time - 00:00:00:00.
    ///Correct work only if video move left right.
    public class TimelineRulerControl : UserControl
    {
        /// <summary>
        /// Indices 0–5 hold the frame rate times 1, 2, 4, 10, 20 and 30 seconds; indices 6–11 hold
        /// the same multiples in minutes.
        /// </summary>
        private static int[] _TimeScales = new int[NUM_TIME_SCALES];
        /// <summary>
        /// Holds the divisors of the rounded frame rate in ascending order, valid up to index
        /// _possibleFrameValuesLength; it starts with ten slots and grows in InitTimeScales.
        /// </summary>
        private static int[] _PossibleFrameValues = new int[10];

        #region Dependency Properties

        /// The size of the ruler font.
        public double RulerFontSize
        {
            get { return (double)GetValue(RulerFontSizeProperty); }
            set { SetValue(RulerFontSizeProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the value is 0.0 until the constructor loads it from the
        /// application resource.
        /// </summary>
        public static readonly DependencyProperty RulerFontSizeProperty =
            DependencyProperty.Register("RulerFontSize", typeof(double), typeof(TimelineRulerControl));

        /// The brush of the ruler.
        /// Default Orange.
        public Brush RulerBrush
        {
            get { return (Brush)GetValue(RulerBrushProperty); }
            set { SetValue(RulerBrushProperty, value); }
        }

        /// <summary>
        /// AffectsRender makes a brush change schedule OnRender; the brush is used for both the
        /// tick pen and the label text.
        /// </summary>
        public static readonly DependencyProperty RulerBrushProperty =
            DependencyProperty.Register("RulerBrush", typeof(Brush), typeof(TimelineRulerControl),
            new FrameworkPropertyMetadata(Brushes.Orange, FrameworkPropertyMetadataOptions.AffectsRender, null));

        /// The font of the ruler.
        /// Default Segoe UI.
        public Typeface RulerFont
        {
            get { return (Typeface)GetValue(TimelineRulerControl.RulerFontProperty); }
            set { SetValue(TimelineRulerControl.RulerFontProperty, value); }
        }

        public static readonly DependencyProperty RulerFontProperty =
            DependencyProperty.Register("RulerFont", typeof(Typeface), typeof(TimelineRulerControl),
            new FrameworkPropertyMetadata(new Typeface("Segoe UI"), FrameworkPropertyMetadataOptions.AffectsRender, null));

        /// <summary>
        /// Current frame length.
        /// </summary>
        public double FrameLength
        {
            get { return (double)GetValue(TimelineRulerControl.FrameLengthProperty); }
            set { SetValue(TimelineRulerControl.FrameLengthProperty, value); }
        }

        /// <summary>
        /// The default of 0.04 s per frame means 25 fps. A length for which 1/FrameLength rounds to
        /// 0, such as 4 s (0.25 fps), makes the tick calculations return early, so nothing is
        /// drawn.
        /// </summary>
        public static readonly DependencyProperty FrameLengthProperty =
            DependencyProperty.Register
                (
                    "FrameLength",
                    typeof(double),
                    typeof(TimelineRulerControl),
                    new PropertyMetadata(0.04, new PropertyChangedCallback(OnFrameLengthChanged))
                );

        private static void OnFrameLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineRulerControl).OnVideoFormatChanged();
        }

        /// <summary>
        /// Time to the left side of visible ruler.
        /// </summary>
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// Measured in seconds; OnRender resets a negative value to 0.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register
                (
                    "VisibleStartTime",
                    typeof(double),
                    typeof(TimelineRulerControl),
                    new PropertyMetadata(new PropertyChangedCallback(OnStartTimeChanged))
                );

        /// <summary>
        /// Length of visible ruler, in seconds.
        /// </summary>
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>
        /// Defaults to 10 seconds; OnRender treats an infinite span as 0.
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register
                (
                    "VisibleTimespan",
                    typeof(double),
                    typeof(TimelineRulerControl),
                    new PropertyMetadata(10.0, new PropertyChangedCallback(OnTimeSpanChanged))
                );

        private static void OnStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineRulerControl).OnStartTimeChanged();
        }

        private static void OnTimeSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineRulerControl).OnTimeSpanChanged();
        }

        /// <summary>
        /// True if text labels should be drawn above the ruler.
        /// </summary>
        public bool IsTextOnTop
        {
            get { return (bool)GetValue(IsTextOnTopProperty); }
            set { SetValue(IsTextOnTopProperty, value); }
        }

        /// <summary>
        /// When true, labels sit at the top edge and ticks rise from the bottom; when false, the
        /// layout is mirrored.
        /// </summary>
        public static readonly DependencyProperty IsTextOnTopProperty =
            DependencyProperty.Register
                (
                    "IsTextOnTop",
                    typeof(bool),
                    typeof(TimelineRulerControl),
                    new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender)
                );

        #endregion Dependcy Properties

        //**********************************************************

        //Private members

        //*********************************************************
        private int _time_ticks;

        /// <summary>
        /// Frames between intermediate ticks: half the label interval (_time_ticks) when that
        /// interval is even, otherwise the whole interval.
        /// </summary>
        private int _major_ticks;

        /// <summary>
        /// The step of the OnRender loop, in frames.
        /// </summary>
        private int _minor_ticks;

        /// <summary>
        /// Control width divided by the number of frames in the visible span.
        /// </summary>
        private double _pixels_per_frame;

        /// <summary>
        /// Index of the last valid entry in _PossibleFrameValues, not a count; -1 means the list is
        /// empty.
        /// </summary>
        private int _possibleFrameValuesLength;

        /// <summary>
        /// +1 or -1 applied to tick lengths so that ticks grow from the baseline toward the labels.
        /// </summary>
        private int _orientationMultiplier;

        /// <summary>
        /// A label tick is drawn as the 0–4 px small segment plus a 4–8 px segment, 8 px in total.
        /// </summary>
        private const int RULER_BIG_TICK = 8;

        private const int RULER_SMALL_TICK = 4;

        private const int RULER_MIN_PIXELS_BETWEEN_TIMES = 80;

        /// <summary>
        /// Above 5 px per frame, every loop step gets its own small tick.
        /// </summary>
        private const int RULER_COMPRESS_FRAMES_LESS_PIXELS = 5;

        private const int NUM_TIME_SCALES = 12;

        #region Constructor

        public TimelineRulerControl()
        {
            // Clipping hides the marks drawn left of the visible start, because the loop begins up
            // to one label interval before it.
            ClipToBounds = true;
            Background = null;
            Foreground = null;

            InitTimeScales();
            // At construction ActualWidth is 0, so pixels per frame is 0 and the label interval
            // falls back to the largest scale until OnRenderSizeChanged recomputes it.
            CalcTickValues();

            // FindResource throws if the key is missing, and the cast needs a double, so the
            // application must define SkinSmallerFontSize that way.
            RulerFontSize = (double)Application.Current.FindResource("SkinSmallerFontSize");
        }

        #endregion

        //--- Video Format Changed ---
        private void OnVideoFormatChanged()
        {
            InitTimeScales();
            CalcTickValues();

            InvalidateVisual();
        }

        private double FramesPerSeconds { get { return 1.0 / FrameLength; } }

        /// <summary>
        /// Integer rate used for all frame arithmetic; for example, 0.0333667 s per frame gives
        /// 29.97, which rounds to 30.
        /// </summary>
        private int FramesPerSecondsRounded { get { return (int)Math.Round(1.0 / FrameLength); } }

        #region Events
        //----------------------------
        // StartTime changed event
        //----------------------------
        protected void OnStartTimeChanged()
        {
            // Only the view position changes, and OnRender recalculates ticks on its own, so a
            // redraw is enough here.
            InvalidateVisual();
        }

        //----------------------------
        // TimeSpan changed event
        //----------------------------
        protected void OnTimeSpanChanged()
        {
            // Pixels per frame depends on the span, so the lists and ticks are rebuilt before
            // redrawing.
            Update();
        }
        #endregion

        //**********************************************************

        // EVENTS

        //**********************************************************
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Width changes alter pixels per frame, so the scale is recomputed.
            Update();
        }
        //**********************************************************

        // PRIVATE METHODS

        //**********************************************************

        private void Update()
        {
            InitTimeScales();
            CalcTickValues();

            InvalidateVisual();
        }

        /// <summary>
        /// If the rate rounds to 0, the method returns and the arrays keep their previous contents.
        /// </summary>
        private void InitTimeScales()
        {
            int fpsRounded = FramesPerSecondsRounded;
            if (fpsRounded <= 0)
            {
                return;
            }
            int i = 1;
            _possibleFrameValuesLength = -1;
            // i runs from 1 to fps/2 inclusive; 25 fps yields divisors 1 and 5, and 30 fps yields
            // 1, 2, 3, 5, 6, 10 and 15.
            while (i < (fpsRounded / 2) + 1)
            {
                // Checked before each candidate is tested: when the index reaches Length - 1 (9
                // for ten slots), the array is replaced by one of twice the index (18) with the
                // old entries copied over.
                if (_possibleFrameValuesLength == _PossibleFrameValues.Length - 1)
                {
                    int[] tempArray = new int[_possibleFrameValuesLength * 2];
                    _PossibleFrameValues.CopyTo(tempArray, 0);
                    _PossibleFrameValues = tempArray;
                }
                if (fpsRounded % i == 0)
                {
                    _possibleFrameValuesLength++;
                    _PossibleFrameValues[_possibleFrameValuesLength] = i;
                }
                i++;
            }
            /*По-умолчанию _PossibleFrameValues.Length == 10.
            _TimeScales.Length == 12 и обращения к _TimeScales[1], _TimeScales[2], _TimeScales[3], _TimeScales[4]
            и _TimeScales[5] могут привести к вылету из-за выхода за пределы массива.
            Поэтому предусмотрено такое исключение, где нужно установить необходимые размеры массива для избежания вылетов*/
            if (_possibleFrameValuesLength == 0
                && _PossibleFrameValues[_possibleFrameValuesLength] == 1)
            {
                // Reached when 1 is the only divisor found, for example at 5 fps, where i only
                // runs from 1 to 2.
                _possibleFrameValuesLength = 4;
                _PossibleFrameValues[1] = 2;
                _PossibleFrameValues[2] = 4;
                _PossibleFrameValues[3] = 8;
                _PossibleFrameValues[3] = fpsRounded / 2;
            }
            // For 25 fps the scales are 25, 50, 100, 250, 500, 750, 1500, 3000, 6000, 15000, 30000
            // and 45000 frames.
            _TimeScales[0] = fpsRounded;
            _TimeScales[1] = fpsRounded * 2;
            _TimeScales[2] = fpsRounded * 4;
            _TimeScales[3] = fpsRounded * 10;
            _TimeScales[4] = fpsRounded * 20;
            _TimeScales[5] = fpsRounded * 30;
            _TimeScales[6] = fpsRounded * 60;
            _TimeScales[7] = fpsRounded * 60 * 2;
            _TimeScales[8] = fpsRounded * 60 * 4;
            _TimeScales[9] = fpsRounded * 60 * 10;
            _TimeScales[10] = fpsRounded * 60 * 20;
            _TimeScales[11] = fpsRounded * 60 * 30;
        }

        //--- Calculate major and minor ticks ---
        private void CalcTickValues()
        {
            // Worked example: 800 px, 10 s and 25 fps give 250 frames and 3.2 px per frame. The
            // divisors 1 and 5 reach only 3.2 and 16 px, and _TimeScales[0] = 25 gives exactly 80,
            // which fails the strict test. _TimeScales[1] = 50 gives 160, so _time_ticks becomes
            // 50 (2 s), _major_ticks 25 and _minor_ticks 5.
            if (FramesPerSecondsRounded <= 0)
            {
                return;
            }
            double widthRuler = ActualWidth;
            _pixels_per_frame = widthRuler / (VisibleTimespan * (1.0 / FrameLength));
            int i;
            bool possibleFrameValuesIsFind = false;
            // The divisor search is skipped when the list is empty, for example at 1 fps.
            if (_possibleFrameValuesLength > -1)
            {
                for (i = 0; i < _possibleFrameValuesLength + 1; i++)
                {
                    if (_PossibleFrameValues[i] * _pixels_per_frame > RULER_MIN_PIXELS_BETWEEN_TIMES)
                    {
                        possibleFrameValuesIsFind = true;
                        _time_ticks = _PossibleFrameValues[i];
                        break;
                    }
                }
            }
            if (!possibleFrameValuesIsFind)
            {
                for (i = 0; i < NUM_TIME_SCALES; i++)
                {
                    if (_TimeScales[i] * _pixels_per_frame > RULER_MIN_PIXELS_BETWEEN_TIMES)
                    {
                        break;
                    }
                }
                // If even the thirty-minute scale is under 80 px, that largest scale is used and
                // the flag stays false.
                if (i >= NUM_TIME_SCALES)
                {
                    _time_ticks = _TimeScales[NUM_TIME_SCALES - 1];
                }
                else
                {
                    possibleFrameValuesIsFind = true;
                    _time_ticks = _TimeScales[i];
                }
            }
            if (ActualWidth > 0 && !possibleFrameValuesIsFind)
            {
                // The interval becomes at least the number of frames spanned by 10 pixels;
                // Math.Min caps the value so Convert.ToInt32 cannot overflow on huge spans.
                _time_ticks = Math.Max(_time_ticks, Convert.ToInt32(Math.Min(VisibleTimespan * (1.0 / FrameLength) / widthRuler * 10, int.MaxValue)));
            }
            // For example, 50 gives 25; an odd interval such as 25 fails the check below and stays
            // 25, so no intermediate tick is drawn.
            _major_ticks = _time_ticks / 2;
            if (_major_ticks * 2 != _time_ticks)
            {
                _major_ticks = _time_ticks;
            }

            int fpsRounded = FramesPerSecondsRounded;

            // For intervals up to half a second every frame gets a step; for example, 30 fps with
            // _time_ticks 10 gives major 5, which is at most 15.
            if (_major_ticks <= fpsRounded / 2)
            {
                _minor_ticks = 1;
                return;
            }

            if (_major_ticks <= fpsRounded) // up to 1 second
            {
                // For intervals up to a second the step is the largest divisor (5 at 25 fps, 15 at
                // 30 fps); with index 0 or -1 the step is a full second.
                _minor_ticks = _possibleFrameValuesLength > 0 ? _PossibleFrameValues[_possibleFrameValuesLength] : fpsRounded;
            }
            else
            {
                // Beyond a second each loop step lands on an intermediate tick or a label.
                _minor_ticks = _major_ticks;
            }
        }

        /// <summary>
        /// On the integer path, 3790 frames at 25 fps gives frame 15, 151 s, 31 s and 2 min,
        /// producing "00:02:31.15". The frame part is also returned so the caller can align NTSC
        /// labels.
        /// </summary>
        private string TimeFramesToString(int timeframes, bool bNTSC, int fpsRounded, out int frame)
        {
            int hour, min, sec, frm;
            if (!bNTSC)
            {
                string sign = string.Empty;
                if (timeframes < 0)
                {
                    sign = "-";
                    timeframes = -timeframes;
                }
                frm = timeframes % fpsRounded;
                timeframes /= fpsRounded;
                sec = timeframes % 60;
                timeframes /= 60;
                min = timeframes % 60;
                hour = timeframes / 60;
                frame = frm;
                return string.Format(sign + "{0:D2}:{1:D2}:{2:D2}.{3:D2}", hour, min, sec, frm);
            }
            else
            {
                // Here elapsed time is frames times the exact FrameLength; at 29.97 fps, 300
                // frames is 10.01 s, which gives sec 10 and frame 0, producing "00:00:10.00".
                double ts = timeframes * FrameLength;
                hour = (int)(ts / 3600.0);
                double dRest = ts - (hour * 3600.0);
                min = (int)(dRest / 60.0);
                dRest -= (min * 60.0);
                sec = (int)dRest;
                frm = (int)((dRest - sec) / FrameLength);
                frame = frm;
                return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}", hour, min, sec, frm);
            }
        }

        //--- Event: Render ---
        protected override void OnRender(DrawingContext dc)
        {
            //Фиксим баг с не отрисованными элементами линейки до начала рендеринга видео
            dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));

            // Recomputed on every render so that the current width and span are always used.
            CalcTickValues();

            if (_minor_ticks == 0 || _major_ticks == 0) //Значения делений ещё не рассчитаны
            {
                return;
            }

            if (VisibleStartTime < 0)
            {
                // Writing the property raises OnStartTimeChanged, which invalidates the control
                // again, so another render follows with a start of 0.
                VisibleStartTime = 0;
            }

            double fps = FramesPerSeconds;
            int fpsRounded = FramesPerSecondsRounded;
            // CalcTickValues returns early in this case but leaves the earlier tick values in
            // place, so the check is repeated here.
            if (fpsRounded <= 0)
            {
                return;
            }

            Pen linePen = new Pen(RulerBrush, 0.5);

            // The start frame is rounded down to a label boundary; 7.3 s at 25 fps is 182 frames,
            // and 182 / 50 * 50 = 150, the label at 6 s.
            int frameTime = (int)(VisibleStartTime * fps) / _time_ticks * _time_ticks;

            // The baseline sits 2 px inside the edge opposite the labels.
            int yPos = IsTextOnTop ? (int)ActualHeight - 2 : 2;

            _orientationMultiplier = IsTextOnTop ? 1 : -1;

            int offset = 0;

            // Set far to the left so the first label passes the overlap test unless it lies far
            // outside the control.
            double leftEndPrevLabel = -3000;

            double dVisibleTimespan = VisibleTimespan;

            if (Double.IsInfinity(dVisibleTimespan))
            {
                dVisibleTimespan = 0;
            }

            double dVisibleStartTime = VisibleStartTime;

            Typeface typeface = RulerFont;

            Brush foreground = RulerBrush;

            // A fractional rate such as 29.97, which rounds to 30, selects the time-based label
            // format.
            bool isNTSCfmt = fpsRounded != fps;

            // Only an odd interval equal to the integer rate qualifies; for example, 25 fps with
            // _time_ticks 25 gives 12.5, so half-second marks fall between loop steps.
            double firstTimeFrameCompressionAfterLess1 = (fps == _time_ticks && _time_ticks % 2 != 0) ? _time_ticks / 2.0 : 0;

            double nextFirstTimeFrameCompressionAfterLess1 = firstTimeFrameCompressionAfterLess1;

            long prevCycleT = -1;

            // The limit is the visible frames plus one interval (250 + 50 = 300), covering the
            // window even though frameTime was rounded down.
            long lim = Convert.ToInt64(dVisibleTimespan * fps + _time_ticks);

            for (long t = 0; t <= lim; t += _minor_ticks)
            {
                // Position is the frame offset from the visible start times pixels per frame,
                // shifted by half a pixel.
                double xpos = ((double)(frameTime + t) - (dVisibleStartTime * fps)) * _pixels_per_frame + 0.5;

                bool bIsOneCompressed = false;
                // The flag records that this step's small tick is already drawn, so the later
                // branches skip it.
                if (_pixels_per_frame > RULER_COMPRESS_FRAMES_LESS_PIXELS) //Если больше 5 пикселей на кадр
                {
                    // The guideline set snaps the line to device pixels for this one draw; Pop
                    // removes it again.
                    dc.PushGuidelineSet(new GuidelineSet(new double[] { xpos }, new double[] { yPos, yPos - _orientationMultiplier * RULER_SMALL_TICK }));
                    dc.DrawLine(linePen, new Point(xpos, yPos), new Point(xpos, yPos - _orientationMultiplier * RULER_SMALL_TICK));
                    dc.Pop();
                    bIsOneCompressed = true;
                }
                else
                {
                    if (nextFirstTimeFrameCompressionAfterLess1 > 0)
                    {
                        // In compressed mode, half marks are drawn when they fall inside the gap
                        // since the previous step. With the half mark at 12.5 and steps of 5, t =
                        // 15 draws the tick at 12.5 and moves the mark to 25.
                        if (nextFirstTimeFrameCompressionAfterLess1 > prevCycleT && nextFirstTimeFrameCompressionAfterLess1 < t)
                        {
                            double xpos2 = ((double)(frameTime + nextFirstTimeFrameCompressionAfterLess1) - (dVisibleStartTime * fps)) * _pixels_per_frame + 0.5;
                            dc.PushGuidelineSet(new GuidelineSet(new double[] { xpos2 }, new double[] { yPos, yPos - _orientationMultiplier * RULER_SMALL_TICK }));
                            dc.DrawLine(linePen, new Point(xpos2, yPos), new Point(xpos2, yPos - _orientationMultiplier * RULER_SMALL_TICK));
                            dc.Pop();
                            nextFirstTimeFrameCompressionAfterLess1 += firstTimeFrameCompressionAfterLess1;
                        }
                        else if (nextFirstTimeFrameCompressionAfterLess1 == t)
                        {
                           // A half mark that lands exactly on a step, such as 25, is advanced to
                           // 37.5 without drawing an extra tick.
                           nextFirstTimeFrameCompressionAfterLess1 += firstTimeFrameCompressionAfterLess1;
                        }
                    }
                }
                
                // frameTime is a multiple of _time_ticks, so this test picks out absolute label
                // positions.
                bool major = (t % _time_ticks == 0);

                if ((t % _major_ticks == 0) && !major)
                {
                    if (!bIsOneCompressed)
                    {
                        dc.PushGuidelineSet(new GuidelineSet(new double[] { xpos }, new double[] { yPos, yPos - _orientationMultiplier * RULER_SMALL_TICK }));
                        dc.DrawLine(linePen, new Point(xpos, yPos), new Point(xpos, yPos - _orientationMultiplier * RULER_SMALL_TICK));
                        dc.Pop();
                    }
                }
                else if (major)
                {
                    int rem;
                    // offset counts the labels passed, so the nth label reads frameTime + n ×
                    // _time_ticks; for example, 150, 200 and 250 frames read 6, 8 and 10 s.
                    string s = TimeFramesToString(frameTime + offset, isNTSCfmt, fpsRounded, out rem);

                    if (isNTSCfmt && rem != 0 && _pixels_per_frame < 1) // ntsc drop-frame requires frame counter always be 0 after timeline 00:00:10:00
                    {
                        // Both the text and the position are moved back by rem frames, so the
                        // label shows a zero frame part.
                        s = TimeFramesToString(frameTime + offset - rem, isNTSCfmt, fpsRounded, out int dummy);
                    }
                    else
                    {
                        rem = 0;
                    }

                    // Despite its name, this value is the label's centre, the same value assigned
                    // to xpos.
                    double leftLabelEnd = ((double)(frameTime + t - rem) - (dVisibleStartTime * fps)) * _pixels_per_frame + 0.5;

                    xpos = ((double)(frameTime + t - rem) - (dVisibleStartTime * fps)) * _pixels_per_frame + 0.5;

                    //update offset (from hour to hours)
                    offset += _time_ticks;

                    FormattedText formatedText = new FormattedText(s, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, RulerFontSize, foreground);
                    double textWidth = formatedText.Width;

                    // Centres are compared: a label is drawn only if the last drawn centre plus
                    // this label's width still lies left of this centre, which keeps labels of
                    // similar width from touching.
                    if (leftEndPrevLabel + textWidth < leftLabelEnd)
                    {
                        dc.DrawText(formatedText, new Point(xpos - (textWidth / 2.0), IsTextOnTop ? 0 : ActualHeight - formatedText.Height));

                        // Only drawn labels move the anchor, so a skipped label does not push the
                        // next one further right.
                        leftEndPrevLabel = leftLabelEnd;
                        if (!bIsOneCompressed)
                        {
                            dc.PushGuidelineSet(new GuidelineSet(new double[] { xpos }, new double[] { yPos, yPos - _orientationMultiplier * RULER_SMALL_TICK }));
                            dc.DrawLine(linePen, new Point(xpos, yPos), new Point(xpos, yPos - _orientationMultiplier * RULER_SMALL_TICK));
                            dc.Pop();
                        }
                        // The tall part of a label tick runs from the 4 px small length out to 8
                        // px.
                        dc.PushGuidelineSet(new GuidelineSet(new double[] { xpos }, new double[] { yPos - _orientationMultiplier * RULER_SMALL_TICK, yPos - _orientationMultiplier * RULER_BIG_TICK }));
                        dc.DrawLine(linePen, new Point(xpos, yPos - _orientationMultiplier * RULER_SMALL_TICK), new Point(xpos, yPos - _orientationMultiplier * RULER_BIG_TICK));
                        dc.Pop();
                    }
                    else if (!bIsOneCompressed)
                    {
                        // A label dropped for overlap still keeps a small tick.
                        dc.PushGuidelineSet(new GuidelineSet(new double[] { xpos }, new double[] { yPos, yPos - _orientationMultiplier * RULER_SMALL_TICK}));
                        dc.DrawLine(linePen, new Point(xpos, yPos), new Point(xpos, yPos - _orientationMultiplier * RULER_SMALL_TICK));
                        dc.Pop();
                    }
                }

                // The previous step bounds the gap that the next half-mark check looks in.
                prevCycleT = t;
            }
        }
    }
}
