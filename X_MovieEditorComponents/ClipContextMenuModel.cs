/*
 * View model behind the right-click menu of a single clip on a movie-editor timeline. It holds one
 * clip model and works out, from that clip's object type, transition flags and stream/formatter
 * state, which menu items are visible, checked or enabled, and which captions they show. Each menu
 * action is a ModelCommand that mostly forwards to the sequence model as an edit action or opens a
 * dialog. Four child menu models (fade in, fade out, effects, special paste) share the same clip.
 * Assigning a non-null ClipModel pushes the clip to the children, re-queries every command and
 * re-raises change notifications for all derived properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.NGStudio.ElromexTools;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// View model for ClipContextMenu
	/// </summary>
	public class ClipContextMenuModel : Model, IClipContextMenuModel
	{
		#region Private Fields

		/// <summary>
		/// The clip every property and command reads; all other state is derived from it on demand
		/// rather than cached.
		/// </summary>
		ISequenceClipModel _clipModel;

		/// <summary>
		/// Each command is created once in the constructor and kept for the object's lifetime, so
		/// bindings never need to be rewired; Refresh only asks them to re-query their enabled
		/// state.
		/// </summary>
		private ModelCommand _editClipCommand;
		private ModelCommand _openEffectsEditorCommand;
		private ModelCommand _editSpeedCommand;
		private ModelCommand _removeSpeedCommand;
		private ModelCommand _setFitScalingCommand;
		private ModelCommand _setFillScalingCommand;
		private ModelCommand _keepAlphaScalingCommand;
		private ModelCommand _removeAlphaScalingCommand;
		private ModelCommand _generateAlphaScalingCommand;
		private ModelCommand _activateVideoStreamCommand;
		private ModelCommand _activateAudioStreamCommand;
		private ModelCommand _adjustDurationCommand;
		private ModelCommand _detachAudioCommand;
		private ModelCommand _findSourceCommand;
		private ModelCommand _displayInformationCommand;

		private ModelCommand _cutCommand;
		private ModelCommand _copyCommand;
		private ModelCommand _pasteCommand;
		private ModelCommand _deleteCommand;
		private ModelCommand _removeRippleTransitionCommand;
		private ModelCommand _rippleFadeInTransitionCommand;
		private ModelCommand _rippleFadeOutTransitionCommand;
		private ModelCommand _rippleSingleTransitionCommand;

		#endregion

		/// <summary>
		/// The constructor does not call Refresh or raise notifications; the child menus get the
		/// clip directly, and the commands read the clip lazily when first queried.
		/// </summary>
		public ClipContextMenuModel(ISequenceClipModel clipModel)
		{
			_clipModel = clipModel;
			// ClipModel here just returns the field assigned above, so the child menus start with
			// the same clip as this model.
			FadeInModel = new ClipTransitionMenuModel(ClipModel, TransitionType.FadeIn);
			FadeOutModel = new ClipTransitionMenuModel(ClipModel, TransitionType.FadeOut);
			ClipEffectsModel = new ClipEffectsMenuModel(ClipModel);
			ClipMontageSpecialPasteModel = new ClipMontageSpecialPasteMenuModel(ClipModel);

			// Each command pairs an Execute method with a CanExecute method below; a CanExecute
			// that returns false disables the bound menu item.
			_editClipCommand = new ModelCommand(ExecuteEditClip, CanExecuteEditClip);
			_openEffectsEditorCommand = new ModelCommand(ExecuteOpenEffectsEditor, CanExecuteOpenEffectsEditor);
			_editSpeedCommand = new ModelCommand(ExecuteEditSpeed, CanExecuteEditSpeed);
			_removeSpeedCommand = new ModelCommand(ExecuteRemoveSpeed, CanExecuteRemoveSpeed);
			_setFitScalingCommand = new ModelCommand(ExecuteSetFitScaling, CanExecuteSetFitScaling);
			_setFillScalingCommand = new ModelCommand(ExecuteSetFillScaling, CanExecuteSetFillScaling);
			_keepAlphaScalingCommand = new ModelCommand(ExecuteKeepAlphaScaling, CanExecuteKeepAlphaScaling);
			_removeAlphaScalingCommand = new ModelCommand(ExecuteRemoveAlphaScaling, CanExecuteRemoveAlphaScaling);
			_generateAlphaScalingCommand = new ModelCommand(ExecuteGenerateAlphaScaling, CanExecuteGenerateAlphaScaling);
			_activateVideoStreamCommand = new ModelCommand(ExecuteActivateVideoStream, CanExecuteActivateVideoStream);
			_activateAudioStreamCommand = new ModelCommand(ExecuteActivateAudioStream, CanExecuteActivateAudioStream);
			_adjustDurationCommand = new ModelCommand(ExecuteAdjustDuration, CanExecuteAdjustDuration);
			_detachAudioCommand = new ModelCommand(ExecuteDetachAudio, CanExecuteDetachAudio);
			_findSourceCommand = new ModelCommand(ExecuteFindSource, CanExecuteFindSourceCommand);
			_displayInformationCommand = new ModelCommand(ExecuteDisplayInformation, CanExecuteDisplayInformation);

			_cutCommand = new ModelCommand(ExecuteCut, CanExecuteCut);
			_copyCommand = new ModelCommand(ExecuteCopy, CanExecuteCopy);
			_pasteCommand = new ModelCommand(ExecutePaste, CanExecutePaste);
			_deleteCommand = new ModelCommand(ExecuteDelete, CanExecuteDelete);
			_removeRippleTransitionCommand = new ModelCommand(ExecuteRemoveRippleTransition, CanExecuteRemoveRippleTransition);
			_rippleFadeInTransitionCommand = new ModelCommand(ExecuteRippleFadeInTransition, CanExecuteRippleFadeInTransition);
			_rippleFadeOutTransitionCommand = new ModelCommand(ExecuteRippleFadeOutTransition, CanExecuteRippleFadeOutTransition);
			_rippleSingleTransitionCommand = new ModelCommand(ExecuteRippleSingleTransition, CanExecuteRippleSingleTransition);
		}

		/// <summary>
		/// Gets or sets the clip model.
		/// </summary>
		/// <value>The clip model.</value>
		public ISequenceClipModel ClipModel
		{
			get
			{
				return _clipModel;
			}
			// Only a non-null value triggers Refresh; setting null raises just the ClipModel
			// change, so the child menus and the enabled state of the commands keep whatever they
			// last reflected.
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
		/// Propagates the current clip to the child menus, then makes every command and bound
		/// property re-evaluate against it.
		/// </summary>
		private void Refresh()
		{
			((IBaseClipContextMenuModel)FadeInModel).ClipModel = ClipModel;
			((IBaseClipContextMenuModel)FadeOutModel).ClipModel = ClipModel;
			((IBaseClipContextMenuModel)ClipEffectsModel).ClipModel = ClipModel;
			ClipMontageSpecialPasteModel.ClipModel = ClipModel;

			// Raising CanExecuteChanged makes the UI call each CanExecute method again against the
			// new clip.
			_editClipCommand.OnCanExecuteChanged();
			_openEffectsEditorCommand.OnCanExecuteChanged();
			_editSpeedCommand.OnCanExecuteChanged();
			_removeSpeedCommand.OnCanExecuteChanged();
			_setFitScalingCommand.OnCanExecuteChanged();
			_setFillScalingCommand.OnCanExecuteChanged();
			_keepAlphaScalingCommand.OnCanExecuteChanged();
			_removeAlphaScalingCommand.OnCanExecuteChanged();
			_generateAlphaScalingCommand.OnCanExecuteChanged();
			_activateVideoStreamCommand.OnCanExecuteChanged();
			_activateAudioStreamCommand.OnCanExecuteChanged();
			_adjustDurationCommand.OnCanExecuteChanged();
			_detachAudioCommand.OnCanExecuteChanged();
			_findSourceCommand.OnCanExecuteChanged();
			_displayInformationCommand.OnCanExecuteChanged();

			_cutCommand.OnCanExecuteChanged();
			_copyCommand.OnCanExecuteChanged();
			_pasteCommand.OnCanExecuteChanged();
			_deleteCommand.OnCanExecuteChanged();
			_removeRippleTransitionCommand.OnCanExecuteChanged();
			_rippleFadeInTransitionCommand.OnCanExecuteChanged();
			_rippleFadeOutTransitionCommand.OnCanExecuteChanged();
			_rippleSingleTransitionCommand.OnCanExecuteChanged();

			// These names are passed as strings and must match the property names exactly; a new
			// derived property has to be added here or its binding will not update when the clip
			// changes.
			OnPropertyChanged("IsEditClipVisible");
			OnPropertyChanged("IsOpenEffectsEditorVisible");
			OnPropertyChanged("IsSpeedVisible");
			OnPropertyChanged("IsScalingVisible");
			OnPropertyChanged("IsActiveStreamsVisible");
			OnPropertyChanged("IsDetachAudioVisible");
			OnPropertyChanged("IsRippleBothTransitionsVisible");
			OnPropertyChanged("IsRippleSingleTransitionVisible");
			OnPropertyChanged("IsRemoveTransitionsVisible");
			OnPropertyChanged("IsFadeInTransitionAssigned");
			OnPropertyChanged("IsFadeOutTransitionAssigned");
			OnPropertyChanged("IsActivateVideoStreamChecked");
			OnPropertyChanged("IsActivateAudioStreamChecked");
			OnPropertyChanged("IsSetFitScalingChecked");
			OnPropertyChanged("IsSetFillScalingChecked");
			OnPropertyChanged("IsGenerateAlphaScalingChecked");
			OnPropertyChanged("IsKeepAlphaScalingChecked");
			OnPropertyChanged("IsRemoveAlphaScalingChecked");
			OnPropertyChanged("SpeedActionText");
			OnPropertyChanged("EditClipText");
		}

		/// <summary>
		/// Gate used by nearly every property and command: a clip model with both a base clip and a
		/// track. Members that return false or a default text when this fails never touch the clip
		/// further.
		/// </summary>
		private bool IsClipModelValid
		{
			get
			{
				return ClipModel != null &&
					ClipModel.BaseClip != null &&
					ClipModel.Track != null;
			}
		}

		#region IClipContextMenuModel Implementation

		public IClipTransitionMenuModel FadeInModel { get; private set; }
		public IClipTransitionMenuModel FadeOutModel { get; private set; }
		public IClipEffectsMenuModel ClipEffectsModel { get; private set; }
		public ClipMontageSpecialPasteMenuModel ClipMontageSpecialPasteModel { get; private set; }

		/// <summary>
		/// Hidden for AV_Clip, Title, Sequence and Montage and shown for every other type; for
		/// example a Transition or Filter clip shows Edit, an AV_Clip does not.
		/// </summary>
		public bool IsEditClipVisible
		{
			get
			{
				if (!IsClipModelValid)
				{
					return false;
				}
				ObjectType type = ClipModel.BaseClip.ObjectType;
				return type != ObjectType.AV_Clip && type != ObjectType.Title && type != ObjectType.Sequence && type != ObjectType.Montage;
			}
		}

		/// <summary>
		/// Unconditionally visible, even when there is no valid clip; the command's own CanExecute
		/// still disables it in that case.
		/// </summary>
		public bool IsOpenEffectsEditorVisible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Speed applies to AV_Clip, Title and Sequence; a Montage, Transition or Filter clip hides
		/// it.
		/// </summary>
		public bool IsSpeedVisible
		{
			get
			{
				if (!IsClipModelValid)
				{
					return false;
				}
				ObjectType type = ClipModel.BaseClip.ObjectType;
				return type == ObjectType.AV_Clip || type == ObjectType.Title || type == ObjectType.Sequence;
			}
		}

		/// <summary>
		/// Detach audio is offered only for AV_Clip and Title; enabling it additionally depends on
		/// both streams being on, see CanExecuteDetachAudio.
		/// </summary>
		public bool IsDetachAudioVisible
		{
			get
			{
				if (!IsClipModelValid)
				{
					return false;
				}
				ObjectType type = ClipModel.BaseClip.ObjectType;
				return type == ObjectType.AV_Clip || type == ObjectType.Title;
			}
		}

		/// <summary>
		/// Hidden for Transition, Filter and NGObject; for example an AV_Clip or a Montage shows
		/// the scaling items.
		/// </summary>
		public bool IsScalingVisible
		{
			get
			{
				if (!IsClipModelValid)
				{
					return false;
				}
				ObjectType type = ClipModel.BaseClip.ObjectType;
				return type != ObjectType.Transition && type != ObjectType.Filter && type != ObjectType.NGObject;
		}
		}

		/// <summary>
		/// Same exclusions as scaling plus Montage, so a Montage clip shows scaling but not stream
		/// activation.
		/// </summary>
		public bool IsActiveStreamsVisible
		{
			get
			{
				if (!IsClipModelValid)
				{
					return false;
				}
				ObjectType type = ClipModel.BaseClip.ObjectType;
				return type != ObjectType.Transition && type != ObjectType.Montage && type != ObjectType.Filter && type != ObjectType.NGObject;
			}
		}

		public bool IsFadeInTransitionAssigned
		{
			get
			{
				return IsClipModelValid && ClipModel.IsLeftTransitionAssigned;
			}
		}

		public bool IsFadeOutTransitionAssigned
		{
			get
			{
				return IsClipModelValid && ClipModel.IsRightTransitionAssigned;
			}
		}

		/// <summary>
		/// Shown only when both edges carry a transition; with one edge the single variant below is
		/// shown instead.
		/// </summary>
		public bool IsRippleBothTransitionsVisible
		{
			get
			{
				return IsClipModelValid && ClipModel.IsLeftTransitionAssigned && ClipModel.IsRightTransitionAssigned;
			}
		}

		/// <summary>
		/// Exclusive or: left only or right only gives true, both or neither gives false, so at
		/// most one of this and the both-transitions item is visible at a time.
		/// </summary>
		public bool IsRippleSingleTransitionVisible
		{
			get
			{
				return IsClipModelValid && (ClipModel.IsLeftTransitionAssigned ^ ClipModel.IsRightTransitionAssigned);
			}
		}

		/// <summary>
		/// Shown when at least one edge has a transition, so it overlaps with whichever ripple item
		/// is visible.
		/// </summary>
		public bool IsRemoveTransitionsVisible
		{
			get
			{
				return IsClipModelValid && (ClipModel.IsLeftTransitionAssigned || ClipModel.IsRightTransitionAssigned);
			}
		}

		/// <summary>
		/// Checked states are read from the track through SequenceHelper using the clip's index,
		/// not from the clip model itself.
		/// </summary>
		public bool IsActivateVideoStreamChecked
		{
			get
			{
				return IsClipModelValid && SequenceHelper.IsClipActiveTrackVideoOn(ClipModel.Track, ClipModel.ClipIndex);
			}
		}

		public bool IsActivateAudioStreamChecked
		{
			get
			{
				return IsClipModelValid && SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex);
			}
		}

		/// <summary>
		/// Fit corresponds to FitAspect and Fill to FitAspectCrop, matching the scaler modes the
		/// two scaling commands apply.
		/// </summary>
		public bool IsSetFitScalingChecked
		{
			get
			{
				return IsClipModelValid && SequenceHelper.IsClipFitAspectChecked(ClipModel.Track, ClipModel.ClipIndex);
			}
		}

		public bool IsSetFillScalingChecked
		{
			get
			{
				return IsClipModelValid && SequenceHelper.IsClipFitAspectCropChecked(ClipModel.Track, ClipModel.ClipIndex);
			}
		}

		public bool IsGenerateAlphaScalingChecked
		{
			get
			{
				return IsClipModelValid && SequenceHelper.IsClipAlphaGenerateChecked(ClipModel.Track, ClipModel.ClipIndex);
			}
		}

		public bool IsKeepAlphaScalingChecked
		{
			get
			{
				return IsClipModelValid && SequenceHelper.IsClipAlphaKeepChecked(ClipModel.Track, ClipModel.ClipIndex);
			}
		}

		public bool IsRemoveAlphaScalingChecked
		{
			get
			{
				return IsClipModelValid && SequenceHelper.IsClipAlphaRemoveChecked(ClipModel.Track, ClipModel.ClipIndex);
			}
		}

		/// <summary>
		/// Without a valid clip, or when no speed is assigned, the add caption is shown; the edit
		/// caption only when a speed exists.
		/// </summary>
		public string SpeedActionText
		{
			get
			{
				if (!IsClipModelValid || !ClipModel.IsSpeedAssigned)
				{
					return StringTranslator.GetString("MECNS.ClipContextMenu.SpeedAdd");
				}
				return StringTranslator.GetString("MECNS.ClipContextMenu.SpeedEdit");
			}
		}

		/// <summary>
		/// Builds the Edit caption as the translated edit word followed by the name of the first
		/// matching editor, found the same way CanOpenEditorCore finds it.
		/// </summary>
		public string EditClipText
		{
			get
			{
				string strSingle = StringTranslator.GetString("MNS.Timeline.Edit");
				// Stays empty when no editor matches, so the caption then becomes the edit word
				// followed by a single space.
				string strPluralized = string.Empty;
				if (!IsClipModelValid)
				{
					return strSingle;
				}
				// The lookup key is the clip, its sequence and its track, in that order, within
				// the sequence model's document.
				var objects = new ID[]
				{
					ClipModel.BaseClip.ObjectId, ClipModel.Sequence.ObjectId, ClipModel.Track.ObjectId
				};
				var oid = new ObjectsInDocument(ClipModel.SequenceModel.Document, objects);
				IEditorModelManager modelMgr = PublicInterface.Get<IEditorModelManager>();
				var candidates = modelMgr.GetMatchingEditors(oid, null);
				if (candidates != null && candidates.Count > 0)
				{
					strPluralized = candidates[0].DataName;
				}

				return string.Format("{0} {1}", strSingle, strPluralized);
			}
		}

		#endregion

		#region ICommands
		/// <summary>
		/// Trim points are cleared first when the sequence is in trim mode, then the editor is
		/// opened for this clip's track and clip index with the given id and hint.
		/// </summary>
		void OpenEditorCore(ID id, string hint)
		{
			if (ClipModel.SequenceModel.IsTrimMode)
			{
				ClipModel.SequenceModel.DoEditAction(EditActions.clearTrimPoints);
			}
			ClipModel.SequenceModel.OpenEditor(ClipModel.TrackIndex, ClipModel.ClipIndex, id, hint);
		}

		/// <summary>
		/// Requires a valid clip, permission from the sequence model to edit this clip, and at
		/// least one matching editor whose first candidate agrees to open from a context menu for
		/// this base clip.
		/// </summary>
		bool CanOpenEditorCore()
		{
			if (!IsClipModelValid)
			{
				return false;
			}
			if (!ClipModel.SequenceModel.CanEditClip(ClipModel.TrackIndex, ClipModel.ClipIndex))
			{
				return false;
			}
			var objects = new ID[]
			{
				ClipModel.BaseClip.ObjectId, ClipModel.Sequence.ObjectId, ClipModel.Track.ObjectId
			};
			var oid = new ObjectsInDocument(ClipModel.SequenceModel.Document, objects);
			IEditorModelManager modelMgr = PublicInterface.Get<IEditorModelManager>();
			var candidates = modelMgr.GetMatchingEditors(oid, null);
			// Only the first candidate is consulted; later candidates are ignored even if they
			// could open.
			return (candidates != null && candidates.Count > 0 && candidates[0].CanOpenFromContextMenu(ClipModel.BaseClip, null));
		}


		/// <summary>
		/// This command brings up the editor for the clip.
		/// </summary>
		public ICommand EditClipCommand
		{
			get
			{
				return _editClipCommand;
			}
		}
		private void ExecuteEditClip(object parameter)
		{
			// Passes null for both id and hint, unlike the effects command, which passes
			// ID.InvalidId.
			OpenEditorCore(null, null);
		}
		private bool CanExecuteEditClip(object parameter)
		{
			return (IsClipModelValid && CanOpenEditorCore());
		}

		/// <summary>
		/// This command switches focus to the Effects tab
		/// </summary>
		public ICommand OpenEffectsEditorCommand
		{
			get
			{
				return _openEffectsEditorCommand;
			}
		}
		private void ExecuteOpenEffectsEditor(object parameter)
		{
			// Same path as Edit Clip but with ID.InvalidId as the id; enabling needs only a valid
			// clip, not a matching editor.
			OpenEditorCore(ID.InvalidId, null);
		}
		private bool CanExecuteOpenEffectsEditor(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command brings up the SpeedControl dialog.
		/// </summary>
		public ICommand EditSpeedCommand
		{
			get
			{
				return _editSpeedCommand;
			}
		}
		private void ExecuteEditSpeed(object parameter)
		{
			// The dialog receives the sequence model and the clip's track and clip index and
			// performs any change itself.
			SpeedControlDialog.RunDialog(ClipModel.SequenceModel, ClipModel.TrackIndex, ClipModel.ClipIndex);
		}
		private bool CanExecuteEditSpeed(object parameter)
		{
			return IsClipModelValid;
		}
		
		/// <summary>
		/// The command removes speed
		/// </summary>
		public ICommand RemoveSpeedCommand
		{
			get
			{
				return _removeSpeedCommand;
			}
		}
		private void ExecuteRemoveSpeed(object parameter)
		{
			// The parameter takes the clip index first and the track index second; the same order
			// is used by the routing and copy-transition parameters.
			ClipModel.SequenceModel.DoEditAction(EditActions.clipSpeedDelete, EditActionType.doIt, new EditActionParameterTrackClipIndex(ClipModel.ClipIndex, ClipModel.TrackIndex));
		}
		private bool CanExecuteRemoveSpeed(object parameter)
		{
			// Removing is enabled only when a speed is assigned, mirroring the add/edit choice in
			// SpeedActionText.
			return (IsClipModelValid && ClipModel.IsSpeedAssigned);
		}

        /// <summary>
        /// Applies one alpha mode and one scaler mode to every selected clip in the sequence, not
        /// only to this clip. Returns false without editing when the selection lists cannot be
        /// built; callers discard the result.
        /// </summary>
        private bool SetScalingCore(FormatterAlphaModes alphaMode, FormatterScalerModes aspectMode)
        {
            IList<uint> trackIndexes;
            IList<uint> clipIndexes;
            if (!SequenceHelper.CreateSelectedLists(ClipModel.Sequence, out trackIndexes, out clipIndexes))
            {
                return false;
            }

            ClipModel.SequenceModel.DoEditAction(EditActions.clipSetFormatter, EditActionType.doIt, new EditActionParameterClipSetFormatter(alphaMode, aspectMode, trackIndexes, clipIndexes));
            return true;
		}

		/// <summary>
		/// This command will change the scaling mode for the clip to Fit.
		/// </summary>
        public ICommand SetFitScalingCommand
		{
			get
			{
				return _setFitScalingCommand;
			}
		}
		/// <summary>
		/// Fit keeps this clip's current alpha mode and only replaces the scaler mode; that alpha
		/// mode is then applied to the whole selection.
		/// </summary>
		private void ExecuteSetFitScaling(object parameter)
		{
			SetScalingCore(SequenceHelper.GetClipCurrentFormatterAlphaMode(ClipModel.Track, ClipModel.ClipIndex), FormatterScalerModes.Fit);
		}
		private bool CanExecuteSetFitScaling(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command will change the scaling mode for the clip to Fill.
		/// </summary>
        public ICommand SetFillScalingCommand
		{
			get
			{
				return _setFillScalingCommand;
			}
		}
		private void ExecuteSetFillScaling(object parameter)
		{
			// Fill is FitAspectCrop; like Fit it preserves this clip's current alpha mode.
			SetScalingCore(SequenceHelper.GetClipCurrentFormatterAlphaMode(ClipModel.Track, ClipModel.ClipIndex), FormatterScalerModes.FitAspectCrop);
		}
		private bool CanExecuteSetFillScaling(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command will Keep the alpha and current scaling
		/// </summary>
        public ICommand KeepAlphaScalingCommand
		{
			get
			{
				return _keepAlphaScalingCommand;
			}
		}
		private void ExecuteKeepAlphaScaling(object parameter)
		{
			// The alpha commands do the reverse of the scaling ones: they set the alpha mode and
			// carry over this clip's current scaler mode.
			SetScalingCore(FormatterAlphaModes.Keep, SequenceHelper.GetClipCurrentFormatterScalerModes(ClipModel.Track, ClipModel.ClipIndex));
		}
		private bool CanExecuteKeepAlphaScaling(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command will Remove the alpha from the clip
		/// </summary>
        public ICommand RemoveAlphaScalingCommand
		{
			get
			{
				return _removeAlphaScalingCommand;
			}
		}
		private void ExecuteRemoveAlphaScaling(object parameter)
		{
			SetScalingCore(FormatterAlphaModes.Remove, SequenceHelper.GetClipCurrentFormatterScalerModes(ClipModel.Track, ClipModel.ClipIndex));
		}
		private bool CanExecuteRemoveAlphaScaling(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command will Generate alpha from the clip
		/// </summary>
        public ICommand GenerateAlphaScalingCommand
		{
			get
			{
				return _generateAlphaScalingCommand;
			}
		}
		private void ExecuteGenerateAlphaScaling(object parameter)
		{
			SetScalingCore(FormatterAlphaModes.Generate, SequenceHelper.GetClipCurrentFormatterScalerModes(ClipModel.Track, ClipModel.ClipIndex));
		}
		private bool CanExecuteGenerateAlphaScaling(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// Issues a clip routing edit for the given stream category on this clip's track and clip
		/// index.
		/// </summary>
		private void ActivateStreamCore(SourceCategories streamCategory)
		{
			ClipModel.SequenceModel.DoEditAction(EditActions.clipRouting, EditActionType.doIt, new EditActionParameterClipRouting(streamCategory, ClipModel.ClipIndex, ClipModel.TrackIndex));
		}

		/// <summary>
		/// This command will toggle active video for the clip
		/// </summary>
        public ICommand ActivateVideoStreamCommand
		{
			get
			{
				return _activateVideoStreamCommand;
			}
		}
		private void ExecuteActivateVideoStream(object parameter)
		{
			ActivateStreamCore(SourceCategories.Video);
		}
		/// <summary>
		/// Enabled only while the clip's audio stream is on; the audio command below requires the
		/// video stream instead, so each toggle depends on the other stream being active.
		/// </summary>
		private bool CanExecuteActivateVideoStream(object parameter)
		{
			return IsClipModelValid && SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex);
		}

		/// <summary>
		/// This command will toggle active audio  for the clip
		/// </summary>
        public ICommand ActivateAudioStreamCommand
		{
			get
			{
				return _activateAudioStreamCommand;
			}
		}
		private void ExecuteActivateAudioStream(object parameter)
		{
			ActivateStreamCore(SourceCategories.Audio);
		}
		private bool CanExecuteActivateAudioStream(object parameter)
		{
			return IsClipModelValid && SequenceHelper.IsClipActiveTrackVideoOn(ClipModel.Track, ClipModel.ClipIndex);
		}

		/// <summary>
		/// This command brings up the AdjustDuration dialog.
		/// </summary>
        public ICommand AdjustDurationCommand
		{
			get
			{
				return _adjustDurationCommand;
			}
		}
		private void ExecuteAdjustDuration(object parameter)
		{

            // The dialog is seeded with the clip's current duration from the track and the
            // sequence frame rate.
            MTime newDuration = TimeControlDialog.GetDuration(ClipModel.Track.GetDuration(ClipModel.ClipIndex), ClipModel.SequenceModel.FrameRate);
            // Only an assigned time is applied; otherwise the clip is left unchanged.
            if (newDuration.IsAssigned)
            {
                // The new duration is passed as a double; the parameter names no track or clip
                // index.
                ClipModel.SequenceModel.DoEditAction(EditActions.clipSetDuration, EditActionType.doIt, new EditActionParameterTime((double)newDuration));
            }
		}
		private bool CanExecuteAdjustDuration(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command will detach audio from the clip
		/// </summary>
        public ICommand DetachAudioCommand
		{
			get
			{
				return _detachAudioCommand;
			}
		}
		private void ExecuteDetachAudio(object parameter)
		{
			ClipModel.SequenceModel.DoEditAction(EditActions.DetachAudio);
		}
		private bool CanExecuteDetachAudio(object parameter)
		{
			// Needs the sequence model to allow DetachAudio and both the video and audio streams
			// of the clip to be on.
			return IsClipModelValid && ClipModel.SequenceModel.CanDoEditAction(EditActions.DetachAudio).CanDo && SequenceHelper.IsClipActiveTrackVideoOn(ClipModel.Track, ClipModel.ClipIndex) && SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex);
		}

		/// <summary>
		/// This command will find the source clip
		/// </summary>
        public ICommand FindSourceCommand
		{
			get
			{
				return _findSourceCommand;
			}
		}
		private void ExecuteFindSource(object parameter)
		{
			// Navigates to the clip's media by its database guid together with the scene offset
			// within the track.
			ClipModel.SequenceModel.OnNavigateToDbGuid(SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex), SequenceHelper.GetSceneOffset(ClipModel.Track, ClipModel.ClipIndex));
		}
		private bool CanExecuteFindSourceCommand(object parameter)
		{
			// Any non-Filter clip is enabled regardless of its guid; a Filter clip is enabled only
			// when it has a non-empty media guid.
			return IsClipModelValid && ((ClipModel.BaseClip.ObjectType != ObjectType.Filter) || (SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex) != Guid.Empty));
		}

		/// <summary>
		/// This command will display the source clip information
		/// </summary>
        public ICommand DisplayInformationCommand
		{
			get
			{
				return _displayInformationCommand;
			}
		}
		private void ExecuteDisplayInformation(object parameter)
		{
			ClipModel.SequenceModel.OnNavigateShowDbGuidInfo(SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex), SequenceHelper.GetSceneOffset(ClipModel.Track, ClipModel.ClipIndex));
		}
		private bool CanExecuteDisplayInformation(object parameter)
		{
			// Unlike Find Source, every clip type needs a non-empty media guid here.
			return IsClipModelValid && SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex) != Guid.Empty;
		}


		/// <summary>
		/// This command does a Cut edit.
		/// </summary>
        public ICommand CutCommand
		{
			get
			{
				return _cutCommand;
			}
		}
		private void ExecuteCut(object parameter)
		{
			// Cut and Copy act on the sequence's current selection and are enabled for any valid
			// clip.
			ClipModel.SequenceModel.DoEditAction(EditActions.selectionCut);
		}
		private bool CanExecuteCut(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command does a Copy edit.
		/// </summary>
        public ICommand CopyCommand
		{
			get
			{
				return _copyCommand;
			}
		}
		private void ExecuteCopy(object parameter)
		{
			ClipModel.SequenceModel.DoEditAction(EditActions.selectionCopy);
		}
		private bool CanExecuteCopy(object parameter)
		{
			return IsClipModelValid;
		}
		
		/// <summary>
		/// This command does a Paste edit.
		/// </summary>
        public ICommand PasteCommand
		{
			get
			{
				return _pasteCommand;
			}
		}
		private void ExecutePaste(object parameter)
		{
			ClipModel.SequenceModel.DoEditAction(EditActions.selectionPaste);
		}
		private bool CanExecutePaste(object parameter)
		{
			// Paste additionally asks the sequence model whether a paste is possible at the
			// moment.
			return IsClipModelValid && ClipModel.SequenceModel.CanDoEditAction(EditActions.selectionPaste).CanDo;
		}
		
		/// <summary>
		/// This command does a Delete edit.
		/// </summary>
        public ICommand DeleteCommand
		{
			get
			{
				return _deleteCommand;
			}
		}
		private void ExecuteDelete(object parameter)
		{
			// Deletion is issued as a clip edit action with no parameters, so the sequence model
			// decides which clip it removes.
			ClipModel.SequenceModel.DoEditAction(EditActions.clipDelete);
		}
		private bool CanExecuteDelete(object parameter)
		{
			return IsClipModelValid;
		}

		/// <summary>
		/// This command does a Remove Transition (Lift) edit.
		/// </summary>
        public ICommand RemoveRippleTransitionCommand
		{
			get
			{
				return _removeRippleTransitionCommand;
			}
		}
		private void ExecuteRemoveRippleTransition(object parameter)
		{
			// Removal depends only on the sequence model's own check, not on the transition flags
			// used for visibility.
			ClipModel.SequenceModel.DoEditAction(EditActions.removeTransition);
		}
		private bool CanExecuteRemoveRippleTransition(object parameter)
		{
            return IsClipModelValid && ClipModel.SequenceModel.CanDoEditAction(EditActions.removeTransition).CanDo;
		}

		/// <summary>
		/// Copies the transition on the given edge of this clip through a copy-transition edit
		/// action.
		/// </summary>
		private void RippleTransitionCore(TransitionType transitionType)
		{
			ClipModel.SequenceModel.DoEditAction(EditActions.copyTransition, EditActionType.doIt, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, transitionType));
		}
		private bool CanRippleTransitionCore()
		{

            // Without a feature service the feature check is skipped and only the edit-action
            // check below decides.
            if (FeatureService != null)
            {
                // A change notification for the copy-transitions feature is raised before its
                // enabled flag is read.
                FeatureService.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.kCopyTransitions.ToString());
                if (!FeatureService.IsFeatureEnabled[PixieFeatureenum.kCopyTransitions.ToString()])
                {
                    return false;
                }
            }

            // The check uses TransitionType.None as a probe, so fade-in, fade-out and single ripple
            // all get the same enabled state whatever edge they act on.
            return (IsClipModelValid && 
                    ClipModel.SequenceModel.CanDoEditAction(EditActions.copyTransition,
                                                            EditActionType.doIt,
                                                            new EditActionParameterCopyTransition(ClipModel.ClipIndex,
                                                                                                  ClipModel.TrackIndex,
                                                                                                  TransitionType.None)).CanDo);
		}

		/// <summary>
		/// This command does a Copy Transfer edit on the left edge of the selected clip.
		/// </summary>
        public ICommand RippleFadeInTransitionCommand
		{
			get
			{
				return _rippleFadeInTransitionCommand;
			}
		}
		private void ExecuteRippleFadeInTransition(object parameter)
		{
			RippleTransitionCore(TransitionType.FadeIn);
		}
		private bool CanExecuteRippleFadeInTransition(object parameter)
		{
			return CanRippleTransitionCore();
		}

		/// <summary>
		/// This command does a Copy Transfer edit on the right edge of the selected clip.
		/// </summary>
        public ICommand RippleFadeOutTransitionCommand
		{
			get
			{
				return _rippleFadeOutTransitionCommand;
			}
		}
		private void ExecuteRippleFadeOutTransition(object parameter)
		{
			RippleTransitionCore(TransitionType.FadeOut);
		}
		private bool CanExecuteRippleFadeOutTransition(object parameter)
		{
			return CanRippleTransitionCore();
		}

		/// <summary>
		/// This command does a Copy Transfer edit on the transition that is assigned.
		/// </summary>
        public ICommand RippleSingleTransitionCommand
		{
			get
			{
				return _rippleSingleTransitionCommand;
			}
		}
		private void ExecuteRippleSingleTransition(object parameter)
		{
			// Fade-in is chosen when the left edge has a transition, otherwise fade-out; with the
			// exclusive-or visibility rule exactly one edge is assigned when this item is shown.
			RippleTransitionCore(ClipModel.IsLeftTransitionAssigned ? TransitionType.FadeIn : TransitionType.FadeOut);
		}
		private bool CanExecuteRippleSingleTransition(object parameter)
		{
			return CanRippleTransitionCore();
		}

		#endregion


        /// <summary>
        /// Returns the clip's sequence model as the feature service, or null when there is no clip
        /// model.
        /// </summary>
        public IFeatureService FeatureService
        {
            get
            {
                IFeatureService featureService = null;
                if (_clipModel != null)
                {
                    featureService = ClipModel.SequenceModel;
                }
                return featureService;
            }
        }


	}
}
