/*
 * Fills the template's preset combo box with video format preset names, leaving out stereoscopic
 * presets unless the feature check reports them enabled.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using System.Windows;
using System.Windows.Controls;

namespace Desktop
{
	public class InspectorItemUseCodec : Control
	{
		static InspectorItemUseCodec()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(InspectorItemUseCodec), new FrameworkPropertyMetadata(typeof(InspectorItemUseCodec)));
		}

		public override void OnApplyTemplate()
		{
			var pixieHandler = PublicInterface.Get<IPixieHandler>();
			bool stereoIsEnabled = pixieHandler.IsFeatureEnabled(PixieFeatureenum.PixieHasStereoscopicFormats);

			ComboBox presetCombobox = this.GetTemplateChild("PART_PresetsCombobox") as ComboBox;
			if (presetCombobox != null)
			{
				// Clearing first keeps names from doubling when the template is applied again.
				presetCombobox.Items.Clear();
				foreach (VideoFormatPresets.Preset availablePreset in VideoFormatPresets.Presets)
				{
					// A preset is added when its stereoscopic type is None; any other preset is
					// added only when stereoIsEnabled is true.
					if (availablePreset.VideoSourceInfo.VideoFormat.StereoscopicType == StereoscopicType.None ||
						stereoIsEnabled)
					{
						presetCombobox.Items.Add(availablePreset.Name);
					}
				}
			}
		}
	}
}
