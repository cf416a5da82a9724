using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
    /// <summary>
    /// Represents a volume slider with peak meter template part support. The <see cref='VolumeSlider'/> control has PART_AudioMeter and PART_Slider template parts.
    /// </summary>
    [TemplatePart(Name = "PART_AudioMeter", Type = typeof(AudioMeter))]
    [TemplatePart(Name = "PART_Slider", Type = typeof(Slider))]
    [DefaultProperty("Value")]
    public class VolumeSlider : Control
    {
        #region Simple properties

        /// <summary>
        /// Turns the slider's scalar Value into the single-channel level set the meter expects, so
        /// the meter can be bound directly to Value.
        /// </summary>
        internal class DoubleToAudioMeterLevelsConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A non-double input, including null or UnsetValue, is treated as silence rather
                // than throwing during binding.
                double coercedValue = value is double ? (double)value : 0.0;
                // Clamped to the same 0..1 range as Value, so a raw source value of 1.7 still
                // shows as 1.0 on the meter.
                coercedValue = Math.Max(Minimum, Math.Min(Maximum, coercedValue));
                return new AudioMeterLevels(new double[] { coercedValue });
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The meter binding is OneWay, so converting back is never requested.
                throw new NotSupportedException();
            }
        }

        #endregion Simple properties

        #region Public Properties

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Defaults to 0 and is always coerced into Minimum..Maximum before it is stored.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value", typeof(double), typeof(VolumeSlider),
                new FrameworkPropertyMetadata((double)0,
                    FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnValueChanged),
                    new CoerceValueCallback(CoerceValueValue)));

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VolumeSlider)d).OnValueChanged(e);
        }

        /// <summary>
        /// Hook for subclasses; the base class does nothing when the value changes.
        /// </summary>
        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceValueValue(DependencyObject d, object value)
        {
            // Keeps Value in 0..1 whatever is set or pushed through the slider binding, so -0.2
            // becomes 0 and 3 becomes 1.
            return Math.Max(Minimum, Math.Min(Maximum, (double)value));
        }

        #endregion Public Properties

        #region Template

        private AudioMeter AudioMeter
        {
            get { return _audioMeter; }
            set { _audioMeter = value; }
        }
        private Slider Slider
        {
            get { return _slider; }
            set { _slider = value; }
        }

        /// <summary>
        /// Value range shared by coercion, the meter converter and the template slider; they must
        /// stay the same or the meter and slider will disagree.
        /// </summary>
        const int Maximum = 1;
        const int Minimum = 0;

        private AudioMeter _audioMeter;
        private Slider _slider;

        /// <summary>
        /// In simplest terms, this method is called when a control's template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A new template can be applied more than once; drop the binding on the old meter so
            // it stops following this control.
            if (AudioMeter != null)
            {
                BindingOperations.ClearBinding(AudioMeter, AudioMeter.LevelsProperty);
            }

            // This template part is optional
            AudioMeter = GetTemplateChild("PART_AudioMeter") as AudioMeter;
            if (AudioMeter != null)
            {
                // The converter always produces one level, so the meter is given one channel to
                // match.
                AudioMeter.Channels = 1;
                Binding binding = new Binding("Value")
                {
                    Source = this,
                    Mode = BindingMode.OneWay,
                    Converter = new DoubleToAudioMeterLevelsConverter()
                };
                AudioMeter.SetBinding(AudioMeter.LevelsProperty, binding);
            }

            // Each template part clears the binding on the previous template child (if any)
            // before hooking up the binding on the current template child.

            if (Slider != null)
            {
                // The Value binding targets this control, so clearing it detaches the old slider
                // before the new one is bound.
                BindingOperations.ClearBinding(this, ValueProperty);
            }

            Slider = GetTemplateChild("PART_Slider") as Slider;
            if (Slider != null)
            {
                // The Slider is a child of the VolumeSlider within the template.
                // Setting stable Minimum and Maximum properties on the Slider
                // will ensure that the VolumeSlider's measure and arrange passes remain
                // independent of the Value property.
                Slider.Minimum = Minimum;
                // Set before the binding is made so the slider's own range coercion does not clip
                // the value pushed into it.
                Slider.Maximum = Maximum;

                // Bind VolumeSlider's Value property to the Slider's Value
                Binding binding = new Binding("Value")
                {
                    Source = Slider,
                    Mode = BindingMode.TwoWay
                };
                // TwoWay lets dragging the slider update Value, while coercion still clamps
                // anything coming back from the slider.
                SetBinding(ValueProperty, binding);
            }
        }

        #endregion Template

    }
}
