/*
 * Implements the timeline's clip edit actions: inserting, trimming, adjusting, routing, setting
 * durations, selecting and pasting clips. Each DoEditAction_ handler returns success at once on
 * cancel. Otherwise it casts the generic parameter to its own type, creates a sequence command
 * with CreateCommand, fills it from the parameter and from model state (edit mode, current
 * sequence, magnetic frames, keyboard modifiers, feature flags), and passes it to ExecuteCommand
 * with whether this is a simulation and whether it is test-only. Visible model state such as
 * IsInsertMode, IsScrubbing and TimelineEditModes is written only when testOnly is false.
 * Selection also moves the scrubber into the selected clip and raises the SelectionChanged and
 * FocusChanged events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, INestedObjectEditorHost
    {
        #region Clip Editing
        /// <summary>
        /// Builds a single ISequenceInsertCommand that can carry many insert infos, one per dropped
        /// item, and runs it at the frame-aligned drop time. The payload may be a data object, a
        /// list of database objects or a list of IDs. Errors found while building the command
        /// return before any insert state is touched, so a rejected drop leaves the model
        /// unchanged.
        /// </summary>
        private IEditActionResult DoEditAction_clipInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.SuccessResult;

            // Cancelling ends a pending insert preview by clearing the insert, insert-allowed and
            // scrubbing flags. In test-only mode nothing is cleared and only success is reported.
            if (actionType == EditActionType.cancel)
            {
                if (!testOnly)
                {
                    IsInsertMode = false;
                    IsInsertAllowed = false;
                    IsScrubbing = false;
                }
                return result;
            }

            EditActionParameterClipInsert parameter_ = parameter as EditActionParameterClipInsert;
            double t = VideoFormat.FrameLength;
            // The drop time is aligned to the video frame length, so the command always receives a
            // frame-aligned position.
            MTime m = new MTime(parameter_.ToTime).Align(t);

            // insert clip
            ISequenceInsertCommand cmd = CreateCommand<ISequenceInsertCommand>();

            // The hint stays empty unless the payload is a data object. Both the source mark and
            // the default-duration behaviour therefore apply only to payloads that arrive as a
            // data object.
            string insertHint = "";
            IList<IDbObject> data = null;
            IList<ID> idlist = null;
            // A data object can yield both an ID list and an object list at once, and both are
            // processed below. Plain lists supply only one kind.
            if (parameter_.Data is IDataObject)
            {
                idlist = DataObjectHelper.GetData(parameter_.Data as IDataObject, DragDropFormats.ObjectIdList) as IList<ID>;
                data = DataObjectHelper.GetData(parameter_.Data as IDataObject, DragDropFormats.DbObjectList) as IList<IDbObject>;
                insertHint = (string)DataObjectHelper.GetData(parameter_.Data as IDataObject, DragDropFormats.InsertClipHint);
            }
            else if (parameter_.Data is IList<IDbObject>)
            {
                data = parameter_.Data as IList<IDbObject>;
            }
            else if (parameter_.Data is IList<ID>)
            {
                idlist = parameter_.Data as IList<ID>;
            }
            // Neither list could be read, so there is nothing to insert.
            if (data == null && idlist == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            // Check Get Mark In Mark Out.
            MTime markInFromUser = MTime.Unassigned;
            MTime markOutFromUser = MTime.Unassigned;
            // With no hint, the marks stay unassigned and both video and audio are inserted.
            // OnGetMarkInMarkOut may replace all three values.
            SourceCategories cats = SourceCategories.Video | SourceCategories.Audio;
            if (insertHint == "UseSourceMarkInMarkOut")
            {
                OnGetMarkInMarkOut(out markInFromUser, out markOutFromUser, out cats);
            }

            // Becomes true once any non-FX database object or any ID is seen. It only takes effect
            // below when the parameter also asks for a new track.
            bool insertNewTrack = false;
            if (data != null)
            {
                // The multi-cam flag is read once before the loop. It decides whether project
                // assets may be inserted as clips.
                bool showMultiCamNLE = IsFeatureEnabled[PixieFeatureenum.ShowMultiCamNLE.ToString()];

                foreach (IDbObject item in data)
                {
                    RecordInsertInfo rcrdInsert = null;
                    SceneInsertInfo sceneInsert = null;

                    if (!AssetDbHelper.AssetTypeRegistry.IsFxAsset(item.Record.AssetType))
                    {
                        insertNewTrack = true;
                    }

                    // User marks are honoured only when exactly one plain audio or video object is
                    // dropped. With more than one item, or any other asset type, each item takes a
                    // per-type default instead. For example, dropping two video clips sends both
                    // through this branch, and each gets an unassigned in point and duration.
                    if (data.Count > 1 || (item.Record.AssetType != _audioAssetType && item.Record.AssetType != _videoAssetType))
                    {
                        if (item.Record.AssetType == _pictureAssetType)
                        {
                            MTime duration;
                            if (ProjectSettings != null)
                            {
                                // Stills start at source time 0 and last the project's default
                                // stills duration, aligned to a frame. Without project settings
                                // the fallback of 1.0 is aligned instead.
                                duration = new MTime(ProjectSettings.DefaultStillsDuration).Align(t);
                            }
                            else
                            {
                                duration = new MTime(1.0).Align(t);
                            }

                            rcrdInsert = new RecordInsertInfo(item.Record.Guid, new MTime(0.0), duration);
                        }
                        else if (item.Record.AssetType == _titleAssetType && insertHint == "UseDefaultDuration")
                        {
                            MTime duration;
                            if (ProjectSettings != null)
                            {
                                duration = new MTime(ProjectSettings.DefaultTitleDuration).Align(t);
                            }
                            else
                            {
                                duration = new MTime(1.0).Align(t);
                            }

                            rcrdInsert = new RecordInsertInfo(item.Record.Guid, new MTime(0.0), duration);
                        }
                        else if (item.Record.AssetType == _dvdProjectType || item.Record.AssetType == _dvdMenuType ||
                            item.Record.AssetType == _movieBundleType || item.Record.AssetType == _dvdBundleType ||
                            !showMultiCamNLE && AssetDbHelper.AssetTypeRegistry.IsProjectAsset(item.Record.AssetType))
                        {
                            // Any item of these types, or a project asset while multi-cam is off,
                            // rejects the whole drop. Infos already added to the command are
                            // discarded because it is never executed.
                            return EditActionResultBase.ErrorResult;
                        }
                        else if (item.Record.AssetType == _transitionAssetType)
                        {
                            // A transition hands the whole action to the transition handler with
                            // the same parameter. Items before and after it in the list are not
                            // inserted by this method.
                            return DoEditAction_transitionInsert(actionType, parameter_, testOnly);
                        }
                        else if (item.Record is DbSubRecord && (item.Record.StatusFlags & DbRecordStatusFlags.Scene) == DbRecordStatusFlags.Scene)
                        {
                            // Scenes are inserted by reference to their parent record plus the
                            // path of sub-IDs, each element converted to uint. Timing is left
                            // unassigned.
                            DbSubRecord subrecord = (DbSubRecord)item.Record;
                            uint[] subpath = new uint[subrecord.SubIdPath.Length];
                            for (uint j = 0; j < subrecord.SubIdPath.Length; j++)
                            {
                                subpath[j] = (uint)subrecord.SubIdPath[j];
                            }
                            sceneInsert = new SceneInsertInfo(subrecord.SuperRecordId, subpath, MTime.Unassigned, MTime.Unassigned);
                        }
                        else
                        {
                            rcrdInsert = new RecordInsertInfo(item.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                        }
                    }
                    else
                    {
                        // This is the single audio or video item case. Scenes and whole records
                        // follow the same mark rule.
                        if (item.Record is DbSubRecord && (item.Record.StatusFlags & DbRecordStatusFlags.Scene) == DbRecordStatusFlags.Scene)
                        {
                            DbSubRecord subrecord = (DbSubRecord)item.Record;
                            uint[] subpath = new uint[subrecord.SubIdPath.Length];
                            for (uint j = 0; j < subrecord.SubIdPath.Length; j++)
                            {
                                subpath[j] = (uint)subrecord.SubIdPath[j];
                            }
                            // The marks are used only when both are assigned and out is after in.
                            // The duration is their difference: in at 2s and out at 5s gives a
                            // start of 2s and a duration of 3s. Equal or reversed marks fall back
                            // to unassigned timing.
                            if (markInFromUser.IsAssigned && markOutFromUser.IsAssigned && markOutFromUser - markInFromUser > 0.0)
                            {
                                sceneInsert = new SceneInsertInfo(subrecord.SuperRecordId, subpath, markInFromUser, markOutFromUser - markInFromUser);
                            }
                            else
                            {
                                sceneInsert = new SceneInsertInfo(subrecord.SuperRecordId, subpath, MTime.Unassigned, MTime.Unassigned);
                            }
                        }
                        else
                        {
                            if (markInFromUser.IsAssigned && markOutFromUser.IsAssigned && markOutFromUser - markInFromUser > 0.0)
                            {
                                rcrdInsert = new RecordInsertInfo(item.Record.Guid, markInFromUser, markOutFromUser - markInFromUser);
                            }
                            else
                            {
                                rcrdInsert = new RecordInsertInfo(item.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                            }
                        }
                    }

                    // Every item that reaches this point has exactly one of the two infos set.
                    if (rcrdInsert != null)
                    {
                        cmd.AddInsertInfo(rcrdInsert);
                    }
                    else if (sceneInsert != null)
                    {
                        cmd.AddInsertInfo(sceneInsert);
                    }
                }
            }

            if (idlist != null)
            {
                // Each ID forces the new-track flag. The mark rule is applied to every ID
                // regardless of how many IDs there are, unlike the object list.
                foreach (ID clipId in idlist)
                {
                    insertNewTrack = true;

                    IDInsertInfo info;
                    if (markInFromUser.IsAssigned && markOutFromUser.IsAssigned && markOutFromUser - markInFromUser > 0.0)
                    {
                        info = new IDInsertInfo(clipId, markInFromUser, markOutFromUser - markInFromUser);
                    }
                    else
                    {
                        info = new IDInsertInfo(clipId, MTime.Unassigned, MTime.Unassigned);
                    }

                    cmd.AddInsertInfo(info);
                }
            }

            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());
            // 3D is enabled on the command according to the ForceMatchFrameForSingleContents
            // feature flag.
            cmd.Is3DEnable = IsFeatureEnabled[PixieFeatureenum.ForceMatchFrameForSingleContents.ToString()];
            // Like the duration fallbacks above, this is read only when ProjectSettings is set;
            // otherwise the command keeps its own default.
            if (ProjectSettings != null)
            {
                cmd.DeduceFormatFromFirstClip = ProjectSettings.IsUseFirstClipSettings;
            }

            cmd.ReplaceExistingClip = parameter_.Replace;
            cmd.Position = m;
            // A new track is created only if the caller allows it and at least one item was not an
            // FX asset or was an ID.
            cmd.InsertNewTrack = parameter_.InsertTrack && insertNewTrack;
            cmd.Categories = cats;

            // During simulation the track name is built from the track count plus one, otherwise
            // from the current count. With 3 tracks, a simulation passes 4 and a real insert
            // passes 3.
            cmd.NewTrackName = GetNewTrackName(((actionType == EditActionType.simulateIt) ? (Sequence.GetTrackCount() + 1U) : Sequence.GetTrackCount()));
            cmd.TrackIndex = parameter_.ToTrackIndex;
            // Snapping to MagneticFrames happens only when the parameter requests it.
            // Auto-snapping of the first clip follows the model's magnetic mode on its own.
            cmd.SnapFrames = parameter_.UseMagnetic ? MagneticFrames : 0;
            cmd.AutoSnapFirstClip = IsMagneticMode;
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);

            // Only existing track indices are checked for protection. An index equal to or above
            // the track count, such as a new track, skips the check.
            if (parameter_.ToTrackIndex < Sequence.GetTrackCount() &&
                Sequence.IsTrackProtected(parameter_.ToTrackIndex))
            {
                result = new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.clipInsert);
            }


            // The scrubber and insert-mode state are updated even when the target track is locked,
            // so the preview still follows the pointer.
            if (!testOnly)
            {
                InsertScrubberTime = parameter_.ToTime;
                IsInsertMode = (actionType == EditActionType.simulateIt);

                // force scrubbing
                if (parameter_.ForceScrubbing)
                {
                    IsScrubbing = true;
                }
            }

            // A locked track has already cleared CanDo, so the command is not executed in that
            // case.
            if (result.CanDo)
            {
                result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            }

            // During simulation, IsInsertAllowed reports whether the command could run. After a
            // real insert or a failed final attempt, both the allowed and scrubbing flags are
            // cleared.
            if (!testOnly)
            {
                IsInsertAllowed = result.CanDo;
                if (actionType != EditActionType.simulateIt)
                {
                    IsInsertAllowed = false;
                    IsScrubbing = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets or extends trim points on a track at the given time, which is used as given and not
        /// frame-aligned. Cycling is turned off, and fade and both-sides behaviour come from the
        /// parameter.
        /// </summary>
        private IEditActionResult DoEditAction_setTrimPoint(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterSetTrimPoint parameter_ = parameter as EditActionParameterSetTrimPoint;

            ISequenceSetTrimPointCommand cmd = CreateCommand<ISequenceSetTrimPointCommand>();
            cmd.TrackIndex = parameter_.TrackIndex;
            cmd.Position = new MTime(parameter_.Time);
            cmd.Cycle = false;

            cmd.bFade = parameter_.FadeArea;
            cmd.bBoth = parameter_.Both;

            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());

            // about select type
            TrimSelectType selectType = TrimSelectType.Normal;
            // The select type is chosen in this order: an explicit value from the parameter; Ctrl,
            // which gives Closest or, together with Shift, ClosestAll; Shift alone, which gives
            // Add; otherwise Normal.
            if (parameter_.SelectType != null)
            {
                selectType = parameter_.SelectType.Value;
            }
            else if (KeyboardModeControl)
            {
                selectType = KeyboardModeShift ? TrimSelectType.ClosestAll : TrimSelectType.Closest;
            }
            else if (KeyboardModeShift)
            {
                selectType = TrimSelectType.Add;
            }
            cmd.SelectType = selectType;

            if (!testOnly)
            {
                TimelineEditModes = TimelineEditModes.clipTrimming;
            }

            // When the CustomInterimTrimbool feature is off and the track already has at least one
            // trim point, the select type is forced back to Normal. This overrides even an
            // explicit choice from the parameter.
            if (!IsFeatureEnabled[PixieFeatureenum.CustomInterimTrimbool.ToString()])
            {
                ITrack iTrack = Sequence.GetTrack(parameter_.TrackIndex);
                if (GetTrimPoints(iTrack).Count >= 1)
                {
                    cmd.SelectType = TrimSelectType.Normal;
                }
            }
            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }

        /// <summary>
        /// Moves the current trim points to the frame-aligned time. The optional fade, focus and
        /// track values are copied only when supplied, so the command keeps its own values for any
        /// that are absent.
        /// </summary>
        private IEditActionResult DoEditAction_clipTrim(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterTrim parameter_ = parameter as EditActionParameterTrim;

            ISequenceTrimCommand cmd = CreateCommand<ISequenceTrimCommand>();
            MTime m = new MTime(parameter_.Time).Align(VideoFormat.FrameLength);

            if (!testOnly)
            {
                TimelineEditModes = TimelineEditModes.clipTrimming;
            }

            cmd.TrimTime = m;
            if (parameter_.FadeArea != null)
            {
                cmd.bFade = parameter_.FadeArea.Value;
            }
            if (parameter_.FocusTime != null)
            {
                cmd.TrimFocus = parameter_.FocusTime.Value;
            }
            if (parameter_.TrackIndex != null)
            {
                cmd.TrackIndex = parameter_.TrackIndex.Value;
            }
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());

            // magnetic
            cmd.SnapFrames = parameter_.MagneticOff ? 0 : MagneticFrames;

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }

        /// <summary>
        /// Steps the trim monitor position forward when the flag is true and backward when it is
        /// false, as direction +1 or −1.
        /// </summary>
        private IEditActionResult DoEditAction_clipTrimNextMonitorPosition(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterBool parameter_ = parameter as EditActionParameterBool;

            ISequenceNextMonitorPositionCommand cmd = CreateCommand<ISequenceNextMonitorPositionCommand>();
            cmd.direction = (parameter_.Value) ? 1 : -1;
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Shifts a clip edge by a frame-aligned amount. The position is passed as given.
        /// Cancelling here also resets the edit mode to none, which the other handlers do not do.
        /// </summary>
        private IEditActionResult DoEditAction_clipAdjust(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                TimelineEditModes = TimelineEditModes.none;
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterClipAdjust parameter_ = parameter as EditActionParameterClipAdjust;

            ISequenceAdjustCommand cmd = CreateCommand<ISequenceAdjustCommand>();
            MTime m = new MTime(parameter_.Shift).Align(VideoFormat.FrameLength);

            cmd.Position = new MTime(parameter_.Position);
            cmd.Shift = m;
            cmd.TrackIndex = parameter_.TrackIndex;
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());
            cmd.SnapFrames = MagneticFrames;
            cmd.TrimBoth = parameter_.Both;

            // force Set time to adjust mode.
            if (!testOnly)
            {
                // The edit mode is switched to adjusting before the command runs. Afterwards it
                // stays adjusting during a simulation and returns to none after the final call.
                TimelineEditModes = TimelineEditModes.clipAdjusting;
            }

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            if (!testOnly)
            {
                TimelineEditModes = actionType == EditActionType.simulateIt ? TimelineEditModes.clipAdjusting : TimelineEditModes.none;
            }

            return result;
        }

        /// <summary>
        /// Adjusts a fade at the given position by a frame-aligned shift, snapping to
        /// MagneticFrames. The edit mode shows fade adjusting only while simulating.
        /// </summary>
        private IEditActionResult DoEditAction_clipAdjustFade(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterClipAdjust parameter_ = parameter as EditActionParameterClipAdjust;

            ISequenceAdjustFadeCommand cmd = CreateCommand<ISequenceAdjustFadeCommand>();
            MTime m = new MTime(parameter_.Shift).Align(VideoFormat.FrameLength);

            if (!testOnly)
            {
                TimelineEditModes = (actionType == EditActionType.simulateIt ? TimelineEditModes.fadeAdjusting : TimelineEditModes.none);
            }

            cmd.Position = new MTime(parameter_.Position);
            cmd.Shift = m;
            cmd.TrackIndex = parameter_.TrackIndex;
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());
            cmd.SnapFrames = MagneticFrames;

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }
        #endregion
        #region Clip Slip & Slide Editing
        /// <summary>
        /// Applies the given duration to the current selection. The time is not aligned to a frame
        /// here.
        /// </summary>
        private IEditActionResult DoEditAction_clipSetDuration(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterTime parameter_ = parameter as EditActionParameterTime;

            ISequenceSelectionSetDurationCommand cmd = CreateCommand<ISequenceSelectionSetDurationCommand>();
            cmd.SetDuration(new MTime(parameter_.Time));
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }
        #endregion
        #region Routing
        /// <summary>
        /// Changes which categories, such as video or audio, a clip at the given track and clip
        /// index is routed to.
        /// </summary>
        private IEditActionResult DoEditAction_clipRouting(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterClipRouting parameter_ = parameter as EditActionParameterClipRouting;

            IRoutingCommand cmd = CreateCommand<IRoutingCommand>();
            cmd.ClipIndex = parameter_.ClipIndex;
            cmd.TrackIndex = parameter_.TrackIndex;
            cmd.Categories = parameter_.Categories;
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }
        #endregion
        /// <summary>
        /// Sets the duration of a transition on the clip at the given indices. The duration is
        /// aligned to the video frame length first.
        /// </summary>
        private IEditActionResult DoEditAction_clipTransitionDuration(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterSetTransitionDuration parameter_ = parameter as EditActionParameterSetTransitionDuration;

            ISequenceSetTransitionDurationCommand cmd = CreateCommand<ISequenceSetTransitionDurationCommand>();
            cmd.ObjectIndex = parameter_.ClipIndex;
            cmd.TrackIndex = parameter_.TrackIndex;
            cmd.Type = parameter_.TransitionType;
            cmd.Duration = parameter_.Duration.Align(VideoFormat.FrameLength);
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }



        #region Scrubbing
        /// <summary>
        /// External selection changes only keep the scrubber inside the selected clip; they never
        /// scroll the view.
        /// </summary>
        public void OnExternalSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            UpdateOnSelectionChanged(selectionType, trackIndex, position, false);
        }
        /// <summary>
        /// Acts only on exclusive selections. It looks for a clip covering the one frame that
        /// starts at the selected position. If the current scrubber time lies outside that clip's
        /// record range, the scrubber jumps to the clip's record in point. For example, a clip at
        /// 10s lasting 4s spans up to but not including 14s, so a scrubber at 14s moves to 10s.
        /// </summary>
        private void UpdateOnSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position, bool bMoveView)
        {
            if (selectionType != SelectionType.Exclusive)
            {
                return;
            }

            // set scrub-er focus on track
            ITrack track = Sequence.GetTrack(trackIndex);
            if (track == null)
            {
                return;
            }
            uint endClipIndex, startClipIndex;
            track.GetRange(position, position + VideoFormat.FrameLength, out startClipIndex, out endClipIndex);

            // there is no clip in that range
            if (endClipIndex == startClipIndex)
            {
                // Equal start and end indices mean the one-frame range covers no clip.
                return;
            }


            // get range of clip occupied
            MTime recIn = track.GetRecIn(startClipIndex).Align(VideoFormat.FrameLength);
            MTime recOut = (track.GetRecIn(startClipIndex) + track.GetDuration(startClipIndex)).Align(VideoFormat.FrameLength);

            MTime scrubTo = new MTime(ScrubberTime).Align(VideoFormat.FrameLength);

            // just move the scrubber when the select point is out of clip occupied
            bool isOutside = (scrubTo < recIn) || (scrubTo >= recOut);
            if (isOutside)
            {
                // The scrubber time is set while IsScrubbing is true, then the flag is cleared
                // again.
                IsScrubbing = true;
                ScrubberTime = recIn;
                IsScrubbing = false;
            }

            // move the view if needed when we scrubbing
            if (bMoveView)
            {
                MoveView(position, true);
            }

        }

        /// <summary>
        /// Raises FocusChanged with the index of the clip at a single point on the track. Indices
        /// at or past the clip count are treated as not a clip, and no event is raised. The event
        /// is also skipped when it has no subscribers.
        /// </summary>
        private void RaiseFocusChanged(uint focusTrackIndex, MTime position)
        {
            ITrack track = Sequence.GetTrack(focusTrackIndex);
            uint startClipIndex, endClipIndex;
            track.GetRange(position, position, out startClipIndex, out endClipIndex);

            // not in transition
            if (startClipIndex < track.GetClipCount())
            {
                if (FocusChanged != null)
                {
                    FocusChanged(focusTrackIndex, startClipIndex);
                }
            }
        }
        #endregion
        #region Selection
        /// <summary>
        /// Selects the region between the start and end tracks and times. The end time goes through
        /// VariedUp before it is used. With the InterimTrimCtrlShiftSelect feature on, holding Ctrl
        /// and Shift together sets the command's select-after option.
        /// </summary>
        private IEditActionResult DoEditAction_clipSelect(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterSelect parameter_ = parameter as EditActionParameterSelect;
            ISequenceSelectCommand cmd = CreateCommand<ISequenceSelectCommand>();
            ((ISequenceEditCommand)cmd).SetSequence(GetSequence());
            ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
            cmd.SetRegion(parameter_.StartTrack, parameter_.EndTrack, new MTime(parameter_.StartTime), new MTime(parameter_.EndTime).VariedUp(), parameter_.SelectionType, false);

            if (IsFeatureEnabled[PixieFeatureenum.InterimTrimCtrlShiftSelect.ToString()])
            {
                cmd.bSelectAfter = KeyboardModeShift && KeyboardModeControl;
            }

            if (!testOnly)
            {
                TimelineEditModes = TimelineEditModes.clipSelecting;
            }

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            // after command
            if (!testOnly)
            {
                UpdateOnSelectionChanged(parameter_.SelectionType, parameter_.StartTrack, new MTime(parameter_.StartTime), true);

                // invoke event
                if (SelectionChanged != null)
                {
                    SelectionChanged(parameter_.SelectionType, parameter_.StartTrack, new MTime(parameter_.StartTime));
                }

                // special handler
                if (parameter_.StartTrack == parameter_.EndTrack && parameter_.StartTime == parameter_.EndTime)
                {
                    RaiseFocusChanged(parameter_.StartTrack, parameter_.StartTime);
                }
            }

            return result;
        }
        #endregion
        #region selection
        /// <summary>
        /// Pastes the current clipboard contents at the scrubber. A missing clipboard data object
        /// gives an error result.
        /// </summary>
        private IEditActionResult DoEditAction_SelectionPasteToMovie(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IDataObject iDO = ClipboardWrapper.GetDataObject();
            if (iDO == null)
            {
                return EditActionResultBase.ErrorResult;
            }
            return DoEditAction_PasteToMovie(actionType, iDO, testOnly);
        }
        /// <summary>
        /// Accepts only data objects that carry a clipboard object in the expected format. Anything
        /// else, or a value that is not an IClipboardObject, gives the error result without
        /// creating a command.
        /// </summary>
        private IEditActionResult DoEditAction_PasteToMovie(EditActionType actionType, IDataObject iDO, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            if (iDO == null)
            {
                return result;
            }

            // only have IClipboardObject
            if (!iDO.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
            {
                return result;
            }
            IClipboardObject item = DataObjectHelper.GetData(iDO, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
            if (item == null)
            {
                return result;
            }

            IPasteToSequenceCommand cmd = CreateCommand<IPasteToSequenceCommand>();
            // If no paste command can be created, the error result is returned unchanged.
            // Otherwise the clipboard object is pasted at the current scrubber time, which is not
            // aligned to a frame.
            if (cmd != null)
            {
                ((ISequenceEditCommand)cmd).SetSequence(GetSequence());
                ((ISequenceEditCommand)cmd).SetEditMode(EditMode);
                cmd.Position = ScrubberTime;
                cmd.Clipboard = item;

                result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            }

            return result;
        }
        #endregion
    }
}
