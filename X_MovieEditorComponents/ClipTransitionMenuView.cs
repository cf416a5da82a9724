/*
 * Uses the menu returned by ClipTransitionContextMenu.Instance as this view's menu, and sets its
 * DataContext to this view before opening and again whenever the model reports a change to
 * ClipModel.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class ClipTransitionMenuView : BaseContextMenuView
	{
		public override string ViewName
		{
			get { return "ClipTransitionsMenuItemView"; }
		}

		public override ContextMenu MenuElement
		{
			get { return ClipTransitionContextMenu.Instance; }
		}

		public override void PrepareOpen()
		{
			MenuElement.DataContext = this;
		}

		public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "ClipModel":
					PrepareOpen();
					break;
			}
		}
	}
}
