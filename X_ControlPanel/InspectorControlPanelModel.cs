/*
 * Base for settings pages shown as inspectors in the control panel. A subclass supplies an Id and
 * sets PropertyBag, whose values are stored as an XML string in the "ControlPanel" section under
 * "InspectorModel_" plus the Id. Setting the bag reads the saved values into it at once. Apply
 * writes them, cancel reads them back, and each then calls OnClose.
 */
using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	public abstract partial class InspectorControlPanelModel : Model, IApplyCancel
	{
		private ValuePropertyBag				_propertyBag;
		private ISettings						_settings;
		public abstract Guid Id { get; }

		//---------------------------------------------------------------------
		public InspectorControlPanelModel()
		{
			// Fetched once at construction. If no settings service is published, reads and writes
			// return false and leave the bag as it is.
			_settings = PublicInterface.Get<ISettings>();
		}

		public ValuePropertyBag PropertyBag
		{
			get
			{
				return _propertyBag;
			}
			protected set
			{
				_propertyBag = value;
				ReadSettings();
			}
		}

		//---------------------------------------------------------------------
		// IApplyCancel support
		public virtual bool ApplyChanges()
		{
			bool ret = WriteSettings();

			OnClose(true);

			return ret;
		}

		public virtual bool CancelChanges()
		{
			bool ret = ReadSettings();
			
			OnClose(false);
			
			return ret;
		}

		//---------------------------------------------------------------------
		public virtual void OnActivate()
		{ }

		public virtual void OnClose(bool apply)
		{ }

		//---------------------------------------------------------------------
		private bool ReadSettings()
		{
			if(_settings==null)
				return false;
			// PropertyBag must be set before this runs, because the bag is dereferenced here. The
			// stored string is merged into the bag rather than replacing it.
			string bag = _settings.ReadSettingString("ControlPanel", "InspectorModel_" + Id.ToString(), _propertyBag.XMLValueTree);
			_propertyBag.XMLMerge(bag);
			return true;
		}
	
		//---------------------------------------------------------------------
		private bool WriteSettings()
		{
			if(_settings==null)
				return false;
			return _settings.WriteSettingString("ControlPanel", "InspectorModel_" + Id.ToString(), _propertyBag.XMLValueTree);
		}
	}
}
