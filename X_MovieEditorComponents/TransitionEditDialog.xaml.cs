using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// A dialog for editing transitions between clips in a track of a sequence.
	/// </summary>
	public partial class TransitionEditDialog : BraverenWindow
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TransitionEditDialog"/> class.
		/// </summary>
		public TransitionEditDialog()
		{
			_editTransitionCommand = new ModelCommand(this.ExecuteEditTransition, this.CanExecuteEditTransition);
			_revertTransitionCommand = new ModelCommand(this.ExecuteRevertTransition, this.CanExecuteRevertTransition);
			_setTransitionDurationCommand = new ModelCommand(this.ExecuteSetTransitionDuration);
			_commitDialogCommand = new ModelCommand(this.ExecuteCommitDialog);
			_cancelDialogCommand = new ModelCommand(this.ExecuteCancelDialog);

			// The commands are created before InitializeComponent so the XAML bindings to them
			// find non-null instances when the window loads.
			InitializeComponent();
		}

		#region Dependency properties

		/// <summary>
		/// The image source representing the transition content.
		/// </summary>
		public static readonly DependencyProperty TransitionSourceProperty = DependencyProperty.Register(
			"TransitionSource",
			typeof(IImageSource),
			typeof(TransitionEditDialog));

		/// <summary>
		/// The duration of the selected transition.
		/// </summary>
		public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register(
			"TransitionDuration",
			typeof(MTime),
			typeof(TransitionEditDialog));

		/// <summary>
		/// The maximum duration of the clip containing the selected transition.
		/// </summary>
		public static readonly DependencyProperty MaxTransitionDurationProperty = DependencyProperty.Register(
			"MaxTransitionDuration",
			typeof(MTime),
			typeof(TransitionEditDialog));

		/// <summary>
		/// Various editors can register a CustomEditor for transitions. If so,
		/// then we will allow editing and provide an Edit button. Returns true if 
		/// the selected transition has a custom editor,
		/// </summary>
		public static readonly DependencyProperty CanEditTransitionProperty = DependencyProperty.Register(
			"CanEditTransition",
			typeof(bool),
			typeof(TransitionEditDialog));

		/// <summary>
		/// Not all transitions support reverse. It is only valid for DVE transitions.
		/// </summary>
		public static readonly DependencyProperty CanRevertTransitionProperty = DependencyProperty.Register(
			"CanRevertTransition",
			typeof(bool),
			typeof(TransitionEditDialog));

		/// <summary>
		/// Determines whether the selected transition is reverse or not. Only valid when CanRevert is
		/// true, as it is only for DVE transitions.
		/// </summary>
		public static readonly DependencyProperty RevertTransitionProperty = DependencyProperty.Register(
			"RevertTransition",
			typeof(bool),
			typeof(TransitionEditDialog));

		#endregion

		#region Properties

		/// <summary>
		/// Reverses the transition direction. Only enabled when CanRevertTransition is set to true.
		/// Pretty much only DVE transitions support Revert which flips the video in time and panning
		/// effects so that a double DVE transition ending in a pan off the screen to the right, is
		/// reversed to end in a pan off the screen to the left.
		///
		/// cbReverse is databound to CanRevertTransition, here we enable/disable this property so that
		/// we only set the reverse property when the DVE is reversable.
		/// </summary>
		public bool CanRevertTransition
		{
			get { return (bool)this.GetValue(CanRevertTransitionProperty); }
			set { this.SetValue(CanRevertTransitionProperty, value); }
		}

		/// <summary>
		/// Reverses the transition direction. Only enabled when CanRevertTransition is set to true.
		/// Pretty much only DVE transitions support Revert which flips the video in time and panning
		/// effects so that a double DVE transition ending in a pan off the screen to the right, is
		/// reversed to end in a pan off the screen to the left.
		/// </summary>
		public bool RevertTransition
		{
			get { return (bool)this.GetValue(RevertTransitionProperty); }
			set { this.SetValue(RevertTransitionProperty, value); }
		}

		/// <summary>
		/// "TransitionSource" DependencyProperty
		/// Shows the image of the transition for build-in and circle.
		/// </summary>
		public IImageSource TransitionSource
		{
			get { return (IImageSource)this.GetValue(TransitionSourceProperty); }
			set { this.SetValue(TransitionSourceProperty, value); }
		}

		/// <summary>
		/// "TransitionDuration" DependencyProperty
		/// </summary>
		public MTime TransitionDuration
		{
			get { return (MTime)this.GetValue(TransitionDurationProperty); }
			set { this.SetValue(TransitionDurationProperty, value); }
		}

		/// <summary>
		/// "MaxTransitionDuration" DependencyProperty
		/// </summary>
		public MTime MaxTransitionDuration
		{
			get { return (MTime)this.GetValue(MaxTransitionDurationProperty); }
			set { this.SetValue(MaxTransitionDurationProperty, value); }
		}

		/// <summary>
		/// "CanEditTransition" DependencyProperty
		/// </summary>
		public bool CanEditTransition
		{
			get { return (bool)this.GetValue(CanEditTransitionProperty); }
			set { this.SetValue(CanEditTransitionProperty, value); }
		}

		#endregion

		#region Commands

		/// <summary>
		/// Let the user edit the custom parameters of this DVE transition.
		/// Only enabled when cbCanEdit is set to true.
		/// </summary>
		public System.Windows.Input.ICommand EditTransitionCommand { get { return this._editTransitionCommand; } }
		void ExecuteEditTransition(object param)
		{
				var helper = new WindowInteropHelper(this);
				ID transitionId = _transitionType == TransitionType.FadeIn ? _track.GetFadeInId(_clipIndex) : _track.GetFadeOutId(_clipIndex);
				// The window handle lets the parameter editor open as a modal child of this
				// dialog.
				IOperatorProperty result = _player.EditModal(transitionId, _property.ID, helper.Handle);
				// result is only non-null if OK was pressed.
				if (result == null)
				{
					return;
				}

				ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
				if (commandRegistry == null)
				{
					return;
				}

				// Apply it to the effect
				IEffectPropertySetCommand effectPropertyCommand = commandRegistry.CreateCommand<IEffectPropertySetCommand>();
				if (effectPropertyCommand == null)
				{
					return;
				}


				effectPropertyCommand.EffectId = transitionId;
				// The duration from the time control is sent along with the new properties, so a
				// length typed but not yet applied with Set is saved here too.
				effectPropertyCommand.EffectDuration = (this.tcDuration.Time);		// When editing the transition, save the current duration in the command
				effectPropertyCommand.SetNewProp(result);
				try
				{
					// Executed through the same command sequence as the other edits, so Cancel can
					// undo it.
					_commandSequence.Execute(effectPropertyCommand);
				}
				catch
				{
					// Ignore any exceptions due to execution failure.
				}
		}

		bool CanExecuteEditTransition(object param)
		{
			// Can only edit transitions that have registered a custom editor to edit them
			return this.CanEditTransition;
		}

		/// <summary>
		/// Invert/un-invert the checkbox.
		/// Only enabled when CanRevertTransition is set to true.
		/// </summary>
		public System.Windows.Input.ICommand RevertTransitionCommand { get { return this._revertTransitionCommand; } }
		void ExecuteRevertTransition(object param)
		{
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null)
            {
                return;
            }

            // Create the command
            IEffectInterpolationCommand effectInterpolationCommand = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            if (effectInterpolationCommand == null)
            {
                return;
            }

			// The checkbox value is the inverse of the parameter we need to set.
			int value = (this.RevertTransition) ? 0 : 1;

            // Set the command properties
            effectInterpolationCommand.EffectDuration = this.TransitionDuration;
			effectInterpolationCommand.EffectId = _transitionType == TransitionType.FadeIn ? _track.GetFadeInId(_clipIndex) : _track.GetFadeOutId(_clipIndex);

			OperatorInterpolationAction[] actions = new OperatorInterpolationAction[1];
			// A single non-interpolated keyframe at time zero sets the parameter for the whole
			// transition.
			actions[0].key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.Int32, value), (MTime)0), null, InterpolationTypes.none, TimeInterpolation.linear);
			actions[0].ParameterID = _InvertParameterID;
			actions[0].type = OperatorInterpolationActionType.SetValue;
			effectInterpolationCommand.SetActions(actions);

			try
			{
				_commandSequence.Execute(effectInterpolationCommand);
			}
			catch
			{
				// Ignore any exceptions due to execution failure.
			}
		}

		bool CanExecuteRevertTransition(object param)
		{
			// Can only enable/disable reverse on DVE transitions, so only enable this check box
			// if the transition is a DVE
			return this.CanRevertTransition;
		}

		/// <summary>
		/// Slides the in or out transition balance to create a transition override.
		/// </summary>
		public System.Windows.Input.ICommand SetTransitionDurationCommand { get { return this._setTransitionDurationCommand; } }

		void ExecuteSetTransitionDuration(object param)
		{
			MTime currentDuration;
			MTime unUpdatedDuration;
			if (_transitionType == TransitionType.FadeIn)
			{
				currentDuration = _track.GetRecFadeIn(_clipIndex);
				// Fade-in position minus the clip's record-in point, which is the start of the
				// clip, not a duration.
				unUpdatedDuration = currentDuration - _track.GetRecIn(_clipIndex);
			}
			else
			{
				currentDuration = _track.GetRecFadeOut(_clipIndex);
				// Clip end on the record timeline, less the fade-out position.
				unUpdatedDuration = _track.GetRecIn(_clipIndex) + _track.GetDuration(_clipIndex) - currentDuration;
			}

			// For a fade in the new value is the absolute end of the transition (recIn plus the
			// requested length); for a fade out it is the absolute start (clip end minus the
			// requested length). Example: recIn 10, duration 5, requested 2 gives 12 for a fade in
			// and 13 for a fade out.
			MTime newDuration = _transitionType == TransitionType.FadeIn ? TransitionDuration - unUpdatedDuration : unUpdatedDuration - TransitionDuration;
			
			_editingHandler.DoEditActionHandleErrors(EditActions.clipAdjustFade, EditActionType.doIt, new EditActionParameterClipAdjust((double)newDuration, (double)currentDuration, _trackIndex, false));
		}

		/// <summary>
		/// Accepts the current state of the dialog and closes it.
		/// </summary>
		public System.Windows.Input.ICommand CommitDialogCommand { get { return this._commitDialogCommand; } }

		void ExecuteCommitDialog(object param)
		{
			DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// Stops editing and restores the commands to the state they had when the dialog was opened.
		/// </summary>
		public System.Windows.Input.ICommand CancelDialogCommand { get { return this._cancelDialogCommand; } }

		void ExecuteCancelDialog(object param)
		{
			if (_commandSequence != null)
			{
				// Undoes every command executed since Invoke recorded the undo count, so Cancel
				// restores the sequence to its state when the dialog opened. With no change the
				// difference is zero and nothing is wound.
				_commandSequence.Wind((int)(_initialUndoCount - _commandSequence.UndoCount));
			}

			DialogResult = false;
			this.Close();
		}

		#endregion

		void UpdateCommands()
		{
			this._editTransitionCommand.OnCanExecuteChanged();
			this._revertTransitionCommand.OnCanExecuteChanged();
		}

		void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			IDocument document = sender as IDocument;
			if (_document != null && _document == document)
			{
				if (_uiDispatcher != null)
				{
					// Change notifications may arrive on another thread; the work is marshalled to
					// the dispatcher captured in Invoke, at Send priority so it runs ahead of
					// other queued work.
					_uiDispatcher.BeginInvoke(DispatcherPriority.Send, new Action<IDocument, DocumentChangedEventArgs>(this._OnDocumentChangedUIThread), document, e);
				}
			}
		}

		void _OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
		{
			// The document is checked again because it may have changed between queueing and
			// running.
			if (_document != null && _document == Document)
			{
				// Refreshes the snapshot so the track getters below read the state after the
				// change.
				Document.Refresh();
				// The transition id is re-read each time because edits can replace the transition
				// object.
				ID transitionId = _transitionType == TransitionType.FadeIn ? _track.GetFadeInId(_clipIndex) : _track.GetFadeOutId(_clipIndex);
				foreach (ObjectChangedInfo changed in changedArgs.ChangedObjectIds)
				{
					IObjectSnapshot objectSnapshot = Document.GetObject(changed.ObjectId);
					if (objectSnapshot != null)
					{
						if (objectSnapshot.ObjectId == transitionId)
						{
							UpdateDuration();
							UpdateProperty(objectSnapshot);
							UpdateSource();
						}
					}
				}
			}
		}

		private void UpdateProperty(IObjectSnapshot Transition)
		{
			// Level is the default when the transition exposes no categories.
			SourceCategories categories = SourceCategories.Video;

			ICategories categoriesInt = Transition.As<ICategories>();
			if (categoriesInt != null)
			{
				categories = categoriesInt.Categories;
			}

			IAccessProperty accessPropInt = Transition.As<IAccessProperty>();
			if (accessPropInt != null)
			{
				_property = accessPropInt.GetProperty(categories);
			}

			if (_property != null)
			{
				_invertParameter = _property.GetParameter(_InvertParameterID);
			}

			// Reverse is offered only for Level transitions whose invert parameter exists and is
			// an int.
			CanRevertTransition = (categories == SourceCategories.Video) && (_invertParameter != null) && (_invertParameter.ValueType == ParameterType.Int32);
			// The && short-circuits, so the cast runs only when _invertParameter exists and holds
			// an int.
			RevertTransition = CanRevertTransition && ((TypedParameterValue<int>)_invertParameter.InterpolatedValue((MTime)0)).Value != 0;
		}

		private void UpdateDuration()
		{
			if (_transitionType == TransitionType.FadeIn)
			{
				double fadeIn = _track.GetRecFadeIn(_clipIndex);
				double recIn = _track.GetRecIn(_clipIndex);
				// Fade-in length is the distance from the clip's record-in to the fade-in point.
				TransitionDuration = (MTime)(fadeIn - recIn);
			}
			else if (_transitionType == TransitionType.FadeOut)
			{
				double fadeOut = _track.GetRecFadeOut(_clipIndex);
				double recIn = _track.GetRecIn(_clipIndex);
				double duration = _track.GetDuration(_clipIndex);
				// Fade-out length is the distance from the fade-out point to the clip end.
				TransitionDuration = (MTime)(recIn + duration - fadeOut);
			}

			// A transition can never be longer than its clip.
			MaxTransitionDuration = _track.GetDuration(_clipIndex);
		}

		private void UpdateSource()
		{
			if (_transitionType == TransitionType.FadeIn)
			{
				TransitionSource = _track.GetFadeIn(_clipIndex) as IImageSource;
			}
			else if (_transitionType == TransitionType.FadeOut)
			{
				TransitionSource = _track.GetFadeOut(_clipIndex) as IImageSource;
			}
		}

		/// <summary>
		/// Shows the dialog.
		/// </summary>
		public static bool Invoke(IObjectsInDocument objectsInDocument, TransitionType transitionType, IEditActions editingHandler, Window owner, Point position, ICommandSequence commandSequence, IPlayer player)
		{
			bool result = false;

			TransitionEditDialog dialog = new TransitionEditDialog();

			dialog.Owner = owner;
			dialog.Left = position.X;
			dialog.Top = position.Y;

			// Captured here because Invoke runs on the UI thread; OnDocumentChanged uses it later.
			dialog._uiDispatcher = Dispatcher.CurrentDispatcher;
			if (objectsInDocument == null || objectsInDocument.Document == null)
			{
				return result;
			}

			dialog._document = objectsInDocument.Document;
			if (objectsInDocument.AllObjects == null)
			{
				return result;
			}

			IBaseClip baseClip = null;
			// Look down the ObjectIds to get the IBaseClip, the ITrack, and the ISequence
			for (int i = 0; i < objectsInDocument.AllObjects.Length; ++i)
			{
				IObjectSnapshot objectSnapshot = dialog._document.GetObject(objectsInDocument.AllObjects[i]);
				if (objectSnapshot != null)
				{
					ISequence sequenceInt = objectSnapshot.As<ISequence>();
					// Only the first sequence is kept; later sequences fall through to the track
					// and clip checks.
					if (sequenceInt != null && dialog._sequence == null)
					{
						dialog._sequence = sequenceInt;
					}
					else
					{
						ITrack trackInt = objectSnapshot.As<ITrack>();
						if (trackInt != null)
						{
							dialog._track = trackInt;
						}
						else
						{
							// The last clip found in the list wins.
							IBaseClip clipInt = objectSnapshot.As<IBaseClip>();
							if (clipInt != null)
							{
								baseClip = clipInt;
							}
						}
					}
				}
			}

			// All three things must exist.
			if (dialog._sequence == null || dialog._track == null || baseClip == null)
			{
				return result;
			}

			// Should not fail due to the check in EditActions, but we make sure that the ISource exists.
			ISource source = dialog._sequence.As<ISource>();
			if (source == null)
			{
				return result;
			}

			VideoSourceInfo videoSourceInfo;
			if (!source.GetVideoSourceInfo(MTime.Zero, out videoSourceInfo))
			{
				return result;
			}

			if (transitionType == TransitionType.None)
			{
				return result;
			}

			dialog._transitionType = transitionType;

			// get track and index
			if (!dialog._sequence.GetTrackAndIndex(baseClip.ObjectId, out dialog._trackIndex, out dialog._clipIndex))
			{
				return result;
			}

			ITransition transition = transitionType == TransitionType.FadeIn ? dialog._track.GetFadeIn(dialog._clipIndex) : dialog._track.GetFadeOut(dialog._clipIndex);

			if(transition == null)
				return result;

			dialog.Title = ((IObjectSnapshot)transition).Name;
			// setup time control
			if (videoSourceInfo.VideoFormat.FrameLength.IsAssigned && videoSourceInfo.VideoFormat.FrameLength != MTime.Zero)
			{
				// The frame rate is derived from the frame length, so a frame of 0.04 seconds
				// gives 25 fps; a zero or unassigned frame length would divide by zero, hence the
				// check.
				dialog.tcDuration.FrameRate = (1 / videoSourceInfo.VideoFormat.FrameLength.Seconds);
			}
			else
			{
				// Fallback rate when the format gives no usable frame length.
				dialog.tcDuration.FrameRate = 25;
			}

			dialog.UpdateDuration();
			dialog.UpdateSource();
			// UpdateProperty must run before the editor check below, because it sets _property.
			dialog.UpdateProperty(transition);
			dialog._player = player;

			if (dialog._property != null && dialog._player != null)
			{
				IOperatorManager operatorManager = PublicInterface.Get<IOperatorManager>();
				if (operatorManager != null)
				{
					IOperatorEditorDescription description = operatorManager.GetEditorDescription(dialog._property.ID);
					// We only allow editing the transition if we know how to do this.
					if (description != null && description.CustomEditor == CustomEditorType.Modal)
					{
						dialog.CanEditTransition = true;
					}
				}
			}

			if (editingHandler == null)
			{
				return result;
			}
			dialog._editingHandler = editingHandler;

			if (commandSequence == null)
			{
				return result;
			}

			// Recorded before the dialog opens so Cancel can wind back exactly the commands run
			// while it was open.
			dialog._initialUndoCount = commandSequence.UndoCount;
			dialog._commandSequence = commandSequence;
			dialog.UpdateCommands();

			bool? uiResult = dialog.ShowDialog();
			if (uiResult.HasValue)
			{
				result = uiResult.Value;
			}
			// Cleared after closing so later handlers do not execute or wind through this
			// sequence.
			dialog._commandSequence = null;
			return result;
		}

		private uint _initialUndoCount;
		private ICommandSequence _commandSequence;
		private Dispatcher _uiDispatcher;

		private IPlayer _player;
		private IDocument _document;
		private ISequence _sequence;
		private ITrack _track;
		private uint _trackIndex;
		private uint _clipIndex;
		private TransitionType _transitionType;

		private IEditActions _editingHandler;

		private IOperatorProperty _property;
		private IParameter _invertParameter;

		/// <summary>
		/// Id of the transition parameter that holds the reverse flag.
		/// </summary>
		static readonly int _InvertParameterID = 969;

		private ModelCommand _editTransitionCommand;
		private ModelCommand _revertTransitionCommand;
		private ModelCommand _setTransitionDurationCommand;
		private ModelCommand _commitDialogCommand;
		private ModelCommand _cancelDialogCommand;
	}
}
