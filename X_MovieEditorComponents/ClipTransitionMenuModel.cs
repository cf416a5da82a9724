/*
 * A view model for the transition menu of one sequence clip, covering one side of it, fade in or
 * fade out. It exposes six commands whose handlers pass edit actions, navigation or edit requests
 * to the clip's sequence model. It also builds three lists of transition items from the asset
 * database on demand, and every item in them invokes the replace command. Setting ClipModel or
 * TransitionType clears the cached lists, re-queries every command and announces the list
 * properties, so bound menus rebuild. Copy and ripple are also gated by a feature flag read
 * through FeatureService, which is the clip's sequence model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// This class implements wrapper model for ClipTransitionMenu
    /// </summary>
    public class ClipTransitionMenuModel : Model, IClipTransitionMenuModel
    {
        #region Instance Data

        #region Commands
        /// <summary>
        /// Created once in the constructor and kept for the model's lifetime; Refresh only raises
        /// CanExecuteChanged on them.
        /// </summary>
        private ModelCommand _editTransitionCommand;
        private ModelCommand _copyTransitionCommand;
        private ModelCommand _removeTransitionCommand;
        private ModelCommand _rippleTransitionCommand;
        private ModelCommand _findSourceTransitionCommand;
        private ModelCommand _replaceTransitionCommand;
        #endregion
        #region General
        private ISequenceClipModel _clipModel;
        private TransitionType _transitionType;
        #endregion
        #endregion


        #region Constructor
        /// <summary>
        /// No Refresh here: the lists are built lazily on first read, and command state is queried
        /// by the bound controls.
        /// </summary>
        public ClipTransitionMenuModel(ISequenceClipModel clipModel, TransitionType transitionType)
        {
            _clipModel = clipModel;
            _transitionType = transitionType;

            _editTransitionCommand = new ModelCommand(ExecuteEditTransition, CanExecuteEditTransition);
            _copyTransitionCommand = new ModelCommand(ExecuteCopyTransition, CanExecuteCopyTransition);
            _removeTransitionCommand = new ModelCommand(ExecuteRemoveTransition, CanExecuteRemoveTransition);
            _rippleTransitionCommand = new ModelCommand(ExecuteRippleTransition, CanExecuteRippleTransition);
            _findSourceTransitionCommand = new ModelCommand(ExecuteFindSourceTransition, CanExecuteFindSourceTransition);
            _replaceTransitionCommand = new ModelCommand(ExecuteReplaceTransition, CanExecuteReplaceTransition);
        }
        #endregion
        
        #region IClipTransitionMenuModel Members

        public ISequenceClipModel ClipModel
        {
            get
            {
                return _clipModel;
            }

            // Assigning null skips Refresh, so the cached lists and command states stay as they
            // were, but the change is still announced. Unlike TransitionType, it also notifies
            // when the same value is assigned again.
            set
            {
                _clipModel = value;
                if (_clipModel != null)
                {
                    Refresh();
                }
                OnPropertyChanged("ClipModel");
            }
        }

        /// <summary>
        /// The caches are cleared before the notifications so that bound getters rebuild from the
        /// current clip and side when they re-read. Raising CanExecuteChanged makes controls call
        /// each CanExecute handler again.
        /// </summary>
        void Refresh()
        {
            _dissolveTransitionList = null;
            _topRatedTransitionList = null;
            _recentTransitionList = null;

            _editTransitionCommand.OnCanExecuteChanged();
            _copyTransitionCommand.OnCanExecuteChanged();
            _removeTransitionCommand.OnCanExecuteChanged();
            _rippleTransitionCommand.OnCanExecuteChanged();
            _findSourceTransitionCommand.OnCanExecuteChanged();
            _replaceTransitionCommand.OnCanExecuteChanged();

            OnPropertyChanged("DissolveTransitionList");
            OnPropertyChanged("TopRatedTransitionList");
            OnPropertyChanged("RecentTransitionList");
        }

        /// <summary>
        /// Reads ClipModel members directly, so ClipModel must be non-null whenever this is
        /// evaluated. The clip counts as valid only when both its sequence and its track are set.
        /// </summary>
        bool IsClipModelValid { get { return (ClipModel.Sequence != null && ClipModel.Track != null); } }

        public TransitionType TransitionType 
        { 
            get 
            { 
                return _transitionType; 
            }

            // Only a real change does anything. Refresh runs only when a clip is set, but the
            // change is announced either way.
            set
            {
                if (_transitionType != value)
                {
                    _transitionType = value;
                    if (_clipModel != null)
                    {
                        Refresh();
                    }
                    OnPropertyChanged("TransitionType");
                }
            }
        }

        #region Transition List Members

        /// <summary>
        /// Returns null rather than an empty list when the clip is invalid. Ids from the standard
        /// dissolve set whose database record is null are skipped, and each kept item is bound to
        /// ReplaceTransitionCommand.
        /// </summary>
        IEnumerable<TransitionItem> CreateDissolveTransitionList()
        {
            if (!IsClipModelValid)
                return null;
            var transitionList = new List<TransitionItem>();
            var assetDb = PublicInterface.Get<IAssetDbQuery>();
            var idStandardCollection = AssetDbHelper.GetStandardDissolveTransitions();
            foreach(var id in idStandardCollection)
            {
                var record = assetDb.GetDbObject(id).Record;
                if (record != null)
                {
                    transitionList.Add(new TransitionItem(record.Id, record.DisplayName, ReplaceTransitionCommand));
                }
            }
            return transitionList;
        }

        /// <summary>
        /// Same construction as the dissolve list, but over the top-rated transition ids; it
        /// returns null for an invalid clip and drops ids without a record.
        /// </summary>
        IEnumerable<TransitionItem> CreateTopRatedTransitionList()
        {
            if (!IsClipModelValid)
                return null;
            var transitionList = new List<TransitionItem>();
            var assetDb = PublicInterface.Get<IAssetDbQuery>();
            var idTopRatedCollection = AssetDbHelper.GetTopRatedTransitions();
            foreach (var id in idTopRatedCollection)
            {
                var record = assetDb.GetDbObject(id).Record;
                if (record != null)
                {
                    transitionList.Add(new TransitionItem(record.Id, record.DisplayName, ReplaceTransitionCommand));
                }
            }
            return transitionList;
        }

        IEnumerable<TransitionItem> CreateRecentTransitionList()
        {
            if (!IsClipModelValid)
                return null;
            var transitionList = new List<TransitionItem>();
            var assetDb = PublicInterface.Get<IAssetDbQuery>();
            // The recent ids come from the clip's sequence model rather than the static helper, so
            // this list follows the current sequence.
            var idRecentCollection = ClipModel.SequenceModel.OnGetRecentTransitionCollection();
            foreach (var id in idRecentCollection)
            {
                var record = assetDb.GetDbObject(id).Record;
                if (record != null)
                {
                    transitionList.Add(new TransitionItem(record.Id, record.DisplayName, ReplaceTransitionCommand));
                }
            }
            return transitionList;
        }
        #endregion

        #region DissolveTransitionList
        IEnumerable<TransitionItem> _dissolveTransitionList;
        public IEnumerable<TransitionItem> DissolveTransitionList
        {
            get
            {
                // A null result from an invalid clip is not cached, so each later read tries to
                // build the list again until the clip becomes valid.
                if (_dissolveTransitionList == null)
                {
                    _dissolveTransitionList = CreateDissolveTransitionList();
                }
                return _dissolveTransitionList;
            }
        }
        #endregion

        #region TopRatedTransitionList
        IEnumerable<TransitionItem> _topRatedTransitionList;
        public IEnumerable<TransitionItem> TopRatedTransitionList
        {
            get
            {
                if (_topRatedTransitionList == null)
                {
                    _topRatedTransitionList = CreateTopRatedTransitionList();
                }
                return _topRatedTransitionList;
            }
        }
        #endregion

        #region RecentTransitionList
        IEnumerable<TransitionItem> _recentTransitionList;
        public IEnumerable<TransitionItem> RecentTransitionList
        {
            get
            {
                if (_recentTransitionList == null)
                {
                    _recentTransitionList = CreateRecentTransitionList();
                }
                return _recentTransitionList;
            }
        }
        #endregion
        
        #region EditTransitionCommand
        public System.Windows.Input.ICommand EditTransitionCommand
        {
            get
            {
                return _editTransitionCommand;
            }
        }

        /// <summary>
        /// Does nothing for an invalid clip. It identifies the clip by its sequence, track and base
        /// clip ids inside the sequence's document and asks the sequence model to edit the
        /// transition on this side.
        /// </summary>
        void ExecuteEditTransition(object parameter)
        {
            if (!IsClipModelValid)
                return;
            var idCollection = new ID[]{ClipModel.Sequence.ObjectId, ClipModel.Track.ObjectId, ClipModel.BaseClip.ObjectId};
            var objectsInDocument = new ObjectsInDocument(ClipModel.SequenceModel.Document, idCollection);
            ClipModel.SequenceModel.OnTransitionEdit(objectsInDocument, TransitionType);
        }

        /// <summary>
        /// True only when the clip is valid, at most one clip is selected in its sequence, and the
        /// side chosen by TransitionType has a transition assigned. Example: FadeOut with the right
        /// transition assigned but two clips selected gives false. Any TransitionType other than
        /// FadeIn or FadeOut gives false.
        /// </summary>
        bool IsMyTransitionAssigned
        {
            get
            {
                if (!IsClipModelValid)
                    return false;
                uint selectedClipCount = SequenceHelper.GetSelectedClipsCount(ClipModel.Sequence);
                // Zero or one selected clip passes; any multi-selection disables the edit, copy,
                // remove and find-source commands.
                if (selectedClipCount > 1)
                    return false;
                switch (TransitionType)
                {
                    case TransitionType.FadeIn:
                        return ClipModel.IsLeftTransitionAssigned;
                    case TransitionType.FadeOut:
                        return ClipModel.IsRightTransitionAssigned;
                    default:
                        return false;
                }
            }
        }

        bool CanExecuteEditTransition(object parameter)
        {
            return IsMyTransitionAssigned;
        }
        #endregion

        #region CopyTransitionCommand 
        public System.Windows.Input.ICommand CopyTransitionCommand
        {
            get
            {
                return _copyTransitionCommand;
            }
        }

        /// <summary>
        /// No validity check here; it depends on CanExecuteCopyTransition having enabled the
        /// command. The clip and track indexes plus the side identify the transition to copy.
        /// </summary>
        void ExecuteCopyTransition(object parameter)
        {
            ClipModel.SequenceModel.DoEditAction(
                EditActions.copyTransition, 
                EditActionType.doIt,
                new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType));
        }

        bool CanExecuteCopyTransition(object parameter)
        {
            // With no clip set, FeatureService is null and the flag check is skipped. Otherwise
            // the feature's property change is raised before its enabled state is read, and a
            // disabled feature blocks the command whatever the clip state.
            if (FeatureService != null)
            {
                FeatureService.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.SetTransitionTool.ToString());
                if (!FeatureService.IsFeatureEnabled[PixieFeatureenum.SetTransitionTool.ToString()])
                    return false;
            }
            return IsMyTransitionAssigned;
        }
        #endregion

        #region RemoveTransitionCommand
        public System.Windows.Input.ICommand RemoveTransitionCommand
        {
            get
            {
                return _removeTransitionCommand;
            }
        }

        /// <summary>
        /// Removal sets this side's transition duration to zero through the clipTransitionDuration
        /// action; there is no separate remove action.
        /// </summary>
        void ExecuteRemoveTransition(object parameter)
        {
            ClipModel.SequenceModel.DoEditAction(
                EditActions.clipTransitionDuration,
                EditActionType.doIt,
                new EditActionParameterSetTransitionDuration(ClipModel.ClipIndex, ClipModel.TrackIndex,
                                                                    TransitionType, new MTime(0)));
        }

        bool CanExecuteRemoveTransition(object parameter)
        {
            return IsMyTransitionAssigned;
        }
        #endregion

        #region RippleTransitionCommand
        public System.Windows.Input.ICommand RippleTransitionCommand
        {
            get
            {
                return _rippleTransitionCommand;
            }
        }

        /// <summary>
        /// Ripple sends the same parameter type and values as copy, and differs only in the action
        /// id.
        /// </summary>
        void ExecuteRippleTransition(object parameter)
        {
            ClipModel.SequenceModel.DoEditAction(
                EditActions.rippleTransition,
                EditActionType.doIt,
                new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType));
        }

        bool CanExecuteRippleTransition(object parameter)
        {
            if (FeatureService != null)
            {
                FeatureService.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.SetTransitionTool.ToString());
                if (!FeatureService.IsFeatureEnabled[PixieFeatureenum.SetTransitionTool.ToString()])
                    return false;
            }
            // Unlike edit, copy and remove, this does not need an assigned transition or a single
            // selection. It asks CanDoEditAction with exactly the parameters Execute will send,
            // and the short-circuit skips that query for an invalid clip.
            return IsClipModelValid && ClipModel.SequenceModel.CanDoEditAction(
                                            EditActions.rippleTransition,
                                            EditActionType.doIt,
                                            new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType)).CanDo;
        }
        #endregion

        #region FindSourceTransitionCommand
        public System.Windows.Input.ICommand FindSourceTransitionCommand
        {
            get
            {
                return _findSourceTransitionCommand;
            }
        }

        /// <summary>
        /// Any TransitionType other than FadeIn takes the clip's fade-out transition. The sequence
        /// model then navigates to that transition's asset database guid, with no time position.
        /// </summary>
        void ExecuteFindSourceTransition(object parameter)
        {
            ITransition transition = (TransitionType == TransitionType.FadeIn)
                                         ? ClipModel.Track.GetFadeIn(ClipModel.ClipIndex)
                                         : ClipModel.Track.GetFadeOut(ClipModel.ClipIndex);
            ClipModel.SequenceModel.OnNavigateToDbGuid(SequenceHelper.GetTransitionGuid(transition),
                                                              MTime.Unassigned);
        }

        bool CanExecuteFindSourceTransition(object parameter)
        {
            return IsMyTransitionAssigned;
        }
        #endregion

        #region ReplaceTransitionCommand
        public System.Windows.Input.ICommand ReplaceTransitionCommand
        {
            get
            {
                return _replaceTransitionCommand;
            }
        }

        /// <summary>
        /// The parameter is the database object carried by a TransitionItem. It is packed into a
        /// DataObject in the drag-drop list format, with a hint to use the default duration, so the
        /// insert runs as if that object had been dropped.
        /// </summary>
        void ExecuteReplaceTransition(object parameter)
        {
            var dataObject = new DataObject();
            dataObject.SetData(DragDropFormats.DbObjectList, new List<IDbObject> { (IDbObject)parameter});
            dataObject.SetData( DragDropFormats.InsertClipHint, "UseDefaultDuration" );

            // Converts one frame length to a double; this amount is used as the offset for the
            // overwrite position.
            var editPositionTime = (double) ClipModel.SequenceModel.VideoFormat.FrameLength;  // Used for overwrite
            var recIn = ClipModel.Track.GetRecIn(ClipModel.ClipIndex);

            var clipEnd = recIn + ClipModel.Track.GetDuration(ClipModel.ClipIndex);
            var recInTransitionLeft = recIn;
            
            MTime recInToUse = recInTransitionLeft;
            // A fade in is inserted at the clip's record-in time. A fade out is placed one frame
            // before the clip end and aligned to the frame length. Example: frame length 40,
            // record-in 1000 and duration 500 give a clip end of 1500, and 1500 - 40 = 1460 is
            // then aligned to 40.
            if (TransitionType == TransitionType.FadeOut)
            {
                recInToUse = new MTime((double)(clipEnd - (MTime)editPositionTime)).Align(editPositionTime);
            }


            // If we don't use default we can't get the destination track for clip insert, so we need to do it this way right now since
            // we don't want to modify the MTime yet and present it in the hint
            ClipModel.SequenceModel.DoEditAction(
                EditActions.insertTransition,
                EditActionType.doIt,
                new EditActionParameterClipInsert(
                ClipModel.TrackIndex,
                dataObject,
                (double)recInToUse,
                false,
                false,
                false,
                false,
                true));
        }

        /// <summary>
        /// Execute casts the parameter to IDbObject without checking it, so this guard lets the
        /// command run only for a database object on a valid clip whose track is not protected.
        /// </summary>
        bool CanExecuteReplaceTransition(object parameter)
        {
            if(!(parameter is IDbObject))
                return false;
            if (!IsClipModelValid)
                return false;
            if(ClipModel.Sequence.IsTrackProtected(ClipModel.TrackIndex))
                return false;
            return true;
        }
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// The clip's sequence model serves as the feature service. It is null while no clip is
        /// set, and then copy and ripple skip their feature check.
        /// </summary>
        public IFeatureService FeatureService
        {
            get
            {
                IFeatureService featureService = null;
                if (ClipModel != null)
                {
                    featureService = ClipModel.SequenceModel;
                }
                return featureService;
            }
        }
        #endregion
    }
}
