using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// CheckableComboBox implements a multi select ComboBox.
    /// </summary>
    public class CheckableComboBox : ComboBox
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckableComboBox),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Stored only as a dependency property; this class never reads it, so any effect comes
        /// from the template or bindings.
        /// </summary>
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(Geometry), typeof(CheckableComboBox),
            new UIPropertyMetadata(null));

        public Geometry Icon
        {
            get => (Geometry)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// Called when applying a style to the control. Focus capturing for popup closing added. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Unhooking the previous popup first keeps a reapplied template from leaving the
            // handler attached to a stale popup or attached twice.
            if (popup != null)
                popup.Opened -= Opened;

            base.OnApplyTemplate();
            popup = Template.FindName("PART_Popup", this) as Popup;
            if (popup != null)
                popup.Opened += Opened;
        }

        /// <summary>
        /// Briefly captures the mouse on the first item container when the popup opens
        /// </summary>
        private void Opened(object sender, EventArgs e)
        {
            // Capturing and at once releasing the mouse on the first container moves capture away
            // from the combo box when the popup opens. Nothing happens while no container is
            // generated for index 0, such as for an empty list.
            FrameworkElement child = ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
            if (child != null)
            {
                child.CaptureMouse();
                Mouse.Capture(null);
            }
        }

        private Popup popup;
    }
}
