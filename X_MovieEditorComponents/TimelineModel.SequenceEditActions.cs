/*
 * Turns timeline edit actions (clipboard copy, cut and paste, track insert, move, delete and
 * modify, clip moves, selection, range edits, formatter and video-format changes) into sequence
 * commands. Most methods follow one pattern: a cancel action returns success at once, the
 * parameter is cast with as to the type the action expects, a command is created with
 * CreateCommand and bound to the sequence and EditMode, and ExecuteCommand runs it with a simulate
 * flag taken from actionType == simulateIt plus testOnly. Its return value becomes CanDo on the
 * result. The copy method writes Sequence.Clipboard to the system clipboard, and the paste methods
 * read it back under the same format. clipMove also sets the shared TimelineEditModes state.
 */
using System;
using System.Text;
using System.Windows;

using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.TaltaNia.Commands;

using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using System.Collections.Concurrent;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, IVolumeOperator
    {

        // Sequence actions

        #region Sequence Edit Actions

        private IEditActionResult DoEditAction_SelectionPasteToTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            IDataObject dataObject = ClipboardWrapper.GetDataObject();
            if (dataObject == null) return result;

            // Checking the format first avoids reading data of an unrelated type. The as cast
            // below still guards against a payload that is not an IClipboardObject.
            if (!dataObject.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
                return result;

            IClipboardObject clipboard = DataObjectHelper.GetData(dataObject, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
            if (clipboard == null) return result;

            EditActionParameterTrackTime trackTimeParams = parameter as EditActionParameterTrackTime;

            IPasteToTrackPositionCommand cmd = CreateCommand<IPasteToTrackPositionCommand>();

            cmd.Position = trackTimeParams.Time;
            cmd.TrackIndex = trackTimeParams.TrackIndex;

            cmd.Clipboard = clipboard;
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            // The result is the error result with CanDo overwritten, so success depends only on
            // what ExecuteCommand reports.
            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }

        /// <summary>
        /// Has no cancel shortcut of its own; a cancel action is passed on to whichever method
        /// handles the paste, and both handle it.
        /// </summary>
        private IEditActionResult DoEditAction_SelectionPaste(EditActionType actionType, bool testOnly)
        {
            IDataObject dataObject = ClipboardWrapper.GetDataObject();
            if (dataObject == null) return EditActionResultBase.ErrorResult;

            // An IClipboardObject from a timeline copy goes to the movie-level paste. The
            // clipboard object is fetched here only to test it for null, and PasteToMovie gets the
            // raw data object.
            if (dataObject.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
            {
                IClipboardObject clipboard = DataObjectHelper.GetData(dataObject, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
                if (clipboard != null)
                    return DoEditAction_PasteToMovie(actionType, dataObject, testOnly);
            }

            // Any other clipboard content, such as files or media, is inserted as a clip on the
            // main track at the scrubber position. The three false flags set the insert options
            // that EditActionParameterClipInsert defines.
            return DoEditAction_clipInsert(
                actionType,
                new EditActionParameterClipInsert(Sequence.GetMainTrackIndex(), dataObject, ScrubberTime, false, false, false),
                testOnly);
        }

        /// <summary>
        /// A cut is a copy followed by a delete of the selection. If the copy cannot be done
        /// because the sequence has no clipboard object, nothing is deleted. In test mode the copy
        /// returns before touching the system clipboard, so a test cut changes nothing.
        /// </summary>
        private IEditActionResult DoEditAction_SelectionCut(EditActionType actionType, bool testOnly)
        {
            IEditActionResult result = DoEditAction_SelectionCopy(actionType, testOnly);
            if (!result.CanDo)
                return result;

            return DoEditAction_clipDelete(actionType, testOnly);
        }

        /// <summary>
        /// Puts the sequence's current clipboard object, built from the selection, on the system
        /// clipboard.
        /// </summary>
        private IEditActionResult DoEditAction_SelectionCopy(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            IClipboardObject clipboard = Sequence.Clipboard;
            // CanDo is worked out before the testOnly exit, so a test reports whether a copy is
            // possible without replacing the clipboard content.
            result.CanDo = (clipboard != null);

            if (testOnly)
                return result;

            if (clipboard != null)
            {
                DataObject dataObject = new DataObject();
                // The object is stored under the same format that the paste methods check with
                // GetDataPresent, so a later paste in this editor finds it.
                DataObjectHelper.SetDataNonSerialized(dataObject, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipboard);
                Braveren.AppFramework.WPF.ClipboardWrapper.SetDataObject(dataObject);
            }

            return result;
        }

        /// <summary>
        /// Sets alpha and scaler modes on a set of clips. TrackIndices and ClipIndices come
        /// straight from the parameter, which must be an EditActionParameterClipSetFormatter.
        /// </summary>
        private IEditActionResult DoEditAction_clipSetFormatter(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            var formatterParam = parameter as EditActionParameterClipSetFormatter;

            ISetFormatterModesCommand cmd = CreateCommand<ISetFormatterModesCommand>();

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);
            cmd.AlphaMode = formatterParam.AlphaModes;
            cmd.ScalerMode = formatterParam.ScaleModes;

            cmd.TrackIndices = formatterParam.TrackIndices;
            cmd.ClipIndices = formatterParam.ClipIndices;

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Moves a track, or copies it when the parameter's Copy flag is set, from FromTrackIndex
        /// to ToTrackIndex.
        /// </summary>
        private IEditActionResult DoEditAction_trackMove(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;
            var trackMoveParam = parameter as EditActionParameterTrackMove;

            ISequenceMoveCopyTracksCommand cmd = CreateCommand <ISequenceMoveCopyTracksCommand>();

            // Both indices are cast to uint, so callers must pass non-negative track indices.
            cmd.TargetIndex = (uint)trackMoveParam.ToTrackIndex;
            cmd.TrackIndex = (uint)trackMoveParam.FromTrackIndex;
            cmd.Copy = trackMoveParam.Copy;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Builds the display name for a new track by appending the given number in parentheses to
        /// the translated "MECNS.NewTrackName" string.
        /// </summary>
        private string GetNewTrackName(uint newNumber)
        {
            return StringTranslator.GetString("MECNS.NewTrackName") + " (" + newNumber + ")";
        }

        /// <summary>
        /// Inserts a new empty track at the parameter's index, with level 0.
        /// </summary>
        private IEditActionResult DoEditAction_trackInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            uint trackCount = Sequence.GetTrackCount();
            // Refuses the insert once the sequence already holds MaxAllowedTracks tracks; the
            // result stays the error result and no command is created.
            if (trackCount >= MaxAllowedTracks)
                return result;

            ISequenceInsertTrackCommand cmd = CreateCommand<ISequenceInsertTrackCommand>();

            var trackIndexParam = parameter as EditActionParameterTrackIndex;
            cmd.Level = 0;
            // The number in the name is the new track count, not the insert position. With 3
            // tracks, a track inserted at index 0 is still named with "(4)".
            cmd.TrackName = GetNewTrackName(trackCount + 1);
            cmd.Index = trackIndexParam.TrackIndex;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Pastes track effects from the clipboard object onto one track. It uses the same
        /// clipboard checks as the track paste above.
        /// </summary>
        private IEditActionResult DoEditAction_trackEffectsPaste(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            IDataObject dataObject = ClipboardWrapper.GetDataObject();
            if (dataObject == null) return result;

            if (!dataObject.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
                return result;

            IClipboardObject clipboard = DataObjectHelper.GetData(dataObject, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
            if (clipboard == null) return result;

            var argument = parameter as EditActionParameterTrackIndex;
            var command = CreateCommand<IPasteTrackEffectsCommand>();

            // This is the only method here that checks the created command for null. If
            // CreateCommand returns null, the error result is returned unchanged.
            if (command != null)
            {
                command.SetSequence(GetSequence());
                command.SetEditMode(EditMode);
                command.Clipboard = clipboard;
                command.TrackIndex = argument.TrackIndex;
                result.CanDo = ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly);
            }

            return result;
        }

        /// <summary>
        /// Deletes one track, given by an EditActionParameterTrackIndex.
        /// </summary>
        private IEditActionResult DoEditAction_trackDelete(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // A sequence with one track or fewer is refused, so the last track cannot be deleted.
            if (Sequence.GetTrackCount() <= 1)
                return result;

            var trackIndexParam = parameter as EditActionParameterTrackIndex;
            ISequenceDeleteTracksCommand cmd = CreateCommand<ISequenceDeleteTracksCommand>();
            cmd.AddTrackIndex(trackIndexParam.TrackIndex);
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Renames a track. Only TrackIndex and TrackName are set on the modify command.
        /// </summary>
        private IEditActionResult DoEditAction_trackEditName(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            var nameParam = parameter as EditActionParameterName;
            ISequenceModifyTrackCommand cmd = CreateCommand<ISequenceModifyTrackCommand>();
            cmd.TrackIndex = nameParam.TrackIndex;
            cmd.TrackName = nameParam.Name;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Sets a track's source categories. Toggle is passed through with the categories, so the
        /// command decides whether they replace or flip the current set.
        /// </summary>
        private IEditActionResult DoEditAction_trackSourceSet(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            var categoriesParam = parameter as EditActionParameterTrackSourceSet;
            ISequenceModifyTrackCommand cmd = CreateCommand<ISequenceModifyTrackCommand>();
            cmd.TrackIndex = categoriesParam.TrackIndex;
            cmd.Categories = categoriesParam.Categories;
            cmd.Toggle = categoriesParam.Toggle;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Sets a track's volume from the parameter's Level.
        /// </summary>
        private IEditActionResult DoEditAction_trackLevel(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            var levelParam = parameter as EditActionParameterTrackLevel;
            ISequenceSetTrackVolumeCommand cmd = CreateCommand<ISequenceSetTrackVolumeCommand>();
            cmd.TrackIndex = levelParam.TrackIndex;
            cmd.Volume = levelParam.Level;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Flips the protection of one track.
        /// </summary>
        private IEditActionResult DoEditAction_trackIsProtectedToggle(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceModifyTrackCommand cmd = CreateCommand<ISequenceModifyTrackCommand>();
            var indexParam = parameter as EditActionParameterTrackIndex;
            cmd.TrackIndex = indexParam.TrackIndex;
            // The new value is the opposite of the protection read now, at call time. A simulate
            // or test run therefore reports on the toggle from the current state.
            cmd.Protect = !Sequence.IsTrackProtected(indexParam.TrackIndex);

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Sets the protection of the sequence's tracks to the parameter's boolean value.
        /// </summary>
        private IEditActionResult DoEditAction_trackProtectedAll(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceModifyTrackCommand cmd = CreateCommand<ISequenceModifyTrackCommand>();
            var valueParam = parameter as EditActionParameterBool;
            // TrackIndex is set to the current track count rather than to a single track's index
            // taken from the parameter.
            cmd.TrackIndex = Sequence.GetTrackCount();
            cmd.Protect = valueParam.Value;
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Stores metadata on one track through the modify-track command.
        /// </summary>
        private IEditActionResult DoEditAction_trackMetadataStore(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            // Unlike most methods here, the result starts as the success result. CanDo is still
            // overwritten by ExecuteCommand below.
            IEditActionResult result = EditActionResultBase.SuccessResult;

            var metadataParam = parameter as EditActionParameterTrackMetadataStore;
            ISequenceModifyTrackCommand cmd = CreateCommand<ISequenceModifyTrackCommand>();
            cmd.Metadata = metadataParam.Metadata;
            cmd.TrackIndex = metadataParam.TrackIndex;
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Changes the sequence's video format.
        /// </summary>
        private IEditActionResult DoEditAction_SetVideoFormat(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.SuccessResult;

            var videoFormatParameter = parameter as EditActionParameterVideoFormat;
            ISetVideoFormatCommand cmd = CreateCommand<ISetVideoFormatCommand>();

            cmd.VideoFormat = videoFormatParameter.VideoFormat;
            // The command is addressed by the sequence's ObjectId, and neither SetSequence nor
            // SetEditMode is called, unlike the sequence commands in this file.
            cmd.SetObject(Sequence.ObjectId);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Moves or copies the selected clips by a time and track offset. It also drives
        /// TimelineEditModes: the mode is clipMoving while a move is being simulated, and none once
        /// it is committed or cancelled.
        /// </summary>
        private IEditActionResult DoEditAction_clipMove(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                // A cancelled drag must clear the moving state, or the timeline would stay in
                // clipMoving.
                TimelineEditModes = TimelineEditModes.none;

                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;

            var moveCopyParams = parameter as EditActionParameterClipMove;
            // The time shift is aligned to the video frame length, so clips move by whole frames.
            // The shift is computed before the NoMove check, even though it is not used when that
            // check returns.
            var distance = new MTime(moveCopyParams.ToTime - moveCopyParams.FromTime).Align((double)VideoFormat.FrameLength);

            // With NoMove set, the action returns success without building a command or changing
            // TimelineEditModes.
            if (moveCopyParams.NoMove)
                return result;

            ISequenceMoveSelectedCommand cmd = CreateCommand<ISequenceMoveSelectedCommand>();
            cmd.TimeShift = distance;
            // Track shift is the signed difference of the track indices. Moving from track 3 to
            // track 1 gives -2.
            cmd.TrackShift = (int)(moveCopyParams.ToTrackIndex - moveCopyParams.FromTrackIndex);
            // Whether the clips are copied rather than moved comes from the ControlMode property,
            // not from the parameter.
            cmd.Copy = ControlMode;
            // With UseMagnetic set, the snap distance is the sequence's ClipDuration in whole
            // frames. Otherwise the MagneticFrames setting is used.
            cmd.SnapFrames = moveCopyParams.UseMagnetic ? (int)(Sequence.ClipDuration.Seconds / (double)VideoFormat.FrameLength) : MagneticFrames;

            cmd.SetEditMode(EditMode);
            cmd.SetSequence(GetSequence());
            // Set before execution, so the mode is already current while the simulated command
            // runs.
            TimelineEditModes = actionType == EditActionType.simulateIt ? TimelineEditModes.clipMoving : TimelineEditModes.none;

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }

        /// <summary>
        /// Selects every clip by selecting a region over all tracks and the whole visible timeline
        /// span.
        /// </summary>
        private IEditActionResult DoEditAction_selectAllClips(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.SuccessResult;
            ISequenceSelectCommand cmd = CreateCommand<ISequenceSelectCommand>();
            cmd.SetSequence(GetSequence());

            // Tracks 0 through TrackStructure.Count - 1, from TimelineStart to TimelineEnd.
            // Exclusive selection replaces any earlier selection. With an empty TrackStructure,
            // Count - 1 is -1, and in an unchecked context the uint cast yields uint.MaxValue.
            cmd.SetRegion(
                0,
                (uint)(TrackStructure.Count - 1),
                new MTime(TimelineStart),
                new MTime(TimelineEnd), SelectionType.Exclusive, true);
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Clears the sequence's trim points. It takes no parameter.
        /// </summary>
        private IEditActionResult DoEditAction_clearTrimPoints(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.SuccessResult;
            ISequenceClearTrimPointsCommand cmd = CreateCommand<ISequenceClearTrimPointsCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Clears the clip selection. It takes no parameter.
        /// </summary>
        private IEditActionResult DoEditAction_clearClipSelection(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.SuccessResult;
            ISequenceSelectionClearCommand cmd = CreateCommand<ISequenceSelectionClearCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Deletes whatever is selected in the sequence. Cut relies on this after copying.
        /// </summary>
        private IEditActionResult DoEditAction_clipDelete(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.SuccessResult;
            ISequenceDeleteSelectedCommand cmd = CreateCommand<ISequenceDeleteSelectedCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        /// <summary>
        /// Sets the sequence's active range from the parameter's start and end times.
        /// </summary>
        private IEditActionResult DoEditAction_rangeSet(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.SuccessResult;

            // Range editing is gated by the TimelineRange feature. When that feature is off, the
            // error result is returned before the parameter is read.
            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.TimelineRange))
                return EditActionResultBase.ErrorResult;

            var rangeSetParameter = parameter as EditActionParameterRangeSet;

            // Both ends are aligned to the frame grid first, so the check below compares
            // frame-aligned times.
            MTime startTime = new MTime(rangeSetParameter.Start).Align((double)VideoFormat.FrameLength); 
            MTime endTime = new MTime(rangeSetParameter.End).Align((double)VideoFormat.FrameLength);
            // The range must be at least one frame long. If both times align to the same frame, or
            // end comes before start, no command is created.
            if (endTime <= startTime)
                return EditActionResultBase.ErrorResult;

            ISequenceSetRangeCommand command = CreateCommand<ISequenceSetRangeCommand>();
            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            command.Start = startTime;
            command.End = endTime;
            // The range snaps using the same MagneticFrames setting that clip moves use when
            // UseMagnetic is off.
            command.SnapFrames = MagneticFrames;

            result.CanDo = ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }

        /// <summary>
        /// Moves the active range, or copies it when copy is true, so that it starts at the
        /// scrubber position.
        /// </summary>
        private IEditActionResult DoEditAction_rangeMoveCopy(EditActionType actionType, bool copy, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            MTime startTime, endTime;
            // Without an active range, the error result is returned and no command is created.
            if (Sequence.GetActiveRange(out startTime, out endTime))
            {
                var command = CreateCommand<ISequenceMoveRangeCommand>();
                command.Copy = copy;
                // The shift is relative to the range start. A range starting at 10 s with the
                // scrubber at 25 s shifts by 15 s. A scrubber before the start gives a negative
                // shift.
                command.TimeShift = ScrubberTime - startTime;

                command.SetSequence(GetSequence());
                command.SetEditMode(EditMode);

                result.CanDo = ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly);
            }

            return result;
        }

        /// <summary>
        /// Removes gaps within the active range. The command gets only the sequence and edit mode,
        /// so the range itself comes from the sequence's own state.
        /// </summary>
        private IEditActionResult DoEditAction_rangeDeleteGaps(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult result = EditActionResultBase.ErrorResult;

            var command = CreateCommand<ISequenceDeleteRangeGapsCommand>();

            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(command, actionType == EditActionType.simulateIt, testOnly);

            return result;
        }

        #endregion

    }
}
