/*
 * Backs the title editor toolbar: view enabling, playback position and duration, a
 * duration-setting command, and stepping through DVD menu buttons. The model learns the current
 * selection from titler notifications handled on the UI thread. It keeps the selected button's id
 * and name and whether a single text object is selected. The next/previous commands read that
 * cached id to find the neighbouring button, then issue a selection command, whose notification
 * refreshes the cache. A nested transport model leaves the titler's natural render position before
 * play, jump or step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;

using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	public class TitleToolbarModel : BaseTitleEditorModel,  ITitleToolbarModel
	{
		MTime _position = MTime.Zero;
		MTime _duration = new MTime((double)0);

		private IPixieHelper _isFeatureEnabled;

		// this property is used by the UI to activate/deactivate all controls on
		// this panel. This property is "false" until a title has been loaded
		bool _isViewEnabled = false;
		/// <summary>
		/// Looked up once on first access and cached in the field.
		/// </summary>
		public IPixieHelper IsFeatureEnabled
		{
			get
			{
				return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>());
			}
		}

		public bool IsViewEnabled
		{
			get { return _isViewEnabled; }
			set
			{
				_isViewEnabled = value;
				OnPropertyChanged("IsViewEnabled");
			}
		}

		IIMGPlayerModel _imgPlayerModel;
		public IIMGPlayerModel IMGPlayerModel
		{ 
			get { return _imgPlayerModel; }
			set 
			{
				// Notifies only when a different player model is assigned.
				if (_imgPlayerModel != value)
				{ 
					_imgPlayerModel = value; 
					OnPropertyChanged("IMGPlayerModel"); 
				}
			}
		}

		ITransportModel _transportModel;
		public ITransportModel TransportModel
		{
			get
			{
				return _transportModel;
			}
		}

		bool _isPlaying;
		public bool IsPlaying
		{
			get
			{
				return _isPlaying;
			}
			set
			{
				_isPlaying = value;
				OnPropertyChanged("IsPlaying");
			}
		}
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
			}
		}

		public MTime Duration
		{
			get
			{
				return _duration;
			}
			set
			{
				// Equal values are ignored, so ResetModel setting zero raises nothing when
				// Duration is already zero.
				if (_duration == value)
				{
					return;
				}
				_duration = value;
				OnPropertyChanged("Duration");
			}
		}

		bool _isOpenFromTimeline = false;
		public bool IsOpenFromTimeline
		{
			get { return _isOpenFromTimeline; }
			set
			{
				_isOpenFromTimeline = value;
				OnPropertyChanged("IsOpenFromTimeline");
			}
		}

		bool _isResolutionSettingsAvailable = false;
		public bool IsResolutionSettingsAvailable
		{
			get { return _isResolutionSettingsAvailable; }
			set
			{
				_isResolutionSettingsAvailable = value;
				OnPropertyChanged("IsResolutionSettingsAvailable");
			}
		}

		ModelCommand _setDurationCommand;
		public ICommand SetDurationCommand { get { return _setDurationCommand; } }

		/// <summary>
		/// Expects the duration in seconds as a string, converted with the current culture.
		/// Non-strings are ignored, and an unparsable value is logged and dropped. Example: "12.5"
		/// under a '.' decimal culture gives 12.5 seconds, and nothing happens if Duration already
		/// equals it.
		/// </summary>
		private void SetDurationCommandExecute(object parameter)
		{ 
			// Validate data
			if (!(parameter is string))
				return; 
			double newDurationSeconds;
			try
			{ 
				newDurationSeconds = Convert.ToDouble(parameter as string);
			}
			catch
			{
				ResDebug.wPrintf(RD.User, RD.Error, "invalid value (" + parameter + "), given to command TitleEditor::SetDurationCommand, ignoring request.\n");
				return;
			}
			if ((MTime)newDurationSeconds == Duration)
				return;

			// Opened from a timeline, the change becomes a sequence command in ripple mode, aimed
			// at the adapter's instance, title object and view sequence. Otherwise a title-level
			// command sets the duration on the title itself.
			if(IsOpenFromTimeline)
			{
				if (Adapter == null)
					return;

				ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
				ISetSequenceTitleDurationTitleCommand command = commandRegistry.CreateCommand<ISetSequenceTitleDurationTitleCommand>();
				command.InstanceId = Adapter.IMGInstanceID;
				command.Duration = new MTime(newDurationSeconds);
				command.TitleObjId = Adapter.SourceID;
				command.SetSequence(Adapter.ViewID);
				command.SetEditMode(SequenceEditMode.Ripple);
				CommandSequence.Execute(command);
			}
			else
			{
				ISetDurationTitleCommand command = CreateTitleCommand<ISetDurationTitleCommand>();
				if (command == null)
					return;
				command.Duration = newDurationSeconds;
				CommandSequence.Execute(command);
			}


		}

		private ModelCommand _selectNextButton;
		public ICommand SelectNextButton { get { return _selectNextButton; } }
		private void ExecuteSelectNextButton(object parameter)
		{
			DoSelectNextCmd(true);
		}

		private ModelCommand _selectPreviousButton;
		public ICommand SelectPreviousButton { get { return _selectPreviousButton; } }
		private void ExecuteSelectPreviousButton(object parameter)
		{
			DoSelectNextCmd(false);
		}
		/// <summary>
		/// Starts from index 0, so with no button selected, or a selected id not found among the
		/// buttons, the first button is chosen. Otherwise it moves one step and wraps at both ends.
		/// Example: with 3 buttons and the selection at index 2, next gives 0; with the selection
		/// at 0, previous gives 2.
		/// </summary>
		private void DoSelectNextCmd(bool SelectNext)
		{
			if (Adapter == null)
				return;

			int buttonIndex = 0;
			if (_isButtonSelected)
			{ 
				int buttonCount = Adapter.Titler.GetDVDButtonCount();
				//Get the index of the current selected button
				for(int i=0; i<buttonCount; i++)
				{ 
					int id = Adapter.Titler.GetDVDButton(i); 
					if(id == _selectedButtonId)
					{ 
						//id matches, compute the Index of the next button.
						if(SelectNext)  
						{
							if(i == buttonCount -1)
							{
								buttonIndex = 0;//wrap around
							}
							else
							{
								buttonIndex = i +1;
							}
						}
						else  //Select previous button
						{
							if(i == 0) 
							{
								buttonIndex = buttonCount -1;//wrap around
							}
							else
							{
								buttonIndex = i -1; 
							}
						}
						break;
					}
				}
			}
			

			int nextButtonId = Adapter.Titler.GetDVDButton(buttonIndex);
			// A -1 id means there is no button at that index, so no selection command is sent.
			if (nextButtonId == -1)
				return;

			List<Int32> objIds = new List<Int32>();
			objIds.Add(nextButtonId);
			//Just replace the Selection.
			ISelectObjectsTitleCommand command = CreateTitleCommand<ISelectObjectsTitleCommand>();
			if (command == null)
				return;

			// Toggle false replaces the current selection with just this button.
			command.Toggle = false;
			command.ObjectIds = objIds;
			CommandSequence.Execute(command);
		}

		string _selectedButtonName = String.Empty;
		public String SelectedButtonName
		{
			get
			{
				return _selectedButtonName;
			}
			private set
			{
				_selectedButtonName = value;
				OnPropertyChanged("SelectedButtonName");
			}
		}

		bool _isTextLayerSelected;
		public bool IsTextLayerSelected
		{
			get
			{
				return _isTextLayerSelected;
			}
			private set
			{
				// Notifies only on an actual change.
				if (_isTextLayerSelected == value)
					return;
				_isTextLayerSelected = value;
				OnPropertyChanged("IsTextLayerSelected");
			}
		}

		double _frameRate = 30;
		public double FrameRate
		{
			get
			{
				return _frameRate;
			}
			set
			{
				_frameRate = value;
				OnPropertyChanged("FrameRate");
			}
		}

		string _durationTimeControlMessage;
		public string DurationTimeControlMessage
		{
			get
			{
				return _durationTimeControlMessage;
			}
			private set
			{
				_durationTimeControlMessage = value;
				OnPropertyChanged("DurationTimeControlMessage");
			}
		}

		/// <summary>
		/// The up and down buttons share the same tooltip text and caption strings.
		/// </summary>
		public string PART_DownButtonToolTipText
		{
			get
			{
				return StringTranslator.GetString("TitleEditorComponents.Toolbar.ChangeButtonToolTip");
			}
		}
		public string PART_UpButtonToolTipText
		{
			get
			{
				return StringTranslator.GetString("TitleEditorComponents.Toolbar.ChangeButtonToolTip");
			}
		}

		public string PART_DownButtonToolTipCaption
		{
			get
			{
				return StringTranslator.GetString("TitleEditorComponents.Toolbar.ChangeButtonToolTipCaption");
			}
		}

		public string PART_UpButtonToolTipCaption
		{
			get
			{
				return StringTranslator.GetString("TitleEditorComponents.Toolbar.ChangeButtonToolTipCaption");
			}
		}

		/// <summary>
		/// -1 marks no selected button and is always paired with _isButtonSelected being false.
		/// </summary>
		int _selectedButtonId = -1; //private member variable to keep track of the selected button.
		bool _isButtonSelected;
		string _noButtonSelectedString;

		public TitleToolbarModel()
		{
			_setDurationCommand = new ModelCommand(SetDurationCommandExecute);

			// Translated once, and reused whenever the selection is cleared.
			_noButtonSelectedString = Braveren.AppFramework.WPF.StringTranslator.GetString("TitleEditorComponents.NoButtonSelected");
			SelectedButtonName = _noButtonSelectedString;
			_selectNextButton = new ModelCommand(ExecuteSelectNextButton);
			_selectPreviousButton = new ModelCommand(ExecuteSelectPreviousButton);

			// Mark in/out is disabled for titles; the transport is registered as a nested model of
			// this toolbar.
			_transportModel = new TitleTransportModel(this);
			_transportModel.EnableMarkInOut = false;
			AddNestedModel(_transportModel as Model);

		}

		/// <summary>
		/// Returns the toolbar to its disabled, nothing-selected state with zero position and
		/// duration; InitializeModel re-enables it.
		/// </summary>
		public override void ResetModel()
		{ 
			IsViewEnabled = false;

			_isButtonSelected = false;
			_selectedButtonId = -1;
			SelectedButtonName = _noButtonSelectedString;

			Duration = (MTime)(double)0;
			Position = (MTime)(double)0;

		}

		public override void InitializeModel()
		{
			IsViewEnabled = true;
			UpdateButtonSelection();
			UpdateTextSelected();

		}

		public override void OnDocumentSet()
		{
		}

		protected override void ForceDocumentUpdate()
		{

		}

		public override string Description
		{
			get { return "Title Toolbar Model"; }
		}


		public override bool Shutdown()
		{
			base.Shutdown();
			MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(TitleToolbarModel).Name + " Model");
			return true;
		}

		/// <summary>
		///  This function gets called by the View when it is instructed to leave RT monitoring mode
		/// </summary>
		public void Pause()
		{
			if (_transportModel != null && _transportModel.Player != null)
				_transportModel.Player.Pause();
		}

		private class TitleTransportModel : TransportModel
		{
			/// <summary>
			/// Each transport action first turns off natural render position, so playback and
			/// stepping show the timed render.
			/// </summary>
			protected override void ExecuteTogglePlay(object parameter)
			{
				LeaveNaturalMode();
				base.ExecuteTogglePlay(parameter);
			}

			public override void ExecuteJump(object parameter)
			{
				LeaveNaturalMode();
				base.ExecuteJump(parameter);
			}
			protected override void ExecuteStep(object parameter)
			{ 
				LeaveNaturalMode();
				base.ExecuteStep(parameter);
			}

			private void LeaveNaturalMode()
			{
				if (_parent == null || _parent.Adapter == null)
					return;
				IIMGAdapterModel adapter = _parent.Adapter;

				// Changes the titler only when natural position is currently on.
				if (adapter.Titler.GetRenderNaturalPosition())
				{
					adapter.Titler.SetRenderNaturalPosition(false, true);
				}
			}
			TitleToolbarModel _parent = null;
			public TitleTransportModel(TitleToolbarModel parent)
			{
				_parent = parent;
			}
		}


		public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
		{
			base.OnTitleChangedUIThread(changedArgs);
			if (Adapter == null)
				return;
			// Each SelectSet or SelectClear entry triggers a refresh, so several such entries in
			// one event repeat the same work.
			foreach (TitleChangedInfo info in changedArgs.ChangedObjectIds)
			{
				switch (info.type)
				{
					case TitlerNotificationTypes.SelectSet:
					case TitlerNotificationTypes.SelectClear:
						UpdateButtonSelection();
						UpdateTextSelected();
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Does nothing outside menu mode, leaving the previous button state in place. In menu mode
		/// only the first selected object is examined. Example: two objects selected where the
		/// first is a DVD button member shows that button's name.
		/// </summary>
		private void UpdateButtonSelection()
		{
			if (Adapter == null)
				return;

			if (IsMenuMode)
			{
				uint selectionCount = Adapter.Titler.GetSelectedObjectCount();
				if (selectionCount == 0)
				{
					_isButtonSelected = false;
					_selectedButtonId = -1;
					SelectedButtonName = _noButtonSelectedString;
				}
				else
				{
					int selObj = Adapter.Titler.GetSelectedObject(0);
					_isButtonSelected = Adapter.Titler.IsDVDButtonMember(selObj);

					if (_isButtonSelected)
					{
						_selectedButtonId = Adapter.Titler.GetDVDButtonID(selObj);
						SelectedButtonName = Adapter.Titler.GetObjectName(selObj);
					}
					else
					{
						_selectedButtonId = -1;
						SelectedButtonName = _noButtonSelectedString;
					}
				}
			}
		}

		/// <summary>
		/// This helper method checks the selection status of the TextLayer. The text parameters(Font family etc) 
		/// are enabled only when single textLayer is seleted. If more than one or zero objects are selected, the 
		/// Text Parameters are disabled.
		/// </summary>
		private void UpdateTextSelected()
		{
			// The && short-circuits, so GetSelectedObject(0) is queried only when exactly one
			// object is selected.
			IsTextLayerSelected = Adapter.Titler.GetSelectedObjectCount() == 1
				&& Adapter.Titler.GetObjectType(Adapter.Titler.GetSelectedObject(0)) == TitlerObjectTypes.Text;
		}
	}
}
