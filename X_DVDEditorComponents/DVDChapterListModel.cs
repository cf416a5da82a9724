/*
 * Keeps a list of chapter, return and unlinked-anchor items in step with a DVD project and turns
 * user actions on that list into project commands. Document changes arrive through
 * OnDocumentChangedUIThread or ForceDocumentUpdate and go to DocumentUpdate and then
 * ChapterMarker_Update. That method reads Project.AnchorList_GetInfo, merges the results into
 * ChapterList by mark-and-sweep, and brings the nested selection model in line with each item's
 * IsSelected. Timeline scrubber changes reach UpdateScrubberTime, which works out what sits under
 * the playhead and refreshes command availability; this is put off while the player runs or a
 * simulated command executes. Every command action creates a command, fills it, checks CanDo,
 * takes the sequence's context lock and then executes. The _ignoreSelectedChange flag stops
 * selection-model edits from writing back into item flags partway through an update.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using ICommand = System.Windows.Input.ICommand;
#endregion

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class DVDChapterListModel : BaseDVDEditorModel, IDVDChapterListModel
    {

        /// <summary>
        /// Chooses how return items are scoped and coloured in ChapterMarker_Update. When true,
        /// every return counts as being in the selected sequence and is coloured by its
        /// ReturnMenuSequenceIndex. When false, both follow the anchor's own MenuSequenceIndex. The
        /// field is private and nothing in this class assigns it after initialisation, so the false
        /// branches are the ones that run.
        /// </summary>
        private bool GLOBAL_RETURNS = false;
        private IBasePlayerModel _timelinePlayerModel;
        /// <summary>
        /// The setter moves the PropertyChanged subscription from the old player to the new one, so
        /// replacing or nulling the player leaves no handler on the previous instance. The getter
        /// is private; other code in the class reads the field directly.
        /// </summary>
        public IBasePlayerModel TimelinePlayerModel
        {
            private get { return _timelinePlayerModel; }
            set
            {
                if (_timelinePlayerModel != null)
                {
                    _timelinePlayerModel.PropertyChanged -= OnTimelinePlayerModel_PropertyChanged;
                }
                _timelinePlayerModel = value;
                if (_timelinePlayerModel != null)
                {
                    _timelinePlayerModel.PropertyChanged += OnTimelinePlayerModel_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Only the transition to "not playing" matters here. It catches up on a scrubber update
        /// that OnTimelineModel_PropertyChanged deferred while playback was moving the scrubber.
        /// Other player properties are ignored.
        /// </summary>
        private void OnTimelinePlayerModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPlaying" && _timelinePlayerModel != null && _timelinePlayerModel.IsPlaying == false)
            {
                if (_scrubberTimeNeedsUpdating)
                {
                    UpdateScrubberTime();
                }
            }
        }

        private IDVDTimelineModel _timelineModel;
        public IDVDTimelineModel TimelineModel
        {
            get { return _timelineModel; }
            set
            {
                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged -= OnTimelineModel_PropertyChanged;
                }
                _timelineModel = value;
                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged += OnTimelineModel_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// A ScrubberTime change is ignored while the user drags, because the IsScrubbing branch
        /// below does a single update when the drag ends. It is deferred while a simulated command
        /// runs or the player is playing, so a stream of position changes does not recompute
        /// playhead status on every tick. Otherwise it is handled at once.
        /// </summary>
        private void OnTimelineModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_timelineModel == null)
                return;

            if (e.PropertyName == "ScrubberTime")
            {
                if (_timelineModel.IsScrubbing == true)
                    return;
                else if (_isCmdExecSimMode || (_timelinePlayerModel != null && _timelinePlayerModel.IsPlaying))
                    _scrubberTimeNeedsUpdating = true;
                else
                    UpdateScrubberTime();
            }
            else if ((e.PropertyName == "IsScrubbing") && (_timelineModel.IsScrubbing == false))
            {
                UpdateScrubberTime();
            }
        }
        /// <summary>
        /// Records whether the command about to run is a simulation, and the flag keeps that value
        /// until the next command starts. Before a real command runs, any pending scrubber update
        /// is flushed so playhead status and can-execute state are current first. Base handling
        /// runs after that.
        /// </summary>
        protected override void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
        {
            _isCmdExecSimMode = e.CustomCommandInfo.Simulate;
            if ((_isCmdExecSimMode == false) && _scrubberTimeNeedsUpdating)
            {
                UpdateScrubberTime();
            }
            base.OnCommandExecuting(sender, e);
        }
        /// <summary>
        /// The pending flag is cleared before the null check, so a deferred update counts as done
        /// even when there is no timeline. The position is compared with the last one processed, so
        /// repeated notifications for the same time recompute only once: 12.5 followed by 12.5
        /// triggers one update. Because the cached time starts at 0.0, a first update at position
        /// 0.0 returns here without recomputing.
        /// </summary>
        private void UpdateScrubberTime()
        {
            _scrubberTimeNeedsUpdating = false;
            if (_timelineModel == null)
                return;

            double timelinePlayerPos = _timelineModel.ScrubberTime;
            if (_prevScrubberTime == timelinePlayerPos)
                return;
            _prevScrubberTime = timelinePlayerPos;
            // Order matters: UpdateCanExecReturnCmd reads IsReturnChapterUnderPlayhead to decide
            // which command to notify, so playhead status must be refreshed first.
            UpdateChapterUnderPlayerHeadStatus();
            UpdateCanExecReturnCmd();
            UpdateCanExecAddChapterCmd();
        }

        // report if player head is on an anchor
        public bool IsChapterUnderPlayhead
        {
            get { return _isChapterUnderPlayhead; }
            // Unlike TargetMenuIndexOfSelectedReturn, this setter raises a change notification on
            // every assignment, even when the value does not change.
            private set
            {
                _isChapterUnderPlayhead = value;
                OnPropertyChanged("IsChapterUnderPlayhead");
            }
        }
        public bool IsReturnChapterUnderPlayhead
        {
            get { return _isReturnChapterUnderPlayhead; }
            private set
            {
                _isReturnChapterUnderPlayhead = value;
                OnPropertyChanged("IsReturnChapterUnderPlayhead");
            }
        }
        /// <summary>
        /// Looks for the item whose start equals the scrubber time exactly. On a miss it clears
        /// both flags and the cached anchor UID. On a hit it caches the UID that
        /// DeleteReturnCommandExecute and DeleteReturnCommandCanExecute act on. The return flag is
        /// recomputed only when Project is set; otherwise it keeps its previous value.
        /// </summary>
        private void UpdateChapterUnderPlayerHeadStatus()
        {
            UInt32? uid = GetChapterUidUnderPlayhead();
            if (uid == null)
            {
                // chapter has disappeared
                IsChapterUnderPlayhead = false;
                IsReturnChapterUnderPlayhead = false;
                _anchorUIDUnderPlayhead = null;
                return;
            }
            IsChapterUnderPlayhead = true;
            _anchorUIDUnderPlayhead = (UInt32)uid;
            List<UInt32> startProgramChainUIDs;
            List<UInt32> endProgramChainUIDs;
            if (Project != null)
            {
                // Only the end chain list is used here; the start chains are ignored.
                Project.Anchor_GetTopmostProgramChains((UInt32)_anchorUIDUnderPlayhead, out startProgramChainUIDs, out endProgramChainUIDs);
                // A return is recognised by the anchor ending at least one topmost program chain;
                // otherwise it is a plain chapter.
                IsReturnChapterUnderPlayhead = (endProgramChainUIDs.Count > 0);
            }
        }

        private bool _isChapterUnderPlayhead; // suppose to turn on green dot, indicating user can push create/delete return buttons 
        private bool _isReturnChapterUnderPlayhead; // turn on green add button if not return
        private UInt32? _anchorUIDUnderPlayhead; // UID of selcted anchor or start of PGC, null == none selected

        /// <summary>
        /// When a chapterlist item is single selected, tell whoever cares to update the parent view.
        /// Invokes a new delegate in each time is is called..
        /// </summary>
        public event RequestMenuViewDelegate RequestMenuView;

        /// <summary>
        /// set when user requests a menu view change via chapter item click..
        /// I want to show user the return for the chapter (should be only one chapter) associated with click..
        /// Is updated when chaptermarkerupdate happens.
        /// </summary>
        public uint? TargetMenuIndexOfSelectedReturn
        {
            get { return _targetMenuIndexOfSelectedReturn; }
            // Notification is raised only when the value actually changes, so assigning null over
            // null or the same index twice is silent.
            private set
            {
                uint? oldValue = _targetMenuIndexOfSelectedReturn;
                uint? newValue = value;
                if (oldValue != newValue)
                {
                    _targetMenuIndexOfSelectedReturn = value;
                    OnPropertyChanged("TargetMenuIndexOfSelectedReturn");
                }
            }
        }


        //IDVDChapterListModel Interface implementation
        #region Commands
        #region Add Chapter
        public ICommand AddChapterCommand { get { return _addChapterCommand; } }
        /// <summary>
        /// The success flag from AddChapterCommand_Do is discarded; failure to add simply does
        /// nothing.
        /// </summary>
        private void ExecuteAddChapter(object parameter)
        {
            AddChapterCommand_Do(false);
        }
        private bool AddChapterCommandCanExecute(object Parameter)
        {
            return AddChapterCommand_Do(true);
        }
        /// <summary>
        /// One method serves both can-execute and execute. It builds the same anchor-set command at
        /// the current scrubber time for this bucket. With CanDoTestOnly it returns CanDo without
        /// running anything. It returns false when there is no document or timeline, when CanDo
        /// refuses, or when the context lock is not granted.
        /// </summary>
        private bool AddChapterCommand_Do(bool CanDoTestOnly)
        {
            // create and setup the command
            using (new GBMess(RD.User, RD.DVDEditorPerformance, "AddChapterCommand_Do"))
            {
                if (Document == null || TimelineModel == null)
                    return false;
                IDVDBucketAnchorSetCommand command = CreateCommand<IDVDBucketAnchorSetCommand>();
                command.DVDProjectId = Document.RootObjectId;
                command.BucketId = BucketId;
                // The raw scrubber time is used as the position; unlike drags in
                // DoMoveAnchorCommand, it is not passed through Align with the frame length here.
                command.Position = (MTime)TimelineModel.ScrubberTime;
                command.AnchorName = "Anchor with no chapter links"; // chapter link is created when anchor is created
                command.PTT = true;
                command.Pinned = false;

                if (CanDoTestOnly)
                    return (command.CanDo());
                // Execution is gated twice: the command must accept its parameters and the command
                // sequence must grant the context lock. If either fails, the method reports false
                // and nothing is executed.
                if (command.CanDo())
                {
                    // Send the command to the command sequence
                    if (CommandSequence.TryLockContext(command))
                    {
                        CommandSequence.Execute(command);
                        return (true);
                    }
                }
                return (false);
            }

        }
        #endregion
        #region Delete Chapter
        public ICommand DeleteChapterCommand { get { return _deleteChapterCommand; } }
        /// <summary>
        /// Deletes only the chapter that starts exactly at the playhead. Document is read before
        /// the playhead lookup, so a document must already be set. If nothing sits under the
        /// playhead, the command is created but never run.
        /// </summary>
        private void ExecuteDeleteChapter(object parameter)
        {
            IDVDBucketChaptersDeleteCommand command = CreateCommand<IDVDBucketChaptersDeleteCommand>();
            command.DVDProjectId = Document.RootObjectId;
            command.BucketId = BucketId;

            // use the chapter that the Player head is on. 
            UInt32? chapUID = GetChapterUidUnderPlayhead();
            if (chapUID == null)
                return;
            IList<UInt32> list = new List<UInt32>();
            list.Add((UInt32)chapUID);
            command.AnchorUids = list;
            command.DVDProjectId = Document.RootObjectId;

            if (command.CanDo())
            {
                if (CommandSequence.TryLockContext(command))
                {
                    CommandSequence.Execute(command);
                }
            }
        }

        /// <summary>
        /// Uses exact equality between an item's StartTime and the scrubber time, so the playhead
        /// must sit exactly on the item's start. The first match in ChapterList order wins; if two
        /// items share a start time, the earlier one in the collection is returned. Returns null
        /// when there is no list or no timeline.
        /// </summary>
        private UInt32? GetChapterUidUnderPlayhead()
        {
            if ((ChapterList == null) || (TimelineModel == null))
                return null;
            foreach (IChapterListItem aChapterListItem in ChapterList)
            {
                if (aChapterListItem.StartTime == TimelineModel.ScrubberTime)
                {
                    return (aChapterListItem.UID);
                }
            }
            return (null);
        }
        #endregion
        #region Delete Selected Chapters

        public ICommand DeleteSelectedChaptersCommand { get { return _deleteSelectedChaptersCommand; } }
        /// <summary>
        /// Collects every selected item's UID; singleItem ends up as the last selected item found.
        /// When exactly one item is selected and it is a return (End), it is deleted through
        /// DeleteReturn. Any other selection, including a mix of types, goes to a single bulk
        /// chapter delete.
        /// </summary>
        private void ExecuteDeleteSelectedChapters(object parameter)
        {
            // If selection list contains a single return chapter, then delete it as a return
            IList<UInt32> list = new List<UInt32>(); //create empty list
            IChapterListItem singleItem = null;

            // Gather up the selected chapters
            foreach (IChapterListItem chapter in ChapterList)
            {
                if (chapter.IsSelected == true)
                {
                    singleItem = chapter;
                    list.Add(chapter.UID);
                }
            }
            if ((list.Count == 1) && (singleItem != null) && (singleItem.ItemType == ChapterListItemType.End))
            {
                DeleteReturn(singleItem.UID, false);
                return;
            }

            IDVDBucketChaptersDeleteCommand command = CreateCommand<IDVDBucketChaptersDeleteCommand>();
            command.DVDProjectId = Document.RootObjectId;
            command.BucketId = BucketId;
            // An empty selection returns here, after the delete command has been created but
            // before it is filled or executed.
            if (list.Count == 0)
                return;
            command.AnchorUids = list;

            if (command.CanDo())
            {
                if (CommandSequence.TryLockContext(command))
                {
                    CommandSequence.Execute(command);
                }
            }
        }
        #endregion
        #region DeleteSelectedPGCs
        public ICommand DeleteSelectedPGCsCommand { get { return _deleteSelectedPGCsCommand; } }
        private void ExecuteDeleteSelectedPGCs(object parameter)
        {
            IDVDProgramChainDeleteCommand command = CreateCommand<IDVDProgramChainDeleteCommand>();
            command.DVDProjectId = Document.RootObjectId;


            if (command.CanDo() && CommandSequence.TryLockContext(command))
            {
                CommandSequence.Execute(command);
            }
        }

        #endregion
        #region Create Return
        public ICommand CreateReturnCommand { get { return _createReturnCommand; } }
        /// <summary>
        /// Creates a return by asking an adjust-program command to move an end (AdjustStart false)
        /// to the scrubber time, snapping by the timeline's magnetic frames. No anchor UID is set
        /// here, unlike the drag path in DoMoveAnchorCommand. Any missing timeline, document or
        /// project makes this a no-op.
        /// </summary>
        private void CreateReturnCommandExecute(object parameter)
        {
            if ((TimelineModel == null) || (Document == null) || (Project == null))
                return;

            IDVDAdjustProgramCommand adjustCommand = CreateCommand<IDVDAdjustProgramCommand>();
            adjustCommand.BucketId = BucketId;
            adjustCommand.DVDProjectId = Document.RootObjectId;
            adjustCommand.AdjustStart = false;
            adjustCommand.NewPosition = (MTime)TimelineModel.ScrubberTime;
            adjustCommand.SnapFrames = TimelineModel.MagneticFrames;

            if (adjustCommand.CanDo())
            {
                if (CommandSequence.TryLockContext(adjustCommand))
                {
                    CommandSequence.Execute(adjustCommand);
                }
            }
        }
        /// <summary>
        /// Repeats the command setup of CreateReturnCommandExecute field for field, so the check
        /// tests the same request that would be executed. A change to one method must be mirrored
        /// in the other.
        /// </summary>
        private bool CreateReturnCommandCanExecute(object Parameter)
        {
            if ((TimelineModel == null) || (Document == null) || (Project == null))
                return false;

            IDVDAdjustProgramCommand adjustCommand = CreateCommand<IDVDAdjustProgramCommand>();
            adjustCommand.BucketId = BucketId;
            adjustCommand.DVDProjectId = Document.RootObjectId;
            adjustCommand.AdjustStart = false;
            adjustCommand.NewPosition = (MTime)TimelineModel.ScrubberTime;
            adjustCommand.SnapFrames = TimelineModel.MagneticFrames;

            return (adjustCommand.CanDo());
        }
        #endregion
        #region Delete Return
        public ICommand DeleteReturnCommand { get { return _deleteReturnCommand; } }

        /// <summary>
        /// Acts on the anchor UID cached by UpdateChapterUnderPlayerHeadStatus rather than looking
        /// up the playhead again. Both execute and can-execute depend on that method having run
        /// since the scrubber last moved.
        /// </summary>
        private void DeleteReturnCommandExecute(object parameter)
        {
            if ((IsReturnChapterUnderPlayhead == false) || (_anchorUIDUnderPlayhead == null))
                return;

            DeleteReturn((uint)_anchorUIDUnderPlayhead, false);
        }
        private bool DeleteReturnCommandCanExecute(object Parameter)
        {
            if ((IsReturnChapterUnderPlayhead == false) || (_anchorUIDUnderPlayhead == null))
                return false;

            return DeleteReturn((uint)_anchorUIDUnderPlayhead, true);
        }

        /// <summary>
        /// Deletes the return anchored at anchorUID. In test-only mode it reports only CanDo. It
        /// returns false when there is no document, when CanDo refuses, or when the context lock is
        /// not granted.
        /// </summary>
        private bool DeleteReturn(uint anchorUID, bool CanDoTestOnly)
        {
            if (Document == null)
                return false;

            IDVDDeleteReturnCommand deleteCommand = CreateCommand<IDVDDeleteReturnCommand>();
            deleteCommand.DVDProjectId = Document.RootObjectId;
            deleteCommand.AnchorUID = anchorUID;

            if (CanDoTestOnly == true)
                return (deleteCommand.CanDo());

            if (deleteCommand.CanDo() && CommandSequence.TryLockContext(deleteCommand))
            {
                CommandSequence.Execute(deleteCommand);
                return (true);
            }
            return (false);
        }
        #endregion


        /// <summary>
        /// Raises RequestMenuView with this model as the argument and does nothing when there are
        /// no subscribers. AnchorCommand_Cancel calls it as well, so a cancelled drag also requests
        /// a menu view.
        /// </summary>
        public void ObjectDraggedOutOfTrough()
        {
            if (RequestMenuView != null)
                RequestMenuView(this);
        }
        #endregion

        #region Anchor Commands

        /// <summary>
        /// Called when a drag is cancelled via esc key.
        /// </summary>
        public void AnchorCommand_Cancel()
        {
            // The simulation is cancelled first so the previewed drag is rolled back before
            // listeners react to the view request.
            CommandSequence.CancelSimulation();
            ObjectDraggedOutOfTrough();
        }
        /// <summary>
        /// Check-only entry for drags. bCommit is passed as false, so the command that is checked
        /// is the simulated one.
        /// </summary>
        public bool MoveAnchorCommand_CanDo(IChapterListItem Item, MTime position)
        {
            return (DoMoveAnchorCommand(Item, position, false, true));
        }
        public void MoveAnchorCommand_Do(IChapterListItem Item, MTime position, bool bCommit)
        {
            DoMoveAnchorCommand(Item, position, bCommit, false);
        }


        /// <summary>
        /// Chapter and return items (Start and End) are moved with an adjust-program command:
        /// AdjustStart is true for a Start and false for an End. Unlinked anchors use a
        /// bucket-anchor move command instead. An uncommitted call sets Simulate and runs
        /// asynchronously as a live drag preview; a commit runs synchronously. Document and
        /// TimelineModel are read without null checks, so both must be set.
        /// </summary>
        private bool DoMoveAnchorCommand(IChapterListItem Item, MTime position, bool bCommit, bool CanDoCheckOnly)
        {
            if (Item.ItemType != ChapterListItemType.Unlinked)
            {
                using (new GBMess(RD.User, RD.DVDEditorPerformance, "DoMoveAnchorCmd Exec"))
                {
                    // The requested position is passed through Align with the frame length of the
                    // timeline's video format before it is stored on the command. The unlinked
                    // branch below does the same.
                    MTime pos = position.Align(TimelineModel.VideoFormat.FrameLength);

                    IDVDAdjustProgramCommand command = CreateCommand<IDVDAdjustProgramCommand>();
                    if (Item.ItemType == ChapterListItemType.Unlinked)
                        return false;
                    command.BucketId = BucketId;
                    command.DVDProjectId = Document.RootObjectId;
                    command.AdjustStart = Item.ItemType == ChapterListItemType.Start ? true : false;
                    command.NewPosition = pos;
                    command.AnchorUID = Item.UID;
                    command.Simulate = !bCommit;
                    command.SnapFrames = TimelineModel.MagneticFrames;
                    if (CanDoCheckOnly)
                    {
                        return (command.CanDo());
                    }
                    if (command.CanDo())
                    {
                        if (CommandSequence.TryLockContext(command))
                        {
                            if (bCommit == true)
                            {
                                CommandSequence.Execute(command);
                            }
                            else
                            {
                                CommandSequence.ExecuteAsync(command, null);
                            }
                        }
                        // This result reflects CanDo only: when the context lock is refused,
                        // nothing executes but true is still returned.
                        return (true);
                    }
                    return (false);
                }
            }
            else
            {
                IDVDBucketAnchorMoveCommand command = CreateCommand<IDVDBucketAnchorMoveCommand>();
                command.DVDProjectId = Document.RootObjectId;
                command.BucketId = BucketId;
                // Without a bucket, nothing is filled or run and the method reports false.
                if (Bucket == null)
                    return false;
                command.AnchorUID = Item.UID;

                MTime pos = position.Align(TimelineModel.VideoFormat.FrameLength);
                command.Position = pos;
                command.SnapFrames = TimelineModel.MagneticFrames;
                command.Simulate = !bCommit;
                if (CanDoCheckOnly)
                {
                    return (command.CanDo());
                }
                else
                {
                    if (command.CanDo())
                    {
                        if (CommandSequence.TryLockContext(command))
                        {
                            if (bCommit == true)
                            {
                                CommandSequence.Execute(command);
                            }
                            else
                            {
                                CommandSequence.ExecuteAsync(command, null);
                            }
                        }
                        // As in the linked branch, a passing CanDo returns true whether or not the
                        // context lock was granted.
                        return (true);
                    }
                }
            }
            return (false);
        }

        #endregion

        #region Button Commands

        /// <summary>
        /// Check-only entry: it runs the shared helper with bCommit false and CanDoCheckOnly true.
        /// </summary>
        public bool LinkButtonToPositionCommand_CanDo(IDVDButtonInfo item, MTime NewPosition)
        {
            return LinkButtonToPositionCommand(item, NewPosition, false, true);
        }
        public void LinkButtonToPosition_Do(IDVDButtonInfo Item, MTime NewPosition, bool bCommit)
        {
            LinkButtonToPositionCommand(Item, NewPosition, bCommit, false);
        }
        /// <summary>
        /// Resolves the first id in Item.ButtonIds to a button RefId by scanning
        /// DVDMenuInfo.Buttons. It then asks Project for the link at the selected menu index and
        /// that RefId, and moves that link to NewPosition. It returns false when there is no menu
        /// info, the item is null or has no ids, no button matches, no menu is selected, or the
        /// link lookup fails. Only ButtonIds[0] is considered.
        /// </summary>
        private bool LinkButtonToPositionCommand(IDVDButtonInfo Item, MTime NewPosition, bool bCommit, bool CanDoCheckOnly)
        {
            // Create and Setup the Command..
            if (DVDMenuInfo == null)
                return false;
            IDVDLinkButtonToPositionCommand command = CreateCommand<IDVDLinkButtonToPositionCommand>();
            command.DVDProjectId = Document.RootObjectId;
            command.BucketId = BucketId;
            // determine ctive button , first get button id
            if (Item == null || Item.ButtonIds.Count == 0)
                return false;
            // -1 marks "no matching button". The loop breaks at the first button whose id matches.
            int index = -1;
            foreach (IDVDButton aButton in DVDMenuInfo.Buttons)
            {
                if (aButton.ButtonId == Item.ButtonIds[0])
                {
                    index = aButton.RefId;
                    break;
                }
            }
            if (index == -1)
                return false;

            // The -1 sentinel is rejected before the cast to uint, because casting -1 would
            // produce 4294967295 as a menu index.
            if (_selectedMenuIndex < 0)
                return false;
            uint linkUID, linkIndex;
            if (!Project.MenuRenderID_GetLink((uint)_selectedMenuIndex, (uint)index, out linkUID, out linkIndex))
                return false;

            command.LinkUID = linkUID;
            command.Position = NewPosition;

            command.Simulate = !bCommit;
            command.SnapFrames = TimelineModel.MagneticFrames;
            if (CanDoCheckOnly == true)
                return (command.CanDo());

            if (command.CanDo())
            {
                // Unlike DoMoveAnchorCommand, the uncommitted path also calls Execute
                // synchronously; only the Simulate flag set above tells a preview apart from a
                // commit. A passing CanDo returns true even when the lock is refused.
                if (CommandSequence.TryLockContext(command))
                {
                    CommandSequence.Execute(command);
                }

                return (true);
            }
            return (false);

        }
        /// <summary>
        /// Determines if new start positions are out of the current viewing area of the timeline, if so, 
        /// then it scrolls to a postition in the timeline.
        /// </summary>
        /// <param name="nextItem"></param>
        public void UpdateScrollArea(IChapterListItem nextItem)
        {
            if (_timelineModel == null)
                return;
            // Keeps the item inside the visible window with a margin of 10% of the visible span.
            // For example, with a visible start of 100 and a span of 50, the margin is 5 and the
            // window ends at 150. An item at 148 gives 148 + 5 = 153 > 150, so the start becomes
            // 148 + 5 - 50 = 103. An item at 102 gives 97 < 100, so the start becomes 97. An item
            // at 3 would give -2, which is clamped to 0. nextItem must not be null.
            if (nextItem.StartTime + _timelineModel.VisibleTimespan * 0.1 > _timelineModel.VisibleStartTime + _timelineModel.VisibleTimespan)
                _timelineModel.VisibleStartTime = (double)
                    (nextItem.StartTime + _timelineModel.VisibleTimespan * 0.1 - _timelineModel.VisibleTimespan);
            else if (nextItem.StartTime - _timelineModel.VisibleTimespan * 0.1 < _timelineModel.VisibleStartTime)
                _timelineModel.VisibleStartTime = Math.Max(0.0, (double)
                    (nextItem.StartTime - _timelineModel.VisibleTimespan * 0.1));
        }
        #endregion

        #region Properties
        public ChapterListCollection ChapterList { get { return _chapterList; } }

        /// <summary>
        /// Set by ChapterMarker_Update after each rebuild. It notifies only on an actual change and
        /// starts as true to match the initially empty collection.
        /// </summary>
        public bool IsChapterListEmpty
        {
            get { return _isChapterListEmtpy; }
            set
            {
                if (_isChapterListEmtpy == value)
                    return;
                _isChapterListEmtpy = value;
                OnPropertyChanged("IsChapterListEmpty");
            }
        }
        /// <summary>
        /// Reads the live collection count; no change notification is raised for this property.
        /// </summary>
        public int ChapterCount { get { return ChapterList.Count; } }
        public SelectionModel<IChapterListItem> ChapterSelectionModel
        {
            get { return _chapterSelectionModel; }
            private set { _chapterSelectionModel = value; }
        }

        #endregion

        /// <summary>
        /// gets menu index of selected menu
        /// </summary>
        private int _selectedMenuIndex
        {
            get
            {
                // Derived from _selectedMenu, which only ChapterMarker_Update refreshes, so it
                // reflects the menu that was selected at the last marker update, not a live value.
                // -1 means no menu or no project.
                if (_selectedMenu != null && Project != null)
                    return ((int)Project.GetMenuIndex(_selectedMenu.ObjectId));
                return (-1);
            }
        }

        #region private members

        // Book keeping members
        private uint? _targetMenuIndexOfSelectedReturn = null;
        /// <summary>
        /// The item objects in this collection stay the same across updates: ReconcileItem copies
        /// new values into matching items, so bindings to an existing item keep working.
        /// </summary>
        private ChapterListCollection _chapterList = new ChapterListCollection();
        private bool _isChapterListEmtpy = true;

        // Commands
        private ModelCommand _addChapterCommand;
        private ModelCommand _deleteChapterCommand;
        private ModelCommand _deleteSelectedChaptersCommand;
        private ModelCommand _deleteSelectedPGCsCommand;
        private ModelCommand _createReturnCommand;
        private ModelCommand _deleteReturnCommand;


        // More members
        private SelectionModel<IChapterListItem> _chapterSelectionModel;
        private IDVDMenu _selectedMenu;
        /// <summary>
        /// Last scrubber time acted on by UpdateScrubberTime, used to skip repeated notifications
        /// for the same position.
        /// </summary>
        private double _prevScrubberTime = 0.0;
        /// <summary>
        /// Value of the Simulate flag from the most recent command, as recorded in
        /// OnCommandExecuting.
        /// </summary>
        private bool _isCmdExecSimMode = false;
        /// <summary>
        /// Set when a scrubber change arrives during playback or simulation. It is consumed when
        /// playback stops, when a real command starts, or by any UpdateScrubberTime call.
        /// </summary>
        private bool _scrubberTimeNeedsUpdating = false;

        /// <summary>
        /// The four translated strings are looked up once at construction and reused for every
        /// item's tooltip in ChapterMarker_Update.
        /// </summary>
        private string _linknameNone_translation;
        private string _chapterMarker_translation;
        private string _returnChapterMarker_translation;
        private string _unlikedChapterMarker_translation;

        /// <summary>
        /// Time the too-many-chapters warning was last shown; it limits the warning to once per 30
        /// seconds.
        /// </summary>
        private DateTime? _lastShownError = null;

        // used to resort the chapter list when the selected menu sequence changes
        private int _prevMenuSelectedSeqIndex = -1;

        #endregion

        #region Constructor

        /// <summary>
        /// Loads the translations, creates the six commands and wires the nested selection model.
        /// Only add chapter, create return and delete return are given can-execute predicates. The
        /// three selection-model subscriptions made here are removed in Shutdown.
        /// </summary>
        public DVDChapterListModel()
        {
            _linknameNone_translation = StringTranslator.GetString("DVDEditorComponents.LinkNameNone");
            _chapterMarker_translation = StringTranslator.GetString("DVDEditorComponents.ChapterMarker");
            _returnChapterMarker_translation = StringTranslator.GetString("DVDEditorComponents.ReturnChapterMarker");
            _unlikedChapterMarker_translation = StringTranslator.GetString("DVDEditorComponents.UnLinkedChapterMarker");

            // create commands...
            _addChapterCommand = new ModelCommand(ExecuteAddChapter, AddChapterCommandCanExecute);
            _deleteChapterCommand = new ModelCommand(ExecuteDeleteChapter);
            _deleteSelectedChaptersCommand = new ModelCommand(ExecuteDeleteSelectedChapters);
            _deleteSelectedPGCsCommand = new ModelCommand(ExecuteDeleteSelectedPGCs);
            _createReturnCommand = new ModelCommand(CreateReturnCommandExecute, CreateReturnCommandCanExecute);
            _deleteReturnCommand = new ModelCommand(DeleteReturnCommandExecute, DeleteReturnCommandCanExecute);

            // create model for
            ChapterSelectionModel = new SelectionModel<IChapterListItem>();
            AddNestedModel(ChapterSelectionModel);

            ChapterSelectionModel.SelectionChanged += OnChapterSelectionChanged;
            ChapterSelectionModel.SelectionChangeEnded += OnChapterSelectionChangeEnded;
            ChapterSelectionModel.SingleItemReselected += OnSingleItemReselected;

        }
        #endregion
        public override string Description { get { return "Chapter List Model"; } }
        /// <summary>
        /// Detaches this model from the timeline, the player and the selection model so their
        /// events no longer reach it, then defers to the base shutdown for the result.
        /// </summary>
        public override bool Shutdown()
        {
            if (_timelineModel != null)
            {
                _timelineModel.PropertyChanged -= OnTimelineModel_PropertyChanged;
            }
            if (_timelinePlayerModel != null)
            {
                _timelinePlayerModel.PropertyChanged -= OnTimelinePlayerModel_PropertyChanged;
            }
            if (ChapterSelectionModel != null)
            {
                ChapterSelectionModel.SingleItemReselected -= OnSingleItemReselected;
                ChapterSelectionModel.SelectionChanged -= OnChapterSelectionChanged;
                ChapterSelectionModel.SelectionChangeEnded -= OnChapterSelectionChangeEnded;
            }
            return (base.Shutdown());
        }



        public override void InitializeModel()
        {
        }

        /// <summary>
        /// After base handling, any command whose info carries a position moves the editor's player
        /// to that position, provided an editor model exists.
        /// </summary>
        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            base.OnCommandExecuted(sender, e);

            if (e.CustomCommandInfo is IPositionCommandInfo)
            {
                IPositionCommandInfo commandInfo = e.CustomCommandInfo as IPositionCommandInfo;
                if (EditorModel != null)
                    EditorModel.UpdatePlayerPosition(commandInfo.Position);
            }
        }

        /// <summary>
        /// Need to handle when Document is set, so when Creating this editor in Bucket mode when the document is set to a dvd editor viewcontext 
        /// do the stuff that should only be done when the document is available...
        /// </summary>
        // override this function
        public override void OnDocumentSet()
        {
            // Markers are rebuilt before the scrubber update so the playhead lookup sees items
            // from the new document.
            ChapterMarker_Update(false);
            UpdateScrubberTime();
        }

        // override this function
        protected override void ForceDocumentUpdate()
        {
            // update chapter markers with new bucket data
            DocumentUpdate(false);
        }

        // override this function
        public override void OnDocumentChangedUIThread(IDocument senderDocument, DocumentChangedEventArgs changedArgs)
        {
            base.OnDocumentChangedUIThread(senderDocument, changedArgs);

            // Undo/redo and the end of a simulation are both handled as simulation updates. In
            // that mode ChapterMarker_Update leaves the selection model alone, does not move the
            // scrubber and shows no warning, and DocumentUpdate skips the playhead refresh.
            bool simulation = (changedArgs.ChangeType == DocumentChangeType.UndoRedo ||
                        changedArgs.ChangeType == DocumentChangeType.Simulate_End);

            // update chapter markers with new bucket data and all that
            DocumentUpdate(simulation);
        }

        /// <summary>
        /// update the chapter markers, update step status
        /// guarded code in updateselectedmenu so will not get invoked unless needed.
        /// </summary>
        /// <param name="sim"></param>
        private void DocumentUpdate(bool sim)
        {
            // Refresh returns the changed objects. The first Modified change whose object is the
            // bucket or the project triggers a single full marker rebuild, after which processing
            // stops. All other change types and objects are ignored.
            if (Document == null) 
                return;

            IList<ObjectChangedInfo> docChanges = Document.Refresh();
            if (docChanges == null)
                return;

            // update chapter markers
            IObjectSnapshot thisObject;
            foreach (ObjectChangedInfo oci in docChanges)
            {
                switch (oci.ChangeType)
                {
                    case ObjectChangeType.Modified:
                        // The changed object may already be gone; a null snapshot is skipped
                        // rather than treated as a bucket change.
                        thisObject = Document.GetObject(oci.ObjectId);
                        if (thisObject == null)
                            break;
                        if (thisObject.Is<IDVDBucket>() || thisObject.Is<IDVDProject>())
                        {
                            // if the changed object is the bucket or the project, update the chapter markers

                            ChapterMarker_Update(sim);

                            if (!sim)
                            {
                                using (new GBMess(RD.User, RD.DVDEditorPerformance, "Refresh Create Return and Add Chapter Can Exec"))
                                {
                                    // The playhead status is refreshed directly rather than
                                    // through UpdateScrubberTime, so it is recomputed even when
                                    // the scrubber has not moved, and the cached scrubber time is
                                    // left untouched.
                                    UpdateChapterUnderPlayerHeadStatus();
                                    UpdateCanExecReturnCmd();
                                    UpdateCanExecAddChapterCmd();
                                }
                            }
                            return; // Always return from processing loop or you will iterate over changed objects, which are all not bucket...
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Single click of a chapterlistui item will bring single item reselected event.
        /// If there is only one item in the selection model's selecteditems, 
        /// then goto the child associated with the single item's starttime.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSingleItemReselected(object sender, EventArgs e)
        {
            // Acts only when exactly one item is selected. The menu view request is raised before
            // the scrubber moves; the scrubber assignment then comes back through
            // OnTimelineModel_PropertyChanged, which updates playhead status unless the user is
            // dragging, the player is playing or a simulated command is running.
            if (ChapterSelectionModel.SelectedItems.Count != 1 || _timelineModel == null)
                return;

            if (RequestMenuView != null)
                RequestMenuView(this);

            _timelineModel.ScrubberTime = (MTime)ChapterSelectionModel.SelectedItems[0].StartTime;
        }

        /// <summary>
        /// A UI click on a item in user interface caused aselection change to happen on the chapterselectionmodel
        /// Update the matching item's IsSelected state in the backing ChapterListCollection.Items, not really need to
        /// check if item is in list since it was instigated through a ListItem click, but its a back checking backstop..
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private bool _ignoreSelectedChange = false;
        /// <summary>
        /// Brings every item's IsSelected in line with membership in the selection model, using a
        /// Contains lookup per item. It is skipped while _ignoreSelectedChange is set by code that
        /// edits the selection model itself, so those edits do not overwrite item flags with a
        /// partial selection.
        /// </summary>
        private void OnChapterSelectionChanged(object sender, EventArgs e)
        {
            if (_ignoreSelectedChange == true)
                return;
            if (ChapterList != null)
            {
                foreach (IChapterListItem item in ChapterList)
                {
                    if (ChapterSelectionModel.SelectedItems.Contains(item))
                        item.IsSelected = true;
                    else
                        item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Call the Selection Command with a list of the chapters and 
        /// remove anyone in the selected items that does not appear in Chapter.Items
        /// need to test if selectioncommand can modify the chapter.items list, 
        /// although doubt active clients could create and add to the list, it can get 
        /// into pattern where selectedItem is legit, but is not in command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChapterSelectionChangeEnded(object sender, EventArgs e)
        {
            // Prunes selected items that are no longer in ChapterList, for example after a delete,
            // and then sends an exclusive selection command to the project. Unlinked anchors are
            // added as anchors; chapters and returns are added as program chains, with true for a
            // Start. An empty selection returns early, so clearing the selection sends no command.
            if (ChapterSelectionModel.SelectedItems.Count <= 0)
                return;

            // Removing items below raises SelectionChanged; the flag keeps
            // OnChapterSelectionChanged from rewriting item flags in the middle of the cleanup.
            _ignoreSelectedChange = true; // done to avoid recursing in OnChapterSelectionChanged

            // clean up .selecteditems list and also corresponding .ischaptersselected for item..
            List<IChapterListItem> itemsToRemove = new List<IChapterListItem>();
            foreach (IChapterListItem item in ChapterSelectionModel.SelectedItems)
            {
                // if the chapter list doesn't contain the item, 
                // then remove from the selecteditems list, cause delete may have happened..
                // selection model should handle active sending out updates to its clients
                if (ChapterList == null || ChapterList.Contains(item) == false)
                    itemsToRemove.Add(item);
            }
            // Removal happens in a second loop because removing from SelectedItems while
            // enumerating it would break the enumeration.
            foreach (IChapterListItem anItem in itemsToRemove)
            {
                // see if this item is in the chapterlist anymore, if not, then remove it from the selectedItems list
                ChapterSelectionModel.RemoveItem(anItem); // this will clear selection on timelineview..and ruler markers
            }
            _ignoreSelectedChange = false;

            // The command is built from whatever remains after pruning, even if pruning emptied
            // the selection. Document is read without a null check here.
            IDVDProgramChainSelectCommand command = CreateCommand<IDVDProgramChainSelectCommand>();
            command.DVDProjectId = Document.RootObjectId;
            command.AnchorSelectionType = SelectionType.Exclusive;
            foreach (IChapterListItem theItem in ChapterSelectionModel.SelectedItems)
            {
                if (theItem.ItemType == ChapterListItemType.Unlinked)
                {
                    command.AddAnchor(theItem.UID);
                }
                else
                {
                    command.AddProgramChain(theItem.UID, (theItem.ItemType == ChapterListItemType.Start));
                }
            }
            if (command.CanDo() && CommandSequence.TryLockContext(command))
            {
                CommandSequence.Execute(command);
            }
        }

        /// <summary>
        /// returns the first selected menu of the project, null if none is selected
        /// </summary>
        private IDVDMenu GetSelectedMenu()
        {
            // Linear scan from index 0; the first menu reporting Selected wins. Project must be
            // set; ChapterMarker_Update checks it before calling this.
            uint menuCount = Project.MenuCount;
            for (uint menuIndex = 0; menuIndex < menuCount; menuIndex++)
            {
                IDVDMenu menu = Project.GetMenu(menuIndex);
                if (menu.Selected)
                    return (menu);
            }
            return (null);
        }

        /// <summary>
        /// returns the index of the first selected button on the current page of the menu
        /// </summary>
        private uint? GetSelectedButtonIndex(IDVDMenu Menu)
        {
            // Scans only the page returned by GetPageIndex, which is always 0. It returns null for
            // a null menu or when no button on that page is selected.
            if (Menu == null)
                return null;
            uint buttonCount = Menu.Page_GetNButtons(GetPageIndex());
            for (uint buttonIndex = 0; buttonIndex < buttonCount; buttonIndex++)
            {
                if (Menu.Page_Button_IsSelected(GetPageIndex(), buttonIndex))
                    return (buttonIndex);
            }
            return (null);
        }

        private uint GetPageIndex()
        {
            return (0);
        }

        /// <summary>
        /// Go thru the anchorlist and add chapter markers for all the current anchors, if the anchor is the start (==chapter) of a pgc, 
        /// then set the anchor type in chaptermarkers dictionary to chapter. If is truely an anchor, then set type to anchor.
        /// remove anchors per the list of chapter markers in chaptermarkers dictionary that has not yet been updated
        /// </summary>
        /// <param name="Simulation">Its best to be conservative as this function may be invoked in the middle of 
        /// a command simulation. It used to get into a state where more anchor markers are being added than are actually
        /// declared by the assetmanager document, causing a crash. Now the anchor markers are removed from the timelineui
        /// when the totalpgcset no longer supports them after an undo and at that time the snaptimes lists no longer contains
        /// them as magneticbehaviors that are removed when the timeline model's remove time marker event is handled.</param>
        private void ChapterMarker_Update(bool Simulation)
        {
            // Works by mark-and-sweep. Every item is flagged not updated, each valid anchor is
            // rebuilt and merged through ReconcileItem, which flags it as updated, and anything
            // left unflagged is removed. In between, selection-model membership is brought in line
            // with each item's IsSelected outside simulation. The method returns without changes
            // when there is no project or bucket.
            if (Project == null || Bucket == null)
                return;
            using (new GBMess(RD.User, RD.DVDEditorPerformance, "ChapterMarker_Update"))
            {
                _selectedMenu = GetSelectedMenu();
                uint menuIndex, menu_sequenceIndex;
                if (null == _selectedMenu)
                {
                    // With no selected menu both indices become UInt32.MaxValue, so items compare
                    // their sequence index against that value and come out outside the selected
                    // sequence unless an anchor reports that same value.
                    menuIndex = UInt32.MaxValue;
                    menu_sequenceIndex = UInt32.MaxValue;
                }
                else
                {
                    menuIndex = Project.GetMenuIndex(_selectedMenu.ObjectId);
                    menu_sequenceIndex = Project.Menu_GetMenuSequenceIndex(menuIndex);
                }

                // mark everyone for deletion
                foreach (IChapterListItem item in ChapterList)
                    item.IsUpdated = false;

                uint? newTargetMenuIndexOfSelectedReturn = null;

                // --NEW METHOD: Project.AnchorList_GetInfo

                List<IAnchorInfo> ai;
                using (new GBMess(RD.User, RD.DVDEditorPerformance, "AnchorList_GetInfo"))
                {
                    Project.AnchorList_GetInfo(out ai);
                }

                // Holds the start of the first selected item in anchor order.
                // UpdateSelectedItemPosition fills it, and it is later used to move the scrubber.
                MTime startingPos = MTime.Unassigned;


                // here ut is, iterate over the list of all anchors that scene editor has current knowledge of, and present to UI clients...
                // but if there is in-memory anchors that have been deleted on the AssetManager level and yet not on PinnacleServices
                // BucketAnchor, then there is a discrepancy that must be handled correctly... 
                int count = ai.Count;
                for (int i = 0; i < count; i++)
                {
                    MTime newPos = ai[i].Position;
                    // because this function is exposed to document update callbacks in the case where 
                    // PinnacleServices is already whacking the anchor and we __don't__ then we get an exception
                    if (double.IsInfinity((double)newPos))
                        continue;
                    if (ai[i].AnchorType == eAnchorType.Chapter)
                    {
                        // A new item is built for each anchor on every pass. ReconcileItem either
                        // copies its values into a matching existing item and drops it, or adds it
                        // as new.
                        IChapterListItem item = new ChapterListItem(this);
                        item.UID = ai[i].AnchorUID;
                        item.LinkUID = ai[i].LinkUID;
                        item.IsInSelectedSceneSequence = (ai[i].MenuSequenceIndex == menu_sequenceIndex);

                        item.IsSelected = ai[i].IsSelected;

                        item.Color = new SolidColorBrush(GetColor(ai[i].MenuSequenceIndex));
                        item.SelectedColor = new SolidColorBrush(GetSelectedColor(ai[i].MenuSequenceIndex));
                        // Index is the anchor's position in the info list, so it can change for
                        // every item when anchors are added or removed ahead of it.
                        item.Index = (UInt32)i;
                        item.StartTime = (MTime)newPos;
                        string linkname = ai[i].LinkName;
                        // An empty link name is shown as the translated "none" text in the
                        // tooltip.
                        if (linkname.Length <= 0)
                        {
                            linkname = _linknameNone_translation;
                        }
                        string toolTip = _chapterMarker_translation + ": " + linkname;
                        item.ToolTip = toolTip;
                        item.Label = ai[i].Label;
                        item.MultipleItems = ai[i].MultipleMenuSequences;
                        item.ItemType = ChapterListItemType.Start;
                        ReconcileItem(item);
                        UpdateSelectedItemPosition(item, ref startingPos);
                    }

                    else if (ai[i].AnchorType == eAnchorType.Return)
                    {
                        IChapterListItem item = new ChapterListItem(this);
                        item.UID = ai[i].AnchorUID;
                        item.LinkUID = ai[i].LinkUID;
                        if (GLOBAL_RETURNS)
                        {
                            item.IsInSelectedSceneSequence = true;
                        }
                        else
                            item.IsInSelectedSceneSequence = (ai[i].MenuSequenceIndex == menu_sequenceIndex);
                        item.IsSelected = ai[i].IsSelected;
                        // When several returns are selected, the last one in anchor order decides
                        // the target menu index.
                        if (item.IsSelected)
                            newTargetMenuIndexOfSelectedReturn = ai[i].ReturnMenuIndex;

                        if (GLOBAL_RETURNS)
                        {
                            item.Color = new SolidColorBrush(GetColor(ai[i].ReturnMenuSequenceIndex));
                            item.SelectedColor = new SolidColorBrush(GetSelectedColor(ai[i].ReturnMenuSequenceIndex));
                        }
                        else
                        {
                            item.Color = new SolidColorBrush(GetColor(ai[i].MenuSequenceIndex));
                            item.SelectedColor = new SolidColorBrush(GetSelectedColor(ai[i].MenuSequenceIndex));
                        }
                        item.Index = (UInt32)i;
                        item.StartTime = (MTime)newPos;
                        item.Label = ai[i].Label;
                        string toolTip = _returnChapterMarker_translation + ": " + item.Label;
                        item.ToolTip = toolTip;
                        item.MultipleItems = ai[i].MultipleMenuSequences;
                        item.ItemType = ChapterListItemType.End;
                        ReconcileItem(item);
                        UpdateSelectedItemPosition(item, ref startingPos);
                    }
                    else // must be anchor
                    {
                        IChapterListItem item = new ChapterListItem(this);
                        item.UID = ai[i].AnchorUID;
                        // Unlinked items always use LinkUID 0, so they are matched by UID and the
                        // Unlinked type alone.
                        item.LinkUID = 0;
                        // don't really need this info and item editing works completely different for anchors...
                        item.IsInSelectedSceneSequence = false;
                        item.Color = new SolidColorBrush(System.Windows.Media.Colors.White);
                        item.SelectedColor = new SolidColorBrush(System.Windows.Media.Colors.Tan);
                        item.Index = (UInt32)i;
                        item.StartTime = (MTime)newPos;
                        item.IsSelected = ai[i].IsSelected;
                        item.ToolTip = _unlikedChapterMarker_translation;
                        item.Label = "  ";
                        item.MultipleItems = false;
                        item.ItemType = ChapterListItemType.Unlinked;
                        ReconcileItem(item);
                        UpdateSelectedItemPosition(item, ref startingPos);
                    }
                }
                // now that the menu target is found, well tell the child, the child then signals the view
                TargetMenuIndexOfSelectedReturn = newTargetMenuIndexOfSelectedReturn;

                // AddItem and RemoveItem on the selection model raise SelectionChanged; the flag
                // keeps that handler from rewriting IsSelected on every item from a half-synced
                // selection.
                _ignoreSelectedChange = true;
                List<IChapterListItem> removeList = new List<IChapterListItem>();
                foreach (IChapterListItem anItem in ChapterList)
                {
                    if (anItem.IsUpdated == false)
                    {
                        removeList.Add(anItem);
                        // During simulation the selection model is left untouched, but stale items
                        // are still removed from ChapterList below.
                        if (Simulation == false)
                        {
                            //remove if no longer in chapterlist
                            if (ChapterSelectionModel.IsSelected(anItem))
                                ChapterSelectionModel.RemoveItem(anItem);
                        }
                    }
                    else
                    {
                        if (Simulation == false)
                        {
                            //Since the item still exists, see if they the item is already 
                            //properly in the selection model or not.
                            if (anItem.IsSelected)
                            {
                                if (ChapterSelectionModel.IsSelected(anItem) == false)
                                    ChapterSelectionModel.AddItem(anItem);
                            }
                            else
                            {
                                if (ChapterSelectionModel.IsSelected(anItem))
                                    ChapterSelectionModel.RemoveItem(anItem);
                            }
                        }
                    }
                }
                _ignoreSelectedChange = false;

                // Removal is deferred to a separate list because changing ChapterList while
                // enumerating it would break the enumeration.
                foreach (IChapterListItem anItem in removeList)
                {
                    ChapterList.Remove(anItem);
                }

                // resort items in chapterlistcollection's item collection after an orthogonal map change.
                // this code gets invoked a lot, only want to capture the orthogonal map change..
                if (_prevMenuSelectedSeqIndex != menu_sequenceIndex)
                {
                    ChapterList.UpdateZOrder();
                }
                _prevMenuSelectedSeqIndex = (int)menu_sequenceIndex;
                ChapterList.Refresh();

                // The scrubber jumps to the first selected item only outside simulation and only
                // when some item is selected.
                if ((Simulation == false) && (startingPos.IsAssigned == true) && (_timelineModel != null))
                {
                    _timelineModel.ScrubberTime = (MTime)startingPos;
                }

                IsChapterListEmpty = ChapterList.Count == 0; // notify 

                // Warns when the count exceeds the limit, at most once per 30 seconds: a warning
                // shown at time t suppresses updates at t+10s, and one at t+31s shows again. A
                // missing IErrorHandler throws instead of failing silently.
                if (ChapterList.Count > DVDEditorConsts.MaxNumberOfChapters && !Simulation)
                {
                    if (_lastShownError != null && (_lastShownError + TimeSpan.FromSeconds(30)) > DateTime.Now)
                        return;
                    IErrorHandler errHandler = PublicInterface.Get<IErrorHandler>();
                    if (errHandler == null)
                        throw new InvalidOperationException("IErrorHandler implementation is not found");
                    string title = StringTranslator.GetString("DVDEditorComponents.DVDChapterListModel.TooManyChapterMarkers.Title");
                    // The message receives the limit and the excess: if the limit were 99 and 105
                    // items existed, it would receive 99 and 6.
                    string msg = string.Format(StringTranslator.GetString("DVDEditorComponents.DVDChapterListModel.TooManyChapterMarkers.Msg"),
                                DVDEditorConsts.MaxNumberOfChapters, ChapterList.Count - DVDEditorConsts.MaxNumberOfChapters);
                    errHandler.ReportWarning("DVDEditor", msg, title);
                    _lastShownError = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Only the first selected item passed in sets the position; once it is assigned, later
        /// items are ignored even if they are selected too.
        /// </summary>
        private void UpdateSelectedItemPosition(IChapterListItem item, ref MTime selectedPos)
        {
            if (selectedPos.IsAssigned) // only do this for the first one found...
                return;
            if (item.IsSelected)
            {
                selectedPos = item.StartTime;
            }
        }

        /// <summary>
        /// Notifies only the command that matches the current state: create return when no return
        /// is under the playhead, delete return otherwise. The other command's can-execute is not
        /// re-queried here. Nothing happens without a document.
        /// </summary>
        private void UpdateCanExecReturnCmd()
        {
            if (Document == null)
                return;
            if (!IsReturnChapterUnderPlayhead)
            {
                _createReturnCommand.OnCanExecuteChanged();
            }
            else // is return chapter underplayhead
            {
                _deleteReturnCommand.OnCanExecuteChanged();
            }
        }
        private void UpdateCanExecAddChapterCmd()
        {
            _addChapterCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Items are matched on UID, LinkUID and ItemType together, so a chapter whose link changes
        /// appears as a new item and the old one is swept out. A match receives the new values in
        /// place so existing bindings stay valid. Name is copied as well, though
        /// ChapterMarker_Update never sets it on the items it builds. The search is linear, so a
        /// full refresh is quadratic in the number of items.
        /// </summary>
        private void ReconcileItem(IChapterListItem UpdatedItem)
        {
            // update chapterlistcollectionitems w/ current item objects from engine, or add new ones
            foreach (IChapterListItem anItem in ChapterList)
            {
                if (anItem.UID == UpdatedItem.UID && anItem.LinkUID == UpdatedItem.LinkUID && anItem.ItemType == UpdatedItem.ItemType)
                {
                    anItem.Index = UpdatedItem.Index;
                    anItem.Label = UpdatedItem.Label;
                    anItem.StartTime = UpdatedItem.StartTime;
                    anItem.Name = UpdatedItem.Name;
                    anItem.ToolTip = UpdatedItem.ToolTip;
                    anItem.IsSelected = UpdatedItem.IsSelected;
                    anItem.IsInSelectedSceneSequence = UpdatedItem.IsInSelectedSceneSequence;
                    anItem.Color = UpdatedItem.Color;
                    anItem.SelectedColor = UpdatedItem.SelectedColor;
                    anItem.MultipleItems = UpdatedItem.MultipleItems;
                    anItem.IsUpdated = true;
                    return;
                }
            }
            // A new item is flagged before it is added so the sweep in ChapterMarker_Update keeps
            // it.
            UpdatedItem.IsUpdated = true;
            ChapterList.Add(UpdatedItem);
        }

        #region ChapterItem Internal class
        /// <summary>
        /// A bindable item that raises PropertyChanged only when a value really changes. Its two
        /// commands forward to the owning model's commands, so invoking one from a single item acts
        /// on the model's whole selection, not just this item.
        /// </summary>
        internal class ChapterListItem : IChapterListItem, INotifyPropertyChanged
        {
            private DVDChapterListModel _myModel;
            private ModelCommand _deleteSelectedChaptersCommand;
            private ModelCommand _deleteSelectedPGCsCommand;

            private uint _index;
            private string _label;
            private uint _uid;
            private uint _linkUID;
            private MTime _startTime;
            private bool _isSelected;
            private bool _isInSelectedSceneSequence;
            private SolidColorBrush _color;
            private SolidColorBrush _selectedColor;
            private string _name;
            private string _toolTip;
            private bool _multipleItems;
            private ChapterListItemType _itemType;

            public event PropertyChangedEventHandler PropertyChanged;

            public ChapterListItem(DVDChapterListModel model)
            {
                _myModel = model;
                _deleteSelectedChaptersCommand = new ModelCommand(ExecuteDeleteSelectedChapters);
                _deleteSelectedPGCsCommand = new ModelCommand(ExecuteDeleteSelectedPGCs);
            }

            // item commands are forwarded to the owning model
            public ICommand DeleteSelectedChaptersCommand { get { return _deleteSelectedChaptersCommand; } }
            private void ExecuteDeleteSelectedChapters(object parameter)
            {
                if (_myModel == null || _myModel.DeleteSelectedChaptersCommand == null)
                    return;
                _myModel.DeleteSelectedChaptersCommand.Execute(parameter);
            }

            public ICommand DeleteSelectedPGCsCommand { get { return _deleteSelectedPGCsCommand; } }
            private void ExecuteDeleteSelectedPGCs(object parameter)
            {
                if (_myModel == null || _myModel.DeleteSelectedPGCsCommand == null)
                    return;
                _myModel.DeleteSelectedPGCsCommand.Execute(parameter);
            }

            /// <summary>
            /// Bookkeeping for the sweep in ChapterMarker_Update only; it raises no change
            /// notification.
            /// </summary>
            public bool IsUpdated { get; set; }

            public uint Index
            {
                get { return _index; }
                set
                {
                    if (_index == value)
                        return;
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }
            public string Label
            {
                get { return _label; }
                set
                {
                    if (_label == value)
                        return;
                    _label = value;
                    OnPropertyChanged("Label");
                }
            }
            public uint UID
            {
                get { return _uid; }
                set
                {
                    if (_uid == value)
                        return;
                    _uid = value;
                    OnPropertyChanged("UID");
                }
            }
            public uint LinkUID
            {
                get { return _linkUID; }
                set
                {
                    if (_linkUID == value)
                        return;
                    _linkUID = value;
                    OnPropertyChanged("LinkUID");
                }
            }
            public MTime StartTime
            {
                get { return _startTime; }
                set
                {
                    // Returns early when MTime's != operator reports the new time as not
                    // different, so no event is raised for an unchanged start.
                    if (!(_startTime != value))
                        return;
                    _startTime = value;
                    OnPropertyChanged("StartTime");
                }
            }
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected == value)
                        return;
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
            public bool IsInSelectedSceneSequence
            {
                get { return _isInSelectedSceneSequence; }
                set
                {
                    if (_isInSelectedSceneSequence == value)
                        return;
                    _isInSelectedSceneSequence = value;
                    OnPropertyChanged("IsInSelectedSceneSequence");
                }
            }
            public SolidColorBrush Color
            {
                get { return _color; }
                set
                {
                    // SolidColorBrush is compared by reference. ChapterMarker_Update creates new
                    // brushes on every pass, so reconciling an existing item raises Color and
                    // SelectedColor notifications even when the colour is the same.
                    if (_color == value)
                        return;
                    _color = value;
                    OnPropertyChanged("Color");
                }
            }
            public SolidColorBrush SelectedColor
            {
                get { return _selectedColor; }
                set
                {
                    if (_selectedColor == value)
                        return;
                    _selectedColor = value;
                    OnPropertyChanged("SelectedColor");
                }
            }
            public string Name
            {
                get { return _name; }
                set
                {
                    if (_name == value)
                        return;
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
            public string ToolTip
            {
                get { return _toolTip; }
                set
                {
                    if (_toolTip == value)
                        return;
                    _toolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }
            public bool MultipleItems
            {
                get { return _multipleItems; }
                set
                {
                    if (_multipleItems == value)
                        return;
                    _multipleItems = value;
                    OnPropertyChanged("MultipleItems");
                }
            }
            public ChapterListItemType ItemType
            {
                get { return _itemType; }
                set
                {
                    if (_itemType == value)
                        return;
                    _itemType = value;
                    OnPropertyChanged("ItemType");
                }
            }

            private void OnPropertyChanged(string PropertyName)
            {
                // The handler is copied to a local so a listener unsubscribing between the null
                // check and the call cannot cause a null invocation.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion
    }
}
