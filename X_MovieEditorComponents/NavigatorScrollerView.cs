/*
 * Hosts a NavigatorScrollerViewControl built from the given model in the constructor, and
 * re-points the control's DataContext whenever Model is assigned. Shutdown detaches the control's
 * data context and bindings, drops the control, then runs the base shutdown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class NavigatorScrollerView : Braveren.AppFramework.WPF.View, IPublicInterface
	{
        private NavigatorScrollerViewControl _UserControl = null;

        public string Description
        {
            get { return "Navigator Scroller View"; }
        }
		#region IView Implementations

		public override string ViewName
		{
			get { return "Navigator Scroller"; }
		}

		public override Braveren.AppFramework.WPF.IModel Model
		{
			set
			{
				base.Model = value;
				// This setter dereferences the control, so Model must not be assigned after
				// Shutdown has nulled it.
				_UserControl.DataContext = Model;
			}
		}

		public override System.Windows.FrameworkElement UIElement
		{
			get { return _UserControl; }
		}

        public override void CreateChildViews()
        {
        }

		#endregion

		#region Public methods

		public NavigatorScrollerView( IModel model )
		{
			_UserControl = new NavigatorScrollerViewControl( model );
		}

		#endregion

		#region Shutdown

		public override void Shutdown()
		{
			// After the first Shutdown the field is null, so a repeated call goes straight to the
			// base shutdown.
			if (_UserControl != null)
			{
				_UserControl.DataContext = null;

				BindingOperations.ClearAllBindings(_UserControl);

				_UserControl = null;
			}

			base.Shutdown();
		}
		#endregion
	}
}
