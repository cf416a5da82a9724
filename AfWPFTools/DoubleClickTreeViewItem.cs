/*
 * Makes a tree item toggle its expansion when its header is double-clicked, and makes each item it
 * generates the same kind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF {
	public class DoubleClickTreeViewItem : TreeViewItem {
		UIElement _headerPresenter;

		protected override DependencyObject GetContainerForItemOverride() {
			return new DoubleClickTreeViewItem();
		}

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			// Stays null if the template has no PART_Header, and then double clicks never toggle.
			_headerPresenter = GetTemplateChild("PART_Header") as UIElement;
		}

		protected override void OnMouseDoubleClick(MouseButtonEventArgs e) {
			base.OnMouseDoubleClick(e);
			// Only the item whose header is under the pointer toggles, and it marks the event
			// handled.
			if ((_headerPresenter != null) && _headerPresenter.IsMouseOver) {
				IsExpanded = !IsExpanded;
				e.Handled = true;
			}
		}
	}
}
