/*
 * Keeps one control-panel object that other components reach through the published control-panel
 * interface, and files their registrations into one shared ControlPanelMainModel. Register adds
 * the given model as a nested model and then records it under its category and subcategory.
 * Unregister removes that record. Both calls catch any exception, write it to the debug log and
 * still return true, so callers cannot detect a failure from the return value.
 */
using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Api = Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	public sealed class ControlPanel : Api.IControlPanel, IPublicInterface
	{
		/// <summary>
		/// Built once, when the type is first used. The constructor is private, so every caller
		/// shares this instance and its model.
		/// </summary>
		private static readonly ControlPanel _instance = new ControlPanel();
		private ControlPanelMainModel _model = new ControlPanelMainModel();
		
		public	ControlPanelMainModel Model	{ get { return _model; } }

		// singleton
		public static ControlPanel Instance	{ get { return _instance; } }

		//---------------------------------------------------------------------
		
		private ControlPanel()
		{ }


		//---------------------------------------------------------------------
		// IControlPanel:

		public string Description
								{ get { return StringTranslator.GetString("ControlPanel Title"); } }

		public bool Register(int priority, string category, string subCategory, int prioWithinSubcategory, IModel model, string header, Api.ILinkedToolTip linkedTooltipholder = null)
		{
			try
			{
				_model.AddNestedModel(model);
				_model.AddCategory(priority, category, subCategory, prioWithinSubcategory, model, header, linkedTooltipholder);
			}
			catch (Exception e)
			{
				ResDebug.wPrintf(10, 6, string.Format("ControlPanel::Register(priority: {0}, category: {1}, subCategory: {2}) EXCEPTION {3}\n", priority, category, subCategory, e));
			}

			return true;
		}


		public bool Unregister(int priority, string category, string subCategory, int prioWithinSubcategory, IModel model)
		{
			try
			{
				_model.RemoveCategory(priority, category, subCategory, prioWithinSubcategory, model);
			}
			catch (Exception e)
			{
				ResDebug.wPrintf(10, 6, string.Format("ControlPanel::Unregister(priority: {0}, category: {1}, subCategory: {2}) EXCEPTION {3}\n", priority, category, subCategory, e));
			}

			return true;
		}
	}
}
