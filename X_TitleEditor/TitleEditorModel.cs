/*
 * Drives an editor for titles and menus: it builds the player, toolbar, library, attribute, layer,
 * pan-zoom and bottom-bar models as nested models, loads the object to edit into them, and saves
 * it back through the document and command services. Editing starts when objData is set, either to
 * objects inside a host document or to a library list of database records. That setter resets the
 * editor, picks a document and ids, and calls SetDocument, which hooks document changes, passes
 * the document to nested models and opens the player. When the player reports it is ready, the
 * titler it supplies is handed to nested models as their adapter, and titler and document events
 * are moved to the UI thread before they are handled. Open, Save and Save As go through the
 * command registry, and a finished asynchronous open comes back through DoOnCommandExecuted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Documents;
using System.IO;
using System.Windows.Forms;
using System.Windows.Threading;
using ICommand = System.Windows.Input.ICommand;

namespace TitleEditorNS
{
	class TitleEditorModel : EditorModel, ITitleEditorModel, IIMGAdapterModel, IPublicInterface
	{
		#region Titler reference
		const string BlankTitleGuidString = "{47ba1521-1088-414f-94e7-ea08ff57b930}";
		/// <summary>
		/// Baseline version for Dirty; uint.MaxValue means no baseline. SetDocument sets it to the
		/// loaded document's version, and SaveCmd resets it after each save so Dirty turns false.
		/// </summary>
		uint _initialDocumentVersion = uint.MaxValue;
		protected delegate void OnDocumentChangedDelegate(IDocument Document, DocumentChangedEventArgs changedArgs);
		/// <summary>
		/// When false, Save reports success without writing anything. The objData setter clears it
		/// for objects opened inside another document, whose edits go into that host document.
		/// </summary>
		bool _allowSave = true;

		private Braveren.TaltaNia.ITitler _titler = null;
		public Braveren.TaltaNia.ITitler Titler
		{
			get { return _titler; }
			internal set
			{
				_titler = value;
			}
		}


		public int IMGInstanceID
		{
			get
			{
				// Gives -1 while no titler is attached, which is the case until the player reports
				// ready and after it reports not ready.
				return Titler == null ? -1 : Titler.GetTitlerID();
			}
		}

		public Braveren.TaltaNia.ID SourceID
		{ get; internal set; }

		public Braveren.TaltaNia.ID ViewID
		{ get; internal set; }
		#endregion
		#region IsActive
		public override bool IsActive
		{
			get { return base.IsActive; }
			set
			{
				base.IsActive = value;
				OnIsActiveChanged(value);
			}
		}

		private void OnIsActiveChanged(bool IsActive)
		{
		}
		#endregion
		#region Description
		public string Description
		{
			get { return @"Title Editor Model"; }
		}
		#endregion
		#region OpenCommand
		ModelCommand _openCommand;
		public ICommand OpenCommand
		{
			get { return _openCommand; }
		}

		/// <summary>
		/// Only runs for a title opened from the library (see AllowOpenCommand). Unsaved changes
		/// are saved first, and the open is dropped if that save returns false. The document is not
		/// attached here: the open command runs asynchronously, and DoOnCommandExecuted adopts the
		/// new document when it finishes.
		/// </summary>
		private void ExecuteOpen(object parameter)
		{
			if (!AllowOpenCommand)
			{
				return;
			}
            if (Dirty )
            {
                if (Save(true) == false)
                {
                    return;
                }
            }
            OpenFileDialog dialog = new OpenFileDialog();

            // The filter has the form "translated label|*extension", so only files of the current
            // mode's project type are listed.
            if (this.TitleEditorMode == TitleEditorModes.Menu)
            {
                dialog.Filter = StringTranslator.GetString("Titler.MenuProject") + "|*" + TitleEditorAssetTypes.MenuFileType;
            }
            else
            {
                dialog.Filter = StringTranslator.GetString("Titler.TitleProject") + "|*" + TitleEditorAssetTypes.TitleFileType;
            }

			// This command executes on the UI thread.
			ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
			if (DialogResult.OK == dialog.ShowDialog())
			{
				IOpenDocumentCommand openCommand = registry.CreateCommand<IOpenDocumentCommand>();
				// FilePath and the window name are set before the asynchronous open, so they
				// already show the chosen file while the document loads.
				FilePath = dialog.FileName;
				openCommand.FilePath = FilePath;

				SetTitleName(Path.GetFileName(FilePath));
				CommandSequence.ExecuteAsync(openCommand, null, null);
			}
		}

		private bool OpenCommandCanExecute(object Parameter)
		{
			return AllowOpenCommand;
		}
		#endregion
		#region SaveCommand
		ModelCommand _saveCommand;
		public ICommand SaveCommand
		{
			get { return _saveCommand; }
		}

		private void ExecuteSave(object parameter)
		{
			Save();
		}

		/// <summary>
		/// Save stays disabled until SetDocument has attached a document; RefreshCommands raises
		/// CanExecuteChanged so bound buttons pick up the change.
		/// </summary>
		private bool SaveCommandCanExecute(object Parameter)
		{
			if (_document == null)
			{
				return false;
			}
			return true;
		}
		#endregion
		#region SaveAsCommand
		ModelCommand _saveAsCommand;
		public ICommand SaveAsCommand
		{
			get { return _saveAsCommand; }
		}

		private void ExecuteSaveAs(object parameter)
		{
			DoSaveAs();
		}

		private bool SaveAsCommandCanExecute(object Parameter)
		{
			if (_document == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// When the editor was not opened from the library, the edited object belongs to a host
		/// document. A separate document is then built from SourceID, saved to FilePath and closed,
		/// and the host document stays as it was. A library-opened document is saved directly.
		/// </summary>
		private void DoSave()
		{
			if (!IsOpenFromLibrary)
			{
				IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
				if (documentManager == null)
					return;

				// If the document manager is missing, DoSave returns quietly, while Save still
				// reports true.
				uint documentId = documentManager.NewObjectIDDocument(SourceID);
				SaveCmd(documentId, FilePath);
				documentManager.CloseDocument(documentId);
			}
			else
				SaveCmd(_document.DocumentId, FilePath);
		}

		/// <summary>
		/// Builds and runs a save command synchronously. The project asset type follows the editor
		/// mode, and afterwards the dirty baseline is moved to the current document version.
		/// </summary>
		private void SaveCmd(uint DocId, string filepath)
		{
			ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
			ISaveDocumentCommand command = registry.CreateCommand<ISaveDocumentCommand>();
			// Overwrite is needed for an existing file. In the Save As path the dialog has already
			// asked the user with OverwritePrompt.
			if (File.Exists(filepath))
			{
				command.Overwrite = true;
			}


			command.DocumentId = DocId;
			command.FilePath = filepath;
            if (TitleEditorMode == TitleEditorModes.Menu)
            {
                command.ProjectAssetTypeId = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.MenuProject);
            }
            else
            {
                command.ProjectAssetTypeId = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleProject);
            }
			
            CommandSequence.Execute(command);
			if (_document != null)
			{
				_initialDocumentVersion = _document.DocumentVersion;
			}
		}

		/// <summary>
		/// Asks for a target file and saves there. It returns true when a save was done and false
		/// when the folder settings service or document manager is missing or the dialog is
		/// cancelled. The chosen folder is remembered per mode in static fields, so every editor
		/// instance opens the dialog in the last folder used for that mode.
		/// </summary>
		private bool DoSaveAs()
		{
			SaveFileDialog saveFileDlg = new SaveFileDialog();

            if (TitleEditorMode == TitleEditorModes.Menu)
            {
                saveFileDlg.Filter = StringTranslator.GetString("Titler.MenuProject") + "|*" + TitleEditorAssetTypes.MenuFileType;
            }
            else
            {
                saveFileDlg.Filter = StringTranslator.GetString("Titler.TitleProject") + "|*" + TitleEditorAssetTypes.TitleFileType;
            }
			saveFileDlg.OverwritePrompt = true;

            IFolderSettingsInspectorControlPanelModel folderModel = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            if (folderModel == null)
            {
                return false;
            }

			// The remembered folder is seeded from the folder settings the first time, or whenever
			// it is empty.
			if (TitleEditorMode == TitleEditorModes.Menu)
            {
                if (string.IsNullOrEmpty(menuInitialDirectory))
                {
                    menuInitialDirectory = folderModel.MenuFilesFolder;
                }

                saveFileDlg.InitialDirectory = menuInitialDirectory;
            }
            else
            {
                if (string.IsNullOrEmpty(titleInitialDirectory))
                {
                    titleInitialDirectory = folderModel.TitleFilesFolder;
                }

                saveFileDlg.InitialDirectory = titleInitialDirectory;
            }

			string defaultName;
			string proposedFileName;
			// A new, unsaved project proposes a name. If the editor was opened as a copy of a
			// library title, that is "Copy of" plus the title's name; otherwise it is the default
			// name from the folder settings. The name then goes through FileUtil.AutonameFile and
			// only its file name part is shown.
			if (string.IsNullOrEmpty(FilePath))
			{
				if (!string.IsNullOrEmpty(_defaultFileName))
				{
					defaultName = _defaultFileName;
				}
                else if (this.TitleEditorMode == TitleEditorModes.Menu)
                {
                    defaultName = Path.Combine(menuInitialDirectory, folderModel.MenuFileDefaultName + TitleEditorAssetTypes.MenuFileType);
                }
                else
                {
                    defaultName = Path.Combine(titleInitialDirectory, folderModel.TitleFileDefaultName + TitleEditorAssetTypes.TitleFileType);
                }
				proposedFileName = FileUtil.AutonameFile(defaultName);
				saveFileDlg.FileName = Path.GetFileName(proposedFileName);
			}
			else
			{
				saveFileDlg.FileName = Path.GetFileName(FilePath);
			}

			// The extension is removed once here and up to four more times in the loop, so a name
			// such as "Intro.title.bak" becomes "Intro". The dialog then shows a bare name and the
			// mode's extension is added after the user confirms.
			string newFileName = Path.GetFileNameWithoutExtension(saveFileDlg.FileName);
			for (short i = 0; i < 4; i++)
			{
				newFileName = Path.GetFileNameWithoutExtension(newFileName);
			}
			saveFileDlg.FileName = newFileName;
			// The dialog's start folder is created if it is missing, so it can open there.
			if (!Directory.Exists(saveFileDlg.InitialDirectory))
			{
				Directory.CreateDirectory(saveFileDlg.InitialDirectory);
			}

			if (saveFileDlg.ShowDialog() == DialogResult.OK)
			{
				// Add extension to file name
                string dir = Path.GetDirectoryName(saveFileDlg.FileName);

				newFileName = Path.GetFileNameWithoutExtension(saveFileDlg.FileName);
				for (short i = 0; i < 4; i++)
				{
					newFileName = Path.GetFileNameWithoutExtension(newFileName);
				}
                string filePath;
                if (TitleEditorMode == TitleEditorModes.Menu)
                {
                    if (dir != menuInitialDirectory)
                    {
                        menuInitialDirectory = dir;
                    }

                    // The mode's extension is always added, whatever the user typed, after the
                    // same stripping of up to five extensions.
                    filePath = Path.Combine(dir, newFileName + TitleEditorAssetTypes.MenuFileType);
                }
                else
                {
                    if (dir != titleInitialDirectory)
                    {
                        titleInitialDirectory = dir;
                    }

                    filePath = Path.Combine(dir, newFileName + TitleEditorAssetTypes.TitleFileType);
                }
				// Both paths are upper-cased and their forward slashes turned into backslashes
				// before comparing, so "c:/a/x" and "C:\A\X" count as the same file. Saving to the
				// current file is then a plain DoSave.
				string t1 = filePath;
				t1 = t1.ToUpper();
				t1 = t1.Replace('/', '\\');

				string t2 = FilePath;
				t2 = t2.ToUpper();
				t2 = t2.Replace('/', '\\');

				if (t1 == t2)
				{
					DoSave();
				}
				else
				{
                    // Save As an existing file will create a new document with a new id rep the asset in the package.
					IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
					if (documentManager == null)
						return false;

					// A new document is built from SourceID and saved to the new path, so the file
					// gets its own document id.
					uint documentId = documentManager.NewObjectIDDocument(SourceID);
					SaveCmd(documentId, filePath);

					// For an object opened inside a host document the saved copy is closed at
					// once, and the method returns before the editor's name and FilePath change,
					// so the editor keeps editing the host object.
					if (!IsOpenFromLibrary)
					{
						documentManager.CloseDocument(documentId);
                        
						return true;
					}

					// For a library-opened project the editor switches to the newly saved
					// document. The player's current start and end are kept, and SetDocument
					// closes the previous library document.
					IDocument document = documentManager.GetDocument(documentId);
					SourceID = document.RootObjectId;
					ViewID = SourceID;
					SetDocument(documentId, SourceID, ViewID, ID.InvalidId, _titlePlayerModel.StartPos, _titlePlayerModel.EndPos);
				}

				SetTitleName(Path.GetFileName(filePath));
                FilePath = filePath;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when a save happened or saving is switched off. It returns false when there
		/// is nothing dirty to save or the Save As dialog was cancelled.
		/// </summary>
		public override bool Save()
		{
			if (!_allowSave)
            {
				return true;
            }
			if ((Dirty) && (null != _document))
			{
				// Save As is forced when no file exists yet, or after a library title was opened
				// as a copy. The flag is cleared only after a Save As that succeeds, so a cancel
				// keeps asking on the next save.
				if (FilePath == string.Empty || _forceSaveAs)
				{
					bool saved = DoSaveAs(); //No file yet. Have to ask.
					if (saved)
						_forceSaveAs = false;
					return saved;
				}
				else
				{
					DoSave();
					return true;
				}

			}
			return false;
		}

		#endregion

		#region OpenNestedEditor
		ModelCommand _openNestedEditorCommand;
		public ICommand OpenNestedEditorCommand
		{
			get { return _openNestedEditorCommand; }
		}

		NestedEditorClosedDelegate _openNestedEditorCallback = null;

		ObjectsInDocument _nestedEditorObjToEdit = null;
		/// <summary>
		/// Expects an OpenNestedEditorParameter; anything else does nothing. The object and
		/// callback are stored in fields until the nested editor shuts down, so a second open
		/// before then replaces the stored callback.
		/// </summary>
		private void ExecuteOpenNestedEditor(object parameter)
		{
			if (!(parameter is OpenNestedEditorParameter))
				return;

			_nestedEditorObjToEdit = ((OpenNestedEditorParameter)parameter).ObjectToEdit;
			_openNestedEditorCallback = ((OpenNestedEditorParameter)parameter).NestedEditorClosedCallback;
			if (_nestedEditorObjToEdit == null)
				return;

			IEditorModelManager editorManager = PublicInterface.Get<IEditorModelManager>();
			if (editorManager != null)
			{
				// The nested editor shares this editor's CommandSequence. Before it is shown, the
				// player is suspended and nested models stop following document changes
				// (OnNestedEditorOpened), so they do not react while the other editor edits.
				Braveren.NGStudio.Api.IEditorModel editor = editorManager.GetEditorModel(_nestedEditorObjToEdit, null, CommandSequence);
				if (editor != null)
				{
					OnNestedEditorOpened(this, new EventArgs());
					if (!editor.IsInitialized)
						editor.Initialize(MVCInfo);
					editor.ShuttingDown += new ModelShuttingDownEventHandler(OnNestedEditorShuttingDown);
					AddNestedModel(editor);
				}
			}
		}

		/// <summary>
		/// Undoes everything ExecuteOpenNestedEditor did. It detaches the handler, removes the
		/// editor, resumes the player and rehooks document changes, then calls the stored callback
		/// once with the edited object and clears it.
		/// </summary>
		private void OnNestedEditorShuttingDown(object sender, ModelShuttingDownEventArgs e)
		{
			Braveren.NGStudio.Api.IEditorModel editor = sender as Braveren.NGStudio.Api.IEditorModel;
			if (editor != null)
			{
				// Removing a newly built delegate works because delegates with the same target and
				// method are equal.
				editor.ShuttingDown -= new ModelShuttingDownEventHandler(OnNestedEditorShuttingDown);
				RemoveNestedModel(editor);
			}
			OnNestedEditorClosed(this, new EventArgs());

			if (_openNestedEditorCallback != null)
			{
				_openNestedEditorCallback(this, _nestedEditorObjToEdit);
				_openNestedEditorCallback = null;
			}
		}

		private void OnNestedEditorOpened(object sender, EventArgs e)
		{
			if (_titlePlayerModel != null)
				_titlePlayerModel.Suspend();

			UnHookDocumentChanges(this, true);
		}

		private void OnNestedEditorClosed(object sender, EventArgs e)
		{
			if (_titlePlayerModel != null)
				_titlePlayerModel.Resume();
			UnHookDocumentChanges(this, false);
		}
		#endregion
		#region ColorPickerCommands
		ModelCommand _showColorPickerCommand;
		ModelCommand _hideColorPickerCommand;
		ModelCommand _toggleColorPickerCommand;

		#region ShowColorPickerCommand
		bool _iscolorPickerVisible = false;

		public ICommand ToggleColorPickerCommand
		{
			get { return _toggleColorPickerCommand; }
		}

		public ICommand ShowColorPickerCommand
		{
			get { return _showColorPickerCommand; }
		}

		public ICommand HideColorPickerCommand
		{
			get { return _hideColorPickerCommand; }
		}

		private void ExecuteShowColorPicker(object parameter)
		{
			ShowColorPickerCore(parameter);
		}

		/// <summary>
		/// Hides the color picker
		/// </summary>
		/// <param name="parameter"></param>
		private void ExecuteHideColorPicker(object parameter)
		{
			HideColorPickerCore(parameter);
		}

		/// <summary>
		/// Toggles visibilty of color picker
		/// </summary>
		/// <param name="parameter"></param>
		private void ExecuteToggleColorPicker(object parameter)
		{
            if (this.IsColorPickerVisible)
            {
                HideColorPickerCore(parameter);
            }
            else
            {
                ShowColorPickerCore(parameter);
            }
		}

		/// <summary>
		/// The color picker model is created and added as a nested model on first use; if creation
		/// gives null, nothing is shown.
		/// </summary>
		private void ShowColorPickerCore(object parameter)
		{
			if (ColorPickerModel == null)
			{
				ColorPickerModel = ClassTypeImplementingInterface.CreateInstance<IColorPickerModel>();
				if (ColorPickerModel == null)
					return;
                AddNestedModel(ColorPickerModel as Model);
			}

            // A refresh request (IsNeedRefresh true) while the picker is hidden is ignored, so
            // refreshing values never pops the picker open.
            IColorPickerCallBacks ValueObj = parameter as IColorPickerCallBacks;
            if (ValueObj != null)
            {
                if ((ValueObj.IsNeedRefresh != false) && (this.IsColorPickerVisible == false))
                {
                    return;
                }
            }

			// Only show-color and show-gradient parameters open the picker. The caption is set
			// before Show so the view can bind to it; any other parameter only causes the picker
			// to be created.
			if (parameter is IShowColorCommandParameter)
			{
				IShowColorCommandParameter cmdValue = parameter as IShowColorCommandParameter;
                ColorPickerCaption = cmdValue.Caption;
				ColorPickerModel.Show(cmdValue);
				IsColorPickerVisible = true;
			}
			else if (parameter is IShowGradientCommandParameter)
			{
				IShowGradientCommandParameter cmdValue = parameter as IShowGradientCommandParameter;
				ColorPickerCaption = cmdValue.Caption;
				ColorPickerModel.Show(cmdValue);
				IsColorPickerVisible = true;
			}
		}

		/// <summary>
		/// Hiding goes through IsColorPickerVisible, whose setter calls ColorPickerModel.Hide.
		/// </summary>
		private void HideColorPickerCore(object parameter)
		{
			IsColorPickerVisible = false;
		}
		#endregion

		public bool IsColorPickerVisible
		{
			get { return _iscolorPickerVisible; }
			set
			{
				// Repeated assignments of the same value are ignored, so PropertyChanged and Hide
				// run only on a real change.
				if (_iscolorPickerVisible == value)
					return;
                _iscolorPickerVisible = value;
                this.OnPropertyChanged("IsColorPickerVisible");
				if (!_iscolorPickerVisible && ColorPickerModel != null)
				{
					ColorPickerModel.Hide();
				}
			}
		}
		string _colorPickerCaption;
		public string ColorPickerCaption
		{
			get { return _colorPickerCaption; }
			internal set
			{
				_colorPickerCaption = value;
				this.OnPropertyChanged("ColorPickerCaption");
			}
		}
		#endregion

		#region FullScreenCommands
		private StateModelCommand _fullScreenCommand;
		public StateModelCommand FullScreenCommand
		{
			get { return _fullScreenCommand; }
		}

		protected virtual void FullScreenCommandExecute(object Parameter)
		{
			if (TitlePlayerModel != null)
				TitlePlayerModel.ShowFullScreen();
		}
		#endregion

		#region NestedEditor references
		IRichLibraryModel _compactLibraryModel = null;
		public IRichLibraryModel CompactLibraryModel
		{
			get { return _compactLibraryModel; }
		}

		IColorPickerModel _colorPickerModel = null;
		public IColorPickerModel ColorPickerModel
		{
			get { return _colorPickerModel; }
			internal set
			{
				_colorPickerModel = value;
				OnPropertyChanged("ColorPickerModel");
			}
		}

		IAttributesPanelModel _attributesPanelModel = null;
		public IAttributesPanelModel AttributesPanelModel
		{
			get { return _attributesPanelModel; }
		}

		ILayerListModel _layerListModel = null;
		public ILayerListModel LayerListModel
		{
			get { return _layerListModel; }
		}


		IIMGPlayerModel _titlePlayerModel = null;
		public IIMGPlayerModel TitlePlayerModel
		{
			get { return _titlePlayerModel; }
		}

		ITitleToolbarModel _titleToolbarModel = null;
		public ITitleToolbarModel TitleToolbarModel
		{
			get { return _titleToolbarModel; }
		}


		IPanZoomModel _panZoomModel = null;
		public IPanZoomModel PanZoomModel
		{
			get { return _panZoomModel; }
		}

		ITitleLowerLibModel _titleLowerLibModel = null;
		public ITitleLowerLibModel TitleLowerLibModel
		{
			get { return _titleLowerLibModel; }
		}

		IEditorBottomBarModel _editorBottomBarModel = null;
		public IEditorBottomBarModel EditorBottomBarModel
		{
			get { return _editorBottomBarModel; }
		}

		bool _isCommandExecuting = false;
		public bool IsCommandExecuting
		{
			get
			{
				return _isCommandExecuting;
			}
			internal set
			{
				if (_isCommandExecuting == value)
				{
					return;
				}
				_isCommandExecuting = value;
				OnPropertyChanged("IsCommandExecuting");
			}
		}

		bool _isCanvasPnZInteractionEnabled = false;
		public bool IsCanvasPnZInteractionEnabled
		{
			get
			{
				return _isCanvasPnZInteractionEnabled;
			}
			// While IsPanScreenSupported returns false, every assignment stores false.
			// PropertyChanged is still raised each time.
			private set
			{
				// Override IsCanvasPnZInteractionEnabled and set to false if PanScreen is not yet supported
				if (IsPanScreenSupported == false)
				{
					_isCanvasPnZInteractionEnabled = false;
				}
				else
				{
					_isCanvasPnZInteractionEnabled = value;
				}
				OnPropertyChanged("IsCanvasPnZInteractionEnabled");
			}
		}

		/// <summary>
		/// This is temporary. Right now PanScreen is not implemented.
		/// </summary>
		public bool IsPanScreenSupported
		{
			get
			{
				return false;
			}
		}

		private TitleEditorModes _mode;
		public TitleEditorModes TitleEditorMode
		{
			get { return _mode; }
			// Every assignment pushes IsMenuMode to nested models that exist at that moment, so
			// models added later do not get it from here.
			private set
			{
				_mode = value;
				UpdateModeOnNestedModels();
			}
		}
		public bool AllowOpenCommand
		{
			// Open is allowed only for a title opened from the library; menus and objects opened
			// inside a host document cannot replace their document this way.
			get
			{
				if (IsOpenFromLibrary && (this.TitleEditorMode == TitleEditorModes.Title))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		public bool AllowSave
		{
			get
			{
				return _allowSave;
			}
		}

		/// <summary>
		/// Reaches only the direct nested models that implement IBaseTitleEditorModel; other nested
		/// models are skipped.
		/// </summary>
		private void UpdateModeOnNestedModels()
		{
			if (HasNestedModels)
			{
				foreach (IModel nestedModel in NestedModels)
				{
					if (nestedModel is IBaseTitleEditorModel)
					{
						IBaseTitleEditorModel editorModel = nestedModel as IBaseTitleEditorModel;
						editorModel.IsMenuMode = (TitleEditorMode == TitleEditorModes.Menu);
					}
				}
			}
		}

		Dispatcher _appDispatcher = null;
		private Dispatcher AppDispatcher
		{
			// Cached on first use from the running WPF application; every later call returns that
			// same dispatcher.
			get
			{
				if (_appDispatcher == null)
				{
					_appDispatcher = System.Windows.Application.Current.Dispatcher;
				}
				return _appDispatcher;
			}
		}
		#endregion

		#region Constructor and Disposal functions
		/// <summary>
		/// Asset type ids are looked up once here. The objData setter compares library records
		/// against the title and title project ids.
		/// </summary>
		private uint _titleProjectType = 0;
		private uint _titleAssetType = 0;
		private uint _menuProjectType = 0;
		private uint _menuAssetType = 0;


		/// <summary>
		/// Builds the nested models that the TitleEditorDebug switches turn on and wires them to
		/// each other. Later steps use what earlier steps created: the toolbar gets the player, the
		/// player gets the toolbar's transport, and the layer list gets both. Models whose switch
		/// is off stay null, and each later step checks for that.
		/// </summary>
		public TitleEditorModel(TitleEditorModes Mode)
			: base()
		{
			_titleProjectType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleProject);
			_titleAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.Title);
			_menuProjectType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.MenuProject);
			_menuAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.Menu);

			// Commands
			_openCommand = new ModelCommand(new ModelCommandExecute(ExecuteOpen), new ModelCommandCanExecute(OpenCommandCanExecute));
			_saveCommand = new ModelCommand(new ModelCommandExecute(ExecuteSave), new ModelCommandCanExecute(SaveCommandCanExecute));
			_saveAsCommand = new ModelCommand(new ModelCommandExecute(ExecuteSaveAs), new ModelCommandCanExecute(SaveAsCommandCanExecute));

			_openNestedEditorCommand = new ModelCommand(new ModelCommandExecute(ExecuteOpenNestedEditor), null);

			_showColorPickerCommand = new ModelCommand(new ModelCommandExecute(ExecuteShowColorPicker), null);
			_hideColorPickerCommand = new ModelCommand(new ModelCommandExecute(ExecuteHideColorPicker), null);
			_toggleColorPickerCommand = new ModelCommand(new ModelCommandExecute(ExecuteToggleColorPicker), null);

			_fullScreenCommand = new StateModelCommand(new ModelCommandExecute(FullScreenCommandExecute), null, false);

			_SoloCommand = new ModelCommand(new ModelCommandExecute(SoloCommandExecute), new ModelCommandCanExecute(SoloCommandCanExecute));
            
			if (TitleEditorDebug.PlayerOn)
			{
				try
				{
					// Menu mode uses a DVD player model; title mode uses a title player model. Any
					// exception while creating either is replaced by IMGPlayerInstanceException,
					// so a missing player stops construction.
					if (Mode == TitleEditorModes.Menu)
					{
						_titlePlayerModel = ClassTypeImplementingInterface.CreateInstance<IDVDPlayerModel>();
					}
					else
					{
						_titlePlayerModel = ClassTypeImplementingInterface.CreateInstance<ITitlePlayerModel>();
					}
				}
				catch
				{
					throw new IMGPlayerInstanceException();
				}
				AddNestedModel(_titlePlayerModel as Model);
				_titlePlayerModel.PropertyChanged += new PropertyChangedEventHandler(OnTitlePlayerChanged);
				_titlePlayerModel.PlayerStatusChanged += new PlayerStatusChangedDelegate(OnTitlePlayerModelStatusChanged);
			}

			if (TitleEditorDebug.ToolBarOn)
			{
				_titleToolbarModel = ClassTypeImplementingInterface.CreateInstance<ITitleToolbarModel>();
				_titleToolbarModel.IMGPlayerModel = _titlePlayerModel;

				AddNestedModel(_titleToolbarModel);
			}

			if (TitleEditorDebug.PlayerOn && TitleEditorDebug.ToolBarOn)
			{
				_titlePlayerModel.TransportModel = _titleToolbarModel.TransportModel;
			}

			if (TitleEditorDebug.PlayerOn)
			{
				// The names registered with TAUManager are the ones Shutdown unregisters.
				TAUManager.RegisterObject("TitlePlayerModel", _titlePlayerModel);
			}

			// The compact library exists only when the browser switch and the library feature flag
			// are both on. OpenEditorOnExecute is false, so executed items reach
			// OnBrowserItemExecute here and do not open an editor on their own.
			if (TitleEditorDebug.BrowserOn && IsFeatureEnabled[PixieFeatureenum.DiRichLibrary.ToString()])
			{

				_compactLibraryModel = ClassTypeImplementingInterface.CreateInstance<IRichLibraryModel>();
				if (_compactLibraryModel != null)
				{
					TAUManager.RegisterObject("TitleLibraryModel", _compactLibraryModel);
					_compactLibraryModel.IsFullsized = false;
					_compactLibraryModel.LibraryModel.BrowserItemExecute += new EventHandler<BrowserItemExecuteEventArgs>(OnBrowserItemExecute);
					_compactLibraryModel.OpenEditorOnExecute = false;
				}

				AddNestedModel(_compactLibraryModel);
			}

			if (TitleEditorDebug.AttributesPanelOn)
			{
				_attributesPanelModel = ClassTypeImplementingInterface.CreateInstance<IAttributesPanelModel>();
				AddNestedModel(_attributesPanelModel as Model);

				if (_titlePlayerModel != null)
				{
					_titlePlayerModel.AttributesPanelModel = _attributesPanelModel;
				}
			}

			if (TitleEditorDebug.LayerListOn)
			{
				_layerListModel = ClassTypeImplementingInterface.CreateInstance<ILayerListModel>();
				AddNestedModel(_layerListModel as Model);
				if (_titleToolbarModel != null)
				{
					_layerListModel.Transport = _titleToolbarModel.TransportModel;
				}

				if (_titlePlayerModel != null)
				{
					_layerListModel.IMGPlayerModel = _titlePlayerModel;
				}
			}

			if (TitleEditorDebug.PanZoomOn)
			{
				_panZoomModel = ClassTypeImplementingInterface.CreateInstance<IPanZoomModel>();
				// A zero fit margin makes the ToFit state, set below, use the full view area.
				_panZoomModel.FitMargin = new Thickness(0);

				AddNestedModel(_panZoomModel);
			}

			if (TitleEditorDebug.UpperLibOn)
			{
				_titleLowerLibModel = ClassTypeImplementingInterface.CreateInstance<ITitleLowerLibModel>();
				_titleLowerLibModel.IMGPlayerModel = TitlePlayerModel;

				AddNestedModel(_titleLowerLibModel);
			}

			// This must at the last because it may call functions that
			// rely on other objects being created.
			TitleEditorMode = Mode;


			// The bottom bar shows the pan-zoom model, starting at fit-to-view, and the library
			// only when the browser is on. It also gets the full-screen command. Its elements are
			// set after it is added as a nested model.
			if (TitleEditorDebug.BottomBarOn)
			{
				_editorBottomBarModel = ClassTypeImplementingInterface.CreateInstance<IEditorBottomBarModel>();

				_editorBottomBarModel.PanZoomModel = _panZoomModel;
				if (_editorBottomBarModel.PanZoomModel != null)
				{
					_editorBottomBarModel.PanZoomModel.PanZoomState = PanZoomStates.ToFit;
				}
				if (TitleEditorDebug.BrowserOn)
				{
					_editorBottomBarModel.LibraryModel = _compactLibraryModel;
				}
				_editorBottomBarModel.FullScreenCommand = FullScreenCommand;
				AddNestedModel(_editorBottomBarModel);
				_editorBottomBarModel.Elements = EditorBottomBarElements.TitleEditor;
			}

			// Hack: Since we are not initialized somewhere later on we must change this.
			if ((_titlePlayerModel != null) && (_titlePlayerModel.TransportModel != null))
			{
				PlaybackDisplayMode[] allowedMode = 
                {
                    PlaybackDisplayMode.PS_Default
                };
				_titlePlayerModel.TransportModel.AllowedDisplayModes = allowedMode;
			}
		}
		#endregion Constructor

		#region Document access
		IDocument _document;

		/// <summary>
		/// Always false without a document. Otherwise the document is asked whether it has changed
		/// since the baseline version stored at load or at the last save.
		/// </summary>
		public override bool Dirty
		{
			get
			{
				return ((_document != null) && (_document.IsChangedFromVersion(_initialDocumentVersion)));
			}
		}

		/// <summary>
		/// Opens the player without a time range, because both ends are unassigned.
		/// </summary>
		public void SetDocument(uint DocumentId, ID EditId, ID ViewId, ID SoloNodeID)
		{
			SetDocument(DocumentId, EditId, ViewId, SoloNodeID, MTime.Unassigned, MTime.Unassigned);
		}
		/// <summary>
		/// With no document manager it returns and keeps the current document. The old document is
		/// unhooked first, and closed only when it came from the library; a host document stays
		/// open for its owner. If the new id gives no document, the editor is left without one and
		/// commands are not refreshed.
		/// </summary>
		private void SetDocument(uint DocumentId, ID EditId, ID ViewId, ID SoloNodeID, MTime Start, MTime End)
		{
			IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
			if (docMgr == null)
				return;

			// Close the old document
			if (_document != null)
			{
				_document.Changed -= OnDocument_Changed;
				if (IsOpenFromLibrary)
					docMgr.CloseDocument(_document.DocumentId);
				_document = null;
			}

			// Get the new document
			_document = docMgr.GetDocument(DocumentId);
			// The baseline is cleared first so a failed lookup does not leave the previous
			// document's version behind.
			_initialDocumentVersion = uint.MaxValue;

			// Hook the new document
			if (_document != null)
			{
				CurrentObject = _document;
				_initialDocumentVersion = _document.DocumentVersion;
				_document.Changed += OnDocument_Changed;
				// Nested models get the document before the player opens, so they are ready when
				// playback starts.
				UpdateDocumentOnNestedModels(this, DocumentId);

				// Tell the player to load the segment.
				if (_titlePlayerModel != null)
				{
					using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "TitleEditorModel: SetDocument() Open Player"))
					{
						// When both ends are assigned, the player opens on that range and starts
						// at Start; for example a clip at 10s lasting 5s opens on 10s to 15s and
						// starts at 10s.
						if (Start.IsAssigned && End.IsAssigned)
						{
							_titlePlayerModel.OpenPlayer(EditId, ViewId, SoloNodeID, SoloMode, IMGMode.Edit, Start, End, Start);
						}
						else
						{
							_titlePlayerModel.OpenPlayer(EditId, ViewId, SoloNodeID, SoloMode, IMGMode.Edit);
						}
					}
				}

				RefreshCommands();
			}
		}

		/// <summary>
		/// The bottom bar makes its OK and Cancel commands on this editor once the host has set
		/// the context navigator, as the montage editor does.
		/// </summary>
		public override void Initialize(MVCInfo info)
		{
			// The bottom bar is initialized after the base, with this editor as its owner.
			base.Initialize(info);
			if (_editorBottomBarModel != null)
			{
				_editorBottomBarModel.Initialize(this);
			}
		}

		/// <summary>
		/// Releases the player, the TAU registrations, the library handler and the document before
		/// asking the base to shut down, so these are already gone even if the base returns false.
		/// _hasShutDown then stops later objData assignments from calling Reset.
		/// </summary>
		public override bool Shutdown()
		{
			if (_titlePlayerModel != null)
			{
				_titlePlayerModel.ClosePlayer();
				TAUManager.UnregisterObject("TitlePlayerModel");
				_titlePlayerModel.PropertyChanged -= OnTitlePlayerChanged;
				_titlePlayerModel.PlayerStatusChanged -= OnTitlePlayerModelStatusChanged;
				_titlePlayerModel = null;
			}
			if ((_compactLibraryModel != null) && (_compactLibraryModel.LibraryModel != null))
			{
				_compactLibraryModel.LibraryModel.BrowserItemExecute -= OnBrowserItemExecute;
				TAUManager.UnregisterObject("TitleLibraryModel");
			}
			CloseDocument();

			if (!base.Shutdown())
			{
				return false;
			}
			MemDebug.ShouldCollect(this, "TitleEditorModel", "Model");
			_hasShutDown = true;
			return true;
		}

		/// <summary>
		/// Unhooks and clears the fields before closing, so no change event reaches this editor for
		/// a document it no longer holds. The document manager closes only library-opened
		/// documents.
		/// </summary>
		private void CloseDocument()
		{
			// Close the document
			if (_document != null)
			{
				_document.Changed -= OnDocument_Changed;

				uint docId = _document.DocumentId;
				_document = null;
				_initialDocumentVersion = uint.MaxValue;
				CurrentObject = null;

				IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
				if (docMgr != null && IsOpenFromLibrary)
					docMgr.CloseDocument(docId);
			}
		}
		#endregion

		#region ITitleEditorModel Members
		bool _isOpenFromLibrary = true;
		bool _isOpenFromTimeline = false;

		/// <summary>
		/// IModelData public property
		/// </summary>
		public override object objData
		{
			// Every assignment first resets the editor, unless it has shut down, and clears the
			// solo and view ids. A null value leaves the editor empty. Objects inside a host
			// document are edited in place with saving off; a library list opens a title as an
			// unsaved copy or opens a title project file.
			set
			{
				base.objData = value;

				if (!_hasShutDown)
				{
					Reset();
				}

				_soloID = ID.InvalidId;
				ViewID = ID.InvalidId;

				if (objData == null)
					return;
				IsMonitoringDisabled = false;
				_track = null;
				_defaultFileName = string.Empty;
				if (objData is IObjectsInDocument)
				{
					FilePath = string.Empty;
					IsOpenFromLibrary = false;
					IObjectsInDocument objectsInDoc = objData as IObjectsInDocument;
					// Without a document or a valid object id the setter stops here, with the
					// editor reset and empty.
					if (objectsInDoc.Document == null)
						return;

					if (objectsInDoc.ObjectID == null || objectsInDoc.ObjectID.IsInvalid())
						return;

					IObjectSnapshot objSnapshot = objectsInDoc.Document.GetObject(objectsInDoc.ObjectID);
					// For a menu, the object edited is the page renderer title that the menu
					// points to, not the menu itself. The menu is kept for ReconcileButtonNames.
					if (objSnapshot.Is<IDVDMenu>())
					{
						_menu = objSnapshot.As<IDVDMenu>();
						if (_menu.PageRendererId == null || _menu.PageRendererId.IsInvalid())
							return;

						objSnapshot = objectsInDoc.Document.GetObject(_menu.PageRendererId);
					}

                    _forceSaveAs = false;
					_allowSave = false;
					// A title inside a document (a clip of a movie's track, a menu's page) is
					// edited in place; a title that is its document's root stands alone.
					bool isStandAlone = objSnapshot.ObjectId.Equals(objectsInDoc.Document.RootObjectId);
					// An object that is not its document's root, of title or DVD type, is treated
					// as a clip on a timeline.
					if (!isStandAlone && (objSnapshot.ObjectType == ObjectType.Title || objSnapshot.ObjectType == ObjectType.DVD))
					{
						IsOpenFromTimeline = true;
						MTime recIn = MTime.Unassigned;
						MTime recOut = MTime.Unassigned;
						ISequence sequence = null;
						// Scans the objects passed with the clip. A track gives the clip's in
						// point, its out point as in point plus duration, and the solo id from the
						// clip's formatter. A sequence gives the view id, and monitoring is turned
						// off when the clip sits on a track that is neither video nor audio-video.
						for (int ii = 0; ii < objectsInDoc.AllObjects.Length; ii++)
						{
							if (objectsInDoc.AllObjects[ii] != null)
							{
								IObjectSnapshot obj = objectsInDoc.Document.GetObject(objectsInDoc.AllObjects[ii]);
								if (obj != null)
								{
									ITrack track = obj.As<ITrack>();
									if (track != null)
									{
										_track = track;
										uint clipIndex = track.GetClipIndex(objectsInDoc.ObjectID);
										recIn = track.GetRecIn(clipIndex);
										recOut = recIn + track.GetDuration(clipIndex);

										_soloID = track.GetFormatter(clipIndex);
									}
									else
									{
										sequence = obj.As<ISequence>();
										if (sequence != null)
										{
											ViewID = sequence.ObjectId;
											uint trackIndex;
											uint partIndex;
											if (sequence.GetTrackAndIndex(objSnapshot.ObjectId, out trackIndex, out partIndex))
											{
												SourceCategories trackType = sequence.GetTrackSourceCategories(trackIndex);
												if (trackType != SourceCategories.Video && trackType != SourceCategories.AV)
												{
													IsMonitoringDisabled = true;
												}
											}
										}
									}
								}
							}
						}

						SetTitleName(objSnapshot.Name);

						// With monitoring off, no document is attached: the player only plays the
						// sequence in normal mode over the clip's range, and only when view id,
						// range and solo id are all valid.
						if (IsMonitoringDisabled)
						{
							if (ViewID != null && !ViewID.IsInvalid() && recIn.IsAssigned && recOut.IsAssigned && _soloID != null && !_soloID.IsInvalid())
							{
								_titlePlayerModel.OpenPlayer(null, ViewID, _soloID, SoloMode, IMGMode.Normal, recIn, recOut, recIn);
							}
						}
						else
						{
							SourceID = objSnapshot.ObjectId;
							if (ViewID == null || ViewID.IsInvalid())
							{
								ViewID = SourceID;
							}

							// When the clip's range is known, the title is first prepared with the
							// sequence's video format at time zero, then opened on that range.
							if (recIn.IsAssigned && recOut.IsAssigned)
							{
								// Video format helps set matrix positions.
								ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
								if (registry != null && sequence != null)
								{
									ISource source = sequence.As<ISource>();
									VideoSourceInfo vidInfo;
									if (source.GetVideoSourceInfo(new MTime(0), out vidInfo))
									{
										IPrepareTitleCommand prepareTitleCommand = registry.CreateCommand<IPrepareTitleCommand>();
										if (prepareTitleCommand != null)
										{
											prepareTitleCommand.SetObject(SourceID);
											prepareTitleCommand.VideoFormat = vidInfo.VideoFormat;
											CommandSequence.Execute(prepareTitleCommand);
										}
									}
								}

								SetDocument(objectsInDoc.Document.DocumentId, SourceID, ViewID, _soloID, recIn, recOut);
							}
							else
							{
								SetDocument(objectsInDoc.Document.DocumentId, SourceID, ViewID, _soloID);
							}

						}
					}

					else if (isStandAlone && objSnapshot.ObjectType == ObjectType.Title)
					{
						IsOpenFromTimeline = false;
						SetTitleName(objSnapshot.Name);
						SourceID = objSnapshot.ObjectId;
						ViewID = SourceID;
						SetDocument(objectsInDoc.Document.DocumentId, objectsInDoc.Document.RootObjectId, objectsInDoc.Document.RootObjectId, ID.InvalidId);
					}
					else
						return;
				}
				else if (objData is IList<IDbObject>)
				{
					// Open from library
					IsOpenFromTimeline = false;
					IsOpenFromLibrary = true;
					IList<IDbObject> list = objData as IList<IDbObject>;
					// An empty list stops here, before RefreshCommands, with the editor reset.
					if (list.Count == 0)
						return;

					IDbObject dbObject = list[0];
					if ((dbObject.Record != null) && (dbObject.Record.AssetType == _titleAssetType))
					{
						IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
						if (docMgr != null)
						{
							uint docId;
							using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "TitleEditorModel: Set objData - Open Doc "))
							{
								// OpenDocument gives uint.MaxValue on failure, and nothing more is
								// done then.
								docId = docMgr.OpenDocument(dbObject.Record.Guid, false);
							}
							if (docId != uint.MaxValue)
							{
								IDocument doc = docMgr.GetDocument(docId);
                                // A library title is opened as a copy. Its first save must go
                                // through Save As, using a default file name made of the
                                // translated "Copy of" text and the record's display name in the
                                // mode's folder.
                                _forceSaveAs = true;
                                _allowSave = true ;
                                IFolderSettingsInspectorControlPanelModel folderModel = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
				
                                FilePath = string.Empty;
                                string newTitle = StringTranslator.GetString("Titler.CopyOf") + " " + dbObject.Record.DisplayName;
                                SetTitleName(newTitle);
                                if (TitleEditorMode == TitleEditorModes.Menu)
                                {
                                    _defaultFileName = Path.Combine(folderModel.MenuFilesFolder, newTitle + TitleEditorAssetTypes.MenuFileType);
                                }
                                else
                                {
                                    _defaultFileName = Path.Combine(folderModel.TitleFilesFolder, newTitle + TitleEditorAssetTypes.TitleFileType);
                                }
								// Before the title is shown, it is prepared with the project's
								// default video format.
								IProjectSettingsInspectorControlPanelModel projectSettingsModel = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
								if (projectSettingsModel != null)
								{
									// Video format helps set matrix positions.
									ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
									if (registry != null)
									{
										IPrepareTitleCommand prepareTitleCommand = registry.CreateCommand<IPrepareTitleCommand>();
										if (prepareTitleCommand != null)
										{
											prepareTitleCommand.SetObject(doc.RootObjectId);
											prepareTitleCommand.VideoFormat = projectSettingsModel.DefaultVideoFormat;
											CommandSequence.Execute(prepareTitleCommand);
										}
									}
								}

								if (doc != null)
								{
									SourceID = doc.RootObjectId;
									ViewID = SourceID;
									using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "TitleEditorModel: Set objData. Set Doc "))
									{
										SetDocument(docId, SourceID, ViewID, ID.InvalidId);
									}
								}
							}
						}
					}
					else if ((dbObject.Record.AssetType == _titleProjectType) && (dbObject.Record is DbFileRecord))
					{
						IsOpenFromTimeline = false;
						IsOpenFromLibrary = true;
						DbFileRecord record = dbObject.Record as DbFileRecord;
						IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
						if (docMgr != null)
						{
							FilePath = record.FullPath;
                            _forceSaveAs = false;
							_allowSave = true;
							SetTitleName(Path.GetFileName(FilePath));

							IDocument doc = null;
							// If this document already exists, open it read-only

							if (docMgr.IsDocumentEdited(FilePath))
							{
								doc = docMgr.OpenReadOnlyDocument(FilePath);
							}
							else
							{
								uint docId = docMgr.OpenDocument(FilePath, false);
								if (docId != uint.MaxValue)
								{
									doc = docMgr.GetDocument(docId);
								}
							}

							if (doc != null)
							{
								SourceID = doc.RootObjectId;
								ViewID = SourceID;
								SetDocument(doc.DocumentId, SourceID, ViewID, ID.InvalidId);
							}
						}
					}
				}
				// Save, Save As and the solo UI binding are refreshed after each assignment that
				// gets this far.
				RefreshCommands();
			}
		}

		public bool IsPlaying
		{
			get
			{
				if (_titlePlayerModel == null)
				{
					return false;
				}
				return _titlePlayerModel.IsPlaying;
			}
		}

		public void Pause()
		{
			if (_titlePlayerModel != null)
			{
				_titlePlayerModel.Pause();
			}
		}

		private bool IsOpenFromLibrary
        {
			get 
			{ 
				return _isOpenFromLibrary; 
			}
			set 
			{
                // Also updates the toolbar's resolution settings and clears the bottom bar's
                // LibraryButton flag; that flag is cleared whichever value is set.
                _isOpenFromLibrary = value;
                UpdateIsOpenFromLibraryState(value);
			}
		}

        private bool IsOpenFromTimeline
        {
            get
            {
                return _isOpenFromTimeline;
            }
            set
            {
                _isOpenFromTimeline = value;
                UpdateIsOpenFromTimelineState(value);
            }
        }

        private void UpdateIsOpenFromLibraryState(bool isOpenFromLibrary)
        {
            if (_titleToolbarModel != null)
            {
                _titleToolbarModel.IsResolutionSettingsAvailable = isOpenFromLibrary;
            }

            if (TitleEditorDebug.BottomBarOn && EditorBottomBarModel != null)
            {
                EditorBottomBarModel.Elements = EditorBottomBarModel.Elements  & ~EditorBottomBarElements.LibraryButton;
            }
        }

		private void UpdateIsOpenFromTimelineState(bool isOpenFromTimeline)
		{
			if ( _titleToolbarModel != null )
			{
				_titleToolbarModel.IsOpenFromTimeline = isOpenFromTimeline;
			}

		}
		#endregion

		#region Events

		#region Document events
		/// <summary>
		/// Document events are moved to the UI thread with Send priority. BeginInvoke queues the
		/// call, so the handler runs after this returns.
		/// </summary>
		void OnDocument_Changed(object sender, DocumentChangedEventArgs e)
		{
			if (AppDispatcher != null && sender is IDocument)
			{
				AppDispatcher.BeginInvoke(DispatcherPriority.Send, new OnDocumentChangedDelegate(OnDocumentChangedUIThread), sender as IDocument, e);
			}
		}

		public virtual void OnDocumentChangedUIThread(IDocument SenderDocument, DocumentChangedEventArgs changedArgs)
		{
			// On a modification the editor's own document is refreshed, even if the event came
			// from another document, and Dirty is raised so bindings read it again.
			if (changedArgs.ChangeType == DocumentChangeType.Modified)
			{
				if (_document != null)
					_document.Refresh();
                OnPropertyChanged("Dirty");
			}
		}
		#endregion
		#region Command events

		/// <summary>
		/// Update cached values on commands.  Will be used to update command buttons so they can be enabled or disabled.
		/// </summary>
		private void RefreshCommands()
		{
			// Both commands use _document in their CanExecute, so they are refreshed after each
			// document switch.
			_saveAsCommand.OnCanExecuteChanged();
			_saveCommand.OnCanExecuteChanged();
			// Raise event so bindings in GrapicControl will update their states
			OnPropertyChanged("ShowSoloUI");
		}

		/// <summary>
		/// Nothing happens while the library shows its scenes view. Document assets are dropped
		/// from the list, and the rest opens in a nested editor whose context navigator comes from
		/// the compact library.
		/// </summary>
		private void OnBrowserItemExecute(object sender, BrowserItemExecuteEventArgs e)
		{
			if (_compactLibraryModel.LibraryModel.IsScenesViewActive)
				return;
			IAssetTypeRegistry registry = PublicInterface.Get<IAssetTypeRegistry>();
			if (registry != null)
			{
				// The loop walks backwards so RemoveAt does not move items not yet checked; with
				// three items, index 2 is checked before 1 and 0.
				for (int ii = e.ExecutedDbObjects.Count - 1; ii >= 0; ii--)
				{
					if (registry.IsDocumentAsset(e.ExecutedDbObjects[ii].Record.AssetType))
					{
						e.ExecutedDbObjects.RemoveAt(ii);
					}
				}
			}

			if (e.ExecutedDbObjects.Count == 0)
				return;

			IEditorModelManager editorManager = PublicInterface.Get<IEditorModelManager>();
			if (editorManager != null)
			{
				Braveren.NGStudio.Api.IEditorModel editorModel = editorManager.GetEditorModel(e.ExecutedDbObjects, null, null);
				if (editorModel == null)
					return;
				IModel contextNavigationModel = _compactLibraryModel.CreateContextNavigator();
				editorModel.SetContextNavigationModel(contextNavigationModel, true);
				if (!editorModel.IsInitialized)
					editorModel.Initialize(MVCInfo);
				AddNestedEditorModel(editorModel);
			}
		}

		#endregion


		/// <summary>
		/// The window name is the translated editor label for the mode, a colon and the given name.
		/// </summary>
		private void SetTitleName(string name)
		{
            if (TitleEditorMode == TitleEditorModes.Menu)
            {
                Name = StringTranslator.GetString("Titler.MenuEditor") + ": " + name;
            }
            else
            {
                Name = StringTranslator.GetString("Titler.TitleEditor") + ": " + name;
            }
		}

		/// <summary>
		/// Responding to model host status changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="IsReady"></param>
		/// <param name="titler"></param>
		private void OnTitlePlayerModelStatusChanged(object sender, bool IsReady, ITitler titler)
		{
			// On ready, the editor moves from any old titler to the new one. It then fixes menu
			// button labels, passes itself as adapter to nested models and sizes pan-zoom. If the
			// new titler is null, it stops after detaching the old one.
			if (IsReady)
			{
				if (Titler != null)
				{
					Titler.Changed -= OnTitlerChanged;
				}
				Titler = titler;
				if(Titler == null)
				{
					return;
				}

				ReconcileButtonNames();

				IIMGAdapterModel passDown = this;
				if (Titler != null)
				{
					Titler.Changed += OnTitlerChanged;
				}
				UpdateAdapterOnNestedModels(this, passDown);
				if (_panZoomModel != null && Titler != null)
				{
					UpdatePanZoomOrigSize();
				}

                // In title mode, the default placeholder text is replaced with its translation,
                // but only when the translation differs.
                if ((Titler != null) && (TitleEditorMode == TitleEditorModes.Title))
                {
                    string oldText = "Your Text Here";
                    string newText = StringTranslator.GetString("Titler.YourTextHere");
                    if (oldText != newText)
                    {
                        Titler.ReplaceStringInTitle(oldText, newText);
                    }
                }
			}
			else
			{
				if (Titler != null)
				{
					Titler.Changed -= OnTitlerChanged;
				}
				// On not ready, nested models lose their adapter before Titler is cleared.
				UpdateAdapterOnNestedModels(this, null);
				Titler = null;
			}
		}

		private void UpdatePanZoomOrigSize()
		{
			if (TitlePlayerModel == null)
			{
				return;
			}
			// The content width is stretched by pixel aspect; for example 720 pixels at aspect 1.5
			// and 480 lines give an original size of 1080 by 480.
			VideoFormat vidFormat = TitlePlayerModel.GetInlayVideoFormat();
			if (_panZoomModel != null)
			{
				_panZoomModel.OriginalContentSize = new Size(vidFormat.PixelX.Value * vidFormat.PixelAspect.Value, vidFormat.PixelY.Value);
			}
		}

		private void ReconcileButtonNames()
		{
			// Only menus with a loaded menu object and an attached titler are handled. Each button
			// on page 0 gets its template name as the label of the titler object whose render id
			// its link gives.
			if (TitleEditorMode != TitleEditorModes.Menu || _menu == null)
			{
				return;
			}

			if (Titler == null)
				return;

			uint nButtons = _menu.Page_GetNButtons(0);

			for (uint i = 0; i < nButtons; i++)
			{
				string lbl = _menu.Page_Button_GetTemplateName(0, i);

				uint renderID = _menu.Links_GetRenderID(i);
				Titler.SetButtonLabel((int)renderID, lbl);
			}
		}

		/// <summary>
		/// Handles the cases for the various titlePlayer notification types...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTitlePlayerChanged(object sender, PropertyChangedEventArgs e)
		{
            // Nothing is passed on unless both the layer list and the toolbar exist.
            if ((_layerListModel == null) || (_titleToolbarModel == null))
			{
				return;
			}

			switch (e.PropertyName)
			{
				case "IsPlaying":
                    _layerListModel.IsPlaying = _titlePlayerModel.IsPlaying;
                    _titleToolbarModel.IsPlaying = _titlePlayerModel.IsPlaying;
					break;
				case "Position":
					MTime currentPosition = _titlePlayerModel.Position;
					_layerListModel.Position = currentPosition;
					_titleToolbarModel.Position = currentPosition;
					break;
				case "StartPos":
					_layerListModel.StartPos = _titlePlayerModel.StartPos;
					// Duration is recomputed from both ends whenever either one changes, for
					// example end 20s minus start 5s gives 15s.
					_titleToolbarModel.Duration = _titlePlayerModel.EndPos - _titlePlayerModel.StartPos;
					break;
				case "EndPos":
					_layerListModel.EndPos = _titlePlayerModel.EndPos;
					_titleToolbarModel.Duration = _titlePlayerModel.EndPos - _titlePlayerModel.StartPos;
					break;
				case "IsInlayEnabled":
					// Canvas pan and zoom is offered only while the inlay is off, and the
					// IsCanvasPnZInteractionEnabled setter still applies its own rule.
					IsCanvasPnZInteractionEnabled = !_titlePlayerModel.IsInlayEnabled;
					break;
				case "FrameRate":
					_titleToolbarModel.FrameRate = _titlePlayerModel.FrameRate;
					break;
				case "VideoFormat":
					UpdatePanZoomOrigSize();
					break;
				case "IsFullScreen":
                    if (FullScreenCommand != null)
                    {
                        FullScreenCommand.State = _titlePlayerModel.IsFullScreen;
                    }
					break;
			}
		}

		/// <summary>
		/// Titler events are queued on the UI thread with Send priority, in the same way as
		/// document events.
		/// </summary>
		private void OnTitlerChanged(object sender, TitleChangedEventArgs e)
		{
			AppDispatcher.BeginInvoke(DispatcherPriority.Send, new OnTitleChangedDelegate(OnTitleChangedUIThread), sender, e);
		}

		private delegate void OnTitleChangedDelegate(object sender, TitleChangedEventArgs changedArgs);
		private void OnTitleChangedUIThread(object sender, TitleChangedEventArgs e)
		{
			// Only scene changes are handled: the player's duration is set to the titler's scene
			// duration.
			foreach (TitleChangedInfo changedInfo in e.ChangedObjectIds)
			{
				TitlerNotificationTypes notificationType = changedInfo.type;
				switch (notificationType)
				{
					case TitlerNotificationTypes.SceneChange:
						if (Titler != null)
						{
							MTime duration = new MTime(Titler.GetSceneDuration());
							if (_titlePlayerModel != null)
							{
								_titlePlayerModel.SetDuration(duration);
							}
						}
						break;
				}
			}
		}
		#endregion
		#region Adapter and document passing support
		/// <summary>
		/// A removed model also loses its adapter, so it no longer refers to this editor's titler.
		/// </summary>
		public override void RemoveNestedModel(IModel model)
		{
			base.RemoveNestedModel(model);
			if (model is IBaseTitleEditorModel)
			{
				(model as IBaseTitleEditorModel).Adapter = null;
			}
		}

		/// <summary>
		/// Recusive update on all models.
		/// </summary>
		/// <param name="Model"></param>
		/// <param name="NewAdapterValue"></param>
		private void UpdateAdapterOnNestedModels(IModel Model, IIMGAdapterModel NewAdapterValue)
		{
			// Sets Adapter on each direct nested model of Model that implements
			// IBaseTitleEditorModel; passing null detaches them all.
			if (Model.HasNestedModels)
			{
				foreach (IModel nestedModel in Model.NestedModels)
				{
					if (nestedModel is IBaseTitleEditorModel)
					{
						IBaseTitleEditorModel editorModel = nestedModel as IBaseTitleEditorModel;
						editorModel.Adapter = NewAdapterValue;
					}
				}
			}
		}

		/// <summary>
		/// Reset sets a lot of pointers to null so after this function we
		/// don't rely on anything. It also resets all nested models.
		/// </summary>
		private void Reset()
		{
			// Close player that is using the document for playback.
			if (_titlePlayerModel != null)
			{
				// The player is closed first because it plays from the document closed below.
				// Nested models then lose their adapter and document before each is reset.
				_titlePlayerModel.ClosePlayer();
			}
			UpdateAdapterOnNestedModels(this, null);
			RemoveDocumentFromNestedModels(this);
			// close the document.
			CloseDocument();

			//member nested nodels to null document.
			if (HasNestedModels)
			{
				foreach (IModel nestedModel in NestedModels)
				{
					if (nestedModel is IBaseTitleEditorModel)
					{
						IBaseTitleEditorModel editorModel = nestedModel as IBaseTitleEditorModel;
						editorModel.ResetModel();
					}
				}
			}
		}

		/// <summary>
		/// Updates all nested models with a document.
		/// </summary>
		/// <param name="Model"></param>
		/// <param name="NewDocumentId"></param>
		private void UpdateDocumentOnNestedModels(IModel Model, uint NewDocumentId)
		{
			if (Model.HasNestedModels)
			{
				// Each title-editor nested model gets the document by its own lookup of the id;
				// without a document manager none are updated.
				IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
				if (docMgr == null)
					return;

				foreach (IModel nestedModel in Model.NestedModels)
				{
					if (nestedModel is IBaseTitleEditorModel)
					{
						IBaseTitleEditorModel editorModel = nestedModel as IBaseTitleEditorModel;
						editorModel.Document = docMgr.GetDocument(NewDocumentId);
					}
				}
			}
		}

		/// <summary>
		/// true makes each title-editor nested model stop following document changes, and false
		/// makes it follow them again; the nested-editor handlers use them as a pair.
		/// </summary>
		private void UnHookDocumentChanges(IModel Model, bool unhook)
		{
			if (Model.HasNestedModels)
			{
				foreach (IModel nestedModel in Model.NestedModels)
				{
					if (nestedModel is IBaseTitleEditorModel)
					{
						IBaseTitleEditorModel editorModel = nestedModel as IBaseTitleEditorModel;
						if (unhook)
						{
							editorModel.UnHookDocumentChanges();
						}
						else
						{
							editorModel.HookDocumentChanges();
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the document from all nested models.
		/// </summary>
		/// <param name="Model"></param>
		private void RemoveDocumentFromNestedModels(IModel Model)
		{
			if (Model.HasNestedModels)
			{
				foreach (IModel nestedModel in Model.NestedModels)
				{
					if (nestedModel is IBaseTitleEditorModel)
					{
						IBaseTitleEditorModel editorModel = nestedModel as IBaseTitleEditorModel;
						editorModel.Document = null;

					}
				}
			}
		}
		#endregion
		#region Command Overrides
		protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			base.OnCommandExecuted(sender, e);
			// Command results may arrive on another thread, so they are moved to the UI thread
			// with Normal priority when needed.
			if (AppDispatcher != null && !AppDispatcher.CheckAccess())
			{
				AppDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => DoOnCommandExecuted(sender, e)));
			}
			else
			{
				DoOnCommandExecuted(sender, e);
			}
		}
		private void DoOnCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			// The busy flag is cleared before the simulate check, so simulated commands clear it
			// too.
			IsCommandExecuting = false;
			ICommandInfo commandInfo = e.CustomCommandInfo;
			if (commandInfo.Simulate)
			{
				return;
			}
			// WPF is asked to re-query CanExecute on every command, since the command may have
			// changed what is allowed.
			CommandManager.InvalidateRequerySuggested();
			// This is where an Open from ExecuteOpen finishes. A library-opened editor adopts the
			// new document. Otherwise the just-opened document is closed again, so the host's
			// object stays in the editor.
			if (commandInfo.CommandType == typeof(IOpenDocumentCommand))
			{
				INewDocumentCommandInfo newDocInfo = e.CustomCommandInfo as INewDocumentCommandInfo;
				if (newDocInfo != null)
				{
					IDocumentManager mgr = PublicInterface.Get<IDocumentManager>();
					if (mgr != null)
					{
						IDocument document = mgr.GetDocument(newDocInfo.DocumentId);
						if (document != null)
						{
							if (IsOpenFromLibrary == false)
							{
								mgr.CloseDocument(document.DocumentId);
							}
							else
							{
								SourceID = document.RootObjectId;
								ViewID = SourceID;
								SetDocument(newDocInfo.DocumentId, SourceID, ViewID, ID.InvalidId);
							}
						}
					}
				}
			}
		}
		protected override void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
		{
			// The flag is set before the base handler runs, so bindings see the editor as busy
			// from the start.
			IsCommandExecuting = true;
			base.OnCommandExecuting(sender, e);
		}
		protected override void OnCommandProgress(object sender, CommandExecutionProgressedEventArgs e)
		{
			base.OnCommandProgress(sender, e);
		}
		#endregion
		#region IConnectIMG Members
		bool _hasShutDown = false;
		#endregion
		#region Solo handling

		ModelCommand _SoloCommand;
		public ICommand SoloCommand
		{
			get
			{
				return _SoloCommand;
			}
		}

		/// <summary>
		/// Only a SoloContextMode value can execute.
		/// </summary>
		public bool SoloCommandCanExecute(object Parameter)
		{
			return Parameter is Braveren.TaltaNia.SoloContextMode;
		}

		public void SoloCommandExecute(object Parameter)
		{
			if (Parameter is SoloContextMode)
				SoloMode = (SoloContextMode)Parameter;
		}
		private SoloContextMode _SoloMode = SoloContextMode.Solo;

		public SoloContextMode SoloMode
		{
			get
			{
				return _SoloMode;
			}
			set
			{
				// A new mode is applied to the player, and only when a solo id from a timeline
				// clip exists.
				if (_SoloMode != value)
				{
					_SoloMode = value;
					UpdateSoloMode();
					OnPropertyChanged("SoloMode");
				}
			}
		}

		private void UpdateSoloMode()
		{
			if (_titlePlayerModel == null || _soloID.IsInvalid())
				return;
			_titlePlayerModel.SetSolo(_soloID, ID.InvalidId, SoloMode);
		}

		ID _soloID = ID.InvalidId;

		/// <summary>
		/// True only for a clip opened from a track, whose formatter supplied the solo id.
		/// </summary>
		public bool ShowSoloUI
		{
			get { return !_soloID.IsInvalid(); }
		}

		/// <summary>
		/// Allows the sub class to react to model data for contained editors
		/// </summary>
		/// <param name="sender">ContextNavigator</param>
		/// <param name="_objData">The data that was executed for editing.</param>
		/// <param name="hint">Suggested editor</param>
		protected override void OnEditingObjectChanged(IContextNavigationModel sender, object _objData, String hint)
		{
			// Null or an empty library list leaves the editor's current content in place; anything
			// else goes through the objData setter, which resets and reloads.
			if ((_objData == null) || (((_objData is IList<IDbObject>) == true) && ((_objData as IList<IDbObject>).Count == 0)))
			{
				return;
			}
			// Any other editors must update this property.
			objData = _objData;
		}

		public override IModel ContextNavigationModel
		{
			get
			{
				return base.ContextNavigationModel;
			}
			protected set
			{
				base.ContextNavigationModel = value;
				// The bottom bar's library becomes the new navigator if it is a rich library
				// model, otherwise null.
				_editorBottomBarModel.LibraryModel = ContextNavigationModel as IRichLibraryModel;
			}
		}
		#endregion

		bool _forceSaveAs;
		string _defaultFileName;
		IDVDMenu _menu;

        /// <summary>
        /// Static, so every editor instance shares the last Save As folder for each mode.
        /// </summary>
        private static string menuInitialDirectory;
        private static string titleInitialDirectory;

		#region Trim Handling
		bool _isMonitoringDisabled = false;
		bool IsMonitoringDisabled
		{
			get
			{
				return _isMonitoringDisabled;
			}
			set
			{
				// The value is passed on to the player as well, when one exists.
				_isMonitoringDisabled = value;
				// Pass value to main canvas player model if available.
				if (_titlePlayerModel != null)
				{
					_titlePlayerModel.IsMonitoringDisabled = value;
				}
			}
		}

		ITrack _track;

		/// <summary>
		/// Allows an update only for a timeline clip whose track is known, only for changes that
		/// are not undo or redo, and only when that track itself was modified. Every other case
		/// returns false.
		/// </summary>
		public override bool IsUpdateAllowed(DocumentChangedEventArgs changes)
		{
			if (IsOpenFromTimeline && _track != null && changes.ChangeType != DocumentChangeType.UndoRedo)
			{
				foreach (ObjectChangedInfo changedInfo in changes.ChangedObjectIds)
				{
					if (_track.ObjectId == changedInfo.ObjectId && changedInfo.ChangeType == ObjectChangeType.Modified)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion
	}
}
