/*
 * A view model that lets the title editor turn a selected layer into a DVD menu button and back,
 * and edit that button's type, highlight, default flag, still-thumbnail flag and colors. Each
 * command handler builds a title command with CreateTitleCommand, fills it from the command
 * parameter and runs it through CommandSequence. Title and document change notifications lead to
 * UpdateButtonInfo, which reads the single selected object from Adapter.Titler and refreshes the
 * notifying properties the UI binds to. The color picker is opened through a remote command with
 * callbacks; each callback stores the new color and resends all three colors. A change of the
 * selected object hides the picker.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Adapter, Document, CommandSequence and CreateTitleCommand are not declared in this class and
	/// so come from BaseTitleEditorModel.
	/// </summary>
	public class MenuButtonAttributesModel : BaseTitleEditorModel, IMenuButtonAttributesModel
	{
		/// <summary>
		/// The first three commands get a can-execute delegate tied to IsDVDButton; the last four
		/// are built with null in its place.
		/// </summary>
		ModelCommand _convertLayerToButtonCommand;
		ModelCommand _convertButtonToLayerCommand;
		ModelCommand _changeButtonTypeCommand;
		ModelCommand _SetDVDButtonHighlightFromSelectionCommand;
		ModelCommand _SetDVDButtonAsDefaultFromSelectionCommand;
		ModelCommand _SetDVDButtonStillThumbnailFromSelectionCommand;
		ModelCommand _SetDVDButtonColorsCommand;

		/// <summary>
		/// Each command is bound to a private handler here, so the public ICommand properties
		/// return the same instances for the model's whole life.
		/// </summary>
		public MenuButtonAttributesModel()
		{
			_convertLayerToButtonCommand = new ModelCommand(
			   new ModelCommandExecute(ConvertLayerToButtonCommandExecute),
			   new ModelCommandCanExecute(ConvertLayerToButtonCommandCanExecute));

			_convertButtonToLayerCommand = new ModelCommand(
			   new ModelCommandExecute(ConvertButtonToLayerCommandExecute),
			   new ModelCommandCanExecute(ConvertButtontoLayerCommandCanExecute));

			_changeButtonTypeCommand = new ModelCommand(
			   new ModelCommandExecute(ChangeButtonTypeCommandExecute),
			   new ModelCommandCanExecute(ChangeButtonTypeCommandCanExecute));

			_SetDVDButtonHighlightFromSelectionCommand = new ModelCommand(
				new ModelCommandExecute(SetDVDButtonHighlightFromSelectionCommandExec),
				null);

			_SetDVDButtonAsDefaultFromSelectionCommand = new ModelCommand(
				new ModelCommandExecute(SetDVDButtonAsDefaultFromSelectionCommandExec),
				null);

			_SetDVDButtonStillThumbnailFromSelectionCommand = new ModelCommand(
				new ModelCommandExecute(SetDVDButtonStillThumbnailFromSelectionCommandExec),
				null);

			_SetDVDButtonColorsCommand = new ModelCommand(
				new ModelCommandExecute(SetDVDButtonColorsCommandExec),
				null);
		}

		public ICommand ConvertLayerToButtonCommand => _convertLayerToButtonCommand;

		/// <summary>
		/// The parameter must be a boxed DVDButtonType; any other value, including null, is ignored
		/// without creating a title command.
		/// </summary>
		private void ConvertLayerToButtonCommandExecute(object Parameter)
		{
			if (Parameter is DVDButtonType)
			{
				DVDButtonType buttonType = (DVDButtonType)Parameter;
				ICreateDVDButtonFromSelectionTitleCommand createButtonCommand = CreateTitleCommand<ICreateDVDButtonFromSelectionTitleCommand>();
				createButtonCommand.ButtonType = buttonType;
				CommandSequence.Execute(createButtonCommand);
			}
		}

		/// <summary>
		/// This is the exact inverse of ConvertButtontoLayerCommandCanExecute, so at any moment
		/// exactly one of the two conversion commands reports it can run.
		/// </summary>
		private bool ConvertLayerToButtonCommandCanExecute(object Parameter)
		{
			return !IsDVDButton;
		}

		public ICommand ConvertButtonToLayerCommand => _convertButtonToLayerCommand;

		/// <summary>
		/// The parameter is unused; the title command works on the current selection.
		/// </summary>
		private void ConvertButtonToLayerCommandExecute(object Parameter)
		{
			IRemoveDVDButtonFromSelectionTitleCommand removeDVDButtonCommand = CreateTitleCommand<IRemoveDVDButtonFromSelectionTitleCommand>();
			CommandSequence.Execute(removeDVDButtonCommand);
		}

		private bool ConvertButtontoLayerCommandCanExecute(object Parameter)
		{
			return IsDVDButton;
		}

		public ICommand ChangeButtonTypeCommand => _changeButtonTypeCommand;

		/// <summary>
		/// As with conversion, a parameter that is not a DVDButtonType makes this a no-op.
		/// </summary>
		private void ChangeButtonTypeCommandExecute(object Parameter)
		{
			if (Parameter is DVDButtonType)
			{
				DVDButtonType buttonType = (DVDButtonType)Parameter;
				ISetDVDButtonTypeFromSelectionTitleCommand setDVDButtonTypeCommand = CreateTitleCommand<ISetDVDButtonTypeFromSelectionTitleCommand>();
				setDVDButtonTypeCommand.ButtonType = buttonType;
				CommandSequence.Execute(setDVDButtonTypeCommand);
			}
		}

		/// <summary>
		/// Changing the type is allowed only when the selection is already a DVD button, the same
		/// condition as converting back to a layer.
		/// </summary>
		private bool ChangeButtonTypeCommandCanExecute(object Parameter)
		{
			return IsDVDButton;
		}

		public ICommand SetDVDButtonHighlightFromSelectionCommand => _SetDVDButtonHighlightFromSelectionCommand;

		/// <summary>
		/// Only a DVDButtonHighlightType parameter is acted on; the value goes into ButtonHighlight
		/// on the title command.
		/// </summary>
		private void SetDVDButtonHighlightFromSelectionCommandExec(object Parameter)
		{
			if (Parameter is DVDButtonHighlightType)
			{
				DVDButtonHighlightType highlightType = (DVDButtonHighlightType)Parameter;
				ISetDVDButtonHighlightFromSelectionTitleCommand buttonHighlightTypeCommand = CreateTitleCommand<ISetDVDButtonHighlightFromSelectionTitleCommand>();
				buttonHighlightTypeCommand.ButtonHighlight = highlightType;
				CommandSequence.Execute(buttonHighlightTypeCommand);
			}
		}

		public ICommand SetDVDButtonAsDefaultFromSelectionCommand => _SetDVDButtonAsDefaultFromSelectionCommand;

		/// <summary>
		/// Only a boxed bool is accepted, so a binding that sends a string such as "True" does
		/// nothing.
		/// </summary>
		private void SetDVDButtonAsDefaultFromSelectionCommandExec(object Parameter)
		{
			if (Parameter is bool)
			{
				bool isDefault = (bool)Parameter;
				ISetDVDButtonAsDefaultFromSelectionTitleCommand buttonHighlightTypeCommand = CreateTitleCommand<ISetDVDButtonAsDefaultFromSelectionTitleCommand>();
				buttonHighlightTypeCommand.IsDefault = isDefault;
				CommandSequence.Execute(buttonHighlightTypeCommand);
			}
		}

        public ICommand SetDVDButtonStillThumbnailFromSelectionCommand => _SetDVDButtonStillThumbnailFromSelectionCommand;

        /// <summary>
        /// Same pattern as the default-button handler, but the bool is written to IsStill.
        /// </summary>
        private void SetDVDButtonStillThumbnailFromSelectionCommandExec(object Parameter)
        {
            if (Parameter is bool)
            {
                bool isStill = (bool)Parameter;
                ISetDVDButtonStillThumbnailFromSelectionTitleCommand buttonHighlightTypeCommand = CreateTitleCommand<ISetDVDButtonStillThumbnailFromSelectionTitleCommand>();
                buttonHighlightTypeCommand.IsStill = isStill;
                CommandSequence.Execute(buttonHighlightTypeCommand);
            }
        }

        public ICommand SetDVDButtonColorsCommand => _SetDVDButtonColorsCommand;

        /// <summary>
        /// Bundles the three button colors so one execution of SetDVDButtonColorsCommand carries
        /// all of them; ChangeButtonColors fills it from the model's current colors.
        /// </summary>
        public class SetDVDButtonColorsCommandParameter
        {
            private ISolidColorBrushParameterValue _normalColor = null;
            private ISolidColorBrushParameterValue _activeColor = null;
            private ISolidColorBrushParameterValue _selectedColor = null;

            public ISolidColorBrushParameterValue NormalColor
            {
                get => _normalColor;
                set => _normalColor = value;
            }

            public ISolidColorBrushParameterValue ActiveColor
            {
                get => _activeColor;
                set => _activeColor = value;
            }

            public ISolidColorBrushParameterValue SelectedColor
            {
                get => _selectedColor;
                set => _selectedColor = value;
            }
        }

        /// <summary>
        /// All three colors are copied into the title command as given, so a caller must supply
        /// every color and not only the one that changed.
        /// </summary>
        private void SetDVDButtonColorsCommandExec(object Parameter)
		{
			if (Parameter is SetDVDButtonColorsCommandParameter)
			{
				SetDVDButtonColorsCommandParameter colors = Parameter as SetDVDButtonColorsCommandParameter;
				if (colors == null)
				{
					return;
				}
				
				ISetDVDButtonColorsTitleCommand buttonColorsCommand = CreateTitleCommand<ISetDVDButtonColorsTitleCommand>();
				buttonColorsCommand.NormalColor = colors.NormalColor;
				buttonColorsCommand.ActiveColor = colors.ActiveColor;
				buttonColorsCommand.SelectedColor = colors.SelectedColor;
				CommandSequence.Execute(buttonColorsCommand);
			}
		}

		/// <summary>
		/// Raises a change notification on every set, even when the value is unchanged; the three
		/// can-execute handlers read this value.
		/// </summary>
		public bool IsDVDButton
		{
			get => _isDVDButton;
            set
			{
				_isDVDButton = value;
				OnPropertyChanged("IsDVDButton");
			}
		}

		public bool IsObjectSelected {
			get => _isObjectSelected;
			set {
				_isObjectSelected = value;
				OnPropertyChanged("IsObjectSelected");
			}
		}

		/// <summary>
		/// -1 means no single object is selected; ResetSelection and ObjectTime notifications put
		/// it back to -1, and UpdateButtonInfo compares it with the previous value to decide
		/// whether to hide the picker.
		/// </summary>
		private int _currentObjectID = -1;

		public int CurrentObjectID {
			get => _currentObjectID;
			set {
				_currentObjectID = value;
				OnPropertyChanged("CurrentObjectID");
			}
		}

		public DVDButtonType ButtonType {
			get => _buttonType;
			set {
				_buttonType = value;
				OnPropertyChanged("ButtonType");
			}
		}

		public DVDButtonHighlightType ButtonHighlight {
			get => _buttonHighlight;
			set {
				_buttonHighlight = value;
				OnPropertyChanged("ButtonHighlight");
			}
		}

		public bool IsButtonDefault {
			get => _isButtonDefault;
			set {
				_isButtonDefault = value;
				OnPropertyChanged("IsButtonDefault");
			}
		}

		public bool IsButtonAutoPlay {
			get => _isButtonAutoPlay;
			set {
				_isButtonAutoPlay = value;
				OnPropertyChanged("IsButtonAutoPlay");
			}
		}

		public bool IsButtonStillThumbnail {
			get => _isButtonStillThumbnail;
            set {
				_isButtonStillThumbnail = value;
				OnPropertyChanged("IsButtonStillThumbnail");
			}
		}

		/// <summary>
		/// The three color setters are private: only UpdateButtonColors and the color picker
		/// callbacks change them.
		/// </summary>
		public ISolidColorBrushParameterValue NormalButtonColor {
			get => _normalButtonColor;
            private set {
				_normalButtonColor = value;
				OnPropertyChanged("NormalButtonColor");
			}
		}

		public ISolidColorBrushParameterValue ActiveButtonColor {
			get => _activeButtonColor;
			private set {
				_activeButtonColor = value;
				OnPropertyChanged("ActiveButtonColor");
			}
		}

		public ISolidColorBrushParameterValue SelectedButtonColor {
			get => _selectedButtonColor;
			private set {
				_selectedButtonColor = value;
				OnPropertyChanged("SelectedButtonColor");
			}
		}

		/// <summary>
		/// Unlike the other properties, this one skips the notification when the value does not
		/// change.
		/// </summary>
		public bool IsDVDThumbnailButton {
			get => _isDVDThumbnailButton;
			set {
				if(_isDVDThumbnailButton == value)
				{
					return;
				}
				_isDVDThumbnailButton = value;
				OnPropertyChanged("IsDVDThumbnailButton");
			}
		}

		public override string Description => "Menu Button Attributes Model";

		/// <summary>
		/// Returns true whatever the base call returns, after registering the instance with
		/// MemDebug.
		/// </summary>
		public override bool Shutdown()
		{
			base.Shutdown();
			MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(MenuButtonAttributesModel).Name + " Model");
			return true;
		}

		/// <summary>
		/// Every listed notification type except SceneChange sets shouldUpdate, and unlisted types
		/// set nothing; a batch of many changes still leads to a single UpdateButtonInfo call at
		/// the end.
		/// </summary>
		public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
		{
			base.OnTitleChangedUIThread(changedArgs);

			if (Adapter == null)
			{
				return;
			}

			bool shouldUpdate = false;
			foreach (TitleChangedInfo changedInfo in changedArgs.ChangedObjectIds)
			{
				switch (changedInfo.type)
				{
					case TitlerNotificationTypes.ObjectTime:
					{
						// Clearing the ID first makes previousObjectID -1 in UpdateButtonInfo. If
						// object 5 stays selected, -1 != 5, so the color picker is hidden after a
						// time change.
						CurrentObjectID = -1;
						shouldUpdate = true;
						break;
					}
					case TitlerNotificationTypes.ParameterChange:
					{
						shouldUpdate = true;
						break;
					}
					case TitlerNotificationTypes.SelectSet:
					{
						// Selection has changed
						shouldUpdate = true;
						break;
					}
					case TitlerNotificationTypes.ObjectAdded:
					{
						// Object added to document
						shouldUpdate = true;
						break;
					}
					case TitlerNotificationTypes.ObjectDeleted:
					{
						// Object removed from the document
						shouldUpdate = true;
						break;
					}
					case TitlerNotificationTypes.DVDButtonChanged:
					{
						// Object is made a DVD button, or button is removed from the object.
						shouldUpdate = true;
						break;
					}
					// A scene change alone does not trigger a refresh.
					case TitlerNotificationTypes.SceneChange:
					{
						break;
					}
				}
			}
			if (shouldUpdate)
			{
				UpdateButtonInfo();
			}
		}

		public override void OnDocumentSet()
		{
		}

		protected override void ForceDocumentUpdate()
		{
			UpdateDocument();
		}

		/// <summary>
		/// ArrangeDisplay, ObjectsMoved and ObjectModifyComplete return early without a refresh;
		/// every other change type refreshes through UpdateDocument.
		/// </summary>
		public override void OnDocumentChangedUIThread(IDocument document, DocumentChangedEventArgs changedArgs)
		{
			base.OnDocumentChangedUIThread(Document, changedArgs);
			if (changedArgs.ChangeType == DocumentChangeType.ArrangeDisplay
				|| changedArgs.ChangeType == DocumentChangeType.ObjectsMoved
				|| changedArgs.ChangeType == DocumentChangeType.ObjectModifyComplete)
			{
				return;
			}
			UpdateDocument();
		}

		/// <summary>
		/// Shared by ForceDocumentUpdate and the document-change handler; both Adapter and Document
		/// must be set before the titler is queried.
		/// </summary>
		private void UpdateDocument()
		{
			if (Adapter == null || Document == null)
			{
				return;
			}

			UpdateButtonInfo();
		}

		/// <summary>
		/// Only the selection fields are cleared; the type, highlight, flag and color properties
		/// keep their last values until the next UpdateButtonInfo.
		/// </summary>
		public override void ResetModel()
		{
			ResetSelection();
		}

		/// <summary>
		/// Without an Adapter the model stays at its defaults until a later notification or forced
		/// update.
		/// </summary>
		public override void InitializeModel()
		{
			if (Adapter == null)
			{
				return;
			}

			UpdateButtonInfo();
		}

		public enum ButtonColorState
        {
            Normal,
            Active,
            Selected
        }

		/// <summary>
		/// Sends the "TitleEditor.ShowColorPicker" remote command with the current color for the
		/// chosen state, a callback specific to that state and the caption. The three branches
		/// differ only in the color and the callback, and an enum value outside the three sends
		/// nothing.
		/// </summary>
		public void OpenColorPicker(ButtonColorState buttonColorState, string caption)
		{
			RemoteModelCommand remoteCommand = new RemoteModelCommand();
			remoteCommand.RemoteCommandName = "TitleEditor.ShowColorPicker";

			if (buttonColorState == ButtonColorState.Normal)
			{
				IShowColorCommandParameter showColorParameter = ClassTypeImplementingInterface.CreateInstance<IShowColorCommandParameter>();
                showColorParameter.Color = NormalButtonColor;
                showColorParameter.ColorChangedCallBack = OnNormalButtonColorChanged;
                showColorParameter.GradientChangedCallBack = OnGradientChanged;
                showColorParameter.Caption = caption;
                remoteCommand.Execute(showColorParameter);
			}
			else if (buttonColorState == ButtonColorState.Active)
			{
				IShowColorCommandParameter showColorParameter = ClassTypeImplementingInterface.CreateInstance<IShowColorCommandParameter>();
                showColorParameter.Color = ActiveButtonColor;
                showColorParameter.ColorChangedCallBack = OnActiveButtonColorChanged;
                showColorParameter.GradientChangedCallBack = OnGradientChanged;
                showColorParameter.Caption = caption;
                remoteCommand.Execute(showColorParameter);
			}
			else if (buttonColorState == ButtonColorState.Selected)
			{
				IShowColorCommandParameter showColorParameter = ClassTypeImplementingInterface.CreateInstance<IShowColorCommandParameter>();
                showColorParameter.Color = SelectedButtonColor;
                showColorParameter.ColorChangedCallBack = OnSelectedButtonColorChanged;
                showColorParameter.GradientChangedCallBack = OnGradientChanged;
                showColorParameter.Caption = caption;
                remoteCommand.Execute(showColorParameter);
			}
		}

		#region ButtonColorPicker
		/// <summary>
		/// Each callback stores its color and then pushes all three colors, so the picker's change
		/// reaches the title together with the other two current colors.
		/// </summary>
		void OnNormalButtonColorChanged(ISolidColorBrushParameterValue Color)
		{
			NormalButtonColor = Color;
			ChangeButtonColors();
		}

		void OnActiveButtonColorChanged(ISolidColorBrushParameterValue Color)
		{
			ActiveButtonColor = Color;
			ChangeButtonColors();
		}

		void OnSelectedButtonColorChanged(ISolidColorBrushParameterValue Color)
		{
			SelectedButtonColor = Color;
			ChangeButtonColors();
		}

		/// <summary>
		/// This goes through the public SetDVDButtonColorsCommand, the same path a UI binding uses,
		/// so it ends in one ISetDVDButtonColorsTitleCommand run by CommandSequence.
		/// </summary>
		void ChangeButtonColors()
		{
			SetDVDButtonColorsCommandParameter p = new SetDVDButtonColorsCommandParameter();
			p.NormalColor =NormalButtonColor;
			p.ActiveColor = ActiveButtonColor;
			p.SelectedColor = SelectedButtonColor;
			SetDVDButtonColorsCommand.Execute(p);
		}

		void OnGradientChanged(ILinearGradientBrushParameterValue Gradient)
		{

		}
		#endregion ButtonColorPicker

		/// <summary>
		/// With exactly one selected object, the object is mapped to its DVD button when
		/// GetDVDButtonID returns other than -1. For example, object 12 that belongs to button 7
		/// gives CurrentObjectID 7, and a plain layer 12 gives 12. Zero or several selected objects
		/// reset the selection. The button type is always refreshed. Highlight, flags and colors
		/// are refreshed only for a DVD button, so for other objects they keep their earlier
		/// values.
		/// </summary>
		private void UpdateButtonInfo()
		{
			if (Adapter == null)
			{
				return;
			}

			// This is captured before the selection is re-read so that a switch to another object,
			// or to no selection, can be detected below.
			int previousObjectID = CurrentObjectID;
			uint count = Adapter.Titler.GetSelectedObjectCount();
			if (count == 1)
			{
				IsObjectSelected = true;
				int objectID = Adapter.Titler.GetSelectedObject(0);
				int dvdButtonID = Adapter.Titler.GetDVDButtonID(objectID);
				CurrentObjectID = dvdButtonID == -1 ? objectID : dvdButtonID;
				IsDVDButton = Adapter.Titler.IsDVDButton(CurrentObjectID);
			}
			else
			{
				ResetSelection();
			}

			// This also runs when CurrentObjectID is -1, and then -1 is passed to the titler.
			UpdateButtonType();
			if (IsDVDButton)
			{
				UpdateButtonHighlight();
				UpdateButtonDefault();
				UpdateButtonAutoPlay();
				UpdateButtonStillThumbnail();
				UpdateButtonColors();

				// This reads the titler's raw type. Because UpdateButtonType maps None to Normal,
				// ButtonType and this flag can come from different values.
				IsDVDThumbnailButton = Adapter.Titler.GetDVDButtonType(CurrentObjectID) == DVDButtonType.Thumbnail;
			}
			else
			{
				IsDVDThumbnailButton = false;
			}

			if (CurrentObjectID == -1 || previousObjectID != CurrentObjectID)
			{
				HideColorPicker();
			}
		}

		private void ResetSelection()
		{
			IsDVDButton = false;
			IsObjectSelected = false;
			CurrentObjectID = -1;
		}

		/// <summary>
		/// A DVD button that the titler reports as None is shown as Normal; for anything that is
		/// not a button, the titler's value is kept as it is.
		/// </summary>
		private void UpdateButtonType()
		{
			if (Adapter == null)
			{
				return;
			}
			ButtonType = Adapter.Titler.GetDVDButtonType(CurrentObjectID);
			if (IsDVDButton)
			{
				if (ButtonType == DVDButtonType.None)
				{
					ButtonType = DVDButtonType.Normal;
				}
			}
		}

		private void UpdateButtonHighlight()
		{
			if (Adapter == null)
			{
				return;
			}
			ButtonHighlight = Adapter.Titler.GetDVDButtonHighlightType(CurrentObjectID);
		}

		private void UpdateButtonDefault()
		{
			if (Adapter == null)
			{
				return;
			}
			IsButtonDefault = Adapter.Titler.IsDVDButtonDefault(CurrentObjectID);
		}

		private void UpdateButtonAutoPlay()
		{
			if (Adapter == null)
			{
				return;
			}
			IsButtonAutoPlay = Adapter.Titler.IsDVDButtonAutoPlay(CurrentObjectID);
		}

		private void UpdateButtonStillThumbnail()
		{
			if (Adapter == null)
			{
				return;
			}
			IsButtonStillThumbnail = Adapter.Titler.IsDVDButtonStillThumbnail(CurrentObjectID);
		}

		/// <summary>
		/// The three color getters take no object ID, so these values do not depend on
		/// CurrentObjectID.
		/// </summary>
		private void UpdateButtonColors()
		{
			if (Adapter == null)
			{
				return;
			}
			NormalButtonColor = Adapter.Titler.GetDVDButtonNormalColor();
			ActiveButtonColor = Adapter.Titler.GetDVDButtonActiveColor();
			SelectedButtonColor = Adapter.Titler.GetDVDButtonSelectedColor();
		}

		/// <summary>
		/// Sends "TitleEditor.HideColorPicker" with a null parameter. UpdateButtonInfo calls it
		/// whenever the selected object changes or nothing is selected, so the open picker does not
		/// keep editing another button.
		/// </summary>
		private void HideColorPicker()
		{
			RemoteModelCommand remoteCommand = new RemoteModelCommand();
			remoteCommand.RemoteCommandName = "TitleEditor.HideColorPicker";
			remoteCommand.Execute(null);
		}

		// Members

		private bool _isDVDButton;

		private bool _isObjectSelected;

		private DVDButtonType _buttonType;

		private DVDButtonHighlightType _buttonHighlight;

		private bool _isButtonDefault;

		private bool _isButtonAutoPlay;

		private bool _isButtonStillThumbnail;

		private ISolidColorBrushParameterValue _normalButtonColor;

		private ISolidColorBrushParameterValue _activeButtonColor;

		private ISolidColorBrushParameterValue _selectedButtonColor;

		private bool _isDVDThumbnailButton;
	}
}
