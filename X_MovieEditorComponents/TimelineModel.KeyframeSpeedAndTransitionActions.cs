using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;
using System;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel
    {
        /// <summary>
        /// Performs the delete range edit action.  Deletes the currently selected region of the track, rippling any
        /// material to the right leftwards.  From Braveren Dictionary: Delete--Removes the selected clips, transitions,
        /// effects and other items. The material is completely deleted--no sync or position is saved. This command is
        /// ripple delete.  (see also lift, clear, paste into)
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
        private IEditActionResult DoEditAction_rangeDelete(EditActionType actionType, bool testOnly)
		{
			// A description query reports success without building or running a command.
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}
			IEditActionResult result = EditActionResultBase.ErrorResult;
			var cmmd = CreateCommand<ISequenceDeleteRangeCommand>();
			cmmd.SetSequence(GetSequence());
			cmmd.SetEditMode(EditMode);
			// Only Normal runs the command for real; testOnly limits the call to the can-do check.
			result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}
		
        /// <summary>
        /// Performs the clear range edit action.  Similar to rangeDelete, except performs a lift (not ripple delete)
        /// and also sets the track on either side as a filler. From Braveren Dictionary: Lift--Removes selected clips and
        /// other items. The material and marked or changed effects are deleted. If no effects, no space or sync is
        /// saved. The ends are joined across the removed segment. It is a lift that closes the gap.
        /// (see also clear, delete)
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_rangeClear(EditActionType actionType, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}
			IEditActionResult result = EditActionResultBase.ErrorResult;
			// Clear uses the clear-range command, which lifts the range without rippling later
			// material, unlike the delete-range command above.
			var cmmd = CreateCommand<ISequenceClearRangeCommand>();
			cmmd.SetSequence(GetSequence());
			cmmd.SetEditMode(EditMode);
			result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}

        /// <summary>
        /// Performs the setMainTrack edit action.  Sets the specified track as this model's main track
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterTrackIndex with track to set as main track</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
        private IEditActionResult DoEditAction_setMainTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;
            // The parameter must be an EditActionParameterTrackIndex; any other type leaves
            // parameters null and the access below throws.
            EditActionParameterTrackIndex parameters = parameter as EditActionParameterTrackIndex;
            var cmmd = CreateCommand<ISequenceSetMainTrackCommand>();
            cmmd.SetSequence(GetSequence());
            cmmd.SetEditMode(EditMode);
            cmmd.TrackIndex = parameters.TrackIndex;
            result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
            return result;
        }

        /// <summary>
        /// Performs the setStoryTrack edit action.  Sets the specified track as this model's story track
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterTrackIndex with track to set as story track</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
        private IEditActionResult DoEditAction_setStoryTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;
            // The parameter must be an EditActionParameterTrackIndex, as with the main track.
            EditActionParameterTrackIndex parameters = parameter as EditActionParameterTrackIndex;
            var cmmd = CreateCommand<ISequenceSetStoryTrackCommand>();
            cmmd.SetSequence(GetSequence());
            cmmd.SetEditMode(EditMode);
            cmmd.TrackIndex = parameters.TrackIndex;
            result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
            return result;
        }

        /// <summary>
        /// Performs the volumeKeyFrame edit action.  Adds, sets, moves, levels, ramps, slips or deletes volume keyframes.
        /// </summary>
		/// <param name="actionType">Normal, can-do, or query(?)</param>
		/// <param name="parameter">EditActionParameterVolumeKeyFrame with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_volumeKeyFrame(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
			IEditActionResult result = EditActionResultBase.ErrorResult;
			// The parameter must be an EditActionParameterVolumeKeyFrame; the volume, position and
			// shift are copied as given.
			EditActionParameterVolumeKeyFrame parameters = parameter as EditActionParameterVolumeKeyFrame;
			var cmmd = CreateCommand<ISequenceVolumeKeyframeCommand>();
			cmmd.SetSequence(GetSequence());
			cmmd.SetEditMode(EditMode);
			cmmd.Position = parameters.Position;
			cmmd.TrackIndex = parameters.TrackIndex;
			cmmd.ObjectIndex = parameters.ClipIndex;
			cmmd.Volume = parameters.Value;
			// Shift is passed through unchanged; which of the mapped actions read it is left to
			// the command.
			cmmd.Shift = parameters.Shift;
			// Snapping is always turned off for this command, whatever the caller passed in.
			cmmd.SnapVolume = false;
			// Only the listed keyframe actions map to a sequence action; any other action returns
			// the error result before any command runs.
			switch(parameters.Action)
			{
				case ViewKeyFrameListAction.DeleteAllKeys:
					cmmd.Action = SequenceVolumeKeyframeAction.DeleteAllKeys;
					break;
				case ViewKeyFrameListAction.Set:
					cmmd.Action = SequenceVolumeKeyframeAction.Set;
					break;
				case ViewKeyFrameListAction.AddKey:
					cmmd.Action = SequenceVolumeKeyframeAction.AddKey;
					break;
				case ViewKeyFrameListAction.Level:
					cmmd.Action = SequenceVolumeKeyframeAction.Level;
					break;
				case ViewKeyFrameListAction.Ramp:
					cmmd.Action = SequenceVolumeKeyframeAction.Ramp;
					break;
				case ViewKeyFrameListAction.Slip:
					cmmd.Action = SequenceVolumeKeyframeAction.Slip;
					break;
				case ViewKeyFrameListAction.SlipAll:
					cmmd.Action = SequenceVolumeKeyframeAction.SlipAll;
					break;
                case ViewKeyFrameListAction.LevelAll:
                    cmmd.Action = SequenceVolumeKeyframeAction.LevelAll;
					break;
				case ViewKeyFrameListAction.DeleteKey:
					cmmd.Action = SequenceVolumeKeyframeAction.DeleteKey;
					break;
				case ViewKeyFrameListAction.Move:
					cmmd.Action = SequenceVolumeKeyframeAction.Move;
					break;
				default:
					return result; // can-do false
			}
			result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}

        /// <summary>
        /// Performs the volumeKeyFrameAdjust edit action.  Performs the track knob command.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterVolumeKeyFrame with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
        private IEditActionResult DoEditAction_volumeKeyFrameAdjust(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterVolumeKeyFrame parameters = parameter as EditActionParameterVolumeKeyFrame;
            // Adjust uses the track knob command and a snap range instead of an explicit keyframe
            // action.
            var cmmd = CreateCommand<ISequenceTrackKnobCommand>();
            cmmd.SetSequence(GetSequence());
            cmmd.SetEditMode(EditMode);
            cmmd.Position = parameters.Position;
            cmmd.TrackIndex = parameters.TrackIndex;
            cmmd.ObjectIndex = parameters.ClipIndex;
            cmmd.Volume = parameters.Value;
            cmmd.SnapRange = parameters.SnapRange;
            result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
            return result;
        }

        /// <summary>
        /// Performs the panKeyFrame edit action.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterPanKeyFrame with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
        private IEditActionResult DoEditAction_panKeyFrame(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterPanKeyFrame parameters = parameter as EditActionParameterPanKeyFrame;

            ICommand cmmd = null;
            // Delete-all and delete-key each use their own commands; SetFocus and every other
            // action go through the pan knob command.
            switch(parameters.Action)
            {
                case ViewKeyFrameListAction.DeleteAllKeys:
                    {
                        var cmmdDA = CreateCommand<ISequenceTrackPanningDeleteAllCommand>();
                        cmmdDA.SetSequence(GetSequence());
                        cmmdDA.SetEditMode(EditMode);
                        cmmdDA.TrackIndex = parameters.TrackIndex;
                        cmmdDA.ObjectIndex = parameters.ClipIndex;
                        cmmd = cmmdDA;
                        break;
                    }
                case ViewKeyFrameListAction.DeleteKey:
                    {
                        var cmmdDK = CreateCommand<ISequenceTrackPanningDeleteCommand>();
                        cmmdDK.SetSequence(GetSequence());
                        cmmdDK.SetEditMode(EditMode);
                        cmmdDK.Position = parameters.Position;
                        cmmdDK.TrackIndex = parameters.TrackIndex;
                        cmmdDK.ObjectIndex = parameters.ClipIndex;
                        cmmd = cmmdDK;
                        break;
                    }
                // SetFocus sends only the focus value, leaving the X, Y and LFE positions unset on
                // the knob command.
                case ViewKeyFrameListAction.SetFocus:
                    {
                        var cmmdSF = CreateCommand<ISequenceTrackPanKnobCommand>();
                        cmmdSF.SetSequence(GetSequence());
                        cmmdSF.SetEditMode(EditMode);
                        cmmdSF.Position = parameters.Position;
                        cmmdSF.TrackIndex = parameters.TrackIndex;
                        cmmdSF.ObjectIndex = parameters.ClipIndex;
                        cmmdSF.Focus = parameters.Focus;
                        cmmd = cmmdSF;
                        break;
                    }
                // Every unlisted action, including adds and moves, sets the full pan position;
                // bForceKeyframe asks for a keyframe even where the knob would otherwise only
                // adjust.
                default:
                    {
                        var cmmdD = CreateCommand<ISequenceTrackPanKnobCommand>();
                        cmmdD.SetSequence(GetSequence());
                        cmmdD.SetEditMode(EditMode);
                        cmmdD.Position = parameters.Position;
                        cmmdD.SnapRange = parameters.SnapRange;
                        cmmdD.TrackIndex = parameters.TrackIndex;
                        cmmdD.ObjectIndex = parameters.ClipIndex;
                        cmmdD.XPos = parameters.XPos;
                        cmmdD.YPos = parameters.YPos;
                        cmmdD.LFE = parameters.LFE;
                        cmmdD.Focus = parameters.Focus;
                        cmmdD.bForceKeyframe = parameters.bForceKeyframe;
                        cmmd = cmmdD;
                        break;
                    }
            }
            // cmmd is non-null after every branch of the switch, so the command always runs here.
            if (cmmd != null)
            {
                result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
            }
            return result;
        }

        /// <summary>
        /// Performs the clipApplySpeedEffect edit action.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterApplySpeedEffect with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_clipApplySpeedEffect(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}
			IEditActionResult result = EditActionResultBase.ErrorResult;

			// The apply-speed command takes speed, mode and options together; the set-speed,
			// set-mode and set-options actions below each change one part.
			var cmmd = CreateCommand<IClipSpeedApplyEffectCommand>();
			
			EditActionParameterApplySpeedEffect parameters = parameter as EditActionParameterApplySpeedEffect;
			cmmd.SetSequence(GetSequence());
			cmmd.SetEditMode(EditMode);
			cmmd.ClipIndex = parameters.ClipIndex;
			cmmd.TrackIndex = parameters.TrackIndex;
			// The anchor position is passed so the command can keep that point fixed while the
			// clip's length changes with speed.
			cmmd.AnchorPosition = parameters.AnchorPosition;
			cmmd.Speed = parameters.Speed;
			cmmd.Mode = parameters.SpeedMode;
			cmmd.HoldPitch = parameters.HoldPitch;
			cmmd.Reverse = parameters.Reverse;
			cmmd.Smooth = parameters.Smooth;
			result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}

        /// <summary>
        /// Performs the clipSetSpeed edit action.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterSetSpeed with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_clipSetSpeed(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}
			IEditActionResult result = EditActionResultBase.ErrorResult;
			
			var cmmd = CreateCommand<IClipSpeedSetSpeedCommand>();
			
			EditActionParameterSetSpeed parameters = parameter as EditActionParameterSetSpeed;
			cmmd.SetSequence(GetSequence());
			cmmd.SetEditMode(EditMode);
			cmmd.ClipIndex = parameters.ClipIndex;
			cmmd.TrackIndex = parameters.TrackIndex;
			// The anchor has the same role here as in the apply-speed action.
			cmmd.AnchorPosition = parameters.AnchorPosition;
			cmmd.Speed = parameters.Speed;
			result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}

        /// <summary>
        /// Performs the clipSetSpeedMode edit action.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterSetSpeedMode with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_clipSetSpeedMode(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
                return EditActionResultBase.SuccessResult;
			}
			IEditActionResult result = EditActionResultBase.ErrorResult;
			
			var cmmd = CreateCommand<IClipSpeedSetModeCommand>();
			
			EditActionParameterSetSpeedMode parameters = parameter as EditActionParameterSetSpeedMode;
			cmmd.SetSequence(GetSequence());
			cmmd.SetEditMode(EditMode);
			cmmd.ClipIndex = parameters.ClipIndex;
			cmmd.TrackIndex = parameters.TrackIndex;
			// Only the mode is sent, so speed and options are left as they are.
			cmmd.Mode = parameters.SpeedMode;
			result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}

        /// <summary>
        /// Performs the clipSetSpeedOptions edit action.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterSetSpeedOptions with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_clipSetSpeedOptions(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}
			IEditActionResult result = EditActionResultBase.ErrorResult;
			
			var cmmd = CreateCommand<IClipSpeedSetOptionsCommand>();
			
			EditActionParameterSetSpeedOptions parameters = parameter as EditActionParameterSetSpeedOptions;
			cmmd.SetSequence(GetSequence());
			cmmd.SetEditMode(EditMode);
			cmmd.ClipIndex = parameters.ClipIndex;
			cmmd.TrackIndex = parameters.TrackIndex;
			// Only the hold-pitch, reverse and smooth options are sent, so speed and mode are left
			// as they are.
			cmmd.HoldPitch = parameters.HoldPitch;
			cmmd.Reverse = parameters.Reverse;
			cmmd.Smooth = parameters.Smooth;
			result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}

        /// <summary>
        /// Performs the copyTransition edit action.
        /// From Braveren Dictionary: Copy Transition --Moves a highlighted transition to the clipboard. This command is
        /// the same as the copy command when used on a transition.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterCopyTransition with necessary information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_copyTransition(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterCopyTransition param = parameter as EditActionParameterCopyTransition;
            ITrack track = Sequence.GetTrack(param.TrackIndex);
            // CanDo only checks that the track exists; whether the clip has a fade of the
            // requested kind is checked only when the copy is actually done.
            result.CanDo = track != null;
            if (!testOnly)
            {
                if (track != null)
                {
                    IClipboardObject transitionClipboard;
                    // Any type other than FadeIn, including None, takes the fade-out clipboard.
                    if (param.TransitionType == TransitionType.FadeIn)
                    {
                        transitionClipboard = track.GetFadeInClipboard(param.ClipIndex);
                    }
                    else
                    {
                        transitionClipboard = track.GetFadeOutClipboard(param.ClipIndex);
                    }
                    // When the clip has no fade of that kind the clipboard is left as it was,
                    // while CanDo is still true.
                    if (transitionClipboard != null)
                    {
                        var data = new DataObject();
                        DataObjectHelper.SetDataNonSerialized(data, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, transitionClipboard);
                        ClipboardWrapper.SetDataObject(data);
                    }
                }
            }
			return result;
		}

        /// <summary>
        /// Performs the rippleTransition edit action.
        /// From Braveren Dictionary: Ripple Transitions --Adjusts the length of selected transitions and ripples
        /// downstream data
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterCopyTransition with location of clip start/end transition</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_rippleTransition(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterCopyTransition param = parameter as EditActionParameterCopyTransition;
            ITrack track = Sequence.GetTrack(param.TrackIndex);
            if (track == null)
            {
                return result;
            }
            TransitionType type = param.TransitionType;
            // With no type given, the clip's fade-in is used first and its fade-out second; if it
            // has neither, type stays None and no command is run.
            if (param.TransitionType == TransitionType.None)
            {
                ITransition fadeIn = track.GetFadeIn(param.ClipIndex);
                if (fadeIn != null)
                {
                    type = TransitionType.FadeIn;
                }
                else
                {
                    ITransition fadeOut = track.GetFadeOut(param.ClipIndex);
                    if (fadeOut != null)
                    {
                        type = TransitionType.FadeOut;
                    }
                }
            }
            // Ripple needs at least one selected clip; with none selected the action
            // reports it cannot be done.
            uint selectedClipCount = SequenceHelper.GetSelectedClipsCount(Sequence);
            if (selectedClipCount < 1)
            {
                return result;
            }
            // CanDo stays false when the clip has no transition to ripple.
            if (type != TransitionType.None)
            {

                var cmmd = CreateCommand<ISequenceRippleTransitionCommand>();
                // A null command is skipped here, which leaves CanDo false.
                if (cmmd != null)
                {
                    cmmd.SetSequence(GetSequence());
                    cmmd.SetEditMode(EditMode);
                    cmmd.TrackIndex = param.TrackIndex;
                    cmmd.ClipIndex = param.ClipIndex;
                    cmmd.Type = type;
                    result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
                }
            }
			return result;
		}

        /// <summary>
        /// Performs the removeTransition edit action.  From Braveren Dictionary: Remove Transition -- Removes selected FX
        /// Transitions.  Does not remove regular transitions.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_removeTransition(EditActionType actionType, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}

            IEditActionResult result = EditActionResultBase.ErrorResult;
            var cmmd = CreateCommand<ISequenceRemoveTransitionCommand>();
            // The same null-command guard as above; CanDo then stays false.
            if (cmmd != null)
            {
                cmmd.SetSequence(GetSequence());
                cmmd.SetEditMode(EditMode);
                result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
            }
			return result;
		}

        /// <summary>
        /// Performs the copyAllEffects edit action.  From Braveren Dictionary: Copy All Clip Effects (or Copy All Track
        /// Effect) -- Moves Clip or Track Effects to the clipboard. Effects previously in the clipboard do not
        /// disappear.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_copyAllEffects(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}

            IEditActionResult result = EditActionResultBase.ErrorResult;

            IClipboardObject effectsObj = null;
            // A track-and-clip parameter copies that clip's effects; any other parameter is read
            // as a track index and copies the track's effects.
            EditActionParameterTrackClipIndex parameterTrackClipIndex = parameter as EditActionParameterTrackClipIndex;
            if (parameterTrackClipIndex != null)
            {
                ITrack track = Sequence.GetTrack(parameterTrackClipIndex.TrackIndex);
                // The track is used without a null check, so a track index that is out of range
                // fails here.
                effectsObj = track.GetEffectsClipboard(parameterTrackClipIndex.ClipIndex);
            }
            else
            {
                EditActionParameterTrackIndex parameterTrackIndex = parameter as EditActionParameterTrackIndex;
                effectsObj = Sequence.GetTrackEffectsClipboard(parameterTrackIndex.TrackIndex);
            }
            // CanDo depends only on whether there is something to copy; no sequence command is
            // run, so the copy leaves the timeline unchanged.
            result.CanDo = effectsObj != null;
            if (!testOnly && result.CanDo)
            {
                // The clipboard object is stored non-serialized, so it can only be pasted back
                // within this process.
                var data = new DataObject();
                DataObjectHelper.SetDataNonSerialized(data, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, effectsObj);
                ClipboardWrapper.SetDataObject(data);
            }
			return result;
		}

        /// <summary>
        /// Performs the deleteAllEffects edit action.  From Braveren Dictionary: Delete Clip (or Track) Effects (All)
        /// From the selected clip:
        /// * removes all clip effects applied to clip
        /// From the selected track (not clip):
        /// * removes all track effects applied to track
        /// * removes all clip effects applied to clips on track
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_deleteAllEffects(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if(actionType == EditActionType.cancel)
			{
				return EditActionResultBase.SuccessResult;
			}
			IEditActionResult result = EditActionResultBase.ErrorResult;
            // MaxValue is only a starting value; one of the two parameter branches below always
            // replaces it.
            uint uTrackIndex = uint.MaxValue;
            uint? uClipIndex = null;
            // A track-and-clip parameter targets one clip's effects; a plain track-index parameter
            // targets the track's effects and those of its clips.
            EditActionParameterTrackClipIndex parameterTrackClipIndex = parameter as EditActionParameterTrackClipIndex;
            if (parameterTrackClipIndex != null)
            {
                uTrackIndex = parameterTrackClipIndex.TrackIndex;
                uClipIndex = parameterTrackClipIndex.ClipIndex;
            }
            else
            {
                EditActionParameterTrackIndex parameterTrackIndex = parameter as EditActionParameterTrackIndex;
                uTrackIndex = parameterTrackIndex.TrackIndex;
            }
            var cmmd = CreateCommand<IRemoveTrackEffectCommand>();
            cmmd.SetSequence(GetSequence());
            cmmd.SetEditMode(EditMode);
            cmmd.TrackIndex = uTrackIndex;
            // Position -1 is passed in both cases, so the command is not tied to a single time
            // position.
            cmmd.Position = -1;
            // ClipIndex is set only for the clip case; left unset, the command acts on the track.
            if (uClipIndex != null)
            {
                cmmd.ClipIndex = uClipIndex.Value;
            }
            result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);
			return result;
		}

        /// <summary>
        /// Performs the cutAllEffects edit action.  Copies all effects to clipboard, then performs deleteAllEffects.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
		private IEditActionResult DoEditAction_cutAllEffects(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			// Copy runs first and gates the delete, so effects are never removed unless they could
			// first be placed on the clipboard.
			IEditActionResult result = DoEditAction_copyAllEffects(actionType, parameter, testOnly);
            if (!result.CanDo)
            {
                return result;
            }
            // In test-only mode both steps only check, and the result then reflects whether the
            // delete could run.
            return DoEditAction_deleteAllEffects(actionType, parameter, testOnly);
		}
		
        /// <summary>
        /// Helper function to move the view to the first selected clip in the timeline.  Also notifies the
        /// timeline jump handler of the track and clip found.
        /// </summary>
		private void MoveViewToFirstSelectedClip()
		{
			MTime firstSelectedClipTime = MTime.Unassigned;
			uint firstSelectedClipTrackIndex = uint.MaxValue;
			uint firstSelectedClipClipIndex = uint.MaxValue;

            // We need to find the first selected clip, where "first" is defined as the lowest RecIn, in the sequence.
            // We do this by iterating through the tracks, and selecting the lowest, non-Unassigned MTime
            for (uint i = 0, trkCnt = Sequence.GetTrackCount(); i < trkCnt; ++i)
            {
                ITrack track = Sequence.GetTrack(i);
                for (uint j = 0, clipCnt = track.GetClipCount(); j < clipCnt; ++j)
                {
                    if (track.IsSelected(j))
                    {
                        MTime testMTime = track.GetRecIn(j);
                        // Compare against the running minimum across all tracks; the first
                        // selected clip found on any track seeds the minimum while it is still
                        // Unassigned.
                        if ((firstSelectedClipTime.IsUnassigned) || (testMTime < firstSelectedClipTime))
                        {
                            firstSelectedClipTime = testMTime;
                            firstSelectedClipTrackIndex = i;
                            firstSelectedClipClipIndex = j;
                            // Tracks are assumed ordered by RecIn, so the first selected clip on a
                            // track is the only candidate from that track; later selected clips on
                            // it cannot be earlier.
                            break; // track is ordered by RecIn, so no other clip on the track can be the min
                        }
                    }
                }
            }

            // Nothing moves when no clip is selected, since the minimum then stays Unassigned.
            if (firstSelectedClipTime != MTime.Unassigned)
            {
                // set the IsScrubbing flag, as the SetValue() mechanism will move to center the play head.
                IsScrubbing = true;
                // and move the head to the start where it would be
                MoveView(firstSelectedClipTime);
                // ScrubberTime is set while IsScrubbing is still true so the playhead lands on the
                // clip start instead of being recentred by the SetValue path.
                ScrubberTime = (double)firstSelectedClipTime;
                // Clear the flag only after both the view move and the scrubber update, so neither
                // one sees the non-scrubbing behaviour.
                IsScrubbing = false;

                // The handler is optional; when it is set it gets the track and clip indices of
                // the clip the view moved to.
                if (FocusChanged != null)
                {
                    FocusChanged(firstSelectedClipTrackIndex, firstSelectedClipClipIndex);
                }
            }
        }

        /// <summary>
        /// Performs the findMedia edit action.  Places media in timeline and selects it.
        /// </summary>
        /// <param name="actionType">Normal, can-do, or query(?)</param>
        /// <param name="parameter">EditActionParameterFindMedia with media information</param>
        /// <param name="testOnly">If true, only perform can-do and return, without perfoming an action.</param>
        /// <returns>The result of the edit command</returns>
        public IEditActionResult DoEditAction_findMedia(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterFindMedia parameters = parameter as EditActionParameterFindMedia;

            DbRecord record = parameters.DbObject.Record;
            // The record is checked for being a sub-record so it can be mapped to its parent
            // media.
            DbSubRecord subRecord = record as DbSubRecord;
            var cmmd = CreateCommand<ISequenceSelectMediaCommand>();
            cmmd.SetSequence(GetSequence());
            cmmd.SetEditMode(EditMode);
            // A sub-record is matched by its super record's Guid, so finding part of a media item
            // selects clips of the whole item.
            cmmd.MediaGuid = (subRecord != null) ? subRecord.SuperRecord.Guid : record.Guid;
            // Unassigned start or end times are left off the command, so the range stays open on
            // that side.
            if (parameters.MediaStart.IsAssigned)
            {
                cmmd.MediaStart = parameters.MediaStart;
            }
            if (parameters.MediaEnd.IsAssigned)
            {
                cmmd.MediaEnd = parameters.MediaEnd;
            }
            // CanDo reports the command's own result; the view move below is still posted even
            // when the command could not run.
            result.CanDo = ExecuteCommand(cmmd, (actionType == EditActionType.simulateIt), testOnly);

            // Go to the selected clip.
            if (!testOnly)
            {
                // Deferred until the document-changed notification so the selection made by the
                // command is in place before the first selected clip is searched for.
                PostDocumentChangedAction(MoveViewToFirstSelectedClip);
            }
            return result;
        }
    }
}
