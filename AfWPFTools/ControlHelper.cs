/*
 * Two static helpers for WPF elements. One compares a dependency property's current value with its
 * metadata default for that object. The other switches off tab and directional keyboard navigation
 * on an element.
 */
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	public static class ControlHelper
	{
		public static bool HasDefaultValue(DependencyProperty dp, DependencyObject d, FrameworkElement fe, FrameworkContentElement fce)
		{
			// Metadata is looked up for the concrete type of d, so a default overridden for that
			// type is the one compared.
			var metadata = dp.GetMetadata(d);
			object value = d.GetValue(dp);
			return value == metadata.DefaultValue;
		}

		public static bool DisableKeyboardNavigation(bool bTab, bool bDirectional, UIElement ui)
		{
			// A null element returns false and changes nothing; otherwise the result is always
			// true.
			if (ui == null) return false;


			if (bTab)
			{
				KeyboardNavigation.SetTabNavigation(ui, KeyboardNavigationMode.None);
				KeyboardNavigation.SetControlTabNavigation(ui, KeyboardNavigationMode.None);
			}
			if (bDirectional)
			{
				KeyboardNavigation.SetDirectionalNavigation(ui, KeyboardNavigationMode.None);

				//update the directional keys not to pass to the parents
				ModelCommand mc = new ModelCommand(null, null);

				// One command instance backs all seven key bindings, and each call appends another
				// full set.
				KeyGesture kg = new KeyGesture(Key.Up);
				KeyBinding kb = new KeyBinding(mc, kg);
				ui.InputBindings.Add(kb);

				kg = new KeyGesture(Key.Right);
				kb = new KeyBinding(mc, kg);
				ui.InputBindings.Add(kb);

				kg = new KeyGesture(Key.Down);
				kb = new KeyBinding(mc, kg);
				ui.InputBindings.Add(kb);

				kg = new KeyGesture(Key.Left);
				kb = new KeyBinding(mc, kg);
				ui.InputBindings.Add(kb);

				kg = new KeyGesture(Key.Home);
				kb = new KeyBinding(mc, kg);
				ui.InputBindings.Add(kb);

				kg = new KeyGesture(Key.End);
				kb = new KeyBinding(mc, kg);
				ui.InputBindings.Add(kb);

				kg = new KeyGesture(Key.Tab, ModifierKeys.Shift);
				kb = new KeyBinding(mc, kg);
				ui.InputBindings.Add(kb);
			}

			return true;
		}
	}

}
