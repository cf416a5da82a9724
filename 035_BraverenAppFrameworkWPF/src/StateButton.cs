using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A button that shows a state set by its owner (States.UnChecked or States.Checked, or any
    /// other number the owner's template knows) and carries a Value for its template.
    /// </summary>
    public partial class StateButton : Button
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
