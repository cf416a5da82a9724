/*
 * Converts playback data into values for WPF bindings: a list of display modes into localized
 * names, a time into a layout double, and player state flags into an int or a tooltip string. Each
 * converter keeps no state between calls and only works in the source-to-target direction, except
 * the time converter. All the state converters decide by testing the Pause bit of PlayerStates, so
 * a state that also carries other flags still counts as paused. Visible text comes from
 * StringTranslator.GetString, looked up by key.
 */
namespace Braveren.NGStudio.EditorComponents.Util
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Data;
    using Braveren.AppFramework.WPF;
    using Braveren.TaltaNia;

    [ValueConversion(typeof(string), typeof(string))]
    public class PlaybackStereoToStringConverter : IValueConverter
    {
        /// <summary>
        /// Builds localized names for the display modes. The 2D-to-3D and debug modes are left out,
        /// and any other input gives an empty list.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A new list is built on each call and returned as the binding value. It keeps the
            // input order and gives one name per handled mode, so duplicate modes give duplicate
            // names.
            IList<string> stereoMode = new List<string>();
            // Arrays and List<PlaybackDisplayMode> pass this test. A sequence that does not
            // implement IList<PlaybackDisplayMode>, or null, skips the loop.
            if (value is IList<PlaybackDisplayMode>)
            {
                IList<PlaybackDisplayMode> modes = value as IList<PlaybackDisplayMode>;
                foreach (PlaybackDisplayMode mode in modes)
                {
                    // For example, [PS_Default, PS_Stereo_Anaglyph] yields two strings: the
                    // translation of "Effect_Default", then that of
                    // "Desktop.RuntimeSettings.Anaglyph". A mode without a case adds nothing, so
                    // the result can be shorter than the input.
                    switch (mode)
                    {
                            case PlaybackDisplayMode.PS_Default:
                        {
                            stereoMode.Add(StringTranslator.GetString("Effect_Default"));
                            break;
                        }
                        case PlaybackDisplayMode.PS_Stereo_LeftEye:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.LeftEye"));
                            break;
                        }
                        case PlaybackDisplayMode.PS_Stereo_RightEye:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.RightEye"));
                            break;
                        }
                        // SBS100 and SBS50 are separate modes, and each maps to its own key.
                        case PlaybackDisplayMode.PS_Stereo_SBS100:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.SideBySide"));
                            break;
                        }
                        case PlaybackDisplayMode.PS_Stereo_Difference:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.Difference"));
                            break;
                        }
                        case PlaybackDisplayMode.PS_Stereo_Checkerboard:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.Checkerboard"));
                            break;
                        }
                        case PlaybackDisplayMode.PS_Stereo_SBS50:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.3DSideBySide"));
                            break;
                        }
                        case PlaybackDisplayMode.PS_Stereo_Anaglyph:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.Anaglyph"));
                            break;
                        }
                        case PlaybackDisplayMode.PS_Stereo_Hardware:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.3DVision"));
                            break;
                        }
                    
                    }
                }
            }
            return stereoMode;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because a write-back through it
            // throws.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Maps MTime to double seconds for layout. Infinite or NaN times become 0, because WPF layout
    /// cannot use them.
    /// </summary>
    [ValueConversion(typeof(MTime), typeof(double))]
    public class GridPosToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The target must be exactly double. A binding whose target property has another type,
            // such as object, throws here instead of returning a value.
            if (targetType != typeof(double))
                throw new InvalidOperationException("The target must be a Double!");
            // Null or any non-MTime value falls to the else branch and gives 0.0.
            if (value is MTime)
            {
                MTime t = (MTime)value;
                // The literal 0.0 is boxed as a double.
                if (t.IsInfinity || double.IsNaN(t.Seconds) || double.IsInfinity(t.Seconds))
                    return 0.0;
                return (double)t;
            }
            else
                return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(MTime))
                throw new InvalidOperationException("The target must be a Double!");
            // Unboxing needs a boxed double. A boxed int or a string in value throws
            // InvalidCastException before any MTime is made.
            return new MTime((double)value);
        }
    }

    /// <summary>
    /// Maps player state flags to 0 or 1, and checks first that the binding asks for an int.
    /// </summary>
    public class StateToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(int))
                throw new InvalidOperationException("The target must be a int!");

            // Casts without checking, so a null or wrong-typed value throws.
            PlayerStates p = (PlayerStates)value;
            // Returns 1 when paused and 0 otherwise.
            return ((p & PlayerStates.Pause) == PlayerStates.Pause) ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class StateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike StateToIntConverter, this one does not check targetType. A null or
            // non-PlayerStates value still throws on this cast.
            PlayerStates p = (PlayerStates)value;
            // Pause, alone or combined with other flags, gives the pause tooltip. Every other
            // state, including one with no flags set, gives the play tooltip.
            return ((p & PlayerStates.Pause) == PlayerStates.Pause) ? StringTranslator.GetString("ToolTipPause") : StringTranslator.GetString("ToolTipPlay");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// values[0] is the player and values[1] is its state. With no player the play tooltip is
    /// shown; with an unset state the binding is left as it is.
    /// </summary>
    public class PlayerStateToToolTipMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects at least two values once a player is present. values[1] is only read after the
        /// player check, so a one-element array throws only when values[0] is an IPlayer.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast turns any non-IPlayer value into null, so a wrong type shows the play
            // tooltip just as a missing player does.
            IPlayer p = values[0] as IPlayer;
            if (p == null)
            {
                return StringTranslator.GetString("ToolTipPlay");
            }

            // This check has to come before the cast below, which would throw on null or
            // UnsetValue while the state binding is not yet resolved.
            if (values[1] == null || values[1] == DependencyProperty.UnsetValue)
            {
                return Binding.DoNothing;
            }

            bool useTrim = false;
            // Only a boxed bool parameter turns on the trim tooltip; a string parameter such as
            // "True" is ignored.
            if (parameter is bool)
            {
                useTrim = (bool)parameter;
            }

            // Throws if values[1] holds a value of another type.
            PlayerStates pSt = (PlayerStates)values[1];
            // The trim variant is only chosen while not paused; the pause tooltip is always the
            // same.
            if ((pSt & PlayerStates.Pause) == 0)
            {
                if (useTrim)
                {
                    return StringTranslator.GetString("ToolTipTrimPlay");
                }
                return StringTranslator.GetString("ToolTipPlay");
            }
            else
            {
                return StringTranslator.GetString("ToolTipPause");
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Both bindings must be one-way, because writing back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
