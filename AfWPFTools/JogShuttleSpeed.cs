/*
 * A slider that maps its position to fixed play-speed steps from ±0.125 to ±8, using 0.1-wide
 * bands. PlaySpeed is updated in three ways. Code calls through SetValue(double) apply
 * immediately. User changes apply while the mouse, an arrow key or
 * IsFastForwardOrBackwardButtonPress is held. Otherwise PlaySpeed falls back to DefaultValue plus
 * StartingSpeed. The template's reset button returns the slider to DefaultValue. A quick click on
 * the drag thumb jumps to the clicked band through FormatValue. Ticks are rebuilt from
 * PlaySpeedTicks with the inverse table.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class JogShuttleSpeed : Slider
    {
        public JogShuttleSpeed()
        {
            ValueChanged += OnValueChanged;
        }

        public static readonly DependencyProperty PlaySpeedProperty = DependencyProperty.Register("PlaySpeed", typeof(double), typeof(JogShuttleSpeed), new UIPropertyMetadata((double)0));
        public double PlaySpeed
        {
            get { return (double)GetValue(PlaySpeedProperty); }
            set
            {
                SetValue(PlaySpeedProperty, value);
            }
        }

        public static readonly DependencyProperty StartingSpeedProperty = DependencyProperty.Register("StartingSpeed", typeof(double), typeof(JogShuttleSpeed), new UIPropertyMetadata((double)0));
        public double StartingSpeed
        {
            get { return (double)GetValue(StartingSpeedProperty); }
            set
            {
                SetValue(StartingSpeedProperty, value);
            }
        }

        public static readonly DependencyProperty IsJoggingProperty = DependencyProperty.Register("IsJogging", typeof(bool), typeof(JogShuttleSpeed), new UIPropertyMetadata(false));
        public bool IsJogging
        {
            get { return (bool)GetValue(IsJoggingProperty); }
            set { SetValue(IsJoggingProperty, value); }
        }

        public static readonly DependencyProperty JogRangeProperty = DependencyProperty.Register("JogRange", typeof(double), typeof(JogShuttleSpeed), new UIPropertyMetadata((double)0));
        public double JogRange
        {
            get { return (double)GetValue(JogRangeProperty); }
            set { SetValue(JogRangeProperty, value); }
        }


        /// <summary>
        /// Lets an external button count as held input, so value changes while it is pressed are
        /// treated as jogging.
        /// </summary>
        public static readonly DependencyProperty IsFastForwardOrBackwardButtonPressProperty = DependencyProperty.Register("IsFastForwardOrBackwardButtonPress", typeof(bool), typeof(JogShuttleSpeed), new UIPropertyMetadata(false));
        public bool IsFastForwardOrBackwardButtonPress
        {
            get { return (bool)GetValue(IsFastForwardOrBackwardButtonPressProperty); }
            set { SetValue(IsFastForwardOrBackwardButtonPressProperty, value); }
        }

        /// <summary>
        /// Rounds to two decimals, then returns the first band whose upper bound is at or above the
        /// value. No band gives speed 0: positions 0 and -0.049 (rounded to -0.05) give 0.125 and
        /// -0.125. Example: 0.31 lands in the 0.35 band and gives 1. Anything above 0.65 returns 0.
        /// </summary>
        private double ValueToPlaySpeed(double value)
        {
            value = Math.Round(value, 2);
            if (value <= -0.65) return -8;
            else if (value <= -0.55) return -4;
            else if (value <= -0.45) return -2;
            else if (value <= -0.35) return -1;
            else if (value <= -0.25) return -0.5;
            else if (value <= -0.15) return -0.25;
            else if (value <= -0.05) return -0.125;
            else if (value <= 0.05) return 0.125;
            else if (value <= 0.15) return 0.25;
            else if (value <= 0.25) return 0.5;
            else if (value <= 0.35) return 1;
            else if (value <= 0.45) return 2;
            else if (value <= 0.55) return 4;
            else if (value <= 0.65) return 8;
            else return 0;
        }

        //the last black tick is 0.6 due to the rounding based on the right area of the ticks.
        //so use this method to format the value
        private double FormatValue(double value)
        {
            // Snaps a raw position to a band boundary that ValueToPlaySpeed reads back as one
            // speed. Example: 0.27 becomes 0.25, which gives 0.5. Every input above 0.6 becomes
            // 0.65, giving 8. Inputs in (-0.1, 0] become -0.05, giving -0.125.
            if (value <= -0.6) return -0.65;
            else if (value <= -0.5) return -0.55;
            else if (value <= -0.4) return -0.45;
            else if (value <= -0.3) return -0.35;
            else if (value <= -0.2) return -0.25;
            else if (value <= -0.1) return -0.15;
            else if (value <= 0) return -0.05;
            else if (value <= 0.1) return 0.05;
            else if (value <= 0.2) return 0.15;
            else if (value <= 0.3) return 0.25;
            else if (value <= 0.4) return 0.35;
            else if (value <= 0.5) return 0.45;
            else if (value <= 0.6) return 0.55;
            else return 0.65;
        }

        /// <summary>
        /// Inverse table. Thresholds sit 0.0001 past each step so exact speeds survive
        /// floating-point error: 1 maps to 0.35, which maps back to 1. Speeds of about 8.0001 and
        /// above return 0, which ValueToPlaySpeed reads as 0.125. Speed 0 maps to 0.05, which is
        /// also 0.125.
        /// </summary>
        public double PlaySpeedToValue(double playSpeed)
        {
            if (playSpeed < -7.9999) return -0.65;
            else if (playSpeed < -3.9999) return -0.55;
            else if (playSpeed < -1.9999) return -0.45;
            else if (playSpeed < -0.9999) return -0.35;
            else if (playSpeed < -0.4999) return -0.25;
            else if (playSpeed < -0.2499) return -0.15;
            else if (playSpeed < -0.1249) return -0.05;
            else if (playSpeed < 0.1251) return 0.05;
            else if (playSpeed < 0.2501) return 0.15;
            else if (playSpeed < 0.5001) return 0.25;
            else if (playSpeed < 1.0001) return 0.35;
            else if (playSpeed < 2.0001) return 0.45;
            else if (playSpeed < 4.0001) return 0.55;
            else if (playSpeed < 8.0001) return 0.65;
            else return 0;
        }

        /// <summary>
        /// The order of checks sets priority: code-driven changes first, then held input, then
        /// release.
        /// </summary>
        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isSetValue)
            {
                // value is change by code, will update playspeed immediately, no need to judge if left button press
                PlaySpeed = ValueToPlaySpeed(Value) + StartingSpeed;
                return;
            }
            // Any of these held means the user is actively jogging, so the current band's speed
            // applies.
            if (Mouse.LeftButton == MouseButtonState.Pressed || Keyboard.IsKeyDown(Key.Right) || Keyboard.IsKeyDown(Key.Left) || IsFastForwardOrBackwardButtonPress)
            {
                IsJogging = true;

                PlaySpeed = ValueToPlaySpeed(Value) + StartingSpeed;
            }
            else
            {
                IsJogging = false;
                // Release uses DefaultValue as a speed offset directly, not through the table.
                // Value itself stays where it is.
                PlaySpeed = DefaultValue + StartingSpeed;
            }
        }

        /// <summary>
        /// True only during the synchronous Value write inside SetValue(double). ValueChanged is
        /// raised inside that setter, so the handler sees it. This overload is separate from the
        /// DependencyObject SetValue(DependencyProperty, object) used by the property wrappers.
        /// </summary>
        private bool _isSetValue = false;
        public void SetValue(double value)
        {
            _isSetValue = true;
            Value = value;
            _isSetValue = false;
        }


        // Allow to reset the jogshuttlespeed bar (used for playspeed 0 mode)
        public static readonly DependencyProperty ResetValueProperty = DependencyProperty.Register("ResetValue", typeof(bool), typeof(JogShuttleSpeed), new UIPropertyMetadata(false, new PropertyChangedCallback(OnResetValue)));
        public bool ResetValue
        {
            get { return (bool)GetValue(ResetValueProperty); }
            set { SetValue(ResetValueProperty, value); }
        }
        /// <summary>
        /// Writes Value directly rather than through SetValue(double), so the handler takes the
        /// held-input test and, with nothing held, the release branch. As with any change callback,
        /// this fires only on a false-to-true change.
        /// </summary>
        private static void OnResetValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                (d as JogShuttleSpeed).Value = (d as JogShuttleSpeed).DefaultValue;
            }
        }

        /// <summary>
        /// Serves as the reset position in slider units and as the speed offset in the release
        /// branch.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double), typeof(JogShuttleSpeed), new PropertyMetadata(0.0));
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public static readonly DependencyProperty PlaySpeedTicksProperty = DependencyProperty.Register("PlaySpeedTicks", typeof(DoubleCollection), typeof(JogShuttleSpeed), new UIPropertyMetadata(new DoubleCollection(), new PropertyChangedCallback(RefreshTicks)));
        public DoubleCollection PlaySpeedTicks
        {
            get { return (DoubleCollection)GetValue(PlaySpeedTicksProperty); }
            set { SetValue(PlaySpeedTicksProperty, value); }
        }

        /// <summary>
        /// Registered only for PlaySpeedTicks in this class.
        /// </summary>
        private static void RefreshTicks(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as JogShuttleSpeed).RefreshTicks();
        }

        private void RefreshTicks()
        {
            Ticks.Clear();
            foreach (double playSpeedTick in PlaySpeedTicks)
            {
                double value = PlaySpeedToValue(playSpeedTick);
                Ticks.Add(value);
            }
        }

        /// <summary>
        /// Removing each handler before adding it keeps a part from being subscribed twice if the
        /// template is applied again. Either part may be missing, and is then ignored.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button resetButton = GetTemplateChild("PART_RESET_BUTTON") as Button;
            if (resetButton != null)
            {
                resetButton.Click -= PART_RESET_BUTTON_Click;
                resetButton.Click += PART_RESET_BUTTON_Click;
            }

            Thumb dragThumb = GetTemplateChild("PART_DragThumb") as Thumb;
            if (dragThumb != null)
            {
                dragThumb.PreviewMouseLeftButtonDown -= thumb_MouseLeftButtonDown;
                dragThumb.PreviewMouseLeftButtonDown += thumb_MouseLeftButtonDown;

                dragThumb.PreviewMouseLeftButtonUp -= thumb_MouseLeftButtonUp;
                dragThumb.PreviewMouseLeftButtonUp += thumb_MouseLeftButtonUp;
            }

            base.OnApplyTemplate();
        }
        /// <summary>
        /// Time of the last press on the drag thumb, used to tell a click from a drag.
        /// </summary>
        private DateTime _lastTime = DateTime.Now;
        private void thumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release within 200 ms of the press counts as a click. The ActualWidth check avoids
            // dividing by zero before layout.
            if ((DateTime.Now - _lastTime).TotalMilliseconds < 200 && ActualWidth != 0)
            {
                Point position = e.GetPosition(this);
                // Linear pixel-to-value map relative to the slider's own width. With Minimum -0.7,
                // Maximum 0.7 and a width of 140, x = 105 gives about 0.35. FormatValue turns that
                // into 0.35, which is speed 1.
                double value = position.X * (Maximum - Minimum) / ActualWidth + Minimum;
                SetValue(FormatValue(value));
            }
        }
        private void thumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _lastTime = DateTime.Now;
        }

        private void PART_RESET_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            // Goes through SetValue(double), so PlaySpeed becomes the table speed for DefaultValue
            // plus StartingSpeed; a DefaultValue of 0 gives 0.125.
            SetValue(DefaultValue);
        }
    }
}
