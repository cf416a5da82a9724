/*
 * Builds the project settings panel as a property bag of labels, a codec selector, toggles and
 * three duration boxes, then publishes itself as IProjectSettingsInspectorControlPanelModel and
 * copies the durations into IGlobalSettings. Each public accessor finds its row by id string in
 * PropertyBag and casts it to the type it was created as, so ids and row types here must stay in
 * step with the constructor. The video format is kept as an index into VideoFormatPresets.Presets
 * stored on the codec row. Durations reach the global settings at construction and again whenever
 * the panel closes with apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Desktop;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Desktop;

namespace DesktopNS
{
  public class ProjectSettingsInspectorControlPanelModel : InspectorControlPanelModel, IProjectSettingsInspectorControlPanelModel
  {
    #region Constants
    private const string ValuePropertyHeaderId                = "ValuePropertyHeader";
    private const string ValuePropertyTextId                  = "ValuePropertyText";
    private const string ValuePropertyHeaderFrameId           = "ValuePropertyHeaderFrame";
    private const string ValuePropertyUseCodecId              = "ValuePropertyUseCodec";

    private const string ValuePropertyHeaderDurationsFrameId  = "ValuePropertyHeaderDurationsFrame";
    /// <summary>
    /// Same text as the literal id used for the first-clip row in the constructor;
    /// IsUseFirstClipSettings looks the row up by this constant, so the two must match.
    /// </summary>
    private const string ValuePropertyDetectFirstClipId = "DetectFirstClip";
    private const string ValuePropertyDetectFirstClipDescId = "DetectFirstClipDesc";
    private const string ValuePropertyTitleDurationId         = "TitleDurationValue";
    private const string ValuePropertyStillDurationId         = "StillDurationValue";
    private const string ValuePropertyTransitionDurationId    = "TransitionDurationValue";
    private const string ValuePropertyRulerZoomingId          = "MovieeditorTimelineRulerZooming";
    private const string ValuePropertyIsDynamicTrimModeId = "EditorIsDynamicTrimMode";
    private const string ValuePropertyIsDynamicTrimModeDescId = "EditorIsDynamicTrimModeDesc";
    private const string ValuePropertyIsHighDefinitionId      = "IsHighDefinition";

    /// <summary>
    /// Only the transition box gets an explicit duration; the title and still boxes keep whatever
    /// NumericalTextBoxValue starts with.
    /// </summary>
    private const double DefaultTransitionDuration = 1.0;
    #endregion

    #region Properties

    public static IList<uint> Durations { get; private set; }

    private IConfiguration _configuration;

    /// <summary>
    /// Builds a new list on each read, in Presets order, so index i here is the same preset that
    /// SelectedPresetNumber i selects.
    /// </summary>
    public static IList<VideoSourceInfo> VideoSourceInfoPresets
    {
      get
      {
        var list = new List<VideoSourceInfo>();

        foreach (VideoFormatPresets.Preset preset in VideoFormatPresets.Presets)
        {
          list.Add(preset.VideoSourceInfo);
        }

        return list;
      }
    }

    #endregion

    #region Internals

    private IConfiguration Configuration
    {
      get
      {
        // Fetched lazily on first use; if the lookup returns null nothing is cached and the next
        // access asks again.
        return _configuration ?? (_configuration = PublicInterface.Get<IConfiguration>());
      }
    }

    public override Guid Id
    {
      get 
      {
        // The panel's id is taken from the configuration rather than fixed in this class.
        return Configuration.ProjectSettings_Id;
      }
    }

    #endregion

    public ProjectSettingsInspectorControlPanelModel():
      base()
    {
      // Rows are added in the order below; labels carry their text as the value and pass the WPF
      // control type that shows them by its assembly-qualified name.
      ValuePropertyBag propertyBag = new ValuePropertyBag("Project");

      // Titlles section
      ValuePropertyNonSerializableLabel valuePropertyHeader = new ValuePropertyNonSerializableLabel( ValuePropertyHeaderId, "", "", "", true, true, true, typeof(InspectorItemLabel).AssemblyQualifiedName);
      propertyBag.Add(valuePropertyHeader);

      ValuePropertyNonSerializableLabel valuePropertyText = new ValuePropertyNonSerializableLabel ( ValuePropertyTextId, "", "", StringTranslator.GetString("Desktop.ProjectSettings.MovieProjectSettingsDescription"), true, true, true, typeof(InspectorItemTextBlock).AssemblyQualifiedName);
      propertyBag.Add(valuePropertyText);

      ValuePropertyNonSerializableLabel valuePropertyHeaderFrameTitle = new ValuePropertyNonSerializableLabel(ValuePropertyHeaderFrameId, "", "", StringTranslator.GetString("Desktop.ProjectSettings.NewMovieFormat"), true, true, true, typeof(InspectorItemLabel).AssemblyQualifiedName);
      valuePropertyHeaderFrameTitle.IsHeaderSection = true;
      propertyBag.Add(valuePropertyHeaderFrameTitle);

     
      // The codec row's Value carries SelectedPresetNumber, which the SelectedPresetNumber and
      // DefaultVideoFormat properties read and write.
      ValuePropertyUseCodec valuePropertyUseCoded = new ValuePropertyUseCodec(ValuePropertyUseCodecId, "", "", true, true, true, typeof(InspectorItemUseCodec).AssemblyQualifiedName, null);
      propertyBag.Add(valuePropertyUseCoded);


      propertyBag.AddProperty(new ValuePropertyBool("DetectFirstClip", StringTranslator.GetString("Desktop.ProjectSettings.DetectFirstClip"), string.Empty, true, true, true, true, null, null)
      {
        IsHeaderSection = true
      });
      propertyBag.Add(new ValuePropertyNonSerializableLabel(ValuePropertyDetectFirstClipDescId, "", "", StringTranslator.GetString("Desktop.ProjectSettings.DetectFirstClipDesc"), true, true, true, typeof(InspectorItemTextBlock).AssemblyQualifiedName));

      // Durations section
      ValuePropertyNonSerializableLabel valuePropertyHeaderDurationsFrameTitle = new ValuePropertyNonSerializableLabel(ValuePropertyHeaderDurationsFrameId, "", "", StringTranslator.GetString("Desktop.ProjectSettings.DefaultDurations"), true, true, true, typeof(InspectorItemLabel).AssemblyQualifiedName);
      valuePropertyHeaderDurationsFrameTitle.IsHeaderSection = true;
      propertyBag.Add(valuePropertyHeaderDurationsFrameTitle);

      

      // Each duration box gets its own NumericalTextBoxValue with a translated caption in Text;
      // the duration getters and TellGALROZAServices read Value.Duration back from these rows.
      ValuePropertyNumericalTextBox valuePropertyTitlesDuration = new ValuePropertyNumericalTextBox(ValuePropertyTitleDurationId, "", "", true, true, true, typeof(InspectorItemMaskedTextBox).AssemblyQualifiedName);
      NumericalTextBoxValue valueTitlesDuration = new NumericalTextBoxValue();
      valueTitlesDuration.Text = StringTranslator.GetString("Desktop.ProjectSettings.TitleDefaultDuration");
      valuePropertyTitlesDuration.Value = valueTitlesDuration;
      propertyBag.Add(valuePropertyTitlesDuration);

      ValuePropertyNumericalTextBox valuePropertyStillsDuration = new ValuePropertyNumericalTextBox(ValuePropertyStillDurationId, "", "", true, true, true, typeof(InspectorItemMaskedTextBox).AssemblyQualifiedName);
      NumericalTextBoxValue valueStillsDuration = new NumericalTextBoxValue();
      valueStillsDuration.Text = StringTranslator.GetString("Desktop.ProjectSettings.StillsDefaultDuration");
      valuePropertyStillsDuration.Value = valueStillsDuration;
      propertyBag.Add(valuePropertyStillsDuration);

      ValuePropertyNumericalTextBox valuePropertyTransitionsDuration = new ValuePropertyNumericalTextBox(ValuePropertyTransitionDurationId, "", "", true, true, true, typeof(InspectorItemMaskedTextBox).AssemblyQualifiedName);
      NumericalTextBoxValue valueTransitionsDuration = new NumericalTextBoxValue();
      valueTransitionsDuration.Text = StringTranslator.GetString("Desktop.ProjectSettings.TransitionDefaultDuration");
      // Sets the transition default from DefaultTransitionDuration through MTime's explicit
      // conversion from double.
      valueTransitionsDuration.Duration = (MTime)DefaultTransitionDuration;
      valuePropertyTransitionsDuration.Value = valueTransitionsDuration;
      propertyBag.Add(valuePropertyTransitionsDuration);

      // OnRulerZoomingChanged is passed as this row's change handler, so toggling it raises
      // IsZoomOnRuler.
      propertyBag.AddProperty(new ValuePropertyBool(ValuePropertyRulerZoomingId, StringTranslator.GetString("Desktop.ProjectSettings.RulerZooming"), "", true, true, true, true, null, OnRulerZoomingChanged)
      {
        IsHeaderSection = true,
      });

      var pixieHandler = PublicInterface.Get<IPixieHandler>();
      // The dynamic trim rows exist only when this feature is enabled; IsDynamicTrimMode checks
      // the same feature before touching the row.
      if(pixieHandler.IsFeatureEnabled(PixieFeatureenum.EDITOR_HANDLE_ANIMATED_RANGES))
      {
        propertyBag.AddProperty(new ValuePropertyBool(ValuePropertyIsDynamicTrimModeId, StringTranslator.GetString("Desktop.ProjectSettings.IsDynamicTrimMode"), string.Empty, false, true, true, true, null, null)
        {
          IsHeaderSection = true
        });
        propertyBag.Add(new ValuePropertyNonSerializableLabel(ValuePropertyIsDynamicTrimModeDescId, "", "", StringTranslator.GetString("Desktop.ProjectSettings.IsDynamicTrimModeDesc"), true, true, true, typeof(InspectorItemTextBlock).AssemblyQualifiedName));
      }

      // Proxy is always off
      ValuePropertyBool valuePropertyIsHighDefinition = new ValuePropertyBool(ValuePropertyIsHighDefinitionId, "", "", true, false, false, false, null, null);
      // IsHighDefinition reads and writes this row, and its setter also moves the preset
      // selection.
      propertyBag.Add(valuePropertyIsHighDefinition);

      // PropertyBag must be set before TellGALROZAServices, which reads the duration rows from it;
      // the model is published before the durations are pushed.
      PropertyBag = propertyBag;
      PublicInterface.Publish<IProjectSettingsInspectorControlPanelModel>(this);
      TellGALROZAServices();
    }

    private void TellGALROZAServices()
    {
      // Without a global settings service this is a no-op; otherwise each duration, in seconds, is
      // narrowed from double to float and stored under its GlobalSetting key.
      IGlobalSettings globalSettings = PublicInterface.Get<IGlobalSettings>();
      if (globalSettings == null)
        return;
      globalSettings.Set(GlobalSetting.GS_StillDuration,
        (float)((ValuePropertyNumericalTextBox)PropertyBag.GetProperty(ValuePropertyStillDurationId)).Value.Duration.Seconds);
      globalSettings.Set(GlobalSetting.GS_TransitionDuration,
        (float)((ValuePropertyNumericalTextBox)PropertyBag.GetProperty(ValuePropertyTransitionDurationId)).Value.Duration.Seconds);
      globalSettings.Set(GlobalSetting.GS_TitleDuration,
        (float)((ValuePropertyNumericalTextBox)PropertyBag.GetProperty(ValuePropertyTitleDurationId)).Value.Duration.Seconds);
    }

    public override void OnClose(bool apply)
    {
      // A close without apply leaves the global durations as they were last pushed.
      if (!apply)
        return;

      TellGALROZAServices();
    }

    public override bool ApplyChanges()
    {
      // Listeners get the IsDynamicTrimMode notification before the base class applies the
      // changes, and the base result is returned unchanged.
      OnPropertyChanged("IsDynamicTrimMode");

      return base.ApplyChanges();
    }

    #region IProjectSettingsInspectorControlPanelModel

    public bool IsUseFirstClipSettings
    {
      get
      {
        var valuePropertyBool = (ValuePropertyBool)PropertyBag.GetProperty(ValuePropertyDetectFirstClipId);
        // A missing row reads as false, and the setter ignores a missing row.
        return valuePropertyBool != null && valuePropertyBool.Value;
      }
      set
      {
        var valuePropertyBool = (ValuePropertyBool)PropertyBag.GetProperty(ValuePropertyDetectFirstClipId);
        if (valuePropertyBool != null)
          valuePropertyBool.Value = value;
      }
    }

    public int SelectedPresetNumber
    {
      get
      {
        var valueProperty = PropertyBag.GetProperty(ValuePropertyUseCodecId) as ValuePropertyUseCodec;
        if (valueProperty != null && valueProperty.Value != null)
        {
          return valueProperty.Value.SelectedPresetNumber;  
        }

        // Zero when the codec row or its value is missing, matching the preset DefaultVideoFormat
        // falls back to.
        return 0;
      }
    }

    public VideoFormat DefaultVideoFormat
    {
      get
      {
        ValuePropertyUseCodec valueProperty = (ValuePropertyUseCodec) PropertyBag.GetProperty(ValuePropertyUseCodecId);
        VideoSourceInfo videoSourceInfo;
        // The getter maps the stored preset number to that preset's video format, falling back to
        // preset 0 when the codec row or its value is missing.
        if (valueProperty != null && valueProperty.Value != null)
        {
          videoSourceInfo = VideoFormatPresets.Presets[valueProperty.Value.SelectedPresetNumber].VideoSourceInfo;
        }
        else
        {
          videoSourceInfo = VideoFormatPresets.Presets[0].VideoSourceInfo;
        }

        return videoSourceInfo.VideoFormat;
      }

      set
      {
        // The setter does nothing when the format already matches; otherwise it stores the index
        // of the first preset whose IsVideoFormat accepts the value. No match, or a null codec
        // value, leaves the selection as it was. Example: if presets 0 to 2 reject the value and 3
        // accepts it, SelectedPresetNumber becomes 3.
        if (DefaultVideoFormat != value)
        {
          for (int i = 0; i < VideoFormatPresets.Presets.Count; ++i)
          {
            if (VideoFormatPresets.Presets[i].IsVideoFormat(value))
            {
              if (((ValuePropertyUseCodec) PropertyBag.GetProperty(ValuePropertyUseCodecId)).Value != null)
              {
                ((ValuePropertyUseCodec) PropertyBag.GetProperty(ValuePropertyUseCodecId)).Value.SelectedPresetNumber = i;
              }
              break;
            }
          }
        }
      }
    }

    public string Description
    {
      get
      {
        return Configuration.ProjectSettings_Description;
      }
    }

    public bool IsHighDefinition
    {
      get
      {
        return ((ValuePropertyBool)PropertyBag.GetProperty(ValuePropertyIsHighDefinitionId)).Value;
      }
      set
      {
        ((ValuePropertyBool)PropertyBag.GetProperty(ValuePropertyIsHighDefinitionId)).Value = value;

        // The flag is stored before the format changes. The chosen format goes through the
        // DefaultVideoFormat setter, which stores the first preset index matching it, so the
        // result can be an index below 2 when an earlier preset has the same format.
        if (value)
        {
          DefaultVideoFormat = VideoFormatPresets.Presets[2].VideoSourceInfo.VideoFormat;
        }
        else
        {
          DefaultVideoFormat = VideoFormatPresets.Presets[0].VideoSourceInfo.VideoFormat;
        }
      }
    }

    public double DefaultTitleDuration
    {
      get
      {
        // Returns the title box's duration in seconds; the stills and transitions getters below do
        // the same for their rows.
        NumericalTextBoxValue durationValue = ((ValuePropertyNumericalTextBox) PropertyBag.GetProperty(ValuePropertyTitleDurationId)).Value;
        return durationValue.Duration.Seconds;
      }
    }

    public double DefaultStillsDuration
    {
      get
      {
        NumericalTextBoxValue durationValue = ((ValuePropertyNumericalTextBox) PropertyBag.GetProperty(ValuePropertyStillDurationId)).Value;
        return durationValue.Duration.Seconds;
      }
    }

    public double DefaultTransitionsDuration
    {
      get
      {
        NumericalTextBoxValue durationValue = ((ValuePropertyNumericalTextBox) PropertyBag.GetProperty(ValuePropertyTransitionDurationId)).Value;
        return durationValue.Duration.Seconds;
      }
    }

    private void OnRulerZoomingChanged(ValuePropertyBase sender, string propertyname)
    {
      // Re-raises the ruler row's change as a model property change so listeners of IsZoomOnRuler
      // update.
      OnPropertyChanged("IsZoomOnRuler");
    }

    public bool IsZoomOnRuler
    {
      get
      {
        return ((ValuePropertyBool)PropertyBag.GetProperty(ValuePropertyRulerZoomingId)).Value;
      }
    }

    public bool IsDynamicTrimMode
    {
      get
      {
        var pixieHandler = PublicInterface.Get<IPixieHandler>();
        // The && stops before the row lookup when the feature is off, because the constructor only
        // adds that row when the feature is enabled.
        return pixieHandler.IsFeatureEnabled(PixieFeatureenum.EDITOR_HANDLE_ANIMATED_RANGES) && 
          ((ValuePropertyBool)PropertyBag.GetProperty(ValuePropertyIsDynamicTrimModeId)).Value;
      }
    }
    #endregion
  }
}
