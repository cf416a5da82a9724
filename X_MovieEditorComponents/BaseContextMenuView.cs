/*
 * Adapts a WPF ContextMenu to the View contract. The menu supplied by a subclass becomes the
 * view's UI element, and OnModelChanged runs only when a different model reference is assigned.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public abstract class BaseContextMenuView : View
	{
		public abstract System.Windows.Controls.ContextMenu MenuElement { get; }
		public abstract void PrepareOpen();

		public override System.Windows.FrameworkElement UIElement
		{
			get { return MenuElement; }
		}

		protected virtual void OnModelChanged(IModel oldValue, IModel newValue)
		{
		}

		public override IModel Model
		{
			get
			{
				return base.Model;
			}
			set
			{
				if (base.Model != value)
				{
					IModel oldModel = base.Model;
					base.Model = value;
					// Runs after the base has stored the new model, so an override that reads
					// Model sees the new value.
					OnModelChanged(oldModel, value);
				}
			}
		}

		public override string ViewName
		{
			get { return "BaseContextMenuView"; }
		}
	}
}
