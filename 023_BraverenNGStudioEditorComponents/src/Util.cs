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
            IList<string> stereoMode = new List<string>();
            if (value is IList<PlaybackDisplayMode>)
            {
                IList<PlaybackDisplayMode> modes = value as IList<PlaybackDisplayMode>;
                foreach (PlaybackDisplayMode mode in modes)
                {
                    switch (mode)
                    {
                            case PlaybackDisplayMode.pdmMono:
                        {
                            stereoMode.Add(StringTranslator.GetString("Effect_Default"));
                            break;
                        }
                        case PlaybackDisplayMode.pdmLeftEye:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.LeftEye"));
                            break;
                        }
                        case PlaybackDisplayMode.pdmRightEye:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.RightEye"));
                            break;
                        }
                        case PlaybackDisplayMode.pdmSideBySide:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.SideBySide"));
                            break;
                        }
                        case PlaybackDisplayMode.pdmDifference:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.Difference"));
                            break;
                        }
                        case PlaybackDisplayMode.pdmCheckerboard:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.Checkerboard"));
                            break;
                        }
                        case PlaybackDisplayMode.pdm3DSideBySide:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.3DSideBySide"));
                            break;
                        }
                        case PlaybackDisplayMode.pdmAnaglyph:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.Anaglyph"));
                            break;
                        }
                        case PlaybackDisplayMode.pdm3DVision:
                        {
                            stereoMode.Add(StringTranslator.GetString("Desktop.RuntimeSettings.3DVision"));
                            break;
                        }
                            case PlaybackDisplayMode.pdm2DTo3DVideo: break;
                            case PlaybackDisplayMode.pdm2DTo3DImage: break;
                            case PlaybackDisplayMode.pdmDebugInfo: break;
                    
                    }
                }
            }
            return stereoMode;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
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
            if (targetType != typeof(double))
                throw new InvalidOperationException("The target must be a Double!");
            if (value is MTime)
            {
                MTime t = (MTime)value;
                // The literal 0 is boxed as an int, not a double.
                if (t.IsInfinity || double.IsNaN(t.Seconds) || double.IsInfinity(t.Seconds))
                    return 0;
                return (double)t;
            }
            else
                return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(MTime))
                throw new InvalidOperationException("The target must be a Double!");
            return new MTime((double)value);
        }
    }

    public class StateToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(int))
                throw new InvalidOperationException("The target must be a int!");

            // Casts without checking, so a null or wrong-typed value throws.
            PlayerStates p = (PlayerStates)value;
            // Returns 1 when paused and 0 otherwise.
            return ((p & PlayerStates.spPause) == PlayerStates.spPause) ? 1 : 0;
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
            PlayerStates p = (PlayerStates)value;
            return ((p & PlayerStates.spPause) == PlayerStates.spPause) ? StringTranslator.GetString("ToolTipPause") : StringTranslator.GetString("ToolTipPlay");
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
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            IPlayer p = values[0] as IPlayer;
            if (p == null)
            {
                return StringTranslator.GetString("ToolTipPlay");
            }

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

            PlayerStates pSt = (PlayerStates)values[1];
            // The trim variant is only chosen while not paused; the pause tooltip is always the
            // same.
            if ((pSt & PlayerStates.spPause) == 0)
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
            throw new NotSupportedException();
        }
    }
}
