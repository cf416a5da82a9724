/*
 * Hosts an info panel, a settings panel and a media selector panel over a SmartModel taken from
 * the DataContext. Opening and Closing are passed to all three panels in the same order. Loading
 * refreshes the model. The video settings button chooses a format preset, shows the resolution
 * dialog for it and stores the result back on the model.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Smart
{
  public partial class SmartControl : UserControl, IToolObserver
  {
    public SmartControl()
    {
      InitializeComponent();
    }

    private SmartModel SmartModel
    {
      get { return DataContext != null ? DataContext as SmartModel : null; }
    }

    public void Opening()
    {
      infoControl.Opening();
      settingsControl.Opening();
      mediaSelectorControl.Opening();
    }

    public void Closing()
    {
      infoControl.Closing();
      settingsControl.Closing();
      mediaSelectorControl.Closing();
    }
    
    private void UserControl_Loaded( object sender, RoutedEventArgs e )
    {
      SmartModel.Refresh(false);
    }

    private void OnVideoSettings_Click(object sender, RoutedEventArgs e)
    {
      var psi = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
      
      int selectedSettingsIndex = psi.SelectedPresetNumber;

      // Because && binds tighter than ||, the current settings are matched when they are defined,
      // or when there are clips and the project uses the first clip's settings; a matching preset
      // replaces the project's preset index.
      if (SmartModel.IsVideoSettingsDefined || SmartModel.VideoList.Count > 0 && psi.IsUseFirstClipSettings)
      {
        var currentVideoSettings = SmartModel.VideoSettings;
        int newSettingsIndex = ElromexTools.VideoFormatPresets.Presets.FindIndex(
            preset => preset.IsVideoFormat(currentVideoSettings));
        if (newSettingsIndex > -1) selectedSettingsIndex = newSettingsIndex;
      }

      SmartModel.IsVideoSettingsDefined = true;
      if (ElromexTools.VideoFormatPresets.Presets.Count > selectedSettingsIndex)
      {
        SmartModel.VideoSettings = MovieEditorComponents.ResolutionControlDialog.RunDialog(
          ElromexTools.VideoFormatPresets.Presets[selectedSettingsIndex].VideoSourceInfo.VideoFormat, SmartModel);
      }
    }
    
    private void OnClearProject_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      SmartModel.ClearContent();
    }
  }
}
