/*
 * Combines a media library view, a tag editor and a hierarchical collections tag editor into one
 * editor model, joined by connector objects and a NavigationModel. The constructor builds the
 * nested models and connectors, shares a single static command sequence across all instances,
 * subscribes change handlers and creates the commands. Setting IsActive to true activates the tag
 * models and reruns InitFromSettings, which unhooks the handlers while the stored preset loads,
 * then rehooks them and prepares the navigation trees. Navigation methods map a database record to
 * a group category, pick or create a preset tab, and select the record or open its scenes view.
 * Opening items checks offline status, resolves an editor model and shows it full-sized or nested
 * under the root editor, while tab commands close, pin or switch presets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;
using Braveren.NGStudio.Api.Desktop;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Editor model that owns the nested library and tagging models and routes selection, filter
	/// and navigation changes between them.
	/// </summary>
	public class RichLibraryModel : EditorModel, IRichLibraryModel
	{
		private List<string> _folderSectionPatterns = new List<string>();

		private MediaLibraryModel _libraryModel;
		private TagEditorModel _taggingModel;
		private TagEditorModel _collectionModel;
		private LibraryTaggingConnector _taggingConnector;
		private LibraryCollectionsConnector _collectionConnector;
		private IDesktop _desktop;
		private ISettings _settings;
		private IAssetDbQuery _assetDbQuery;
		/// <summary>
		/// Set after NavigationModel.CreateCategoryTrees runs in InitFromSettings and cleared when
		/// the library reports a "CustomFilters" change, so the trees are rebuilt on the next init.
		/// </summary>
		private bool _areTreeModelsCreated = false;
		/// <summary>
		/// Static, filled once by the static constructor and shared by every instance;
		/// NavigateToDbItem uses it to classify asset types into group categories.
		/// </summary>
		private static IAssetTypeRegistry _assetTypeRegistry;

		private ObservableCollection<ILibraryBarTool> _barTools = new ObservableCollection<ILibraryBarTool>();
		/// <summary>
		/// The first instance creates the "MediaBrowser" command sequence and stores it here; every
		/// later instance reuses it instead of creating its own.
		/// </summary>
		private static ICommandSequence _sharedLibraryCommandSequence;
		/// <summary>
		/// Default is true; in the code shown it is only read and written through
		/// OpenEditorOnExecute.
		/// </summary>
		private bool _openEditorOnExecute = true;
		
		#region Construction

		/// <summary>
		/// Order matters: nested models exist before the connectors that take them, and
		/// NavigationModel is created only after the change handlers are attached.
		/// </summary>
		public RichLibraryModel()
		{
			_settings = PublicInterface.Get<ISettings>();
			_assetDbQuery = PublicInterface.Get<IAssetDbQuery>();

			_libraryModel = new MediaLibraryModel();
			_taggingModel = new TagEditorModel();
			_collectionModel = new HierarchicalTagEditorModel(SystemTagsClass.Collection);
            
			_desktop = PublicInterface.Get<IDesktop>();

			AddNestedModel(_libraryModel);
			AddNestedModel(_taggingModel);
			AddNestedModel(_collectionModel);

			// Connectors:
			_taggingConnector = new LibraryTaggingConnector(_taggingModel, _libraryModel, null);
			_collectionConnector = new LibraryCollectionsConnector(_collectionModel, this);
			// Brings the collection tag selection in line with the library's current filter as
			// soon as the connector exists.
			_collectionConnector.UpdateSelectionFromFilter();
            
			// A static field makes the sequence outlive any single model, so a restored library
			// tab joins the sequence created by the first instance.
			if (_sharedLibraryCommandSequence == null)
			{
				CreateCommandSequence("MediaBrowser", null);
				_sharedLibraryCommandSequence = base.CommandSequence;
			}
			else
				base.CommandSequence = _sharedLibraryCommandSequence;

			AddModelChangeHandlers();

			NavigationModel = new NavigationModel(this);

			InitCommands();
		}

		#endregion

		#region Setup

		/// <summary>
		/// Must stay paired with RemoveModelChangeHandlers: subscribing twice without removing
		/// would deliver each event twice. The constructor adds, InitFromSettings removes and
		/// re-adds, and Shutdown removes.
		/// </summary>
		private void AddModelChangeHandlers()
		{
			_collectionModel.FilterSelectionModel.SelectionChanged += OnCollectionModelSelectionChanged;
			_libraryModel.PropertyChanged += OnLibraryPropertyChanged;
			_libraryModel.CurrentViewFilter.PropertyChanged += OnLibraryViewFilterPropertyChanged;
			_libraryModel.BrowserSelectionChanged += OnBrowserSelectionChanged;
			_desktop.EditorActivating += OnDesktopEditorActivating;
		}

		/// <summary>
		/// Forwards each desktop editor activation to every registered bar tool.
		/// </summary>
		private void OnDesktopEditorActivating(object sender, EditorActivatingEventArgs e)
		{
			foreach (var barTool in this.BarTools)
				barTool.OnActivatingEditor(e.EditorModel);
		}

		/// <summary>
		/// Detaches exactly the handlers AddModelChangeHandlers attached, including the desktop
		/// event.
		/// </summary>
		private void RemoveModelChangeHandlers()
		{
			_desktop.EditorActivating -= OnDesktopEditorActivating;
			_collectionModel.FilterSelectionModel.SelectionChanged -= OnCollectionModelSelectionChanged;
			_libraryModel.PropertyChanged -= OnLibraryPropertyChanged;
			_libraryModel.CurrentViewFilter.PropertyChanged -= OnLibraryViewFilterPropertyChanged;
			_libraryModel.BrowserSelectionChanged -= OnBrowserSelectionChanged;
		}

		// This happens every time the model is instantiated, i.e. at app startup and every time the library tab is restored
		// One does not have to deinit the current preset before calling this. One just has to re-read the settings, which should 
		// cause an update to the main category it they have changed.
		public void InitFromSettings(string settingsCategory)
		{   
			// Performance measurement that is disposed at the end of the method.
			var perf = new GBMess(DebugUser.Perf.Misc.OpenEditor, "RichLibraryModel.InitFromSettings()");
			this.IsInitializing = true;
			// Navigation handlers are released here and reinstalled further down only when a
			// current preset exists.
			this.NavigationModel.ReleaseHandlers();
            // The incoming category is replaced by a fixed name, so both branches of the
            // saved-settings check below assign the same category.
            settingsCategory = "MediaLibrary2";
            
            // Turn off tracking of user actions that cause changes and save.
			RemoveModelChangeHandlers();

            // By now we should have probably fallen back to the default settings category ("MediaLibrary"), 
            // if there is no saved preset for the current MainPage tab.
            if (HaveSavedSettings(settingsCategory))
			{
                this._libraryModel.SettingsCategory = settingsCategory;
			}
			else
			{
                this._libraryModel.SettingsCategory = "MediaLibrary2";
			}

			// Load current preset.
			_libraryModel.UseStoredSettings = true;

			// Collection selection is resynced while handlers are still detached, so the resync is
			// not treated as a user change.
			_collectionConnector.UpdateSelectionFromFilter();
			
			// Turn on tracking of user actions that cause changes and save.
			AddModelChangeHandlers();

			// Read settings. For a description of various settings categories, see MediaLibraryModel.SaveSettings
			_libraryModel.SettingsCategory = settingsCategory;

			// With no current preset the category trees are neither built nor reinstalled, and the
			// handlers released above stay released.
			if(_libraryModel.CurrentViewFilterPreset != null)
			{
				using (var Initnav = new GBMess(DebugUser.Perf.Misc.OpenEditor, "InitFromSettings(): set up NavigationModel"))
				{
					// Trees are built once per model and rebuilt only after a "CustomFilters"
					// change clears the flag.
					if (!_areTreeModelsCreated)
					{
						this.NavigationModel.CreateCategoryTrees();
						_areTreeModelsCreated = true;
					}
					this.NavigationModel.InitFromSettings(_libraryModel.CurrentViewFilterPreset.Name);
					this.NavigationModel.InstallHandlers();
				}
			}

			// IsInitializing is true only for the span of this method.
			this.IsInitializing = false;
			perf.Dispose();
		}
 
		#endregion

		/// <summary>
		/// BarTools is an ObservableCollection, so anything bound to it sees the added tool.
		/// </summary>
		public void AddBarTool(ILibraryBarTool tool)
		{
			_barTools.Add(tool);
		}

		/// <summary>
		/// Removing a tool that was never added leaves the collection unchanged.
		/// </summary>
		public void RemoveBarTool(ILibraryBarTool tool)
		{
			_barTools.Remove(tool);
		}

		/// <summary>
		/// MTime.Unassigned means no scene offset, so the scenes view is never opened through this
		/// overload.
		/// </summary>
		public void NavigateToDbItem(Guid dbGuid)
		{
			NavigateToDbItem(dbGuid, MTime.Unassigned);
		}

		public void NavigateToMediaFile(string fileName)
		{
			NavigateToMediaFile(fileName, MTime.Unassigned);
		}

		/// <summary>
		/// Resolves the record and picks the group category in which it can be selected. A guid
		/// with no record returns silently.
		/// </summary>
		public void NavigateToDbItem(Guid dbGuid, MTime sceneOffset)
		{
			IDbObject dbo = _assetDbQuery.GetDbObject(dbGuid);
			if (dbo == null)
			{
				return;
			}

			uint assetType = dbo.Record.AssetType;
            // Defaults to AllMedia when neither test below matches.
            NavigationModel.GroupCategory category = NavigationModel.GroupCategory.AllMedia;

			// Item is file, but it can't be selected in the Montage/Index tabs. Or it is a document or project
			if (_assetTypeRegistry.IsFxAsset(assetType) || (_assetTypeRegistry.IsDocumentAsset(assetType) && !_assetTypeRegistry.IsProjectAsset(assetType)) || (_assetTypeRegistry.IsFileAsset(assetType) && ((dbo.Record.StatusFlags & DbRecordStatusFlags.NotForMontage)!=0)))
			{
				// Fx assets, documents that are not projects, and file assets flagged
				// NotForMontage go here. A project asset that is also a document fails the
				// document clause and reaches the Projects branch instead.
				category = NavigationModel.GroupCategory.CreativeElements;
			}
			else if (_assetTypeRegistry.IsProjectAsset(dbo.Record.AssetType))
			{
				category = NavigationModel.GroupCategory.Projects;
			}

			NavigateToDbItem(dbo, sceneOffset, category);
		}

		/// <summary>
		/// Switches to the category's preset (creating one if none exists) and then selects the
		/// record, or opens its scenes at the offset.
		/// </summary>
		private void NavigateToDbItem(IDbObject dbo, MTime sceneOffset, NavigationModel.GroupCategory category)
		{
			String presetName = FindPresetByCategory(category);

			uint dbid = dbo.Record.Id;
			bool noParent = ((dbo.Record.StatusFlags & DbRecordStatusFlags.NoParent) != 0);
			// Scenes are shown only when an offset is given and the record carries the NoParent
			// flag; otherwise the record is plainly selected.
			bool scenesAreValid = sceneOffset.IsAssigned && noParent;
            // The original update-view state is kept so it can be restored after the scenes view
            // is activated.
            bool updateState = _libraryModel.IsUpdateViewEnabled;

			// scenes have high latency for a big view
			if (scenesAreValid)
			{
				// View updates stay off while the preset switches and the scenes view is set up;
				// they are restored only in the scenes branch, the only branch that turns them
				// off.
				_libraryModel.IsUpdateViewEnabled = false;
			}

			// cleanup the state in a presets view first
			if (!scenesAreValid || dbid != _libraryModel.CurrentViewFilter.ScenesViewMasterRecordId)
			{
				_libraryModel.IsScenesViewActive = false;
			}

			// An empty preset name means no tab serves this category yet, so a new preset tab is
			// created for it.
			if (String.IsNullOrEmpty(presetName))
			{
				AddAndActivateNewPreset(category);
			}
			else
			{
				_libraryModel.SwitchViewFilterPreset(presetName);
			}

			// Clears the current item before selecting, so the new selection is not mixed with a
			// stale current item.
			_libraryModel.SelectionModel.HasCurrentItem = false;
			
			if (!scenesAreValid)
			{
				_libraryModel.SingleSelect(dbid);
			}
			else
			{
				_libraryModel.SelectionModel.SetSelectedItem(dbid);
				DbSubClipKeyPattern pattern = new DbSubClipKeyPattern();
				pattern.SuperRecordId = dbid;
				pattern.Offset = sceneOffset;
				// The sub-clip pattern points the scenes view at the record's scene that starts at
				// sceneOffset.
				_libraryModel.ActivateScenesView(pattern);

				if (updateState)
				{
					// Re-enables updates and forces an immediate refresh to show the scenes view
					// built while updates were off.
					_libraryModel.IsUpdateViewEnabled = updateState;
					_libraryModel.UpdateViewImmediate(true);
				}
			}
		}

		/// <summary>
		/// Looks up the record by file name through a file key pattern; an unknown file returns
		/// without navigating.
		/// </summary>
		public void NavigateToMediaFile(string fileName, MTime sceneOffset)
		{
			Guid Dbid;
			var pattern = new DbFileRecordKeyPattern(fileName);
			bool result = _assetDbQuery.FindRecord(pattern, out Dbid);

			if (!result)
			{
				return;
			}
   
			NavigateToDbItem(Dbid, sceneOffset);
		}

		/// <summary>
		/// Creates a preset with a unique name, makes it current and clears its search filters.
		/// AllMedia leaves the main category untouched; any other category is selected in the
		/// navigation model.
		/// </summary>
		public string AddAndActivateNewPreset(NavigationModel.GroupCategory category)
		{
			string presetName = CreateNewPresetName();

			_libraryModel.AddViewFilterPreset(presetName);
			_libraryModel.SwitchViewFilterPreset(presetName);
			_libraryModel.CurrentViewFilter.ClearSearchFilters();

			if (category != NavigationModel.GroupCategory.AllMedia)
			{
				// Opening from Template app.
				NavigationModel.SelectedMainCategory = category;
			}

			return presetName;
		}

		/// <summary>
		/// Adds a preset without switching to it, so the current tab stays active.
		/// </summary>
		public string AddNewPreset()
		{
			var presetName = CreateNewPresetName();

			_libraryModel.AddViewFilterPreset(presetName);

			return presetName;
		}

		public string ActivePresetName
		{
			get { return _libraryModel.CurrentViewFilterPreset.Name; }
		}

		/// <summary>
		/// A new guid makes every name unique, giving "preset_" followed by the guid text.
		/// </summary>
		private string CreateNewPresetName()
		{
			return String.Format("preset_{0}", Guid.NewGuid().ToString());
		}

		/// <summary>
		/// After switching preset, walks every group category's trees for one whose Filter equals
		/// the given filter (compared with ==). A match selects its root node, updates the header
		/// label and clears the main category. No match selects CreativeElements. A missing preset
		/// returns false before navigation is touched.
		/// </summary>
		public bool ActivatePreset(String presetName, CustomFilterDescription filter)
		{
			bool result = ActivatePreset(presetName);
			if (!result)
				return false;

            bool foundNode = false;
            // find proper node
            foreach (NavigationModel.GroupCategory category in Enum.GetValues(typeof(NavigationModel.GroupCategory)))
            {
                List<GroupTreeModel> trees = this.NavigationModel.GetGroupTreeModels(category);
                if (trees != null)
                {
                    foreach (GroupTreeModel tree in trees)
                    {
                        if (tree.Filter == filter)
                        {
                            tree.RootNode.IsSelected = true;
                            this.NavigationModel.UpdateCurrentSelectionLabel(filter.UiHints.Label, StringTranslator.GetString("navHeaderCategoryAllString"), 
                                filter.UiHints.IconGeometryResourceKey, filter.UiHints.ParentGroup.ToString()); 
                            foundNode = true;
                            break;
                        }
                    }
                }
                if (foundNode)
                    break;
            }

            if (foundNode)
                this.NavigationModel.ClearMainCategory();
            else
            {
                this.NavigationModel.SelectedMainCategory =  NavigationModel.GroupCategory.CreativeElements;
            }

			return result;
		}

		/// <summary>
		/// Returns false without switching when no preset of that name exists.
		/// </summary>
		public bool ActivatePreset(String presetName)
		{
			if (!_libraryModel.PresetExists(presetName))
			{
				return false;
			}

			_libraryModel.SwitchViewFilterPreset(presetName);
			return true;
		}

		public bool PresetExists(String presetName)
		{
			return _libraryModel.PresetExists(presetName);
		}

		public string FindPresetByCategory(NavigationModel.GroupCategory category)
		{
			return NavigationModel.FindPresetByCategory(category);
		}

        #region Properties

		internal MediaLibraryModel NestedLibraryModel
		{
			get { return _libraryModel; }
		}

		public IMediaLibraryModel LibraryModel
		{
			get { return NestedLibraryModel; }
		}

		public ITagEditorModel TagEditorModel
		{
			get { return _taggingModel; }
		}

		public String Description
		{
			get { return "RichLibraryModel"; }
		}

		/// <summary>
		/// The setter writes through and raises "SortKey" only when the value actually changes.
		/// </summary>
		public BrowserSortKey SortKey
		{
			get 
			{
				if (LibraryModel != null)
				{
					return LibraryModel.SortKey;
				}
				return BrowserSortKey.None;
			}
			set
			{
				if (LibraryModel != null && LibraryModel.SortKey != value)
				{
					LibraryModel.SortKey = value;
					OnPropertyChanged("SortKey");
				}
			}
		}

		/// <summary>
		/// The getter reports FileExtension in place of None, so a library with no grouping still
		/// shows as grouped by extension.
		/// </summary>
		public BrowserSortKey GroupKey
		{
			get 
			{
				if (LibraryModel != null)
				{
					return (LibraryModel.GroupKey != BrowserSortKey.None) ? LibraryModel.GroupKey : BrowserSortKey.FileExtension;
				}
				return BrowserSortKey.None;
			}
			set
			{
				// Both NavigationModel and LibraryModel must exist; otherwise the assignment is
				// ignored.
				if (NavigationModel != null && LibraryModel != null)
				{
					// Writes both keys when either one differs, keeping the navigation's
					// all-categories key and the library's key in step.
					if (NavigationModel.AllCategoriesGroupKey != value || LibraryModel.GroupKey != value)
					{
						NavigationModel.AllCategoriesGroupKey = value;
						LibraryModel.GroupKey = value;
						OnPropertyChanged("GroupKey");
					}
				}
			}
		}

		public NavigationModel NavigationModel
		{
			get;
			private set;
		}

		/// <summary>
		/// True only while InitFromSettings runs.
		/// </summary>
		public bool IsInitializing
		{
			get;
			private set;
		}

		public ObservableCollection<ILibraryBarTool> BarTools
		{
			get
			{
				return _barTools;
			}
		}

		public bool OpenEditorOnExecute
		{
			get
			{
				return _openEditorOnExecute;
			}
			set
			{
				_openEditorOnExecute = value;
			}
		}
        
		#endregion

		#region Overrides

		/// <summary>
		/// Runs once before the first use of the type, so the registry is available to every
		/// instance's navigation code.
		/// </summary>
		static RichLibraryModel()
		{
			_assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
		}

		/// <summary>
		/// Always false: this model never reports unsaved changes.
		/// </summary>
		public override bool Dirty
		{
			get { return false; }
		}

		public override void Initialize(MVCInfo info)
		{
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "RichLibraryModel.Initialize()"))
			{
				base.Initialize(info);
			}
		}

		/// <summary>
		/// Deactivates first, so view updates stop and the tag models deactivate before the nested
		/// and navigation models shut down and the handlers and connectors detach. Always returns
		/// true.
		/// </summary>
		public override bool Shutdown()
		{
			IsActive = false;
			base.Shutdown();
			NavigationModel.Shutdown();
			RemoveModelChangeHandlers();
			_taggingConnector.Shutdown();
			_collectionConnector.Shutdown();
			return true;
		}
		
		#region IModel Members
		/// <summary>
		/// Each activation reruns InitFromSettings, so the stored preset and category selection are
		/// reloaded every time the library becomes active.
		/// </summary>
		public override bool IsActive
		{
			get
			{
				return base.IsActive;
			}
			set
			{
				// The base state is set before the nested models are activated or deactivated.
				base.IsActive = value;
				if (value == true)
				{
					using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "Activate Library Model"))
					{
						_taggingModel.Activate();
						_collectionModel.Activate();
						InitFromSettings(_libraryModel.SettingsCategory);

						_taggingModel.UpdateSettings();

						// View updates are enabled and refreshed only after settings load, so the
						// first refresh uses the restored preset.
						_libraryModel.IsUpdateViewEnabled = true;
						_libraryModel.UpdateViewImmediate(true);

						_libraryModel.IsActive = true;                      

						if (DisableNewProjectCreation())
						{
							this.NavigationModel.DisableCreateProject();
						}    
					}
				}
				else
				{
					_libraryModel.IsUpdateViewEnabled = false;
					_libraryModel.IsActive = false;
					_taggingModel.Deactivate();
					_collectionModel.Deactivate();
				}
			}
		}

		/// <summary>
		/// True when hosted by a title or montage editor, or when the parent itself has a parent. A
		/// model with no parent returns false.
		/// </summary>
		bool DisableNewProjectCreation()
		{
			if (ParentModel != null)
			{
				if (this.ParentModel is ITitleEditorModel)
				{
					return true;    
				}
				if (this.ParentModel is IMontageEditorModel)
				{
					return true;    
				}
				if (this.ParentModel.ParentModel != null)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		#endregion

		#region Methods
		/// <summary>
		/// Only the three close commands get can-execute predicates; OnCanExecuteTabCommandsChanged
		/// raises their change notifications.
		/// </summary>
		private void InitCommands()
		{
		    SelectAllItems = new ModelCommand(SelectAllItemsExec);
		    DeselectAllItems = new ModelCommand(DeselectAllItemsExec);
		    RateSelectedItems = new ModelCommand(RateSelectedItemsExec);
		    GotoMainCategory = new ModelCommand(GotoMainCategoryExec);
		    SwitchTab = new ModelCommand(SwitchTabExec);
			CloseTab = new ModelCommand(CloseTabExec, CloseTabCanExec);
			CloseUnpinnedTabs = new ModelCommand(CloseUnpinnedTabsExec, CloseUnpinnedTabsCanExec);
			CloseTabsExceptCurrent = new ModelCommand(CloseTabsExceptCurrentExec, CloseTabsExceptCurrentCanExec);
			PinTab = new ModelCommand(PinTabExec);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns the rating filter to "greater or equal 0", clears the search text, tag selection
		/// and S3D flag, and leaves the scenes view, which together clear every condition
		/// HasActiveFilters checks.
		/// </summary>
		public void ResetFilters()
		{
			_libraryModel.CurrentViewFilter.RatingMode = RatingMode.GreaterOrEqual;
			_libraryModel.CurrentViewFilter.Rating = 0;
			_libraryModel.CurrentViewFilter.SearchPattern = "";
			_taggingConnector.ClearTagEditorFilterSelection();
			_libraryModel.CurrentViewFilter.IsS3DContent = false;
			_libraryModel.IsScenesViewActive = false;
		}

		/// <summary>
		/// True if any condition holds: a scenes master record is set, a nonzero rating can be
		/// modified, search text is present, "tags:" patterns exist, or the S3D filter is on. For
		/// example, rating 3 with IsRatingModifiable false does not count.
		/// </summary>
		public bool HasActiveFilters
		{
			get
			{
				IAssetFilter filter = _libraryModel.CurrentViewFilter;
				return (filter.ScenesViewMasterRecordId != DbRecord.InvalidId ||
						(filter.Rating != 0 && filter.IsRatingModifiable) ||
		                !String.IsNullOrEmpty(filter.SearchPattern) ||
		                filter.HasNamedPatterns("tags:") ||
						filter.IsS3DContent);
			}
		}

		/// <summary>
		/// Callers run this after presets or pin state change, so bound buttons re-query whether
		/// each tab command is enabled.
		/// </summary>
		public void OnCanExecuteTabCommandsChanged()
	    {
	        PinTab.OnCanExecuteChanged();
	        CloseTab.OnCanExecuteChanged();
	        CloseTabsExceptCurrent.OnCanExecuteChanged();
	        CloseUnpinnedTabs.OnCanExecuteChanged();
	    }

        #endregion

        #region Events
        /// <summary>
        /// A preset switch resyncs the collection selection, and a custom filter change marks the
        /// trees for rebuild. Every change is re-raised with a prefix, so "SortKey" becomes
        /// "LibraryModel.SortKey".
        /// </summary>
        public void OnLibraryPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
            if (e.PropertyName == "CurrentViewFilterPreset")
			{
				_collectionConnector.UpdateSelectionFromFilter();
			}
            else if (e.PropertyName == "CustomFilters")
            {
                _areTreeModelsCreated = false;
            }
			OnPropertyChanged("LibraryModel." + e.PropertyName);
		}

		/// <summary>
		/// Selecting at least one media type clears the collection selection; an empty mask leaves
		/// it as it is.
		/// </summary>
		public void OnLibraryViewFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "MediaTypeMask")
			{
				AssetTypeSet mediaTypes = _libraryModel.CurrentViewFilter.MediaTypeMask;
				if (mediaTypes.Count > 0)
				{
					_collectionConnector.ClearSelection();
				}
			}
		}
		#endregion

		/// <summary>
		/// -1 is the default returned when "ItemDisplay" is absent, so any stored value other than
		/// -1 counts as saved settings.
		/// </summary>
		private bool HaveSavedSettings(string category)
		{
            return (_settings.ReadSettingInt(category, "ItemDisplay", -1) != -1);
		}

        #region Library Events
        /// <summary>
        /// Keeps CurrentObject equal to the library's selected database objects.
        /// </summary>
        public void OnBrowserSelectionChanged(object sender, BrowserSelectionChangedEventArgs e)
        {
            CurrentObject = _libraryModel.SelectedDbObjects;
        }
        #endregion

        #region Collection Events
        
        /// <summary>
        /// Only a non-empty collection selection clears the group checkboxes and the main category;
        /// clearing the selection changes neither.
        /// </summary>
        public void OnCollectionModelSelectionChanged(Object sender, EventArgs e)
		{
			if (_collectionModel.FilterSelectionModel.SelectedItems.Count > 0)
			{
				GroupCheckBox.ClearGroup(LibraryModel);
				this.NavigationModel.ClearMainCategory();
			}
		}

		/// <summary>
		/// Replaces the group filters with a match on every collection tag, drops status flag and
		/// media type restrictions and grouping, then resyncs the collection selection with this
		/// filter.
		/// </summary>
		public void SelectAllCollections()
		{
			_libraryModel.CurrentViewFilter.ClearGroupFilters();
			_libraryModel.CurrentViewFilter.AddToNamedPatternGroup("collections:", "collection:*");
			_libraryModel.CurrentViewFilter.RequiredStatusFlags = 0;
			_libraryModel.CurrentViewFilter.ExcludedStatusFlags = 0;
			_libraryModel.CurrentViewFilter.AssetTypeRequiredStatusFlags = null;
			_libraryModel.CurrentViewFilter.AssetTypeExcludedStatusFlags = null;
			_libraryModel.CurrentViewFilter.MediaTypeMask = new AssetTypeSet();
			_libraryModel.GroupKey = 0;
			_collectionConnector.UpdateSelectionFromFilter();
		}

		/// <summary>
		/// Takes the labels of the selected collection tags and removes those collection tags from
		/// the selected library items.
		/// </summary>
		public void RemoveSelectedItemsFromActiveCollections()
		{
			List<string> labels = new List<Tag>(_collectionModel.FilterSelectionModel.SelectedItems).ConvertAll(t => t.Label);
			_libraryModel.RemoveTagsFromSelectedItems(SystemTagsClass.Collection, labels);
		}

        #endregion

        #region Commands

		/// <summary>
		/// A fresh navigator is returned on each call, so each opened editor gets its own instance.
		/// </summary>
		public IModel CreateContextNavigator()
		{
			//create a new context navigator each time we open the library to make sure all the categories are the latest
			return new ContextNavLibraryModel(_libraryModel);
		}

		public ModelCommand SelectAllItems { get; private set; }
		public ModelCommand DeselectAllItems { get; private set; }
		public ModelCommand RateSelectedItems { get; private set; }
        public ModelCommand GotoMainCategory { get; private set; }
        public ModelCommand SwitchTab { get; private set; }
		public ModelCommand CloseTab { get; private set; }
		public ModelCommand CloseUnpinnedTabs { get; private set; }
		public ModelCommand CloseTabsExceptCurrent { get; private set; }
		public ModelCommand PinTab { get; private set; }


		/// <summary>
		/// Copies the selection and moves the current item to the front. For example, selection [A,
		/// B, C] with current B gives [B, A, C]. A current item outside the selection is still
		/// inserted at the front.
		/// </summary>
		private List<IDbObject> GetObjectsToEdit()
		{
			List<IDbObject> dbObjects = new List<IDbObject> (LibraryModel.SelectedDbObjects);

			//if we don't find (usually because it was selected from the table/tree) place it in front
			if (LibraryModel.SelectionModel.HasCurrentItem)
			{
				dbObjects.RemoveAll(dbObject => dbObject.Record.Id == LibraryModel.SelectionModel.CurrentItem);
				dbObjects.Insert(0, LibraryModel.GetDbObject(LibraryModel.SelectionModel.CurrentItem));
			}

			return dbObjects;
		}

		/// <summary>
		/// Only the first object to edit is examined. Returns true when it was a project bundle
		/// type and was handed to the unpack path, so no editor is needed.
		/// </summary>
		public bool ProcessSelectedItemsWithoutEditor()
		{
			IEnumerable<IDbObject> edited = GetObjectsToEdit();
			IDbObject library_item = edited.FirstOrDefault();

			if (library_item != null && LibraryModel.ProjectBundlesAssetTypes.Contains(library_item.Record.AssetType))
			{
				 ProcessUnpackBundleInLibrary(library_item);
				return true;
			}
			return false;
		}

		public void OpenSelectedItemsInEditor()
		{
			// Only done when there are unpaired clicks, but they sometimes happen
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenSelectedItemsInEditor(). ROOT"))
			{
				OpenSelectedItemsInEditor(null);
			}
		}

		public void OpenSelectedItemsInEditor(IEditorModel editorModel)
		{
			DebugLog.Trace(DebugUser.Perf.Misc.OpenEditor, "RichLibraryModel.OpenSelectedItemsInEditor()\n");

			List<IDbObject> dbObjects = GetObjectsToEdit();

			OpenItemsInEditor(dbObjects, editorModel, MTime.Unassigned);
		}

		/// <summary>
		/// Builds the full path from the display group and file name. Bundle files go to the
		/// archive restore model, mobile app projects go to the registered import command if it can
		/// execute, and any other extension is ignored.
		/// </summary>
		public void ProcessUnpackBundleInLibrary(IDbObject libraryItem)
		{
			if (libraryItem == null)
				return;
			
			DbFileRecord fileRec = libraryItem.Record as DbFileRecord;

			if (fileRec == null)
				return;

			var fileName = Path.Combine(fileRec.DisplayGroupName, fileRec.FileName);

			if (fileName.EndsWith(ProjectFileTypes.ProjectBundleExt, StringComparison.InvariantCultureIgnoreCase))
			{
				IAchiveRestoreModel archiveRestoreModel = PublicInterface.Get<IAchiveRestoreModel>();

				if (archiveRestoreModel != null)
				{
					archiveRestoreModel.UnPackBundle(fileName);
				}
			}
			else if (fileName.EndsWith(ProjectFileTypes.MobileAppProjectExt, StringComparison.InvariantCultureIgnoreCase))
			{
				ICommand importCommand = CommandRegistry.GetActiveModelCommand("PoeImportCommands.Import");
				if (importCommand != null &&importCommand.CanExecute(fileName))
				{
					importCommand.Execute(fileName);
				}
			}
		}

		/// <summary>
		/// One null or offline object stops the whole open, with no editor shown. An empty list
		/// shows nothing.
		/// </summary>
		public void OpenItemsInEditor(List<IDbObject> editedObjects, IEditorModel editorModel, MTime previewTime)
		{
			//if one of them is offline - can't open that
			foreach (IDbObject dbo in editedObjects)
			{
				if (dbo == null)
					return;

				// The offline flag is refreshed first, so the check below sees the current state
				// rather than a stored one.
				dbo.Record.UpdateOfflineStatus();

				if ((dbo.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0)
					return; //at least one asset is offline!!
			}

			//prepare our context navigator
			IModel contextNavigator = CreateContextNavigator();
			
			IDesktop desktop = PublicInterface.Get<IDesktop>();

			if (editedObjects.Count > 0)
			{
				// The measurement is disposed on the current dispatcher once the application goes
				// idle, which is after the editor opening below has run.
				GBMess gb = new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenEditor from Library", TAUManager.TauMessResult, "OpenEditor");
				System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
				                               	                                                {
													// Couldn't get exact triggering event, so I repurposed this dispatcher thing into the thing that gets rid of the mess.
													// If this is not done in the same thread than when it was created, the mess is not released.
				                               		if (gb != null)
				                               		{
				                               			gb.Dispose();
				                               			gb = null;
				                               		}
				                               	}));
				// Now, figure out the editor model to be used
				if (editorModel == null)
				{ // none forced, check settings
					IEditorModelManager editorModelManager = PublicInterface.Get<IEditorModelManager>();
					if (editorModelManager != null)
					{
						using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenItemsInEditor(): Get editor model "))
						{
							// With a preview time the manager is first asked with the objects and
							// the time together. If it returns no model, it is asked again with
							// the objects alone.
							if (previewTime.IsAssigned)
							{
								List<object> editorConfiguration = new List<object>();
								editorConfiguration.Add(editedObjects);
								editorConfiguration.Add(previewTime);
								editorModel = editorModelManager.GetEditorModel(editorConfiguration, null, null);
							}
							if (editorModel == null)
							{
								editorModel = editorModelManager.GetEditorModel(editedObjects, null, null);
							}
						}
					}
				}
				// The passed one was the preferred one or the settings one was available. In the general case, 
				// it gets initialized later on. But for preview, it needs to be initialized now
				if (editorModel != null)
				{
					if (contextNavigator != null)
						editorModel.SetContextNavigationModel(contextNavigator, true);
					using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenItemsInEditor(): editor model initialize "))
					{
						if (!editorModel.IsInitialized)
						{
							editorModel.Initialize(new MVCInfo());
						}
					}
					// The root editor's IsFullsized decides whether the desktop shows a full-sized
					// view or the editor is nested under the root found from that editor.
					IEditorModel parentEditor = FindRootEditor(this.LibraryModel);
					// Now, open the fullsized or nested one, as appropriate
					if (parentEditor.IsFullsized)
					{
						using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenItemsInEditor(): desktop show full size editor window "))
						{
							desktop.ShowFullsizedEditorView(editorModel, true);
						}
					}
					else
					{
						using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenItemsInEditor():add nested editor window "))
						{
							IEditorModel rootEditor = FindRootEditor(parentEditor);
							if (rootEditor != null)
								rootEditor.AddNestedEditorModel(editorModel);
						}
					}
				}
			}
		}

		/// <summary>
		/// Requires more than one preset, so the last tab can never be closed.
		/// </summary>
		private bool CloseTabCanExec(object param)
		{
			return _libraryModel.ViewFilterPresets.Count > 1;
		}

		private void CloseTabExec(object param)
		{
			LibraryModel.DeleteViewFilterPreset(LibraryModel.CurrentViewFilterPreset.Name);
		}

		private bool CloseTabsExceptCurrentCanExec(object param)
		{
			return _libraryModel.ViewFilterPresets.Count > 1;
		}

		/// <summary>
		/// Iterates from the end because each deletion shifts the later indices. Deletion goes by
		/// preset name.
		/// </summary>
		private void CloseTabsExceptCurrentExec(object param)
		{
			for (int index = _libraryModel.ViewFilterPresets.Count - 1; index >= 0; index--)
			{
				if (_libraryModel.ViewFilterPresets[index] != _libraryModel.CurrentViewFilterPreset)
				{
					LibraryModel.DeleteViewFilterPreset(_libraryModel.ViewFilterPresets[index].Name);
				}
			}
		}

		/// <summary>
		/// Enabled only when at least one tab is unpinned and at least one is pinned; with every
		/// tab unpinned it is disabled, so this command cannot close all tabs.
		/// </summary>
		private bool CloseUnpinnedTabsCanExec(object param)
		{
			return _libraryModel.ViewFilterPresets.Count(preset => !preset.IsTabPinned) > 0 &&
				   _libraryModel.ViewFilterPresets.Count(preset => preset.IsTabPinned) > 0;
		}

		private void CloseUnpinnedTabsExec(object param)
		{
			for (int index = _libraryModel.ViewFilterPresets.Count - 1; index >= 0; index--)
			{
				if (!_libraryModel.ViewFilterPresets[index].IsTabPinned)
				{
					LibraryModel.DeleteViewFilterPreset(_libraryModel.ViewFilterPresets[index].Name);
				}
			}
		}

		/// <summary>
		/// Toggles the current tab's pin and saves the current preset's options so the pin state
		/// persists.
		/// </summary>
		private void PinTabExec(object param)
		{
			_libraryModel.CurrentViewFilterPreset.IsTabPinned = !_libraryModel.CurrentViewFilterPreset.IsTabPinned;
			LibraryModel.SaveOptions(LibraryOptionsBlock.CurrentPreset);
		}

		/// <summary>
		/// Clears first so the result is exactly the items in the current view, not a union with
		/// the old selection.
		/// </summary>
		private void SelectAllItemsExec(object param)
		{
			// select all from view collection
			_libraryModel.SelectionModel.ClearSelectedItems();
			_libraryModel.SelectionModel.AddItems(_libraryModel.AssetRecordView);
		}

		private void DeselectAllItemsExec(object param)
		{
			_libraryModel.SelectionModel.ClearSelectedItems();
		}

		/// <summary>
		/// Expects the rating as a string; "3" applies rating 3, while null, empty or non-numeric
		/// input is ignored.
		/// </summary>
		private void RateSelectedItemsExec(object param)
		{
			string paramString = param as string;

			int rating;

			if (!String.IsNullOrEmpty(paramString) && Int32.TryParse(paramString, out rating))
			{
				_libraryModel.ApplyRatingToSelectedItems(rating);
			}
		}

		/// <summary>
		/// Accepts an enum value or its name as a string; Enum.Parse throws on an unknown name.
		/// Null or empty text falls back to AllMedia. The main category is cleared before the new
		/// one is set.
		/// </summary>
		private void GotoMainCategoryExec(object param)
		{
			NavigationModel.GroupCategory category = NavigationModel.GroupCategory.AllMedia;

            if (param is NavigationModel.GroupCategory)
                category = (NavigationModel.GroupCategory) param;
            else
            {
                string paramString = param as string;

			    if (!String.IsNullOrEmpty(paramString))
                    category = (NavigationModel.GroupCategory)Enum.Parse(typeof(NavigationModel.GroupCategory), paramString);
            }

			NavigationModel.ClearMainCategory();
			NavigationModel.SelectedMainCategory = category;
		}

	    /// <summary>
	    /// Expects "True" or "False" (case-insensitive), which bool.Parse turns into the direction
	    /// passed to SwitchViewFilterPreset; other text makes Parse throw.
	    /// </summary>
	    private void SwitchTabExec(object param)
	    {
	        var paramString = param as string;

			if (!String.IsNullOrEmpty(paramString))
			{
				bool next = bool.Parse(paramString);

			    _libraryModel.SwitchViewFilterPreset(next);
			}
	    }
		#endregion
	}

}
