/*
 * Presents the story track of a sequence as a flat list of story items (clips and gaps, addressed
 * by storyline index) and keeps focus, visible range, insert position and drag/drop state in step
 * with document changes. During document change processing the base class calls
 * BeginDocumentChangesProcessingOverride, then OnSequenceChanged, then
 * EndDocumentChangesProcessingOverride, and the dirty flag set in the first call decides whether
 * RefreshStoryItems diffs old against new items. User gestures, bound commands and drag/drop calls
 * all become edit actions that pass through OnEditAction or OnCanEditAction into one dispatcher.
 * That dispatcher builds and runs sequence commands, with testOnly choosing a check over a real
 * run, and hands actions it does not handle to the injected editing handler. Drag/drop runs as
 * CanDoDrop, which enters drag mode and picks an action, then repeated simulated DoDragDrop calls,
 * then a final doIt or cancel that resets the drag state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Storyline indexes count every story item including gaps, while clip indexes address clips on
    /// the story track; StorylineIndexToClipIndex and ClipIndexToStorylineIndex convert between the
    /// two.
    /// </summary>
    internal class StorylineModel: SequenceModel, IStorylineModelInternal
    {
        #region Events

        /// <summary>
        /// Raised after a committed one-item selection set and after a nested editor closes,
        /// carrying the selection type, this track's index and the start time of the focused item.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;
        /// <summary>
        /// Carries a clip index, not a storyline index; raised after a committed focus change, a
        /// committed one-item selection set, or a nested editor closing.
        /// </summary>
        public event Action<uint> FocusChanged;
        /// <summary>
        /// Queried by OnGetMarkInMarkOut only when a source insert carries the
        /// UseSourceMarkInMarkOut hint.
        /// </summary>
        public event GetMarkInMarkOutEventHandler GetMarkInMarkOut;

        #endregion

        #region Private members
        private readonly ModelCommand _deleteSelectionCommand;
        private readonly ModelCommand _clearSelectionCommand;
        private readonly ModelCommand _selectAllCommand;
        private readonly ModelCommand _navigateCommand;
        private readonly ModelCommand _toggleFocusedClipSelectionCommand;
        /// <summary>
        /// Fallback target for every edit action that ExecuteEditAction does not handle itself;
        /// while null, such actions fail.
        /// </summary>
        private IEditActions _editingHandler;
        private ITrack _track; 
        /// <summary>
        /// Set at the start of document change processing when there is no track structure or the
        /// story track index has moved; while set, RefreshStoryItems reports a track change instead
        /// of a per-item diff. EndDocumentChangesProcessingOverride clears it.
        /// </summary>
        private bool   _isTrackStructureDirty = false;   
        /// <summary>
        /// Null until the first refresh; ClipsCount reports 0 while it is null.
        /// </summary>
        private IList<IStoryItem>                   _storyItems = null;
        private SmartButtonModes                    _smartEditingMode;
        /// <summary>
        /// Storyline index of the focused item, or uint.MaxValue when the focus is not on this
        /// track.
        /// </summary>
        private uint                                _focusedIndex = uint.MaxValue;
        private uint                                _visibleStartIndex = 0;
        private uint                                _visibleCenterIndex = 0;
        private uint                                _visibleEndIndex = 0;
        /// <summary>
        /// Start at +infinity and end at -infinity form an empty range, so IsInView returns false
        /// for every item until the view sets real times.
        /// </summary>
        private MTime                               _visibleStartTime = MTime.PInfinity;
        private MTime                               _visibleEndTime = MTime.MInfinity;
        private bool                                _isActive = false;
        private bool                                _isProtected;
        private bool                                _isMediaPresent;
        private bool                                _isAnimated;

        private bool                                _isDragDropAllowed = false;
        private bool                                _isLogicalDragMode = false;
        private bool                                _isDragDropMode = false;
        private bool                                _isInsertAllowed = false;
        private bool                                _isReplaceMode = false;
        /// <summary>
        /// Picked by InitDragDropActionType when drag mode starts and reset to None when a drop
        /// commits or is cancelled; it also feeds the flag passed to GetStorylineItems.
        /// </summary>
        private StorylineDragDropAction             _dragDropAction = StorylineDragDropAction.None;
        /// <summary>
        /// Only visible through InsertStorylineIndex while drag mode is on; outside it the property
        /// reports uint.MaxValue.
        /// </summary>
        private uint                                _insertStorylineIndex = uint.MaxValue;
        /// <summary>
        /// Diff between the previous and current story item lists, produced by the most recent
        /// RefreshSequenceProperties.
        /// </summary>
        private StorylineChangeInfo                 _changeData = null;
        /// <summary>
        /// Drop zone of the last executed drag/drop step; a simulated step with an equal zone is
        /// skipped, and the value goes back to Invalid when the drop ends.
        /// </summary>
        private StorylineDropZoneInfo _lastDropInfo = StorylineDropZoneInfo.Invalid;

        #endregion Private members

        #region Constructor

        /// <summary>
        /// Uses the properties rather than the fields, so change notifications fire for the initial
        /// values; each ModelCommand wraps one of the Execute methods near the end of the class.
        /// </summary>
        public StorylineModel()
        {
            IsDragDropAllowed = true;
            IsAnimated = true;
            _deleteSelectionCommand = new ModelCommand(ExecuteDeleteSelection);
            _clearSelectionCommand = new ModelCommand(ExecuteClearSelection);
            _selectAllCommand = new ModelCommand(ExecuteSelectAll);
            _navigateCommand = new ModelCommand(ExecuteNavigate);
            _toggleFocusedClipSelectionCommand = new ModelCommand(ExecuteToggleFocusedClipSelection);
        }

        #endregion 

        #region Shutdown

        /// <summary>
        /// Clearing IsActive first unhooks document change notifications and deactivates the track
        /// structure before the base shutdown runs.
        /// </summary>
        public override bool Shutdown() 
        {
            IsActive = false;
            base.Shutdown();
            MemDebug.ShouldCollect(this, GetType().Name, "Model");
            return true;
        }

        public override string Description
        {
            get
            {
               return "StorylineModel";
            }
        }

        #endregion

        #region Document
        /// <summary>
        /// Document and Sequence must both be set before any method that reads the track, the story
        /// items or the track structure does real work.
        /// </summary>
        private bool IsStorylineInitialized
        {
            get
            {
                return Document != null && Sequence != null;
            }
        }

        public StorylineChangeInfo ChangeData
        {
            get { return this._changeData; }
        }

        /// <summary>
        /// Reloads the story items and reports how each item moved by matching old and new items on
        /// Id. Both lists are copied into arrays that pair each item with its storyline index and
        /// sorted by Id, then walked together like a merge: an Id found only in the old list is
        /// removed, one found only in the new list is added, and a shared Id records an old-to-new
        /// index pair. Example: old Ids [5,3,8] and new Ids [3,9,5] give IndexChanges (1→0) and
        /// (0→2), RemovedIndexes [2] and AddedIndexes [1].
        /// </summary>
        private StorylineChangeInfo RefreshStoryItems()
        {
            StorylineChangeInfo changeData = new StorylineChangeInfo();

            changeData.IsTrackChanged = this._isTrackStructureDirty;

            IList<IStoryItem> prevClips = StoryItems;
            // The flag is true only while the document is simulating a clip move or clip insert
            // drag that is not in replace mode; filter drops and the idle state pass false.
            StoryItems = Sequence.GetStorylineItems(IsDocumentSimulating && !_isReplaceMode && _dragDropAction != StorylineDragDropAction.None && _dragDropAction != StorylineDragDropAction.FilterInsert);

            // Without a previous list, or after a structural track change, no diff is computed and
            // the result carries only IsTrackChanged.
            if (prevClips != null && !this._isTrackStructureDirty)
            {
                int oldLength = prevClips.Count;
                var oldClipsWithIndex = new StoryItemInfo[oldLength]; 
                for (uint k = 0; k < oldLength; k++)
                {
                    oldClipsWithIndex[k] = new StoryItemInfo(k, prevClips[(int)k]);
                }
                // Sorting by Id makes equal items line up in the merge walk below; the stored
                // StorylineIndex keeps each item's position from before the sort.
                Array.Sort(oldClipsWithIndex, (x, y) => x.Item.Id > y.Item.Id ? 1 : (x.Item.Id < y.Item.Id ? -1 : 0));

                int newLength = StoryItems.Count;
                var newClipsWithIndex = new StoryItemInfo[newLength]; 
                for (uint k = 0; k < newLength; k++)
                {
                    newClipsWithIndex[k] = new StoryItemInfo(k, StoryItems[(int)k]);
                }
                Array.Sort(newClipsWithIndex, (x, y) => x.Item.Id > y.Item.Id ? 1 : (x.Item.Id < y.Item.Id ? -1 : 0));

                //compare shift
                int oldClipsIndex = 0, newClipIndex = 0;
                bool clipOld = oldLength > 0, clipNew = newLength > 0;
                // Placeholder for a side whose array is exhausted; the clipOld and clipNew checks
                // below keep its Item from being read.
                StoryItemInfo oldClip = new StoryItemInfo();

                while (clipOld || clipNew)
                {
                    StoryItemInfo o_clip = clipOld ? oldClipsWithIndex[oldClipsIndex] : oldClip;
                    StoryItemInfo n_clip = clipNew ? newClipsWithIndex[newClipIndex] : oldClip;

                    //add removed
                    if (clipOld)
                    {
                        // The smaller Id comes first in sorted order, so when the new side has
                        // passed this old Id, or has run out, the old item has no partner and
                        // counts as removed.
                        if (!clipNew || n_clip.Item.Id > o_clip.Item.Id)
                        {
                            oldClipsIndex++;
                            clipOld = oldClipsIndex < oldLength;
                            changeData.RemovedIndexes.Add(o_clip.StorylineIndex);
                            continue;
                        }
                    }

                    if (clipNew)
                    {
                        // By the same rule, a new Id smaller than the current old one, or any new
                        // item left after the old side runs out, counts as added.
                        if (!clipOld || n_clip.Item.Id < o_clip.Item.Id)
                        {
                            newClipIndex++;
                            clipNew = newClipIndex < newLength;
                            changeData.AddedIndexes.Add(n_clip.StorylineIndex);
                            continue;
                        }
                    }

                    // Reached only when both sides are present and neither Id is smaller, so the
                    // Ids are equal; with duplicate Ids the pairs are matched one by one in sorted
                    // order.
                    if (o_clip.Item.Id == n_clip.Item.Id)
                    {
                        oldClipsIndex++;
                        newClipIndex++;
                        clipOld = oldClipsIndex < oldLength;
                        clipNew = newClipIndex < newLength;
                        changeData.IndexChanges.Add(new KeyValuePair<uint, uint>(o_clip.StorylineIndex, n_clip.StorylineIndex));
                    }
                }
            }

            return changeData;
        }

        /// <summary>
        /// The track and the story items must be refreshed before the focus, because
        /// ClipIndexToStorylineIndex reads both Track and StoryItems.
        /// </summary>
        private void RefreshSequenceProperties()
        {
            uint storyTrackIndex = Sequence.GetStoryTrackIndex();
            Track = Sequence.GetTrack(storyTrackIndex);
           _changeData = RefreshStoryItems();
           IsMediaPresent = Track.GetClipCount() != 0; 
           IsProtected = Sequence.IsTrackProtected(storyTrackIndex);

           IsTrimMode = Sequence.IsTrimMode();

            // Focus counts for this model only when the sequence reports it on the story track
            // with a real clip index; focus anywhere else clears FocusedIndex to uint.MaxValue.
            if (Sequence.GetFocus(out uint focusTrackIndex, out uint focusClipIndex)
                && focusTrackIndex == storyTrackIndex
                && focusClipIndex != UInt32.MaxValue)
            {
                FocusedIndex = ClipIndexToStorylineIndex(focusClipIndex);
            }
            else
            {
                FocusedIndex = uint.MaxValue; 
            }
        }

        /// <summary>
        /// Compares the existing track structure with the current story track index so the
        /// refreshes during this pass know whether a per-item diff still makes sense.
        /// </summary>
        protected override void BeginDocumentChangesProcessingOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
        {
            _isTrackStructureDirty = TrackStructure == null || TrackStructure.TrackIndex != Sequence.GetStoryTrackIndex();
        }

        #region Sequence

        /// <summary>
        /// Drops the old track structure when a new sequence arrives, then reloads the format and
        /// every storyline property for it.
        /// </summary>
        protected override void OnSetSequence()
        {
            base.OnSetSequence();
            TrackStructure = null;
            UpdateGetVideoFormat();
            RefreshSequenceProperties();
        }

        /// <summary>
        /// A Modified change that alters the video format queues a view refresh to run after change
        /// processing. A dirty structure is deactivated before the refresh, and the dirty flag is
        /// returned to the base class.
        /// </summary>
        protected override bool OnSequenceChanged(IObjectSnapshot snapshot, ObjectChangedInfo info)
        {
            ObjectChangeType type = info.ChangeType;

            if (type == ObjectChangeType.Modified &&
                UpdateGetVideoFormat())
            {
                PostDocumentChangedAction(RefreshView);
            }

            if (_isTrackStructureDirty && TrackStructure != null)
            {
                TrackStructure.IsActive = false;
            }
            RefreshSequenceProperties();
            return _isTrackStructureDirty;
        }

        /// <summary>
        /// Builds the structure for the current story track with the model's active state;
        /// TrackIndex is read through the structure, so its change is announced here.
        /// </summary>
        protected override void OnTrackStructureUpdate()
        {
            TrackStructure = new StorylineViewStructure(Sequence.GetStoryTrackIndex(), IsActive);
            OnPropertyChanged("TrackIndex");
        }

        /// <summary>
        /// An undo or redo that reports no changed objects still triggers a full reload and forces
        /// a refresh; the dirty flag is cleared at the end of every pass.
        /// </summary>
        protected override void EndDocumentChangesProcessingOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, ref bool bForceRefresh)
        {
            if (changeType == DocumentChangeType.UndoRedo)
            {
                if (changedInfos == null || changedInfos.Count == 0)
                {
                    RefreshSequenceProperties();
                    bForceRefresh = true;
                }
            }
            _isTrackStructureDirty = false;
        }


        #endregion Sequence

        #endregion Document

        #region IStorylineModelInternal implementation

        /// <summary>
        /// Write-only injection point for the handler that receives unsupported edit actions.
        /// </summary>
        public IEditActions EditingHandler
        {
            set { _editingHandler = value; }
        }
        #endregion IStorylineModelInternal implementation

        #region IStorylineModel implementation

        /// <summary>
        /// Turning the model on or off also hooks or unhooks document change notifications through
        /// OnIsActiveChanged, before the property change is raised.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnIsActiveChanged();
                    OnPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Does nothing until document and sequence are set; after that TrackStructure is used
        /// directly, so it has to exist once the storyline is initialized.
        /// </summary>
        private void OnIsActiveChanged()
        {
            if (!IsStorylineInitialized)
            {
                return;
            }

            if (IsActive)
            {
                HookDocumentChanges(true);
            }
            else
            {
                UnhookDocumentChanges();
            }

            TrackStructure.IsActive = IsActive;
            Refresh();
        }

        /// <summary>
        /// Only an active, initialized model reloads its properties and redraws; otherwise the call
        /// is ignored.
        /// </summary>
        private void Refresh()
        {
            if (!IsActive)
            {
                return;
            }
            if (!IsStorylineInitialized)
            {
                return;
            }


            RefreshSequenceProperties();

            RefreshView();
        }

        /// <summary>
        /// When a document is attached while the model is inactive, its change notifications are
        /// unhooked and any track structure is marked inactive, so inactive models do not follow
        /// edits.
        /// </summary>
        protected override void OnSetDocument()
        {
            if (!IsStorylineInitialized)
            {
                return;
            }

            if (!IsActive)
            {
                UnhookDocumentChanges();
                if (TrackStructure != null)
                {
                    TrackStructure.IsActive = false;
                }
            }
        }

        /// <summary>
        /// Set by the insert, filter and move actions: true while a simulated drop step succeeds,
        /// false after a failure, a protected track, a cancel or a committed drop.
        /// </summary>
        public bool IsInsertAllowed
        {
            get { return _isInsertAllowed; }
            private set
            {
                if (_isInsertAllowed != value)
                {
                    _isInsertAllowed = value;
                    OnPropertyChanged("IsInsertAllowed");
                }
            }
        }

        public bool IsReplaceMode
        {
            get { return _isReplaceMode; }
            private set
            {
                if (_isReplaceMode != value)
                {
                    _isReplaceMode = value;
                    OnPropertyChanged("IsReplaceMode");
                }
            }
        }

        /// <summary>
        /// Only reports the stored index during drag mode; InsertScrubberTime is derived from it,
        /// so both change notifications are raised together.
        /// </summary>
        public uint InsertStorylineIndex
        {
            get { return IsDragDropMode ? _insertStorylineIndex : UInt32.MaxValue; }
            private set
            {
                if (_insertStorylineIndex != value)
                {
                    _insertStorylineIndex = value;
                    OnPropertyChanged("InsertStorylineIndex");
                    OnPropertyChanged("InsertScrubberTime");
                }
            }
        }

        /// <summary>
        /// Start time in seconds of the item at the insert index, or 0 when there is none; the
        /// index has to be inside the current story items because GetStart indexes the list
        /// directly.
        /// </summary>
        public double InsertScrubberTime
        {
            get { return InsertStorylineIndex == UInt32.MaxValue ? 0 : GetStart(InsertStorylineIndex).Seconds; }
        }

        public SmartButtonModes SmartEditingMode
        {
            get { return _smartEditingMode; }
            set
            {
                if (_smartEditingMode != value)
                {
                    _smartEditingMode = value;
                    OnPropertyChanged("SmartEditingMode");
                }
            }
        }

        public bool IsAnimated
        {
            get { return _isAnimated; }
            set
            {
                if (_isAnimated != value)
                {
                    _isAnimated = value;
                    OnPropertyChanged("IsAnimated");
                }
            }
        }

        /// <summary>
        /// External selections only move the view when they are exclusive and on this model's
        /// track; the view is then centered on the position.
        /// </summary>
        public void OnExternalSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            UpdateOnSelectionChanged(selectionType, trackIndex, position);
        }

        private void UpdateOnSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            if (selectionType == SelectionType.Exclusive && trackIndex == TrackIndex)
            {
                MoveView(position, true);
            }
        }

        #region IStorylineModelInternal implementation

        /// <summary>
        /// Notifies on every assignment, even when the same track is set again, because
        /// RefreshSequenceProperties reassigns it on each refresh.
        /// </summary>
        public ITrack Track
        {
            get { return _track; }
            private set 
            {
                _track = value;
                OnPropertyChanged("Track");
            }
        }

        #endregion IStorylineModelInternal implementation

        /// <summary>
        /// Reports uint.MaxValue until a track structure exists.
        /// </summary>
        public uint TrackIndex
        {
            get
            {
                if (TrackStructure == null)
                    return UInt32.MaxValue;

                return TrackStructure.TrackIndex;
            }
        }

        /// <summary>
        /// ClipsCount is derived from this list, so replacing it raises the ClipsCount
        /// notification.
        /// </summary>
        private IList<IStoryItem> StoryItems
        {
            get { return _storyItems; }
            set
            {
                _storyItems = value;
                OnPropertyChanged("ClipsCount");
            }
        }

        public uint ClipsCount
        {
            get { return StoryItems == null ? 0u : (uint)StoryItems.Count; }
        }

        public bool IsMediaPresent
        {
            get { return _isMediaPresent; }
            private set
            {
                if (_isMediaPresent != value)
                {
                    _isMediaPresent = value;
                    OnPropertyChanged("IsMediaPresent");
                }
            }
        }

        public bool IsProtected
        {
            get { return _isProtected; }
            private set
            {
                if (_isProtected != value)
                {
                    _isProtected = value;
                    OnPropertyChanged("IsProtected");
                }
            }
        }

        #region IStorylineModelInternal implementation

        /// <summary>
        /// Combines the smart button mode with static trim mode, which means the sequence is in
        /// trim mode and the project does not use dynamic trim. Insert maps to Ripple, SmartEditing
        /// to Smart and Overwrite to Overwrite, each with a _Trim variant in static trim mode.
        /// Example: Overwrite with static trim gives Overwrite_Trim. Ripple is also returned when
        /// the storyline or the project settings are missing, and for any other mode.
        /// </summary>
        public override SequenceEditMode EditMode
        {
            get
            {
                if (!IsStorylineInitialized || _projectSettings == null)
                {
                    return SequenceEditMode.Ripple;
                }

                bool isStaticTrimMode = Sequence.IsTrimMode() && !_projectSettings.IsDynamicTrimMode;
                switch (_smartEditingMode)
                {
                    case SmartButtonModes.Insert:
                        if (!isStaticTrimMode)
                        {
                            return SequenceEditMode.Ripple;
                        }
                        return SequenceEditMode.Ripple_Trim;
                       
                    case SmartButtonModes.SmartEditing:
                        if (!isStaticTrimMode)
                        {
                            return SequenceEditMode.Smart;
                        }
                        return SequenceEditMode.Smart_Trim;
                        
                    case SmartButtonModes.Overwrite:
                        if (!isStaticTrimMode)
                        {
                            return SequenceEditMode.Overwrite;
                        }
                        return SequenceEditMode.Overwrite_Trim;
                      
                    default:
                        return SequenceEditMode.Ripple;
                }
            }
        }

        #endregion IStorylineModelInternal implementation

        /// <summary>
        /// Holds a storyline index; FocusedClipIndex is derived from it, so both notifications are
        /// raised.
        /// </summary>
        public uint FocusedIndex
        {
            get { return _focusedIndex; }
            private set
            {
                if (_focusedIndex != value)
                {
                    _focusedIndex = value;
                    OnPropertyChanged("FocusedIndex");
                    OnPropertyChanged("FocusedClipIndex");
                }
            }
        }

        /// <summary>
        /// Any index at or past ClipsCount, including the uint.MaxValue "no focus" value, reports
        /// uint.MaxValue; otherwise the item's clip index is returned, which is also uint.MaxValue
        /// for a gap.
        /// </summary>
        public uint FocusedClipIndex
        {
            get { return _focusedIndex >= ClipsCount ? UInt32.MaxValue : StorylineIndexToClipIndex(_focusedIndex); }
        }

        public uint VisibleStartIndex
        {
            get { return _visibleStartIndex; }
            set
            {
                if (_visibleStartIndex != value)
                {
                    _visibleStartIndex = value;
                    OnPropertyChanged("VisibleStartIndex");
                }
            }
        }

        public uint VisibleCenterIndex
        {
            get { return _visibleCenterIndex; }
            set
            {
                if (_visibleCenterIndex != value)
                {
                    _visibleCenterIndex = value;
                    OnPropertyChanged("VisibleCenterIndex");
                }
            }
        }

        public uint VisibleEndIndex
        {
            get { return _visibleEndIndex; }
            set
            {
                if (_visibleEndIndex != value)
                {
                    _visibleEndIndex = value;                   
                    OnPropertyChanged("VisibleEndIndex");
                }
            }
        }

        /// <summary>
        /// Inclusive count of the visible index range, used as the page size for keyboard
        /// navigation: start 3 and end 7 give 5. An end that is not after the start gives 0.
        /// </summary>
        private uint VisibleClipsCount
        {
            get
            {
                if (VisibleEndIndex <= VisibleStartIndex)
                {
                    return 0;
                }
                return (VisibleEndIndex - VisibleStartIndex) + 1;
            }
        }
        
        public MTime VisibleStartTime
        {
            get { return _visibleStartTime; }
            set
            {
                if (_visibleStartTime != value)
                {
                    _visibleStartTime = value;
                    OnPropertyChanged("VisibleStartTime");
                }
            }
        }

        public MTime VisibleEndTime
        {
            get { return _visibleEndTime; }
            set
            {
                if (_visibleEndTime != value)
                {
                    _visibleEndTime = value;
                    OnPropertyChanged("VisibleEndTime");
                }
            }
        }

        /// <summary>
        /// An item is in view only when its whole span, from start to start plus duration, lies
        /// inside the visible time range.
        /// </summary>
        private bool IsInView(uint storylineIndex)
        {
            return (VisibleStartTime <= GetStart(storylineIndex))
                && (VisibleEndTime >= GetStart(storylineIndex) + GetDuration(storylineIndex));
        }
        
        public void MoveView(MTime position)
        {
            MoveView(position, false);
        }

        /// <summary>
        /// Scrolling forward (positive direction) moves the visible end to the item's end; zero or
        /// a negative direction moves the visible start to the item's start. Items already fully in
        /// view are left alone.
        /// </summary>
        protected void BringItemIntoView(uint storylineIndex, int direction)
        {
            if (!IsInView(storylineIndex))
            {
                if (direction > 0)
                {
                    VisibleEndTime = GetStart(storylineIndex) + GetDuration(storylineIndex);
                }
                else
                {
                    VisibleStartTime = GetStart(storylineIndex);
                }
            }
        }

        /// <summary>
        /// Infinite or unassigned positions and an empty list are ignored. The view moves only when
        /// the position lies inside the timeline but before the start of the first visible item or
        /// after the start of the last visible item. It is then centered on, or started at, the
        /// item containing the position, as found by GetClosestStorylineIndex.
        /// </summary>
        protected void MoveView(MTime position, bool setToCenter)
        {
            if (ClipsCount == 0)
            {
                return;
            }

            if (MTime.PInfinity > position && position > MTime.MInfinity && position.IsAssigned)
            {

                // Both visible indexes are used to index StoryItems, so they have to be inside the
                // current list.
                MTime visibleStart = GetStart(VisibleStartIndex);
                MTime visibleEnd = GetStart(VisibleEndIndex);

                if ((position >= TimelineStart && position < visibleStart) || (position < TimelineEnd && position > visibleEnd))
                {
                    uint position_storylineIndex = GetClosestStorylineIndex(position);

                    if (setToCenter)
                    {
                        VisibleCenterIndex = position_storylineIndex;
                    }
                    else
                    {
                        VisibleStartIndex = position_storylineIndex;
                    }
                }           
            }
        }



        /// <summary>
        /// Indexes the list without a range check; callers pass indexes below ClipsCount.
        /// </summary>
        private IStoryItem GetStoryItemData(uint storylineIndex)
        {
            return StoryItems[ (int) storylineIndex];
        }

        /// <summary>
        /// An item with an infinite start is treated as starting at the timeline start.
        /// </summary>
        public MTime GetStart(uint storylineIndex)
        {
           IStoryItem storyItem = GetStoryItemData(storylineIndex);
           if (storyItem.Start.IsInfinity)
           {
               return TimelineStart;
           }
           return storyItem.Start;
        }

        /// <summary>
        /// An item with an infinite duration runs to the timeline end, so its duration is the
        /// timeline end minus the item's own start.
        /// </summary>
        public MTime GetDuration(uint storylineIndex)
        {
            IStoryItem storyItem = GetStoryItemData(storylineIndex);

            if (storyItem.Duration.IsInfinity)
            {
                return TimelineEnd - storyItem.Start;
            }
            return storyItem.Duration;
        }

        /// <summary>
        /// Gaps are story items that carry uint.MaxValue as their clip index.
        /// </summary>
        public bool IsGap(uint storylineIndex)
        {
            return StoryItems[(int)storylineIndex].ClipIndex == UInt32.MaxValue;
        }

        public bool IsSelectable(uint storylineIndex)
        {
            return !IsGap(storylineIndex);
        }

        /// <summary>
        /// Steps one item toward the lookup direction, clamped at the first or last item, without
        /// checking whether that item is selectable. Example: with 4 items, index 3 looking forward
        /// stays 3, and index 0 looking backward stays 0.
        /// </summary>
        public uint GetClosestSelectableIndex(uint storylineIndex, bool forwardLookup)
        {
            if (forwardLookup)
            {
                return (storylineIndex < ClipsCount - 1) ? storylineIndex + 1 : storylineIndex;
            }
            return (storylineIndex > 0) ? storylineIndex - 1 : storylineIndex;
        }

        /// <summary>
        /// Gaps are never selected; for clips the track's own selection state is read through the
        /// clip index.
        /// </summary>
        public bool IsSelected(uint storylineIndex)
        {
            if (!IsSelectable(storylineIndex))
            {
                return false;
            }
            uint index = StorylineIndexToClipIndex(storylineIndex);
            return Track.IsSelected(index);
        }

        /// <summary>
        /// Returns the index of the item whose start is at or before the time and whose next item
        /// starts after it. Times before the first start map to 0 and times at or after the last
        /// start map to the last index. Needs at least one item, which MoveView and
        /// ClipIndexToStorylineIndex check before calling.
        /// </summary>
        public uint GetClosestStorylineIndex(MTime time)
        {
            uint uiLeftIndex = 0;
            uint uiRightIndex = ClipsCount - 1;

            if (time <= GetStart(uiLeftIndex))
               return uiLeftIndex;
            if (GetStart(uiRightIndex) <= time)
                return uiRightIndex;

            // binary search in disjoint intervals
            for (int dLoopCounter = StoryItems.Count; dLoopCounter >= 0; --dLoopCounter)
            {
                uint uiMiddleIndex = (uiLeftIndex + uiRightIndex) / 2;

                if (time < GetStart(uiMiddleIndex))
                {
                    uiRightIndex = uiMiddleIndex;
                }
                else if (time > GetStart(uiMiddleIndex) && time >= GetStart(uiMiddleIndex + 1))
                {
                    uiLeftIndex = uiMiddleIndex;
                }
                else
                {
                    return uiMiddleIndex;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gives uint.MaxValue for a gap, since that is how gaps are marked.
        /// </summary>
        public uint StorylineIndexToClipIndex(uint storylineIndex)
        {
            return StoryItems[(int) storylineIndex].ClipIndex;
        }
        
        /// <summary>
        /// Locates a clip by the story item that contains its rec-in time. Clip indexes at or past
        /// the track's clip count give uint.MaxValue, and lists of zero or one item give 0. If the
        /// search lands on a gap, the next item is taken, or the previous one when the gap is the
        /// last item.
        /// </summary>
        public uint ClipIndexToStorylineIndex(uint clipIndex)
        {
            if (clipIndex >= Track.GetClipCount())
            {
                return uint.MaxValue;
            }

            if (ClipsCount <= 1)
            {
                return 0;
            }

            uint storylineIndex = GetClosestStorylineIndex(Track.GetRecIn(clipIndex));
            if (IsGap(storylineIndex))
            {
                storylineIndex = (storylineIndex < ClipsCount - 1) ? storylineIndex + 1 : storylineIndex - 1;
            }

            return storylineIndex;
        }

        #endregion IStoryline implementation

        /// <summary>
        /// Protected story tracks never open nested editors; otherwise the base class decides.
        /// </summary>
        protected override bool OnCanOpenNestedEditor(uint trackIndex, uint clipIndex, ID effectID, string hint)
        {
            if (IsProtected)
            {
                return false;
            }
            return base.OnCanOpenNestedEditor(trackIndex, clipIndex, effectID, hint);
        }

        /// <summary>
        /// Context menus are off on a protected track and in static trim mode.
        /// </summary>
        public virtual bool IsContextMenuDisabled
        {
            get { return IsProtected || IsStaticTrimMode; }
        }

        /// <summary>
        /// Creates a fresh navigation model sharing this model's document, sequence and edited
        /// objects; the track and clip arguments are not used.
        /// </summary>
        protected override IModel GetContextNavigationModel(uint trackIndex, uint clipIndex)
        {
            IStorylineNavigationModel model = ClassTypeImplementingInterface.CreateInstance<IStorylineNavigationModel>();
            model.Document = Document;
            model.Sequence = Sequence;
            model.SetActiveObject(ObjectsToEdit);
            return model;
        }

        /// <summary>
        /// After a nested editor closes, the view is centered on the first selected clip and
        /// listeners get an exclusive selection and a focus change for that clip.
        /// </summary>
        protected override void OnMyNestedEditorClosed(IEditorModel editor, ModelShuttingDownEventArgs e)
        {
            base.OnMyNestedEditorClosed(editor, e);

            MoveView(GetFirstSelectedClipStart(TrackIndex), true);
            if (SelectionChanged != null)
            {
                SelectionChanged(SelectionType.Exclusive, TrackIndex, GetFirstSelectedClipStart(TrackIndex));
            }
            if (FocusChanged != null)
            {
                FocusChanged(GetFirstSelectedClipIndex(TrackIndex));
            }
        }

        #region IStorylineNavigationModel implementation
        /// <summary>
        /// True for data dragged from a storyline, which DoDragDrop handles as a clip move.
        /// </summary>
        protected bool IsStorylineDragData(IDataObject dataObject)
        {
            return (dataObject.GetDataPresent(DragDropFormats.Storyline));
        }

        public bool IsLogicalDragMode
        {
            get { return _isLogicalDragMode; }

            set
            {
                if (_isLogicalDragMode != value)
                {
                    _isLogicalDragMode = value;
                    OnPropertyChanged("IsLogicalDragMode");
                }
            }
        }

        public bool IsDragDropAllowed
        {
            get { return _isDragDropAllowed; }

            set
            {
                if (_isDragDropAllowed != value)
                {
                    _isDragDropAllowed = value;
                    OnPropertyChanged("IsDragDropAllowed");
                }
            }
        }

        /// <summary>
        /// Drag mode cannot be switched on while drag/drop is not allowed, but switching it off is
        /// always honored.
        /// </summary>
        public bool IsDragDropMode
        {
            get { return _isDragDropMode; }

            private set
            {
                if (!IsDragDropAllowed && value)
                {
                    return;
                }
                
                if (_isDragDropMode != value)
                {
                    _isDragDropMode = value;
                    OnPropertyChanged("IsDragDropMode");
                }
            }
        }



        #region IStorylineDragDropMonitorModel implementation

        /// <summary>
        /// Drop data qualifies only when drag/drop is allowed, it is not a transition, and it comes
        /// from a storyline or the browser. With bSwitchDragDropMode, a change in that answer
        /// switches drag mode, and entering drag mode picks the action from the data. The action
        /// read before the switch is replaced by the new one only on entry. Example: browser filter
        /// data on entry sets mode on and action FilterInsert and returns true. Any call whose
        /// action is None returns false.
        /// </summary>
        public bool CanDoDrop(IDataObject dataObject, bool bSwitchDragDropMode, out StorylineDragDropAction action)
        {
            bool isTransitionData = IsTransitionDragData(dataObject);
            bool dragDropData = IsDragDropAllowed && !isTransitionData &&
                                (IsStorylineDragData(dataObject) || IsBrowserDragData(dataObject));
            action = _dragDropAction;
            if (bSwitchDragDropMode && (IsDragDropMode != dragDropData))
            {
                IsDragDropMode = dragDropData;

                if (IsDragDropMode)
                {
                    InitDragInsert(dataObject);
                    action = _dragDropAction;
                }
            }
            if (action == StorylineDragDropAction.None)
            {
                return false;
            }
            
            return dragDropData;
        }

        /// <summary>
        /// Dragging can start only over a clip that is not a gap, on an unprotected track with
        /// drag/drop allowed.
        /// </summary>
        public bool CanDoDrag(StorylineDropZoneInfo dragInfo)
        {
            if (!dragInfo.IsOverClip)
            {
                return false;
            }

            return IsDragDropAllowed && !IsProtected &&  !IsGap(dragInfo.StorylineClipIndex);
        }
    
        /// <summary>
        /// Clamps the drop index to the last item, or to 0 on an empty list (9 with 5 items becomes
        /// 4), then builds the edit action for the current drag action. It runs that action as a
        /// simulation or for real and records the resulting replace mode. A doIt or cancel ends
        /// drag mode and clears the drop state.
        /// </summary>
        public void DoDragDrop(IDataObject dataObject, EditActionType actionType, StorylineDropZoneInfo dropInfo)
        {
            dropInfo.StorylineClipIndex = (uint)(ClipsCount > 0 ? Math.Min(dropInfo.StorylineClipIndex, ClipsCount - 1) : 0);
            DebugLog.Traceln(DL.StorylineUser, DL.StorylineModel,
                              "DoDragDrop. DropZoneInfo: ActionType={0}, InsertIndex={1}, IsReplaceMode={2}",
                              actionType, dropInfo.StorylineClipIndex, dropInfo.IsTryToReplace);
            EditActions actionID = EditActions.doNothing;
            EditActionParameterBase dropParameter;
            bool bReplace = false;
            switch (_dragDropAction)
            {
                case StorylineDragDropAction.ClipMove:
                    actionID = EditActions.StorylineSelectionMove;
                    dropParameter = new EditActionStorylineSelectionMoveParameter(dropInfo.StorylineClipIndex);
                    break;
                case StorylineDragDropAction.ClipInsert:
                    actionID = EditActions.StorylineSourceInsert;
                    // Holding Shift forces replace; a replace that only comes from the drop zone
                    // is kept only if the command reports it can do it, otherwise the parameter is
                    // rebuilt as a plain insert.
                    bReplace = KeyboardModeShift || dropInfo.IsTryToReplace;
                    dropParameter = new EditActionStorylineSourceInsertParameter(dropInfo.StorylineClipIndex, dataObject, bReplace, true );
                    if (bReplace && !KeyboardModeShift && !CanDoEditAction(actionID, EditActionType.doIt, dropParameter).CanDo)
                    {
                        bReplace = false;
                        dropParameter = new EditActionStorylineSourceInsertParameter(dropInfo.StorylineClipIndex, dataObject, bReplace, true);
                    }
                    break;
                case StorylineDragDropAction.FilterInsert:
                    actionID = EditActions.StorylineAddFilter;
                    // A filter dropped over a clip targets that item; dropped elsewhere it gets
                    // uint.MaxValue as its index.
                    dropParameter = new EditActionStorylineAddFilterParameter((uint) (dropInfo.IsOverClip ? dropInfo.StorylineClipIndex : UInt32.MaxValue), dataObject);
                    break;
                // No action was picked at drag start, so nothing is executed and no state changes.
                default:
                    return;
            }

            // Drag-over sends a stream of simulations; one that repeats the previous drop zone is
            // skipped, while doIt and cancel always run.
            if (actionType == EditActionType.simulateIt && dropInfo.Equals(_lastDropInfo))
            {
                //skip the same
                return;
            }

            DoEditActionHandleErrors(actionID, actionType, dropParameter);

            IsReplaceMode = bReplace;
            DebugLog.Traceln(DL.StorylineUser, DL.StorylineModel,
                              "DoDragDrop: ActionType={0}, InsertIndex={1}, IsReplaceMode={2}",
                              actionType, InsertStorylineIndex, _isReplaceMode);

            // Remembered only after the action ran, so the next identical simulation is skipped.
            _lastDropInfo = dropInfo;
            switch (actionType)
            {
                case EditActionType.doIt:
                case EditActionType.cancel:
                    IsDragDropMode = false;
                    IsReplaceMode = false;
                    _lastDropInfo = StorylineDropZoneInfo.Invalid;
                    _dragDropAction = StorylineDragDropAction.None;
                    break;
            }
        }

        /// <summary>
        /// Storyline data becomes a clip move and browser data becomes a filter or clip insert; any
        /// other data leaves the previous action unchanged.
        /// </summary>
        private void InitDragDropActionType(IDataObject data)
        {
            if (IsStorylineDragData(data))
            {
                _dragDropAction = StorylineDragDropAction.ClipMove;
            }
            else if (IsBrowserDragData(data))
            {
                _dragDropAction = IsFilterDragData(data) ? StorylineDragDropAction.FilterInsert : StorylineDragDropAction.ClipInsert;
            }
        }

        #endregion end of IStorylineDragDropMonitorModel implementation

        private void InitDragInsert(IDataObject data)
        {
            InitDragDropActionType(data);
        }
        #endregion IStorylineNavigationModel implementation

        #region Edit actions

        /// <summary>
        /// Dispatches storyline actions to the Do methods below, passing testOnly so each one can
        /// check without changing model state. Every other action goes to the editing handler, as
        /// CanDoEditAction when testOnly is true and as DoEditAction otherwise.
        /// </summary>
        private IEditActionResult ExecuteEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            switch (action)
            {
                case EditActions.SetFocus:
                    return DoStorylineSetFocus(actionType, parameter, testOnly);
                case EditActions.StorylineAddFilter:
                    return DoStorylineAddFilter(actionType, parameter, testOnly);
                case EditActions.StorylineSelectionSet:
                    return DoStorylineSelectionSet(actionType, parameter, testOnly);
                case EditActions.StorylineSelectionMove:
                    return DoStorylineSelectionMove(actionType, parameter, testOnly);
                case EditActions.StorylineSourceInsert:
                    return DoStorylineSourceInsert(actionType, parameter, testOnly);
                case EditActions.clearClipSelection:
                    return DoStorylineClearSelection(actionType, parameter, testOnly);
                case EditActions.StorylineCut:
                    return DoStorylineCut(actionType, testOnly);
                case EditActions.StorylineCopy:
                    return DoStorylineCopy(actionType, testOnly);
                case EditActions.StorylinePaste:
                    return DoStorylinePaste(actionType, testOnly);
                default:
                    DebugLog.Trace(DL.StorylineUser, DL.StorylineModel, "Storyline execute not supported action {0}", action);
                    if (_editingHandler == null)
                    {
                        return EditActionResultBase.ErrorResult;
                    }
                    return testOnly ? _editingHandler.CanDoEditAction(action, actionType, parameter) : _editingHandler.DoEditAction(action, actionType, parameter);
            }
        }

        /// <summary>
        /// Edit actions fail while the model is inactive or has no document and sequence.
        /// </summary>
        protected override IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            if (!IsActive || !IsStorylineInitialized)
            {
                return EditActionResultBase.ErrorResult;
            }
            return ExecuteEditAction(action, actionType, parameter, false);
        }

        /// <summary>
        /// Same guard as OnEditAction, but runs the dispatcher in check-only mode.
        /// </summary>
        protected override IEditActionResult OnCanEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            if (!IsActive || !IsStorylineInitialized)
            {
                return EditActionResultBase.ErrorResult;
            }
            return ExecuteEditAction(action, actionType, parameter, true);
        }


        /// <summary>
        /// Adds effects from browser data to the storyline. When not testing, the insert index is
        /// published before the protection check so the drop position shows. A protected track
        /// fails with a locked-track error. Afterwards IsInsertAllowed stays true only when a
        /// simulation succeeded.
        /// </summary>
        private IEditActionResult DoStorylineAddFilter(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                if (!testOnly)
                {
                    IsInsertAllowed = false;
                }
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionStorylineAddFilterParameter filterParam = parameter as EditActionStorylineAddFilterParameter;

            if (!testOnly)
            {
                IsInsertAllowed = true;
                InsertStorylineIndex = filterParam.InsertStorylineIndex;
            }
                
            if (IsProtected)
            {
                if (!testOnly)
                {
                    IsInsertAllowed = false;
                }
                return new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.StorylineAddFilter);
            }

            // In a real run IsInsertAllowed was set just above and only a protected track clears
            // it, which returns early, so this branch runs in both modes.
            if (testOnly || IsInsertAllowed)
            {
                IList<IDbObject> dbObjects = (DataObjectHelper.GetData(filterParam.Data, DragDropFormats.DbObjectList) as IList<IDbObject>);
                if (dbObjects != null)
                {
                    IStorylineAddFilterCommand command = CreateCommand<IStorylineAddFilterCommand>();
                    command.SetSequence(GetSequence());
                    command.SetEditMode(EditMode);
                    command.InsertGridIndex = filterParam.InsertStorylineIndex;

                    foreach (IDbObject dbObject in dbObjects)
                    {
                        int subIndex = 0;
                        // An effect record is used directly; a sub-record uses its super record as
                        // the effect record and the first element of its sub-id path as the sub
                        // index, or 0 when the path is empty.
                        DbFxRecord record = dbObject.Record as DbFxRecord;
                        if (record == null)
                        {
                            var subRecord = (dbObject.Record as DbSubRecord);
                            if (subRecord != null)
                            {
                                if (subRecord.SubIdPath.Length > 0)
                                {
                                    subIndex = subRecord.SubIdPath[0];
                                }
                                record = (subRecord.SuperRecord) as DbFxRecord;
                            }
                        }
                        if (record != null)
                        {
                            OperatorId opId = new OperatorId(record.EngineGuid, record.EffectGuid, record.UIGuid);
                            command.AddInsertInfo(opId, subIndex);
                        }
                        else if (dbObject.Record.AssetType == _effectCompositionAssetType)
                        {
                            command.AddInsertInfo(dbObject.Record.Guid);
                        }
                    }
                    result.CanDo = ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly);
                }
            }

            if (!testOnly)
            {
                IsInsertAllowed = result.CanDo && actionType == EditActionType.simulateIt;
            }
            return result;
        }

        /// <summary>
        /// The parameter's ClipIndex holds a storyline index and is converted to a clip index for
        /// the command and for FocusChanged, which fires only after a committed doIt.
        /// </summary>
        private IEditActionResult DoStorylineSetFocus(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterTrackClipIndex clipIndex = parameter as EditActionParameterTrackClipIndex;

            ISequenceSetFocusCommand cmd = CreateCommand<ISequenceSetFocusCommand>();
            cmd.SetSequence(Sequence.ObjectId);
            cmd.SetEditMode(EditMode);
            cmd.TrackIndex = clipIndex.TrackIndex;
            cmd.ClipIndex = StorylineIndexToClipIndex(clipIndex.ClipIndex);
            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            if (result.CanDo && actionType == EditActionType.doIt  && !testOnly && FocusChanged != null)
            {
                FocusChanged(StorylineIndexToClipIndex(clipIndex.ClipIndex));
            }   
            return result;
        }
        
        private IEditActionResult DoStorylineSelectionSet(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionStorylineSelectionSetParameter selectionParameter = parameter as EditActionStorylineSelectionSetParameter;

            // True when the focused index lies inside the selected range, or equals the start when
            // no end is given. Example: range 2–5 with focus 4 is true, focus 7 is false; only
            // then are focus and selection events raised after a committed doIt.
            bool bFocusOnOneClip = (selectionParameter.StorylineEndIndex != null 
                                    && selectionParameter.FocusedIndex >= selectionParameter.StorylineStartIndex
                                    && selectionParameter.FocusedIndex <= selectionParameter.StorylineEndIndex.Value)
                                   || (selectionParameter.StorylineEndIndex == null 
                                    && selectionParameter.FocusedIndex == selectionParameter.StorylineStartIndex);

            if (bFocusOnOneClip)
            {
                StorylineIndexToClipIndex(selectionParameter.FocusedIndex);
            }
            IStorylineSelectionSetCommand cmd = CreateCommand<IStorylineSelectionSetCommand>();
            cmd.SetSequence(Sequence.ObjectId);
            cmd.SetEditMode(EditMode);
            // The command's grid indexes are storyline indexes; the end index is set only when the
            // parameter has one.
            cmd.StartGridIndex = selectionParameter.StorylineStartIndex;
            if (selectionParameter.StorylineEndIndex != null)
            {
                cmd.EndGridIndex = selectionParameter.StorylineEndIndex.Value;
            }

            cmd.SelectType = selectionParameter.SelectionType;
            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            if (result.CanDo && actionType == EditActionType.doIt && !testOnly)
            {
                if (bFocusOnOneClip)
                {
                    if  (FocusChanged != null)
                    {
                        FocusChanged(StorylineIndexToClipIndex(selectionParameter.FocusedIndex));
                    }
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(selectionParameter.SelectionType, TrackIndex, GetStart(selectionParameter.FocusedIndex));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Without a subscriber both marks stay unassigned and the category is None, which later
        /// makes the insert use whole sources.
        /// </summary>
        private void OnGetMarkInMarkOut(out MTime markIn, out MTime markOut, out SourceCategories sourceCategory)
        {
            markIn = MTime.Unassigned;
            markOut = MTime.Unassigned;
            sourceCategory = SourceCategories.None;
            if (GetMarkInMarkOut != null)
            {
                GetMarkInMarkOut(out markIn, out markOut, out sourceCategory);
            }
        }

        /// <summary>
        /// Inserts browser assets or objects by id into the storyline at a storyline index. It
        /// publishes the insert index, rejects a protected track and collects insert infos per
        /// source. It runs the command only while inserts are allowed and leaves IsInsertAllowed
        /// true only after a successful simulation. Cancel just clears IsInsertAllowed outside test
        /// mode.
        /// </summary>
        private IEditActionResult DoStorylineSourceInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                if (!testOnly)
                {
                    IsInsertAllowed = false;
                }


                return EditActionResultBase.SuccessResult;
            }
           
            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionStorylineSourceInsertParameter insertParameter = parameter as EditActionStorylineSourceInsertParameter;

            IStorylineSourceInsertCommand command = CreateCommand<IStorylineSourceInsertCommand>();
            command.Is3DEnable = IsFeatureEnabled[PixieFeatureenum._3DIsEnabled.ToString()];
            command.SetSequence(Sequence.ObjectId);
            command.SetEditMode(EditMode);
            command.InsertGridIndex = insertParameter.InsertStorylineIndex;
            command.ReplaceExistingClip = insertParameter.Replace;
            if (_projectSettings != null)
            {
                command.DeduceFormatFromFirstClip = _projectSettings.IsUseFirstClipSettings;
            }

            if (!testOnly)
            {
                IsInsertAllowed = true;
                InsertStorylineIndex = insertParameter.InsertStorylineIndex;
            }

            if (IsProtected)
            {
                if (!testOnly)
                {
                    IsInsertAllowed = false;
                }
                return new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.StorylineSourceInsert);
            }

            string sInsertClipHint = "";
            IList<IDbObject> dbObjects = null;
            IList<ID> ids = null;
            // Data can be a clipboard or drag IDataObject carrying ids, database objects and a
            // hint string, or a bare list of database objects or of ids; with none of these the
            // action fails.
            if (insertParameter.Data is IDataObject)
            {
                ids = (DataObjectHelper.GetData(insertParameter.Data as IDataObject, DragDropFormats.ObjectIdList) as IList<ID>);
                dbObjects = (DataObjectHelper.GetData(insertParameter.Data as IDataObject, DragDropFormats.DbObjectList) as IList<IDbObject>); 
                sInsertClipHint = (string)DataObjectHelper.GetData(insertParameter.Data as IDataObject, DragDropFormats.InsertClipHint);
            }
            else if (insertParameter.Data is IList<IDbObject>)
            {
                dbObjects = insertParameter.Data as IList<IDbObject>; 
            }
            else if (insertParameter.Data is IList<ID>)
            {
                ids = insertParameter.Data as IList<ID>;
            }
            
            if (dbObjects == null && ids == null)
            {
                return EditActionResultBase.ErrorResult;
            }
            
            MTime           markIn = MTime.Unassigned;
            MTime           markOut = MTime.Unassigned;
            SourceCategories sourceCategory = SourceCategories.None;

            if (sInsertClipHint == "UseSourceMarkInMarkOut" == true)
            {
                OnGetMarkInMarkOut(out markIn, out markOut, out sourceCategory);
            }


            command.Categories = sourceCategory;
            
            // A mark range that is incomplete or not positive (for example in 5 s, out 3 s) is
            // dropped, so sources are inserted whole.
            if (markIn.IsUnassigned || markOut.IsUnassigned || markOut - markIn <= 0.0)
            {
                markIn = MTime.Unassigned;
                markOut = MTime.Unassigned;
            }

            if (dbObjects != null)
            {
                // Still images use the project's default stills duration, or 1 second without
                // project settings, aligned to the video frame length.
                MTime stillsDuration = _projectSettings != null ? new MTime(_projectSettings.DefaultStillsDuration).Align(VideoFormat.FrameLength) : new MTime(1.0).Align(VideoFormat.FrameLength);

                Braveren.TaltaNia.Commands.Sequence.InsertInfo info;
                foreach (IDbObject dbObject in dbObjects)
                {
                    info = null;
                    // Pictures, and titles when the hint asks for the default duration, get the
                    // stills duration from time 0; this applies when several objects are dropped
                    // or the asset is neither audio nor video.
                    if ((dbObjects.Count > 1
                        || (dbObject.Record.AssetType != _audioAssetType && dbObject.Record.AssetType != _videoAssetType))
                        &&
                        (dbObject.Record.AssetType == _pictureAssetType
                        || (dbObject.Record.AssetType == _titleAssetType
                        && sInsertClipHint == "UseDefaultDuration")))
                    {
                        info = new RecordInsertInfo(dbObject.Record.Guid, new MTime(0), stillsDuration);
                    }
                    else
                    {
                        // DVD projects, DVD menus, movie and DVD bundles and transitions cannot be
                        // inserted, and a single one fails the whole insert.
                        if(dbObject.Record.AssetType == _dvdProjectType
                            || dbObject.Record.AssetType ==  _dvdMenuType 
                            || dbObject.Record.AssetType == _movieBundleType
                            || dbObject.Record.AssetType == _dvdBundleType
                            || dbObject.Record.AssetType == _transitionAssetType)
                        {
                            if (!testOnly)
                            {
                                IsInsertAllowed = false;
                            }

                            return EditActionResultBase.ErrorResult;

                        }
                        if (info == null)
                        {
                            // Scene sub-records are inserted by their super record id and sub-id
                            // path with the mark range; other records by their Guid.
                            if (dbObject.Record is DbSubRecord && ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Scene) == DbRecordStatusFlags.Scene))
                            {
                                DbSubRecord subRecord = (DbSubRecord)dbObject.Record;
                                uint[] path = new uint[subRecord.SubIdPath.Length];
                                for (uint i = 0; i < subRecord.SubIdPath.Length; i++)
                                {
                                    path[i] = (uint)subRecord.SubIdPath[i];
                                }
                                info = new SceneInsertInfo(subRecord.SuperRecordId, path, markIn, markOut - markIn);
                            }
                            else
                            {
                                info = new RecordInsertInfo(dbObject.Record.Guid, markIn, markOut - markIn);
                            }
                        }
                    }

                    if (info != null)
                    {
                        command.AddInsertInfo(info);
                    }
                }
            }
            if (ids != null)
            {
                foreach (ID id in ids)
                {
                    command.AddInsertInfo(new IDInsertInfo(id, markIn, markOut - markIn));
                }
            }

            // In test mode IsInsertAllowed is not changed by this method, so the value left by
            // earlier calls gates the check.
            result.CanDo = IsInsertAllowed ? ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly) : false;
            
            if (!testOnly)
            {
                IsInsertAllowed = result.CanDo && actionType == EditActionType.simulateIt;
            }

            return result;
        }

        /// <summary>
        /// Moves, or with Control copies, the current selection to a storyline index. Unlike the
        /// insert actions, IsInsertAllowed follows the command result for both simulations and
        /// commits, and a protected track only sets CanDo to false without an error message.
        /// </summary>
        private IEditActionResult DoStorylineSelectionMove(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionStorylineSelectionMoveParameter moveParameter = parameter as EditActionStorylineSelectionMoveParameter;

            if (!testOnly)
            {
                InsertStorylineIndex = moveParameter.DestinationStorylineIndex;
            }

            if (IsProtected)
            {
                if (!testOnly)
                {
                    IsInsertAllowed = false;
                }
                result.CanDo = false;
                return result;
            }
            IStorylineSelectionMoveCommand cmd = CreateCommand<IStorylineSelectionMoveCommand>();
            cmd.SetSequence(Sequence.ObjectId);
            cmd.SetEditMode(EditMode);
            cmd.DestGridIndex = moveParameter.DestinationStorylineIndex;
            cmd.Copy = KeyboardModeControl;
            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            if (!testOnly)
            {
                IsInsertAllowed = result.CanDo;
            }
            return result;
        }

        /// <summary>
        /// Clears the sequence selection through a command; no model state changes here.
        /// </summary>
        private IEditActionResult DoStorylineClearSelection(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            var clearSequenceSelectionCommand = CreateCommand<ISequenceSelectionClearCommand>();
            clearSequenceSelectionCommand.SetSequence(Sequence.ObjectId);
            clearSequenceSelectionCommand.SetEditMode(EditMode);
            result.CanDo = ExecuteCommand(clearSequenceSelectionCommand, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Cut is a copy followed by a clip delete, both run as doIt whatever the requested type;
        /// the delete goes to the editing handler through the dispatcher's default branch, and a
        /// failed copy stops before deleting.
        /// </summary>
        private IEditActionResult DoStorylineCut(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = ExecuteEditAction(EditActions.StorylineCopy, EditActionType.doIt, null, testOnly);
            if (!result.CanDo)
            {
                return result;
            }

            return ExecuteEditAction(EditActions.clipDelete, EditActionType.doIt, null, testOnly);
               
        }

        /// <summary>
        /// Puts the sequence's storyline clipboard object on the system clipboard without
        /// serializing it; CanDo only reports whether such an object exists.
        /// </summary>
        private IEditActionResult DoStorylineCopy(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            IClipboardObject clipboard = Sequence.StorylineClipboard;
            result.CanDo = clipboard != null;
            if (testOnly)
            {
                return result;
            }

            if (clipboard != null)
            {
                DataObject obj = new DataObject();                                                
              
                DataObjectHelper.SetDataNonSerialized(obj, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipboard);
                
                ClipboardWrapper.SetDataObject(obj);
            }
            return result;
        }
        
        /// <summary>
        /// Reads the clipboard object written by DoStorylineCopy and pastes it at the scrubber
        /// time; a clipboard without that format fails.
        /// </summary>
        private IEditActionResult DoStorylinePaste(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            IDataObject dataObject = ClipboardWrapper.GetDataObject();
            if (dataObject == null)
            {
                return result;
            }

            IClipboardObject clipboard = DataObjectHelper.GetData(dataObject, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
            if (clipboard == null)
            {
                return result;
            }

            IPasteToStorylineCommand command = CreateCommand<IPasteToStorylineCommand>();
            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            command.Clipboard = clipboard;
            command.Position = ScrubberTime;
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }
        #endregion end of private methods

        #region ClearSelection

        public ICommand ClearSelectionCommand
        {
            get { return _clearSelectionCommand; }
        }

        private void ExecuteClearSelection(object parameter)
        {
            DoEditAction(EditActions.clearClipSelection, EditActionType.doIt);
        }
        #endregion

        #region Select all

        public ICommand SelectAllCommand
        {
            get { return _selectAllCommand; }
        }

        /// <summary>
        /// Selects every story item from 0 to ClipsCount - 1 as one committed selection set; an
        /// empty storyline is ignored.
        /// </summary>
        private void ExecuteSelectAll(object parameter)
        {
            if (ClipsCount < 1)
            {
                return;
            }
            DoEditAction(EditActions.StorylineSelectionSet, EditActionType.doIt, new EditActionStorylineSelectionSetParameter(0, ClipsCount - 1));
        }
        #endregion

        #region DeleteSelectionCommand

        public ICommand DeleteSelectionCommand
        {
            get { return _deleteSelectionCommand; }
        }

        /// <summary>
        /// Delete is not handled here and goes to the editing handler through the dispatcher.
        /// </summary>
        private void ExecuteDeleteSelection(object parameter)
        {
            DoEditAction(EditActions.clipDelete);
        }
        #endregion

        #region Navigate Command

        public ICommand NavigateCommand
        {
            get { return _navigateCommand; }
        }
        /// <summary>
        /// Turns a keyboard navigation point into a signed step from the focused item, clamps the
        /// target to the list, and steps off a gap in the direction of travel. It scrolls the
        /// target into view, then either only moves focus (Control) or selects that single item,
        /// extending with Shift and exclusively otherwise. Needs at least two items.
        /// </summary>
        private void ExecuteNavigate(object parameter)
        {
            if (!(parameter is KeyboardNavigationPoint))
            {
                return;
            }

            KeyboardNavigationPoint navPoint = (KeyboardNavigationPoint)parameter;
            if (ClipsCount <= 1)
            {
                return;
            }

            int step;
            uint currentIndex = _focusedIndex;
            uint focusStorylineIndex;
            SelectionType selectionType;

            switch (navPoint)
            {
                case KeyboardNavigationPoint.First:
                    // First and Last are expressed as steps so the clamping and gap handling below
                    // also cover them. Example: 10 items with focus 3 give −3 for First and 6 for
                    // Last.
                    step = -(int)currentIndex;
                    break;
                case KeyboardNavigationPoint.Last:
                    step = (int)(ClipsCount - currentIndex) - 1;
                    break;
                case KeyboardNavigationPoint.Previous:
                    step = -1;
                    break;
                case KeyboardNavigationPoint.Next:
                    step = 1;
                    break;
                case KeyboardNavigationPoint.NextPage:
                    step = (int)VisibleClipsCount;
                    break;
                case KeyboardNavigationPoint.PreviousPage:
                    step = -(int)VisibleClipsCount;
                    break;
                default:
                    return;
            }

            // The uint plus int sum is computed as long, so a negative result clamps to 0 instead
            // of wrapping; a sum past the end clamps to the last index.
            focusStorylineIndex = (uint)Math.Min(ClipsCount - 1, Math.Max(currentIndex + step, 0));

            if (!IsSelectable(focusStorylineIndex))
            {
                focusStorylineIndex = GetClosestSelectableIndex(focusStorylineIndex, step > 0);
            }

            BringItemIntoView(focusStorylineIndex, step);

            if (KeyboardModeControl)
            {
                DoEditAction(EditActions.SetFocus, EditActionType.doIt, new EditActionParameterTrackClipIndex(focusStorylineIndex, TrackIndex));
                return;
            }

            uint selectStartIndex;
            uint selectEndIndex;
            if (KeyboardModeShift)
            {
                selectionType = SelectionType.Extend;
                selectStartIndex = focusStorylineIndex;
                selectEndIndex = focusStorylineIndex;
            }
            else
            {
                selectionType = SelectionType.Exclusive;
                selectStartIndex = focusStorylineIndex;
                selectEndIndex = focusStorylineIndex;
            }

            DebugLog.Trace(DL.StorylineUser, DL.StorylineNavigation, "selectStartIndex={0}, selectEndIndex={1}\n", selectStartIndex, selectEndIndex);
            DoEditAction(EditActions.StorylineSelectionSet, EditActionType.doIt, 
                         new EditActionStorylineSelectionSetParameter(selectStartIndex, selectEndIndex, focusStorylineIndex, selectionType));
        }
        #endregion

        #region ToggleFocusedClipSelectionCommand

        public ICommand ToggleFocusedClipSelectionCommand
        {
            get { return _toggleFocusedClipSelectionCommand; }
        }

        /// <summary>
        /// Toggles selection of the focused item alone; both the field and the property give the
        /// same storyline index.
        /// </summary>
        private void ExecuteToggleFocusedClipSelection(object parameter)
        {
            DoEditAction(EditActions.StorylineSelectionSet, EditActionType.doIt,
                         new EditActionStorylineSelectionSetParameter(_focusedIndex, _focusedIndex, FocusedIndex, SelectionType.Toggle));
        }
        #endregion

        /// <summary>
        /// Pairs a story item with its position in its list, so RefreshStoryItems can sort by Id
        /// and still report storyline indexes.
        /// </summary>
        private struct StoryItemInfo
        {
            public uint StorylineIndex; 
            public IStoryItem Item;
            public StoryItemInfo(uint storylineIndex, IStoryItem item) { StorylineIndex = storylineIndex; Item = item; }
        }
    }


}
