using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A button that shows a state set by its owner (States.UnChecked or States.Checked, or any
    /// other number the owner's template knows) and carries a Value for its template.
    /// </summary>
    public class StateButton : Button
    {
        public enum States
        {
            UnChecked = 0,
            Checked = 1
        }

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(int), typeof(StateButton),
            new FrameworkPropertyMetadata((int)States.UnChecked, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(StateButton), new FrameworkPropertyMetadata(null));

        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty HighlightWhenCheckedProperty =
            DependencyProperty.Register("HighlightWhenChecked", typeof(bool), typeof(StateButton), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Whether the button's template highlights it while it is checked.
        /// </summary>
        public bool HighlightWhenChecked
        {
            get { return (bool)GetValue(HighlightWhenCheckedProperty); }
            set { SetValue(HighlightWhenCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(StateButton),
                new FrameworkPropertyMetadata(false, (d, e) => ((StateButton)d).State = (int)((bool)e.NewValue ? States.Checked : States.UnChecked)));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(StateButton),
                new FrameworkPropertyMetadata(false, (d, e) => ((StateButton)d).UpdateActiveState()));

        public static readonly DependencyProperty TextOnProperty =
            DependencyProperty.Register("TextOn", typeof(string), typeof(StateButton), new FrameworkPropertyMetadata(null, (d, e) => ((StateButton)d).UpdateActiveState()));

        public static readonly DependencyProperty TextOffProperty =
            DependencyProperty.Register("TextOff", typeof(string), typeof(StateButton), new FrameworkPropertyMetadata(null, (d, e) => ((StateButton)d).UpdateActiveState()));

        public static readonly DependencyProperty TextToToolTipMappingProperty =
            DependencyProperty.Register("TextToToolTipMapping", typeof(string), typeof(StateButton), new FrameworkPropertyMetadata(null, (d, e) => ((StateButton)d).UpdateActiveState()));

        /// <summary>
        /// The button's state as a flag (Checked when true).
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Like IsChecked, and the button shows TextOn or TextOff for it.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public string TextOn
        {
            get { return (string)GetValue(TextOnProperty); }
            set { SetValue(TextOnProperty, value); }
        }

        public string TextOff
        {
            get { return (string)GetValue(TextOffProperty); }
            set { SetValue(TextOffProperty, value); }
        }

        /// <summary>
        /// "on=key;off=key": the string keys of the tool tips for the active and the inactive
        /// state (the first entry is the active one).
        /// </summary>
        public string TextToToolTipMapping
        {
            get { return (string)GetValue(TextToToolTipMappingProperty); }
            set { SetValue(TextToToolTipMappingProperty, value); }
        }

        private void UpdateActiveState()
        {
            State = (int)(IsActive ? States.Checked : States.UnChecked);
            if (TextOn != null || TextOff != null)
                Content = IsActive ? TextOn : TextOff;
            if (!string.IsNullOrEmpty(TextToToolTipMapping))
            {
                string[] entries = TextToToolTipMapping.Split(';');
                string entry = IsActive ? entries[0] : entries[entries.Length > 1 ? 1 : 0];
                int separator = entry.IndexOf('=');
                ToolTip = StringTranslator.GetString(separator >= 0 ? entry.Substring(separator + 1) : entry);
            }
        }
    }

    /// <summary>
    /// The values a StateButton's template shows for its states: normal, on, off, mouse over and
    /// mouse down (image paths, for example).
    /// </summary>
    public class StateValue
    {
        public object Value { get; set; }
        public object OnValue { get; set; }
        public object OffValue { get; set; }
        public object MouseOverValue { get; set; }
        public object MouseDownValue { get; set; }
    }

    /// <summary>
    /// The colour model buttons of BraverenColorPicker.
    /// </summary>
    public class BraverenColorPickerStateButton : StateButton
    {
    }

    /// <summary>
    /// A slider whose thumb jumps to the clicked point and follows the mouse, rather than stepping.
    /// </summary>
    public class SmoothSlider : Slider
    {
        public SmoothSlider()
        {
            IsMoveToPointEnabled = true;
        }
    }

    /// <summary>
    /// The list of gradient stops in BraverenColorPicker. ListBoxChanged tells the picker that the
    /// stops themselves changed (added, removed or replaced).
    /// </summary>
    public class GradientListBox : ListBox
    {
        public static readonly RoutedEvent ListBoxChangedEvent =
            EventManager.RegisterRoutedEvent("ListBoxChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GradientListBox));

        public event RoutedEventHandler ListBoxChanged
        {
            add { AddHandler(ListBoxChangedEvent, value); }
            remove { RemoveHandler(ListBoxChangedEvent, value); }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            RaiseEvent(new RoutedEventArgs(ListBoxChangedEvent, this));
        }
    }
}
