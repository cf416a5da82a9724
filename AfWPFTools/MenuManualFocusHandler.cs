/*
 * Restores keyboard focus after menu use, for elements that opt in through the
 * IsManualFocusRestore attached property. Turning the property on subscribes the element's preview
 * focus events, and because preview events tunnel, the element also sees focus changes among its
 * descendants. When focus first enters a MenuItem, the element it left is stored in a private
 * attached property. When focus later leaves menu items for anything else, that move is cancelled
 * and the stored element is focused instead.
 */
namespace Braveren.AppFramework.WPF
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public class MenuManualFocusHandler
	{
		public static readonly DependencyProperty IsManualFocusRestoreProperty =
			DependencyProperty.RegisterAttached("IsManualFocusRestore", typeof(bool), typeof(MenuManualFocusHandler),
			new PropertyMetadata(IsManualFocusRestoreChanged));

		public static bool GetIsManualFocusRestore(DependencyObject d)
		{
			return (bool)d.GetValue(IsManualFocusRestoreProperty);
		}

		public static void SetIsManualFocusRestore(DependencyObject d, bool value)
		{
			d.SetValue(IsManualFocusRestoreProperty, value);
		}

		private static readonly DependencyProperty FocusDestinationProperty =
			DependencyProperty.RegisterAttached("FocusDestination", typeof(UIElement), typeof(MenuManualFocusHandler));

		private static void IsManualFocusRestoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = d as UIElement;
			if (element != null) {
				// Only a change of value reaches this callback, so setting true twice does not
				// subscribe twice; elements that are not UIElement are ignored.
				if ((bool)e.NewValue) {
					RegisterElement(element);
				} else {
					UnregisterElement(element);
				}
			}
		}

		private static UIElement GetFocusDestination(DependencyObject d)
		{
			return (UIElement)d.GetValue(FocusDestinationProperty);
		}

		private static void SetFocusDestination(DependencyObject d, UIElement value)
		{
			d.SetValue(FocusDestinationProperty, value);
		}

		private static void RegisterElement(UIElement element)
		{
			element.PreviewGotKeyboardFocus += OnPreviewGotKeyboardFocus;
			element.PreviewLostKeyboardFocus += OnPreviewLostKeyboardFocus;
		}

		private static void UnregisterElement(UIElement element)
		{
			element.PreviewGotKeyboardFocus -= OnPreviewGotKeyboardFocus;
			element.PreviewLostKeyboardFocus -= OnPreviewLostKeyboardFocus;
		}

		private static void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			UIElement element = sender as UIElement;
			if (element == null)
				return;

			// Do not change existing destination
			if (GetFocusDestination(element) != null)
				return;

			// Only the first step into the menu records a target, because the check above keeps an
			// existing one. An OldFocus that is not a UIElement stores null, and then no restore
			// follows.
			if (e.NewFocus is MenuItem) {
				SetFocusDestination(element, e.OldFocus as UIElement);
			}
		}

		private static void OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			UIElement element = sender as UIElement;
			if (element == null)
				return;

			if (e.OldFocus is MenuItem && ! (e.NewFocus is MenuItem)) {
				UIElement destination = GetFocusDestination(element);
				if (destination != null) {
					// Cleared before Focus is called, so the focus change that call causes starts
					// a fresh cycle; Handled cancels the original move to the non-menu element.
					SetFocusDestination(element, null);
					destination.Focus();
					e.Handled = true;
				}
			}
		}
	}
}
