/*
 * Turns a toggle button into a drop-down: a click opens an attached context menu at a chosen
 * placement, and the checked state follows whether that menu is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF {
	public class DropDownMenuButton : ToggleButton {
		#region Fields
		/// <summary>
		/// PlacementMode defaults to Bottom, and PlacementTarget has no default target.
		/// </summary>
		public static readonly DependencyProperty DropDownMenuProperty = DependencyProperty.Register("DropDownMenu", typeof(ContextMenu), typeof(DropDownMenuButton), new UIPropertyMetadata(null));
		public static readonly DependencyProperty PlacementModeProperty = DependencyProperty.Register("PlacementMode", typeof(PlacementMode), typeof(DropDownMenuButton), new FrameworkPropertyMetadata(PlacementMode.Bottom));
		public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(DropDownMenuButton), new FrameworkPropertyMetadata());
		#endregion Fields

		public DropDownMenuButton() {
			// Binding IsChecked to the menu's IsOpen, with the button itself as source, keeps the
			// checked look in step with the menu, including when the menu closes by itself.
			var binding = new Binding("DropDownMenu.IsOpen") {
				Source = this
			};
			SetBinding(IsCheckedProperty, binding);
		}

		#region Properties
		/// <summary>
		/// Gets or sets a drop down.
		/// </summary>
		public ContextMenu DropDownMenu {
			get {
				return (ContextMenu)GetValue(DropDownMenuProperty);
			}
			set {
				SetValue(DropDownMenuProperty, value);
			}
		}
		/// <summary>
		/// Gets or sets the preferred placement of a drop down.
		/// </summary>
		public PlacementMode PlacementMode {
			get {
				return (PlacementMode)GetValue(PlacementModeProperty);
			}
			set {
				SetValue(PlacementModeProperty, value);
			}
		}
		/// <summary>
		/// Gets or sets the element that is used to determine the drop down's placement.
		/// </summary>
		public UIElement PlacementTarget {
			get {
				return (UIElement)GetValue(PlacementTargetProperty);
			}
			set {
				SetValue(PlacementTargetProperty, value);
			}
		}
		#endregion Properties

		#region Overrided Properties
		/// <summary>
		/// Replaces the toggle behavior: instead of flipping IsChecked, it opens the menu, which
		/// the binding then shows as checked. It does nothing when no menu is set.
		/// </summary>
		protected override void OnClick() {
			var dropDown = DropDownMenu;
			if (dropDown != null) {
				// Falls back to the button itself when no target is set.
				if (PlacementTarget == null) {
					dropDown.PlacementTarget = this;
				} else {
					dropDown.PlacementTarget = PlacementTarget;
				}
				dropDown.Placement = PlacementMode;
				dropDown.IsOpen = true;
			}
		}
		#endregion Properties
	}
}
