/*
 * Backs a clip's effects menu with the clip's effect list and four commands: cut, copy and delete
 * all effects, and save them as a collection. Cut, copy and delete send an edit action, addressed
 * by the clip and track indexes, to the sequence model. Save builds an effect composition from the
 * track's effects for the clip and opens a save dialog. Setting ClipModel clears the cached effect
 * list and raises CanExecuteChanged and property notifications, so bound views query again. Most
 * CanExecute checks read a feature flag from the sequence model first, then require a clip with
 * both sequence and track.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipEffectsMenuModel : Model, IClipEffectsMenuModel
    {
        private readonly ModelCommand _effectCutAllCommand;
        private readonly ModelCommand _effectCopyAllCommand;
        private readonly ModelCommand _effectDeleteAllCommand;
        private readonly ModelCommand _effectSaveEffectCollectionCommand;
        /// <summary>
        /// Cache built lazily by EffectList; null means it is rebuilt on the next read, and Refresh
        /// sets it back to null.
        /// </summary>
        private IEnumerable<IEffectItemModel> _effectList;
        private ISequenceClipModel _clipModel;

        /// <summary>
        /// The clip model may be set later through ClipModel; commands report as unavailable until
        /// one is set.
        /// </summary>
        public ClipEffectsMenuModel(ISequenceClipModel clipModel)
        {
            // Assigns the field directly, so no Refresh or change notification runs here;
            // EffectList still builds on its first read.
            _clipModel = clipModel;

            _effectCutAllCommand = new ModelCommand(ExecuteEffectCutAll,
                                                    CanExecuteEffectCutAll);
            _effectCopyAllCommand = new ModelCommand(ExecuteEffectCopyAll,
                                                     CanExecuteEffectCopyAll);
            _effectDeleteAllCommand = new ModelCommand(ExecuteEffectDeleteAll,
                                                       CanExecuteEffectDeleteAll);
            _effectSaveEffectCollectionCommand = new ModelCommand(ExecuteEffectSaveEffectCollection,
                                                                  CanExecuteEffectSaveEffectCollection);
        }

        //---------------
        // Feature Matrix variables

        /// <summary>
        /// Save effect composition feature check.
        /// </summary>
        public virtual bool FeatureMatrixSaveComposition
        {
            get
            {
                IPixieHandler pixieHelper = PublicInterface.Get<IPixieHandler>();
                // A missing IPixieHandler counts as enabled; otherwise the
                // CloudCollaborationAllowed flag decides.
                return ((pixieHelper == null) || pixieHelper.IsFeatureEnabled(PixieFeatureenum.CloudCollaborationAllowed));
            }
        }
        /// <summary>
        /// Copy paste feature check.
        /// </summary>
        public virtual bool FeatureMatrixFXCopyPaste
        {
            get
            {
                IPixieHandler pixieHelper = PublicInterface.Get<IPixieHandler>();
                // Same rule as above, using the CloudProcessingClipEffectFxCopyPaste flag.
                return ((pixieHelper == null) || pixieHelper.IsFeatureEnabled(PixieFeatureenum.CloudProcessingClipEffectFxCopyPaste));
            }
        }

        //
        //----------------
        // PROPERTIES

        public ISequenceClipModel ClipModel
        {
            get { return _clipModel; }
            set
            {
                _clipModel = value;
                // Refresh runs only for a non-null model; assigning null raises just the ClipModel
                // notification.
                if (_clipModel != null)
                    Refresh();
                OnPropertyChanged("ClipModel");
            }
        }

        public IEnumerable<IEffectItemModel> EffectList
        {
            get
            {
                // While the clip model is invalid, CreateEffectList returns null and the cache
                // stays null, so each read tries again until a valid model exists.
                if (_effectList == null)
                {
                    _effectList = CreateEffectList();
                }
                return _effectList;
            }
        }

        private bool IsClipModelValid
        {
            // False while ClipModel is null, so callers need no model to be set.
            get { return this.ClipModel != null && this.ClipModel.Sequence != null && this.ClipModel.Track != null; }
        }


        //
        //----------------
        // GENERAL INFO

        public bool IsEffectsVisible
        {
            get
            {
                return IsClipModelValid && ClipModel.IsEffectAssigned;
            }
        }

        public IFeatureService PixieHelper
        {
            get
            {
                // The sequence model serves as the feature service, so there is none when no clip
                // model is set.
                return ClipModel != null ? ClipModel.SequenceModel : null;
            }
        }

        //
        //----------------
        // COMMANDS

        public ICommand EffectCutAllCommand { get { return _effectCutAllCommand; } }
        private void ExecuteEffectCutAll(object parameter)
        {
            // The clip and track indexes of the current ClipModel tell the sequence model which
            // clip has all its effects cut.
            this.ClipModel.SequenceModel.DoEditAction(EditActions.cutAllEffects,
                                    EditActionType.doIt,
                                    new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteEffectCutAll(object parameter)
        {
            // The feature property change is raised before the flag is read, then the indexer's
            // value gates the command. With no sequence model the flag check is skipped and only
            // clip validity counts.
            if (PixieHelper != null)
            {
                PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.CPFxTransferCutPasteAllowed.ToString());
                
                if (!PixieHelper.IsFeatureEnabled[PixieFeatureenum.CPFxTransferCutPasteAllowed.ToString()])
                    return false;
            }
           
            return IsClipModelValid;
        }

        public ICommand EffectCopyAllCommand { get { return _effectCopyAllCommand; } }
        private void ExecuteEffectCopyAll(object parameter)
        {
            this.ClipModel.SequenceModel.DoEditAction(EditActions.copyAllEffects,
                                    EditActionType.doIt,
                                    new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteEffectCopyAll(object parameter)
        {

            // Copy-all is gated by the same cut/paste flag as cut-all.
            if (PixieHelper != null)
            {
                PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.CPFxTransferCutPasteAllowed.ToString());

                if (!PixieHelper.IsFeatureEnabled[PixieFeatureenum.CPFxTransferCutPasteAllowed.ToString()])
                    return false;
            }

            return IsClipModelValid;
        }

        public ICommand EffectDeleteAllCommand { get { return _effectDeleteAllCommand; } }
        private void ExecuteEffectDeleteAll(object parameter)
        {
            this.ClipModel.SequenceModel.DoEditAction(EditActions.deleteAllEffects,
                                    EditActionType.doIt,
                                    new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteEffectDeleteAll(object parameter)
        {
            // Delete-all has no feature flag, so clip validity alone decides.
            return IsClipModelValid;
        }

        public ICommand EffectSaveEffectCollectionCommand { get { return _effectSaveEffectCollectionCommand; } }
        private void ExecuteEffectSaveEffectCollection(object parameter)
        {
            // Effects are read from the track directly, not from the cached EffectList. The
            // composition gets an empty name, and BagFromEffects runs with SourceCategories.AV
            // before the dialog opens.
            IEffectCollection effectCollection = this.ClipModel.Track.GetClipEffects(this.ClipModel.ClipIndex);
            EffectCompositionModel model = new EffectCompositionModel(string.Empty, effectCollection);
            model.BagFromEffects(SourceCategories.AV);

            EffectCompositionSaveDialog.RunDialog(model);
        }

        private bool CanExecuteEffectSaveEffectCollection(object parameter)
        {
            // Saving is gated by the CloudFxCommunityAllowed flag rather than the cut/paste flag.
            if (PixieHelper != null)
            {
                PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.CloudFxCommunityAllowed.ToString());

                if (!PixieHelper.IsFeatureEnabled[PixieFeatureenum.CloudFxCommunityAllowed.ToString()])
                    return false;
            }

            return IsClipModelValid;
        }

        //
        //----------------
        // METHODS

        /// <summary>
        /// Creates a new EffectList from track model and clip index of clip model
        /// </summary>
        /// <returns>null if the clip model is not valid</returns>
        private IEnumerable<IEffectItemModel> CreateEffectList()
        {
            if (!IsClipModelValid)
                return null;

            IList<IEffectItemModel> newEffectList = new List<IEffectItemModel>();

            IEffectCollection effects = this.ClipModel.Track.GetClipEffects(this.ClipModel.ClipIndex);

            // A null collection yields an empty list rather than null, so only an invalid clip
            // model gives null.
            if (effects != null)
            {
                for (int i = 0; i < effects.Count; i++)
                {
                    // Inserting at index 0 reverses the order: effects 0, 1 and 2 end up listed as
                    // 2, 1, 0, while each item keeps its own index i.
                    newEffectList.Insert(0, new EffectItemModel(this.ClipModel, effects[i], i));
                }
            }
            return newEffectList;
        }

        private void Refresh()
        {
            // The cache is cleared before EffectList is announced, so readers rebuild it from the
            // new clip model.
            _effectList = null;
            _effectCutAllCommand.OnCanExecuteChanged();
            _effectCopyAllCommand.OnCanExecuteChanged();
            _effectDeleteAllCommand.OnCanExecuteChanged();
            _effectSaveEffectCollectionCommand.OnCanExecuteChanged();
            OnPropertyChanged("IsEffectsVisible");
            OnPropertyChanged("EffectList");
        }
    }
}
