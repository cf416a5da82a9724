/*
 * Bindable model interfaces for clip context menus, each exposing visibility flags, check states
 * and ICommand properties for a menu to bind to. The clip, effects, transition and filters menu
 * models all derive from IBaseClipContextMenuModel, so each shares one settable ClipModel. The
 * clip menu nests two transition menu models, one for fade in and one for fade out, and the
 * filters menu nests an effects menu model. IEffectItemModel describes a single effect entry.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Braveren.AppFramework.WPF;

using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
#region Model Interfaces

  /// <summary>
  /// Full context menu for one clip. The Is...Visible flags decide which entries appear, the
  /// Is...Checked flags mark the active option in a group, and each command carries out the
  /// matching entry.
  /// </summary>
  public interface IClipContextMenuModel : IBaseClipContextMenuModel
  {
    #region Clip

    #region Edit Clip
    bool IsEditClipVisible { get; }
    #endregion

    #region Effect Editor
    bool IsOpenEffectsEditorVisible { get; }
    #endregion

    #region Speed
    bool IsSpeedVisible { get; }
    #endregion Speed

    #region Scaling
    bool IsScalingVisible { get; }
    #endregion Scaling

    #region Missing Media
    bool IsActiveStreamsVisible { get; }
    #endregion Missing Media

    #region Detach Clip
    bool IsDetachAudioVisible { get; }
    #endregion Detach Clip

    #region Transitions
    /// <summary>
    /// Visibility flags for the ripple and remove transition entries, along with whether the clip
    /// has a fade in or fade out transition.
    /// </summary>
    bool IsRippleBothTransitionsVisible { get; }
    bool IsRippleSingleTransitionVisible { get; }
    bool IsRemoveTransitionsVisible { get; }
    bool IsFadeInTransitionAssigned { get; }
    bool IsFadeOutTransitionAssigned { get; }

    #endregion Clip
    #endregion

    #region Properties
    /// <summary>
    /// Check states for the stream activation entries, for clips with missing media.
    /// </summary>
    bool IsActivateVideoStreamChecked { get; }
    bool IsActivateAudioStreamChecked { get; }

    /// <summary>
    /// Check states for the scaling choices; they correspond to the five scaling commands below.
    /// </summary>
    bool IsSetFitScalingChecked { get; }
    bool IsSetFillScalingChecked { get; }
    bool IsGenerateAlphaScalingChecked { get; }
    bool IsKeepAlphaScalingChecked { get; }
    bool IsRemoveAlphaScalingChecked { get; }

    /// <summary>
    /// Entry captions that the model can vary.
    /// </summary>
    string SpeedActionText { get; }
    string EditClipText { get; }



    #endregion Properties

    #region Operations
    #region Clip

    #region Edit Clip
    ICommand EditClipCommand { get; }
    #endregion

    #region Effect Editor
    ICommand OpenEffectsEditorCommand { get; }
    #endregion

    #region Speed
    ICommand EditSpeedCommand { get; }
    ICommand RemoveSpeedCommand { get; }

    #endregion Speed

    #region Scaling
    ICommand SetFitScalingCommand { get; }
    ICommand SetFillScalingCommand { get; }
    ICommand KeepAlphaScalingCommand { get; }
    ICommand RemoveAlphaScalingCommand { get; }
    ICommand GenerateAlphaScalingCommand { get; }

    #endregion Scaling

    #region Missing Media
    /// <summary>
    /// Commands for clips with missing media: turn a video or audio stream back on, or adjust the
    /// clip's duration.
    /// </summary>
    ICommand ActivateVideoStreamCommand { get; }
    ICommand ActivateAudioStreamCommand { get; }
    ICommand AdjustDurationCommand { get; }

    #endregion Missing Media

    #region Detach Clip
    ICommand DetachAudioCommand { get; }

    #endregion Detach Clip

    #region Common
    ICommand FindSourceCommand { get; }
    ICommand DisplayInformationCommand { get; }
    ICommand CutCommand { get; }
    ICommand CopyCommand { get; }
    ICommand PasteCommand { get; }
    ICommand DeleteCommand { get; }
    #endregion Common

    #region Transitions
    ICommand RemoveRippleTransitionCommand { get; }
    ICommand RippleFadeInTransitionCommand { get; }
    ICommand RippleFadeOutTransitionCommand { get; }
    ICommand RippleSingleTransitionCommand { get; }

    /// <summary>
    /// Sub-menu models for the clip's fade in and fade out transitions, each sharing the clip model
    /// through IBaseClipContextMenuModel.
    /// </summary>
    IClipTransitionMenuModel FadeInModel { get; }
    IClipTransitionMenuModel FadeOutModel { get; }
    #endregion


    #endregion Clip

    #endregion Operations


  }

  /// <summary>
  /// Effects sub-menu: a visibility flag, commands that act on all of the clip's effects at once,
  /// and one item model for each effect.
  /// </summary>
  public interface IClipEffectsMenuModel : IBaseClipContextMenuModel
  {
    #region Properties
    bool IsEffectsVisible { get; }
    #endregion

    #region Operations
    //EFFECTS
    ICommand EffectCutAllCommand { get; }
    ICommand EffectCopyAllCommand { get; }
    ICommand EffectDeleteAllCommand { get; }
    ICommand EffectSaveEffectCollectionCommand { get; } 
    /// <summary>
    /// Each entry supplies its own name and its own edit, delete and find source commands.
    /// </summary>
    IEnumerable<IEffectItemModel> EffectList { get; }
    #endregion
  }

  /// <summary>
  /// One effect entry in the effects menu: a display name and three commands.
  /// </summary>
  public interface IEffectItemModel
  { 
   //EFFECT
    string Name { get; }
    ICommand EditCommand { get; }
    ICommand DeleteCommand { get; }
    ICommand FindSourceCommand { get; }
  
  }

  /// <summary>
  /// Menu model for one transition, with edit, copy, remove, ripple, find source and replace
  /// commands.
  /// </summary>
  public interface IClipTransitionMenuModel : IBaseClipContextMenuModel
  {
    //Transition

    ICommand EditTransitionCommand { get; }
    ICommand CopyTransitionCommand { get; }
    ICommand RemoveTransitionCommand { get; }
    ICommand RippleTransitionCommand { get; }
    ICommand FindSourceTransitionCommand { get; }
    ICommand ReplaceTransitionCommand { get; }
  }

  /// <summary>
  /// Single settable resolution edit mode flag.
  /// </summary>
  public interface IResolutionSettings
  {
    bool ResolutionEditMode { get; set; }
  }

  /// <summary>
  /// Filters menu: the corrections entries plus the nested effects menu.
  /// ClipFiltersContextMenuModel implements this interface.
  /// </summary>
  public interface IFiltersContextMenuModel : IBaseClipContextMenuModel
  {
    #region Clipfilters
    #region  Corrections
    bool IsCorrectionsVisible { get; }
    ICommand CorrectionsEditCommand { get; }
    ICommand CorrectionsRevertToOriginalCommand { get; }
    #endregion Clipfilters
    IClipEffectsMenuModel ClipEffectsMenuModel { get; }
    #endregion
  }

#endregion Model Interfaces
}
