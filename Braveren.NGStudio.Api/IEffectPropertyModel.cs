using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	/// <summary>
	/// Value bag model shared by effect and property editors; CurrentPos is the time at which
	/// values are read and written.
	/// </summary>
	public interface IEffectPropertyModel : IModel, INotifyPropertyChanged, IPublicInterface
	{
		MTime CurrentPos { get; set; }

		// VALUE BAG FOR EFFECTS AND PROPERTIES
		ValuePropertyBag TheBag { get; }

		event EffectParametersChangedEventHandler EffectParametersChanged;
		/// <summary>
		/// Two kinds of parameter change notification; subscribers should choose one of them.
		/// </summary>
		event EffectParametersChanged2EventHandler EffectParametersChanged2;

		void UpdateValues(IOperatorProperty iOperatorProperty); // pass final settings to effect
		void ResetToDefault();

		event System.Action<string> GroupExpanded; // triggered when an expander gets opened by the user; used to make sure expanded groups are visible on smaller screens

		event PropertyCreatedHandler DefaultPropertyCreated;
		event PropertyQueriedHander PropertyQueried;
		event PropertySettedHandler PropertySetted;

		/// <summary>
		/// Parameters with these IDs are left out of the bag.
		/// </summary>
		int[] IgnoreParameterIDs { get; set; }

		/// <summary>
		/// Returns the presets after applying the filter given to SetRealPresetsFilter.
		/// </summary>
		IList<IOperatorPreset> GetRealPresets();
		void SetRealPresetsFilter(List<int> filter_presets_ids);

		/// <summary>
		/// Finds the preset name that matches the current parameters.
		/// </summary>
		string RefreshPresetNameFromParameters(IOperatorProperty iEP, IEffectManager iEM);

		/// <summary>
		/// One flag per expander group, in group order, so the states can be saved and restored.
		/// </summary>
		IList<bool> GetExpandedStates();
		void SetExpandedStates(IList<bool> states);
	}
}
