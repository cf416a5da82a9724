using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public partial class StateButton
    {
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
}
