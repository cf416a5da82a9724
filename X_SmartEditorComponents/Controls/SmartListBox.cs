using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// List box of the audio box: its items report clicks and double-clicks to the box.
    /// </summary>
    public class SmartListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MyListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MyListBoxItem;
        }
    }

    /// <summary>
    /// List box item that raises MouseLeftButtonClick (or MouseLeftButtonDClick on a double-click)
    /// before it selects itself; a handler that sets RejectMouseUpBehaviour keeps it from selecting
    /// itself for that click.
    /// </summary>
    public class MyListBoxItem : ListBoxItem
    {
        public static readonly RoutedEvent MouseLeftButtonClickEvent = EventManager.RegisterRoutedEvent(
            "MouseLeftButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyListBoxItem));

        public static readonly RoutedEvent MouseLeftButtonDClickEvent = EventManager.RegisterRoutedEvent(
            "MouseLeftButtonDClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyListBoxItem));

        public bool RejectMouseUpBehaviour { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(e.ClickCount > 1 ? MouseLeftButtonDClickEvent : MouseLeftButtonClickEvent, this));
            if (RejectMouseUpBehaviour)
            {
                RejectMouseUpBehaviour = false;
                e.Handled = true;
                return;
            }
            base.OnMouseLeftButtonDown(e);
        }
    }
}
