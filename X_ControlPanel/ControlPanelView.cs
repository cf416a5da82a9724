/*
 * Links the control panel models to WPF views. The factory reports a good match for
 * ControlPanelMainModel and InspectorControlPanelModel instances. It builds an InspectorView for
 * the latter and a ControlPanelMainView otherwise. The main view wraps a ControlPanelControl and
 * listens to its model's PropertyChanged events. Each event passes the category list to the
 * control again, except Status changes, which go to ShowError.
 */
using System.Windows;
using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	public class ControlPanelViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)
		{
			// Any model that is not an InspectorControlPanelModel gets the main view; GetRanking
			// reports a mismatch for other model types.
			if (typeof(InspectorControlPanelModel).IsAssignableFrom(model.GetType()))
				return new InspectorView();
			
			return new ControlPanelMainView();
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if(	   !typeof(ControlPanelMainModel).IsAssignableFrom(model.GetType())
				&& !typeof(InspectorControlPanelModel).IsAssignableFrom(model.GetType()))
				return MvRanking.MisMatch;

			return MvRanking.GoodMatch;
		}
	}

	public class ControlPanelMainView : View
	{
		private ControlPanelControl	_userControl;
		private ControlPanelMainModel		_model;

		//---------------------------------------------------------------------
		public ControlPanelMainView()
		{
			_userControl = new ControlPanelControl();
		}
		
		//---------------------------------------------------------------------
		public override void Shutdown()
		{
			// Shut down our subordinate views
			Model = null;
			base.Shutdown();
		}

		//---------------------------------------------------------------------
		public override FrameworkElement	UIElement
															{ get { return _userControl; } }
		
		public override string				ViewName
									{ get { return StringTranslator.GetString("ControlPanel Title"); } }

		public override IModel Model
		{
			set
			{
				base.Model = value;

				// The handler is detached from the old model first, so a replaced model no longer
				// drives this view. Setting null in Shutdown detaches it the same way.
				if (_model != null)
					_model.PropertyChanged -= new PropertyChangedEventHandler(_model_PropertyChanged);

				_model = value as ControlPanelMainModel;

				_userControl.DataContext = Model;

				// Listen for changes in model
				if (_model != null)
				{
					// Our viewmodel will notify the view about some model properties changing
					_model.PropertyChanged += new PropertyChangedEventHandler(_model_PropertyChanged);

					UpdateView();
				}
			}
		}

		/// <summary>
		/// Gets called once to notify this view that it is made visible
		/// Allowing late construction of subordinate views
		/// </summary>
		public override void CreateChildViews()
		{
			return;
		}

		void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Status")
			{
				ShowError();
				return;
			}
			
			UpdateView();
		}
			
		/// <summary>
		/// Passes the model's own list, not a copy, so the control reads the current categories
		/// whenever it next rebuilds.
		/// </summary>
		private void UpdateView()
		{
			_userControl.CategoriesMap = _model.Categories;
		}
		
		public void ShowError()
		{
		}
			
		public void SwitchTo(string category)
		{
			if (category == null)
				return;

			_userControl.SwitchTo(category);
		}
	}
}
