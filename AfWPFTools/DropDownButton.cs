/*
 * Toggle button that opens and closes an attached Popup. Its IsChecked is bound two-way to its own
 * DropDownPopup.IsOpen, so toggling opens the popup and a popup closing by itself unchecks the
 * button. Each change to the popup, PlacementMode or PlacementTarget copies the placement settings
 * onto the popup, and a click does so again just before toggling. A click toggles only if a left
 * mouse press reached this button first; without that press OnClick does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public class DropDownButton : ToggleButton
    {
        public DropDownButton()
        {
            // The path is resolved against the button itself, so the binding follows whichever
            // Popup is later assigned to DropDownPopup.
            Binding binding = new Binding("DropDownPopup.IsOpen");
            binding.Source = this;

            SetBinding(ToggleButton.IsCheckedProperty, binding);
        }

        #region State 

        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(bool), typeof(DropDownButton), new UIPropertyMetadata(false));
        
        #endregion

        #region DropDownPopup + Placement

        public Popup DropDownPopup
        {
            get { return (Popup)GetValue(DropDownPopupProperty); }
            set { SetValue(DropDownPopupProperty, value);  }
        }

        public static readonly DependencyProperty DropDownPopupProperty =
            DependencyProperty.Register("DropDownPopup", typeof(Popup), typeof(DropDownButton), new UIPropertyMetadata(OnDropDownPropertyChanged));

        private static void OnDropDownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on DropDownButton properties, so d is always this
            // type here.
            DropDownButton downButton = d as DropDownButton;

            downButton.UpdatePlacement();
        }

        public PlacementMode PlacementMode
        {
            get { return (PlacementMode)GetValue(PlacementModeProperty); }
            set { SetValue(PlacementModeProperty, value); }
        }

        public static readonly DependencyProperty PlacementModeProperty =
            DependencyProperty.Register("PlacementMode", typeof(PlacementMode), typeof(DropDownButton), 
                                         new FrameworkPropertyMetadata(PlacementMode.Bottom, OnPlacementModePropertyChanged));

        private static void OnPlacementModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton downButton = d as DropDownButton;

            downButton.UpdatePlacement();
        }

        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(DropDownButton),
                                         new FrameworkPropertyMetadata(OnPlacementTargetPropertyChanged));

        private static void OnPlacementTargetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton downButton = d as DropDownButton;

            downButton.UpdatePlacement();
        }

        #endregion

        #region Mouse Handling

        private bool _openOnClick = false;

        /// <summary>
        /// The preview event runs before the Click that the same press produces, so the flag is
        /// already set when OnClick checks it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            _openOnClick = true;
        }

        protected override void OnClick()
        {
            // Only a click preceded by a left press here toggles the button. Activation without
            // such a press, for example from the keyboard, skips base.OnClick and leaves IsChecked
            // as it is.
            if (_openOnClick)
            {
                // Placement is refreshed first, so the popup opens against the current target and
                // mode.
                UpdatePlacement();

                base.OnClick();
            }

            // Cleared on every click, so each later click needs a new press.
            _openOnClick = false;
        }

        private void UpdatePlacement()
        {
            if (DropDownPopup != null)
            {
                // With no PlacementTarget set, the popup is placed relative to the button itself.
                DropDownPopup.PlacementTarget = PlacementTarget == null ? this : PlacementTarget;
                DropDownPopup.Placement = PlacementMode;
            }
        }
        #endregion
    }
}
