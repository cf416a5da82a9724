using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Braveren.AppFramework;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// WPF Treeview that uses group tree view items as containers and ignores Shift+Tab.
	/// </summary>
	class DoubleClickTreeView : TreeView
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			// Every generated item container is a GroupTreeViewItem.
			return new GroupTreeViewItem();

		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				// prevent tab being moved onto item selector
				if ((Keyboard.IsKeyDown(Key.LeftShift)) ||
					(Keyboard.IsKeyDown(Key.RightShift)))
				{
					return;
				}
			}

			base.OnKeyDown(e);
		}







	}
}
