/*
 * Drives a combined audio and video clip editor. It binds a player and a transport to one clip and
 * converts between timeline time and clip media time. It also manages effects, corrections,
 * keyframes, snapshots, scenes, markers and fades for that clip. SetClip is the central entry
 * point: it stores the clip, derives Source, picks a seek position, loads the player and
 * transport, recomputes the range and offsets, and refreshes the effect lists. Edits are built as
 * commands from ICommandRegistry and run through CommandSequence, and OnDocumentChangedUIThread
 * folds the resulting document changes back into the editor state. A below-normal-priority
 * background thread grabs preview frames on demand and hands each frame to the UI dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Documents;
using Braveren.TaltaNia.Commands.Sequence;
using Color = System.Windows.Media.Color;
using ICommand = System.Windows.Input.ICommand;

namespace MediaEditor
{
	public class ClipEditorAVModel : MediaEditorSubEditorModel, IPublicInterface, INotifyPropertyChanged
	{
		#region Channel Mixer Effect
		/// <summary>
		/// Guards InitChannelMixer so the mixer is bound only once per clip; SetClip and the
		/// Deleted branch of OnDocumentChangedUIThread clear it so the next call binds again.
		/// </summary>
		private bool _ChannelMixerInitialized = false;
		/// <summary>
		/// Operator id used to find the channel mixer among the source's audio corrections.
		/// </summary>
		private OperatorId m_ChannelMixerID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("863C4711-4C4A-4679-AC26-1444ED4807D3"), new Guid("00000000-0000-0000-0000-000000000001"));
		/// <summary>
		/// Created once in the constructor and nested into this model; its TheEffect is rebound to
		/// the current clip's correction whenever InitChannelMixer succeeds.
		/// </summary>
		protected EffectModel M_ChannelMixer;
		private bool _ShowChannelMixer = false;

		/// <summary>
		/// Binds the channel mixer to the current source's correction. When the clip has no audio
		/// or the correction is missing, the mixer is left unbound and the flag stays false, so a
		/// later call retries.
		/// </summary>
		private void InitChannelMixer()
		{
			if (ChannelMixer != null && !_ChannelMixerInitialized)
			{
				// Clearing TheEffect first is required because UpdateChannelMixerEffect only binds
				// when TheEffect is null; without it the mixer would keep pointing at the previous
				// clip's correction.
				ChannelMixer.TheEffect = null;

				if (HasAudio)
				{
					Int32 channelMixerPos = -1;
					// A negative result means the source has no channel mixer correction yet, so
					// nothing is bound and the initialized flag stays false.
					channelMixerPos = EffectCollectionHandler.FindCorrectionPos(Source, m_ChannelMixerID, SourceCategories.Audio);
					if (channelMixerPos < 0)
						return;

					UpdateChannelMixerEffect();
					// The flag must be set before ShowChannelMixer, because that setter calls
					// InitChannelMixer again; with the flag already true that nested call returns
					// at once instead of rebinding.
					_ChannelMixerInitialized = true;
					ShowChannelMixer = true;
				}
			}
		}

		/// <summary>
		/// When the mixer reports that it is changing properties, the bound correction is activated
		/// through m_effects under the current EffectCategories; an unbound mixer is ignored.
		/// </summary>
		void M_ChannelMixer_ChangingProperties(object sender, EventArgs e)
		{
			if (M_ChannelMixer.TheEffect != null)
				m_effects.Activate_AnyEffect(EffectCategories, M_ChannelMixer.TheEffect, true, true);
		}

		public IEffectModel ChannelMixer
		{
			get
			{
				return M_ChannelMixer;
			}
		}

		/// <summary>
		/// The getter ANDs the stored flag with HasAudio, so the mixer is never reported as shown
		/// for a clip without audio even while the flag is true. The setter only acts on a real
		/// change, and it also raises NotShowChannelMixer, which derives from this value.
		/// </summary>
		public bool ShowChannelMixer
		{
			get
			{
				return _ShowChannelMixer && HasAudio;
			}
			set
			{
				if (_ShowChannelMixer != value)
				{
					_ShowChannelMixer = value;
					InitChannelMixer();
					OnPropertyChanged("ShowChannelMixer");
					OnPropertyChanged("NotShowChannelMixer");
				}
			}
		}

		public bool NotShowChannelMixer
		{
			get
			{
				return !ShowChannelMixer;
			}
		}

		/// <summary>
		/// Sets the source volume through a command. Returns false when no command registry exists.
		/// The three checks short-circuit: the context lock is tried only if CanDo passes, and the
		/// command runs only if the lock is taken.
		/// </summary>
		private bool SetAudioLevelImpl(UInt32 Level, bool Simulation)
		{
			ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (pCommandRegistry == null)
				return false;

			ISourceSetVolumeCommand setvolumecmd = pCommandRegistry.CreateCommand<ISourceSetVolumeCommand>();
			setvolumecmd.SourceId = Source.ObjectId;
			setvolumecmd.Volume = Level;
			setvolumecmd.Simulate = Simulation;

			return setvolumecmd.CanDo() &&
				CommandSequence.TryLockContext(setvolumecmd, 0) &&
				DoCommandExecute(setvolumecmd);
		}

		/// <summary>
		/// Returns the first value property of the first nested bag of the channel mixer, which
		/// EndNormalize treats as the audio level. It returns null if the mixer, its bag, the
		/// nested bag or its first entry is missing.
		/// </summary>
		public ValuePropertyBase AudioLevelValueProperty
		{
			get
			{
				if (ChannelMixer != null && ChannelMixer.TheBag != null && ChannelMixer.TheBag.Count > 0 &&
					ChannelMixer.TheBag[0] is ValuePropertyBag)
				{
					ValuePropertyBag theBag = ChannelMixer.TheBag[0] as ValuePropertyBag;
					if (theBag.Count > 0)
						return theBag[0];
				}
				return null;
			}
		}

		/// <summary>
		/// Binds the mixer to the channel mixer correction and limits its presets to those suited
		/// to the source's channel count. It does nothing while the mixer is already bound, so
		/// InitChannelMixer clears TheEffect before calling it.
		/// </summary>
		private void UpdateChannelMixerEffect()
		{
			if (ChannelMixer != null && ChannelMixer.TheEffect == null && HasAudio)
			{
				Int32 channelMixerPos = EffectCollectionHandler.FindCorrectionPos(Source, m_ChannelMixerID, SourceCategories.Audio);
				// The position is checked against Corrections.Count as well as against zero, so a
				// stale index cannot index past the list.
				if (channelMixerPos >= 0 && channelMixerPos < Corrections.Count)
				{
					// The mixer is used as a plain level control here: keyframes and extended
					// parameters are switched off and its duration is set to the clip's.
					ChannelMixer.AllowKeyframes = EffectModelKeyframeMode.None;
					ChannelMixer.ExtendedParameters = false;
					ChannelMixer.TheEffect = Corrections[channelMixerPos];
					ChannelMixer.Duration = Duration;

					// Collects the ids of presets whose channel range covers the source's channel
					// count.
					List<int> pKeep = new List<int>();
					if (Source != null)
					{
						IWavform wavefrom = Source;
						if (wavefrom != null)
						{
							IList<IOperatorPreset> presets = ChannelMixer.GetRealPresets();
							int min, max;
							foreach (IOperatorPreset p in presets)
							{
								min = 0; max = 0;
								// Parameters 9 and 10 of each preset hold the minimum and maximum
								// channel count, and both must parse as integers. For example, a
								// 2-channel source keeps a preset with range 1..2 and drops one
								// with 6..6; a preset whose values fail to parse is never kept.
								if (Int32.TryParse(p.GetParameterValue(9), out min)
									&& Int32.TryParse(p.GetParameterValue(10), out max))
									if ((int)AudioSourceInfo.Channels >= min
										&& (int)AudioSourceInfo.Channels <= max)
										pKeep.Add(p.PresetID);
							}
						}
					}
					// When no preset matches, null is passed instead of an empty list.
					ChannelMixer.SetRealPresetsFilter(pKeep.Count > 0 ? pKeep : null);
					// The bag behind AudioLevelValueProperty has just been replaced, so bindings
					// to it must re-read.
					OnPropertyChanged("AudioLevelValueProperty");
				}
			}
		}
		#endregion

		#region Normalize Command
		private ModelCommand _NormalizeCommand;
		public ICommand NormalizeCommand
		{
			get
			{
				return _NormalizeCommand;
			}
		}

		/// <summary>
		/// Requests the waveform samples between MarkIn and MarkOut. The samples go to a
		/// WaveformCacheDataTarget that is given this model, and no level is applied inside this
		/// method.
		/// </summary>
		public void NormalizeCommandExecute(object Parameter)
		{
			if (Source != null)
			{
				IWavform wavefrom = Source;
				if (wavefrom != null)
				{
					Wavform wavform_info = new Wavform();
					wavefrom.GetWavInfo(300, out wavform_info);

					// Get the selected range
					Double in_time = MarkIn.Seconds;
					Double out_time = MarkOut.Seconds;

					int first_sample = 0;
					// An in-point at or before zero starts at the first sample.
					if (in_time > 0)
						first_sample = (int)Math.Floor(in_time * wavform_info.SamplesPerSec);
					// Worked example: MarkIn 1.5 s, MarkOut 4.0 s and 48000 samples per second
					// give first_sample 72000 and sample_count floor(2.5 × 48000) = 120000.
					int sample_count = (int)Math.Floor((out_time - in_time) * wavform_info.SamplesPerSec);

					wavform_info.FirstSample = first_sample;
					wavform_info.SampleCount = sample_count;

					// Get level
					wavefrom.GetWav(new WaveformCacheDataTarget(this, sample_count), wavform_info,
						ThumbnailRequestOptions.None, null);
				}
			}
		}

		/// <summary>
		/// The command is enabled when no feature handler is registered, or when the handler
		/// enables ExperimentalAudioNormalize.
		/// </summary>
		public bool NormalizeCommandCanExecute(object Parameter)
		{
			IPixieHandler _pixieHandler = PublicInterface.Get<IPixieHandler>();
			return (_pixieHandler == null || _pixieHandler.IsFeatureEnabled(PixieFeatureenum.ExperimentalAudioNormalize));
		}

		/// <summary>
		/// Applies a normalize factor to the channel mixer level after clamping it into the
		/// property's range. For example, with range 0..2 a factor of 3.2 becomes 2 and -1 becomes
		/// 0. Nothing happens when there is no level property.
		/// </summary>
		public void EndNormalize(double k)
		{
			if (AudioLevelValueProperty != null)
			{
				ValueProperty<double> pProp = (ValueProperty<double>)AudioLevelValueProperty;
				ValuePropertyRange<double, double> pRange = (ValuePropertyRange<double, double>)AudioLevelValueProperty;

				if (pProp != null && pRange != null)
				{
					// Clamps to MaxRange first and then to MinRange.
					double value = Math.Min(k, pRange.MaxRange);
					value = Math.Max(value, pRange.MinRange);
					pProp.Value = value;
				}
			}
		}
		#endregion

		#region Tabs
		/// <summary>
		/// The bCommit flag is passed on unchanged; only the target collection depends on the mode.
		/// </summary>
		protected override void AddEffect(OperatorId effectId, int presetid, bool bCommit)
		{
			// Switch depending on the tabs selected
			if (IsEffectEditorMode || IsTransitionInMode || IsTransitionOutMode)
			{
				// Edit Effect
				m_effects.Add_Effect(effectId, presetid, bCommit);
			}
			else
			{
				// Edit Video Corrections : effects at source level
				m_effects.Add_SourceEffect(effectId, presetid, bCommit);
			}
		}

		/// <summary>
		/// Effect lists always go to the effect collection, whatever the current mode.
		/// </summary>
		protected override void AddEffectList(Guid dbEffectListGuid, bool bCommit)
		{
			m_effects.Add_EffectList(dbEffectListGuid, bCommit);
		}
		#endregion

		#region Effect Library Filter (Categories and List)

		/// <summary>
		/// In either transition mode the library shows transition categories; otherwise it shows
		/// filter categories plus a "my effect compositions" entry. The video or audio flag follows
		/// bVideoMode. The bVideoMode setter calls this, and so does the command that saves an
		/// effect composition.
		/// </summary>
		public override void RebuildFxCategories()
		{
			base.RebuildFxCategories();

			// transition
			if (IsTransitionInMode || IsTransitionOutMode)
			{
				uint transitionTypeId = AssetDbHelper.GetTypeId("Transition");
				this.Categories = FxCategoriesCollection.GetCategories(
				bVideoMode ? DbEffectTypeFlags.Video : DbEffectTypeFlags.Audio,
				transitionTypeId, this.SelectCategoryCommand,
				this.FxTransitionsList, this.FxTransitionsAddon);
			}
			else
			{
				uint filterTypeId = AssetDbHelper.GetTypeId("Filter");
				FxCategoriesCollection categoryCollection = FxCategoriesCollection.GetCategories(
					bVideoMode ? DbEffectTypeFlags.Video : DbEffectTypeFlags.Audio,
					filterTypeId, this.SelectCategoryCommand,
					this.FxCategoriesList, this.FxCategoriesAddon);

				// effect composition entry
				categoryCollection.AddMyEffectCompositionsCategory(this.FxCategoriesMyEffectCompositions);

				this.Categories = categoryCollection;
			}
		}

		/// <summary>
		/// The base filter is applied first and EffectFlags is written last, so the mode-specific
		/// flags are the ones that remain. Example: audio mode outside the editor modes gives
		/// UseAsFilter | Audio; the effect editor mode selects UseAsTransition just like the
		/// transition modes.
		/// </summary>
		protected override void SetEffectLibFilter()
		{
			base.SetEffectLibFilter();

			if (M_EffectLib != null)
			{
				// set EffectFlags at last
				M_EffectLib.CurrentViewFilter.EffectFlags =
				(IsEffectEditorMode || IsTransitionInMode || IsTransitionOutMode ? DbEffectTypeFlags.UseAsTransition : DbEffectTypeFlags.UseAsFilter) |
				(bVideoMode ? DbEffectTypeFlags.Video : DbEffectTypeFlags.Audio);

				// ShowEffectLibrary may depend on the filter just written, so bindings are told to
				// re-read it.
				OnPropertyChanged("ShowEffectLibrary");
			}
		}
		#endregion

		#region Enhance Command
		private StateModelCommand _EnhanceCommand;
		/// <summary>
		/// Operator id of the video correction toggled by EnhanceCommand;
		/// UpdateVideoCorrectionsCommands uses the same id to recompute the command's pressed
		/// state.
		/// </summary>
		private OperatorId m_EnhanceID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("CFE6A5A6-1761-47ca-A78D-D3ACF95B73F9"), new Guid("181C1E99-DFFD-4138-8322-8E4D77E062A4"));
		public ICommand EnhanceCommand
		{
			get
			{
				return _EnhanceCommand;
			}
		}

		/// <summary>
		/// The pressed state of the command is not set here; UpdateVideoCorrectionsCommands
		/// recomputes it from the corrections, and RefreshEffectEditor calls that method.
		/// </summary>
		public void EnhanceCommandExecute(object Parameter)
		{
			// First, cancel effectparameter preparation
			IsPreparingSnapshot = false;

			// Quick effects are reset before the correction is toggled, as in every correction
			// command in this class.
			ResetQuickEffects();

			ToggleCorrection(m_EnhanceID, SourceCategories.Video);
		}
		#endregion

		#region Stabilize Command
		private StateModelCommand _StabilizeCommand;
		/// <summary>
		/// Operator id of the video correction toggled by StabilizeCommand and checked by
		/// UpdateVideoCorrectionsCommands.
		/// </summary>
		private OperatorId m_StabilizeID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("776A7F08-937B-465e-8C98-2802047FDCD5"), new Guid("776A7F08-937B-465e-8C98-2802047FDCD5"));

		public ICommand StabilizeCommand
		{
			get
			{
				return _StabilizeCommand;
			}
		}

		/// <summary>
		/// Same sequence as EnhanceCommandExecute, applied to the stabilize correction.
		/// </summary>
		public void StabilizeCommandExecute(object Parameter)
		{
			// First, cancel effectparameter preparation
			IsPreparingSnapshot = false;

			ResetQuickEffects();

			ToggleCorrection(m_StabilizeID, SourceCategories.Video);
		}
		#endregion

		#region Adjustments Command
		private StateModelCommand _AdjustmentsCommand;

		/// <summary>
		/// Operator id of the video property override toggled by AdjustmentsCommand. It is handled
		/// through property overrides rather than corrections.
		/// </summary>
		private OperatorId m_AdjustmentsID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"), new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"));

		public ICommand AdjustmentsCommand
		{
			get
			{
				return _AdjustmentsCommand;
			}
		}

		/// <summary>
		/// Unlike Enhance and Stabilize, this toggles a property override through
		/// TogglePropertyOverrides, and UpdatePropertyOverridesCommandState tracks its state.
		/// </summary>
		public void AdjustmentsCommandExecute(object Parameter)
		{
			// First, cancel effectparameter preparation
			IsPreparingSnapshot = false;

			ResetQuickEffects();

			TogglePropertyOverrides(m_AdjustmentsID, SourceCategories.Video);
		}
		#endregion

		#region Analyze Command
		private StateModelCommand _AnalyzeCommand;

		public ICommand AnalyzeCommand
		{
			get
			{
				return _AnalyzeCommand;
			}
		}

		public void AnalyzeCommandExecute(object Parameter)
		{
		}
		#endregion

		#region Snapshot Command
		/// <summary>
		/// False only for the first import job this model runs; after each job it is set to true,
		/// so later snapshots pass KeepLatestImportCollection = true.
		/// </summary>
		private bool _keepLatestImportCollection = false;

		// make a snapshot of the video
		public bool MakeSnapshot(Rect rc)
		{
			// Actually pause the video (if any will be shown in the upper image)
			// to avoid the lower and upper being out of sync
			if (IsPlaying && _iClip != null && M_BaseCE != null && M_BaseCE.Player != null)
				M_BaseCE.Player.Pause();

			// The position is read after the pause, so the grabbed frame matches the position the
			// player stopped at.
			MTime position = Position;

			// rc is a fractional rectangle relative to the frame, which GrabFrame turns into a
			// pixel crop; a null frame skips the whole save and import path.
			BitmapSource bmpSource = GrabFrame(position, ThumbnailSource, rc);
			if (bmpSource != null)
			{
				IImporterControlPanelModel iICPM = PublicInterface.Get<IImporterControlPanelModel>();

				// validate the snapshot path. null or empty if the control panel is not ready to import (there is no destination bin)
				if (iICPM == null || String.IsNullOrEmpty(iICPM.SnapshotPath))
					return false;

				// The snapshot file name starts with the parent editor's name with its extension
				// removed.
				string effname = ((ParentModel as EditorModel).Name);

				string video_filename = Path.GetFileNameWithoutExtension(effname);
				string snapshotFormat = iICPM.SnapshotFormat;

				// Stereoscopic material is saved with the separate 3D snapshot format.
				if (VideoFormat.StereoscopicType != StereoscopicType.None)
					snapshotFormat = iICPM.Snapshot3DFormat;

				// Example: an editor named "clip.mp4", a default name "Snapshot" and a format
				// "png" give "clip_Snapshot.png".
				string snapshotFile = video_filename + "_" + iICPM.SnapshotFileDefaultName + "." + snapshotFormat;
				string LocalArchivePath = "";
				LocalArchivePath = iICPM.SnapshotPath + "\\";

				// The destination folder is created on demand so the save below has a directory to
				// write into.
				if (!Directory.Exists(LocalArchivePath))
					Directory.CreateDirectory(LocalArchivePath);

				snapshotFile = LocalArchivePath + snapshotFile;
				// The final path is passed through FileUtil.AutonameFile before saving.
				snapshotFile = FileUtil.AutonameFile(snapshotFile);

				// Bring the BitmapSource into the System.Drawing domain
				using (MemoryStream outStream = new MemoryStream())
				{
					// The WPF BitmapSource is encoded as BMP into memory so that a
					// System.Drawing.Bitmap can be built from it for the image encoding service.
					// The save happens inside the using block because a Bitmap built from a stream
					// needs that stream to stay open.
					BitmapEncoder enc = new BmpBitmapEncoder();
					enc.Frames.Add(BitmapFrame.Create(bmpSource));
					enc.Save(outStream);
					Bitmap bmp = new Bitmap(outStream);

					IImageEncodingService pImageEncodingService = PublicInterface.Get<IImageEncodingService>();
					if (pImageEncodingService == null)
						return false;

					// A failed save ends the method with false and nothing is imported.
					if (!pImageEncodingService.SaveImage(bmp, snapshotFile))
						return false;

					IMediaImportAccess iMedImpAccess = PublicInterface.Get<IMediaImportAccess>();
					if (iMedImpAccess != null)
					{
						// Describes a single-file import that adds the snapshot to the
						// latest-import collection without switching to that collection.
						MediaImportJobSummary MIJS = new MediaImportJobSummary();
						MIJS.TotalFileCount = 1;
						MIJS.AddToLatestImportCollection = true;
						MIJS.KeepLatestImportCollection = _keepLatestImportCollection;
						MIJS.SwitchToLatestImportCollection = false;

						// The job follows the order BeginJob, PrepareFileImport, ImportFile,
						// EndJob. A MediaImportException from ImportFile is swallowed so that
						// EndJob still runs.
						iMedImpAccess.BeginJob(MIJS);
						iMedImpAccess.PrepareFileImport((string)snapshotFile, null);
						try
						{
							iMedImpAccess.ImportFile(null);
							
							if (ParentModel is MediaEditorModel)
							{
								MediaEditorModel clipEditorModel = ParentModel as MediaEditorModel;
								if (clipEditorModel != null)
								{
									// The flag is set to false before true, so it always moves
									// from false to true around the new message text.
									clipEditorModel.IsVariationSaved = false;
									clipEditorModel.SavingMessageText = StringTranslator.GetString("MediaEditor.SavedAsSnapshotMessage.Text");
									clipEditorModel.IsVariationSaved = true;
								}
							}
						}
						catch (MediaImportException)
						{
						}

						iMedImpAccess.EndJob();
						_keepLatestImportCollection = true;	
					}
				}
			}

			// Also returns true when no frame could be grabbed or no import service exists; false
			// comes only from a missing or empty snapshot path, a missing encoding service or a
			// failed save.
			return true;
		}

		// Member variables
		private bool _IsPreparingSnapshot = false;

		// Public properties
		public bool IsPreparingSnapshot
		{
			get
			{
				return _IsPreparingSnapshot;
			}
			set
			{
				// Setting the same value does nothing. A real change mirrors the value onto the
				// snapshot command's pressed state and raises AllowZooming, which reads this
				// property.
				if (value != _IsPreparingSnapshot)
				{
					_IsPreparingSnapshot = value;
					_SnapshotCommand.State = IsPreparingSnapshot;

					// Stop playing, etc.
					if (_IsPreparingSnapshot)
					{
						// We must ensure that the snapshot is happening on a paused clip
						if (IsPlaying && _iClip != null && M_BaseCE != null && M_BaseCE.Player != null)
							M_BaseCE.Player.Pause();

						// disable zooming before save snap shot
						if (M_PanZoomModel != null && M_PanZoomModel.PnZCal != null)
							M_PanZoomModel.PnZCal.ZoomMode = ZoomModes.Fit;
					}

					OnPropertyChanged("IsPreparingSnapshot");
					OnPropertyChanged("AllowZooming");
				}
			}
		}

		// Member variables
		private ModelCommand _ApplyCommand;
		/// <summary>
		/// Apply, Cancel and Reset are used while a snapshot is being prepared; the snapshot
		/// command toggles that preparation.
		/// </summary>
		private ModelCommand _CancelCommand;
		private ModelCommand _ResetCommand;
		private StateModelCommand _SnapshotCommand;

		// Public properties
		public ICommand ApplyCommand
		{
			get
			{
				return _ApplyCommand;
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				return _CancelCommand;
			}
		}

		public ICommand ResetCommand
		{
			get
			{
				return _ResetCommand;
			}
		}

		public ICommand SnapshotCommand
		{
			get
			{
				return _SnapshotCommand;
			}
		}

		// Command callbacks
		private void ApplyCommandExecute(object Parameter)
		{
			// Raises a change notification named ApplySnapshot as a signal to PropertyChanged
			// listeners; the model itself holds no snapshot state to apply.
			OnPropertyChanged("ApplySnapshot");
		}

		private void CancelCommandExecute(object Parameter)
		{
			// Cancelling only leaves preparation mode; the setter restores the snapshot command
			// state.
			IsPreparingSnapshot = false;
		}

		private void ResetCommandExecute(object Parameter)
		{
			// Like Apply, this is a signal to PropertyChanged listeners, here named ResetSnapshot.
			OnPropertyChanged("ResetSnapshot");
		}

		/// <summary>
		/// Toggles snapshot preparation. The player is paused only when entering preparation,
		/// because the setter also pauses and the check on !IsPreparingSnapshot skips a redundant
		/// pause when leaving.
		/// </summary>
		public void SnapshotCommandExecute(object Parameter)
		{
			// Actually pause the video (if one was loaded) so that
			// the lower and upper images don't go out of sync 
			if (IsPlaying && !IsPreparingSnapshot && _iClip != null && M_BaseCE != null && M_BaseCE.Player != null)
				M_BaseCE.Player.Pause();

			IsPreparingSnapshot = !IsPreparingSnapshot;

			// The setter has just copied the new value onto _SnapshotCommand.State, so this branch
			// runs only when preparation begins. It clears quick effects and closes the effect
			// being edited.
			if (_SnapshotCommand.State)
			{
				ResetQuickEffects();
				EditEffect(null);
			}
		}
		#endregion

		#region Manage the Keyframe Bag
		private bool _ShowZoomViewer = false;
		/// <summary>
		/// The preview worker thread; null while no preview is running. StopPreview drops the
		/// reference without waiting for the thread to end.
		/// </summary>
		private Thread previewThread;
		/// <summary>
		/// Tells the worker to leave its loop the next time the event releases it.
		/// </summary>
		private bool bExitPreviewThread = false;
		/// <summary>
		/// Wakes the preview worker. Each Set releases one wait and resets automatically, and a Set
		/// with no waiter stays signaled until the next WaitOne.
		/// </summary>
		private AutoResetEvent evReleasePreviewThread = new AutoResetEvent(false);

		/// <summary>
		/// Written by the worker thread: the position of the last grab and the frame grabbed there.
		/// UpdatePreviewFrame reads the frame on the UI thread.
		/// </summary>
		private MTime __PreviewPosition;
		private BitmapSource __PreviewFrame;

		/// <summary>
		/// The frame exposed to bindings through PreviewFrame; only SetPreviewFrame assigns it.
		/// </summary>
		private BitmapSource _PreviewFrame;
		private DateTime tt = DateTime.Now;

		/// <summary>
		/// Makes the worker grab a frame even when the position has not moved; it is cleared only
		/// after a grab was attempted with a loaded asset.
		/// </summary>
		private bool bForceUpdate = true;

		/// <summary>
		/// Turning the zoom viewer on starts the preview worker and turning it off stops it; only
		/// real changes act.
		/// </summary>
		public bool ShowZoomViewer
		{
			get
			{
				return _ShowZoomViewer;
			}
			set
			{
				if (_ShowZoomViewer != value)
				{
					_ShowZoomViewer = value;

					StartStopPreview();
					OnPropertyChanged("ShowZoomViewer");
				}
			}
		}

		private void StartStopPreview()
		{
			if (_ShowZoomViewer)
				StartPreview();
			else
				StopPreview();
		}

		/// <summary>
		/// The thread runs in STA because GrabFrame creates WPF bitmap objects, which need an STA
		/// thread. When a worker already exists, only a forced update is requested. In both cases
		/// the event is set, so a grab happens at once.
		/// </summary>
		protected void StartPreview()
		{
			// A new thread is created and started here; the event is set as well, so the worker
			// finds a pending release.
			if (previewThread == null)
			{
					previewThread = new Thread(new ThreadStart(PreviewBackgroundThread));
					previewThread.SetApartmentState(ApartmentState.STA);
					previewThread.IsBackground = true;
					previewThread.Priority = ThreadPriority.BelowNormal;
					previewThread.IsBackground = true;
				// The exit flag is cleared before Start so that a flag left from an earlier
				// StopPreview does not end the new worker at once.
				bExitPreviewThread = false;
				bForceUpdate = true;
				previewThread.Start();
			}
			else
				bForceUpdate = true;
			evReleasePreviewThread.Set();
		}

		/// <summary>
		/// The event is set after the exit flag so the waiting worker wakes, sees the flag and
		/// leaves its loop.
		/// </summary>
		protected void StopPreview()
		{
			bExitPreviewThread = true;
			evReleasePreviewThread.Set();
			previewThread = null;
		}

		/// <summary>
		/// Forces the next grab even when the position is unchanged. If no worker is running, the
		/// event stays signaled and the next worker's first wait returns at once.
		/// </summary>
		protected void RefreshPreview()
		{
			bForceUpdate = true;
			evReleasePreviewThread.Set();
		}

		/// <summary>
		/// Crops bs to s_rc after shrinking the rectangle to fit inside the image, keeping at least
		/// one pixel in each direction. Example: a 1920-pixel-wide image with X 1800 and Width 200
		/// gives Width 120. The result is frozen when possible, so it can be used from another
		/// thread.
		/// </summary>
		private CroppedBitmap CropOutOfGrabbedImage(BitmapSource bs, Int32Rect s_rc)
        {
            CroppedBitmap _cb = new CroppedBitmap();
            _cb.BeginInit();
            _cb.Source = bs;

            // validate the crop area size
            if (s_rc.X + s_rc.Width > bs.PixelWidth) s_rc.Width = Math.Max(1, bs.PixelWidth - s_rc.X);
            if (s_rc.Y + s_rc.Height > bs.PixelHeight) s_rc.Height = Math.Max(1, bs.PixelHeight - s_rc.Y);

            _cb.SourceRect = s_rc;
            _cb.EndInit();
            if (_cb.CanFreeze == true)
                _cb.Freeze();

            return _cb;
        }

        /// <summary>
        /// Grabs the frame at position from tSource at the source's full pixel size, with square
        /// pixels and no aspect correction. rc, when given, is a fractional crop rectangle. Returns
        /// null when the image source, the player model, the loaded asset, Source or any of PixelX,
        /// PixelY and PixelAspect is missing.
        /// </summary>
        public BitmapSource GrabFrame(MTime position, IImageSource tSource, Rect? rc)
		{
			BitmapSource source = null;

			if (tSource != null && M_BaseCE != null && M_BaseCE.IsAssetLoaded)
			{
				if (Source != null)
				{
					VideoSourceInfo sourceInfo = M_BaseCE.GetVideoSourceInfo(position);

					GrabImage frame = new GrabImage();
					ImageParameters imageParams = new ImageParameters();
					imageParams.Position = position;
					if (sourceInfo.VideoFormat.PixelX != null
						&& sourceInfo.VideoFormat.PixelY != null
						&& sourceInfo.VideoFormat.PixelAspect != null)
					{
						uint width = sourceInfo.VideoFormat.PixelX.Value;
						uint height = Convert.ToUInt32(sourceInfo.VideoFormat.PixelY.Value);

						imageParams.Width = Convert.ToUInt32(width);
						imageParams.Height = Convert.ToUInt32(height);
						imageParams.GrabOptions = GrabOptions.None;
						imageParams.DontKeepAspect = true;
						imageParams.SquarePixels = true;
						imageParams.Force2D = false;
						// The request is made with high priority; the image is read from
						// frame._bitmapSource once the call returns.
						tSource.GetImage(frame, imageParams, ThumbnailRequestOptions.HighPriority, null);
						source = frame._bitmapSource;

                        if ((source != null) && (rc != null))
                        {
                            // For stereoscopic sources the grabbed image holds the right eye
                            // starting at x = Width, one eye width to the right of the left eye.
                            // Both eyes are cropped with the same fractional rectangle and joined
                            // side by side. Example: Width 1920 and rc.Left 0.25 put the left crop
                            // at x 480 and the right crop at x 2400.
                            if (sourceInfo.VideoFormat.StereoscopicType != StereoscopicType.None)
                            {
                                // Stereo: crop the kept area out of both eye images and place them side by side
                                Int32Rect leftRect = new Int32Rect(
                                    Convert.ToInt32(Math.Ceiling(imageParams.Width * rc.Value.Left)),
                                    Convert.ToInt32(Math.Ceiling(imageParams.Height * rc.Value.Top)),
                                    Convert.ToInt32(Math.Ceiling(imageParams.Width * rc.Value.Width)),
                                    Convert.ToInt32(Math.Ceiling(imageParams.Height * rc.Value.Height)));
                                BitmapSource leftImage = CropOutOfGrabbedImage(source, leftRect);

                                // The right-eye rectangle is the left one shifted by one eye
                                // width.
                                Int32Rect rightRect = leftRect;
                                rightRect.X = rightRect.X + (int)imageParams.Width;
                                BitmapSource rightImage = CropOutOfGrabbedImage(source, rightRect);

                                // The output is exactly two crops wide and one crop high, in
                                // Bgra32.
                                WriteableBitmap combined = new WriteableBitmap(leftRect.Width + rightRect.Width, leftRect.Height,
                                    source.DpiX, source.DpiY, PixelFormats.Bgra32, null);
                                // The stride assumes 4 bytes per pixel, matching Bgra32; the same
                                // buffer first carries the left crop and is then reused for the
                                // right one.
                                int stride = leftImage.PixelWidth * 4;
                                byte[] pixels = new byte[leftImage.PixelHeight * stride];

                                leftImage.CopyPixels(pixels, stride, 0);
                                combined.WritePixels(new Int32Rect(0, 0, leftImage.PixelWidth, leftImage.PixelHeight), pixels, stride, 0);

                                rightImage.CopyPixels(pixels, stride, 0);
                                combined.WritePixels(new Int32Rect(leftImage.PixelWidth, 0, rightImage.PixelWidth, rightImage.PixelHeight), pixels, stride, 0);

                                source = combined;
                            }
                            else
                            {
                                // Bring kept area tl=(left,top), width=width, height=height into pixel domain
                                Int32Rect s_rc;
                                // Fractions become pixels by rounding up. Example: in a 1920×1080
                                // frame, Left 0.1 gives x 192 and Top 0.333 gives y ceil(359.64) =
                                // 360.
                                s_rc = new Int32Rect(
                                    Convert.ToInt32(Math.Ceiling(source.PixelWidth * rc.Value.Left)),
                                    Convert.ToInt32(Math.Ceiling(source.PixelHeight * rc.Value.Top)),
                                    Convert.ToInt32(Math.Ceiling(source.PixelWidth * rc.Value.Width)),
                                    Convert.ToInt32(Math.Ceiling(source.PixelHeight * rc.Value.Height)));

                                source = CropOutOfGrabbedImage(source, s_rc);
                            }
                        }
                    }
				}
			}

			return source;
		}

		/// <summary>
		/// Worker loop: it blocks on the event, leaves when the exit flag is set, and otherwise
		/// grabs an uncropped frame at the current Position when forced or when the position moved
		/// since the last grab.
		/// </summary>
		private void PreviewBackgroundThread()
		{
			while (1 == 1)
			{
				evReleasePreviewThread.WaitOne();
				if (bExitPreviewThread)
					break;

				MTime pos = Position;

				if (_uiDispatcher != null)
				{
					// Update if forced or the position has changed
					if (bForceUpdate || __PreviewPosition != pos)
					{
						// While no asset is loaded nothing is grabbed, and bForceUpdate stays set,
						// so a forced refresh is still pending for the next wake-up.
						if (M_BaseCE != null && M_BaseCE.IsAssetLoaded)
						{
							__PreviewPosition = pos;
							__PreviewFrame = GrabFrame(__PreviewPosition, ThumbnailSource, null);

							if (__PreviewFrame != null)
							{
								// Invoke is synchronous, so the worker waits until the UI thread
								// has taken __PreviewFrame before it can overwrite it with the
								// next grab.
								_uiDispatcher.Invoke(new Action(UpdatePreviewFrame), DispatcherPriority.ContextIdle);
							}
							bForceUpdate = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Wakes the worker only when one exists and does not force a grab, so a frame is grabbed
		/// only if the position changed.
		/// </summary>
		public void ManualRefreshPreview()
		{
			if (previewThread != null) evReleasePreviewThread.Set();
		}

		public void UpdatePreviewFrame()
		{
			SetPreviewFrame(__PreviewFrame);
		}

		public override BitmapSource PreviewFrame
		{
			get
			{
				return _PreviewFrame;
			}
		}

		/// <summary>
		/// The frame is replaced and the change is always announced, even when the same object is
		/// set again.
		/// </summary>
		private void SetPreviewFrame(BitmapSource value)
		{
			_PreviewFrame = value;
			OnPropertyChanged("PreviewFrame");
		}

		// key frames
		private Color _KeyframeColor = Colors.White;
		/// <summary>
		/// Always true, so keyframes of all parameters are merged into one unified row, and the
		/// collapsed branches of AddKeyframe, DeleteKeyframes and OnKeyframesChangeRequest are the
		/// ones taken.
		/// </summary>
		public bool CollapsedKeyFrameDisplay
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Optional per-parameter colors; they are used only when the display is not collapsed, and
		/// the index is taken modulo the pool size.
		/// </summary>
		private IList _KeyframeColorsPool = null;
		public IList KeyframeColorsPool
		{
			set
			{
				_KeyframeColorsPool = value;
			}
		}
		#endregion

		#region Manage Values from the Operator Editor
		public bool _disableZoom;
		public OperatorToolBase _activeTool;

		/// <summary>
		/// Replaces default controls for some effect parameters. In audio effects, every double
		/// value gets the "AudioDouble" control, and an "EqBand" control becomes one composite
		/// property made from parameters 0, 1 and 2 (frequency, Q and gain). In other effects, a
		/// "WhiteBalanceControl" with exactly three parameters becomes a composite white balance
		/// property. Unmatched cases leave Handled untouched.
		/// </summary>
		private void OnEffectEditorDefaultPropCreated(object sender, PropertyCreatedArgs e)
		{
			string TypeAttr = e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Type);
			string Hint = e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Description);

			if (EffectEditor.EffectCategory == SourceCategories.Audio)
			{
				if (e.ValueProperty is ValuePropertyDouble)
				{
					// EffectProperty has created a db-priv attached ValueProperty, but the CustumizedControlType is default
					e.ValueProperty.CustomizedControlType = "AudioDouble";
					e.Handled = true;
				}
				else if (TypeAttr == "EqBand")
				{
					// The index argument picks which of the control's parameters each numeric
					// property wraps: 0 for frequency, 1 for Q, 2 for gain.
					ValuePropertyBase freqValueProperty = OperatorPropertyBag.CreateNumericProperty(e.OperatorProperties, e.ControlDescription, "", 0, false, Hint);
					freqValueProperty.Unit = StringTranslator.GetString("MediaEditor_Hz");

					ValuePropertyBase qValueProperty = OperatorPropertyBag.CreateNumericProperty(e.OperatorProperties, e.ControlDescription, "", 1, false, Hint);

					ValuePropertyBase gainValueProperty = OperatorPropertyBag.CreateNumericProperty(e.OperatorProperties, e.ControlDescription, "", 2, false, Hint);
					gainValueProperty.Unit = StringTranslator.GetString("MediaEditor_dB");

					e.ValueProperty = new EqBandValueProperty(e.ControlID, e.ControlDescription.name, freqValueProperty, qValueProperty, gainValueProperty);
					e.ValueProperty.Hint = Hint;
					e.Handled = true;
				}
			}
			else
			{
				if (TypeAttr == "WhiteBalanceControl")
				{
					// Refer to the operator's documentation
					if (e.ControlDescription.ParameterIDs.Count == 3)
					{
						// Only the default-value outputs are used: the default of parameter 0 and
						// the defaults B and R of parameters 1 and 2. min, max and granularity are
						// overwritten on each call.
						double defaultValue, granularity, B, R, min, max;

						// Only the default output of each call is used: the default of parameter 0 and
						// the defaults B and R of parameters 1 and 2, as this code passes
						// them.
						e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[0], out min, out max, out defaultValue, out granularity);
						e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[1], out min, out max, out B, out granularity);
						e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[2], out min, out max, out R, out granularity);

						var whiteBalanceValue = new WhiteBalanceValue(defaultValue, B, R);
						e.ValueProperty = new WhiteBalanceValueProperty(e.ControlID, e.ControlDescription.name, Hint, whiteBalanceValue);
						e.ValueProperty.NameVisible = false;
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Turns the composite properties back into three parameter values, in the same order as
		/// ParameterIDs 0, 1 and 2 used when they were created. For white balance that order is CB,
		/// CR, Rotation. Other properties are left to the default handling.
		/// </summary>
		private void OnEffectEditorPropertyQueried(object sender, PropertyQueriedArgs e)
		{
			if (e.ValueProperty is EqBandValueProperty)
			{
				e.ValuesList = new List<ParameterValue>();
				e.ValuesList.Add(OperatorPropertyBag.NumericValuePropertyToParameterValue((e.ValueProperty as EqBandValueProperty).ValueFreq));
				e.ValuesList.Add(OperatorPropertyBag.NumericValuePropertyToParameterValue((e.ValueProperty as EqBandValueProperty).ValueQ));
				e.ValuesList.Add(OperatorPropertyBag.NumericValuePropertyToParameterValue((e.ValueProperty as EqBandValueProperty).ValueGain));
				e.Handled = true;
			}
			else if (e.ValueProperty is WhiteBalanceValueProperty)
			{
				var whiteBalanceValue = (e.ValueProperty as WhiteBalanceValueProperty);
				e.ValuesList = new List<ParameterValue>();
				e.ValuesList.Add(new TypedParameterValue<Double>(ParameterType.Double, whiteBalanceValue.Value.CB));
				e.ValuesList.Add(new TypedParameterValue<Double>(ParameterType.Double, whiteBalanceValue.Value.CR));
				e.ValuesList.Add(new TypedParameterValue<Double>(ParameterType.Double, whiteBalanceValue.Value.Rotation));
				e.Handled = true;
			}
		}

		/// <summary>
		/// For an EQ band, the three parts are written into the operator parameters at e.Position.
		/// For white balance the direction is reversed: the interpolated values of parameters 0 and
		/// 1 at e.Position are read into the property as its CB/CR pair, and parameter 2 as its
		/// rotation.
		/// </summary>
		private void OnEffectEditorPropertySetted(object sender, PropertySettedArgs e)
		{
			if (e.ValueProperty is EqBandValueProperty)
			{
				OperatorPropertyBag.SetNumericProperty(e.OperatorProperties, e.ControlDescription.ParameterIDs[0], e.Position, (e.ValueProperty as EqBandValueProperty).ValueFreq);
				OperatorPropertyBag.SetNumericProperty(e.OperatorProperties, e.ControlDescription.ParameterIDs[1], e.Position, (e.ValueProperty as EqBandValueProperty).ValueQ);
				OperatorPropertyBag.SetNumericProperty(e.OperatorProperties, e.ControlDescription.ParameterIDs[2], e.Position, (e.ValueProperty as EqBandValueProperty).ValueGain);
				e.Handled = true;
			}
			else if (e.ValueProperty is WhiteBalanceValueProperty)
			{
				var whiteBalanceValue = (e.ValueProperty as WhiteBalanceValueProperty);
				double minValue = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[0]).InterpolatedValue(e.Position) as TypedParameterValue<Double>).Value;
				double B = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[1]).InterpolatedValue(e.Position) as TypedParameterValue<Double>).Value;
				whiteBalanceValue.Value.CBCR = new WhiteBalanceValue_CBCR(minValue, B);
				whiteBalanceValue.Value.Rotation = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[2]).InterpolatedValue(e.Position) as TypedParameterValue<Double>).Value;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Reads the object id and operator id from an effect model, or else from a transition
		/// model. Returns false, with a null object id and an empty operator id, when the sender
		/// has neither an effect nor a transition bound.
		/// </summary>
		private bool GetIDs(object sender, out ID objectID, out OperatorId operatorID)
		{
			IEffectModel iEM = sender as IEffectModel;
			ITransitionModel iTM = sender as ITransitionModel;

			if (iEM != null && iEM.TheEffect != null)
			{
				objectID = iEM.TheEffect.ObjectId;
				operatorID = iEM.TheEffectProperty.ID;
			}
			else if (iTM != null && iTM.TheTransition != null)
			{
				objectID = iTM.TheTransition.ObjectId;
				operatorID = iTM.TheTransitionProperty.ID;
			}
			else
			{
				objectID = null; operatorID = new OperatorId();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Writes a property returned by the player back into the effect or transition model that
		/// asked for it. Returns false for a null property or for an unknown sender.
		/// </summary>
		private bool ApplyProperty(object sender, IOperatorProperty iOP)
		{
			if (iOP == null)
				return false;

			IEffectModel iEM = sender as IEffectModel;
			ITransitionModel iTM = sender as ITransitionModel;
			if (iEM != null)
				iEM.TheEffectProperty = iOP;
			else if (iTM != null)
				iTM.TheTransitionProperty = iOP;
			else
				return false;

			return true;
		}

		/// <summary>
		/// Opens the player's modal editor for the sender's effect or transition, owned by the
		/// active window or else the main window. If the player returns a property, it replaces the
		/// model's one.
		/// </summary>
		private void OnEffectEditorQueryCustomUI(object sender, EventArgs e)
		{
			if (M_BaseCE == null || M_BaseCE.Player == null)
				return;

			ID objectID = null; OperatorId operatorID;
			if (!GetIDs(sender, out objectID, out operatorID))
				return;

			// The first active window found becomes the owner; the main window is the fallback
			// when none is active.
			Window parentWindow = Application.Current.MainWindow;
			foreach (Window window in Application.Current.Windows)
				if (window.IsActive)
				{
					parentWindow = window;
					break;
				}

			WindowInteropHelper interopHelper = new WindowInteropHelper(parentWindow);

			IOperatorProperty iOP = M_BaseCE.Player.EditModal(objectID, operatorID, interopHelper.Handle);
			ApplyProperty(sender, iOP);
		}

		protected delegate void EmptyDelegate();

		/// <summary>
		/// Computes parameters from the clip content on a background call while a progress window
		/// shows how far it has got. The user can cancel it, and the result is applied on the
		/// progress window's dispatcher before the window closes.
		/// </summary>
		private void OnEffectAutomaticQueryCustomUI(object sender, EventArgs e)
		{
			ID objectID = null; OperatorId operatorID;
			if (!GetIDs(sender, out objectID, out operatorID))
				return;

			Window parentWindow = Application.Current.MainWindow;
			foreach (Window window in Application.Current.Windows)
				if (window.IsActive)
				{
					parentWindow = window;
					break;
				}

			WindowInteropHelper interopHelper = new WindowInteropHelper(parentWindow);

			ProgressWindow pw = new ProgressWindow(
			StringTranslator.GetString("ProgressWindow.Title"),
			StringTranslator.GetString("ProgressWindow.TaskDescription"));
			// The progress window's dispatcher is captured so the background call can later apply
			// the result and close the window on the thread that owns it.
			Dispatcher dispatcher = pw.Dispatcher;
			bool isClosed = false;
			bool shown = false;
			// Cancelling the window only sets a flag, which the progress callback hands back to
			// the player as _cancel.
			pw.Cancel += (s, args) => isClosed = true;

			PlayerProgressCallback ppc = (float f, out bool _cancel) =>
			{
				// The dialog is shown on the first progress report. ShowDialog is queued with
				// BeginInvoke so the modal loop never blocks the background call.
				if (!shown)
				{
					shown = true;
					Application.Current.Dispatcher.BeginInvoke((Action)(() => pw.ShowDialog()));
				}
				// Progress arrives as a fraction; for example 0.42 is shown as 42.
				pw.Progress = f * 100;
				_cancel = isClosed;
			};

			EmptyDelegate fx = () =>
			{
				IOperatorProperty iOP = M_BaseCE.Player.CreateParametersFromContent(objectID, operatorID, 33u, IntPtr.Zero, ppc);
				dispatcher.Invoke(new Action(() =>
				{
					ApplyProperty(sender, iOP);
					pw.Close();
				}));
			};
			// Delegate BeginInvoke runs fx on a thread pool thread, so this handler returns at
			// once.
			fx.BeginInvoke(null, null);
		}

		/// <summary>
		/// Marks the edited correction active and starts playback.
		/// </summary>
		private void OnEffectQueryStabilize(object sender, EventArgs e)
		{
			IsEditedCorrectionActive = true;
			M_BaseCE.Player.Play();
		}

		/// <summary>
		/// The event arguments carry a bool: true attaches the tool matching the operator tool's
		/// type and locks zoom to Fit, false detaches the tool and unlocks zoom. AllowZooming reads
		/// _disableZoom, so it is raised in both paths.
		/// </summary>
		private void OnEffectEditorQueryActivateTool(object sender, EventArgs e)
		{
			ToolPropertyTrigger tpt = sender as ToolPropertyTrigger;
			if (tpt == null)
				return;

			IOperatorEditorToolDescription OpTool = tpt.Tool;
			bool bActivate = (e as GenericEventArgs<bool>).value;

			if (bActivate)
			{
				// limit zoom before operator tool
				if (M_PanZoomModel != null && M_PanZoomModel.PnZCal != null)
				{
					M_PanZoomModel.PnZCal.ZoomMode = ZoomModes.Fit;
					_disableZoom = true;
				}

				// An unknown tool type leaves _activeTool null, so no tool is attached.
				_activeTool = null;
				
				// attach new tool
				switch (OpTool.Type)
				{
				case ToolType.Position:
					_activeTool = new OperatorToolPosition();
					break;
				case ToolType.Size:
					_activeTool = new OperatorToolSize();
					break;
				case ToolType.Rotate:
					_activeTool = new OperatorToolRotate();
					break;
				case ToolType.Border:
					_activeTool = new OperatorToolBorder();
					break;
				case ToolType.Crop:
					_activeTool = new OperatorToolCrop();
					break;
				case ToolType.Shadow:
					_activeTool = new OperatorToolShadow();
					break;
				case ToolType.Transparency:
					_activeTool = new OperatorToolTransparency();
					break;
				case ToolType.Brightness:
					_activeTool = new OperatorToolBrightness();
					break;
				case ToolType.Contrast:
					_activeTool = new OperatorToolContrast();
					break;
				}

				if (_activeTool != null)
					_activeTool.Tool = OpTool;

				OnPropertyChanged("ActiveTool");
				OnPropertyChanged("AllowZooming");
			} else {
				// detach any old tool
				_activeTool = null;
				// un-limit zoom after operator tool
				if (M_PanZoomModel != null && M_PanZoomModel.PnZCal != null)
				{
					// Zoom is returned to Fit when the lock is lifted, so the view starts from the
					// same framing on either side of the tool.
					_disableZoom = false;
					M_PanZoomModel.PnZCal.ZoomMode = ZoomModes.Fit;
				}
				OnPropertyChanged("ActiveTool");
				OnPropertyChanged("AllowZooming");
			}

		}

		/// <summary>
		/// A single modeless custom editor window is reused for every effect; EditEffect and
		/// EditTransition close it when the edited item changes.
		/// </summary>
		private OperatatorCustumUI _OperatatorCustumUI = new OperatatorCustumUI();

		/// <summary>
		/// Works as a toggle: a request while the window is open closes it. Otherwise it opens for
		/// the sender's effect, provided the effect has a valid object id and a player exists, and
		/// the handlers are attached only when Open succeeds.
		/// </summary>
		private void OnEffectEditorQueryCustomUIModeless(object sender, EventArgs e)
		{
			//do nothing if client already open the custum ui, just close it to save resources
			if (_OperatatorCustumUI.IsOpen)
			{
				_OperatatorCustumUI.Close();
				return;
			}

			IEffectModel iEM = sender as IEffectModel;

			if (iEM == null || iEM.TheEffect == null || iEM.TheEffect.ObjectId.IsInvalid())
				return;

			if (M_BaseCE == null || M_BaseCE.Player == null)
				return;

			if (_OperatatorCustumUI.Open(M_BaseCE.Player, iEM.TheEffect, iEM.TheEffect.Name))
			{
				_OperatatorCustumUI.EffectEditorClosing += OnOperatatorCustumUIClosing;
				_OperatatorCustumUI.EffectEditorChanged += OnOperatatorCustumUIParameterChanged;
			}
		}

		/// <summary>
		/// Both handlers are detached when the window closes, so reopening it does not subscribe
		/// them twice.
		/// </summary>
		private void OnOperatatorCustumUIClosing(object sender, System.EventArgs e)
		{
			_OperatatorCustumUI.EffectEditorClosing -= OnOperatatorCustumUIClosing;
			_OperatatorCustumUI.EffectEditorChanged -= OnOperatatorCustumUIParameterChanged;
		}

		/// <summary>
		/// Turns a value change in the modeless editor into one committed keyframe insert at the
		/// editor's current position. Only value changes on double parameters are handled.
		/// </summary>
		private void OnOperatatorCustumUIParameterChanged(object sender, EffectEditorChangedEventArgs e)
		{
			if (e.Type != eEffectEditorChangedType.Value)
				return;

			//make a single interpolate into the keyframe after client changed one top property
			if (EffectEditor == null || EffectEditor.TheEffectProperty == null)
				return;

			IParameter changedParam = EffectEditor.TheEffectProperty.GetParameter(e.ParamID);
			if (changedParam == null || changedParam.ValueType != ParameterType.Double)
				return;

			//build a interpolation action to create or changed the keyframe
			OperatorInterpolationAction[] actions = new OperatorInterpolationAction[1];

			// A single InsertKeyFrame action with linear value and time interpolation; the
			// ParameterPoint places it at EffectEditor.CurrentPos.
			actions[0].type = OperatorInterpolationActionType.InsertKeyFrame;
			actions[0].ParameterID = e.ParamID;

			ParameterValue pv = new TypedParameterValue<Double>(ParameterType.Double, e.Value);
			actions[0].key = new Keyframe(new ParameterPoint(pv, EffectEditor.CurrentPos),
				null, InterpolationTypes.linear, TimeInterpolation.linear);

			ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (pCommandRegistry == null)
				return;

			IEffectInterpolationCommand iEIC = pCommandRegistry.CreateCommand<IEffectInterpolationCommand>();
			if (iEIC == null)
				return;

			iEIC.SetActions(actions);
			iEIC.EffectId = EffectEditor.TheEffect.ObjectId;
			iEIC.EffectDuration = EffectEditor.TheEffectProperty.Duration;
			// One frame length is the tolerance, so a key within a frame of an existing one snaps
			// to it.
			iEIC.KeySnapTolerance = EffectEditor.FrameLength;
			iEIC.Simulate = false;
			CommandSequence.Execute(iEIC);
		}

		/// <summary>
		/// Pushes the edited effect's current property and position into the open modeless editor;
		/// nothing happens when it is closed or nothing is being edited.
		/// </summary>
		private void RefreshOperatatorCustumUI()
		{
			if (!_OperatatorCustumUI.IsOpen)
				return;

			if (EffectEditor == null || EffectEditor.TheEffectProperty == null)
				return;

			_OperatatorCustumUI.Refresh(EffectEditor.TheEffectProperty, EffectEditor.CurrentPos);
		}
		#endregion

		#region manage keyframes
		/// <summary>
		/// Collects keyframe lists according to the editor's keyframe mode: PerParameter walks the
		/// value-property bag, PerEffect walks the raw operator parameters, and any other mode adds
		/// nothing. iKParamsCount counts keyframe-enabled parameters across calls, for color
		/// selection.
		/// </summary>
		private void RefreshEffectPropertyBagImpl(IEffectModel editor, KeyframedParametersList _kpList, ref Int32 iKParamsCount)
		{
			if (editor == null)
				return;
			switch (editor.AllowKeyframes)
			{
				case EffectModelKeyframeMode.PerParameter:
					RefreshEffectPropertyBagImpl(editor.TheBag, _kpList, ref iKParamsCount);
					break;
				case EffectModelKeyframeMode.PerEffect:
					RefreshEffectPropertyBagImpl(editor.TheEffectProperty, _kpList, ref iKParamsCount);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Same dispatch as the effect version, applied to the transition editor's bag or
		/// transition property.
		/// </summary>
		private void RefreshTransitionPropertyBagImpl(ITransitionModel editor, KeyframedParametersList _kpList, ref Int32 iKParamsCount)
		{
			if (editor == null)
				return;
			switch (editor.AllowKeyframes)
			{
				case EffectModelKeyframeMode.PerParameter:
					RefreshEffectPropertyBagImpl(editor.TheBag, _kpList, ref iKParamsCount);
					break;
				case EffectModelKeyframeMode.PerEffect:
					RefreshEffectPropertyBagImpl(editor.TheTransitionProperty, _kpList, ref iKParamsCount);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Adds one keyframe list per keyframe-enabled parameter that has at least one key, colored
		/// with the single keyframe color. Enabled parameters without keys still advance
		/// iKParamsCount, so color indexes stay tied to parameter order.
		/// </summary>
		private void RefreshEffectPropertyBagImpl(IOperatorProperty iEP, KeyframedParametersList _kpList, ref Int32 iKParamsCount)
		{
			if (iEP != null && iEP.Parameters != null)
				foreach (IParameter param in iEP.Parameters)
				{

					if (param.KeyframesEnabled)
					{
						if (_KeyframeColorsPool != null && _KeyframeColorsPool.Count > 0 && !this.CollapsedKeyFrameDisplay)
						{
							Color myColor = (Color)_KeyframeColorsPool[iKParamsCount % _KeyframeColorsPool.Count];
						}

						IList<Keyframe> iLK = param.Keyframes;
						if (iLK != null && iLK.Count != 0)
						{
							KeyframeList kfl = new KeyframeList();
							kfl.Properties.ParameterColor = _KeyframeColor;
							kfl.ParameterID = param.ID;
							foreach (Keyframe kf in iLK)
							{
								kfl.Add(new KeyframeListItem(kf, param.name));
							}
							_kpList.Add(kfl);
						}
						iKParamsCount += 1;
					}
				}
		}

		/// <summary>
		/// Walks a value-property bag recursively. Each extended parameter with a keyframe switch
		/// gets a color: from the pool at index count modulo pool size when not collapsed,
		/// otherwise the single keyframe color. A list is added only when its keyframes are
		/// switched on. Example: with a pool of 4, the sixth such parameter (count 5) gets pool
		/// color 1.
		/// </summary>
		private void RefreshEffectPropertyBagImpl(ValuePropertyBase _bag, KeyframedParametersList _kpList, ref Int32 iKParamsCount)
		{
			if (_bag != null && _bag is ValuePropertyBag)
			{
				ValuePropertyBag bag = _bag as ValuePropertyBag;
				foreach (ValuePropertyBase vl in bag.ValuePropertyList)
				{
					if (vl is ExtendedParameterValueProperty)
					{
						ExtendedParameterValueProperty param = vl as ExtendedParameterValueProperty;

						// keys
						if (param.EnableKeyframesProperty != null)
						{
							if (_KeyframeColorsPool != null && _KeyframeColorsPool.Count > 0 && !this.CollapsedKeyFrameDisplay)
								param.EnableKeyframesProperty.ParamColor = (Color)_KeyframeColorsPool[iKParamsCount % _KeyframeColorsPool.Count];
							else
								param.EnableKeyframesProperty.ParamColor = _KeyframeColor;

							if (param.EnableKeyframesProperty.Value)
							{
								KeyframeList kfl = new KeyframeList();
								kfl.Properties.ParameterColor = param.EnableKeyframesProperty.ParamColor;
								// The parameter id is looked up through EffectEditor.
								kfl.ParameterID = EffectEditor.GetParameterIDForValueProperty(param);

								foreach (Keyframe kf in param.Keyframes)
								{
									kfl.Add(new KeyframeListItem(kf, vl.Name));
								}
								_kpList.Add(kfl);
							}
							iKParamsCount++;
						}
					}
					else if (vl is ValuePropertyBag)
						RefreshEffectPropertyBagImpl(vl, _kpList, ref iKParamsCount);
				}
			}
		}

		/// <summary>
		/// Rebuilds the keyframe view. The effect editor takes precedence over the transition
		/// editor, and when neither has a bag the view is cleared. Afterwards the correction
		/// command states are recomputed, then the base refresh runs.
		/// </summary>
		public override void RefreshEffectEditor()
		{
			// first set the command sequence as otherwise the commands don't work
			Keyframes.CommandSequence = CommandSequence;

			if (EffectEditor != null && EffectEditor.TheBag != null)
			{
				KeyframedParametersList _kpList = new KeyframedParametersList();
				Keyframes.EffectID = EffectEditor.TheEffect.ObjectId;
				Keyframes.EffectDuration = EffectEditor.Duration;
				Int32 iKParamsCount = 0;

				RefreshEffectPropertyBagImpl(EffectEditor, _kpList, ref iKParamsCount);
				// With the collapsed display the per-parameter lists are merged into one unified
				// list before loading.
				if (CollapsedKeyFrameDisplay)
					Keyframes.LoadNewList(_kpList.CalculeteUnifiedList());
				else
					Keyframes.LoadNewList(_kpList);

				RefreshOperatatorCustumUI();
			} 
			else if (TransitionEditor != null && TransitionEditor.TheBag != null)
			{

				KeyframedParametersList _kpList = new KeyframedParametersList();
				Keyframes.EffectID = TransitionEditor.TheTransition.ObjectId;
				Keyframes.EffectDuration = TransitionEditor.Duration;
				Int32 iKParamsCount = 0;

				RefreshTransitionPropertyBagImpl(TransitionEditor, _kpList, ref iKParamsCount);
				if (CollapsedKeyFrameDisplay)
					Keyframes.LoadNewList(_kpList.CalculeteUnifiedList());
				else
					Keyframes.LoadNewList(_kpList);

				RefreshOperatatorCustumUI();
			} 
			else
			{
				Keyframes.Clear();
				Keyframes.Properties.SelectedKeyframeList = null;
			}

			// Correction and override buttons are re-evaluated on every refresh, because the
			// edited effect may just have been added or removed.
			UpdateVideoCorrectionsCommands();
			UpdateAudioCorrectionsCommands();

			base.RefreshEffectEditor();
		}

		private KeyframedParametersList _Keyframes;
		public KeyframedParametersList Keyframes { get { return _Keyframes; } }
		#endregion

		#region commands on keyframes
			// Keyframe Commands
			private ModelCommand _AddKeyframeCommand;
			private ModelCommand _DelKeyframeCommand;
			private ModelCommand _CopyKeyframeCommand;
			private ModelCommand _PasteKeyframeCommand;
			private ModelCommand _NextKeyframeCommand;
			private ModelCommand _PrevKeyframeCommand;
			private ModelCommand _ToggleKeyframeCommand;
		
			public ICommand AddKeyframeCommand { get { return _AddKeyframeCommand; } }

			private void AddKeyframeCommandExecute(object Parameter)
			{
				AddKeyframe();
			}

			public ICommand DelKeyframeCommand { get { return _DelKeyframeCommand; } }

			private void DelKeyframeCommandExecute(object Parameter)
			{
				DeleteKeyframes();
			}

			public ICommand CopyKeyframeCommand { get { return _CopyKeyframeCommand; } }

			/// <summary>
			/// Copies the edited effect's property XML to the clipboard. A CopyTime attribute
			/// records the copy position relative to the effect start, and the operator id is
			/// appended so a paste can check it. Example: TlMarkIn 10 s and an aligned clip
			/// position of 12.32 s give CopyTime 2.32.
			/// </summary>
			private void CopyKeyframeCommandExecute(object Parameter)
			{
				IOperatorProperty iEP = EffectEditor.TheEffectProperty;
				XmlDocument _xmlProp = iEP.XML;
				MTime copyTime = (PositionInClip.Align((double)VideoFormat.FrameLength) - TlMarkIn);
				_xmlProp.DocumentElement.SetAttribute("CopyTime", copyTime.ToString());
				XmlDocument _xmlEffectID = iEP.ID.XML;
				// The id XML comes from another document, so it must be imported into _xmlProp
				// before it can be appended.
				XmlNode xid = _xmlProp.ImportNode(_xmlEffectID.DocumentElement, true);
				_xmlProp.DocumentElement.AppendChild(xid);
				ClipboardWrapper.SetText(_xmlProp.DocumentElement.OuterXml);
			}

			bool CanCopyKeyframeCommandExecute(object Parameter)
			{
				return EffectEditor.TheEffectProperty != null;
			}

			public ICommand PasteKeyframeCommand { get { return _PasteKeyframeCommand; } }

			/// <summary>
			/// Pastes the copied parameter values at the current position. For each parameter, its
			/// value interpolated at the copy time becomes a SetValue action at the paste time, and
			/// all actions run as one committed command. Example: copied at 2.0 s and pasted at 5.0
			/// s, the 2.0 s values are written at 5.0 s.
			/// </summary>
			private void PasteKeyframeCommandExecute(object Parameter)
			{
				IOperatorProperty copyProp;
				MTime copytime;
				if (!GetPropFromClipboard(out copyProp, out copytime))
					return;

				// The copied property takes the current effect's duration, so interpolation at
				// copytime uses the same time base.
				copyProp.Duration = EffectEditor.TheEffectProperty.Duration;
				
				IList<IParameter> pList = copyProp.Parameters;
				if (pList == null || pList.Count == 0)
					return;

				MTime pasteTime = (PositionInClip.Align((double)VideoFormat.FrameLength) - TlMarkIn);

				OperatorInterpolationAction[] actions = new OperatorInterpolationAction[pList.Count];
				for (Int32 Idx = 0; Idx < pList.Count; ++Idx)
				{
					actions[Idx].type = OperatorInterpolationActionType.SetValue;
					actions[Idx].ParameterID = pList[Idx].ID;

					ParameterValue pv = pList[Idx].InterpolatedValue(copytime);
					actions[Idx].key = new Keyframe(new ParameterPoint(pv, pasteTime),
						null, InterpolationTypes.linear, TimeInterpolation.linear);
				}

				ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
				if (pCommandRegistry == null)
					return;

				IEffectInterpolationCommand iCmd = pCommandRegistry.CreateCommand<IEffectInterpolationCommand>();
				if (iCmd == null)
					return;

				iCmd.SetActions(actions);
				iCmd.EffectId = EffectEditor.TheEffect.ObjectId;
				iCmd.EffectDuration = EffectEditor.TheEffectProperty.Duration;
				iCmd.KeySnapTolerance = EffectEditor.FrameLength;
				iCmd.Simulate = false;
				CommandSequence.Execute(iCmd);
			}

			bool CanPasteKeyframeCommandExecute(object Parameter)
			{
				IOperatorProperty copyProp;
				MTime copytime;
				return GetPropFromClipboard(out copyProp, out copytime);
			}

			/// <summary>
			/// Validates the clipboard as a copied effect property. It returns false when nothing
			/// is being edited, no operator manager exists, the clipboard is empty or not XML,
			/// CopyTime or the operator id node is missing, the id differs from the edited
			/// operator, or no property can be built. CanPasteKeyframeCommandExecute runs this
			/// whole check each time it is queried.
			/// </summary>
			private bool GetPropFromClipboard(out IOperatorProperty prop, out MTime copytime)
			{
				prop = null;
				copytime = MTime.Unassigned;

				if (EffectEditor.TheEffectProperty == null)
					return false;

				IOperatorManager pOpMgr = PublicInterface.Get<IOperatorManager>();
				if (pOpMgr == null)
					return false;

				string textClipBoard = ClipboardWrapper.GetText();
				if (String.IsNullOrEmpty(textClipBoard))
					return false;

				XmlDocument _xmlProp = new XmlDocument();
				// A null resolver stops the XML load from resolving any external resources named
				// in the clipboard text.
				_xmlProp.XmlResolver = null;
				try
				{
					_xmlProp.LoadXml(textClipBoard);
				}
				catch (XmlException) { }

				if (_xmlProp.DocumentElement == null)
					return false;

				if (!_xmlProp.DocumentElement.HasAttribute("CopyTime"))
					return false;

				XmlNodeList list = _xmlProp.DocumentElement.GetElementsByTagName(Braveren.TaltaNia.OperatorIdXMLTags.ID_NodeName);
				if (list == null || list.Count == 0)
					return false;

				Braveren.TaltaNia.OperatorId _effectId = new OperatorId(list[0] as XmlElement);
				// Pasting is allowed only into an effect of the same operator as the copy.
				if (_effectId != EffectEditor.TheEffectProperty.ID)
					return false;

				copytime = new MTime(Double.Parse(_xmlProp.DocumentElement.GetAttribute("CopyTime")));

				prop = pOpMgr.GetOperatorProperties(_xmlProp, false);
				if (prop == null)
					return false;

				return true;
			}

			public ICommand NextKeyframeCommand { get { return _NextKeyframeCommand; } }

			private void NextKeyframeCommandExecute(object Parameter)
			{
				NextKeyframe();
			}
			public ICommand PrevKeyframeCommand { get { return _PrevKeyframeCommand; } }

			private void PrevKeyframeCommandExecute(object Parameter)
			{
				PrevKeyframe();
			}

			public ICommand ToggleKeyframeCommand { get { return _ToggleKeyframeCommand; } }

			/// <summary>
			/// Deletes when a keyframe is selected in the selected list, otherwise adds one at the
			/// current position.
			/// </summary>
			private void ToggleKeyframeCommandExecute(object Parameter)
			{
				if (Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe != null)
				{
					DelKeyframeCommandExecute(Parameter);
				}
				else
				{
					AddKeyframeCommandExecute(Parameter);
				}
			}

			/// <summary>
			/// Adds a keyframe at the frame-aligned position relative to the effect start. The
			/// collapsed view shows one merged row while keys live on each parameter, so a
			/// per-parameter list is rebuilt with the view's settings and the key is added to every
			/// parameter at once.
			/// </summary>
			public void AddKeyframe()
			{
				MTime pos = PositionInClip.Align((double)VideoFormat.FrameLength) - TlMarkIn;
				if (CollapsedKeyFrameDisplay)
				{
					KeyframedParametersList _kpList = new KeyframedParametersList();
					_kpList.EffectID = EffectEditor.TheEffect.ObjectId;
					_kpList.EffectDuration = EffectEditor.Duration;
					_kpList.CommandSequence = CommandSequence;
					_kpList.SeekCommand = this.Keyframes.SeekCommand;
					_kpList.SeekOffset = this.Keyframes.SeekOffset;
					_kpList.FrameLength = this.Keyframes.FrameLength;


					Int32 iKParamsCount = 0;
					RefreshEffectPropertyBagImpl(EffectEditor, _kpList, ref iKParamsCount);

					_kpList.AddKeyframeAtPosForAll(pos, EffectEditor.TheEffectProperty); 
				}
				else
					Keyframes.AddKeyframeAtPos(pos, EffectEditor.TheEffectProperty);
			}

			/// <summary>
			/// In collapsed mode the time of the selected merged key is read, and the keys at that
			/// time are deleted from every parameter through a freshly built per-parameter list.
			/// </summary>
			public void DeleteKeyframes()
			{
				if (CollapsedKeyFrameDisplay)
				{
					MTime pos = Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe.Time;

					KeyframedParametersList _kpList = new KeyframedParametersList();
					_kpList.EffectID = EffectEditor.TheEffect.ObjectId;
					_kpList.EffectDuration = EffectEditor.Duration;
					_kpList.CommandSequence = CommandSequence;
					_kpList.SeekCommand = this.Keyframes.SeekCommand;
					_kpList.SeekOffset = this.Keyframes.SeekOffset;
					_kpList.FrameLength = this.Keyframes.FrameLength;

					Int32 iKParamsCount = 0;
					RefreshEffectPropertyBagImpl(EffectEditor, _kpList, ref iKParamsCount);

					_kpList.DeleteKeyframeAtPosForAll(pos);
				}
				else
					Keyframes.DeleteSelectedKeyframes();
			}

			/// <summary>
			/// Per-parameter list kept for the length of one keyframe drag: built on the first move
			/// request and dropped after the committing one, so all intermediate moves act on the
			/// same list.
			/// </summary>
			private KeyframedParametersList tmp_dragkvpList;

			/// <summary>
			/// this method is called when keyframed list in keyframed viewer changed, we apply such change in case the viewer dispaly a unified keyframes list
			/// but the actually keyframes are stored in each of the params, so we need to backward those changes
			/// </summary>
				private void OnKeyframesChangeRequest(object sender, KeyframedParametersListChangeRequestArgs a)
				{
					// Only moves are redirected, and only in collapsed mode; anything else is left
					// unhandled for the keyframe list itself.
					if (!CollapsedKeyFrameDisplay || a.Type != KeyframedParametersListChangeRequestType.Move)
					{
						a.Handled = false; 
						return; 
					}

						if (tmp_dragkvpList == null)
						{
							tmp_dragkvpList = new KeyframedParametersList();
							tmp_dragkvpList.EffectID = EffectEditor.TheEffect.ObjectId;
							tmp_dragkvpList.EffectDuration = EffectEditor.Duration;
							tmp_dragkvpList.CommandSequence = CommandSequence;
							tmp_dragkvpList.SeekCommand = this.Keyframes.SeekCommand;
							tmp_dragkvpList.SeekOffset = this.Keyframes.SeekOffset;
							tmp_dragkvpList.FrameLength = this.Keyframes.FrameLength;

							Int32 iKParamsCount = 0;
							RefreshEffectPropertyBagImpl(EffectEditor, tmp_dragkvpList, ref iKParamsCount);
						}

						List< MTime > pos = new List<MTime>();
						foreach (KeyframeListItem item in a.Items)
						{
							pos.Add(item.Time);
						}
						// Every parameter key at the dragged times moves by the offset; a move
						// without Commit stays provisional until the final one.
						tmp_dragkvpList.MoveKeyframeAtPosForAll(pos, a.MoveOffset, a.Commit);
						if (a.Commit) tmp_dragkvpList = null;
						a.Handled = true;

				}
		#endregion

		#region Video Corrections and Audio Corrections Commands
		/// <summary>
		/// Chosen only by the view mode.
		/// </summary>
		public override SourceCategories EffectCategories
		{
			get
			{
				if (bVideoMode)
					return SourceCategories.Video;
				else
					return SourceCategories.Audio;
			}
		}

		/// <summary>
		/// Creates the video-side and shared commands. It must run before the constructor hands the
		/// keyframe commands to Keyframes, which would otherwise receive nulls.
		/// </summary>
		private void InitVideoCommands()
		{
			_EnhanceCommand = new StateModelCommand(EnhanceCommandExecute);
			_SnapshotCommand = new StateModelCommand(SnapshotCommandExecute);
			_ApplyCommand = new ModelCommand(ApplyCommandExecute);

			_AddKeyframeCommand = new ModelCommand(AddKeyframeCommandExecute);
			_DelKeyframeCommand = new ModelCommand(DelKeyframeCommandExecute);
			_CopyKeyframeCommand = new ModelCommand(CopyKeyframeCommandExecute, CanCopyKeyframeCommandExecute);
			_PasteKeyframeCommand = new ModelCommand(PasteKeyframeCommandExecute, CanPasteKeyframeCommandExecute);
			_NextKeyframeCommand = new ModelCommand(NextKeyframeCommandExecute);
			_PrevKeyframeCommand = new ModelCommand(PrevKeyframeCommandExecute);
			_ToggleKeyframeCommand = new ModelCommand(ToggleKeyframeCommandExecute);

			_CancelCommand = new ModelCommand(CancelCommandExecute);
			_ResetCommand = new ModelCommand(ResetCommandExecute);
			_StabilizeCommand = new StateModelCommand(StabilizeCommandExecute);
			_AdjustmentsCommand = new StateModelCommand(AdjustmentsCommandExecute);
			_AnalyzeCommand = new StateModelCommand(AnalyzeCommandExecute);
		}

		/// <summary>
		/// Recomputes the pressed states of the video correction and override commands from the
		/// current corrections, then makes the effect-composition command re-query CanExecute.
		/// </summary>
		private void UpdateVideoCorrectionsCommands()
		{
			UpdateCorrectionCommandState(_EnhanceCommand, m_EnhanceID, SourceCategories.Video);
			UpdateCorrectionCommandState(_StabilizeCommand, m_StabilizeID, SourceCategories.Video);
			UpdatePropertyOverridesCommandState(_AdjustmentsCommand, m_AdjustmentsID, SourceCategories.Video);
			_SaveEffectCompositionCommand.OnCanExecuteChanged();
		}

		/// <summary>
		/// The waveform and frequency commands start in opposite states, taken from
		/// _ShowAudioFrequency. The closing update calls _SaveEffectCompositionCommand, which the
		/// constructor creates before calling this method.
		/// </summary>
		private void InitAudioCommands()
		{
			_AudioEqualizerCommand = new StateModelCommand(AudioEqualizerCommandExecute);
			_AudioAdjustmentsCommand = new StateModelCommand(AudioAdjustmentsCommandExecute);
			_AudioCompressorCommand = new StateModelCommand(AudioCompressorCommandExecute);
			_AudioExpanderCommand = new StateModelCommand(AudioExpanderCommandExecute);
			_AudioDeEsserCommand = new StateModelCommand(AudioDeEsserCommandExecute);
			_AudioDenoiseCommand = new StateModelCommand(AudioDenoiseCommandExecute);
			_AudioWaveformCommand = new StateModelCommand(AudioWaveformCommandExecute, null, !_ShowAudioFrequency);
			_AudioFrequencyCommand = new StateModelCommand(AudioFrequencyCommandExecute, null, _ShowAudioFrequency);

			UpdateAudioCorrectionsCommands();
		}

		/// <summary>
		/// Audio counterpart of UpdateVideoCorrectionsCommands for the five audio corrections and
		/// the audio property override.
		/// </summary>
		private void UpdateAudioCorrectionsCommands()
		{
			UpdateCorrectionCommandState(_AudioEqualizerCommand, m_EqualizerID, SourceCategories.Audio);
			UpdateCorrectionCommandState(_AudioCompressorCommand, m_CompressorID, SourceCategories.Audio);
			UpdateCorrectionCommandState(_AudioExpanderCommand, m_ExpanderID, SourceCategories.Audio);
			UpdateCorrectionCommandState(_AudioDeEsserCommand, m_DeEsserID, SourceCategories.Audio);
			UpdateCorrectionCommandState(_AudioDenoiseCommand, m_DenoiseID, SourceCategories.Audio);
			UpdatePropertyOverridesCommandState(_AudioAdjustmentsCommand, m_AudioAdjustmentsID, SourceCategories.Audio);
			_SaveEffectCompositionCommand.OnCanExecuteChanged();
		}

		/// <summary>
		/// Operator ids of the audio corrections toggled by the audio commands below and checked in
		/// UpdateAudioCorrectionsCommands.
		/// </summary>
		private OperatorId m_EqualizerID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("AE9D4C1F-7826-405e-A839-B0A0215C9BD8"), new Guid("00000000-0000-0000-0000-000000000001"));
		private OperatorId m_CompressorID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("AB2475E7-0E82-479e-ACE1-429B45D0DB0A"), new Guid("00000000-0000-0000-0000-000000000001"));
		private OperatorId m_ExpanderID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("36E0FECC-3BB6-4bb7-B853-057B75756C8B"), new Guid("00000000-0000-0000-0000-000000000001"));
		private OperatorId m_DeEsserID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("7300E325-0E97-4cd2-A609-67B49933E520"), new Guid("00000000-0000-0000-0000-000000000001"));
		private OperatorId m_DenoiseID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("628662FD-AAF5-429c-8419-CF1070958FBA"), new Guid("00000000-0000-0000-0000-000000000001"));
		private OperatorId m_AudioAdjustmentsID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"), new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"));

		private bool _ShowAudioFrequency = false;
		/// <summary>
		/// Switches the audio display between waveform and frequency view and keeps the two view
		/// commands mutually exclusive.
		/// </summary>
		public bool ShowAudioFrequency
		{
			get
			{
				return _ShowAudioFrequency;
			}
			set
			{
				if (value != _ShowAudioFrequency)
				{
					_ShowAudioFrequency = value;
					OnPropertyChanged("ShowAudioFrequency");

					_AudioWaveformCommand.State = !_ShowAudioFrequency;
					_AudioFrequencyCommand.State = _ShowAudioFrequency;
				}
			}
		}

		private StateModelCommand _AudioWaveformCommand;
		public ICommand AudioWaveformCommand
		{
			get
			{
				return _AudioWaveformCommand;
			}
		}

		// Command callbacks
		public void AudioWaveformCommandExecute(object Parameter)
		{
			ShowAudioFrequency = false;
		}

		private StateModelCommand _AudioFrequencyCommand;
		public ICommand AudioFrequencyCommand
		{
			get
			{
				return _AudioFrequencyCommand;
			}
		}

		// Command callbacks
		public void AudioFrequencyCommandExecute(object Parameter)
		{
			ShowAudioFrequency = true;
		}

		private StateModelCommand _AudioEqualizerCommand;
		public ICommand AudioEqualizerCommand
		{
			get
			{
				return _AudioEqualizerCommand;
			}
		}

		/// <summary>
		/// Each audio correction command resets quick effects, then toggles its own correction in
		/// the audio category; the pressed state is refreshed later by
		/// UpdateAudioCorrectionsCommands.
		/// </summary>
		public void AudioEqualizerCommandExecute(object Parameter)
		{
			ResetQuickEffects();

			ToggleCorrection(m_EqualizerID, SourceCategories.Audio);
		}

		private StateModelCommand _AudioAdjustmentsCommand;
		public ICommand AudioAdjustmentsCommand
		{
			get
			{
				return _AudioAdjustmentsCommand;
			}
		}

		/// <summary>
		/// Toggles the audio property override instead of a correction.
		/// </summary>
		public void AudioAdjustmentsCommandExecute(object Parameter)
		{
			ResetQuickEffects();

			TogglePropertyOverrides(m_AudioAdjustmentsID, SourceCategories.Audio);
		}

		private StateModelCommand _AudioCompressorCommand;
		public ICommand AudioCompressorCommand
		{
			get
			{
				return _AudioCompressorCommand;
			}
		}

		public void AudioCompressorCommandExecute(object Parameter)
		{
			ResetQuickEffects();

			ToggleCorrection(m_CompressorID, SourceCategories.Audio);
		}

		private StateModelCommand _AudioExpanderCommand;
		public ICommand AudioExpanderCommand
		{
			get
			{
				return _AudioExpanderCommand;
			}
		}

		public void AudioExpanderCommandExecute(object Parameter)
		{
			ResetQuickEffects();

			ToggleCorrection(m_ExpanderID, SourceCategories.Audio);
		}

		private StateModelCommand _AudioDeEsserCommand;
		public ICommand AudioDeEsserCommand
		{
			get
			{
				return _AudioDeEsserCommand;
			}
		}

		public void AudioDeEsserCommandExecute(object Parameter)
		{
			ResetQuickEffects();

			ToggleCorrection(m_DeEsserID, SourceCategories.Audio);
		}

		private StateModelCommand _AudioDenoiseCommand;
		public ICommand AudioDenoiseCommand
		{
			get
			{
				return _AudioDenoiseCommand;
			}
		}

		public void AudioDenoiseCommandExecute(object Parameter)
		{
			ResetQuickEffects();

			ToggleCorrection(m_DenoiseID, SourceCategories.Audio);
		}
		#endregion

		#region Matrix Überprüfungen
		/// <summary>
		/// Each feature check here counts a feature as enabled when no feature handler is
		/// registered.
		/// </summary>
		public bool FeatureMatrixAudioNormalize
		{
			get
			{
				IPixieHandler _pixieHandler = PublicInterface.Get<IPixieHandler>();
				return (_pixieHandler == null || _pixieHandler.IsFeatureEnabled(PixieFeatureenum.ExperimentalAudioNormalize));
			}
		}

		public virtual bool FeatureMatrixMarkers
		{
			get
			{
				IPixieHandler _pixieHandler = PublicInterface.Get<IPixieHandler>();
				return (_pixieHandler == null || _pixieHandler.IsFeatureEnabled(PixieFeatureenum.ClipMarker));
			}
		}

		public virtual bool FeatureMatrixSoloMode
		{
			get
			{
				IPixieHandler _pixieHandler = PublicInterface.Get<IPixieHandler>();
				return (_pixieHandler == null || _pixieHandler.IsFeatureEnabled(PixieFeatureenum.EditEffectSoloEnabled));
			}
		}

		/// <summary>
		/// Solo mode is offered only inside the effect or transition editor modes, and only when
		/// the feature is enabled.
		/// </summary>
		public bool IsEffectSoloMode
		{
			get
			{
				return (IsEffectEditorMode || IsTransitionInMode || IsTransitionOutMode) && FeatureMatrixSoloMode;
			}
		}
		#endregion

		#region Implementation object
		public string Description { get { return "Clip Editor AV Model"; } }

		/// <summary>
		/// Searches from the root model for a media library model; returns null when either cannot
		/// be found.
		/// </summary>
		public IMediaLibraryModel Browser
		{
			get
			{
				IModel rootModel = FindRootModel();
				if (rootModel != null)
				{
					IModel browserModel = rootModel.FindModel(typeof(IMediaLibraryModel), true);
					if (browserModel != null)
					{
						IMediaLibraryModel browser = browserModel as IMediaLibraryModel;
						if (browser != null)
						{
							return browser;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Order matters here. The player and transport come first because scenes, markers and
		/// keyframes take the transport's SeekCommand, and the commands are created before they are
		/// handed to Keyframes. Handlers attached here are detached in Shutdown.
		/// </summary>
		public ClipEditorAVModel()
		{
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ClipEditorAVModel()"))
			{
				_SetMarkInCommand = new ModelCommand(SetMarkInCommandExecute);
				_SetMarkOutCommand = new ModelCommand(SetMarkOutCommandExecute);
				_ToggleMarkerCommand = new ModelCommand(ToggleMarkerCommandExecute, CanToggleMarkerCommandExecute);
				_toggleAudioCmd = new ModelCommand(ExecuteToggleAudio);
				_ResetAllCommand = new StateModelCommand(ResetAllCommandExecute, null, true);
				// Created before InitVideoCommands and InitAudioCommands, whose update methods
				// call OnCanExecuteChanged on it.
				_SaveEffectCompositionCommand = new ModelCommand(SaveEffectCompositionCommandExecute, SaveEffectCompositionCommandCanExecute);

				// Player
				M_BaseCE = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
				// The player ignores the clip's in and out points; UpdateRange sets its Start and
				// End itself.
				M_BaseCE.IgnoreClipInOut = true;
				M_BaseCE.PlaybackQualityMode = PlaybackQuality.PQ_Default;
				AddNestedModel(M_BaseCE as Model);
				((INotifyPropertyChanged)M_BaseCE).PropertyChanged += BasePlayerChanged;

				// Transport
				M_Transport = ClassTypeImplementingInterface.CreateInstance<ITransportModel>();
				AddNestedModel(M_Transport as Model);
				((INotifyPropertyChanged)M_Transport).PropertyChanged += TransportChanged;
				// The Transport setter ignores its value and only raises a change notification;
				// the getter always derives from M_Transport.
				Transport = M_Transport as TransportModel;

				// Scenes
				Scenes.SeekCommand = Transport.SeekCommand;
				Scenes.NewStartTime += Scenes_NewStartTime;
				Scenes.NewIsHidden += Scenes_NewIsHidden;
				Scenes.NewSelectedScene += Scenes_NewSelectedScene;
				Scenes.DeleteScenes += Scenes_DeleteScenes;

				// Markers
				Markers.ModifyMarker += Markers_ModifyMarker;
				Markers.DeleteMarker += Markers_DeleteMarker;
				Markers.SeekCommand = Transport.SeekCommand;

				AddNestedModel(new AssetInspectorModel());

				InitVideoCommands();
				InitAudioCommands();

				_NormalizeCommand = new ModelCommand(NormalizeCommandExecute, NormalizeCommandCanExecute);
				_SoloCommand = new ModelCommand(SoloCommandExecute);

				// The effect and transition editors share the same custom property handlers; only
				// the effect editor also gets the stabilize and modeless custom UI requests.
				if (EffectEditor != null)
				{
					EffectEditor.DefaultPropertyCreated += OnEffectEditorDefaultPropCreated;
					EffectEditor.PropertyQueried += OnEffectEditorPropertyQueried;
					EffectEditor.PropertySetted += OnEffectEditorPropertySetted;
					EffectEditor.QueryCustomUI += OnEffectEditorQueryCustomUI;
					EffectEditor.QueryAuto += OnEffectAutomaticQueryCustomUI;
					EffectEditor.QueryStabilize += OnEffectQueryStabilize;
					EffectEditor.QueryCustomUIModeless += OnEffectEditorQueryCustomUIModeless;
					EffectEditor.QueryActivateTool += OnEffectEditorQueryActivateTool;
				}

				if (TransitionEditor != null)
				{
					TransitionEditor.DefaultPropertyCreated += OnEffectEditorDefaultPropCreated;
					TransitionEditor.PropertyQueried += OnEffectEditorPropertyQueried;
					TransitionEditor.PropertySetted += OnEffectEditorPropertySetted;
					TransitionEditor.QueryCustomUI += OnEffectEditorQueryCustomUI;
					TransitionEditor.QueryAuto += OnEffectAutomaticQueryCustomUI;
					TransitionEditor.QueryActivateTool += OnEffectEditorQueryActivateTool;
				}

				// Channel mixer
				M_ChannelMixer = ClassTypeImplementingInterface.CreateInstance<IEffectModel>() as EffectModel;
				// Parameter 12 is excluded from the mixer's handling, and changing a parameter
				// does not reset the chosen preset.
				M_ChannelMixer.IgnoreParameterIDs = new int[] { 12 };
				M_ChannelMixer.DisableResetPresetOnParamChange = true;
				if (EffectEditor != null)
					M_ChannelMixer.FrameLength = EffectEditor.FrameLength;
				AddNestedModel(M_ChannelMixer);
				M_ChannelMixer.ChangingProperties += M_ChannelMixer_ChangingProperties;

				// Keyframes
				_Keyframes = new KeyframedParametersList();
				// VideoFormat may still be unset here; its setter later updates this frame length
				// again.
				_Keyframes.FrameLength = VideoFormat.FrameLength;
				// Move requests from the keyframe view are redirected to the per-parameter keys
				// while the display is collapsed.
				_Keyframes.ChangeRequest += OnKeyframesChangeRequest;
				Keyframes.SeekCommand = Transport.SeekCommand;
				Keyframes.CreateKeyCommand = AddKeyframeCommand;
				Keyframes.DeleteKeyCommand = DelKeyframeCommand;
				Keyframes.CopyKeyCommand = CopyKeyframeCommand;
				Keyframes.PasteKeyCommand = PasteKeyframeCommand;

				// The skin resource overrides the default white keyframe color when it is present.
				if (Application.Current.Resources.Contains("Skin02_PZKeyCurveactive_Color"))
					_KeyframeColor = (Color)Application.Current.Resources["Skin02_PZKeyCurveactive_Color"];
			}
		}

		public override void Initialize(MVCInfo info)
		{
			base.Initialize(info);
		}

		/// <summary>
		/// Tears the model down: waits on the command event, stops the preview worker, closes the
		/// modeless editor, runs the base shutdown, then detaches every handler the constructor
		/// attached and clears the command references it handed out.
		/// </summary>
		public override bool Shutdown()
		{
			MemDebug.ShouldCollect(this, typeof(MediaEditorModel).Name, "SubModel_ClipEditorAV");

			// The event is created signaled, so this wait returns at once unless something resets
			// it.
			eLastCommandExecuted.WaitOne();
			
			// Stopping the preview here lets its worker leave its loop before the player
			// references are dropped below.
			StopPreview();
			_OperatatorCustumUI.Close();
			base.Shutdown();

			//HACK: should get rid of this circular ref, command sequence should get garbage collected now
			CommandSequence = null;

			// Handlers are removed before the references are cleared, so the player and transport
			// no longer call back into this model.
			if (M_BaseCE != null)
			{
				((INotifyPropertyChanged)M_BaseCE).PropertyChanged -= BasePlayerChanged;
				M_BaseCE = null;
			}

			if (M_Transport != null)
			{
				((INotifyPropertyChanged)M_Transport).PropertyChanged -= TransportChanged;
				M_Transport = null;
			}

			Scenes.SeekCommand = null;
			Scenes.NewStartTime -= Scenes_NewStartTime;
			Scenes.NewIsHidden -= Scenes_NewIsHidden;
			Scenes.NewSelectedScene -= Scenes_NewSelectedScene;

			Keyframes.SeekCommand = null;
			Keyframes.CreateKeyCommand = null;
			Keyframes.DeleteKeyCommand = null;
			Keyframes.CopyKeyCommand = null;
			Keyframes.PasteKeyCommand = null;

			Markers.ModifyMarker -= Markers_ModifyMarker;
			Markers.DeleteMarker -= Markers_DeleteMarker;
			Markers.SeekCommand = null;

			if (EffectEditor != null)
			{
				EffectEditor.DefaultPropertyCreated -= OnEffectEditorDefaultPropCreated;
				EffectEditor.PropertyQueried -= OnEffectEditorPropertyQueried;
				EffectEditor.PropertySetted -= OnEffectEditorPropertySetted;
				EffectEditor.QueryAuto -= OnEffectAutomaticQueryCustomUI;
				EffectEditor.QueryStabilize -= OnEffectQueryStabilize;
				EffectEditor.QueryCustomUI -= OnEffectEditorQueryCustomUI;
				EffectEditor.QueryCustomUIModeless -= OnEffectEditorQueryCustomUIModeless;
				EffectEditor.QueryActivateTool -= OnEffectEditorQueryActivateTool;
			}

			if (TransitionEditor != null)
			{
				TransitionEditor.DefaultPropertyCreated -= OnEffectEditorDefaultPropCreated;
				TransitionEditor.PropertyQueried -= OnEffectEditorPropertyQueried;
				TransitionEditor.PropertySetted -= OnEffectEditorPropertySetted;
				TransitionEditor.QueryAuto -= OnEffectAutomaticQueryCustomUI;
				TransitionEditor.QueryCustomUI -= OnEffectEditorQueryCustomUI;
				TransitionEditor.QueryActivateTool -= OnEffectEditorQueryActivateTool;		
			}

			return true;
		}

		private VideoFormat _VideoFormat;
		/// <summary>
		/// The setter always notifies, even for an equal value, and pushes the format to the
		/// transport and the keyframe frame length.
		/// </summary>
		public VideoFormat VideoFormat
		{
			get
			{
				return _VideoFormat;
			}
			set
			{
				_VideoFormat = value;

				if (M_Transport != null)
					M_Transport.VideoFormat = _VideoFormat;

				if (Keyframes != null)
					Keyframes.FrameLength = _VideoFormat.FrameLength;

				OnPropertyChanged("VideoFormat");
			}
		}

		bool _SwitchEffEditorMode = false;
		public override bool IsTransitionInOrOutMode
		{
			get
			{
				return base.IsTransitionInOrOutMode;
			}
		}

		public override bool IsEffectEditorMode
		{
			protected get
			{
				return base.IsEffectEditorMode;
			}
			// Before switching, the setter cancels snapshot preparation, clears the selected
			// correction and override, and closes the edited effect. After the switch it reloads
			// the clip with _SwitchEffEditorMode set, so SetClip converts the current position
			// between clip and timeline time. ResetAll is enabled only outside this mode.
			set
			{
				// First, cancel effectparameter preparation
				IsPreparingSnapshot = false;

				// First, cancel correction opening
				if (SelectedCorrectionIdx >= 0)
					SelectedCorrectionIdx = -1;

				// First, cancel propertyoverride opening
				if (SelectedPropertyOverridesIdx >= 0)
					SelectedPropertyOverridesIdx = -1;

				// Close the effect on edit bar switch
				EditEffect(null);

				// Process Change
				base.IsEffectEditorMode = value;

				// Monitoring flag
				_ResetAllCommand.State = !(value == true);

				// Update
				if (_iClip != null)
				{
					_SwitchEffEditorMode = true;
					SetClip(_iClip);
				}

				OnPropertyChanged("IsMonitoringDisabled");
				OnPropertyChanged("IsEffectSoloMode");
			}
		}

		/// <summary>
		/// Same sequence as IsEffectEditorMode, but it closes the edited transition and also raises
		/// IsTransitionInMode and IsTransitionInOrOutMode.
		/// </summary>
		public override bool IsTransitionInMode
		{
			protected get
			{
				return base.IsTransitionInMode;
			}
			set
			{
				// First, cancel effectparameter preparation
				IsPreparingSnapshot = false;

				// First, cancel correction opening
				if (SelectedCorrectionIdx >= 0)
					SelectedCorrectionIdx = -1;

				// First, cancel propertyoverride opening
				if (SelectedPropertyOverridesIdx >= 0)
					SelectedPropertyOverridesIdx = -1;

				// Close the transition on edit bar switch
				EditTransition(null);

				// Process Change
				base.IsTransitionInMode = value;

				// Monitoring flag
				_ResetAllCommand.State = !(value == true);

				// Update
				if (_iClip != null)
				{
					_SwitchEffEditorMode = true;
					SetClip(_iClip);
				}

				OnPropertyChanged("IsMonitoringDisabled");
				OnPropertyChanged("IsTransitionInMode");
				OnPropertyChanged("IsTransitionInOrOutMode");
				OnPropertyChanged("IsEffectSoloMode");
			}
		}

		/// <summary>
		/// Same sequence as IsTransitionInMode, for the fade-out side; it closes the edited item
		/// through EditEffect.
		/// </summary>
		public override bool IsTransitionOutMode
		{
			protected get
			{
				return base.IsTransitionOutMode;
			}
			set
			{

				// First, cancel effectparameter preparation
				IsPreparingSnapshot = false;

				// Tab with effect or transition active
				if (SelectedCorrectionIdx >= 0)
					SelectedCorrectionIdx = -1;

				// Tab with effect or transition active
				if (SelectedPropertyOverridesIdx >= 0)
					SelectedPropertyOverridesIdx = -1;

				// Close the effect on edit bar switch
				EditEffect(null);

				// Process Change
				base.IsTransitionOutMode = value;

				// Monitoring flag
				_ResetAllCommand.State = !(value == true);

				// Update
				if (_iClip != null)
				{
					_SwitchEffEditorMode = true;
					SetClip(_iClip);
				}

				OnPropertyChanged("IsTransitionOutMode");
				OnPropertyChanged("IsTransitionInOrOutMode");
				OnPropertyChanged("IsMonitoringDisabled");
				OnPropertyChanged("IsEffectSoloMode");
			}
		}

		protected override void FullScreenCommandExecute(object Parameter)
		{
			M_BaseCE.FullScreenCommand.Execute(Parameter);
		}

		/// <summary>
		/// In the editor modes with a parent sequence, the sequence's format is used; otherwise the
		/// clip source's format is used. Either starts from a default of 30 frames per second (1/30
		/// ≈ 0.0333 s per frame), zero size, progressive and no stereo, which is kept when the
		/// source cannot report its format. Without a parent sequence or clip nothing changes.
		/// </summary>
		private void RefreshVideoFormat()
		{
			if (_ParentSequence != null && (IsEffectEditorMode || IsTransitionInOrOutMode))
			{
				// look for a sequence source and its resolution
				ISource seqSource = _ParentSequence.As<ISource>();
				VideoFormat seqVF = new VideoFormat();
				seqVF.FrameLength = (MTime)(1.0 / 30.0);
				seqVF.PixelX = 0;
				seqVF.PixelY = 0;
				seqVF.PixelAspect = 1.0;
				seqVF.InterlacedType = InterlacedType.Progressive;
				seqVF.StereoscopicType = StereoscopicType.None;
				VideoSourceInfo vsi;
				if (seqSource.GetVideoSourceInfo((MTime)0.0, out vsi))
					seqVF = vsi.VideoFormat;
				VideoFormat = seqVF;
			}
			else if (_iClip != null)
			{
				// look for a clip source and its resolution
				VideoFormat srcVF = new VideoFormat();
				srcVF.FrameLength = (MTime)(1.0 / 30.0);
				srcVF.PixelX = 0;
				srcVF.PixelY = 0;
				srcVF.PixelAspect = 1.0;
				srcVF.InterlacedType = InterlacedType.Progressive;
				srcVF.StereoscopicType = StereoscopicType.None;
				VideoSourceInfo vsi;
				if (Source.GetVideoSourceInfo((MTime)0.0, out vsi))
					srcVF = vsi.VideoFormat;
				VideoFormat = srcVF;
			}
		}

		/// <summary>
		/// Rebuilds the marker list from the source's snapshot through the markers command handler.
		/// </summary>
		protected void UpdateMarkers()
		{
			if (Source != null)
			{
				IObjectSnapshot pClip = Source.As<IObjectSnapshot>();
				MarkersCommandsHandler.UpdateList(pClip, Markers);
			}
		}

		/// <summary>
		/// Only in the editor modes: true when the clip's track does not carry the media of the
		/// current view. Example: a clip on an audio-only track viewed in video mode is reported as
		/// disabled.
		/// </summary>
		public bool IsMonitoringDisabled
		{
			get
			{
				if (IsEffectEditorMode || IsTransitionInOrOutMode)
					return !(bVideoMode ? _IsVideoMonEnabled : _IsAudioMonEnabled);
				else
					return false;
			}
		}

		private bool _IsVideoMonEnabled = true;
		private bool _IsAudioMonEnabled = true;

		private SoloContextMode _SoloMode = SoloContextMode.All;
		/// <summary>
		/// Keyed by object id.
		/// </summary>
		private Dictionary<ID, OperatorId> ActiveEffects = new Dictionary<ID, OperatorId>();

		/// <summary>
		/// Loads a clip into the player and rebuilds every dependent view. It picks a seek
		/// position, loads the player and transport, sets the format, range and offsets, and
		/// refreshes scenes, markers, effects, the channel mixer, the preview, the waveform and
		/// solo mode.
		/// </summary>
		public override void SetClip(IBaseClip clip)
		{
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ClipEditorAVModel.SetClip()"))
			{
				// We don't need to do anything if we're already on this clip and we're not in effect mode
				bool equalsClip = _iClip == clip;

				// Both positions are captured before the clip changes, because UpdateRange later
				// rewrites TlRecIn and TlMarkIn, on which PositionInClip depends.
				MTime pos = Position;
				MTime posInClip = PositionInClip;

				_iClip = clip;
				m_effects._iClip = clip;

				Source = clip != null ? clip.As<ISource>() : null;

				OnPropertyChanged("Source");
				OnPropertyChanged("IsVideo");
				OnPropertyChanged("HasAudio");
				OnPropertyChanged("AudioSourceInfo");
				OnPropertyChanged("ShowChannelMixer");

				// Monitoring defaults to enabled and is narrowed only when the clip is found on a
				// track of the parent sequence.
				_IsVideoMonEnabled = true;
				_IsAudioMonEnabled = true;

				if (_ParentSequence != null && Source != null)
				{
					UInt32 trackIndex, clipIdx;
					if (_ParentSequence.GetTrackAndIndex(Source.ObjectId, out trackIndex, out clipIdx))
					{
						SourceCategories SrcCat = _ParentSequence.GetTrackSourceCategories(trackIndex);

						_IsVideoMonEnabled = SrcCat == SourceCategories.AV || SrcCat == SourceCategories.Video;
						_IsAudioMonEnabled = SrcCat == SourceCategories.AV || SrcCat == SourceCategories.Audio;
					}
				}

				OnPropertyChanged("IsMonitoringDisabled");

				// Calculate our seek position
				MTime pospos = MTime.Unassigned;

				// The current clip position is kept when leaving an editor mode, or on a plain
				// refresh of the same clip.
				if ((_SwitchEffEditorMode && !IsEffectEditorMode && !IsTransitionInOrOutMode) ||
					(!_SwitchEffEditorMode && equalsClip))
				{
					pospos = posInClip;
				}
				else if (IsMediaClip)
				{
					// A clip without a parent track starts at the requested initial position, else
					// at its ClipIn, else at zero.
					if (_InitialViewPos.IsAssigned)
						pospos = _InitialViewPos;
					else if (_iClip != null)
						pospos = _iClip.ClipIn;
					else
						pospos = 0.0;
				}
				else
				{
					MTime initialViewPos = MTime.Unassigned;
					bool ConvertPos = false;
					// Entering an editor mode converts the current clip position to timeline time;
					// otherwise the requested initial position, or the current timeline position,
					// is used as it is.
					if (_SwitchEffEditorMode)
					{
						if (IsEffectEditorMode || IsTransitionInOrOutMode)
						{
							initialViewPos = posInClip;
							ConvertPos = true;
						}
					}

					if (!ConvertPos)
					{
						if (_InitialViewPos.IsAssigned)
							initialViewPos = _InitialViewPos;
						else
							initialViewPos = pos;
					}

					pospos = GetInitialClipSeekPosition(clip, initialViewPos, ConvertPos);
					// The requested initial position is used only once.
					_InitialViewPos = MTime.Unassigned;
				}

				// In the editor modes the player shows the whole document at the parent sequence,
				// otherwise just this clip.
				if (_document != null && (IsEffectEditorMode || IsTransitionInOrOutMode))
					M_BaseCE.SetDocument(_document, _ParentSequence != null ? _ParentSequence.ObjectId : null, pospos, null);
				else
					// Send clip to video player
					M_BaseCE.SetClip(clip, pospos);

				// Solo Mode is inital set to all
				_SoloMode = SoloContextMode.All;

				// Send Player to Timeline!
				M_Transport.SetPlayer(M_BaseCE.Player, M_BaseCE.IsPlayable, pospos);

				// The format is read after the player and Source are set, and before the offsets
				// below use VideoFormat.FrameLength.
				RefreshVideoFormat();

				// Set Simulate Mode
				M_BaseCE.Player.SimulateMode = eSimulateMode.SM_Compile;

				// Duration still reflects the old range here; UpdateRange below sets ScaleValue
				// again.
				ScaleValue = Duration;

				if (M_PanZoomModel != null)
					M_PanZoomModel.OriginalContentSize = M_BaseCE.OriginalSize;

				// unset
				ThumbnailSource = null;

				// pass a suitable source for thumnailss

				if (_document != null && (IsEffectEditorMode || IsTransitionInOrOutMode))
				{
					// In the editor modes thumbnails come from the parent sequence, or from the
					// document root when there is none; otherwise from the clip. ThumbnailSource
					// is first set to null, so bindings see a change even when the same source is
					// assigned again.
					if (GetParentSequence() != null)
						ThumbnailSource = GetParentSequence().As<IImageSource>();
					else
						ThumbnailSource = _document.GetObject(_document.RootObjectId).As<IImageSource>();
				}
				else if (_iClip != null)
					ThumbnailSource = _iClip.As<IImageSource>();

				if (clip != null)
				{
					// Update offsets
					Markers.SeekOffset = 0.0;
					// The offsets are zeroed before UpdateRange and reassigned after it from the
					// new timeline values. Example: TlRecIn 40 s and TlMarkIn 5 s give a marker
					// and scene offset of 35 s and a keyframe offset of 40 s.
					Scenes.SeekOffset = 0.0;
					Keyframes.SeekOffset = 0.0;

					UpdateRange(true);

					OnPropertyChanged("PositionInClip");
					OnPropertyChanged("VisibleStartTimeInClip");
					OnPropertyChanged("VisibleStartTimeInClipRel");

					Markers.SeekOffset = TlRecIn - TlMarkIn;
					Scenes.SeekOffset = TlRecIn - TlMarkIn;
					Keyframes.SeekOffset = TlRecIn;
					Keyframes.FrameLength = VideoFormat.FrameLength;

					// Update our lists
					UpdateScenes();
					UpdateMarkers();

					// Set playhead
					PlayerPositionChanged(pospos);

					StoreCurrentEffectExpandedState();
					RefreshEffects();

					// Clearing the flag makes InitChannelMixer bind to the new clip's channel
					// mixer correction.
					_ChannelMixerInitialized = false;
					InitChannelMixer();
				}

				// The switch flag applies to this one reload only.
				_SwitchEffEditorMode = false;

				// refresh preview
				RefreshPreview();
				RefreshWaveform();

				// reset effect collection ids
				UpdateEffectCollectionsID();

				// Solo: first reset
				UpdateSoloMode();
			}
		}

		/// <summary>
		/// Returns a seek position inside the clip's range on its track, including overlaps. When
		/// ConvertClipPos is set, a clip position is first shifted into timeline time by RealRecIn
		/// - RealMarkIn. A position that is unassigned or outside [RealRecIn, RealRecOut] falls
		/// back to RealRecIn. Example: recIn 20, overlapIn 1, markIn 6 and clip position 7 give 7 +
		/// (19 - 5) = 21.
		/// </summary>
		private MTime GetInitialClipSeekPosition(IBaseClip clip, MTime _InitialViewPos, Boolean ConvertClipPos)
		{
			uint Idx = _ParentTrack.GetClipIndex(clip.ObjectId);
			MTime overlapIn = _ParentTrack.GetOverlapIn(Idx);
			MTime overlapOut = _ParentTrack.GetOverlapOut(Idx);

			MTime MarkInWithOverlap = _ParentTrack.GetMarkIn(Idx);
			MTime MarkOutWithOverlap = _ParentTrack.GetMarkOut(Idx);

			MTime recIn = _ParentTrack.GetRecIn(Idx);
			MTime recOut = _ParentTrack.GetRecIn(Idx) + _ParentTrack.GetDuration(Idx);

			MTime RealMarkIn = MarkInWithOverlap - overlapIn;
			MTime RealMarkOut = MarkOutWithOverlap + overlapOut;

			MTime RealRecIn = recIn - overlapIn;
			MTime RealRecOut = recOut + overlapOut;

			MTime pospos = new MTime(0.0);

			if (ConvertClipPos)
			{
				// change clip seek pospos
				_InitialViewPos = _InitialViewPos + ((RealRecIn) -RealMarkIn);
			}

			//check bounds
			if (_InitialViewPos.IsAssigned && _InitialViewPos >= RealRecIn && _InitialViewPos <= RealRecOut)
				pospos = _InitialViewPos;
			else
				pospos = RealRecIn; // Default position is the start point

			return pospos;
		}

		/// <summary>
		/// Pushes the current position to the markers, the effect editor and the keyframe view.
		/// Editor and keyframe positions are relative to TlMarkIn.
		/// </summary>
		private void SetPlayerPosToDependant(MTime pospos)
		{
			MTime Pos = (PositionInClip.Align((double)VideoFormat.FrameLength));
			MTime ClipDur = (_iClip.ClipOut - _iClip.ClipIn);

			if (IsEffectEditorMode || IsTransitionInOrOutMode)
			{
				uint Idx = _ParentTrack.GetClipIndex(_iClip.ObjectId);
				this.Markers.MarkIn = _ParentTrack.GetMarkIn(Idx);
				this.Markers.MarkOut = _ParentTrack.GetMarkOut(Idx);
				this.Markers.PlayerPos = Pos;
			}
			else
			{
				// Outside the editor modes the position is capped at the clip end. Example:
				// TlMarkIn 5 s, ClipIn 5 s, ClipOut 15 s and a position of 17 s give 15 s. Markers
				// still get the uncapped pospos.
				if (Pos - TlMarkIn > ClipDur)
					Pos = new MTime((double)(ClipDur + (TlMarkIn)));

				this.Markers.MarkIn = _iClip.ClipIn;
				this.Markers.MarkOut = _iClip.ClipOut;
				this.Markers.PlayerPos = pospos;
			}

			EffectEditor.CurrentPos = Pos - TlMarkIn;
			Keyframes.PlayerPos = Pos - TlMarkIn;
		}

		/// <summary>
		/// Rebuilds waveform data only for a clip that exposes categories; the clip's source is
		/// used as the waveform provider.
		/// </summary>
		public void RefreshWaveform()
		{
			if (_iClip != null)
			{
				ICategories cat = _iClip.As<ICategories>();
				if (cat != null)
				{
					IMediaExtern iMedExt = _iClip.As<IMediaExtern>();
					IWavform pWavForm = _iClip.As<ISource>();

					GetWaveData(pWavForm);
				}
			}
		}

		/// <summary>
		/// A null track marks a media clip, which is the only case where mark in and out can be
		/// edited on the transport.
		/// </summary>
		public override void SetParentTrack(ITrack track)
		{
			if (_ParentTrack == track)
				return;

			_ParentTrack = track;
			m_effects._ParentTrack = track;
			
			M_Transport.EnableMarkInOut = IsMediaClip;
			OnPropertyChanged("IsMediaClip");
		}

		public bool IsMediaClip
		{
			get
			{
				return _ParentTrack == null;
			}
		}

		/// <summary>
		/// Adds a marker at the frame-aligned clip position. Titles come from a counter that is
		/// incremented after use, for example "Marker_3" and then "Marker_4".
		/// </summary>
		public void AddMarker()
		{
			if (Source != null)
			{
				MTime pos = PositionInClip.Align((double)VideoFormat.FrameLength);
				String title = "Marker_" + Markers.NextInsertMarkerIdx++;
				MarkersCommandsHandler.AddMarker(CommandSequence, Source, title, pos, 0.0, Markers.Properties.CurrentMarkerColorIdx);
			}
		}

		public void DeleteMarker()
		{
			Markers.DeleteMarkerUnderPlayhead();
		}

		/// <summary>
		/// The new marker position is snapped to the frame grid before the command is built;
		/// bCommit is passed on to the handler.
		/// </summary>
		private void Markers_ModifyMarker(int Index, string title, MTime position, MTime duration,
			string comment, int color, bool bCommit)
		{
			if (Source != null)
			{
				MTime pos = position.Align((double)VideoFormat.FrameLength);
				MarkersCommandsHandler.ModifyMarker(CommandSequence, Source, Markers[Index], title, pos, duration,
				  comment, color, bCommit);
			}
		}

		private void Markers_DeleteMarker(int Index)
		{
			if (Source != null)
			{
				MarkersCommandsHandler.DeleteMarker(CommandSequence, Source, Index);
			}
		}

		public void PrevKeyframe()
		{
				Keyframes.PrevKeyframe();
		}

		public void NextKeyframe()
		{
				Keyframes.NextKeyframe();
		}

		private bool _ShowInfo;
		public bool ShowInfo
		{
			get
			{
				return _ShowInfo;
			}
			set
			{
				if (value != _ShowInfo)
				{
					_ShowInfo = value;
					OnPropertyChanged("ShowInfo");
				}
			}
		}

		protected override void CloseDocument()
		{
			if (_document != null)
				M_BaseCE.SetClip(null);

			base.CloseDocument();

			// Close down lists
			Scenes.ClearScenes();
		}
		#endregion

		#region Solo Mode
		private ModelCommand _SoloCommand;
		/// <summary>
		/// Ids of the effect collections remembered at the last update, so a Deleted change can
		/// still be matched after the object itself is gone.
		/// </summary>
		private ID LastKnownCorrectionsID;
		private ID LastKnownSourceEffectsID;
		private ID LastKnownEffectsID;

		/// <summary>
		/// Applies solo to the player. With SoloContextMode.All, or outside the editor modes, the
		/// solo and edit ids stay invalid. Otherwise solo starts from the track's audio panner and
		/// formatter, and moves to the last video and the last audio effect in the list.
		/// </summary>
		private void UpdateSoloMode()
		{
			ID audioSoloId = ID.InvalidId;
			ID videoSoloId = ID.InvalidId;
			ID editId = ID.InvalidId;

			if (_SoloMode != SoloContextMode.All)
			{
				ID audioPannerId = ID.InvalidId;
				ID formatterId = ID.InvalidId;

				if (_iClip != null && !IsMediaClip)
				{
					uint clipIdx = _ParentTrack.GetClipIndex(_iClip.ObjectId);
					audioPannerId = _ParentTrack.GetAudioPannerId(clipIdx);
					formatterId = _ParentTrack.GetFormatter(clipIdx);
				}

				if (IsEffectEditorMode || IsTransitionInOrOutMode)
				{
					// solo up to the last effect of each category
					ID lastAudioId = audioPannerId;
					ID lastVideoId = formatterId;

					if (m_effects != null && m_effects.Effects != null)
					{
						for (int Idx = 0; Idx < m_effects.Effects.Count; Idx++)
						{
							// An effect carrying both video and audio bits counts as video,
							// because of the else-if.
							if ((m_effects.Effects[Idx].Categories & SourceCategories.Video) != 0)
								lastVideoId = m_effects.Effects[Idx].ObjectId;
							else if ((m_effects.Effects[Idx].Categories & SourceCategories.Audio) != 0)
								lastAudioId = m_effects.Effects[Idx].ObjectId;
						}
					}

					// The edited effect is passed on only in video mode, and not while an add is
					// being simulated.
					if (bVideoMode && !_SimulatingAddEffect && EffectEditor.TheEffect != null)
						editId = EffectEditor.TheEffect.ObjectId;

					videoSoloId = lastVideoId;
					audioSoloId = lastAudioId;
				}
			}

			M_BaseCE.Player.SetSolo(videoSoloId, audioSoloId, SoloMode, true);
			M_BaseCE.Player.SetEdit(editId);
		}

		/// <summary>
		/// Closes the modeless editor when a different effect is edited. An effect that lacks any
		/// bit of the current EffectCategories closes the editor instead; for example an audio
		/// effect chosen in video mode. Solo is recomputed only when the effect changed and solo is
		/// active.
		/// </summary>
		public override void EditEffect(IEffect effect)
		{
			bool effectChanged = effect != EffectEditor.TheEffect;

			if (effectChanged && _OperatatorCustumUI.IsOpen)
				_OperatatorCustumUI.Close();

			if (effect != null && (effect.Categories & EffectCategories) != EffectCategories)
				base.EditEffect(null);
			else
				base.EditEffect(effect);

			if (_SoloMode != SoloContextMode.All && effectChanged)
				UpdateSoloMode();
		}

		public override void EditTransition(ITransition transition)
		{
			bool transitionChanged = transition != TransitionEditor.TheTransition;

			if (transitionChanged && _OperatatorCustumUI.IsOpen)
				_OperatatorCustumUI.Close();

			// A transition is first cleared and then set, so the editor is rebuilt even when the
			// same transition is chosen again.
			if (transition != null)
			{
				base.EditTransition(null);
				base.EditTransition(transition);
			}
			else
				base.EditTransition(null);

			if (_SoloMode != SoloContextMode.All && transitionChanged)
				UpdateSoloMode();
		}

		/// <summary>
		/// A real change re-applies solo to the player right away.
		/// </summary>
		public SoloContextMode SoloMode
		{
			get
			{
				return _SoloMode;
			}
			set
			{
				if (_SoloMode != value)
				{
					_SoloMode = value;
					UpdateSoloMode();
					OnPropertyChanged("SoloMode");
				}
			}
		}

		public ICommand SoloCommand
		{
			get
			{
				return _SoloCommand;
			}
		}

		public bool SoloCommandCanExecute(object Parameter)
		{
			return Parameter is SoloContextMode;
		}

		/// <summary>
		/// Ignores parameters that are not SoloContextMode values, matching SoloCommandCanExecute.
		/// </summary>
		public void SoloCommandExecute(object Parameter)
		{
			if (Parameter is SoloContextMode)
				SoloMode = (SoloContextMode)Parameter;
		}

		/// <summary>
		/// Pauses around a view switch and resumes only if the player was playing before.
		/// </summary>
		public void SwitchMode(bool bVideo)
		{
			bool wasPlaying = IsPlaying;
			if (wasPlaying && _iClip != null && M_BaseCE != null && M_BaseCE.Player != null)
				M_BaseCE.Player.Pause();

			if (bVideoMode != bVideo)
				bVideoMode = bVideo;

			if (_iClip != null && M_BaseCE != null && M_BaseCE.Player != null && wasPlaying)
				M_BaseCE.Play();
		}

		/// <summary>
		/// Called after each SetClip and each batch of document changes.
		/// </summary>
		private void UpdateEffectCollectionsID()
		{
			if (Corrections != null)
				LastKnownCorrectionsID = Corrections.ObjectId;
			if (SourceEffects != null)
				LastKnownSourceEffectsID = SourceEffects.ObjectId;
			if (Effects != null)
				LastKnownEffectsID = Effects.ObjectId;
		}
		#endregion

		#region Document Changes
		/// <summary>
		/// Folds a batch of document changes into the editor. Added objects can open the editor or
		/// rebind the mixer, modified ones refresh whatever depends on them, and a deleted
		/// collection or mixer effect triggers cleanup. Changes caused by simulated adds are mostly
		/// ignored.
		/// </summary>
		protected override void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
		{
			IList<ObjectChangedInfo> changes = Document.Refresh();

			foreach (ObjectChangedInfo info in changes)
			{
				IObjectSnapshot changedObject = Document.GetObject(info.ObjectId);
				IEffect effect = null;
				IEffectCollection collection = null;
				ITransition transition = null;
				ITrack track = null;

				// When GetObject returns null, none of the four interfaces is set, and only the
				// id-based checks below can match.
				if (changedObject != null)
				{
					effect = changedObject.As<IEffect>();
					collection = changedObject.As<IEffectCollection>();
					transition = changedObject.As<ITransition>();
					track = changedObject.As<ITrack>();
				}

				switch (info.ChangeType)
				{
					case ObjectChangeType.Added:
						if (effect != null && !_SimulatingAddEffect)
						{
							// An effect or transition added by the user opens in the editor; any
							// other add only lets the channel mixer bind if it has not done so
							// yet.
							if (_UserInvokedAddEffect)
								EditEffect(effect);
							else
								InitChannelMixer();
						}
						else if (transition != null && !_SimulatingAddEffect)
						{
							if (_UserInvokedAddEffect)
								EditTransition(transition);
							else
								InitChannelMixer();
						}
						else if (collection != null && !_SimulatingAddEffect)
						{
							RefreshEffects();
							UpdateChannelMixerEffect();
						}
						else if (_SoloMode != SoloContextMode.All && collection != null && _SimulatingAddEffect)
						{
							// During a simulated add only solo is recomputed, so the preview
							// includes the new collection.
							UpdateSoloMode();
						}
						break;

					case ObjectChangeType.Modified:
						// Changes to the clip source itself refresh scenes, markers and the range,
						// keeping the current player range.
						if (info.ObjectId == Source.ObjectId)
						{
							UpdateScenes();
							UpdateRange(false);
							UpdateMarkers();
						}
						else if (transition != null)
						{
							if (TransitionEditor.TheTransition != null && TransitionEditor.TheTransition.ObjectId == transition.ObjectId && !_SimulatingAddEffect)
							{
								TransitionEditor.UpdateValues();
								RefreshEffectEditor();
								// After undo or redo the preset name is derived again from the
								// restored parameters.
								if (changedArgs.ChangeType == DocumentChangeType.UndoRedo)
									TransitionEditor.RefreshPresetNameFromParameters(TransitionEditor.TheTransitionProperty, null);
							}
							else
								EditTransition(transition);
						}
						else if (track != null)
						{
							// In a transition mode a track change can move fades, so the range is
							// re-read and the fade flags re-evaluated; those setters rebuild the
							// editor when a fade appears and no transition is open.
							if (TransitionEditor != null && IsTransitionInOrOutMode)
							{
								UpdateRange(false);
								UpdateFadeInEffectProperty = HasFadeIn;
								UpdateFadeOutEffectProperty = HasFadeOut;
							}
						}
						else if (effect != null)
						{
							if (EffectEditor.TheEffect != null && EffectEditor.TheEffect.ObjectId == effect.ObjectId)
							{
								EffectEditor.UpdateValues();
								RefreshEffectEditor();
								if (changedArgs.ChangeType == DocumentChangeType.UndoRedo)
									EffectEditor.RefreshPresetNameFromParameters(EffectEditor.TheEffectProperty, null);
							}

							if (ChannelMixer.TheEffect != null && ChannelMixer.TheEffect.ObjectId == effect.ObjectId)
							{
								ChannelMixer.UpdateValues();
								if (changedArgs.ChangeType == DocumentChangeType.UndoRedo)
									ChannelMixer.RefreshPresetNameFromParameters(ChannelMixer.TheEffectProperty, null);

								// The waveform is rebuilt unless the level property is being
								// changed.
								if (AudioLevelValueProperty == null || !AudioLevelValueProperty.Changing)
									RefreshWaveform();
							}
						}
						else if (collection != null && !_SimulatingAddEffect)
						{
							RefreshEffects();
							UpdateVideoCorrectionsCommands();
							UpdateAudioCorrectionsCommands();
							UpdateChannelMixerEffect();
							// Wakes the preview worker without forcing it, so a new frame is
							// grabbed only if the position moved.
							evReleasePreviewThread.Set();
						}

						if (_SoloMode != SoloContextMode.All && collection != null)
							UpdateSoloMode();
						break;

					case ObjectChangeType.Deleted:
						if (!_SimulatingAddEffect)
						{
							// Collections are matched by remembered id.
							if (info.ObjectId == LastKnownCorrectionsID || info.ObjectId == LastKnownSourceEffectsID || info.ObjectId == LastKnownEffectsID)
							{
								RefreshEffects();
								if (_SoloMode != SoloContextMode.All)
									UpdateSoloMode();
							}
							else if (ChannelMixer.TheEffect != null && info.ObjectId == ChannelMixer.TheEffect.ObjectId)
							{
								// A deleted mixer correction unbinds and hides the mixer and
								// clears the flag, so a later InitChannelMixer can bind again.
								ChannelMixer.TheEffect = null;
								_ChannelMixerInitialized = false;
								ShowChannelMixer = false;
							}
						}
						break;
				}
			}

			// Remembers the current collection ids for the next batch.
			UpdateEffectCollectionsID();
		}
		#endregion

		#region Player and Transport
		/// <summary>
		/// Loads a sidecar wave file next to a media file. It tries the name without its last 4
		/// characters plus "_1.wav", then without its last 6 characters plus "A0.wav". Example:
		/// "take_V0.mxf" tries "take_V0_1.wav", then "take_A0.wav". A file that fails to open is
		/// ignored, and WavData is left unchanged.
		/// </summary>
		private void GetWaveData(string VideoFileName)
		{
			WaveStream waveStream = null;

			string waveFileName = VideoFileName.Substring(0, VideoFileName.Length - 4) + "_1.wav";
			if (!File.Exists(waveFileName))
				waveFileName = VideoFileName.Substring(0, VideoFileName.Length - 6) + "A0.wav";

			if (File.Exists(waveFileName))
			{
				try
				{
					waveStream = new WaveStream(waveFileName);
				}
				catch
				{
				}
			}

			if (waveStream == null)
				return;

			// WavData is built from the open stream before the stream is closed.
			WavData = new WaveData(waveStream, 1000);
			waveStream.Close();
		}

		/// <summary>
		/// On a track, the waveform covers the whole clip range including overlaps, from 0.
		/// Example: rec in 20, duration 10 and overlaps 1 and 2 give 19 to 32, a duration of 13. A
		/// media clip keeps default(MTime) for both values.
		/// </summary>
		private void GetWaveData(IWavform wf)
		{
			if (wf == null)
				return;

			MTime waveStart = default(MTime);
			MTime waveDuration = default(MTime);

			if (_ParentTrack != null && Source != null)
			{
				uint Idx = _ParentTrack.GetClipIndex(Source.ObjectId);
				MTime overlapIn = _ParentTrack.GetOverlapIn(Idx);
				MTime overlapOut = _ParentTrack.GetOverlapOut(Idx);

				MTime realRecIn = _ParentTrack.GetRecIn(Idx) - overlapIn;
				MTime realRecOut = _ParentTrack.GetRecIn(Idx) + _ParentTrack.GetDuration(Idx) + overlapOut;

				waveStart = 0.0;
				waveDuration = realRecOut - realRecIn;
			}

			WavData = new Wavform2Wavedata(wf, waveStart, waveDuration);
		}

		/// <summary>
		/// Any position beyond ten million seconds in either direction is replaced by zero before
		/// it reaches Position and the dependent views. While paused with the zoom viewer open, the
		/// preview worker is woken.
		/// </summary>
		private void PlayerPositionChanged(MTime pospos)
		{
			if (pospos.Seconds > 1e+07 || pospos.Seconds < -1e+07)
				pospos = new MTime(0.0);

			Position = pospos;
			SetPlayerPosToDependant(pospos);

			if (!IsPlaying && ShowZoomViewer)
				ManualRefreshPreview();
		}

		/// <summary>
		/// Mirrors the player's position, playing state and full-screen state into this model.
		/// </summary>
		private void BasePlayerChanged(object sender, PropertyChangedEventArgs e)
		{
			IBasePlayerModel player = sender as IBasePlayerModel;

			switch (e.PropertyName)
			{
				case "Position":
					PlayerPositionChanged(M_BaseCE.Position);
					break;

				case "IsPlaying":
					IsPlaying = player.IsPlaying;
					if (ShowZoomViewer)
						ManualRefreshPreview();
					break;

				case "IsFullScreen":
					FullscreenCommand.State = M_BaseCE.IsFullScreen;
					break;
			}
		}

		/// <summary>
		/// Mirrors transport events. Mark changes re-raise the derived properties, Set requests
		/// commit through SetClipInOutImpl, and peak updates produce new meter objects, so bindings
		/// always see a new instance.
		/// </summary>
		private void TransportChanged(object sender, PropertyChangedEventArgs e)
		{
			ITransportModel transport = sender as ITransportModel;

			switch (e.PropertyName)
			{
				case "MarkIn":
					OnPropertyChanged("MarkIn");
					OnPropertyChanged("MarkInClipRel");
					OnPropertyChanged("DurationInOut");
					break;

				case "MarkOut":
					OnPropertyChanged("MarkOut");
					OnPropertyChanged("MarkOutClipRel");
					OnPropertyChanged("DurationInOut");
					break;

				// Only the marks named in the request are passed; the other stays unassigned so
				// SetClipInOutImpl keeps the current one.
				case "SetMarkIn":
					SetClipInOutImpl(M_Transport.MarkIn, MTime.Unassigned, false);
					break;

				case "SetMarkOut":
					SetClipInOutImpl(MTime.Unassigned, M_Transport.MarkOut, false);
					break;

				case "SetMarkInOut":
					SetClipInOutImpl(M_Transport.MarkIn, M_Transport.MarkOut, false);
					break;

				// The level meter uses the first two peak values; the spectrum below uses the
				// first 32.
				case "Peaks":
					AudioLevels = new AudioMeterLevels(new double[] { transport.Player.Peaks[0], transport.Player.Peaks[1] });
					break;

				case "PeaksFA":
					double[] spectrum = new double[32];
					for (int Idx = 0; Idx < 32; Idx++)
					{
						double peak = transport.Player.Peaks[Idx];
						spectrum[Idx] = peak + (peak != 0.0 && peak == spectrum[Idx] ? 0.0001 : 0.0);
					}
					Spectrum = new AudioMeterLevels(spectrum);
					break;

				case "PlaybackDisplayMode":
					Is3DPlaybackMode = M_Transport.PlaybackDisplayMode == PlaybackDisplayMode.PS_Stereo_Hardware;
					OnPropertyChanged("AllowZooming");
					break;
			}
		}
		#endregion

		#region Manage the Range
		/// <summary>
		/// Timeline coordinates of the clip: mark in and out, the record range and the fade
		/// boundaries. UpdateRange sets them. Outside the editor modes on a track they are all
		/// zero, so clip and timeline time coincide.
		/// </summary>
		public MTime TlMarkIn { get; set; }
		public MTime TlMarkOut { get; set; }
		public MTime TlRecIn { get; set; }
		public MTime TlRecOut { get; set; }
		public MTime TlFadeIn { get; set; }
		public MTime TlFadeOut { get; set; }
		public bool HasOverlapIn { get; set; }
		public bool HasOverlapOut { get; set; }

		/// <summary>
		/// Timeline to clip media time. Example: TlRecIn 40, TlMarkIn 5 and a position of 42 give
		/// 7.
		/// </summary>
		private MTime GetPosInClip(MTime posInTimeline) { return posInTimeline - TlRecIn + TlMarkIn; }
		/// <summary>
		/// Timeline time relative to the clip's record start. Example: TlRecIn 40 and a position of
		/// 42 give 2.
		/// </summary>
		private MTime GetPosInClipRel(MTime posInTimeline) { return posInTimeline - TlRecIn; }
		
		/// <summary>
		/// Computes the visible range, the marks and the fade boundaries. bInitial also sets the
		/// player range, the timeline values and the marks. Timeline clips in an editor mode use
		/// timeline time and return early. Other track clips use clip media time with overlaps.
		/// Media clips use their in and out points inside the whole media range.
		/// </summary>
		public void UpdateRange(bool bInitial)
		{
			if (Source != null)
			{
				if (!IsMediaClip)
				{
					if (IsEffectEditorMode || IsTransitionInOrOutMode)
					{
						// Get the content range with overlaps and overtime
						UInt32 Idx = _ParentTrack.GetClipIndex(Source.ObjectId);
						MTime overlapIn = _ParentTrack.GetOverlapIn(Idx);
						MTime overlapOut = _ParentTrack.GetOverlapOut(Idx);

						// here we get the correct value for a clip in a normal track
						// In places where no overlap or a transition is on the clip, we get the overlaps
						MTime MarkInWithOverlap = _ParentTrack.GetMarkIn(Idx);
						MTime MarkOutWithOverlap = _ParentTrack.GetMarkOut(Idx);

						// here we get the correct clip media range without over- and under-lapp
						MTime recIn = _ParentTrack.GetRecIn(Idx);
						MTime recOut = _ParentTrack.GetRecIn(Idx) + _ParentTrack.GetDuration(Idx);

						// here we get the correct clip limits
						MTime _realMarkIn = MarkInWithOverlap - overlapIn;
						// The real limits widen the track's mark and record range by the overlaps
						// on each side.
						MTime _realMarkOut = MarkOutWithOverlap + overlapOut;

						MTime _realRecIn = recIn - overlapIn;
						MTime _realRecOut = recOut + overlapOut;

						// this should get replaced with the fade durations on this track
						MTime _fadeIn = _ParentTrack.GetRecFadeIn(Idx) - overlapIn;
						// Example without overlaps: recIn 20 and a track fade-in end of 22 give
						// TlFadeIn 22, an intro of 2 s.
						MTime _fadeOut = _ParentTrack.GetRecFadeOut(Idx) + overlapOut;

						if (bInitial)
						{
							M_BaseCE.Player.Start = _realRecIn;
							M_BaseCE.Player.End = _realRecOut;
							M_BaseCE.Player.Refresh(true);

							TlMarkIn = _realMarkIn;
							TlMarkOut = _realMarkOut;
							TlRecIn = _realRecIn;
							TlRecOut = _realRecOut;
							MarkIn = _realRecIn;
							MarkOut = _realRecOut;

							M_Transport.Range_Start = _realRecIn;
							M_Transport.Range_End = _realRecOut;
						}

						HasOverlapIn = !(overlapIn == MTime.Zero);
						HasOverlapOut = !(overlapOut == MTime.Zero);

						// With an overlap the fade boundary sits on the record edge itself, so the
						// intro or extro is zero and HasFadeIn or HasFadeOut is false.
						if (HasOverlapIn)
							TlFadeIn = recIn;
						else
							TlFadeIn = _fadeIn;

						if (HasOverlapOut)
							TlFadeOut = recOut;
						else
							TlFadeOut = _fadeOut;

						UpdateSectionProperties();

						// StartPos and EndPos notify and reset the scale on every assignment, so
						// outside the initial pass they are written only when the value changed.
						if (bInitial || StartPos != _realRecIn)
							StartPos = _realRecIn;

						if (bInitial || EndPos != _realRecOut)
							EndPos = _realRecOut;

						if (bInitial)
							ScaleValue = Duration;

						return;
					}
				}

				// Get the clip's range
				if (_iClip == null)
					return;

				MTime realMarkIn = _iClip.ClipIn;
				MTime realMarkOut = _iClip.ClipOut;

				if (!IsMediaClip)
				{
					UInt32 Idx = _ParentTrack.GetClipIndex(Source.ObjectId);
					MTime overlapIn = _ParentTrack.GetOverlapIn(Idx);
					MTime overlapOut = _ParentTrack.GetOverlapOut(Idx);

					realMarkIn = _ParentTrack.GetMarkIn(Idx) - overlapIn;
					realMarkOut = _ParentTrack.GetMarkOut(Idx) + overlapOut;
				}

				if (bInitial)
				{
					if (!IsMediaClip)
					{
						M_BaseCE.Player.Start = realMarkIn;
						M_BaseCE.Player.End = realMarkOut;
						M_BaseCE.Player.Refresh(true);
						StartPos = realMarkIn;
						EndPos = realMarkOut;

					
						M_Transport.Range_Start = realMarkIn;
						M_Transport.Range_End = realMarkOut;

						// Zeroing the timeline values makes GetPosInClip and GetPosInClipRel
						// return their input unchanged for track clips outside the editor modes.
						TlMarkIn = TlRecIn = 0;
						TlMarkOut = TlRecOut = 0;

						
						MarkIn = GetPosInClipRel(realMarkIn);
						MarkOut = GetPosInClipRel(realMarkOut);
					}
					else
					{
						// A media clip can be trimmed anywhere in its media, so the player and the
						// visible range span the whole media while the marks show the clip's in
						// and out.
						MTime min = Source.GetMediaStart();
						MTime max = Source.GetMediaEnd();
						M_BaseCE.Player.Start = min;
						M_BaseCE.Player.End = max;
						StartPos = min;
						EndPos = max;

						TlRecIn = TlMarkIn = MarkIn = realMarkIn;
						TlRecOut = TlMarkOut = MarkOut = realMarkOut;
					}
				}

				// When the new in point lies after the current out point, the out point is written
				// first, so MarkIn is never set past MarkOut.
				if (realMarkIn > MarkOut)
				{
					MarkOut = realMarkOut;
					MarkIn = realMarkIn;
				}
				else
				{
					MarkIn = realMarkIn;
					MarkOut = realMarkOut;
				}

				ScaleValue = Duration;
			}
		}

		/// <summary>
		/// Sets the media clip's in and out points through a command and returns whether it ran;
		/// track clips always return false. Each assigned mark is kept at least one frame from the
		/// other and inside StartPos..EndPos. In simulation the transport jumps to the mark being
		/// dragged.
		/// </summary>
		public bool SetClipInOutImpl(MTime ClipIn, MTime ClipOut, bool Simulation)
		{
			if (IsMediaClip)
			{
				ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
				if (pCommandRegistry == null)
					return false;

				ISourceSetClipInOutCommand pSetClipInOutCommand = pCommandRegistry.CreateCommand<ISourceSetClipInOutCommand>();
				pSetClipInOutCommand.SourceId = Source.ObjectId;

				if (ClipIn.IsAssigned)
				{
					// Example with 0.04 s frames and EndPos 10: ClipIn 9.99 and MarkOut 10 are
					// less than a frame apart, so ClipOut becomes min(10.03, 10) = 10, and ClipIn
					// is capped at 10 - 0.04 = 9.96 when the transport frame length is 0.04 s.
					MTime _ClipOut = ClipOut.IsAssigned ? ClipOut : MarkOut;
					if (_ClipOut - ClipIn < VideoFormat.FrameLength)
						pSetClipInOutCommand.ClipOut = new MTime(Math.Min((double)(ClipIn + VideoFormat.FrameLength), (double)EndPos));
					else
						pSetClipInOutCommand.ClipOut = _ClipOut;

					pSetClipInOutCommand.ClipIn = new MTime(Math.Min((double)ClipIn, (double)(EndPos - M_Transport.FrameLength)));

					if (Simulation)
						M_Transport.Position = ClipIn;
				}

				// When both marks are assigned, this branch runs last and its ClipIn and ClipOut
				// win.
				if (ClipOut.IsAssigned)
				{
					MTime _ClipIn = ClipIn.IsAssigned ? ClipIn : MarkIn;
					// A new out point closer than one frame to the in point pulls the in point
					// back to one frame earlier, but not before StartPos.
					if (ClipOut - _ClipIn < VideoFormat.FrameLength)
						pSetClipInOutCommand.ClipIn = new MTime(Math.Max((double)StartPos, (double)(ClipOut - VideoFormat.FrameLength)));
					else
						pSetClipInOutCommand.ClipIn = _ClipIn;

					pSetClipInOutCommand.ClipOut = new MTime(Math.Max((double)(StartPos + VideoFormat.FrameLength), (double)ClipOut));

					if (Simulation)
						M_Transport.Position = ClipOut;
				}

				pSetClipInOutCommand.Simulate = Simulation;

				if (pSetClipInOutCommand.CanDo() &&
					CommandSequence.TryLockContext(pSetClipInOutCommand, 0))
					return DoCommandExecute(pSetClipInOutCommand, Simulation);
			}

			return false;
		}

		public MTime PositionInClip
		{
			get
			{
				return GetPosInClip(Position);
			}
		}

		public MTime PositionInClipRel
		{
			get
			{
				return GetPosInClipRel(Position);
			}
		}

		// Position
		private MTime _position = MTime.Zero;
		/// <summary>
		/// Setting the position also moves the preview window. While scrubbing it is centered on
		/// the position; otherwise it moves only when the position leaves it. It is then kept
		/// inside StartPos..EndPos - PreviewTimeSpan.
		/// </summary>
		public MTime Position
		{
			get
			{
				return _position;
			}
			set
			{
				_position = value;

				OnPropertyChanged("Position");
				OnPropertyChanged("PositionInClip");
				OnPropertyChanged("PositionInClipRel");

				// Update the Preview Position respectively
				double _preview_start = 0.0;
				// Example with a 10 s window at 20..30: a position of 33 starts the window at 33,
				// and a position of 15 starts it at 5; while scrubbing, 33 starts it at 28.
				if (M_Transport.IsScrubbing)
					_preview_start = (_position.Seconds - (PreviewTimeSpan / 2.0));
				else
					if (_position.Seconds < PreviewPosition)
						_preview_start = _position.Seconds - PreviewTimeSpan;
					else
						if (_position.Seconds > PreviewPosition + PreviewTimeSpan)
							_preview_start = _position.Seconds;
						else
							_preview_start = PreviewPosition;

				// Check bounds
				if (_preview_start < StartPos.Seconds)
					_preview_start = StartPos.Seconds;

				// The upper clamp runs after the lower one, so it wins when the range is shorter
				// than the window. ResetScale caps the window at Duration, so this case leaves the
				// start at StartPos.
				if (_preview_start > ((EndPos.Seconds) - PreviewTimeSpan))
					_preview_start = ((EndPos.Seconds) - PreviewTimeSpan);

				PreviewPosition = _preview_start;
			}
		}

		private MTime _startPos = MTime.Zero;
		public MTime StartPos
		{
			get
			{
				return _startPos;
			}
			set
			{
				// An infinite value is stored as zero. Each assignment updates the scenes and
				// resets the visible scale, even when the value is unchanged.
				_startPos = value.IsInfinity ? 0 : value;
				Scenes.StartPos = _startPos;

				OnPropertyChanged("StartPos");
				OnPropertyChanged("Duration");

				ResetScale();
			}
		}

		private MTime _endPos = MTime.Zero;
		public MTime EndPos
		{
			get
			{
				return _endPos;
			}
			set
			{
				_endPos = value.IsInfinity ? 0 : value;
				Scenes.EndPos = _endPos;

				OnPropertyChanged("EndPos");
				OnPropertyChanged("Duration");

				ResetScale();
			}
		}

		/// <summary>
		/// Shows the whole range and sizes the preview window to at most 10 s. Example: a 4 s range
		/// gives a 4 s window.
		/// </summary>
		private void ResetScale()
		{
			VisibleStartTimeValue = StartPos;
			VisibleTimespanValue = (EndPos - StartPos);
			PreviewTimeSpan = Math.Min((double)Duration, 10.0);
		}

		private double _ScaleValue = 100;
		public double ScaleValue
		{
			get
			{
				return _ScaleValue;
			}
			set
			{
				if (_ScaleValue != value)
				{
					_ScaleValue = value;
					OnPropertyChanged("ScaleValue");
				}
			}
		}

		public double VisibleStartTimeInClipRel
		{
			get
			{
				return GetPosInClipRel(VisibleStartTimeValue);
			}
		}

		public double VisibleStartTimeInClip
		{
			get
			{
				return GetPosInClip(VisibleStartTimeValue);
			}
		}

		private double _VisibleStartTimeValue;
		public double VisibleStartTimeValue
		{
			get
			{
				return _VisibleStartTimeValue;
			}
			set
			{
				if (_VisibleStartTimeValue != value)
				{
					_VisibleStartTimeValue = value;
					OnPropertyChanged("VisibleStartTimeValue");

					OnPropertyChanged("VisibleStartTimeInClip");
					OnPropertyChanged("VisibleStartTimeInClipRel");
				}
			}
		}

		private double _VisibleTimespanValue;
		public double VisibleTimespanValue
		{
			get
			{
				return _VisibleTimespanValue;
			}
			set
			{
				if (_VisibleTimespanValue != value)
				{
					_VisibleTimespanValue = value;
					OnPropertyChanged("VisibleTimespanValue");
				}
			}
		}

		private double _PreviewPosition = 0.0;
		public double PreviewPosition
		{
			get
			{
				return _PreviewPosition;
			}
			set
			{
				if (_PreviewPosition != value)
				{
					_PreviewPosition = value;
					OnPropertyChanged("PreviewPosition");
					OnPropertyChanged("PreviewPositionInClip");
				}
			}
		}

		public double PreviewPositionInClip
		{
			get
			{
				return GetPosInClip(PreviewPosition);
			}
		}

		private double _PreviewTimeSpan = 10.0;
		public double PreviewTimeSpan
		{
			get
			{
				return _PreviewTimeSpan;
			}
			set
			{
				if (_PreviewTimeSpan != value)
				{
					_PreviewTimeSpan = value;
					OnPropertyChanged("PreviewTimeSpan");
				}
			}
		}

		public override MTime Duration
		{
			get
			{
				return (MTime)_endPos - (MTime)_startPos;
			}
		}

		/// <summary>
		/// Both clip-relative marks map the transport's timeline marks through GetPosInClip.
		/// </summary>
		public MTime MarkInClipRel
		{
			get { return GetPosInClip(M_Transport.MarkIn); }
		}

		public MTime MarkOutClipRel
		{
			get { return GetPosInClip(M_Transport.MarkOut); }
		}

		public MTime MarkIn
		{
			get
			{
				return M_Transport.MarkIn;
			}
			set
			{
				M_Transport.MarkIn = value;
			}
		}

		public MTime MarkOut
		{
			get
			{
				return M_Transport.MarkOut;
			}
			set
			{
				M_Transport.MarkOut = value;
			}
		}

		/// <summary>
		/// Unassigned when either mark is unassigned.
		/// </summary>
		public MTime DurationInOut
		{
			get
			{
				MTime temp = M_Transport.MarkOut;
				if (temp.IsUnassigned || M_Transport.MarkIn.IsUnassigned) return MTime.Unassigned;
				return (M_Transport.MarkOut - M_Transport.MarkIn);
			}
		}

		/// <summary>
		/// Numeric form for bindings: 0 when a mark is unassigned or the difference is infinite.
		/// </summary>
		public double DurationInOutValue
		{
			get
			{
				if (M_Transport.MarkOut.IsUnassigned || M_Transport.MarkIn.IsUnassigned)
					return 0.0;

				MTime tTime = M_Transport.MarkOut - M_Transport.MarkIn;
				if (double.IsInfinity(tTime.Seconds)) return 0.0;
				return (M_Transport.MarkOut - M_Transport.MarkIn).Seconds;
			}
		}

		#endregion

		#region Manage Options Services
		/// <summary>
		/// Sized for the two peak values used by the level meter.
		/// </summary>
		private AudioMeterLevels _AudioLevels = new AudioMeterLevels(new double[2]);
		public AudioMeterLevels AudioLevels
		{
			get
			{
				return _AudioLevels;
			}
			set
			{
				_AudioLevels = value;
				OnPropertyChanged("AudioLevels");
			}
		}

		/// <summary>
		/// Sized for the 32 bands the PeaksFA handler fills.
		/// </summary>
		private AudioMeterLevels _Spectrum = new AudioMeterLevels(new double[32]);
		public AudioMeterLevels Spectrum
		{
			get
			{
				return _Spectrum;
			}
			set
			{
				_Spectrum = value;
				OnPropertyChanged("Spectrum");
			}
		}

		// Method to toggle audio on and off
		private ModelCommand _toggleAudioCmd;
		public ICommand ToggleAudioCommand
		{
			get
			{
				return _toggleAudioCmd;
			}
		}

		private void ExecuteToggleAudio(Object parameter)
		{
			M_BaseCE.Mute = !M_BaseCE.Mute;
		}

		private IWaveData _WavData;
		public IWaveData WavData
		{
			get
			{
				return _WavData;
			}
			// DurationInOutValue is raised too, so views that draw the waveform against the mark
			// range refresh together.
			set
			{
				_WavData = value;
				OnPropertyChanged("WavData");
				OnPropertyChanged("DurationInOutValue");
			}
		}
		#endregion

		#region Transport
		public ITransportModel M_Transport;

		public TransportModel Transport
		{
			get
			{
				return M_Transport as TransportModel;
			}
			set
			{
				OnPropertyChanged("Transport");
			}
		}
		#endregion

		#region Playing
		private bool _IsPlaying = false;
		public bool IsPlaying
		{
			get
			{
				return _IsPlaying;
			}
			set
			{
				// When playback stops at the end, the player is rewound to its start so the next
				// play begins there.
				_IsPlaying = value;
				if (!_IsPlaying && Transport != null && Transport.IsPlayerAtEndPos)
				{
					Transport.Player.Position = Transport.Player.Start;
				}
				OnPropertyChanged("IsPlaying");
			}
		}
		#endregion

		#region Manage the View Mode
		bool _bVideoMode = true;
		public bool bVideoMode
		{
			get
			{
				return _bVideoMode;
			}
			// A real change rebuilds the library categories and filter, clears all four
			// selections, rebuilds the effect stack and editor, and then raises the properties and
			// ViewModeChanged, which depend on the mode.
			set
			{
				if (value != _bVideoMode)
				{
					_bVideoMode = value;
					RebuildFxCategories();
					SetEffectLibFilter();

					OnPropertyChanged("bVideoMode");

					SelectedCorrectionIdx = -1;
					SelectedSourceEffectIdx = -1;
					SelectedEffectIdx = -1;
					SelectedPropertyOverridesIdx = -1;

					// Rebuild fx list
					RebuildFxStack();

					// Refresh Editor
					RebuildEffectEditor();

					// Manage Effect Categories
					OnPropertyChanged("EffectCategories");

					// Manage Compact View (Video only)
					UpdateCompactLibrary();

					// Raise events for enabled stuff;
					if (ViewModeChanged != null)
						ViewModeChanged(this);

					OnPropertyChanged("AllowZooming");

					OnPropertyChanged("IsMonitoringDisabled");
				}
			}
		}
		#endregion

		#region Manage the Scenes
		public ScenesList _Scenes = new ScenesList();
		public ScenesList Scenes
		{
			get
			{
				return _Scenes;
			}
		}

		/// <summary>
		/// Frames per second from the frame length; 0 when the length is unassigned or not
		/// positive. Example: 0.04 s frames give 25.
		/// </summary>
		public double FrameRate
		{
			get
			{
				if (VideoFormat.FrameLength.IsAssigned && VideoFormat.FrameLength > 0)
					return 1.0 / VideoFormat.FrameLength;
				return 0.0;
			}
		}

		public MarkerList _Markers = new MarkerList();
		/// <summary>
		/// The frame rate is pushed into the list on every read, so it follows VideoFormat changes.
		/// </summary>
		public MarkerList Markers
		{
			get
			{
				_Markers.FrameRate = FrameRate;
				return _Markers;
			}
		}

		#endregion

		#region Manage the Asset and Thumb Sources
		private MTime _InitialPos = MTime.Zero;
		/// <summary>
		/// Created signaled; Shutdown waits on it before tearing down.
		/// </summary>
		EventWaitHandle eLastCommandExecuted = new EventWaitHandle(true, EventResetMode.ManualReset);

		IImageSource _ThumbnailSource;
		public IImageSource ThumbnailSource
		{
			get
			{
				return _ThumbnailSource;
			}
			set
			{
				if (value != _ThumbnailSource)
				{
					_ThumbnailSource = value;
					OnPropertyChanged("ThumbnailSource");
				}
			}
		}
		#endregion

		#region Source and Category
		/// <summary>
		/// True only for a source in the video category whose clip duration is finite; a source
		/// without a clip interface counts as no video.
		/// </summary>
		public bool IsVideo
		{
			get
			{
				bool sourceVideo = false;
				if (Source != null)
				{
					ICategories cat = Source.As<ICategories>();
					if (cat != null)
					{
						IBaseClip pBClip = Source.As<IBaseClip>();
						sourceVideo = ((cat.Categories & SourceCategories.Video) != 0) && pBClip != null && !pBClip.ClipDuration.IsInfinity;
					}
				}
				return sourceVideo;
			}
		}

		/// <summary>
		/// Same rule as IsVideo, for the audio category.
		/// </summary>
		public bool HasAudio
		{
			get
			{
				bool sourceAudio = false;
				if (Source != null)
				{
					ICategories cat = Source.As<ICategories>();
					if (cat != null)
					{
						IBaseClip pBClip = Source.As<IBaseClip>();
						sourceAudio = ((cat.Categories & SourceCategories.Audio) != 0) && pBClip != null && !pBClip.ClipDuration.IsInfinity;
					}
				}
				return sourceAudio;
			}
		}

		/// <summary>
		/// Returns the audio info at time zero, or a default value when there is no source.
		/// </summary>
		public AudioSourceInfo AudioSourceInfo
		{
			get
			{
				AudioSourceInfo AI = new AudioSourceInfo();
				if (Source != null)
					Source.GetAudioSourceInfo((MTime)0.0, out AI);
				return AI;
			}
		}
		#endregion

		#region Reset Command
		private StateModelCommand _ResetAllCommand;
		public ICommand ResetAllCommand
		{
			get
			{
				return _ResetAllCommand;
			}
		}

		/// <summary>
		/// Resets every source effect of the clip through a command run on _CommandSequence.
		/// </summary>
		private void ResetAllCommandExecute(object Parameter)
		{
			EffectCollectionHandler.ResetAllEffects(Source, EffectUsage.SourceEffect, _CommandSequence);
		}
		#endregion

		#region In & Out Marks Commands
		private ModelCommand _SetMarkInCommand;
		public ICommand SetMarkInCommand
		{
			get
			{
				return _SetMarkInCommand;
			}
		}

		/// <summary>
		/// Both mark commands use the current timeline Position and leave the other mark
		/// unassigned.
		/// </summary>
		public void SetMarkInCommandExecute(object Parameter)
		{
			SetClipInOutImpl(Position, MTime.Unassigned, false);
		}

		private ModelCommand _SetMarkOutCommand;
		public ICommand SetMarkOutCommand
		{
			get
			{
				return _SetMarkOutCommand;
			}
		}

		public void SetMarkOutCommandExecute(object Parameter)
		{

			SetClipInOutImpl(MTime.Unassigned, Position, false);
		}
		#endregion

		private ModelCommand _ToggleMarkerCommand;
		public ICommand ToggleMarkerCommand
		{
			get
			{
				return _ToggleMarkerCommand;
			}
		}

		/// <summary>
		/// Removes the marker under the playhead if there is one, otherwise adds one there.
		/// </summary>
		public void ToggleMarkerCommandExecute(object Parameter)
		{
			if (Markers.Properties.IsMarkerUnderPlayhead)
				DeleteMarker();
			else
				AddMarker();
		}

		private bool CanToggleMarkerCommandExecute(object parameter)
		{
			IPixieHandler _pixieHandler = PublicInterface.Get<IPixieHandler>();
			return (_pixieHandler == null || _pixieHandler.IsFeatureEnabled(PixieFeatureenum.ClipMarker));
		}

		private ModelCommand _SaveEffectCompositionCommand;
		public ModelCommand SaveEffectCompositionCommand
		{
			get
			{
				return _SaveEffectCompositionCommand;
			}
		}

		/// <summary>
		/// Builds a composition from the current effects of the active media type, lets the user
		/// save it, and then rebuilds the categories so the new composition shows up.
		/// </summary>
		public void SaveEffectCompositionCommandExecute(object Parameter)
		{
			EffectCompositionModel pECModel = new EffectCompositionModel("", Effects);
			pECModel.BagFromEffects(bVideoMode ? SourceCategories.Video : SourceCategories.Audio);
			EffectCompositionSaveDialog.RunDialog(pECModel);

			RebuildFxCategories();
		}

		public bool SaveEffectCompositionCommandCanExecute(object Parameter)
		{
			return EffectsActive;
		}

		public IBasePlayerModel M_BaseCE { get; set; }

		public override event System.Action<Object> ViewModeChanged;

		/// <summary>
		/// Zooming needs the base permission, no active operator tool, video mode, no snapshot
		/// preparation and no stereo hardware playback.
		/// </summary>
		public override Boolean AllowZooming
		{
			get
			{
				return base.AllowZooming && !_disableZoom && bVideoMode && !IsPreparingSnapshot && !Is3DPlaybackMode;
			}
		}

		bool _ShowDuration;
		public bool ShowDuration
		{
			get
			{
				return _ShowDuration;
			}
			set
			{
				if (_ShowDuration != value)
				{
					_ShowDuration = value;
					OnPropertyChanged("ShowDuration");
				}
			}
		}

		bool _is3DPlaybackMode;
		public bool Is3DPlaybackMode
		{
			get { return _is3DPlaybackMode; }
			set
			{
				if (_is3DPlaybackMode == value) return;
				_is3DPlaybackMode = value;
				OnPropertyChanged("Is3DPlaybackMode");
			}
		}

		public override bool ShowVAswitch
		{
			get
			{
				return true;
			}
		}

		public string PART_DownButtonToolTipText
		{
			get
			{
				return StringTranslator.GetString("MediaEditor.SubEditors.AV.ClipEditor.LeftKeyframeToolTip");
			}
		}

		public string PART_UpButtonToolTipText
		{
			get
			{
				return StringTranslator.GetString("MediaEditor.SubEditors.AV.ClipEditor.RightKeyframeToolTip");
			}
		}

		bool _updateFadeIn = false;
		/// <summary>
		/// Rebuilds the editor when a fade-in appears while no transition is being edited; turning
		/// the flag off does nothing else.
		/// </summary>
		bool UpdateFadeInEffectProperty
		{
			get { return _updateFadeIn; }
			set
			{
				if (_updateFadeIn != value)
				{
					_updateFadeIn = value;
					if (_updateFadeIn && TransitionEditor != null && TransitionEditor.TheTransition == null)
						this.RebuildEffectEditor();
				}
			}
		}

		bool _updateFadeOut = false;
		bool UpdateFadeOutEffectProperty
		{
			get { return _updateFadeOut; }
			set
			{
				if (_updateFadeOut != value)
				{
					_updateFadeOut = value;
					if (_updateFadeOut && TransitionEditor != null && TransitionEditor.TheTransition == null)
						this.RebuildEffectEditor();
				}
			}
		}

		/// <summary>
		/// A fade-in exists only without an overlap and with a positive intro; the fade-out rule
		/// mirrors it.
		/// </summary>
		public override bool HasFadeIn
		{
			get { return (!HasOverlapIn && IntroDuration > 0); }
		}

		public override bool HasFadeOut
		{
			get { return (!HasOverlapOut && ExtroDuration > 0); }
		}

		/// <summary>
		/// A fade is adjustable only in its own transition mode and only when no overlap fixes it;
		/// the opacity below dims a non-adjustable fade to 0.6.
		/// </summary>
		public bool AdjustFadeIn
		{
			get { return !HasOverlapIn && IsTransitionInMode; }
		}

		public bool AdjustFadeOut
		{
			get { return !HasOverlapOut && IsTransitionOutMode; }
		}

		public double OpacityFadeIn
		{
			get { return AdjustFadeIn ? 1.0 : 0.6; }
		}

		public double OpacityFadeOut
		{
			get { return AdjustFadeOut ? 1.0 : 0.6; }
		}

		/// <summary>
		/// The section properties split the record range at the fade boundaries. Example: record
		/// 20..32 with fades at 22 and 29 gives an intro of 2, an emphasis of 7 and an extro of 3.
		/// </summary>
		public double IntroStartTime { get { return TlRecIn; } }
		public double IntroDuration { get { return TlFadeIn - TlRecIn; } }

		public double EmphasisStartTime { get { return TlFadeIn; } }
		public double EmphasisDuration { get { return TlFadeOut - TlFadeIn; } }

		public double ExtroStartTime { get { return TlFadeOut; } }
		public double ExtroDuration { get { return TlRecOut - TlFadeOut; } }

		/// <summary>
		/// Notifies every property derived from the timeline fade values.
		/// </summary>
		private void UpdateSectionProperties()
		{
			OnPropertyChanged("AdjustFadeIn");
			OnPropertyChanged("AdjustFadeOut");

			OnPropertyChanged("OpacityFadeIn");
			OnPropertyChanged("OpacityFadeOut");

			// Time display
			OnPropertyChanged("IntroStartTime");
			OnPropertyChanged("IntroDuration");

			OnPropertyChanged("EmphasisStartTime");
			OnPropertyChanged("EmphasisDuration");

			OnPropertyChanged("ExtroStartTime");
			OnPropertyChanged("ExtroDuration");

			OnPropertyChanged("CanTransitionInMode");
			OnPropertyChanged("CanTransitionInModeOpacity");
			OnPropertyChanged("CanTransitionOutMode");
			OnPropertyChanged("CanTransitionOutModeOpacity");
			OnPropertyChanged("ShowTransitionProperty");
		}

		/// <summary>
		/// Sets a fade length on the clip's track through a sequence command in overwrite mode.
		/// bChanging makes it a simulation. Nothing happens if the clip is not found in the parent
		/// sequence, and exceptions from Execute are swallowed.
		/// </summary>
		private void InvokeTransitionUpdate(TransitionType type, MTime duration, bool bChanging)
		{
			ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (pCommandRegistry == null)
				return;

			ISequenceSetTransitionDurationCommand pSetTransitionDurCommand = pCommandRegistry.CreateCommand<ISequenceSetTransitionDurationCommand>();
			if (pSetTransitionDurCommand == null)
				return;

			uint trackIndex, objectIndex;
			if (!_ParentSequence.GetTrackAndIndex(Source.ObjectId, out trackIndex, out objectIndex))
				return;

			pSetTransitionDurCommand.ObjectIndex = objectIndex;
			pSetTransitionDurCommand.TrackIndex = trackIndex;

			pSetTransitionDurCommand.Type = type;
			pSetTransitionDurCommand.Duration = duration;
			pSetTransitionDurCommand.Simulate = bChanging;

			pSetTransitionDurCommand.SetEditMode(SequenceEditMode.Overwrite);
			pSetTransitionDurCommand.SetSequence(_ParentSequence.ObjectId);

			try { _CommandSequence.Execute(pSetTransitionDurCommand); }
			catch
			{ }
		}

		/// <summary>
		/// Moves the fade-in boundary into [TlRecIn, TlFadeOut], snaps it to the transport frame
		/// and sends the fade length. Example: a start of 18 with TlRecIn 20 becomes 20, a length
		/// of 0.
		/// </summary>
		public void UpdateFadeIn(MTime start, bool bChanging)
		{
			if (start < TlRecIn) start = TlRecIn;
			if (start > TlFadeOut)
				start = TlFadeOut;
			start = start.Align((double)M_Transport.FrameLength);

			TlFadeIn = start;
			InvokeTransitionUpdate(TransitionType.FadeIn, start - TlRecIn, bChanging);

			UpdateSectionProperties();
		}

		/// <summary>
		/// The argument is measured from the fade-in boundary, not from the end. Example: TlFadeIn
		/// 22, duration 5 and TlRecOut 32 give an end of 27 and a fade-out length of 5. The end is
		/// kept inside [TlFadeIn, TlRecOut].
		/// </summary>
		public void UpdateFadeOut(MTime duration, bool bChanging)
		{
			MTime end = (TlFadeIn + duration);
			if (end > TlRecOut) end = TlRecOut;
			if (end < TlFadeIn) end = TlFadeIn;
			end = end.Align((double)M_Transport.FrameLength);

			TlFadeOut = end;
			InvokeTransitionUpdate(TransitionType.FadeOut, TlRecOut - end, bChanging);

			UpdateSectionProperties();
		}

		/// <summary>
		/// Places a transition of the given operator and preset on the clip's fade side through a
		/// sequence command. It is a simulation unless bCommit is set. Nothing happens if the clip
		/// is not found in the parent sequence.
		/// </summary>
		private void InvokeTransitionApply(TransitionType type, OperatorId effectId, int presetid, MTime defaultDuration, bool bCommit)
		{
			ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (pCommandRegistry == null)
				return;

			ISequenceSetTransitionCommand pSetTransitionCommand = pCommandRegistry.CreateCommand<ISequenceSetTransitionCommand>();
			if (pSetTransitionCommand == null)
				return;

			uint trackIndex, objectIndex;
			if (!_ParentSequence.GetTrackAndIndex(Source.ObjectId, out trackIndex, out objectIndex))
				return;

			pSetTransitionCommand.EngGuid = effectId.Engine;
			pSetTransitionCommand.FxGuid = effectId.Operator;
			pSetTransitionCommand.UiGuid = effectId.UI;
			pSetTransitionCommand.PresetID = presetid;

			pSetTransitionCommand.ObjectIndex = objectIndex;
			pSetTransitionCommand.TrackIndex = trackIndex;

			pSetTransitionCommand.Type = type;

			MTime pDefDuration;
			// When no fade exists yet, the boundary equals the record edge and the supplied
			// default length is used; otherwise the existing fade length is kept.
			if (IsTransitionInMode)
			{
				if (TlFadeIn == TlRecIn)
					pDefDuration = defaultDuration;
				else
					pDefDuration = TlFadeIn - TlRecIn;
			}
			else
			{
				if (TlFadeOut == TlRecOut)
					pDefDuration = defaultDuration;
				else
					pDefDuration = TlRecOut - TlFadeOut;
			}

			pSetTransitionCommand.DefaultDuration = pDefDuration.Aligned((double)M_Transport.FrameLength);
			pSetTransitionCommand.Simulate = !bCommit;

			pSetTransitionCommand.SetEditMode(SequenceEditMode.Overwrite);
			pSetTransitionCommand.SetSequence(_ParentSequence.ObjectId);

			try { _CommandSequence.Execute(pSetTransitionCommand); }
			catch { }
		}

		/// <summary>
		/// The default length comes from the project settings, or zero when they are unavailable;
		/// the side follows the current transition mode.
		/// </summary>
		protected override void AddTransition(OperatorId effectId, int presetid, bool bCommit)
		{
			MTime defDuration = 0.0;
			IProjectSettingsInspectorControlPanelModel iPSICPM = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
			if (iPSICPM != null)
				defDuration = (MTime)(double)iPSICPM.DefaultTransitionsDuration;

			TransitionType type = IsTransitionInMode ? TransitionType.FadeIn : TransitionType.FadeOut;

			InvokeTransitionApply(type, effectId, presetid, defDuration, bCommit);
		}

		public void SplitScene()
		{
			Scenes_AddScene(Scenes.ConvertPosition(PositionInClip, false));
		}

		// Event Handlers
		protected void Scenes_AddScene(MTime Pos)
		{
			if (Source != null)
			{
				ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
				if (pCommandRegistry == null)
					return;

				IAddClipSceneCommand pAddClipSceneCommand = pCommandRegistry.CreateCommand<IAddClipSceneCommand>();
				if (pAddClipSceneCommand == null)
					return;

				pAddClipSceneCommand.SourceId = Source.ObjectId;
				MTime Start = Pos.Align((double)VideoFormat.FrameLength);
				pAddClipSceneCommand.SceneStart = Start;

				if (pAddClipSceneCommand.CanDo() &&
					CommandSequence.TryLockContext(pAddClipSceneCommand, 0))
					DoCommandExecute(pAddClipSceneCommand);
			}
		}

		/// <summary>
		/// Deletes the given scene indexes through a committed command.
		/// </summary>
		private void Scenes_DeleteScenes(object sender, SetDeleteEventArgs e)
		{
			if (Source != null)
			{
				ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
				if (pCommandRegistry == null)
					return;

				IDeleteClipScenesCommand pDeleteClipScenesCommand = pCommandRegistry.CreateCommand<IDeleteClipScenesCommand>();
				if (pDeleteClipScenesCommand == null)
					return;

				pDeleteClipScenesCommand.SourceId = Source.ObjectId;
				pDeleteClipScenesCommand.SetSceneIndexes(e.SceneIndexes);
				pDeleteClipScenesCommand.Simulate = false;

				if (pDeleteClipScenesCommand.CanDo() &&
					CommandSequence.TryLockContext(pDeleteClipScenesCommand, 0))
					DoCommandExecute(pDeleteClipScenesCommand);
			}
		}

		private bool scene_simulate;

		/// <summary>
		/// A drag without bCommit runs as a simulation; scene_simulate records that state before
		/// the command runs.
		/// </summary>
		private void Scenes_NewStartTime(object sender, SetNewStartTimeEventArgs e)
		{
			if (Source != null)
			{
				ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
				if (pCommandRegistry == null)
					return;

				IMoveClipSceneCommand pMoveClipSceneCommand = pCommandRegistry.CreateCommand<IMoveClipSceneCommand>();
				if (pMoveClipSceneCommand == null)
					return;

				pMoveClipSceneCommand.SourceId = Source.ObjectId;
				pMoveClipSceneCommand.SceneIdx = (UInt32)e.iSceneIdx;

				MTime newStart = new MTime(e.dNewStartTime);
				MTime start = newStart.Align((double)VideoFormat.FrameLength);
				pMoveClipSceneCommand.NewSceneStart = start;

				pMoveClipSceneCommand.Simulate = !e.bCommit;
				if (pMoveClipSceneCommand.CanDo())
				{
					scene_simulate = !e.bCommit;
					if (CommandSequence.TryLockContext(pMoveClipSceneCommand, 0))
						DoCommandExecute(pMoveClipSceneCommand);
				}
			}
		}

		/// <summary>
		/// Hides or shows one scene through a command.
		/// </summary>
		private void Scenes_NewIsHidden(object sender, SetNewIsHiddenEventArgs e)
		{
			ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (pCommandRegistry == null)
				return;

			IHideClipSceneCommand pHideClipSceneCommand = pCommandRegistry.CreateCommand<IHideClipSceneCommand>();
			if (pHideClipSceneCommand == null)
				return;

			pHideClipSceneCommand.SourceId = Source.ObjectId;
			pHideClipSceneCommand.SceneIdx = (UInt32)e.iSceneIdx;
			pHideClipSceneCommand.HideScene = e.IsHidden;

			if (pHideClipSceneCommand.CanDo() &&
				CommandSequence.TryLockContext(pHideClipSceneCommand, 0))
				DoCommandExecute(pHideClipSceneCommand);
		}

		/// <summary>
		/// Scene selection applies only when there are more than three scenes. Example: with three
		/// scenes any selection becomes -1.
		/// </summary>
		private void Scenes_NewSelectedScene(object sender, SetNewSelectedSceneEventArgs e)
		{
			if (Scenes.Count > 3)
				Scenes.SelectedScene = e.iSceneIdx;
			else
				Scenes.SelectedScene = -1;
		}

		/// <summary>
		/// Clears the selection and asks for the opposite of the current hiding state.
		/// </summary>
		public void ToggleHidingScenes()
		{
			Scenes.SelectedScene = -1;

			if (Source != null)
			{
				ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
				if (pCommandRegistry == null)
					return;

				IToggleHiddenClipScenesCommand pToggleHiddenClipScenesCommand = pCommandRegistry.CreateCommand<IToggleHiddenClipScenesCommand>();
				if (pToggleHiddenClipScenesCommand == null)
					return;

				pToggleHiddenClipScenesCommand.SourceId = Source.ObjectId;
				pToggleHiddenClipScenesCommand.HideScenes = !IsHidingScenes;
				pToggleHiddenClipScenesCommand.Simulate = false;

				if (pToggleHiddenClipScenesCommand.CanDo() &&
					CommandSequence.TryLockContext(pToggleHiddenClipScenesCommand, 0))
					DoCommandExecute(pToggleHiddenClipScenesCommand);
			}
		}

		private bool _ScenesMode = false;
		public bool ScenesMode
		{
			get
			{
				return _ScenesMode;
			}
			set
			{
				if (_ScenesMode != value)
				{
					_ScenesMode = value;
					OnPropertyChanged("ScenesMode");
				}
			}
		}

		public void ToggleScenes()
		{
			ScenesMode = !ScenesMode;
		}

		public void RehideScenes()
		{
			ICommandRegistry pCommandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (pCommandRegistry == null)
				return;

			IRehideClipScenesCommand pRehideClipScenesCommand = pCommandRegistry.CreateCommand<IRehideClipScenesCommand>();
			if (pRehideClipScenesCommand == null)
				return;

			pRehideClipScenesCommand.SourceId = Source.ObjectId;

			if (pRehideClipScenesCommand.CanDo() &&
				CommandSequence.TryLockContext(pRehideClipScenesCommand, 0))
				DoCommandExecute(pRehideClipScenesCommand);
		}

		private ISceneList _iSceneList;

		/// <summary>
		/// True when the source's scene list exists and has HiddenScenesEnabled false; false when
		/// there is no list.
		/// </summary>
		public bool IsHidingScenes
		{
			get
			{
				bool _enabled = false;
				if (_iSceneList != null)
				{
					_enabled = !_iSceneList.HiddenScenesEnabled;
				}
				return _enabled;
			}
		}

		/// <summary>
		/// Loads the scenes from the source's scene list, or clears them and forgets the list when
		/// the source has none.
		/// </summary>
		protected void UpdateScenes()
		{
			bool createNew = true;
			if (Source != null)
			{
				_iSceneList = Source.As<ISceneList>();
				if (_iSceneList != null)
				{
					Scenes.UpdateScenes(_iSceneList.Scenes);
					createNew = false;

					_Scenes.IsHidingScenes = IsHidingScenes;
					OnPropertyChanged("IsHidingScenes");
				}
			}

			if (createNew)
			{
				_iSceneList = null;
				Scenes.ClearScenes();
			}
		}
	}
}
