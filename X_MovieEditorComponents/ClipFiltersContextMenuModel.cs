/*
 * Context menu model for a clip's filters. It exposes whether corrections are visible, commands to
 * edit corrections or revert them to the original, and a nested effects menu model, all tied to
 * one ISequenceClipModel. Setting a non-null ClipModel pushes the clip to the effects model,
 * re-queries both commands' CanExecute and notifies IsCorrectionsVisible. Both commands are
 * enabled only while the clip model has both a sequence and a track.
 */
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public class ClipFiltersContextMenuModel : Model, IFiltersContextMenuModel
  {
    #region Fields
    private ModelCommand _correctionsEditCommand;
    private ModelCommand _correctionsRevertToOriginalCommand;

    private IClipEffectsMenuModel _clipEffectsMenuModel;

    private ISequenceClipModel _clipModel;

    #endregion Fields

    #region Constructor
    /// <summary>
    /// Refresh is not called here; the effects model receives the clip through its own constructor
    /// instead.
    /// </summary>
    public ClipFiltersContextMenuModel(ISequenceClipModel clipModel)
    {
      _clipModel = clipModel;

      _clipEffectsMenuModel = new ClipEffectsMenuModel(clipModel);

      _correctionsEditCommand = new ModelCommand(new ModelCommandExecute(ExecuteCorrectionsEdit), new ModelCommandCanExecute(CanExecuteCorrectionsEdit));
      _correctionsRevertToOriginalCommand = new ModelCommand(new ModelCommandExecute(ExecuteCorrectionsRevertToOriginal), new ModelCommandCanExecute(CanExecuteCorrectionsRevertToOriginal));
    }
    #endregion Constructor

    #region Properties
    public ISequenceClipModel ClipModel
    {
      get
      {
        return _clipModel;
      }
      set
      {
        _clipModel = value;
        // Assigning null skips Refresh, so the effects model keeps its previous clip and the
        // command states are not re-queried.
        if (_clipModel != null)
        {
          Refresh();
        }
        OnPropertyChanged("ClipModel");
      }
    }

    private void Refresh()
    {
      this._clipEffectsMenuModel.ClipModel = this.ClipModel;
      _correctionsEditCommand.OnCanExecuteChanged();
      _correctionsRevertToOriginalCommand.OnCanExecuteChanged();

      OnPropertyChanged("IsCorrectionsVisible");
    }
    /// <summary>
    /// Dereferences ClipModel, so the CanExecute callbacks and IsCorrectionsVisible need a non-null
    /// clip model when they are queried.
    /// </summary>
    private bool IsClipModelValid
    {
      get
      {
        return (ClipModel.Sequence != null && ClipModel.Track != null);
      }
    }
    #endregion Properties

    #region interface IFiltersContextMenuModel
    #region  Corrections

    public bool IsCorrectionsVisible
    {
      get
      {
        return IsClipModelValid && ClipModel.IsCorrectionsAssigned;
      }
    }
    public ICommand CorrectionsEditCommand
    {
      get
      {
        return _correctionsEditCommand;
      }
    }
    /// <summary>
    /// In trim mode the trim points are cleared first, then the "Corrections" editor opens for this
    /// clip's track and clip index.
    /// </summary>
    private void ExecuteCorrectionsEdit(object parameter)
    {
      if (ClipModel.SequenceModel.IsTrimMode == true)
      {
        ClipModel.SequenceModel.DoEditAction(EditActions.clearTrimPoints);
      }

      ClipModel.SequenceModel.OpenEditor(ClipModel.TrackIndex, ClipModel.ClipIndex, null, "Corrections");
    }
    private bool CanExecuteCorrectionsEdit(object parameter)
    {
      return IsClipModelValid;
    }
    public ICommand CorrectionsRevertToOriginalCommand
    {
      get
      {
        return _correctionsRevertToOriginalCommand;
      }
    }

    public IClipEffectsMenuModel ClipEffectsMenuModel
    {
      get
      {
        return _clipEffectsMenuModel;
      }
    }

    private void ExecuteCorrectionsRevertToOriginal(object parameter)
    {
      // The parameter object takes the clip index first and the track index second.
      ClipModel.SequenceModel.DoEditAction(EditActions.deleteAllCorrections, EditActionType.doIt, new EditActionParameterTrackClipIndex(ClipModel.ClipIndex, ClipModel.TrackIndex));
    }   
    private bool CanExecuteCorrectionsRevertToOriginal(object parameter)
    {
      return IsClipModelValid;
    }
    #endregion Clipfilters
    #endregion interface IFiltersContextMenuModel
  }
}
