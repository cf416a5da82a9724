/*
 * Shows an InspectorControlPanelModel: each time a model is assigned, its property bag goes to an
 * InspectorViewControl and the model's OnActivate is called.
 */
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	public class InspectorView : View
	{
		private InspectorViewControl _userControl;
		private InspectorControlPanelModel _model;

		//---------------------------------------------------------------------
		public InspectorView()
		{
			_userControl = new InspectorViewControl();
		}

		//---------------------------------------------------------------------
		public override FrameworkElement UIElement
		{
			get { return _userControl; }
		}

		public override string ViewName
		{
			get { return "Inspector View"; }
		}

		public override IModel Model
		{
			set
			{
				base.Model = value;

				_model = value as InspectorControlPanelModel;

				// The bag is copied over once, here, so a later change of the model's PropertyBag
				// does not reach the control.
				_userControl.PropertyBag = _model.PropertyBag;
				_model.OnActivate();
			}
		}
	}
}
