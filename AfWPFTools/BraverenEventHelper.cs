using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Event extender for braveren event helper
    /// </summary>
    public static class BraverenEventHelper
    {
        /// <summary>
        /// MouseRightButtonVisible property.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty IsMouseRightButtonUpVisibleProperty =
            DependencyProperty.RegisterAttached("IsMouseRightButtonUpVisible", typeof(Boolean), typeof(BraverenEventHelper), new PropertyMetadata(true, EventVisibleChanged));

        /// <summary>
        /// Method that gets the MouseRightButtonUp event should be reserved and follow up.
        /// </summary>
        /// <param name="obj">dependency object</param>
        /// <returns>true or false</returns>
        public static Boolean GetIsMouseRightButtonUpVisible(DependencyObject obj)
        {
            // A null element is treated as visible, matching the property default.
            if (obj == null)
                return true;

            return (Boolean)obj.GetValue(IsMouseRightButtonUpVisibleProperty);
        }

        /// <summary>
        /// Method that sets the MouseRightButtonUp event should be reserved or give up
        /// </summary>
        /// <param name="obj">dependency object</param>
        /// <param name="value">is MouseRightButtonUp event should be remained</param>
        public static void SetIsMouseRightButtonUpVisible(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsMouseRightButtonUpVisibleProperty, value);
        }

        /// <summary>
        /// Property changed callback that hooks the MouseRightButtonUp handler to the element.
        /// </summary>
        /// <param name="d">dependency object.</param>
        /// <param name="e">dependency property changed event args.</param>
        public static void EventVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement target))
            {
                return;
            }
            // Any change, including back to true, only makes sure the handler is attached once;
            // removing first prevents duplicates.
            AddTargetHandlers(target);
        }

        private static void AddTargetHandlers(FrameworkElement e)
        {
            e.MouseRightButtonUp -= OnMouseRightButtonUp;
            e.MouseRightButtonUp += OnMouseRightButtonUp;
        }

        private static void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is UIElement ui)) return;

            // Pass-through happens only when the property is false.
            if (GetIsMouseRightButtonUpVisible(ui))
            {
                return;
            }

            // Collapsing removes the element from hit testing so the replayed mouse-up reaches the
            // control beneath it.
            ui.Visibility = Visibility.Collapsed;
            e.Handled = true;

            // The trick here is to fast hide the current control, reflect the top control, and then recover the current control.
            // So that the menu could be reflected within one time.
            ui.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                // The replay reuses the original device, time stamp and button, sent as a plain
                // MouseUp.
                MouseButtonEventArgs mouseEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp,
                    e.ChangedButton) { RoutedEvent = Mouse.MouseUpEvent };
                InputManager.Current.ProcessInput(mouseEvent);
                // Visibility is restored only after the replayed input has been processed.
                ui.Visibility = Visibility.Visible;
            }));
        }
    }
}
