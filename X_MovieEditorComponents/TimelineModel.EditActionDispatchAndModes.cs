/*
 * Dispatches timeline edit actions to their handlers and implements three of them: pasting
 * clipboard input to the montage, setting the master volume and detaching audio. It also keeps
 * track views, markers and mode flags in step with the sequence. OnEditAction and OnCanEditAction
 * both reach the same handler through ExecuteEditAction and differ only in testOnly, so a probe
 * and a real edit follow the same checks. Handlers build commands with CreateCommand and run them
 * through ExecuteCommand or, for detach, a named command sub-sequence. Sequence callbacks refresh
 * markers, volume, trim-mode availability and the add-track command, and the mode properties raise
 * change notifications for bound views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;
using ICommand = System.Windows.Input.ICommand;

#region TimelineModel

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel
    {
        /// <summary>
        /// Pastes the clipboard object into the montage at the track, clip and drop-zone indexes
        /// carried by the parameter. The result is an error unless the command can be created and
        /// the clipboard holds data in the Braveren_PinnacleServices_IClipboardObject format.
        /// </summary>
        public IEditActionResult DoEditAction_PasteInputToMontage(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // Cancel has nothing to undo here, so it succeeds at once without touching the
            // clipboard.
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;
            var command = CreateCommand<IPasteToMontageInputCommand>();

            if (command == null)
                return result;

            var p = parameter as EditActionParameterPasteInputToMontage;
            
            // The clipboard is read before the command is configured, so an empty clipboard or one
            // in another format stops the action before any command state is set.
            var data = ClipboardWrapper.GetDataObject();
            if (data == null || !data.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
                return result;

            // The command works on this model's sequence and edit mode, so it edits the same
            // sequence the timeline shows.
            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            command.Clipboard = DataObjectHelper.GetData(data, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
            command.TrackIndex = p.TrackIndex;
            command.ClipIndex = p.ClipIndex;
            command.DropZoneIndex = p.DropZoneIndex;

            // simulateIt is passed as the preview flag and testOnly as the probe flag. CanDo
            // therefore reports what ExecuteCommand decided for this mode, and the returned result
            // carries that answer.
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Sets the volume of the whole sequence from a double parameter. A missing parameter, one
        /// of another type, or NaN gives the error result without creating a command.
        /// </summary>
        private IEditActionResult DoEditAction_SetMasterVolume(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;
            var p = parameter as EditActionParameterDouble;
            
            // The cast yields null for any other parameter type, so this one test covers both a
            // missing and a mistyped parameter.
            if (p == null || double.IsNaN(p.Value))
                return result;

            var cmd = CreateCommand<ISourceSetVolumeCommand>();
            cmd.Volume = p.Value;
            // The sequence itself is the source whose volume changes; this is what makes it the
            // master volume and not the volume of a clip.
            cmd.SourceId = GetSequence();
            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Static, so the count is shared by every TimelineModel in the process and grows by one
        /// each time a detach reaches its sub-sequence. Probes and refused detaches return before
        /// that point and do not use up a number.
        /// </summary>
        private static int _detachCount;

        /// <summary>
        /// Detaches the audio of the selected clips, which have their video and audio on: the
        /// clips are copied at the same place onto an audio track that is free where they lie (a
        /// new audio track goes in below the last of theirs only when there is none), the clips
        /// keep only their video and the copies only their audio. The commands run in one command
        /// sub-sequence, so one undo step takes them all back.
        /// </summary>
        private IEditActionResult DoEditAction_DetachAudio(EditActionType actionType, bool testOnly)
        {
            // Cancel succeeds at once because a detach is only carried out on doIt, never held as
            // a pending simulation.
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;
            IList<uint> trackIndexes, clipIndexes;
            // The action is refused when nothing is selected, when any selected clip lies on a
            // protected track, when there is no command sequence to hold the steps, or when any
            // selected clip lacks either its video or its audio. Index i of trackIndexes and
            // clipIndexes together names one selected clip.
            if (!SequenceHelper.CreateSelectedLists(Sequence, out trackIndexes, out clipIndexes) || trackIndexes.Any(t => Sequence.IsTrackProtected(t)) || CommandSequence == null
                || !Enumerable.Range(0, clipIndexes.Count).All(i => SequenceHelper.IsClipActiveTrackVideoOn(Sequence.GetTrack(trackIndexes[i]), clipIndexes[i])
                    && SequenceHelper.IsClipActiveTrackAudioOn(Sequence.GetTrack(trackIndexes[i]), clipIndexes[i])))
                return result;
            // The tracks by their index; null stands for the new track.
            List<uint?> tracks = Enumerable.Range(0, (int)Sequence.GetTrackCount()).Select(t => (uint?)t).ToList();
            // The new track goes directly after the lowest-placed selected track. Every selected
            // clip then sits before the insertion point, so its index in tracks still equals its
            // real track index after the insert. Example: clips on tracks 0 and 2 give
            // newTrackIndex 3.
            uint newTrackIndex = trackIndexes.Max() + 1;
            // Existing tracks are tried first. A track is only inserted when no single shift moves
            // every selected clip onto a free audio track.
            int? shift = FreeAudioTrackShift(tracks, trackIndexes, clipIndexes);
            if (shift == null && tracks.Count < MaxAllowedTracks)
            {
                // With four tracks and newTrackIndex 3, tracks becomes [0, 1, 2, null, 3]. A shift
                // that lands on position 3 now means the new track, and later positions mean the
                // old tracks moved down by one.
                tracks.Insert((int)newTrackIndex, null);
                shift = FreeAudioTrackShift(tracks, trackIndexes, clipIndexes);
            }
            // Nothing has been edited yet, so a probe gets its answer here from the same search a
            // real detach uses.
            result.CanDo = shift != null;
            if (testOnly || !result.CanDo)
                return result;

            // The IDs of the original clips are captured before anything changes. Inserting a
            // track and copying clips can move positions, and after the copy the selection points
            // at the copies, so the originals are found again later by ID.
            List<ID> clips = Enumerable.Range(0, clipIndexes.Count).Select(i => Sequence.GetTrack(trackIndexes[i]).GetClipId(clipIndexes[i])).ToList();
            var steps = new List<Braveren.AppFramework.ICommand>();
            // The list holds null only when the placeholder was inserted above. The insert and
            // modify steps are then added so that the real track layout matches the list the shift
            // was computed against.
            if (tracks.Contains(null))
            {
                ISequenceInsertTrackCommand insert = CreateCommand<ISequenceInsertTrackCommand>();
                insert.Level = 0;
                // The name is derived from the count the sequence will have after the insert, for
                // example track 5 when there are 4 tracks now.
                insert.TrackName = GetNewTrackName(Sequence.GetTrackCount() + 1);
                insert.Index = newTrackIndex;
                steps.Add(insert);
                ISequenceModifyTrackCommand audioTrack = CreateCommand<ISequenceModifyTrackCommand>();
                audioTrack.TrackIndex = newTrackIndex;
                // The new track takes only the audio category, which is what makes it a valid
                // target in IsFreeAudioTrack's category test.
                audioTrack.Categories = SourceCategories.Audio;
                steps.Add(audioTrack);
            }
            // A copying move with zero time shift puts a copy of each selected clip at the same
            // time position, shift tracks away from its original. All clips use the same shift, so
            // their relative track layout is kept.
            ISequenceMoveSelectedCommand copy = CreateCommand<ISequenceMoveSelectedCommand>();
            copy.Copy = true;
            copy.TrackShift = shift.Value;
            copy.TimeShift = MTime.Zero;
            steps.Add(copy);

            // Each detach has a sub-sequence name of its own: the history joins neighbouring steps
            // of one name into one.
            ICommandSequence detach = CommandSequence.CreateCommandSubSequence(StringTranslator.GetString("MECNS.ClipContextMenu.DetachAudio") + " (" + ++_detachCount + ")");
            // The track steps and the copy run first so that the copies exist and are selected
            // before any routing is built for them.
            result.CanDo = ExecuteSteps(detach, steps);
            if (!result.CanDo)
                return result;

            // The copies are the selected clips now.
            SequenceHelper.CreateSelectedLists(Sequence, out trackIndexes, out clipIndexes);
            // The copies are built with Video as the category and the originals below with Audio.
            // The copies thus turn into audio-only clips and the originals into video-only clips,
            // as the summary above states.
            steps = Enumerable.Range(0, clipIndexes.Count).Select(i => (Braveren.AppFramework.ICommand)Routing(SourceCategories.Video, trackIndexes[i], clipIndexes[i])).ToList();
            foreach (ID clip in clips)
            {
                uint trackIndex, clipIndex;
                // Each original is looked up by ID so its current track and clip index are used,
                // whatever the earlier steps shifted.
                Sequence.GetTrackAndIndex(clip, out trackIndex, out clipIndex);
                steps.Add(Routing(SourceCategories.Audio, trackIndex, clipIndex));
            }
            // The routing runs in the same sub-sequence as the copy, so a single undo step
            // reverses the track insert, the copy and both routings together.
            result.CanDo = ExecuteSteps(detach, steps);
            return result;
        }

        /// <summary>
        /// The track shift, nearest first and below before above, that puts each selected clip
        /// onto an unprotected track with its audio on that is free over the clip's time; null
        /// when none does.
        /// </summary>
        private int? FreeAudioTrackShift(IList<uint?> tracks, IList<uint> trackIndexes, IList<uint> clipIndexes)
        {
            // The shifts are generated in the order 1, -1, 2, -2, and so on up to plus and minus
            // the list length. Example: with 3 tracks the order is 1, -1, 2, -2, 3, -3, and the
            // first shift that fits every clip wins.
            foreach (int shift in Enumerable.Range(1, tracks.Count).SelectMany(s => new[] { s, -s }))
            {
                // All selected clips must fit with one common shift. A shift that fits all clips
                // but one is rejected as a whole.
                if (Enumerable.Range(0, clipIndexes.Count).All(i => IsFreeAudioTrack(tracks, (int)trackIndexes[i] + shift, Sequence.GetTrack(trackIndexes[i]), clipIndexes[i])))
                    return shift;
            }
            return null;
        }

        /// <summary>
        /// Tells whether list position target is an audio track that the given clip could be copied
        /// onto without overlapping anything there. Positions outside the list are never free.
        /// </summary>
        private bool IsFreeAudioTrack(IList<uint?> tracks, int target, ITrack track, uint clipIndex)
        {
            if (target < 0 || target >= tracks.Count)
                return false;
            // The placeholder for a track not yet inserted counts as free: it will be created
            // empty and set to audio before the copy runs.
            if (tracks[target] == null)
                return true;
            uint index = tracks[target].Value;
            ITrack other = Sequence.GetTrack(index);
            // The clip's span runs from its recording in-point to in-point plus duration, compared
            // in doubles.
            double start = (double)track.GetRecIn(clipIndex), end = start + (double)track.GetDuration(clipIndex);
            // The span is free when every clip on the target ends at or before start, or begins at
            // or after end. Touching edges count as free. Example: for a clip spanning 10 to 15, a
            // clip spanning 15 to 20 on the target does not block it, while one spanning 14 to 16
            // does.
            return !Sequence.IsTrackProtected(index) && (Sequence.GetTrackSourceCategories(index) & SourceCategories.Audio) != 0
                && Enumerable.Range(0, (int)other.GetClipCount()).All(c => (double)other.GetRecIn((uint)c) >= end || (double)other.GetRecIn((uint)c) + (double)other.GetDuration((uint)c) <= start);
        }

        /// <summary>
        /// Runs the edits one after the other in the sequence given; false at the first that fails.
        /// </summary>
        private bool ExecuteSteps(ICommandSequence sequence, IEnumerable<Braveren.AppFramework.ICommand> steps)
        {
            // Each step must implement ISequenceEditCommand, because the edit mode and the
            // sequence are set through that interface before the step is asked whether it can run.
            foreach (Braveren.AppFramework.ICommand step in steps)
            {
                ((ISequenceEditCommand)step).SetEditMode(EditMode);
                ((ISequenceEditCommand)step).SetSequence(GetSequence());
                // CanDo is checked before Execute, so a step that refuses stops the run before it
                // touches the sequence. Steps that already ran stay in the sub-sequence.
                if (!step.CanDo() || !sequence.Execute(step))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A routing command that turns the stream of the category off (or on) for the clip.
        /// </summary>
        private IRoutingCommand Routing(SourceCategories category, uint trackIndex, uint clipIndex)
        {
            // Only the target and category are set here; ExecuteSteps supplies the edit mode and
            // sequence when the command runs.
            IRoutingCommand routing = CreateCommand<IRoutingCommand>();
            routing.Categories = category;
            routing.TrackIndex = trackIndex;
            routing.ClipIndex = clipIndex;
            return routing;
        }

        #region EditActions

        /// <summary>
        /// Maps each edit action to its handler and passes actionType, parameter and testOnly
        /// through, so one table serves both the probe and the real edit. Handlers that take no
        /// parameter are called without it.
        /// </summary>
        protected IEditActionResult ExecuteEditAction(EditActions action,
                                                      EditActionType actionType,
                                                      EditActionParameterBase parameter,
                                                      bool testOnly)
        {
            switch (action)
            {
                case EditActions.SetVideoFormat:
                    return DoEditAction_SetVideoFormat(actionType,
                                                       parameter, testOnly);
                case EditActions.clipDelete:
                    return DoEditAction_clipDelete(actionType, testOnly);
                case EditActions.clipInsert:
                    return DoEditAction_clipInsert(actionType,
                                                   parameter, testOnly);
                case EditActions.insertTransition:
                    return DoEditAction_transitionInsert(actionType,
                                                         parameter, testOnly);
                case EditActions.clipSelect:
                    return DoEditAction_clipSelect(actionType,
                                                   parameter, testOnly);
                case EditActions.clipSetFormatter:
                    return DoEditAction_clipSetFormatter(actionType,
                                                         parameter, testOnly);
                case EditActions.trackEffectsPaste:
                    return DoEditAction_trackEffectsPaste(actionType,
                                                          parameter, testOnly);
                case EditActions.trackMove:
                    return DoEditAction_trackMove(actionType,
                                                  parameter, testOnly);
                case EditActions.trackInsert:
                    return DoEditAction_trackInsert(actionType,
                                                    parameter, testOnly);
                case EditActions.trackDelete:
                    return DoEditAction_trackDelete(actionType,
                                                    parameter, testOnly);
                case EditActions.trackEditName:
                    return DoEditAction_trackEditName(actionType, parameter, testOnly);

                case EditActions.trackSourceSet:
                    return DoEditAction_trackSourceSet(actionType, parameter, testOnly);

                case EditActions.trackLevel:
                    return DoEditAction_trackLevel(actionType, parameter, testOnly);

                case EditActions.trackIsProtectedToggle:
                    return DoEditAction_trackIsProtectedToggle(actionType,
                                                               parameter, testOnly);
                case EditActions.trackProtectAll:
                    return DoEditAction_trackProtectedAll(actionType,
                                                          parameter, testOnly);
                case EditActions.setMainTrack:
                    return DoEditAction_setMainTrack(actionType, parameter, testOnly);
                case EditActions.SetStoryTrack:
                    return DoEditAction_setStoryTrack(actionType, parameter, testOnly);

                case EditActions.trackMetadataStore:
                    return DoEditAction_trackMetadataStore(actionType,
                                                           parameter, testOnly);

                case EditActions.clipMove:
                    return DoEditAction_clipMove(actionType,
                                                 parameter, testOnly);
                case EditActions.clipTrim:
                    return DoEditAction_clipTrim(actionType,
                                                 parameter, testOnly);

                case EditActions.setTrimPoint:
                    return DoEditAction_setTrimPoint(actionType,
                                                     parameter, testOnly);
                case EditActions.clearTrimPoints:
                    return
                        DoEditAction_clearTrimPoints(actionType, testOnly);

                case EditActions.clipTrimNextMonitorPosition:
                    return DoEditAction_clipTrimNextMonitorPosition(
                        actionType, parameter, testOnly);

                case EditActions.slice:
                    return DoEditAction_slice(actionType, testOnly);
                case EditActions.selectAllClips:
                    return DoEditAction_selectAllClips(actionType, testOnly);
                case EditActions.selectionPasteToMovie:
                    return DoEditAction_SelectionPasteToMovie(actionType, testOnly);
                case EditActions.selectionPasteToTrack:
                    return DoEditAction_SelectionPasteToTrack(actionType, parameter, testOnly);
                case EditActions.selectionPaste:
                    return DoEditAction_SelectionPaste(actionType, testOnly);
                case EditActions.selectionCopy:
                    return DoEditAction_SelectionCopy(actionType, testOnly);
                case EditActions.selectionCut:
                    return DoEditAction_SelectionCut(actionType, testOnly);

                case EditActions.clearClipSelection:
                    return
                        DoEditAction_clearClipSelection(actionType, testOnly);

                case EditActions.effectAdd:
                    return
                        DoEditAction_effectAdd(actionType, parameter, testOnly);
                case EditActions.clipSpeedDelete:
                    return
                        DoEditAction_clipSpeedDelete(actionType, parameter, testOnly);
                case EditActions.effectDelete:
                    return DoEditAction_effectDelete(actionType,
                                                     parameter, testOnly);
                case EditActions.disband:
                    return DoEditAction_disband(actionType, testOnly);
                case EditActions.clipAdjust:
                    return DoEditAction_clipAdjust(actionType,
                                                   parameter, testOnly);
                case EditActions.clipAdjustFade:
                    return DoEditAction_clipAdjustFade(actionType,
                                                       parameter, testOnly);
                case EditActions.clipTransitionDuration:
                    return DoEditAction_clipTransitionDuration(actionType,
                                                               parameter, testOnly);
                case EditActions.rangeSet:
                    return DoEditAction_rangeSet(actionType,
                                                 parameter, testOnly);
                case EditActions.rangeClear:
                    return DoEditAction_rangeClear(actionType, testOnly);
                case EditActions.rangeDelete:
                    return DoEditAction_rangeDelete(actionType, testOnly);
                case EditActions.rangeDeleteGaps:
                    return DoEditAction_rangeDeleteGaps(actionType, testOnly);
                case EditActions.rangeMove:
                    // Move and copy of a range share one handler, and the boolean selects copying:
                    // false here, true for rangeCopy below.
                    return DoEditAction_rangeMoveCopy(actionType, false,
                                                      testOnly);
                case EditActions.rangeCopy:
                    return DoEditAction_rangeMoveCopy(actionType, true, testOnly);

                case EditActions.volumeKeyFrame:
                    return DoEditAction_volumeKeyFrame(actionType, parameter,
                                                       testOnly);
                case EditActions.volumeKeyFrameAdjust:
                    return DoEditAction_volumeKeyFrameAdjust(actionType, parameter,
                                                             testOnly);

                case EditActions.panKeyFrame:
                    return DoEditAction_panKeyFrame(actionType, parameter,
                                                    testOnly);

                #region ClipSpeed

                case EditActions.clipSetDuration:
                    return DoEditAction_clipSetDuration(actionType, parameter, testOnly);
                case EditActions.clipApplySpeedEffect:
                    return DoEditAction_clipApplySpeedEffect(actionType, parameter, testOnly);
                case EditActions.clipSetSpeed:
                    return DoEditAction_clipSetSpeed(actionType, parameter, testOnly);
                case EditActions.clipSetSpeedMode:
                    return DoEditAction_clipSetSpeedMode(actionType, parameter, testOnly);
                case EditActions.clipSetSpeedOptions:
                    return DoEditAction_clipSetSpeedOptions(actionType, parameter, testOnly);

                #endregion

                case EditActions.copyTransition:
                    return DoEditAction_copyTransition(actionType, parameter, testOnly);
                case EditActions.rippleTransition:
                    return DoEditAction_rippleTransition(actionType, parameter, testOnly);
                case EditActions.removeTransition:
                    return DoEditAction_removeTransition(actionType, testOnly);
                case EditActions.copyAllEffects:
                    return DoEditAction_copyAllEffects(actionType, parameter, testOnly);
                case EditActions.cutAllEffects:
                    return DoEditAction_cutAllEffects(actionType, parameter, testOnly);
                case EditActions.deleteAllEffects:
                    return DoEditAction_deleteAllEffects(actionType, parameter, testOnly);
                case EditActions.deleteAllCorrections:
                    return DoEditAction_deleteAllCorrections(actionType, parameter, testOnly);
                case EditActions.findMedia:
                    return DoEditAction_findMedia(actionType, parameter, testOnly);

                case EditActions.clipRouting:
                    return DoEditAction_clipRouting(actionType, parameter, testOnly);

                case EditActions.PasteInputToMontage:
                    return DoEditAction_PasteInputToMontage(actionType, parameter, testOnly);
                case EditActions.SetMasterVolume:
                    return DoEditAction_SetMasterVolume(actionType, parameter, testOnly);
                case EditActions.DetachAudio:
                    return DoEditAction_DetachAudio(actionType, testOnly);
                // ModifyMarker has no handler and always succeeds. Marker_ModifyMarker dispatches
                // it for the mode bookkeeping and performs the marker change itself through
                // MarkersCommandsHandler.
                case EditActions.ModifyMarker:
                    return EditActionResultBase.SuccessResult;
            }
            // Actions with no case here are treated as successful, not as errors.
            return EditActionResultBase.SuccessResult;
        }

        #endregion

        #region Edit actions

        /// <summary>
        /// Carries out an action, then updates modifier modes from it. Without a document there is
        /// nothing to edit, so the error result is returned before dispatch.
        /// </summary>
        protected override IEditActionResult OnEditAction(EditActions action,
                                                          EditActionType actionType,
                                                          EditActionParameterBase parameter)
        {
            if (Document == null)
                return EditActionResultBase.ErrorResult;

            IEditActionResult result = ExecuteEditAction(action,
                                                         actionType, parameter, false);
            // The mode update runs after the action whatever the result was, so a failed clipTrim
            // still clears ControlMode.
            UpdateModeOnAction(action, actionType);

            return result;
        }

        /// <summary>
        /// Probes the action by dispatching with testOnly set. Without a document it returns a
        /// fresh EditActionMessageError, not the shared error result that OnEditAction returns.
        /// </summary>
        protected override IEditActionResult OnCanEditAction(EditActions action,
                                                             EditActionType actionType,
                                                             EditActionParameterBase parameter)
        {
            if (Document == null)
                return new EditActionMessageError();

            return ExecuteEditAction(action, actionType, parameter, true);
        }
        #endregion


        #region Track

        /// <summary>
        /// Rebuilds a track's property bag. The defaults come first: a TimelineViewGuid sub-bag
        /// holding TrackHeight and ShowWaveForm. The track's stored "MetaData" XML is then merged
        /// over them, so stored values win and a track without metadata keeps the defaults.
        /// </summary>
        public override void OnTrackMetaDataRestore(ITrackViewStructure track,
                                                    uint trackIndex)
        {
            var bag = new ValuePropertyBag("MetaData");

            // add generic values
            var timelineviewBag = new ValuePropertyBag("TimelineViewGuid");

            var trackheightProp = new
                ValuePropertyDouble("TrackHeight",
                                    "", 40, 1000, 80, true, true, false, null, null);
            timelineviewBag.Add(trackheightProp);

            var bwaveformsProp = new ValuePropertyBool("ShowWaveForm", "", true,
                                                       true, true, false, null, null);
            timelineviewBag.Add(bwaveformsProp);

            bag.Add(timelineviewBag);

            // Get all track Meta Data
            IObjectSnapshot oss = Document.GetObject(Sequence.GetTrackId(trackIndex));
            // The track's snapshot or its stored metadata may be missing; in either case the bag
            // keeps only its defaults.
            if (oss != null)
            {
                string xmlMetaData = oss.GetMetadata("MetaData");
                if (xmlMetaData != null)
                    bag.XMLMerge(xmlMetaData);
            }

            // The bag is replaced, not updated, so every restore starts again from the defaults.
            track.PropertyBag = bag;
        }
        #endregion

        #region InsertMode Properties
        /// <summary>
        /// Setting this also notifies IsTransitionInsertMode, because that property's value depends
        /// on IsInsertMode.
        /// </summary>
        public bool IsInsertMode
        {
            get
            {
                return _isInsertMode;
            }
            set
            {
                if (_isInsertMode != value)
                {
                    _isInsertMode = value;
                    OnPropertyChanged("IsInsertMode");
                    OnPropertyChanged("IsTransitionInsertMode");
                }
            }
        }

        public bool IsTransitionInsertMode
        {
            get
            {
                // Transition insert mode only counts while insert mode is on. Turning insert mode
                // off hides the transition flag without clearing it.
                return _isTransitionInsertMode && IsInsertMode;
            }
            private set
            {
                if (_isTransitionInsertMode != value)
                {
                    _isTransitionInsertMode = value;
                    OnPropertyChanged("IsTransitionInsertMode");
                }
            }
        }

        public bool IsInsertAllowed
        {
            get
            {
                return _isInsertAllowed;
            }
            set
            {
                if (_isInsertAllowed != value)
                {
                    _isInsertAllowed = value;
                    OnPropertyChanged("IsInsertAllowed");
                }
            }
        }

        /// <summary>
        /// A new value first goes through OnRangeScrubberTime, and the stored result also becomes
        /// the main ScrubberTime. Setting this therefore moves the shared scrubber as well. The
        /// notification is raised even when the value does not change.
        /// </summary>
        public double InsertScrubberTime
        {
            get
            {
                return _insertScrubberTime;
            }

            set
            {
                _insertScrubberTime = OnRangeScrubberTime(value);
                OnPropertyChanged("InsertScrubberTime");
                this.ScrubberTime = _insertScrubberTime;
            }
        }
        #endregion

		public bool IsRulerEnabled
        {
            get
            {
                return this._isRulerEnabled;
            }
            set
            {
                if (this._isRulerEnabled != value)
                {
                    this._isRulerEnabled = value;
                    OnPropertyChanged("IsRulerEnabled");
                }
            }
        }
		
        #region Timeline Update

        /// <summary>
        /// Makes the track view list match the sequence's track count, reusing existing views, and
        /// restores every track's metadata. Views are switched inactive during the rebuild and
        /// active again afterwards.
        /// </summary>
        protected override void OnTrackStructureUpdate()
        {
            ResDebug.wPrintf(RD.User, RD.Refresh, "InitialTimelineUpdate \n");

            uint trackCount = Sequence.GetTrackCount();

            if (TrackStructure == null)
            {
                TrackStructure = new TrackViewStructure(true);
                TrackStructure.IsActive = true;
            }

            if (TrackHeaderModels == null)
            {
                TrackHeaderModels = new ObservableCollection<TrackHeaderModel>();
            }

            for (int i = 0; i < TrackStructure.Count; i++)
            {
                ITrackViewStructure track = TrackStructure[i];
                track.IsActive = false;
            }

            // remove extra tracks
            for (int i = TrackStructure.Count - 1; i >= trackCount; i--)
            {
                ITrackViewStructure track = TrackStructure[i];
                TrackStructure.RemoveAt(i);

                TrackHeaderModels[i].Shutdown();
                TrackHeaderModels.RemoveAt(i);
            }

            for (uint i = 0; i < trackCount; i++)
            {
                ITrackViewStructure track;
                if (i < TrackStructure.Count)
                {
                    track = TrackStructure[(int)i];
                }
                else
                {
                    // New views are added at the end with a header model that points back to this
                    // model, which keeps the two lists parallel.
                    track = new TrackViewStructure(false);
                    TrackStructure.Add(track);

                    var headerModel = new TrackHeaderModel(track);
                    headerModel.SequenceModel = this;
                    TrackHeaderModels.Add(headerModel);
                }

                // Metadata is restored for reused views too, so a view left at an index now
                // holding another track takes that track's properties.
                OnTrackMetaDataRestore(track, i);
            }

            for (int i = 0; i < TrackStructure.Count; i++)
            {
                ITrackViewStructure track = TrackStructure[i];
                track.IsActive = true;
            }

            RangeVisibleTimes();

            // Surround Panel: dectivate after tracks are removed, only when the panel was on a track that was removed
            if (SurroundPanelTrackIndex >= Sequence.GetTrackCount())
            {
                IsSurroundPanelActivated = false;
            }
        }

        /// <summary>
        /// Runs after a batch of document changes. Nothing is refreshed while the document is only
        /// simulating, so previews do not change what can be done.
        /// </summary>
        protected override void EndDocumentChangesProcessingOverride(DocumentChangeType changeType,
                                                                     IList<ObjectChangedInfo> changedInfos,
                                                                     ref bool bForceRefresh)
        {
            if (!IsDocumentSimulating)
            {
                // Availability of trim mode is only recomputed outside trim mode; inside it,
                // IsTrimModeAllowed is true anyway.
                if (!IsTrimMode)
                {
                    RefreshIsTrimModeAllowed();
                }
                RefreshCanAddTrack();
            }
        }

        /// <summary>
        /// The base class handles the change first. Markers are only reloaded when the sequence is
        /// modified, while volume and inserted clips are processed on every change.
        /// </summary>
        protected override bool OnSequenceChanged(IObjectSnapshot snapshot,
                                                  ObjectChangedInfo info)
        {
            var valid = base.OnSequenceChanged(snapshot, info);

            switch (info.ChangeType)
            {

                case ObjectChangeType.Modified:
                    Marker_Update();
                    break;

            }

            UpdateVolume();
            ProcessInsertedClips();

            if (IsTrimMode)
            {
                // In trim mode any sequence change may add or remove trim points, so bound views
                // are told to read the count again.
                OnPropertyChanged("TrimPointsCount");
            }

            return valid;
        }

        /// <summary>
        /// On a new sequence the trim mode is taken from that sequence and the inserted-clip list
        /// is cleared. The allowance, add-track and volume states are then refreshed for it.
        /// </summary>
        protected override void OnSetSequence()
        {
            base.OnSetSequence();
            IsTrimMode = Sequence.IsTrimMode();
            _insertedClips = null;
            RefreshIsTrimModeAllowed();
            RefreshCanAddTrack();
            UpdateVolume();
        }

        #endregion

        #region Marker

        /// <summary>
        /// The current frame rate is set on every read, so the list always works with the model's
        /// present rate.
        /// </summary>
        public virtual Api.IMarkerList Markers
        {
            get
            {
                _markers.FrameRate = FrameRate;
                return _markers;
            }
        }

        /// <summary>
        /// Reloads the marker list from the sequence snapshot; nothing happens when the Markers
        /// feature is off.
        /// </summary>
        private void Marker_Update()
        {
            if (!IsFeatureEnabled[PixieFeatureenum.Markers.ToString()]) return;
            var snap = Sequence.As<IObjectSnapshot>();
            MarkersCommandsHandler.UpdateList(snap, _markers);
        }

        /// <summary>
        /// When commit is false the change is a simulation and when true it is carried out, and the
        /// same flag is passed to the marker command. Position and duration are aligned to the
        /// video frame length first, so a marker always starts and lasts a whole number of frames.
        /// </summary>
        private void Marker_ModifyMarker(int Index, string title, MTime position, MTime duration, string comment, int color, bool bCommit)
        { 
            if (!IsFeatureEnabled[PixieFeatureenum.Markers.ToString()]) return;

            DoEditAction(EditActions.ModifyMarker, (bCommit ? EditActionType.doIt : EditActionType.simulateIt));
            var absolutePosition = position.Align(VideoFormat.FrameLength);
            var absoluteDuration = duration.Align(VideoFormat.FrameLength);
            MarkersCommandsHandler.ModifyMarker(CommandSequence, Sequence, _markers[Index], title, absolutePosition, absoluteDuration, comment, color, bCommit);
        }

        private void Marker_Add()
        {
            if (!IsFeatureEnabled[PixieFeatureenum.Markers.ToString()]) return;

            // The counter is read and then increased, so each new marker gets a fresh number, for
            // example the title followed by 1 and then by 2.
            var name = StringTranslator.GetString("MECNS.MarkerTitle") + _markers.NextInsertMarkerIdx++;
            // The new marker sits at the scrubber with zero duration and takes the current marker
            // color.
            MarkersCommandsHandler.AddMarker(CommandSequence, Sequence, name, ScrubberTime, new MTime(0), _markers.Properties.CurrentMarkerColorIdx);
        }

        private void Marker_Delete()
        {
            if (!IsFeatureEnabled[PixieFeatureenum.Markers.ToString()]) return;

            _markers.DeleteMarkerUnderPlayhead();
        }

        private void Marker_DeleteMarker(int Index)
        {
            if (!IsFeatureEnabled[PixieFeatureenum.Markers.ToString()]) return;

            MarkersCommandsHandler.DeleteMarker(CommandSequence, Sequence, Index);
        }

        /// <summary>
        /// Reacts when the marker list asks to seek. The scrubber is only moved when no scrub is in
        /// progress and the player is not playing.
        /// </summary>
        private void OnMarkersPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SeekToTime" && !IsScrubbing)
            {
                if (TimelinePlayer == null || TimelinePlayer.State != PlayerStates.Playing)
                {
                    // IsScrubbing stays true around the assignment, so a SeekToTime change raised
                    // during it fails the check above and does not seek again.
                    IsScrubbing = true;
                    ScrubberTime = Markers.SeekToTime;
                    IsScrubbing = false;
                    // The view is scrolled so that the new scrubber position can be seen.
                    MoveView(ScrubberTime);
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Unhooks the marker events first so that the marker list no longer calls into a model
        /// that is shutting down. Every track header model is then shut down before the list is
        /// cleared and the base shutdown runs.
        /// </summary>
        public override bool Shutdown()
        {
            _markers.ModifyMarker -= Marker_ModifyMarker;
            _markers.DeleteMarker -= Marker_DeleteMarker;
            _markers.PropertyChanged -= OnMarkersPropertyChanged;

            int count = TrackHeaderModels.Count;
            for (int i = 0; i < count; i++)
            {
                TrackHeaderModels[i].Shutdown();
            }
                TrackHeaderModels.Clear();
            
            base.Shutdown();
            MemDebug.ShouldCollect(this, GetType().Name, "Model");
            return true;
        }
        #endregion

        #region Misc

        /// <summary>
        /// Applies mode side effects after an action has been carried out. Only clipTrim has one:
        /// it clears ControlMode.
        /// </summary>
        private void UpdateModeOnAction(EditActions action,
                                        EditActionType actionType)
        {
            switch (action)
            {
                case EditActions.clipTrim:
                    ControlMode = false;
                    break;
            }
        }
        #endregion

        #region Modifier Modes

        /// <summary>
        /// Alt mode can only turn on when the trim-mode nudge feature is enabled. Otherwise a true
        /// value is stored as false, and no notification is raised if the mode was already off.
        /// </summary>
        public bool AltMode
        {
            get { return _altMode; }
            set
            {
                bool b = value && _pixie.IsFeatureEnabled(PixieFeatureenum.TrimModeNudge);
                if (_altMode != b)
                {
                    _altMode = b;
                    OnPropertyChanged("AltMode");
                }
            }
        }

        public bool InsMode
        {
            get { return _insMode; }
            set
            {
                if (_insMode != value)
                {
                    _insMode = value;
                    OnPropertyChanged("InsMode");
                }
            }
        }

        public bool ControlMode
        {
            get { return _controlMode; }
            set
            {
                if (_controlMode != value)
                {
                    _controlMode = value;
                    OnPropertyChanged("ControlMode");
                }
            }
        }

        public bool ShiftMode
        {
            get { return _shiftMode; }
            set
            {
                if (_shiftMode != value)
                {
                    _shiftMode = value;
                    OnPropertyChanged("ShiftMode");
                }
            }
        }

        /// <summary>
        /// The four keyboard callbacks copy the current key state into the bindable modifier
        /// properties.
        /// </summary>
        protected override void OnKeyboardCtrlModeChanged()
        {
            ControlMode = KeyboardModeControl;
        }

        protected override void OnKeyboardShiftModeChanged()
        {
            ShiftMode = KeyboardModeShift;
        }

        protected override void OnKeyboardAltModeChanged()
        {
            AltMode = KeyboardModeAlt;
        }

        protected override void OnKeyboardInsModeChanged()
        {
            InsMode = KeyboardModeIns;
        }
        #endregion

        #region Trim Mode

        /// <summary>
        /// True whenever trim mode is active, so the option to leave trim mode is never disabled
        /// while the timeline is in it.
        /// </summary>
        public bool IsTrimModeAllowed
        {
            get
            {
                return _isTrimModeAllowed || IsTrimMode;
            }
            private set
            {
                if (_isTrimModeAllowed != value)
                {
                    _isTrimModeAllowed = value;
                    OnPropertyChanged("IsTrimModeAllowed");
                }
            }
        }

        /// <summary>
        /// Availability is found by probing setTrimPoint at the timeline start as a doIt action,
        /// the same test a real trim point would face.
        /// </summary>
        private void RefreshIsTrimModeAllowed()
        {
            IsTrimModeAllowed = CanDoEditAction(EditActions.setTrimPoint,
                EditActionType.doIt,
                new EditActionParameterSetTrimPoint(TimelineStart, 0, false, false))
                .CanDo;
        }

        /// <summary>
        /// Makes the insert-first-track command re-evaluate whether it can run after the track
        /// layout has changed.
        /// </summary>
        private void RefreshCanAddTrack()
        {
            _insertFirstTrackCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Reports false while trim mode is being left, whatever the base class says.
        /// </summary>
        public override bool IsStaticTrimMode
        {
            get
            {
                return !_isLeavingTrimMode && base.IsStaticTrimMode;
            }
        }

        #endregion

        #region Magnetic Mode Properties

        /// <summary>
        /// Snap distance in frames: 1.5 percent of the visible timespan converted with the frame
        /// rate, or 0 when magnetic mode is off. Example: at 25 frames per second, a visible
        /// timespan of 40 gives 0.6 and then 15 frames.
        /// </summary>
        public int MagneticFrames
        {
            get
            {
                if (IsMagneticMode)
                {
                    double framesPerSecond = 25;
                    // The rate is only derived from the frame length when that is positive;
                    // otherwise the fallback of 25 is kept, which avoids dividing by zero.
                    if (VideoFormat.FrameLength > new MTime(0))
                    {
                        framesPerSecond = 1 / VideoFormat.FrameLength;
                    }
                    double epsilonSec = VisibleTimespan * 0.015; // percent of view window
                    return (int)(epsilonSec * framesPerSecond);
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool IsMagneticMode
        {
            get
            {
                // Shift mode reverses the magmode state.
                if (ShiftMode)
                    return !_magneticMode;
                else
                    return _magneticMode;
            }
            // The setter stores the raw flag, while the getter applies the Shift reversal. Turning
            // the mode on snaps the scrubber to the nearest magnetic point within MagneticFrames.
            set
            {
                if (_magneticMode != value)
                {
                    _magneticMode = value;
                    if (_magneticMode)
                    {
                        ScrubberTime = Sequence.SnapToMagnetic(ScrubberTime, MagneticFrames);
                    }
                    OnPropertyChanged("IsMagneticMode");
                }
            }
        }

        public bool IsMagneticToolMode
        {
            get
            {
                return _isMagneticToolMode;
            }
            // Switching the magnetic tool also switches magnetic mode to the same value, so the
            // mode follows the tool.
            set
            {
                if (_isMagneticToolMode != value)
                {
                    _isMagneticToolMode = value;
                    IsMagneticMode = _isMagneticToolMode;
                    OnPropertyChanged("IsMagneticToolMode");
                }
            }
        }

        public bool IsDynamicTransitionToolMode
        {
            get
            {
                return _isDynamicTransitionToolMode;
            }
            set
            {
                if (_isDynamicTransitionToolMode != value)
                {
                    _isDynamicTransitionToolMode = value;
                    OnPropertyChanged("IsDynamicTransitionToolMode");
                }
            }
        }
        #endregion

        #region VolumeLevel Properties

        public bool IsVolumeKeyFrameMode
        {
            get
            {
                return _isVolumeKeyFrameMode;
            }
            // Every assignment raises the change notification, even one that does not change the
            // value.
            set
            {
                _isVolumeKeyFrameMode = value;
                OnPropertyChanged("IsVolumeKeyFrameMode");
            }
        }

        #endregion

        #region Audio Scrubbing

        public bool IsAudioScrubbing
        {
            get { return this._isAudioScrubbing; }
            set
            {
                this._isAudioScrubbing = value;
                this.OnPropertyChanged("IsAudioScrubbing");
            }
        }

        public ICommand AudioScrubbingToggleCommand
        {
            get { return this._audioScrubbingToggleCommand; }
        }

        /// <summary>
        /// Flips audio scrubbing; this is the action behind AudioScrubbingToggleCommand.
        /// </summary>
        private void ExecuteAudioScrubbingToggle(object parameter)
        {
            this.IsAudioScrubbing = !this.IsAudioScrubbing;
        }


        #endregion

        #region Selection Rectangle

        /// <summary>
        /// The four rectangle bounds notify on every assignment. Only the visibility flag below
        /// checks for an actual change first.
        /// </summary>
        public double SelectionRectStartTime
        {
            get { return _selectionRectStartTime; }
            set
            {
                _selectionRectStartTime = value;
                OnPropertyChanged("SelectionRectStartTime");
            }
        }

        public double SelectionRectEndTime
        {
            get { return _selectionRectEndTime; }
            set
            {
                _selectionRectEndTime = value;
                OnPropertyChanged("SelectionRectEndTime");
            }
        }

        public double SelectionRectTopPercent
        {
            get { return _selectionRectTopPercent; }
            set
            {
                _selectionRectTopPercent = value;
                OnPropertyChanged("SelectionRectTopPercent");
            }
        }

        public double SelectionRectBottomPercent
        {
            get { return _selectionRectBottomPercent; }
            set
            {
                _selectionRectBottomPercent = value;
                OnPropertyChanged("SelectionRectBottomPercent");
            }
        }

        public bool SelectionRectVisible
        {
            get { return _selectionRectVisible; }
            set
            {
                if (_selectionRectVisible != value)
                {
                    _selectionRectVisible = value;
                    OnPropertyChanged("SelectionRectVisible");
                }
            }
        }

        public event GetMarkInMarkOutEventHandler GetMarkInMarkOut;


        #endregion
    }
}
#endregion
