/*
 * Wraps one effect attached to a sequence clip as a bindable item with three commands: edit,
 * delete and locate its source. Each command goes through the clip's sequence model and addresses
 * the target by the clip's track and clip indices. The effect is addressed by its object id for
 * editing, by its position for deletion, and by a derived guid for source lookup.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// EffectItemModel impl
    /// </summary>
    public class EffectItemModel : Model, IEffectItemModel
    {
        private readonly ISequenceClipModel _clipModel;
        private readonly IEffect _effectObject;
        /// <summary>
        /// Position of the effect in its clip's effect list, fixed at construction; delete uses it,
        /// so it refers to the list as it was when this item was built.
        /// </summary>
        private readonly int _effectIndex;

        private readonly ModelCommand _editCommand;
        private readonly ModelCommand _deleteCommand;
        private readonly ModelCommand _findSourceCommand;

        public EffectItemModel(ISequenceClipModel clipModel, IEffect effectObject, int effectIndex)
        {
            _clipModel = clipModel;
            _effectObject = effectObject;
            _effectIndex = effectIndex;

            _editCommand = new ModelCommand(ExecuteEdit, CanExecuteEdit);
            _deleteCommand = new ModelCommand(ExecuteDelete, CanExecuteDelete);
            _findSourceCommand = new ModelCommand(ExecuteFindSource, CanExecuteFindSource);
        }

        public string Name { get { return _effectObject.Name; } }

        #region Command EditCommand
        public System.Windows.Input.ICommand EditCommand
        {
            get
            {
                return _editCommand;
            }
        }

        private void ExecuteEdit(object parameter)
        {
            // In trim mode the trim points are cleared first. The editor is then opened at this
            // clip's track and clip index for the effect's object id, with null as the last
            // argument.
            if (_clipModel.SequenceModel.IsTrimMode)
                _clipModel.SequenceModel.DoEditAction(EditActions.clearTrimPoints);

            _clipModel.SequenceModel.OpenEditor(_clipModel.TrackIndex, _clipModel.ClipIndex, _effectObject.ObjectId, null);
        }

        /// <summary>
        /// All three commands report executable without condition, so controls bound to them are
        /// never disabled by this model.
        /// </summary>
        private bool CanExecuteEdit(object parameter)
        {
            return true;
        }

        #endregion

        #region Command DeleteCommand
        public System.Windows.Input.ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
        }

        private void ExecuteDelete(object parameter)
        {
            // Deletion runs as a doIt edit action through the sequence model, addressing the
            // effect by track, clip and effect index rather than by object id.
            _clipModel.SequenceModel.DoEditAction(EditActions.effectDelete, EditActionType.doIt,
                new EditActionParameterEffectDelete(_clipModel.TrackIndex, _clipModel.ClipIndex, _effectIndex));
        }

        private bool CanExecuteDelete(object parameter)
        {
            return true;
        }
        #endregion

        #region Command FindSourceCommand
        public System.Windows.Input.ICommand FindSourceCommand
        {
            get
            {
                return _findSourceCommand;
            }
        }

        private void ExecuteFindSource(object parameter)
        {
            // Navigates by the guid that SequenceHelper derives from the effect, with
            // MTime.Unassigned as the time, so no position is requested.
            _clipModel.SequenceModel.OnNavigateToDbGuid(
                SequenceHelper.GetEffectGuid(_effectObject), 
                MTime.Unassigned);
        }

        private bool CanExecuteFindSource(object parameter)
        {
            return true;
        }

        #endregion
    }
}
