/*
 * Drives a disc-authoring editor on top of the movie editor. It builds the child models for the
 * menu list, chapter list, menu overlay, menu preview and toolbar, and keeps them in step with the
 * current document and the selected menu. Setting Document passes the new document to the child
 * component models, caches the root project and subscribes to document changes. Selection changes
 * are then handled on the UI dispatcher, which finds the selected menu and pushes its menu info to
 * the children. The objData setter is the entry point: it opens an existing project, builds one
 * from library items or from a sequence, or creates an empty one, while menu heights and
 * navigation mode are kept as per-sequence metadata or in settings.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Controls;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.DVDEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using MovieEditorNS;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using AssetDb = Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.Api;
using System.Collections.Generic;
using System.Windows.Threading;

namespace  Braveren.NGStudio.Editors.DVDEditorNS
{
	/// <summary>
	/// Adds disc menu state to the base movie editor. The menu-related state is _selectedMenu and
	/// _project, and both are re-derived from the current document.
	/// </summary>
	public class DVDEditorModel : MovieEditorModel, IDVDEditorModel, IContextNavigationModel
    {
        #region Attributes
        /// <summary>
        /// Child models are created once in the constructor and registered as nested models. Only
        /// the menu list has a setter, and that setter is private.
        /// </summary>
        private IDVDMenuListModel _dvdMenuListModel;
        private IDVDChapterListModel _dvdChapterListModel;
        private IMenuOverlayModel _menuOverlayModel;
        private DVDMenuPreviewModel _dvdMenuPreviewModel;
        private IDVDToolbarModel _dvdToolbarModel;
        /// <summary>
        /// NaN means no stored height. CreateMetaDataBag leaves the property out while this holds
        /// NaN.
        /// </summary>
        private double _dvdMenuHeight;
        /// <summary>
        /// Filled lazily by AppDispatcher from the current Application.
        /// </summary>
        private Dispatcher _appDispatcher;
        /// <summary>
        /// Root project of the current document, refreshed by UpdateProject each time Document is
        /// set. It is null when no document has been set.
        /// </summary>
        private IDVDProject _project;

        /// <summary>
        /// Starts at zero. Only OpenPlayer changes it, through the private setter that raises
        /// PropertyChanged.
        /// </summary>
        private MTime _selectedMenuDuration = new MTime(0);

        // asset types
        private uint _pictureAssetType;
        /// <summary>
        /// Type ids are looked up once in the constructor. Picture and video ids filter items when
        /// a new project is built from library objects, the project id finds a project file to
        /// open, and the two menu ids mark items that go to the menu list instead of the timeline.
        /// </summary>
        private uint _videoAssetType;
        private uint _dvdProjectAssetType;
        private uint _dvdMenuAssetType;
        private uint _dvdMenuAssetTypeCustom;

        /// <summary>
        /// Backing field of SelectedMenu. Writing through the property also refreshes the preview's
        /// name.
        /// </summary>
        private IDVDMenu _selectedMenu;
        /// <summary>
        /// Both commands are created in the constructor and handed to the preview model, so the
        /// preview's buttons run this model's handlers.
        /// </summary>
        private readonly ModelCommand _showSimulatorCommand;
        private readonly ModelCommand _editMenuCommand;
        /// <summary>
        /// Localized label that prefixes the preview name. For example, menu index 0 yields
        /// "&lt;label&gt; 1" in UpdateSelectedMenuName.
        /// </summary>
        private string _menuString;


        /// <summary>
        /// Last horizontal resolution applied to the preview player's quality. The -1 start value
        /// means the first positive width is always applied.
        /// </summary>
        int _prevResolutionX = -1;

        #endregion  Attributes


        #region Class Functions

        /// <summary>
        /// Settings section under which navigation mode and heights are read and written.
        /// </summary>
        protected override string GetSettingsPath()
        {
            return "DVDEditorModel";
        }

        /// <summary>
        /// Stores the new default folder for disc documents and saves the folder settings
        /// immediately. Nothing happens if that settings model is not registered.
        /// </summary>
        public override void SaveDefaultOpenFolder(string newFolder)
        {
            IFolderSettingsInspectorControlPanelModel folders = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            if (folders != null)
            {
                folders.DvdDocumentsFolder = newFolder;
                folders.SaveChanges();
            }
        }

		#endregion

        #region activation

        /// <summary>
        /// The setter forwards to the base and then resumes or suspends the menu preview through
        /// OnIsActiveChanged. This happens even when the value did not change.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            set
            {
                base.IsActive = value;
                OnIsActiveChanged(value);
            }
        }

        /// <summary>
        /// Makes sure a library browser preset for disc menus exists. The preset name is read from
        /// settings, defaulting to "DVDMenuTab". If the browser lacks that preset, a new one is
        /// added, its generated name is written back to settings, and it is activated with the disc
        /// menu filter. An existing preset is left untouched and is not activated here.
        /// </summary>
        private void AddLibraryDvdMenuTab()
        {
            if (BrowserModel != null)
            {
                ISettings s = PublicInterface.Get<ISettings>();
                string presetName = s.ReadSettingString(DVDEditorSettings.Path, "DVDMenuTab", "DVDMenuTab");
                if (!BrowserModel.PresetExists(presetName))
                {
                    presetName = BrowserModel.AddNewPreset();
                    s.WriteSettingString(DVDEditorSettings.Path, "DVDMenuTab", presetName);
                    BrowserModel.ActivatePreset(presetName, DVDEditorRegistration.DiscMenuFilter);
                }
            }
        }


        /// <summary>
        /// On activation this adds the menu tab and resumes the preview. On deactivation it
        /// suspends the preview unless SuspendClosed is set. ExecuteShowSimulator sets that flag
        /// while the simulator window opens, so the preview is not suspended then.
        /// </summary>
        private void OnIsActiveChanged(bool IsActive)
        {
            if(IsActive)
            {
                // this is here instead of Initialize, since when the DVDESidebarInfo is hidden we don't want the
                // seperate tab to appear, as that device would only allow the user to remove it from the 
                // griddableselector, which they don't expect to see, given that the DVDE Audio devices are hidden.
                AddLibraryDvdMenuTab();
                if (DVDMenuPreviewModel != null)
                {
                    DVDMenuPreviewModel.Resume();        
                }
            }
            else
            {
                if(DVDMenuPreviewModel != null && !SuspendClosed)
                {
                    DVDMenuPreviewModel.Suspend();
                }
            }
        }
        #endregion activation
        
        /// <summary>
        /// Returns the factory's shared new command instead of the base one.
        /// </summary>
        protected override ICommand GetNewCommand()
        {
            ICommand newCommand = DVDEditorModelFactory.NewCommand;
 
            return newCommand;
        }

		#region menu editing
        /// <summary>
        /// Counts as open only when the preview model exists and has an asset loaded.
        /// </summary>
        public bool IsPlayerOpen()
        {
            return (DVDMenuPreviewModel != null && DVDMenuPreviewModel.IsAssetLoaded);
        }

        /// <summary>
        /// The call is ignored if any argument is null. The document is loaded into the preview
        /// only when no asset is loaded yet, so repeated calls just switch the selected menu; on
        /// that first load a disc playee is put into normal render mode. Afterwards the menu's
        /// duration is recorded, its menu info is pushed to the children, and Edit Menu is
        /// requeried, which can now run.
        /// </summary>
        public void OpenPlayer(IDocument document, IDVDProject project, IDVDMenu selectedMenu)
        {
            if (document == null || project == null || selectedMenu == null)
            {
                return;
            }

            // Setting SelectedMenu also renames the preview from the project's menu index.
            SelectedMenu = selectedMenu;

            if (DVDMenuPreviewModel != null && !DVDMenuPreviewModel.IsAssetLoaded)
            {
                DVDMenuPreviewModel.SetDocument(document);
                
                if (DVDMenuPreviewModel.Player != null &&
                    DVDMenuPreviewModel.Player.Playee != null &&
                    DVDMenuPreviewModel.Player.Playee is IDVDPlayee)
                {
                    (DVDMenuPreviewModel.Player.Playee as IDVDPlayee).RenderMode = IMGMode.Normal;
                }
            }

            SelectedMenuDuration = selectedMenu.Duration;

            UpdateMenuInfo(project, selectedMenu);

             _editMenuCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Needs the timeline for its video format; without a timeline nothing is updated. Menu
        /// info for this project and menu in that format comes from the IDVDInfo service. If that
        /// info is non-null, it is assigned to every direct child that is an IBaseDVDEditorModel.
        /// </summary>
        public void UpdateMenuInfo(IDVDProject project, IDVDMenu selectedMenu)
        {
            if (TimelineModel == null) return;

            VideoFormat videoFormat =  TimelineModel.VideoFormat;

            // Disposed in the finally block, so it ends even if fetching the menu info throws.
            GBMess mess = new GBMess(RD.User, RD.DVDEditorPerformance, "DVD Editor: get button info from img");
            try
            {
                IDVDInfo dvdInfo = PublicInterface.Get<IDVDInfo>();
                IDVDMenuInfo dvdMenuInfo = dvdInfo.GetMenuInfo(project, selectedMenu, videoFormat);
                if (dvdMenuInfo != null)
                {
                    UpdateDVDMenuInfoOnNestedModels(this, dvdMenuInfo);
                }
            }
            finally
            {
       
                mess.Dispose();
            }
        }

        /// <summary>
        /// Reverses OpenPlayer. It clears the selected menu, which empties the preview name,
        /// unloads the preview and clears menu info on the children. It then requeries Edit Menu,
        /// which can no longer run because no menu is selected.
        /// </summary>
        public void ClosePlayer()
        {
            SelectedMenu = null;
            if (DVDMenuPreviewModel != null)
            {
                DVDMenuPreviewModel.Unload();
            }
            UpdateDVDMenuInfoOnNestedModels(this, null);

             _editMenuCommand.OnCanExecuteChanged();
        } 

        #endregion
        #region Command Properties

        /////////////////////////////////////////////////////////////
        //
        // Command Properties
        //
        /////////////////////////////////////////////////////////////

        // IWindowEditorModel properties required by Editor Container
        #region IWindowEditorModel

        public override string Description
        {
            get { return "DVD Editor Model"; }
        }
        #endregion IWindowEditorModel
        #region Menu Editing

        public ICommand ShowSimulatorCommand
        {
            get { return _showSimulatorCommand; }
        }

        /// <summary>
        /// Does nothing without both a document and a sequence. An empty sequence shows a localized
        /// message box and returns. Otherwise the document is fetched by id into
        /// CurrentActiveObject, and the info player window opens in simulator mode. SuspendClosed
        /// stays true around that call so that deactivation meanwhile does not suspend the menu
        /// preview.
        /// </summary>
        private void ExecuteShowSimulator(object parameter)
        {
            if(Document != null && Sequence != null)
            {
                bool isEmptySeq = DVDEditorModelFactory.IsSequenceEmpty(Sequence);
                if (isEmptySeq)
                {
                    string sMsg;
                    string sTitle;
                    
                    sTitle = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.SimulatePlay.EmptyProjectTitle");
                    sMsg = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.SimulatePlay.EmptyProjectMsg");
                    BraverenMessageBox.Show(System.Windows.Application.Current.MainWindow, sMsg, sTitle, MessageBoxButton.OK, MessageBoxResult.OK);

                    return;
                }
                IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
                CurrentActiveObject = dm.GetDocument(Document.DocumentId);

                SuspendClosed = true;
                // Handed to DisposeOnIdle instead of being disposed here.
                GBMess mess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Open DVD Simulator", TAUManager.TauMessResult, "OpenEditor");
                GBMess.DisposeOnIdle(mess);
                InfoPlayerWindow.EnsureVisible(this, InfoPlayerMode.Simulator, Application.Current.MainWindow, true);
                SuspendClosed = false;
            }
        }

        public ICommand EditMenuCommand
        {
            get { return _editMenuCommand; }
        }

        /// <summary>
        /// Opens the nested editor for the selected menu, and the order of steps matters. The
        /// preview is closed and child document listeners are unhooked first. The nested editor is
        /// then detached from context navigation, initialized if needed, subscribed to and added as
        /// a nested model. OnMenuEditorShuttingDown reverses these steps. If the manager returns no
        /// editor, nothing changes.
        /// </summary>
        private void ExecuteEditMenu(object parameter)
        {
            GBMess mess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "DVD Editor: edit menu open time", TAUManager.TauMessResult, "OpenEditor");
            try
            {
                if (CanExecEditMenu(parameter))
                {
                    IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
                    if (manager != null)
                    {
                        // The editor is requested for the selected menu object inside the current
                        // document, sharing this model's command sequence.
                        ID[] objectIds = new ID[] { SelectedMenu.ObjectId };
                        ObjectsInDocument od = new ObjectsInDocument(Document, objectIds);
                        IEditorModel editor;
                        using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "GetEditorModel"))
                        {
                            editor = manager.GetEditorModel(od, null, this.CommandSequence);

                            if (editor != null)
                            {
                                ClosePlayer();

                                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "UnHookDocumentChanges"))
                                {
                                    UnHookDocumentChanges(this, true);
                                }

                                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "OnNestedEditorOpened"))
                                {
                                    OnNestedEditorOpened(editor);
                                }

                                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SetContextNavigationModel"))
                                {
                                    editor.SetContextNavigationModel(null, false);
                                }
                                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "editor.Initialize"))
                                {
                                    if (!editor.IsInitialized)
                                    {
                                        editor.Initialize(new MVCInfo());
                                    }
                                }

                                // Removing before adding keeps exactly one subscription if the
                                // same editor instance is returned again.
                                editor.ShuttingDown -= OnMenuEditorShuttingDown;
                                editor.ShuttingDown += OnMenuEditorShuttingDown;
                                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "AddNestedModel"))
                                {
                                    AddNestedModel(editor);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Disposal is deferred to idle on every path, including when the command cannot
                // run.
                GBMess.DisposeOnIdle(mess);
            }
        }

        /// <summary>
        /// Edit Menu can run only while a menu is selected, that is, after OpenPlayer or a
        /// selection change and before ClosePlayer.
        /// </summary>
        private bool CanExecEditMenu(object parameter)
        {
            if (SelectedMenu != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detaches from the closing editor and removes it from the nested models. It then notifies
        /// the base and hooks the child document listeners back up, so children again follow
        /// document changes.
        /// </summary>
        private void OnMenuEditorShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            IEditorModel editor = sender as IEditorModel;

            editor.ShuttingDown -= OnMenuEditorShuttingDown;

            RemoveNestedModel(editor);

            OnNestedEditorClosed(this, e);
            UnHookDocumentChanges(this, false);         
        }
        #endregion
        #endregion Command Properties

        #region Command Functions

        /////////////////////////////////////////////////////////////
        //
        // Command Functions
        //
        /////////////////////////////////////////////////////////////


        protected override void ExecuteInsertToTimeline(object parameter)
        {
            // A browser selection made only of menu assets goes to the menu list. Any other
            // selection falls back to the base insert.
            if (!AddMediaToMenuList(BrowserSelectedDbObjects))
            {
                base.ExecuteInsertToTimeline(parameter);
            }
        }

        protected override void ExecuteSendToTimeline(object parameter)
        {
            // Same routing as the insert command, with the base send as the fallback.
            if (!AddMediaToMenuList(BrowserSelectedDbObjects))
            {
                base.ExecuteSendToTimeline(parameter);
            }
        }

        /// <summary>
        /// Returns true only when a menu list model exists and the selection has at least one item,
        /// all of them menu assets of either menu type; those items are then appended to the list.
        /// It reads BrowserSelectedDbObjects directly, which is also what both callers pass in.
        /// Examples: [menu, menu] returns true; [menu, video] returns false at the video; an empty
        /// selection returns false.
        /// </summary>
        private bool AddMediaToMenuList(IList<AssetDb.IDbObject> dbObjects)
        {
            IList<AssetDb.IDbObject> DiscProjects = new List<AssetDb.IDbObject>();

            foreach (AssetDb.IDbObject dbObject in BrowserSelectedDbObjects)
            {
                if (dbObject.Record.AssetType == _dvdMenuAssetType || dbObject.Record.AssetType == _dvdMenuAssetTypeCustom)
                {
                    DiscProjects.Add(dbObject);
                }
                else
                {
                    // don't allow the transistion if any of the objects are not Disc Projects
                    return false;
                }
            }

            if (DVDMenuListModel != null && DiscProjects.Count > 0)
            {
                DVDMenuListModel.AppendMenuToList(DiscProjects);
                return true;
            }

            return false;
        }

	    public IDVDMenuListModel DVDMenuListModel
        {
            get
            {
                return _dvdMenuListModel;
            }

            private set
            {
                _dvdMenuListModel = value;
            }
        }

        public IDVDChapterListModel DVDChapterListModel
        {
            get
            {
                return _dvdChapterListModel;
            }
        }

        public IMenuOverlayModel MenuOverlayModel
        {
            get
            {
                return _menuOverlayModel;
            }
        }

        public DVDMenuPreviewModel DVDMenuPreviewModel
        {
            get
            {
                return _dvdMenuPreviewModel;
            }
        }

        public IDVDToolbarModel DVDToolbarModel
        {
            get
            {
                return _dvdToolbarModel;
            }
        }

        /// <summary>
        /// The private setter raises PropertyChanged only when the duration actually changes.
        /// </summary>
        public MTime SelectedMenuDuration
        {
            get
            {
                return _selectedMenuDuration;
            }

            private set
            {
                if (_selectedMenuDuration != value)
                {
                    _selectedMenuDuration = value;
                    OnPropertyChanged("SelectedMenuDuration");
                }
            }
        }

        /// <summary>
        /// Shows an empty name when there is no project, no selected menu or an invalid menu id.
        /// Otherwise it shows the label plus the 1-based menu index, so index 2 gives
        /// "&lt;label&gt; 3".
        /// </summary>
        private void UpdateSelectedMenuName()
        {
            if (_project == null || SelectedMenu == null || SelectedMenu.ObjectId.IsInvalid())
            {
                DVDMenuPreviewModel.Name = String.Empty;
            }
            else
            {
                uint menuIndex = _project.GetMenuIndex(SelectedMenu.ObjectId);
                DVDMenuPreviewModel.Name = String.Format("{0} {1}", _menuString, (menuIndex + 1).ToString());
            }
        }

        /// <summary>
        /// Only a real change goes to the base and is mirrored to the preview. The preview's own
        /// IsDualMode change returns through OnDVDMenuPreviewModelPropertyChanged, and the equality
        /// check stops that round trip from repeating.
        /// </summary>
        public override bool IsDualMode
        {
            get
            {
                return base.IsDualMode;
            }
            set
            {
                if (base.IsDualMode != value)
                {
                    base.IsDualMode = value;
                    DVDMenuPreviewModel.IsDualMode = IsDualMode;
                }    
            }
        }

        /// <summary>
        /// Infinite values are ignored. NaN is accepted and means no stored height, which is how
        /// LoadNavigationSettings and RestoreMetadata clear it. PropertyChanged is raised only when
        /// the comparison sees a change.
        /// </summary>
        public double DVDMenuHeight
        {
            get
            {
                return _dvdMenuHeight;
            }

            set
            {
                if (_dvdMenuHeight != value && !Double.IsInfinity(value))
                {
                    _dvdMenuHeight = value;
                    OnPropertyChanged("DVDMenuHeight");
                }
            }
        }

        #endregion Command Functions

        // //////////////////////////////////////////////////////

        //
        // Utility functions
        //
        #region Locals
        #region DocumentPath

        protected override String GetDocumentsFolder(IFolderSettingsInspectorControlPanelModel settings)
        {
            // Returns empty without settings. Otherwise it resolves the disc documents folder,
            // falling back to the default documents folder, through GetOrCreateDocumentsFolder.
            if (settings == null) return String.Empty;

            string currentDocumentFolder = settings.DvdDocumentsFolder;
            string defaultDocumentFolder = settings.DefaultDocumentsFolder;
            return GetOrCreateDocumentsFolder(currentDocumentFolder, defaultDocumentFolder);
        }

        protected override void SetDocumentsFolder(IFolderSettingsInspectorControlPanelModel settings, string documentFolder)
        {
            if (settings != null)
            {
                settings.DvdDocumentsFolder = documentFolder;
            }
        }

        protected override string ProjectName
        {
            get { return StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.ProjectTypeLabel"); }
        }

        /// <summary>
        /// Prepends the disc file-extension prefix to the given extension.
        /// </summary>
        protected override String GetProjectFileExtensionWhPrefix(String extension)
        {
            return ProjectFileTypes.DVDFileExtPrefix + extension;
        }
        #endregion DocumentPath 

        protected override uint ProjectAssetTypeId
        {
            get
            {
                // Looks the id up by name on each read.
                return AssetDbHelper.GetTypeId("DVDProject");
            }
        }

        /// <summary>
        /// Creates the disc variant of the timeline, which the constructor casts to
        /// IDVDTimelineModel for the menu list, chapter list and toolbar.
        /// </summary>
        protected override ITimelineModel CreateTimelineModel()
        {
            return ClassTypeImplementingInterface.CreateInstance<IDVDTimelineModel>();
        }

        protected override String ModelName
        {
            get { return "DVDEditorModel"; }
        }

        /// <summary>
        /// Swapping the document happens in order. The old document is unsubscribed, the child
        /// component models are cleared or given the new document, the value is stored in the base,
        /// the new document is subscribed and the root project is re-read. Children receive the new
        /// document before base.Document changes.
        /// </summary>
        protected override IDocument Document
        {
            get { return base.Document; }
            set 
            {
                if (Document != null)
                {
                    Document.Changed -= OnDocument_Changed;
                }
                if (value == null)
                {
                    RemoveDocumentFromNestedModels(this);
                }
                else
                {
                    UpdateDocumentOnNestedModels(this, value.DocumentId);
                }

                base.Document = value;

                if (Document != null)
                {
                    Document.Changed += OnDocument_Changed;
                }

                UpdateProject(value);
            }
        }

        /// <summary>
        /// Changed events are queued on the UI dispatcher at Send priority, and only selection
        /// changes are handled. The selected menu is re-derived from the project and its info is
        /// pushed to the children. When no menu is selected, SelectedMenu becomes null and the
        /// children keep their last menu info.
        /// </summary>
        private void OnDocument_Changed(object sender, DocumentChangedEventArgs e)
        {
            AppDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(delegate()
            {
                if (Document != null && e.ChangeType == DocumentChangeType.SelectionChanged && _project != null)
                {
                    SelectedMenu = GetSelectedMenu();
                    if (SelectedMenu != null)
                    {
                        UpdateMenuInfo(_project, SelectedMenu);
                    }
                }
            }));
        }

        /// <summary>
        /// Returns the first menu flagged Selected in project order, or null when none is flagged
        /// or there is no project. For example, with menus 0 to 3 and menus 1 and 3 selected, menu
        /// 1 is returned.
        /// </summary>
        private IDVDMenu GetSelectedMenu()
        {
            if (_project == null) return null;

            IDVDMenu selectedMenu = null;
            uint menuCount = _project.MenuCount;
            for (uint i = 0; i < menuCount; i++)
            {
                IDVDMenu menu = _project.GetMenu(i);
                if (menu.Selected)
                {
                    selectedMenu = menu;
                    break;
                }
            }
            return selectedMenu;
        }

        // //////////////////////////////////////////////////////

        //
        // Overrides
        //

        protected override void OpenPlayerWithDocument(IPreviewMediaPlayerModel preview, IDocument document)
        {
            // Opens the preview on the editable sequence at the timeline's scrubber time, or at 0
            // when there is no timeline.
            ISequence seq = GetSequence(document);
            if (seq != null)
            {
                preview.SetClip(seq, TimelineModel != null ? TimelineModel.ScrubberTime : 0);
            }
        }

        protected override bool IsThisMyFactory(IEditorModelFactory Factory)
        {
            return (Factory is DVDEditorModelFactory);
        }

        /// <summary>
        /// The title is the localized editor title, a colon and then either the file name or the
        /// localized new label when FilePath is empty.
        /// </summary>
        protected override void SetName()
        {
            string sFilename;

            if (String.IsNullOrEmpty(FilePath))
            {
                sFilename = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.New");
            }
            else
            {
                sFilename = Path.GetFileName(FilePath);
            }
            Name = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.Title") + ": " + sFilename;
        }

        /// <summary>
        /// Menu view mode uses the menu preview. Other modes, or a missing menu preview, fall back
        /// to the base.
        /// </summary>
        protected override IGenericPreviewModel GetPreviewModel(PlayerBarViewModes viewerMode)
        {
            if (viewerMode == PlayerBarViewModes.Menu && DVDMenuPreviewModel != null)
            {
                return DVDMenuPreviewModel;
            }
            else
            {
                return base.GetPreviewModel(viewerMode);
            }
        }

        /// <summary>
        /// Cleans up the base renders first and then the menu preview player's renders, when that
        /// player exists.
        /// </summary>
        protected override void CleanupRenderFiles()
        {
            base.CleanupRenderFiles();
            if (DVDMenuPreviewModel != null && 
                DVDMenuPreviewModel.Player != null)
            {
                DVDMenuPreviewModel.Player.CleanupRenderFiles();
            }
        }


        #endregion Locals

        #region Constructors

        /// <summary>
        /// Builds the children in dependency order: overlay first, then the preview (which gets
        /// both commands), the menu list, the chapter list and the toolbar. Each child shares the
        /// timeline and is registered as a nested model. That registration is how
        /// UpdateDocumentOnNestedModels, UnHookDocumentChanges and the other walkers reach them.
        /// </summary>
        public DVDEditorModel()
        {
            // get asset types
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");
            _dvdProjectAssetType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDProject);
            _dvdMenuAssetType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDMenu);
            _dvdMenuAssetTypeCustom = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.MenuProject);

            // create commands
            _editMenuCommand = new ModelCommand(ExecuteEditMenu, CanExecEditMenu);
            _showSimulatorCommand = new ModelCommand(ExecuteShowSimulator, null);

            // Set the Features of the TimelineModel
            TimelineModel.Features |= TimelineFeatures.IsDVD;

            // Listen for TimelineModel property changed 
            TimelineModel.PropertyChanged += OnTimelineModel_PropertyChanged;

            // Create the Overlay Model, since its required by the DVDMenusPreview, and the DVDChapterList child
            _menuOverlayModel = ClassTypeImplementingInterface.CreateInstance<IMenuOverlayModel>();

            // the Overlay Model needs to be added as a NestModel than event go down the chain from the DVDE (not sure why this is required)
            AddNestedModel(_menuOverlayModel);

            // 
            // Create the DVD Menu Preview Model
            // 
            _dvdMenuPreviewModel = new DVDMenuPreviewModel(_menuOverlayModel);
            // The preview's Edit Menu and simulator buttons run this model's commands.
            _dvdMenuPreviewModel.EditMenuCommand = _editMenuCommand;
            _dvdMenuPreviewModel.ShowSimulatorCommand = _showSimulatorCommand;
            // Preview property changes send IsDualMode back up to this model.
            _dvdMenuPreviewModel.PropertyChanged += OnDVDMenuPreviewModelPropertyChanged;
            AddNestedModel(_dvdMenuPreviewModel);

            //
            // Create the Menu Preview player's quality
            //
            UpdateMenuPlayerQuality();

            // 
            // Create the DVD Menu List Module
            //
            DVDMenuListModel = ClassTypeImplementingInterface.CreateInstance<IDVDMenuListModel>();
            // Menu list changes pass emptiness and the selected color on to the preview.
            // Activation switches the viewer to menu mode.
            DVDMenuListModel.PropertyChanged += OnDVDMenuListModelPropertyChanged;
            DVDMenuListModel.MenuListActivated += OnMenuListActivated;
            DVDMenuListModel.TimelineModel = TimelineModel as IDVDTimelineModel;
            AddNestedModel(DVDMenuListModel);
            
            //
            // Create the DVD Chapter List Module
            //
            _dvdChapterListModel = ClassTypeImplementingInterface.CreateInstance<IDVDChapterListModel>();
            _dvdChapterListModel.TimelineModel = TimelineModel as IDVDTimelineModel;
            // The chapter list drives the timeline preview's player.
            _dvdChapterListModel.TimelinePlayerModel = TimelinePreviewModel.M_Player;
            _dvdChapterListModel.RequestMenuView += OnRequestMenuView;
            AddNestedModel(_dvdChapterListModel);
            // The menu list is linked to the chapter list only after both exist.
            DVDMenuListModel.ChapterListModel = _dvdChapterListModel;

            //
            // Create the toolbar model
            // 
            _dvdToolbarModel = ClassTypeImplementingInterface.CreateInstance<IDVDToolbarModel>();
            _dvdToolbarModel.TimelineModel = TimelineModel as IDVDTimelineModel;
            AddNestedModel(_dvdToolbarModel);

            _menuString = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.Menu");

            // register with the TAUManager for Automation testing
            TAUManager.RegisterObject(ModelName, this);
        }

        /// <summary>
        /// When the feature flag checked here is on, mode and heights come from settings, with
        /// "DVDMenu" and NaN as defaults. When it is off, those defaults are used directly. A NaN
        /// height means no stored size.
        /// </summary>
        protected override void LoadNavigationSettings()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            // if the featureGate is on, save the current IsNavigationVisible setting
            if (IsFeatureEnabled[((PixieFeatureenum)114).ToString()])
            {
                NavigationMode = settings != null ? settings.ReadSettingString(GetSettingsPath(), "NavigationMode", "DVDMenu") : "DVDMenu";
                NavigationHeight = settings != null ? settings.ReadSettingDouble(GetSettingsPath(), "NavigationHeight", Double.NaN) : Double.NaN;
                DVDMenuHeight = settings != null ? settings.ReadSettingDouble(GetSettingsPath(), "DVDMenuHeight", Double.NaN) : Double.NaN;
            }
            else
            {
                NavigationMode = "DVDMenu";
                NavigationHeight = Double.NaN;
                DVDMenuHeight = Double.NaN;
            }
        }

        /// <summary>
        /// Writes only DVDMenuHeight here; the base call saves the rest.
        /// </summary>
        protected override void SaveNavigationSettings()
        {
            base.SaveNavigationSettings();
            ISettings settings = PublicInterface.Get<ISettings>();
            // write the IsNavigationVisible setting from this session to settings so that it will be the starting
            // point of the next session (regardless if the featureGate is off or on)
            if (settings != null)
            {
                settings.WriteSettingDouble(GetSettingsPath(), "DVDMenuHeight", DVDMenuHeight);
            }
        }
        /// <summary>
        /// Copies the preview's IsDualMode to this model. This model's setter mirrors it back only
        /// when it differs.
        /// </summary>
        void OnDVDMenuPreviewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDualMode":
                DVDMenuPreviewModel menu = sender as DVDMenuPreviewModel;
                IsDualMode = menu.IsDualMode;
                break;
            }
        }
        void OnDVDMenuListModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "IsMenuListEmpty":
                {
                    _dvdMenuPreviewModel.IsMenuListEmpty = DVDMenuListModel.IsMenuListEmpty;
                }
                break;

                case "SelectedMenuColor":
                {
                    // The list's selected color is cast to a WPF Brush for the preview.
                    _dvdMenuPreviewModel.MenuColor = (System.Windows.Media.Brush)DVDMenuListModel.SelectedMenuColor;
                }
                break;
            }
        }

        /// <summary>
        /// A video format change may change the width, which decides the preview quality.
        /// </summary>
        void OnTimelineModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "VideoFormat":
                UpdateMenuPlayerQuality();
                break;
            }
        }

        /// <summary>
        /// Sets full display quality when the timeline is wider than 1280 pixels, and automatic
        /// quality otherwise. It runs only when the width is known, positive and different from the
        /// last applied width. For example, 1920 sets full, then 720 sets auto, and a second 720
        /// does nothing.
        /// </summary>
        void UpdateMenuPlayerQuality()
        {
             if ( TimelineModel != null)
            {
                if (TimelineModel.VideoFormat.PixelX.HasValue)
                {
                    int pixelX = (int)TimelineModel.VideoFormat.PixelX.Value;
                    if (pixelX > 0 && pixelX != _prevResolutionX)
                    {
                        _prevResolutionX = pixelX;
                        if (_dvdMenuPreviewModel != null && _dvdMenuPreviewModel.Player != null)
                        {
                            _dvdMenuPreviewModel.Player.ForceDisplayQuality = (pixelX > 1280) ? RTDisplayQuality.DQ_Full : RTDisplayQuality.DQ_Auto;
                        }
                    }
                }
            }
        }

        #endregion Constructors
        #region Destructors

        /// <summary>
        /// Unregisters from TAUManager, detaches each handler this model attached and unloads the
        /// preview before the base shutdown. Returns the base result.
        /// </summary>
        public override bool Shutdown()
        {
            TAUManager.UnregisterObject(ModelName);
            if (_dvdMenuPreviewModel != null)
            {
                _dvdMenuPreviewModel.PropertyChanged -= OnDVDMenuPreviewModelPropertyChanged;
                _dvdMenuPreviewModel.Unload();
            }
            if (_dvdChapterListModel != null)
            {
                _dvdChapterListModel.RequestMenuView -= OnRequestMenuView;
            }
            if (_dvdMenuListModel != null)
            {
                _dvdMenuListModel.PropertyChanged -= OnDVDMenuListModelPropertyChanged;
                _dvdMenuListModel.MenuListActivated -= OnMenuListActivated;
            }

            if (TimelineModel != null)
            {
                TimelineModel.PropertyChanged -= OnTimelineModel_PropertyChanged;
            }
            
            if (Document != null)
            {
                Document.Changed -= OnDocument_Changed;
            }

            if (!base.Shutdown())
            {
                return false;
            }
    
            return true;
        }

        #endregion Destructors

        
        /// <summary>
        /// Decides what the editor opens. A list of library objects opens the first project file in
        /// it, or an empty project if that fails. A list with no project file and no open document
        /// builds a new project from its picture and video items; with a document open, the whole
        /// list goes to the timeline. A sequence request builds from the sequence unless it is
        /// empty, an existing file path is opened, and any other value yields an empty project.
        /// Null, or a missing document manager, does nothing.
        /// </summary>
        public override object objData
        {
            set
            {
                if (value == null)
                {
                    return;
                }

                IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
                if (dm == null)
                {
                    return;
                }

                // An empty list does not enter this branch. It falls through to the later checks
                // and ends in an empty project.
                IList<AssetDb.IDbObject> dbObjects = value as IList<AssetDb.IDbObject>;
                if (dbObjects != null &&
                    dbObjects.Count > 0)
                {
                    foreach (AssetDb.IDbObject dbObject in dbObjects)
                    {
                        AssetDb.DbFileRecord record = dbObject.Record as AssetDb.DbFileRecord;
                        if (record != null && record.AssetType == _dvdProjectAssetType)
                        {
                            // Open the disc project
                            if (!OpenDocFile(record.FullPath))
                            {
                                CreateEmptyProject();
                            }
                            // Only the first project record is used; the rest of the list is
                            // ignored.
                            return;
                        }
                    }

                    // No dvd project found in list, so let's create a new project out of this selection of objectIds.
                    if (Document == null)
                    {
                        IList<AssetDb.IDbObject> validVideoObjects = new List<AssetDb.IDbObject>(); 
                        foreach (AssetDb.IDbObject dbObject in dbObjects)
                        {
                            AssetDb.DbFileRecord record = dbObject.Record as AssetDb.DbFileRecord;
                            if(record != null)
                            {
                                if (record.AssetType == _pictureAssetType || record.AssetType == _videoAssetType)
                                {
                                    validVideoObjects.Add(dbObject);
                                }
                            }
                        }

                        // The new project gets silent 44100 Hz audio and the first video preset,
                        // not the preset selected in project settings that CreateEmptyProject
                        // uses. The 1 matches the start-with-menu value that CreateEmptyProject
                        // passes.
                        AudioFormat af = new AudioFormat();
                        af.AudioType = AudioType.None;
                        af.Channels = Routings.None;
                        af.SamplesPerSecond = 44100;
                        uint docId = dm.NewDVDProjectDocument(1, VideoFormatPresets.Presets[0].VideoSourceInfo.VideoFormat, af, GetAutoNamedFilePath());
                        IDocument document = dm.GetDocument(docId);
                        if (document != null)
                        {
                            FilePath = GetFilenamefromDisk(document.FileName);
                            ISequence seq = GetSequence(document);
                            if (seq != null)
                            {
                                SetDocumentAndSequence(document, seq);
                                if (validVideoObjects.Count > 0)
                                {
                                    InsertMediaToTimeline(validVideoObjects);
                                }
                            }
                        }
                    }
                    else
                    {
                        InsertMediaToTimeline(dbObjects);
                    }
                }
                else if (value is ICreateDVDFromSequence)
                {
                    ICreateDVDFromSequence param = value as ICreateDVDFromSequence;
                    // A null parameter or a null sequence also leads to an empty project.
                    bool newEmptyProject = true;  // empty sequence, so create new DVD project
                    if (param != null && param.Sequence != null)
                    {
                        newEmptyProject = DVDEditorModelFactory.IsSequenceEmpty(param.Sequence);
                    }

                    if (newEmptyProject)
                    {
                        CreateEmptyProject();
                    }
                    else
                    {
                        CreateFromSequence(param.Sequence);
                    }
                }
                else if (value is string && File.Exists(value as string) )
                {
                    // String but not a sequence; assume Path to document
                    if (!OpenDocFile(value as string))
                    {
                        CreateEmptyProject();
                    }
                }
                else
                {
                    CreateEmptyProject();
                }
            }
        }

        /// <summary>
        /// Clears the current document and sequence, then asks the document manager for a new
        /// project. It uses the video format of the preset selected in project settings, silent
        /// 44100 Hz audio and an auto-named temp path. The feature flag chooses between the
        /// standard creator, which starts with a menu, and the alternate creator. File path,
        /// document and sequence are set only when the manager returns them.
        /// </summary>
        private void CreateEmptyProject()
        {
            SetDocumentAndSequence(null, null);

            AudioFormat af = new AudioFormat();
            af.AudioType = AudioType.None;
            af.Channels = Routings.None;
            af.SamplesPerSecond = 44100;

            IPixieHandler pix = PublicInterface.Get<IPixieHandler>();

            uint bStartWithMenu = 1;
            IProjectSettingsInspectorControlPanelModel projectSettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            int currentPreset = projectSettings.SelectedPresetNumber;

            IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
            if (dm == null)
            {
                return;
            }

            uint docId;
            if (!pix.IsFeatureEnabled((PixieFeatureenum)20))
            {
                docId = dm.NewDVDProjectDocument(bStartWithMenu, VideoFormatPresets.Presets[currentPreset].VideoSourceInfo.VideoFormat, af, GetAutoNamedFilePath());
            }
            else
            {
                docId = dm.NewDVDProjectDocumentHDSKU(VideoFormatPresets.Presets[currentPreset].VideoSourceInfo.VideoFormat, af, GetAutoNamedFilePath());
            }
            IDocument document = dm.GetDocument(docId);
            if (document != null)
            {
                if (document.FileName != null)
                {
                    FilePath = GetFilenamefromDisk(document.FileName);
                }
                ISequence seq = GetSequence(document);
                if (seq != null)
                {
                    SetDocumentAndSequence(document, seq);
                }
            }
        }

        /// <summary>
        /// Follows the same flow as CreateEmptyProject, except that the manager builds the project
        /// from the given sequence's object id.
        /// </summary>
        private void CreateFromSequence(ISequence movieSequence)
        {
            SetDocumentAndSequence(null, null);
            IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
            if (dm == null)
            {
                return;
            }

            uint docId = dm.NewDVDProjectDocument(movieSequence.ObjectId, GetAutoNamedFilePath());
            IDocument document = dm.GetDocument(docId);
            if (document != null)
            {
                if (document.FileName != null)
                {
                    FilePath = GetFilenamefromDisk(document.FileName);
                }
                ISequence seq = GetSequence(document);
                if (seq != null)
                {
                    SetDocumentAndSequence(document, seq);
                }
            }
        }

        /// <summary>
        /// Prefers the custom sequence id when one is set. Otherwise, if the root object is a
        /// project with at least one bucket, it returns bucket 0's sequence; in every other case it
        /// returns null.
        /// </summary>
        protected override ISequence GetSequence(IDocument document)
        {
            if (document == null)
            {
                return null;
            }

            ID customSeqId = GetCustomSequenceId();
            if (customSeqId != null)
            {
                return document.GetObject(customSeqId).As<ISequence>();
            }
            
            IObjectSnapshot folder = document.GetObject(document.RootObjectId);
            if (folder.Is<IDVDProject>())
            {
                IDVDProject dvdProject = folder.As<IDVDProject>();
                uint bucketCount = dvdProject.BucketCount;
                if (bucketCount > 0)
                {
                    return dvdProject.GetBucket(0).GetSequence();
                }

            }
            return null;
        }

        /// <summary>
        /// FileUtil.AutonameFile is applied to a path in the disc documents folder built from the
        /// localized new-project label and the extended extension. Only the resulting file name is
        /// kept and combined with the temp documents folder.
        /// </summary>
        protected override String GetAutoNamedFilePath()
        {
            IFolderSettingsInspectorControlPanelModel folders = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            string filepath = Path.Combine(folders.DvdDocumentsFolder, StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.NewProject") + ProjectFileTypes.DVDFileTypeExtended);
            string tempfilepath = Path.Combine(folders.TempDocumentsFolder, Path.GetFileName(FileUtil.AutonameFile(filepath)));
            return tempfilepath;
        }

        /// <summary>
        /// Caches the root project. A null document clears it, and a root that is not a project
        /// leaves it unchanged.
        /// </summary>
        private void UpdateProject(IDocument document)
        {
            if (document != null)
            {
                IObjectSnapshot folder = document.GetObject(document.RootObjectId);
                if (folder.Is<IDVDProject>())
                {
                    _project = folder.As<IDVDProject>();
                }
            }
            else
            {
                _project = null;
            }
        }

        // Util function which call all nested models tree to apply a new DVD Menu Info (used for Subpicture rendering)
        private void UpdateDVDMenuInfoOnNestedModels(IModel Model, IDVDMenuInfo NewDVDMenuInfo)
        {
            // Only the direct children of Model are visited. Children that are not
            // IBaseDVDEditorModel are skipped, and passing null clears their menu info.
            if(Model.HasNestedModels)
            {
                foreach(IModel nested in Model.NestedModels)
                {
                    if (nested is IBaseDVDEditorModel)
                    {
                        IBaseDVDEditorModel baseDVDModel = nested as IBaseDVDEditorModel;
                        baseDVDModel.DVDMenuInfo = NewDVDMenuInfo;
                    }
                }
            }
        }

        // Util function which call all nested models tree to give a new document ID
        private void UpdateDocumentOnNestedModels(IModel Model, uint NewDocumentId)
        {
            // Without a document manager no child is updated. Otherwise each component child gets
            // the document looked up by id.
            if (Model.HasNestedModels)
            {
                IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
                if (dm == null)
                {
                    return;
                }

                foreach (IModel nested in Model.NestedModels)
                {
                    if (nested is IBaseDVDEditorComponentsModel)
                    {
                        IBaseDVDEditorComponentsModel baseDVDCompoModel = nested as IBaseDVDEditorComponentsModel;


                        baseDVDCompoModel.Document = dm.GetDocument(NewDocumentId);
                    }
                }
            }
        }

        // Util function which call all nested models tree to pass unhook document changes
        private void UnHookDocumentChanges(IModel Model, bool unhook)
        {
            // true unhooks and false hooks. ExecuteEditMenu and OnMenuEditorShuttingDown call it
            // as that pair around the nested menu editor.
            if(Model.HasNestedModels)
            {
                foreach(IModel nested in Model.NestedModels)
                {
                    if(nested is IBaseDVDEditorComponentsModel)
                    {
                        IBaseDVDEditorComponentsModel baseDVDCompoModel = nested as IBaseDVDEditorComponentsModel;
                        if(unhook)
                        {
                            baseDVDCompoModel.UnHookDocumentChanges();
                        }
                        else
                        {
                            baseDVDCompoModel.HookDocumentChanges();
                        }
                    }
                }
            }
        }

        // Util function which call all nested models tree to remove document to models
        private void RemoveDocumentFromNestedModels(IModel Model)
        {
            // Component children lose their document. A child that is the menu preview but not a
            // component model is unloaded instead.
            if (Model.HasNestedModels)
            {
                foreach (IModel nested in Model.NestedModels)
                {
                    if (nested is IBaseDVDEditorComponentsModel)
                    {
                        IBaseDVDEditorComponentsModel baseDVDCompoModel = nested as IBaseDVDEditorComponentsModel;
                        baseDVDCompoModel.Document = null;
                    }
                    //Stop preview player from playing
                    else if (nested == DVDMenuPreviewModel)
                    {
                        DVDMenuPreviewModel.Unload();
                    }
                }
            }
        }

        /// <summary>
        /// Dragging a menu asset out of the browser switches the navigation area to menu mode.
        /// </summary>
        protected override void OnBrowserDragStarted(object sender, BrowserItemEventArgs e)
        {
            base.OnBrowserDragStarted(sender, e);
            uint assetType = BrowserModel.LibraryModel.GetDbObject(e.RecordId).Record.AssetType;
            if (assetType == _dvdMenuAssetType || assetType == _dvdMenuAssetTypeCustom)
            {
                /* Yes -- Okay, I went back and forth on this decision.  Ultimately, we decided it would
                * a) probably be confusing to the user, and
                * b) break DragAndDrop support to have the menuList displayed in PRONTO mode and 
                    to require the mouse pass into the sibling toolbar area when doing the drag.
                    Even though it would work in most situations it would still not be as good in some. */

                NavigationMode = "DVDMenu";
            }
        }

        /// <summary>
        /// The menu list activation and the chapter list's request lead to the same menu view
        /// switch.
        /// </summary>
        private void OnMenuListActivated(object sender)
        {
            ViewerMode = PlayerBarViewModes.Menu;
        }

        private void OnRequestMenuView(object sender)
        {
            ViewerMode = PlayerBarViewModes.Menu;
        }

        /// <summary>
        /// Adjust, link-to-position and anchor-move commands switch to timeline view, even when
        /// simulated, and simulated commands stop there. Real commands requery WPF command state,
        /// and the add, scene-selection, button-select, link-to-position, anchor-set and
        /// chain-select commands then switch to menu view. So a real link-to-position ends in menu
        /// view, while a simulated one stays in timeline view.
        /// </summary>
        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            base.OnCommandExecuted(sender, e);
            ICommandInfo clinfo = e.CustomCommandInfo;

            // If the user is sent into pronto or simulate, transition to timeline mode so that the user can see the results.
            if (clinfo.CommandType == typeof(IDVDAdjustProgramCommand) || 
                clinfo.CommandType == typeof(IDVDLinkButtonToPositionCommand) ||
                clinfo.CommandType == typeof(IDVDBucketAnchorMoveCommand))
            {
                ViewerMode = PlayerBarViewModes.Timeline;
            }

            if (clinfo.Simulate)
            {
                return;
            }
            
            CommandManager.InvalidateRequerySuggested();

            if (clinfo.CommandType == typeof(IDVDAddItemsCommand) ||
                clinfo.CommandType == typeof(IDVDPopulateSceneSelectionCommand) ||
                clinfo.CommandType == typeof(IDVDMenuSelectButtonCommand) ||
                clinfo.CommandType == typeof(IDVDLinkButtonToPositionCommand) ||
                clinfo.CommandType == typeof(IDVDBucketAnchorSetCommand) ||
                clinfo.CommandType == typeof(IDVDProgramChainSelectCommand))
            {
                ViewerMode = PlayerBarViewModes.Menu;
            }
        }
        /// <summary>
        /// Built once on first read. It hides the dynamic transition mode button in this editor's
        /// toolbar.
        /// </summary>
        public override ToolBarVisibleItemsCollection ToolBarVisibleItems
        {
            get
            {
                if (_toolBarVisibleItems == null)
                {
                    _toolBarVisibleItems = new ToolBarVisibleItemsCollection("DVDToolbarVisibleItems")
                    {
                        Items =
                         {
                             {"dynamicTransitionModeButton", false},
                         }
                    };
                }
                return _toolBarVisibleItems;
            }
        }

        public event Action<IContextNavigationModel, object, string> EditingObjectChanged;

        /// <summary>
        /// Set only by ExecuteShowSimulator, to the document fetched by id.
        /// </summary>
        public object CurrentActiveObject { get; private set; }


        /////////////////////////////////////////////////////////////
        //
        //
        // Persistence of Editor-instance specific data
        //
        /////////////////////////////////////////////////////////////

        protected override void RestoreMetadata()
        {
            // Reads navigation metadata stored on the sequence object. The stored XML is merged
            // into a bag built from the current values. The mode is read as a string, and heights
            // not stored as doubles become NaN. When no metadata is stored, the settings-based
            // values are loaded instead.
            if (Sequence != null && Document != null)
            {
                // restore the navigation metadata
                IObjectSnapshot specialObject = Document.GetObject(Sequence.ObjectId);
                if (specialObject != null)
                {
                    String oldmetadata = specialObject.GetMetadata("MovieEditorMetadata");

                    if (oldmetadata != null)
                    {
                        ValuePropertyBag data = CreateMetaDataBag();

                        data.XMLMerge(oldmetadata);
                        NavigationMode = ((data.GetProperty("NavigationMode") as ValuePropertyString)).Value;
                   
                        ValuePropertyBase heightProperty = data.GetProperty("NavigationHeight");
                        if (heightProperty is ValuePropertyDouble)
                        {
                            NavigationHeight = (heightProperty as ValuePropertyDouble).Value;
                        }
                        else
                        {
                            NavigationHeight = Double.NaN;
                        }

                        ValuePropertyBase menuDlgHeightProperty = data.GetProperty("DVDMenuHeight");
                        if (menuDlgHeightProperty is ValuePropertyDouble)
                        {
                            DVDMenuHeight = (menuDlgHeightProperty as ValuePropertyDouble).Value;
                        }
                        else
                        {
                            DVDMenuHeight = Double.NaN;
                        }
                    }
                    else
                    {
                        LoadNavigationSettings();
                    }
                }
            }
        }

        /// <summary>
        /// Nests a "MovieEditorModel" bag under a "MovieEditorMetadata" root. NaN heights are left
        /// out, and RestoreMetadata reads them back as NaN.
        /// </summary>
        protected override ValuePropertyBag CreateMetaDataBag()
        {
            ValuePropertyBag data = new ValuePropertyBag("MovieEditorModel");
            data.AddProperty(new ValuePropertyString("NavigationMode", "Navigation Mode", "Hint", String.Empty) { Value = NavigationMode });
            if (!Double.IsNaN(NavigationHeight))
            {
                data.AddProperty(new ValuePropertyDouble("NavigationHeight", "", 0.0, Double.MaxValue, 0.0, 0.01, true, true, false, null, null) { Value = NavigationHeight });
            }
            if (!Double.IsNaN(DVDMenuHeight))
            {
                data.AddProperty(new ValuePropertyDouble("DVDMenuHeight", "", 0.0, Double.MaxValue, 0.0, 0.01, true, true, false, null, null) { Value = DVDMenuHeight });
            }

            ValuePropertyBag metaData = new ValuePropertyBag("MovieEditorMetadata");  //  new meta root node
            metaData.Add(data);
            return metaData;
        }

        /// <summary>
        /// Taken from the current Application on first use and cached afterwards.
        /// </summary>
        private Dispatcher AppDispatcher
        {
            get
            {
                if (_appDispatcher == null)
                {
                    _appDispatcher = Application.Current.Dispatcher;
                }
                return _appDispatcher;
            }
        }

        /// <summary>
        /// Private. Each set refreshes the preview name, even when the same menu is assigned again.
        /// </summary>
        private IDVDMenu SelectedMenu
        {
            get
            {
                return _selectedMenu;
            }
            set
            {
                _selectedMenu = value;
                UpdateSelectedMenuName();
            }
        }

        // IDVDEditorModel methods 
        // UpdatePlayerPosition must be called here so that the player knows the correct PosterFrame position
        void IDVDEditorModel.UpdatePlayerPosition(MTime position)
        {
            // Explicit interface implementation, reachable only through IDVDEditorModel, and it
            // forwards to the base.
            base.UpdatePlayerPosition(position);
        }
    }
}
