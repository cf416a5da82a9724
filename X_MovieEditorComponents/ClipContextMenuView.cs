/*
 * Presents the shared clip context menu instance as a view, and binds that menu to this view
 * before it opens.
 */
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class ClipContextMenuView : BaseContextMenuView
	{
		public override ContextMenu MenuElement
		{
			get { return ClipContextMenu.Instance; }
		}

		public override string ViewName
		{
			get { return "ClipContextMenuView"; }
		}

		public override void PrepareOpen()
		{
			MenuElement.DataContext = this;
		}

		public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A changed ClipModel rebinds the menu to this view; other property names are
				// ignored.
				case "ClipModel":
					PrepareOpen();
					break;
			}
		}
	}
}
