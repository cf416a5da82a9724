using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.braveren.com/ProtoView/pdk/2012", "Braveren.AppFramework.WPF.ProtoView")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "Braveren.AppFramework.WPF.Translation")]

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Where a click on an audio combo slider landed: on its knob (the thumb) or on the rest of
    /// the control.
    /// </summary>
    public enum AudioComboKnobClickedArea
    {
        Knob,
        MidiKnob
    }

    public class AudioComboMouseButtonEventArgs : RoutedEventArgs
    {
        public AudioComboMouseButtonEventArgs(int clickCount, AudioComboKnobClickedArea clickedArea)
        {
            ClickCount = clickCount;
            ClickedArea = clickedArea;
        }

        public int ClickCount { get; private set; }
        public AudioComboKnobClickedArea ClickedArea { get; private set; }
    }

    public delegate void AudioComboMouseButtonEventHandler(object sender, AudioComboMouseButtonEventArgs e);

    /// <summary>
    /// An inspector's slider for one value.
    /// </summary>
    public class InspectorItemComboSliderA : Slider
    {
    }

    /// <summary>
    /// An inspector's audio level slider: it tells when the user starts and stops changing the
    /// value (a drag of the knob), and reports clicks with where they landed. Unit and
    /// WidthForEdit describe the edit box of the value.
    /// </summary>
    public class InspectorItemMutableAudioComboSliderA : InspectorItemComboSliderA
    {
        private bool _isChanging;

        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(InspectorItemMutableAudioComboSliderA), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty WidthForEditProperty =
            DependencyProperty.Register("WidthForEdit", typeof(double), typeof(InspectorItemMutableAudioComboSliderA), new FrameworkPropertyMetadata(double.NaN));

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public double WidthForEdit
        {
            get { return (double)GetValue(WidthForEditProperty); }
            set { SetValue(WidthForEditProperty, value); }
        }

        public event AudioComboMouseButtonEventHandler KnobLeftButtonUp;
        public event AudioComboMouseButtonEventHandler KnobLeftButtonClick;
        public event Action OnStartChanging;
        public event Action OnStopChanging;

        /// <summary>
        /// True while the value is being edited (as text).
        /// </summary>
        public bool IsEditing { get; private set; }

        public void SetEditingState(bool isEditing)
        {
            IsEditing = isEditing;
        }

        public void StartChangingInvoke()
        {
            _isChanging = true;
            if (OnStartChanging != null)
                OnStartChanging();
        }

        public void StopChangingInvoke()
        {
            _isChanging = false;
            if (OnStopChanging != null)
                OnStopChanging();
        }

        private AudioComboKnobClickedArea GetArea(MouseButtonEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;
            while (element != null && element != this)
            {
                if (element is Thumb)
                    return AudioComboKnobClickedArea.Knob;
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            }
            return AudioComboKnobClickedArea.MidiKnob;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (KnobLeftButtonClick != null)
                KnobLeftButtonClick(this, new AudioComboMouseButtonEventArgs(e.ClickCount, GetArea(e)));
            if (!_isChanging)
                StartChangingInvoke();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (_isChanging)
                StopChangingInvoke();
            if (KnobLeftButtonUp != null)
                KnobLeftButtonUp(this, new AudioComboMouseButtonEventArgs(e.ClickCount, GetArea(e)));
        }
    }

    /// <summary>
    /// The items panel of the timeline's track header tree: the track headers one below the
    /// other.
    /// </summary>
    public class VerticalCustomStackPanel : StackPanel
    {
    }

    /// <summary>
    /// The text box of the application's dialogs and panels.
    /// </summary>
    public class BraverenTextBox : TextBox
    {
    }
}

namespace Braveren.AppFramework.WPF.ProtoView
{
    /// <summary>
    /// Shows the view that the model-view manager builds for a model (ViewModel).
    /// </summary>
    public class ViewContainer : ContentControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IModel), typeof(ViewContainer), new FrameworkPropertyMetadata(null, OnViewModelChanged));

        private IView _view;

        public IModel ViewModel
        {
            get { return (IModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewContainer container = (ViewContainer)d;
            if (container._view != null)
            {
                container._view.Shutdown();
                container._view = null;
            }
            IModel model = e.NewValue as IModel;
            container._view = model != null ? ModelViewManager.GetView(model) : null;
            container.Content = container._view != null ? container._view.UIElement : null;
        }
    }
}

namespace Braveren.AppFramework.WPF.Translation
{
    /// <summary>
    /// {Translate 'text'} gives the text; {Translate '!:key'} the localized string of the key.
    /// With a binding path as second argument the value applies only while the bound flag is
    /// true (otherwise the type's default), converted to ValueType (e.g. Double).
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class TranslateExtension : MarkupExtension
    {
        private const string KeyPrefix = "!:";

        public TranslateExtension(string text)
        {
            Text = text;
        }

        public TranslateExtension(string text, string path)
        {
            Text = text;
            Path = path;
        }

        public string Text { get; set; }
        public string Path { get; set; }
        public bool FlushStringDefinitions { get; set; }
        public string ValueType { get; set; }
        public string OutType { get; set; }

        private object GetValue()
        {
            string text = Text ?? string.Empty;
            if (text.StartsWith(KeyPrefix, StringComparison.Ordinal))
                text = StringTranslator.GetString(text.Substring(KeyPrefix.Length));
            if (ValueType == "Double")
                return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            return text;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            object value = GetValue();
            if (string.IsNullOrEmpty(Path))
                return value;

            object otherwise = value is double ? (object)0.0 : null;
            var binding = new System.Windows.Data.Binding(Path)
            {
                Converter = new FlagToValueConverter(value, otherwise),
                FallbackValue = otherwise
            };
            return binding.ProvideValue(serviceProvider);
        }

        private class FlagToValueConverter : System.Windows.Data.IValueConverter
        {
            private readonly object _value;
            private readonly object _otherwise;

            public FlagToValueConverter(object value, object otherwise)
            {
                _value = value;
                _otherwise = otherwise;
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return (value is bool && (bool)value) ? _value : _otherwise;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Converts a value to a bool (and back).
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(object), typeof(bool))]
    public class ValuePropertyBoolConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The name of the mapped value property and the key of the values it maps; they describe
        /// the converter's resource and take no part in the conversion.
        /// </summary>
        public string PropertyName { get; set; }
        public string PropertyValues { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && System.Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
