/*
 * Wraps a GroupTreeViewControl as a view named "GroupTree". The control is built from the model
 * given at construction, and Configure hands filter UI hints on to it. Setting Model rebinds the
 * control's DataContext before the base view stores the model.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class GroupTreeView : View
	{
		private GroupTreeViewControl _viewControl;

		public GroupTreeView(IModel model)
		{
			// A model that is not a GroupTreeModel reaches the control as null.
			this._viewControl = new GroupTreeViewControl(model as GroupTreeModel);
		}

		#region View overrides

		public override string ViewName
		{
			get
			{
				return "GroupTree";
			}
		}

		public override System.Windows.FrameworkElement UIElement
		{
			get
			{
				return this._viewControl;
			}
		}

		public void Configure(CustomFilterUiHints config)
		{
			this._viewControl.Configure(config);
		}

		#endregion

		public override IModel Model
		{
			set
			{
				if (_viewControl.DataContext != value)
				{
					_viewControl.DataContext = value;
				}
				base.Model = value;
			}
		}
	}
}
