/*
 * A context menu that builds its entries when it opens: on Opened it takes the element it was
 * placed on, a BrowserItemControlBase, and passes itself to that control's FillActionMenu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;

using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetDb;

using Braveren.TaltaNia;
using Braveren.AppFramework;



namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Context menu for the library item.
	/// </summary>
	public class LibraryItemContextMenu : ContextMenu
	{
		public LibraryItemContextMenu()
		{
			// The handler is attached once, in the constructor, so the item control is asked to
			// fill the menu again on every open.
			Opened += this.OnItemContextMenuOpened;
		}

		void OnItemContextMenuOpened(object sender, RoutedEventArgs e)
		{
			Dbg.Traceln("LibraryItemContextMenu.OnItemContextMenuOpened()");
			ContextMenu contextMenu = sender as ContextMenu;

			BrowserItemControlBase itemControl = contextMenu.PlacementTarget as BrowserItemControlBase;
 
			// Call virtualized menu creation callback
			itemControl.FillActionMenu(contextMenu);
           
        }






	}
}
