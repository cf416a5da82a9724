/*
 * A slider that turns its thumb position into a continuous play speed on an exponential curve, and
 * snaps to configured play-speed ticks. The ValueChanged handler is the hub. While the left mouse
 * button or the Left/Right arrow key is held, the position is mapped to PlaySpeed. If the position
 * is near one of PlaySpeedTicks, both PlaySpeed and the thumb are snapped onto that tick. Any
 * change with nothing held resets PlaySpeed to StartingSpeed. The slider's own Ticks are rebuilt
 * by converting each play-speed tick back to a position with the same curve.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public partial class JogShuttle : Slider
    {
        public JogShuttle()
        {
            ValueChanged += OnValueChanged;  
        }

        /// <summary>
        /// Set just before the snap writes Value, so the ValueChanged raised by that write is
        /// swallowed once; the handler clears it on that call.
        /// </summary>
        private bool _isApplaingMagnetismForValue = false;
        /// <summary>
        /// Output speed: the curve result plus StartingSpeed while jogging, or StartingSpeed alone
        /// after release.
        /// </summary>
        public static readonly DependencyProperty PlaySpeedProperty = DependencyProperty.Register("PlaySpeed", typeof(double), typeof(JogShuttle), new UIPropertyMetadata((double)0));
        public double PlaySpeed
        {
            get { return (double)GetValue(PlaySpeedProperty); }
            set
            {
                SetValue(PlaySpeedProperty, value);
            }
        }

        public static readonly DependencyProperty StartingSpeedProperty = DependencyProperty.Register("StartingSpeed", typeof(double), typeof(JogShuttle), new UIPropertyMetadata((double)0));
        public double StartingSpeed
        {
            get { return (double)GetValue(StartingSpeedProperty); }
            set
            {
                SetValue(StartingSpeedProperty, value);
            }
        }

        public static readonly DependencyProperty IsJoggingProperty = DependencyProperty.Register("IsJogging", typeof(bool), typeof(JogShuttle), new UIPropertyMetadata(false));
        public bool IsJogging
        {
            get { return (bool)GetValue(IsJoggingProperty); }
            set { SetValue(IsJoggingProperty, value); }
        }

        public static readonly DependencyProperty JogRangeProperty = DependencyProperty.Register("JogRange", typeof(double), typeof(JogShuttle), new UIPropertyMetadata((double)0, new PropertyChangedCallback(RefreshTicks)));
        public double JogRange
        {
            get { return (double)GetValue(JogRangeProperty); }
            set { SetValue(JogRangeProperty, value); }
        }

        /// <summary>
        /// Maps a position to a speed: sign(v) * (10^(|v|*s) - 1) / (10^s - 1) * JogRange, so |v| =
        /// 1 gives exactly JogRange and v = 0 gives 0. With s = 2 and JogRange 8: v = 0.5 gives
        /// 9/99*8 ≈ 0.73 and v = 1 gives 8. Small moves near the centre therefore give fine
        /// control.
        /// </summary>
        private double ValueToPlaySpeed(double value, double strength)
        {
            return Math.Sign(value) * (Math.Pow(10, Math.Abs(value) * strength) - 1) / (Math.Pow(10, strength) - 1) * JogRange;
        }

        /// <summary>
        /// Exact inverse of ValueToPlaySpeed. With s = 2 and JogRange 8, speed 8 gives log10(100)/2
        /// = 1. JogRange must be non-zero, because at its default 0 the double division yields
        /// infinity or NaN.
        /// </summary>
        private double PlaySpeedToValue(double playSpeed, double strength)
        {
            return Math.Sign(playSpeed) * Math.Log10(System.Math.Abs(playSpeed) / JogRange * (Math.Pow(10, strength) - 1) + 1) / strength;
        }

        /// <summary>
        /// Returns the first tick in list order that matches, so overlapping ranges favour earlier
        /// ticks. An empty tick list returns false with playSpeed 0. Example with JogRange 8, s = 2
        /// and PlaySpeedTickRange 0.01: tick 1 sits at log10(1/8*99+1)/2 ≈ 0.563, so positions from
        /// about 0.553 to 0.573 snap to speed 1.
        /// </summary>
        private bool IsValueInPlayTickRange(double value, out double playSpeed)
        {
            playSpeed = 0;

            foreach (double tick in PlaySpeedTicks)
            {
                // Magnetism is off while MagnetismStrength equals its registered default of 0.
                // When it is on, the test is in speed units and exclusive at both ends.
                if (MagnetismStrength != (double)MagnetismStrengthProperty.DefaultMetadata.DefaultValue)
                {
                    double magnetedValue = ValueToPlaySpeed(value, AccelerationStrength);

                    if (magnetedValue > tick - MagnetismStrength && magnetedValue < tick + MagnetismStrength)
                    {
                        playSpeed = tick;
                        return true;
                    }
                }

                // Fallback test, in slider units and inclusive at both ends, used for every tick
                // whether or not the magnetism test ran.
                double tickValue = PlaySpeedToValue(tick, AccelerationStrength);
                if (value >= tickValue - PlaySpeedTickRange && value <= tickValue + PlaySpeedTickRange)
                {
                    playSpeed = tick;
                    return true;
                }
            }

            return false;
        }

        public static readonly DependencyProperty IsValueNearPlayTicksProperty = DependencyProperty.Register("IsValueNearPlayTicks", typeof(bool), typeof(JogShuttle), new UIPropertyMetadata(false));
        public bool IsValueNearPlayTicks
        {
            get { return (bool)GetValue(IsValueNearPlayTicksProperty); }
            set { SetValue(IsValueNearPlayTicksProperty, value); }
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isApplaingMagnetismForValue)
            {
                _isApplaingMagnetismForValue = false;
                return;
            }
            // Only changes made while input is held count as jogging. Changes from bindings or
            // from ResetValue fall into the release branch.
            if (Mouse.LeftButton == MouseButtonState.Pressed || Keyboard.IsKeyDown(Key.Right) || Keyboard.IsKeyDown(Key.Left))
            {
                double newPlayValue = 0;
                IsJogging = true;
                IsValueNearPlayTicks = IsValueInPlayTickRange(Value, out newPlayValue);
                if(IsValueNearPlayTicks)
                {
                    // StartingSpeed is added after snapping, so the tick values themselves are
                    // offsets from the starting speed.
                    PlaySpeed = newPlayValue + StartingSpeed;
                    _isApplaingMagnetismForValue = true;
                    // Moves the thumb exactly onto the tick's position; the flag set just before
                    // makes the resulting ValueChanged a no-op.
                    Value = PlaySpeedToValue(newPlayValue, AccelerationStrength);
                }
                else
                {
                    PlaySpeed = ValueToPlaySpeed(Value, AccelerationStrength) + StartingSpeed;
                }
            }
            else
            {
                // Release leaves Value where it is; only PlaySpeed and the near-tick flag are
                // reset.
                IsJogging = false;
                PlaySpeed = StartingSpeed;
                IsValueNearPlayTicks = false;
            }
        }

        // Allow to reset the jogshuttle bar (used for playspeed 0 mode)
        public static readonly DependencyProperty ResetValueProperty = DependencyProperty.Register("ResetValue", typeof(bool), typeof(JogShuttle), new UIPropertyMetadata(false, new PropertyChangedCallback(OnResetValue)));
        public bool ResetValue
        {
            get { return (bool)GetValue(ResetValueProperty); }
            set { SetValue(ResetValueProperty, value); }
        }
        /// <summary>
        /// Change callbacks fire only when the value actually changes. Setting true while it is
        /// already true does nothing, so ResetValue must go back to false before the next reset.
        /// Writing Value = 0 then runs the release branch unless input is held.
        /// </summary>
        private static void OnResetValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                (d as JogShuttle).Value = 0;
            }
        }



        ////////////////////////////////
        // Ticks
        ////////////////////////////////
        public static readonly DependencyProperty PlaySpeedTicksProperty = DependencyProperty.Register("PlaySpeedTicks", typeof(DoubleCollection), typeof(JogShuttle), new UIPropertyMetadata(new DoubleCollection(), new PropertyChangedCallback(RefreshTicks)));
        public DoubleCollection PlaySpeedTicks
        {
            get { return (DoubleCollection)GetValue(PlaySpeedTicksProperty); }
            set { SetValue(PlaySpeedTicksProperty, value); }
        }

        /// <summary>
        /// Shared change callback for JogRange, PlaySpeedTicks, PlaySpeedTickRange and
        /// AccelerationStrength.
        /// </summary>
        private static void RefreshTicks(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as JogShuttle).RefreshTicks();
        }

        /// <summary>
        /// Visible ticks are the play speeds converted back to slider positions, so they are
        /// rebuilt whenever the tick list, JogRange or AccelerationStrength changes.
        /// </summary>
        private void RefreshTicks()
        {
            // Clearing first keeps Ticks an exact mirror of PlaySpeedTicks. Each entry is
            // converted with the current JogRange and AccelerationStrength.
            Ticks.Clear();
            foreach (double playSpeedTick in PlaySpeedTicks)
            {
                double value = PlaySpeedToValue(playSpeedTick, AccelerationStrength);
                Ticks.Add(value);
            }
        }

        /// <summary>
        /// Half-width, in slider units, of the snap zone around each tick's position; the default
        /// is 0.01.
        /// </summary>
        public static readonly DependencyProperty PlaySpeedTickRangeProperty = DependencyProperty.Register("PlaySpeedTickRange", typeof(double), typeof(JogShuttle), new UIPropertyMetadata(0.01, new PropertyChangedCallback(RefreshTicks)));
        public double PlaySpeedTickRange
        {
            get { return (double)GetValue(PlaySpeedTickRangeProperty); }
            set { SetValue(PlaySpeedTickRangeProperty, value); }
        }

        /// <summary>
        /// Half-width, in play-speed units, of the magnetism zone; 0 turns this test off.
        /// </summary>
        public static readonly DependencyProperty MagnetismStrengthProperty = DependencyProperty.Register("MagnetismStrength", typeof(double), typeof(JogShuttle), new UIPropertyMetadata((double)0));
        public double MagnetismStrength
        {
            get { return (double)GetValue(MagnetismStrengthProperty); }
            set { SetValue(MagnetismStrengthProperty, value); }
        }

        /// <summary>
        /// Exponent scale of the curve, default 2. Larger values flatten the response near the
        /// centre and steepen it near the ends.
        /// </summary>
        public static readonly DependencyProperty AccelerationStrengthProperty = DependencyProperty.Register("AccelerationStrength", typeof(double), typeof(JogShuttle), new UIPropertyMetadata((double)2, new PropertyChangedCallback(RefreshTicks)));
        public double AccelerationStrength
        {
            get { return (double)GetValue(AccelerationStrengthProperty); }
            set { SetValue(AccelerationStrengthProperty, value); }
        }
    }
}
