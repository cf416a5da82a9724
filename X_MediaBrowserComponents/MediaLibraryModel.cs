/*
 * Backs a media browser view around a MediaBrowserBackEnd, which holds the filtered and sorted
 * record list. The model copies that list into a UI-bound observable collection and keeps
 * selection, display options, columns, item actions, item tools and named view/filter presets in
 * step with it. Back-end view changes arrive in OnBackEndPropertyChanged. They are either
 * debounced by a 200 ms timer or applied at once, and reach the UI list on the dispatcher as a
 * batched reset or a differential update guarded by sequence numbers. Option changes collect as
 * pending LibraryOptionsBlock flags and are written to ISettings later. Set UiDispatcher for view
 * syncs and most notifications, and set SettingsCategory before UseStoredSettings, whose setter
 * reads options at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class MediaLibraryModel : CommandEnabledModel, IMediaLibraryModel
	{
		/// <summary>
		/// Shared by every instance: holds each model that has a deferred settings write queued, so
		/// SaveAllPendingOptions can flush all of them before any model reads settings back.
		/// </summary>
		static List<MediaLibraryModel> _optionSavePendingModels = new List<MediaLibraryModel>();

		/// <summary>
		/// Static, so actions registered with ItemActionOptions.Private are seen by every model
		/// instance; per-instance actions go to _actions instead.
		/// </summary>
		static List<ItemAction> _staticActions = new List<ItemAction>();
		/// <summary>
		/// Static list shared by all instances; RegisterCustomFilter on any model adds to what
		/// every model's CustomFilters shows.
		/// </summary>
		static List<CustomFilterDescription> _customFilters = new List<CustomFilterDescription>();
		/// <summary>
		/// Stored size per display style; the ItemDisplaySize getter clamps these on read and
		/// ignores the entry for Text.
		/// </summary>
		Dictionary<ItemDisplayStyle, double> _itemDisplaySize = new Dictionary<ItemDisplayStyle, double>();
		ViewFilterPresets _presets = new ViewFilterPresets();
		/// <summary>
		/// Column name to factory; each call of a factory yields a fresh column model, so every
		/// BrowserColumnList built from settings has its own instances.
		/// </summary>
		Dictionary<string, BrowserColumnModelCreateDelegate> _availableColumns = new Dictionary<string, BrowserColumnModelCreateDelegate>();
		/// <summary>
		/// Filled by RegisterBrowserColumnModel with every registered column's sort key other than
		/// None, in registration order.
		/// </summary>
		List<BrowserSortKey> _availableColumnSortKeys = new List<BrowserSortKey>();
		bool _isItemPlayEnabled = true;

		//*************

		List<string> _searchHistory = new List<string>();
		/// <summary>
		/// Per-instance actions; Shutdown clears only this list, not the static one.
		/// </summary>
		List<ItemAction> _actions = new List<ItemAction>();

		//*************

		// Dispatched events to UI thread
		public event EventHandler<BrowserSelectionChangedEventArgs> BrowserSelectionChanged;				// Item selection has changed
		public event EventHandler<BrowserSelectionChangedEventArgs> SelectionChangeEnded;				// Item selection has changed
		public event EventHandler<BrowserItemExecuteEventArgs> BrowserItemExecute;			// A user operation on the item has been made (t.e. double click / ctrl+enter)
		public event EventHandler<BrowserItemTappedEventArgs> BrowserItemTapped;			// The item has been selected by touch
		public event EventHandler<AssetDbChangedEventArgs> RecordChanged;					// An asset changed and its a member of the current view
		public event EventHandler ItemToolsChanged;											// An item associated with the item tools changed

		// Non-Dispatched events (thus these events are fired directly from non-UI threads. Make sure the receiver can handle this)
		public event EventHandler<BrowserItemEventArgs> ChangeCaption;						// Notify library model that the caption should be edited for given record
		public event EventHandler<BrowserItemEventArgs> DragStarted;						// Notify library model that a drag operation on given record started
		public event EventHandler UsedMediaChanged;											// Notify anyone that the used media collection has changed

		/// <summary>
		/// Raised synchronously by OnLibraryItemUnlocked on the caller's thread, with the ids it
		/// was given.
		/// </summary>
		public event Action<List<uint>> LibraryItemUnlocked;

		/// <summary>
		/// Tool descriptions keyed in practice by ViewOptionLabel; entries restored from settings
		/// may carry no CreateDelegate until RegisterBrowserItemTool supplies one for the same
		/// label.
		/// </summary>
		List<BrowserItemToolDescription> _toolDescriptions = new List<BrowserItemToolDescription>();

		/// <summary>
		/// Record to select after the next view sync, consumed by SetTriggeredSelection; InvalidId
		/// means none is queued.
		/// </summary>
		uint _triggerSelectItem = DbRecord.InvalidId;


		public string Description
		{
			get { return "Media Library Model"; }
		}

		#region Used Media

		/// <summary>
		/// Set only through RefreshUsedMedia; while null, IsMediaUsed reports false for every
		/// record.
		/// </summary>
		IMediaContainer _usedMediaContainer;

		/// <summary>
		/// A plain record counts as used when its Guid is in the container. A sub-record needs its
		/// super record's Guid in the container. If the super record has infinite duration that
		/// alone is enough; otherwise the container must also contain the sub-record's
		/// clip-in/clip-out range.
		/// </summary>
		public bool IsMediaUsed(DbRecord record)
		{
			if (_usedMediaContainer == null || record == null)
				return false;

			DbSubRecord subrecord = record as DbSubRecord;
			if (subrecord == null)
				return _usedMediaContainer.Contains(record.Guid);

			if (_usedMediaContainer.Contains(subrecord.SuperRecord.Guid))
			{
				if (subrecord.SuperRecord.Duration.IsInfinity)
					return true;

				MTime clipIn, clipOut;
				GetSubRecordClipInOut(subrecord, out clipIn, out clipOut);

				return _usedMediaContainer.Contains(subrecord.SuperRecord.Guid, clipIn, clipOut);
			}

			return false;
		}

		/// <summary>
		/// Reference comparison: passing the same container instance again raises nothing, so
		/// UsedMediaChanged fires only when a different object (or null) is supplied.
		/// </summary>
		public void RefreshUsedMedia(IMediaContainer usedMediaContainer)
		{
			if (_usedMediaContainer == usedMediaContainer)
				return;

			_usedMediaContainer = usedMediaContainer;

			// Raised directly on the calling thread, like the other non-dispatched events.
			if (UsedMediaChanged != null)
				UsedMediaChanged(this, new EventArgs());
		}

		#endregion

		#region Asset Types

		/// <summary>
		/// Static but reassigned by every constructor; IsItemPlayable and IsItemPreviewable read
		/// it.
		/// </summary>
		static IAssetTypeRegistry _assetTypeRegistry;

		/// <summary>
		/// Builds a new set from the registry on every access, so callers can modify the result
		/// freely.
		/// </summary>
		public AssetTypeSet AllAssetTypes
		{
			get 
			{
				var assetTypeReg = PublicInterface.Get<IAssetTypeRegistry>();
				return new AssetTypeSet(assetTypeReg.AllAssetTypeIds);
			}
		}

		/// <summary>
		/// Starts from all asset types and drops each type whose options have neither Playable nor
		/// Previewable; a type with only one of the two is kept.
		/// </summary>
		public AssetTypeSet AllPreviewableAssetTypes
		{
			get 
			{
				var assetTypeReg = PublicInterface.Get<IAssetTypeRegistry>();
				var assetTypes = new AssetTypeSet(assetTypeReg.AllAssetTypeIds);
				// Walks backwards so removing an element does not shift the indices of elements
				// still to be visited.
				for(int i=assetTypes.Count-1; i >= 0; i--)
				{
					var assetType = assetTypes.ElementAt(i);
					AssetTypeOption opt = assetTypeReg.GetAssetTypeOptions(assetType);
					if ((opt & (AssetTypeOption.Playable | AssetTypeOption.Previewable))==0)
						assetTypes.Remove(assetType);
				}
				return assetTypes;
			}
		}

		/// <summary>
		/// Uses the three type ids looked up by name in the constructor; a new set is built on each
		/// access.
		/// </summary>
		public AssetTypeSet AllMediaAssetTypes
		{
			get 
			{
				var assetTypes = new AssetTypeSet("All Media");
				assetTypes.Add(_audioAssetType);
				assetTypes.Add(_videoAssetType);
				assetTypes.Add(_pictureAssetType);
				return assetTypes;
			}
		}

		public AssetTypeSet ProjectAssetTypes
		{
			get 
			{
				var assetTypes = new AssetTypeSet("Projects");
				var assetTypeReg = PublicInterface.Get<IAssetTypeRegistry>();
				foreach (uint assetTypeId in assetTypeReg.ProjectAssetTypeIds)
				{
					assetTypes.Add(assetTypeId);
				}
				return assetTypes;
			}
		}
		
		AssetTypeSet _projectBundlesAssetTypes;
		/// <summary>
		/// Built once on first access and cached, so the same instance is returned afterwards;
		/// callers that change it change it for later readers too.
		/// </summary>
		public AssetTypeSet ProjectBundlesAssetTypes
		{
			get 
			{
				if (_projectBundlesAssetTypes == null)
				{
					_projectBundlesAssetTypes = new AssetTypeSet("Project Bundles");
					var assetTypeReg = PublicInterface.Get<IAssetTypeRegistry>();
					_projectBundlesAssetTypes.Add(assetTypeReg.GetTypeIdByName(ProjectFileTypes.ProjectBundleAssetName));
					_projectBundlesAssetTypes.Add(assetTypeReg.GetTypeIdByName(DVDEditorAssetTypes.DVDProjectBundleAssetName));
				}
				return _projectBundlesAssetTypes;
			}
		}

		public AssetTypeSet FileAssetTypes
		{
			get 
			{
			var assetTypes = new AssetTypeSet("Files");
			var assetTypeReg = PublicInterface.Get<IAssetTypeRegistry>();
			foreach(uint assetTypeId in assetTypeReg.FileAssetTypeIds)
			{
					assetTypes.Add(assetTypeId);
			}
				return assetTypes;
				}
		}

		#endregion


		#region Asset Views

		WrappedBraverenObservableCollection<uint> _uiViewDbRecordIds;
		public WrappedBraverenObservableCollection<uint> AssetRecordView { get { return _uiViewDbRecordIds; } }
		/// <summary>
		/// Resolves ids lazily while enumerating and yields whatever GetDbObject returns, with no
		/// null filtering, unlike SelectedDbObjects.
		/// </summary>
		public IEnumerable<IDbObject> AssetRecordViewDbObjects
		{
			get 
			{
				foreach (uint recordId in _uiViewDbRecordIds)
				{
					yield return GetDbObject(recordId);
				}
			}
		}

		#endregion

		#region Item Display Properties

		/// <summary>
		/// When the DetailsView feature is off, a stored Text style is reported as Thumbnail, so
		/// the stored value and the reported value can differ.
		/// </summary>
		public ItemDisplayStyle ItemDisplay
		{
			get 
			{
				if ((!IsFeatureEnabled[PixieFeatureenum.DetailsView.ToString()]) && 
					_currentViewSettings.ItemDisplay == ItemDisplayStyle.Text)
					return ItemDisplayStyle.Thumbnail;
				
				return _currentViewSettings.ItemDisplay; 
			}
			set 
			{
				if (_currentViewSettings.ItemDisplay != value)
				{
					// A Text style is only stored when DetailsView is enabled. The property
					// notifications below still fire, so bound controls re-read the getter and
					// fall back to the effective style.
					if (IsFeatureEnabled[PixieFeatureenum.DetailsView.ToString()] || (value != ItemDisplayStyle.Text))
					{
					_currentViewSettings.ItemDisplay = value;
						SaveOptions(LibraryOptionsBlock.CurrentPreset);
					}
					// Min, max and size all depend on the current style, so they are announced
					// together with it.
					OnPropertyChanged("ItemDisplay");
					OnPropertyChanged("ItemDisplayMinSize");
					OnPropertyChanged("ItemDisplayMaxSize");
					OnPropertyChanged("ItemDisplaySize");
				}
			}
		}

		ThumbnailOptions _thumbnailOptions;
		public ThumbnailOptions ThumbnailOptions
		{
			get 
			{
				// With the ThumbnailsView feature off, callers always see All and writes are not
				// stored.
				if (!IsFeatureEnabled[PixieFeatureenum.ThumbnailsView.ToString()])
				{
					return ThumbnailOptions.All;
				}
				return _thumbnailOptions; 
			}
			set 
			{
				if (_thumbnailOptions != value)
				{
					if (IsFeatureEnabled[PixieFeatureenum.ThumbnailsView.ToString()])
					{
						_thumbnailOptions = value;
						SaveOptions(LibraryOptionsBlock.ThumbnailsView);
					}
					OnPropertyChanged("ThumbnailOptions");
				}
			}
		}
		
		ItemDisplayOptions _itemDisplayOptions;
		public ItemDisplayOptions ItemDisplayOptions
		{
			get { return _itemDisplayOptions; }
			set 
			{
				// XOR isolates bits that differ; e.g. old Caption and new Caption|Favourites give
				// Favourites, so chng is true and the view is refreshed below.
				bool chng = ((_itemDisplayOptions ^ value) & ItemDisplayOptions.Favourites) != 0;
				_itemDisplayOptions = value;
				// Favourites mode hides offline records by adding Offline to the back-end filter's
				// excluded flags; turning it off removes that exclusion again.
				if ((_itemDisplayOptions & ItemDisplayOptions.Favourites) != 0)
					_backEnd.CurrentFilter.ExcludedStatusFlags |= DbRecordStatusFlags.Offline;
				else
					_backEnd.CurrentFilter.ExcludedStatusFlags &= ~DbRecordStatusFlags.Offline;
				
				// Only a Favourites toggle changes which records pass the filter, so other option
				// changes skip the record view refresh.
				if (chng)
					_backEnd.RefreshRecordView(false);
				
				SaveOptions(LibraryOptionsBlock.CurrentPreset);
				OnPropertyChanged("ItemDisplayOptions");
			}
		}

		public double TextItemDisplaySize
		{
			// Fixed size used for the Text style and as the fallback when no size is stored for
			// the current style.
			get { return 16; }
		}

		/// <summary>
		/// Text always yields 16 regardless of what is stored. Other styles return the stored value
		/// clamped to the style's range, e.g. a stored Thumbnail size of 400 reads as 298; a style
		/// with no stored entry reads as 16.
		/// </summary>
		public double ItemDisplaySize
		{
			get 
			{
				double size;
				if (_currentViewSettings.ItemDisplay == ItemDisplayStyle.Text || !_itemDisplaySize.TryGetValue(_currentViewSettings.ItemDisplay, out size))
				{
					size = TextItemDisplaySize;
				}
				else
				{
					size = Math.Max(Math.Min(size, ItemDisplayMaxSize), ItemDisplayMinSize);
				}
				return size;
			}
			set 
			{
				// Clamps before storing, e.g. a Video size of 10 is stored as 16; an unchanged
				// clamped value returns early without saving or notifying.
				double val = Math.Max(ItemDisplayMinSize, Math.Min(ItemDisplayMaxSize, value));
				double current;
				if(_itemDisplaySize.TryGetValue(_currentViewSettings.ItemDisplay, out current) && val == current)
					return;

				_itemDisplaySize[_currentViewSettings.ItemDisplay] = val;
				SaveOptions(LibraryOptionsBlock.CurrentPreset);
				OnPropertyChanged("ItemDisplaySize");
			}
		}

		/// <summary>
		/// Reads the effective size before and after swapping the map and notifies only when it
		/// really moved, comparing with DoubleUtil.AreClose to ignore rounding noise.
		/// </summary>
		private void SetItemDisplaySizes(Dictionary<ItemDisplayStyle, double> itemDisplaySizeMap)
		{
			double size = ItemDisplaySize;
			_itemDisplaySize = itemDisplaySizeMap;
			if (!DoubleUtil.AreClose(ItemDisplaySize, size))
				OnPropertyChanged("ItemDisplaySize");
		}

		bool _isZooming;
		public bool IsZooming
		{
			get { return _isZooming; }
			set
			{
				if (_isZooming != value)
				{
					_isZooming = value;
					OnPropertyChanged("IsZooming");
				}
			}
		}

		/// <summary>
		/// Any style outside the three handled here gets a range of 0 to 0.
		/// </summary>
		public double ItemDisplayMinSize
		{
			get 
			{
				switch (_currentViewSettings.ItemDisplay)
				{
					case ItemDisplayStyle.Thumbnail: return 128;
					case ItemDisplayStyle.Video: return 16;
					case ItemDisplayStyle.Text: return 10;
				}
				return 0;
			}
		}

		public double ItemDisplayMaxSize
		{
			get
			{
				switch (_currentViewSettings.ItemDisplay)
				{
					case ItemDisplayStyle.Thumbnail:
					case ItemDisplayStyle.Video: return 298;
					case ItemDisplayStyle.Text: return 24;
				}
				return 0;
			}
		}

		BrowserColumnList _columns;
		public BrowserColumnList Columns
		{
			get { return _columns; }
			set
			{
				_columns = value;
				this.OnPropertyChanged("Columns");
			}
		}
		#endregion

		#region Library Settings

		string _settingsCategory;
		/// <summary>
		/// Falls back to "MediaLibrary2" when unset or empty for callers of this property; the
		/// settings read and write methods here use the backing field directly.
		/// </summary>
		public string SettingsCategory
		{
			get
			{
				if (string.IsNullOrEmpty(_settingsCategory))
					return "MediaLibrary2";

				return _settingsCategory;
			}
			set { _settingsCategory = value; }
		}

		bool _useSettings;
		/// <summary>
		/// Turning this on reads stored options immediately, so the settings category and other
		/// setup must be in place before it is set to true.
		/// </summary>
		public bool UseStoredSettings
		{
			get { return _useSettings; }
			set 
			{
				_useSettings = value;

				if (_useSettings)
					ReadOptions();
			}
		}

		bool _readingOptions;
		/// <summary>
		/// False only while ReadOptions is running; SaveOptions and selection-driven preset saves
		/// are suppressed during that window.
		/// </summary>
		public bool IsLibraryInitialized
		{
			get { return (_readingOptions == false); }
		}
        
        uint _audioAssetType;
        uint _videoAssetType;
        uint _pictureAssetType;
		
		ISettings _settings;

		// The belows fields are used for saveing settings
		ViewSettings _currentViewSettings;

		private void TracelnSettings(string msg)
		{
			Dbg.TracelnSettings(this, msg);
		}

		/// <summary>
		/// Stores one Visible_ and one Width_ entry per column plus an ordered Names list; Names is
		/// omitted when there are no columns, which the reader treats as "show every column".
		/// </summary>
		private void SaveBrowserColumnsToSettings(ISettings settings)
		{
			if (Columns == null)
				return;

			var str = new DictionaryString();
			var names = new List<string>();

			foreach (var col in Columns)
			{
				names.Add(col.ColumnName);
				str.AddBool("Visible_" + col.ColumnName, col.IsVisible);
				str.AddDouble("Width_" + col.ColumnName, col.ColumnWidth);
			}
			if (Columns.Count > 0)
			{
				str.AddStringList("Names", names);
			}

			settings.WriteSettingString(_settingsCategory, "Columns4", str.ToString());
		}

		private void SaveBrowserItemToolStatesToSettings(ISettings settings)
		{
			// Serialises the full description list; ReadBrowserItemToolStatesFromSettings merges
			// it back by ViewOptionLabel.
			settings.WriteObjectBin(_settingsCategory, "ToolDescriptions", _toolDescriptions);
		}

		private BrowserColumnList ReadBrowserColumnsFromSettings(ISettings settings)
		{
			var str = _settings.ReadSettingString(_settingsCategory, "Columns4", "");
			var dict = new DictionaryString(str);
			var ret = new BrowserColumnList();

			// Add column models in saved order

			var names = dict.GetStringList("Names", new List<string>());
			// An empty or missing Names list means nothing was saved, so every registered column
			// is created visible at its default width.
			if (names.Count == 0)
			{
				// No column settings at all were found. Display all columns.
				foreach (var createColModel in _availableColumns.Values)
				{
					var colModel = createColModel();
					colModel.IsVisible = true;
					colModel.ColumnWidth = colModel.DefaultColumnWidth;
					ret.Add(colModel);
				}
			}
			else
			{
				// Saved names that are no longer registered are skipped, so stale entries in
				// settings are dropped quietly.
				foreach (var name in names)
				{
					BrowserColumnModelCreateDelegate createModel = null;
					if (_availableColumns.TryGetValue(name, out createModel))
					{
						var colModel = createModel();
						colModel.IsVisible = dict.GetBool("Visible_" + name, true);
						colModel.ColumnWidth = dict.GetDouble("Width_" + name, colModel.DefaultColumnWidth);
						ret.Add(colModel);
					}
				}

				// Add the models that were not in the saved settings in the order they were registered
				foreach(var name in _availableColumns.Keys.Except(names))
				{
					BrowserColumnModelCreateDelegate createModel = null;
					if (_availableColumns.TryGetValue(name, out createModel))
					{
						var colModel = createModel();
						colModel.IsVisible = dict.GetBool("Visible_" + name, true);
						colModel.ColumnWidth = dict.GetDouble("Width_" + name, colModel.DefaultColumnWidth);
						ret.Add(colModel);
					}
				}

			}
			return ret;
		}

		/// <summary>
		/// Matches stored descriptions to registered ones by ViewOptionLabel: matches take the
		/// stored IsEnabled, and stored entries with no match are appended. ItemToolsChanged is
		/// raised once at the end, only if some enabled state actually flipped.
		/// </summary>
		private void ReadBrowserItemToolStatesFromSettings(ISettings settings)
		{
			bool enableChanged = false;

			var toolModels = settings.ReadObjectBin<List<BrowserItemToolDescription>>(_settingsCategory, "ToolDescriptions", new List<BrowserItemToolDescription>());
			foreach (var s in toolModels)
			{
				bool found = false;
				foreach (var td in _toolDescriptions)
				{
					if (td.ViewOptionLabel == s.ViewOptionLabel)
					{
						if (td.IsEnabled != s.IsEnabled)
						{
							enableChanged = true;
						}

						td.IsEnabled = s.IsEnabled;
						found = true;
					}
				}

				if (!found)
				{
					_toolDescriptions.Add(s);
				}
			}

			if (enableChanged)
				RaiseItemToolsChanged();
		}

		/// <summary>
		/// Does nothing unless stored settings are in use. It first flushes every model's pending
		/// writes so it reads current data, then applies thumbnail options, display options, sizes,
		/// style, columns, the active preset and tool states. Property setters run with
		/// _readingOptions true, so none of them queue a save.
		/// </summary>
		public void ReadOptions()
		{
			if (_useSettings == false || _settings == null) return;

			SaveAllPendingOptions();

			_readingOptions = true;

			string strThumbViewSettings = _settings.ReadSettingString(_settingsCategory, "ThumbnailsView", "");
			var dictThumb = new DictionaryString(strThumbViewSettings);
			ThumbnailOptions = (ThumbnailOptions)dictThumb.GetInt("ThumbnailOptions", (int)ThumbnailOptions.All);

			string strDisplaySettings = _settings.ReadSettingString(_settingsCategory, "Display", "");
			// With no stored display block the defaults are set up first; parsing the empty string
			// below then falls back to the same default values.
			if(string.IsNullOrEmpty(strDisplaySettings))
				InitDefaultOptions();

			try
			{
				var dict = new DictionaryString(strDisplaySettings);
				ItemDisplayOptions = (ItemDisplayOptions)dict.GetInt("ItemDisplayOptions", (int)ItemDisplayOptions.Caption);
				IList<int> types = dict.GetIntList("ItemDisplayStyles", new List<int>());
				IList<double> sizes = dict.GetDoubleList("ItemDisplaySizes", new List<double>());

				// Sizes are applied only when both lists are non-empty and of equal length; e.g.
				// three styles with two sizes leaves the current size map untouched.
				if (types.Count > 0 && types.Count == sizes.Count)
				{
					var itemDisplaySizeMap = new Dictionary<ItemDisplayStyle, double>();
					for (int i = 0; i < types.Count; ++i)
					{
						itemDisplaySizeMap.Add((ItemDisplayStyle)types[i], sizes[i]);
					}
					SetItemDisplaySizes(itemDisplaySizeMap);
				}

				ItemDisplay = (ItemDisplayStyle)dict.GetInt("ItemDisplay", (int)ItemDisplayStyle.Thumbnail);

				Columns = ReadBrowserColumnsFromSettings(_settings);

				string strViewName = _presets.ReadFromSettings(_settingsCategory);
				// Switching to the stored preset replaces filter, view settings and selection with
				// the preset's contents.
				SwitchViewFilterPreset(strViewName);

				ReadBrowserItemToolStatesFromSettings(_settings);
			}
			catch (Exception e)
			{
				TracelnSettings("Exception in ReadOptions(): "+e.Message);
				// Unable to read settings. Go with the defaults.
				InitDefaultOptions();
				_readingOptions = false;
				SaveOptions(LibraryOptionsBlock.All);
			}

			_readingOptions = false;
		}

		/// <summary>
		/// Refreshes the back-end view synchronously without a reset and reports whether an update
		/// happened.
		/// </summary>
		public bool UpdateDbViewImmediate()
		{
			return UpdateViewImmediate(false);
		}
		#endregion

		/// <summary>
		/// Backing field for HoverRecord; it keeps updating while notifications are disabled.
		/// </summary>
		uint _focusRecord;
		bool _disableFocusRecord;

		#region Selection Handling

		SelectionModel<uint> _selectionModel;
		public SelectionModel<uint> SelectionModel { get { return _selectionModel; } }

		/// <summary>
		/// The setter replaces the whole selection: it clears, then adds the given ids.
		/// </summary>
		public IList<uint> SelectedRecords
		{
			get { return _selectionModel.SelectedItems; }
			set	
			{
				_selectionModel.ClearSelectedItems();
				_selectionModel.AddItems(value);
			}
		}

		/// <summary>
		/// Getter drops ids whose object cannot be resolved, so it can hold fewer entries than
		/// SelectedRecords. The setter reads Record.Id from every object, so null objects or
		/// records are not allowed there.
		/// </summary>
		public IList<IDbObject> SelectedDbObjects
		{
			get 
			{
				var dbObjects = new List<IDbObject>();
				foreach(var recordId in _selectionModel.SelectedItems)
				{
					var dbObj = GetDbObject(recordId);
					if (dbObj != null)
						dbObjects.Add(dbObj);
				}
				return dbObjects;
			}
			set
			{
				var recordIds = new List<uint>();
				foreach(var dbObj in value)
				{
					recordIds.Add(dbObj.Record.Id);
				}
				_selectionModel.SetSelectedItems(recordIds);
			}
		}		

		/// <summary>
		/// Same objects as SelectedDbObjects but ordered as they appear in the UI view list;
		/// selected ids not present in that list are left out.
		/// </summary>
		public IList<IDbObject> SelectedDbObjectsSorted
		{
			get
			{
				var dbObjects = new List<IDbObject>();
				foreach (var recordId in AssetRecordView)
				{
					if (_selectionModel.IsSelected(recordId))
					{
						var dbObj = GetDbObject(recordId);
						if (dbObj != null)
							dbObjects.Add(dbObj);
					}
				}
				return dbObjects;
			}
		}

		#endregion

		#region View Filtering and Sorting

		#region Record Focus

		public uint HoverRecord
		{
			get { return _focusRecord; }
			// The stored value always tracks the latest hover, but the UI is only told while hover
			// notifications are enabled.
			set 
			{
				if (_focusRecord != value)
				{
					_focusRecord = value;
					if (!_disableFocusRecord)
						SendNotifyPropertyChanged("HoverRecord");
				}
			}
		}

		public bool DisableHoverRecord
		{
			set 
			{
				if (_disableFocusRecord != value)
				{
					_disableFocusRecord = value;
					// Re-enabling sends one notification so the UI catches up with any hover
					// changes made while disabled.
					if(!_disableFocusRecord)
						SendNotifyPropertyChanged("HoverRecord");
				}
			}
		}
		#endregion

		#region Columns and Sorting

		public BrowserSortKey SortKey
		{
			get { return _currentViewSettings.SortKey; }
			// Each sort or group setter copies all four keys to the back end, then queues a preset
			// save. Only GroupKey skips work when the value is unchanged.
			set 
			{
				_currentViewSettings.SortKey = value;
				ConfigBackEndFromCurrentViewFilter();
				SaveOptions(LibraryOptionsBlock.CurrentPreset);
				OnPropertyChanged("SortKey");
			}
		}

		public ListSortDirection SortOrder
		{
			get { return _currentViewSettings.SortOrder; }
			set 
			{
				_currentViewSettings.SortOrder = value;
				ConfigBackEndFromCurrentViewFilter();
				SaveOptions(LibraryOptionsBlock.CurrentPreset);
				OnPropertyChanged("SortOrder");
			}
		}

		public BrowserSortKey GroupKey
		{
			get { return _currentViewSettings.GroupKey; }
			set
			{
				if (_currentViewSettings.GroupKey != value)
				{
					_currentViewSettings.GroupKey = value;
					ConfigBackEndFromCurrentViewFilter();
					SaveOptions(LibraryOptionsBlock.CurrentPreset);
					OnPropertyChanged("GroupKey");
				}
			}
		}

		public ListSortDirection GroupOrder
		{
			get { return _currentViewSettings.GroupOrder; }
			set
			{
				_currentViewSettings.GroupOrder = value;
				ConfigBackEndFromCurrentViewFilter();
				SaveOptions(LibraryOptionsBlock.CurrentPreset);
				OnPropertyChanged("GroupOrder");
			}
		}

		public IList<BrowserSortKey> AvailableColumnSortKeys { get { return _availableColumnSortKeys; } }

		/// <summary>
		/// Pushes the view settings' sort and group keys to the back end; call it whenever
		/// _currentViewSettings changes, or the back end keeps sorting by the old keys.
		/// </summary>
		private void ConfigBackEndFromCurrentViewFilter()
		{
			_backEnd.SortKey = _currentViewSettings.SortKey;
			_backEnd.SortOrder = _currentViewSettings.SortOrder;
			_backEnd.GroupKey = _currentViewSettings.GroupKey;
			_backEnd.GroupOrder = _currentViewSettings.GroupOrder;
		}
		#endregion

		#region Item Tools
		/// <summary>
		/// Returns false as soon as a selected object has no record or has the UserOwned flag; an
		/// empty selection returns true.
		/// </summary>
		public bool AreSelectedItemsUserOwned
		{
			get
			{
				foreach (IDbObject obj in SelectedDbObjects)
				{
					DbRecord record = obj.Record;
					if (record==null)
						return false;
					if ((record.StatusFlags & DbRecordStatusFlags.UserOwned) != 0)
						return false;
				}
				return true;
			}
		}
		
		/// <summary>
		/// Sub-records are judged by their super record's asset type, so a clip is playable exactly
		/// when its source is. The result is always false while item play is disabled or the
		/// HideOffline option is set.
		/// </summary>
		public bool IsItemPlayable(IDbObject dbObject)
		{
			if (!IsItemPlayEnabled || ((ItemDisplayOptions & ItemDisplayOptions.HideOffline) != 0))
				return false;

			if(dbObject==null)
				return false;

			DbRecord record;
			DbSubRecord subRecord = dbObject.Record as DbSubRecord;
			if (subRecord != null)
				record = subRecord.SuperRecord;
			else
				record = dbObject.Record;

			return record != null && ((_assetTypeRegistry.GetAssetTypeOptions(record.AssetType) & AssetTypeOption.Playable) != 0);
		}

		public bool IsItemPreviewable(IDbObject dbObject)
		{
			if (!IsItemPlayEnabled || ((ItemDisplayOptions & ItemDisplayOptions.HideOffline) != 0))
				return false;

			if (dbObject == null)
				return false;

			DbRecord record;
			DbSubRecord subRecord = dbObject.Record as DbSubRecord;
			if (subRecord != null)
				record = subRecord.SuperRecord;
			else
				record = dbObject.Record;

			return record != null && ((_assetTypeRegistry.GetAssetTypeOptions(record.AssetType) & AssetTypeOption.Previewable) != 0);
		}

		public bool IsItemPlayEnabled { get { return _isItemPlayEnabled; } 
			set 
			{
				_isItemPlayEnabled = value;
				OnPropertyChanged("IsItemPlayEnabled");
			}
		}

		/// <summary>
		/// Always false in scenes view; otherwise asks the editor model manager whether any editor
		/// matches this single object for the given hint.
		/// </summary>
		public bool IsItemEditable(IDbObject dbObject, string hint = null)
		{
			if (this.IsScenesViewActive || dbObject == null)
				return false;

			var editorModelManager = PublicInterface.Get<IEditorModelManager>();
			var recordsToEdit = new List<IDbObject>();
			recordsToEdit.Add(dbObject);

			var editors = editorModelManager.GetMatchingEditors(recordsToEdit, hint);
			return editors != null && editors.Count > 0;
		}
		#endregion
		#endregion

		#region Constructor

		VariationRecordHandler _variationHandler;

		/// <summary>
		/// Order matters: the back end is created and started before the view collection and
		/// columns exist, and InitDefaultOptions runs last because it needs the back end's filter
		/// and the presets. _useSettings is still false here, so the setters it calls do not write
		/// settings.
		/// </summary>
		public MediaLibraryModel()
			: base()
		{
			_selectionModel = new SelectionModel<uint>();
			_inspectorModel = new AssetInspectorModel();
			AddNestedModel(_selectionModel);
			AddNestedModel(_inspectorModel);
			_selectionModel.SelectionChangeEnded += OnSelectionChangeEnded;
			_selectionModel.SelectionChanged += OnSelectedItemsChanged;
			_selectionModel.PropertyChanged += OnSelectionModelPropertyChanged;

			// Get the settings from the registry
			_settings = PublicInterface.Get<ISettings>();

			// Caches the registry and the three media type ids used by AllMediaAssetTypes and
			// UpdateSceneStatus.
			_assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            _audioAssetType = _assetTypeRegistry.GetTypeIdByName("Audio");
            _videoAssetType = _assetTypeRegistry.GetTypeIdByName("Video");
            _pictureAssetType = _assetTypeRegistry.GetTypeIdByName("Picture");

			_backEnd = new MediaBrowserBackEnd();
			AddNestedModel(_backEnd);
			_backEnd.RegisterPropertyChangeHandler(OnBackEndPropertyChanged);
			_backEnd.RecordChanged += OnRecordChanged;
			_backEnd.CurrentFilter.PropertyChanged += OnFilterPropertyChanged;
			_backEnd.StartUp();

			_variationHandler = new VariationRecordHandler(this);

			_uiViewDbRecordIds = new WrappedBraverenObservableCollection<uint>(new BraverenObservableCollection<uint>());

			// Register available columns
			this.RegisterBrowserColumnModel<NameColumnModel>();
			this.RegisterBrowserColumnModel<FileSizeColumnModel>();
			this.RegisterBrowserColumnModel<FileExtensionColumnModel>();
			this.RegisterBrowserColumnModel<CreationTimeColumnModel>();
			// The Tag column is only registered when the Tags feature is on, so stored settings
			// that name it are skipped otherwise.
			if (IsFeatureEnabled[PixieFeatureenum.Tags.ToString()])
			{
				this.RegisterBrowserColumnModel<TagColumnModel>();
			}
			this.RegisterBrowserColumnModel<RatingColumnModel>();
			this.RegisterBrowserColumnModel<DurationColumnModel>();

			InitDefaultOptions();
		}

		/// <summary>
		/// Detaches from the back end's events and stops any pending refresh timer so no sync is
		/// started after shutdown. Only per-instance actions are cleared; static ones stay
		/// registered.
		/// </summary>
		public override bool Shutdown()
		{
			TAUManager.UnregisterObject("MediaLibraryModel");
			
			base.Shutdown();
			_backEnd.RecordChanged -= OnRecordChanged;
			_backEnd.CurrentFilter.PropertyChanged -= OnFilterPropertyChanged;
			_actions.Clear();
			
			if (_refreshTimer != null)
			{
				_refreshTimer.Dispose();
				_refreshTimer = null;
			}
			return true;
		}

		public void OnLibraryItemUnlocked(List<uint> changedIds)
		{
			if (LibraryItemUnlocked != null)
				LibraryItemUnlocked(changedIds);
		}

		public void OnDragStarted(uint recordId)
		{
			if (DragStarted != null)
				DragStarted(this, new BrowserItemEventArgs(recordId));
		}
		#endregion

		/// <summary>
		/// The selection is only rebuilt when it is not already exactly this one record. Any queued
		/// _triggerSelectItem is cancelled so a later view sync does not override the explicit
		/// choice. The record is always made current and active.
		/// </summary>
		public void SingleSelect(uint recordId)
		{
			if (_selectionModel.SelectedItems.Count != 1 || _selectionModel.SelectedItems[0] != recordId)
			{
				_triggerSelectItem = DbRecord.InvalidId;
				_selectionModel.SetSelectedItem(recordId);
				_selectionModel.TriggerSelectionChangeEnded();
			}

			_selectionModel.SetCurrentItemActivate(recordId);
		}

		/// <summary>
		/// Set by SelectFirstItemOnNextViewChange and consumed once by SetTriggeredSelection after
		/// the next view sync.
		/// </summary>
		bool _triggerSelectFirstItem;

		/// <summary>
		/// Selects the first item on the next view change
		/// </summary>
		private void SelectFirstItemOnNextViewChange()
		{
			_triggerSelectFirstItem = true;
		}


		#region Item Actions
		public ItemAction RegisterItemAction(AssetTypeSet assetTypes, object tag, string label, ItemActionCallback actionCallback, double position)
		{
			return RegisterItemAction(assetTypes, tag, label, actionCallback, position, ItemActionOptions.None);
		}

		public ItemAction RegisterItemAction(AssetTypeSet assetTypes, object tag, string label, ItemActionCallback actionCallback, double position, ItemActionOptions options)
		{
			return RegisterItemAction(assetTypes, tag, label, actionCallback, position, options, ItemActionFlags.None);
		}

		/// <summary>
		/// Private actions go into the static list shared by all models; all others belong to this
		/// instance. Position sets the order after sorting in GetRegisteredActions.
		/// </summary>
		public ItemAction RegisterItemAction(AssetTypeSet assetTypes, object tag, string label, ItemActionCallback actionCallback, double position, ItemActionOptions options, ItemActionFlags flags)
		{
			var action = new ItemAction();
			action.Tag = tag;
			action.Label = label;
			action.AppliedAssetTypes = assetTypes;
			action.ActionCallback = actionCallback;
			action.Position = position;
			action.Flags = flags;

			if ((options & ItemActionOptions.Private) != 0)
			{
				_staticActions.Add(action);
			}
			else
			{
				_actions.Add(action);
			}

			return action;
		}

		/// <summary>
		/// A separator is an action with no tag or callback, flagged as separator and made visible
		/// in scenes view.
		/// </summary>
		public void RegisterSeparatorAction(AssetTypeSet assetTypes, double position)
		{
			var action = RegisterItemAction(assetTypes, null, null, null, position);
			action.IsSeparator = true;
			action.IsAvailableInScenesView = true;
		}

		public void RegisterSeparatorAction(AssetTypeSet assetTypes, double position, ItemActionOptions options)
		{
			var action = RegisterItemAction(assetTypes, null, null, null, position, options);
			action.IsSeparator = true;
			action.IsAvailableInScenesView = true;
		}

		public ItemAction RegisterDynamicItemAction(AssetTypeSet assetTypes, object tag, string label, CreateItemActionsCallback createActionsCallback, double position)
		{
			return RegisterDynamicItemAction(assetTypes, tag, label, createActionsCallback, position, ItemActionOptions.None, ItemActionFlags.None);
		}

		public ItemAction RegisterDynamicItemAction(AssetTypeSet assetTypes, object tag, string label, CreateItemActionsCallback createActionsCallback, double position, ItemActionOptions options)
		{
			return RegisterDynamicItemAction(assetTypes, tag, label, createActionsCallback, position, options, ItemActionFlags.None);
		}

		/// <summary>
		/// The callback is run at query time in GetRegisteredActions to expand this entry into
		/// concrete actions.
		/// </summary>
		public ItemAction RegisterDynamicItemAction(AssetTypeSet assetTypes, object tag, string label, CreateItemActionsCallback createActionsCallback, double position, ItemActionOptions options, ItemActionFlags flags)
		{
			var action = new ItemAction();
			action.Tag = tag;
			action.Label = label;
			action.AppliedAssetTypes = assetTypes;
			action.CreateActionsCallback = createActionsCallback;
			action.Position = position;
			action.Flags = flags;

			if ((options & ItemActionOptions.Private) != 0)
			{
				_staticActions.Add(action);
			}
			else
			{
				_actions.Add(action);
			}

			return action;
		}

		/// <summary>
		/// Removes every separator at exactly this position, from this instance and from the shared
		/// static list; loops run backwards so RemoveAt does not skip elements.
		/// </summary>
		public void UnregisterSeparatorAction(double position)
		{
			for (int i = _actions.Count - 1; i >= 0; --i)
			{
					if (_actions[i].IsSeparator && _actions[i].Position == position)
						_actions.RemoveAt(i);
			}

			for (int i = _staticActions.Count - 1; i >= 0; --i)
			{
				if (_staticActions[i].IsSeparator && _staticActions[i].Position == position)
					_staticActions.RemoveAt(i);
			}
		}

		/// <summary>
		/// Removes every action, per-instance and static, whose create callback equals the given
		/// delegate by delegate equality.
		/// </summary>
		public void UnregisterItemAction(CreateItemActionsCallback callback)
		{
			for (int i = _actions.Count - 1; i >= 0; --i)
			{
				if (_actions[i].CreateActionsCallback == callback)
					_actions.RemoveAt(i);
			}

			for (int i = _staticActions.Count - 1; i >= 0; --i)
			{
				if (_staticActions[i].CreateActionsCallback == callback)
					_staticActions.RemoveAt(i);
			}
		}

		public void UnregisterItemAction(ItemActionCallback callback)
		{
			for (int i = _actions.Count - 1; i >= 0; --i)
			{
				if (_actions[i].ActionCallback == callback)
					_actions.RemoveAt(i);
			}

			for (int i = _staticActions.Count - 1; i >= 0; --i)
			{
				if (_staticActions[i].ActionCallback == callback)
					_staticActions.RemoveAt(i);
			}
		}

		/// <summary>
		/// Builds the menu for one record, or the universal actions when recordId is InvalidId. In
		/// that case no record exists, the asset type stays 0, and actions with null
		/// AppliedAssetTypes match only there. Dynamic entries are expanded by their callbacks and
		/// the result is sorted by Position.
		/// </summary>
		public ReadOnlyCollection<ItemAction> GetRegisteredActions(uint recordId)
		{
			IDbObject recordObject = null;
			if (recordId != DbRecord.InvalidId)
				recordObject = GetDbObject(recordId);

			var actions = new List<ItemAction>();

			uint assetType = 0;
			DbRecord record = recordObject != null ? recordObject.Record : null;
			if (record != null)
			{
				assetType = record.AssetType;
			}

			bool isItemOffline = recordObject != null && ((recordObject.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0);

			// Works on a copy so callbacks that register or unregister actions do not change the
			// list being enumerated.
			var allActions = new List<ItemAction>(_actions);
			allActions.AddRange(_staticActions);

			foreach (var action in allActions)
			{
				if (IsScenesViewActive && !action.IsAvailableInScenesView)
					continue;

				if ((action.AppliedAssetTypes == null && record == null) ||
					(action.AppliedAssetTypes != null && action.AppliedAssetTypes.Contains(assetType)))
				{

					if (action.CreateActionsCallback != null)
					{
						var dynamicActions = action.CreateActionsCallback(recordObject, action);
						if (dynamicActions != null)
						{
							// Expanded actions are numbered from the parent's position in steps of
							// 0.1, advancing only for kept ones; e.g. a parent at 5 yielding three
							// kept actions gives 5.0, 5.1 and 5.2.
							double newPosition = action.Position;
							foreach (var dynAction in dynamicActions)
							{
								dynAction.Position = newPosition;
								if (!isItemOffline || (dynAction.Flags & (ItemActionFlags.ActionNeedsOnline)) != 0)
								{
									actions.Add(dynAction);
									newPosition += 0.1;
								}
							}
						}
					}
					else if (!isItemOffline || (action.Flags & (ItemActionFlags.ActionNeedsOnline)) != 0)
					{
						actions.Add(action);
					}
				}
			}

			// Math.Sign turns the double difference into a valid comparison result; e.g. 5.1
			// against 5.0 gives 1.
			actions.Sort(new Comparison<ItemAction>((a, b) => Math.Sign(a.Position - b.Position)));

			return new ReadOnlyCollection<ItemAction>(actions);
		}

		public ReadOnlyCollection<ItemAction> GetRegisteredUniversalActions()
		{
			return GetRegisteredActions(DbRecord.InvalidId);
		}

		/// <summary>
		/// Runs the callback of the first registered action whose Tag equals the given tag, passing
		/// null as the object for InvalidId; later matches are ignored.
		/// </summary>
		public void ExecuteAction(uint recordId, object tag)
		{
			var allActions = new List<ItemAction>(_actions);
			allActions.AddRange(_staticActions);

			foreach (var action in allActions)
			{
				if (action.Tag != null && action.Tag.Equals(tag))
				{
					action.ActionCallback(recordId != DbRecord.InvalidId ? GetDbObject(recordId) : null, tag, this);
					break;
				}
			}
		}
		#endregion

		#region Available Columns
		/// <summary>
		/// Dictionary.Add throws on a duplicate name, so each column name can be registered only
		/// once per model.
		/// </summary>
		private void RegisterBrowserColumnModel(string columnName, BrowserColumnModelCreateDelegate createDelegate)
		{
			_availableColumns.Add(columnName, createDelegate);
		}

		public void RegisterBrowserColumnModel<T>() where T : IBrowserColumnModel
		{
			// A throwaway instance is created only to read the column name and sort key; the
			// stored factory builds a fresh instance each time it is called.
			var m = (IBrowserColumnModel)Activator.CreateInstance<T>();
			if(m.SortKey != BrowserSortKey.None)
				_availableColumnSortKeys.Add(m.SortKey);
			RegisterBrowserColumnModel(m.ColumnName, () => (IBrowserColumnModel)Activator.CreateInstance<T>());
		}
		#endregion

		#region Item Tools
		/// <summary>
		/// Re-registering an existing label only swaps its delegate and keeps its IsEnabled state,
		/// which may have come from settings. New tools start enabled and are optional only when
		/// options equals Optional exactly.
		/// </summary>
		public void RegisterBrowserItemTool(CreateBrowserItemToolDelegate createDelegate, string viewOptionLabel, BrowserItemToolOptions options)
		{
			foreach (var td in _toolDescriptions)
			{
				if (td.ViewOptionLabel == viewOptionLabel)
				{
					td.CreateDelegate = createDelegate;
					return;
				}
			}

			var desc = new BrowserItemToolDescription();
			desc.CreateDelegate = createDelegate;
			desc.ViewOptionLabel = viewOptionLabel;
			desc.IsEnabled = true;
			desc.IsOptional = (options == BrowserItemToolOptions.Optional);

			_toolDescriptions.Add(desc);
		}
		/// <summary>
		/// The index refers to _toolDescriptions order, and an out-of-range index throws.
		/// Non-optional tools and unchanged values are ignored, so nothing is saved or raised for
		/// them.
		/// </summary>
		public void SetBrowserItemToolEnabled(int toolIndex, bool isEnabled)
		{
			var td = _toolDescriptions[toolIndex];
			if (td.IsOptional && td.IsEnabled != isEnabled)
			{
				td.IsEnabled = isEnabled;
				SaveOptions(LibraryOptionsBlock.ItemToolStates);
				RaiseItemToolsChanged();
			}
		}
		public ReadOnlyCollection<BrowserItemToolDescription> BrowserItemToolDescriptions {
			get {
				return new ReadOnlyCollection<BrowserItemToolDescription>(_toolDescriptions);
			}
		}
		/// <summary>
		/// Only enabled tools with a delegate produce models, so descriptions restored from
		/// settings but never registered are skipped.
		/// </summary>
		public IList<IBrowserItemToolModel> CreateBrowserItemToolModels()
		{
			var result = new List<IBrowserItemToolModel>();

			foreach (var toolDescription in _toolDescriptions) {
				if (toolDescription.IsEnabled && toolDescription.CreateDelegate != null) {
					var model = toolDescription.CreateDelegate();

					// Note: It is necessary to copy the tool description since otherwise a model cannot properly remove itself
					// from the media library model. The delegate which was used for creating the model would prevent this, since
					// it captures a refrence to the original tool description.
					var toolDescriptionCopy = new BrowserItemToolDescription(toolDescription);
					toolDescriptionCopy.CreateDelegate = null;
					model.ToolDescription = toolDescriptionCopy;

					result.Add(model);
				}
			}
			return result;
		}
		#endregion

		#region Custom Filters
		public void RegisterCustomFilter(CustomFilterDescription filter)
		{
			_customFilters.Add(filter);
			NotifyPropertyChanged("CustomFilters");
		}

		/// <summary>
		/// Cached once for all instances; the wrapper is a live view, so filters added later still
		/// appear through it.
		/// </summary>
		static ReadOnlyCollection<CustomFilterDescription> _customFiltersReadOnly;
		public ReadOnlyCollection<CustomFilterDescription> CustomFilters
		{
			get
			{
				if (_customFiltersReadOnly == null)
				{
					_customFiltersReadOnly = new ReadOnlyCollection<CustomFilterDescription>(_customFilters);
				}

				return _customFiltersReadOnly;
			}
		}
		#endregion

		#region Settings

		LibraryOptionsBlock _optionSavePending;

		/// <summary>
		/// Writes are coalesced. The first request stores its block, registers this model in the
		/// static pending list and schedules DoSaveOptions at Input priority, or saves at once
		/// without a dispatcher. Further requests before that run only OR more blocks into the
		/// pending flags.
		/// </summary>
		public void SaveOptions(LibraryOptionsBlock optionsBlock)
		{
			if (_useSettings == false || _settings == null || _readingOptions)
				return;

			TracelnSettings(string.Format("SaveOptions({0}): pending={1}", optionsBlock, _optionSavePending));

			if (_optionSavePending == LibraryOptionsBlock.None)
			{
				_optionSavePending = optionsBlock;
				_optionSavePendingModels.Add(this);

				if (_uiDispatcher == null)
				{
					DoSaveOptions();
				}
				else
				{
					_uiDispatcher.BeginInvoke(DispatcherPriority.Input, new Action(DoSaveOptions));
				}
			}
			else
			{
				_optionSavePending |= optionsBlock;
			}
		}

		/// <summary>
		/// Writes every block whose flag is pending, then clears the flags and leaves the static
		/// pending list. This is the only place a model is removed from that list.
		/// </summary>
		private void DoSaveOptions()
		{
			TracelnSettings("DoSaveOptions()");
			
			if (_optionSavePending == LibraryOptionsBlock.None)
			{
				TracelnSettings("  nothing pending --> ignore");
				return;
			}

			if ((_optionSavePending & LibraryOptionsBlock.CurrentPreset) != 0)
			{
				var strDisplaySettings = new DictionaryString();
				strDisplaySettings.AddInt("ItemDisplay", (int)ItemDisplay);
				strDisplaySettings.AddInt("ItemDisplayOptions", (int)ItemDisplayOptions);

				// Styles and sizes are written as two parallel lists taken from the same
				// dictionary's Keys and Values, so positions line up when ReadOptions pairs them
				// again.
				var types = new List<int>();
				foreach (ItemDisplayStyle type in _itemDisplaySize.Keys)
				{
					types.Add((int)type);
				}

				strDisplaySettings.AddList<int>("ItemDisplayStyles", types);
				strDisplaySettings.AddList<double>("ItemDisplaySizes", _itemDisplaySize.Values);

				_settings.WriteSettingString(_settingsCategory, "Display", strDisplaySettings.ToString());

				_presets.SaveCurrentPresetToSettings(_settingsCategory, this);
			}

			if ((_optionSavePending & LibraryOptionsBlock.ThumbnailsView) != 0)
			{
				var strThumbViewSettings = new DictionaryString();
				strThumbViewSettings.AddInt("ThumbnailOptions", (int)ThumbnailOptions);
				_settings.WriteSettingString(_settingsCategory, "ThumbnailsView", strThumbViewSettings.ToString());
			}

			if ((_optionSavePending & LibraryOptionsBlock.PresetLabels) != 0)
			{
				_presets.SaveLabelsToSettings(_settingsCategory);
			}

			if ((_optionSavePending & LibraryOptionsBlock.CurrentPreset) != 0)
			{
				_presets.SaveCurrentPresetToSettings(_settingsCategory, this);
			}

			if ((_optionSavePending & LibraryOptionsBlock.AllPresets) != 0)
			{
				_presets.SaveToSettings(_settingsCategory, this);
			}

			if ((_optionSavePending & LibraryOptionsBlock.Columns) != 0)
			{
				SaveBrowserColumnsToSettings(_settings);
			}

			if ((_optionSavePending & LibraryOptionsBlock.ItemToolStates) != 0)
			{
				SaveBrowserItemToolStatesToSettings(_settings);
			}

			_optionSavePending = LibraryOptionsBlock.None;
			_optionSavePendingModels.Remove(this);
		}

		/// <summary>
		/// Each DoSaveOptions call removes the first entry, so the loop ends once every pending
		/// model has written its settings.
		/// </summary>
		private static void SaveAllPendingOptions()
		{
			while (_optionSavePendingModels.Count > 0)
			{
				Dbg.TracelnSettings(_optionSavePendingModels[0], "SaveAllPendingOptions(): library model has unsaved options");
				_optionSavePendingModels[0].DoSaveOptions();
			}
		}

		/// <summary>
		/// Replaces the view settings with a fresh object and sets defaults through the property
		/// setters, so back-end sort and filter settings follow. It then stores them as the
		/// "Default" preset and makes that preset current.
		/// </summary>
		private void InitDefaultOptions()
		{
			_currentViewSettings = new ViewSettings();
			ItemDisplay = ItemDisplayStyle.Thumbnail;
			ItemDisplayOptions = ItemDisplayOptions.Caption;

			var itemDisplaySizeMap = new Dictionary<ItemDisplayStyle, double>();
			// Starting sizes per style; the getters clamp them, e.g. Text 12 is reported as 16
			// because Text always uses TextItemDisplaySize.
			itemDisplaySizeMap[ItemDisplayStyle.Text] = 12;
			itemDisplaySizeMap[ItemDisplayStyle.Thumbnail] = 128;
			itemDisplaySizeMap[ItemDisplayStyle.Video] = 64;
			SetItemDisplaySizes(itemDisplaySizeMap);

			GroupKey = BrowserSortKey.DirectoryName;
			GroupOrder = ListSortDirection.Ascending;
			SortKey = BrowserSortKey.FileName;
			SortOrder = ListSortDirection.Ascending;

			CurrentViewFilter.MediaTypeMask = AllMediaAssetTypes;
			_backEnd.CurrentFilter.SearchPatternFlags = BoolConjunction.And;

			_presets.SaveCurrentViewAndFilterToPreset("Default", this);
			_presets.SaveCurrentSelectionToPreset("Default", this);
			MakePresetCurrent("Default");
		}
		#endregion

		#region Data Source
		#region IAssetViewBackEnd Pass through

		public IAssetFilter CurrentViewFilter
		{
			get { return _backEnd.CurrentFilter; }
		}

		AssetInspectorModel _inspectorModel;
		public IAssetInspectorModel InspectorModel { get { return _inspectorModel; } }

		/// <summary>
		/// Changes the back-end filter's keyword combination directly; the notification goes
		/// through the dispatcher and is dropped without one.
		/// </summary>
		public BoolConjunction SearchPatternKeywordConjunction
		{
			get { return _backEnd.CurrentFilter.SearchPatternFlags; }
			set
			{
				_backEnd.CurrentFilter.SearchPatternFlags = value;
				SaveOptions(LibraryOptionsBlock.CurrentPreset);
				SendNotifyPropertyChanged("SearchPatternKeywordConjunction");
			}
		}

		public bool IsDateRangeFilterApplied
		{
			get { return _backEnd.CurrentFilter.IsDateRangeApplied; }
			set
			{
				// Changing this alone does not queue a preset save, unlike the keyword
				// conjunction; the view is refreshed straight away.
				_backEnd.CurrentFilter.IsDateRangeApplied = value;
				_backEnd.RefreshRecordView(false);
				SendNotifyPropertyChanged("IsDateRangeFilterApplied");
			}
		}

		/// <summary>
		/// Keeps at most ten distinct patterns: a repeat is not added, and an eleventh new pattern
		/// drops the oldest at index 0.
		/// </summary>
		public void AddCurrentSearchPatternToHistory()
		{
			if (!_searchHistory.Contains(_backEnd.CurrentFilter.SearchPattern))
			{
				_searchHistory.Add(_backEnd.CurrentFilter.SearchPattern);

				if (_searchHistory.Count > 10)
					_searchHistory.RemoveAt(0);
			}
		}

		/// <summary>
		/// Out-of-range indices are ignored; a valid one replaces the back-end filter's search
		/// pattern.
		/// </summary>
		public void SelectSearchPatternFromHistory(int historyIndex)
		{
			if (historyIndex < 0 ||
				historyIndex >= _searchHistory.Count)
				return;

			_backEnd.CurrentFilter.SearchPattern = _searchHistory[historyIndex];
		}

		ReadOnlyCollection<string> _searchHistoryReadOnly;
		public ReadOnlyCollection<string> SearchPatternHistory
		{
			get
			{
				if (_searchHistoryReadOnly == null)
				{
					_searchHistoryReadOnly = new ReadOnlyCollection<string>(_searchHistory);
				}

				return _searchHistoryReadOnly;
			}
		}

		/// <summary>
		/// Does nothing without subscribers. The record's offline status is refreshed first.
		/// Offline media goes to the relink flow, and for a sub-record the super record is
		/// relinked. In scenes view a scene record is first turned into a library clip after the
		/// user confirms. Otherwise subscribers get the object.
		/// </summary>
		public void TriggerBrowserItemExecute(uint recordId)
		{
			if (BrowserItemExecute != null)
			{
				IDbObject dbObject = _backEnd.GetDbObject(recordId);
				if (dbObject != null)
				{
					dbObject.Record.UpdateOfflineStatus();

					if ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0)
					{
						IList<IDbObject> records = new List<IDbObject>() { dbObject };
						DbSubRecord subRecord = dbObject.Record as DbSubRecord;
						if (subRecord != null)
						{
							// Get the super record instead
							var pinService = PublicInterface.Get<IAssetDbQuery>();
							if (pinService != null)
							{
								IDbObject superRecord = pinService.GetDbObject(subRecord.SuperRecordId);
								if (superRecord != null)
								{
									records = new List<IDbObject>() { superRecord };
								}
							}
						}

						var missingMediaModel = PublicInterface.Get<IMissingMediaModel>();
						if (missingMediaModel != null && missingMediaModel.ShowRelinkNotification())
						{
							// The handler unsubscribes itself when called, so each relink request
							// is handled once.
							missingMediaModel.RelinkMissingMedia += this.OnRelinkMissingMedia;
							missingMediaModel.RelinkMedia(records);
						}
					}
					else
					{
						if (IsScenesViewActive && dbObject.Record != null &&
							((dbObject.Record.StatusFlags & DbRecordStatusFlags.HasSceneInformation) != 0))
						{
							// We need to create a library clip
							if (!IsFeatureEnabled[PixieFeatureenum.SceneView.ToString()])
							{
								return;
							}
							if (BraverenMessageBox.Show(System.Windows.Application.Current.MainWindow, StringTranslator.GetString("ScenesView.MsgCreateClip"),
								StringTranslator.GetString("mainLibraryNameString"), System.Windows.MessageBoxButton.YesNo,
								System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.Yes)
							{
								// On success the new clip replaces the scene record, scenes view
								// is left and the clip is selected. A failed creation or a
								// declined prompt returns without raising the event.
								var newRecordId = MediaBrowserBackEnd.CreateLibraryClip(dbObject);
								if (newRecordId != DbRecord.InvalidId)
								{
									dbObject = GetDbObject(newRecordId);
									IsScenesViewActive = false;
									SingleSelect(newRecordId);
								}
								else
									return;
							}
							else
								return;


						}
						BrowserItemExecute(this, new BrowserItemExecuteEventArgs(new List<IDbObject> { dbObject }, null));
					}
				}
			}
		}

		/// <summary>
		/// Runs once per relink request and forces a full reset of the record view so relinked
		/// items show their new state.
		/// </summary>
		private void OnRelinkMissingMedia(IList<uint> changedIds)
		{
			var missingMediaModel = PublicInterface.Get<IMissingMediaModel>();
			if (missingMediaModel != null)
			{
				missingMediaModel.RelinkMissingMedia -= this.OnRelinkMissingMedia;
			}
			// Refresh the view.
			UpdateView(true);
		}

		public void TriggerBrowserItemTapped(uint recordId)
		{
			if (BrowserItemTapped != null)
			{
				IDbObject dbObject = _backEnd.GetDbObject(recordId);
				if (dbObject != null)
				{
					BrowserItemTapped(this, new BrowserItemTappedEventArgs(dbObject));
				}
			}
		}

		public bool IsUpdateViewEnabled
		{
			get { return _backEnd.IsUpdateViewEnabled; }
			set
			{
				if (_backEnd.IsUpdateViewEnabled != value)
				{
					_backEnd.IsUpdateViewEnabled = value;
					NotifyPropertyChanged("IsUpdateViewEnabled");
				}
			}
		}

		/// <summary>
		/// Asynchronous refresh; needs both view updates enabled and a dispatcher, otherwise
		/// nothing happens.
		/// </summary>
		public void UpdateView(bool reset)
		{
			if (IsUpdateViewEnabled && _uiDispatcher != null)
			{
				_backEnd.RefreshRecordView(reset);
			}
		}

		/// <summary>
		/// The flag is set around the synchronous refresh so a CurrentView change raised during it
		/// takes the immediate path in OnBackEndPropertyChanged instead of the 200 ms timer.
		/// </summary>
		public bool UpdateViewImmediate(bool reset)
		{
			var updated = false;
			if (IsUpdateViewEnabled)
			{
				_isViewUpdateImmediate = true;
				updated = _backEnd.RefreshRecordViewImmediate(reset);
				_isViewUpdateImmediate = false;
			}
			return updated;
		}

		public object GetPropertyForRecord(uint recordId, string propName)
		{
			return _backEnd.GetPropertyForRecord(recordId, propName);
		}

		public void CommitRecord(uint recordId)
		{
			_backEnd.CommitRecord(recordId);
		}

		public IDbObject GetDbObject(uint recordId) { return _backEnd.GetDbObject(recordId); }
		public bool GetSubRecordClipInOut(DbSubRecord subRecord, out MTime clipIn, out MTime clipOut)	{ return _backEnd.GetSubRecordClipInOut(subRecord, out clipIn, out clipOut); }

		public IClipboardObject PushToClipboard(IList<uint> recordIds)
		{
			return _backEnd.PushToClipboard(recordIds);
		}
		#endregion

		#region Application

		/// <summary>
		/// Collects every resolved selected record into one command, so the rating applies to all
		/// of them in a single execution.
		/// </summary>
		public void ApplyRatingToSelectedItems(int rating)
		{
			var cmd = CreateCommand<IAssetDbRecordSetRatingCmd>();
			cmd.Rating = rating;
			foreach (var dbObject in SelectedDbObjects)
			{
				cmd.Records.Add(dbObject.Record);
			}

			CommandSequence.Execute(cmd);
		}

		public void ApplyCaptionToRecord(DbRecord record, string caption)
		{
			var cmd = CreateCommand<IAssetDbRecordSetTitleCmd>();
			cmd.Title = caption;
			cmd.Record = record;

			CommandSequence.Execute(cmd);
		}

		public void AddTagsToSelectedItems(string systemTagClassId, IList<string> tags)
		{
			// Unlike the remove methods, adding tags to an empty selection returns before any
			// command is created.
			IList<IDbObject> selectedDbObjects = SelectedDbObjects;
			if (selectedDbObjects == null || selectedDbObjects.Count == 0)
				return;

			var cmd = CreateCommand<IAssetDbRecordAddTagsCmd>();
			cmd.Tags = tags;
			cmd.SysTagClassId = systemTagClassId;
			foreach (var dbObject in selectedDbObjects)
			{
				cmd.Records.Add(dbObject.Record);
			}

			CommandSequence.Execute(cmd);
		}

		public void AddTagsToSelectedItems(IList<string> tags)
		{
			AddTagsToSelectedItems(null, tags);
		}

		public void RemoveTagsFromItem(IList<string> tags, uint recordId)
		{
			RemoveTagsFromItem(null, tags, recordId);
		}

		/// <summary>
		/// The command runs only if the record id resolves; otherwise nothing happens.
		/// </summary>
		public void RemoveTagsFromItem(string systemTagClassId, IList<string> tags, uint recordId)
		{
			var cmd = CreateCommand<IAssetDbRecordRemoveTagsCmd>();
			cmd.Tags = tags;
			cmd.SysTagClassId = systemTagClassId;

			IDbObject dbObject = GetDbObject(recordId);
			if (dbObject != null)
			{
				cmd.Records.Add(dbObject.Record);
				CommandSequence.Execute(cmd);
			}
		}

		public void RemoveTagsFromSelectedItems(IList<string> tags)
		{
			RemoveTagsFromSelectedItems(null, tags);
		}

		public void RemoveTagsFromSelectedItems(string systemTagClassId, IList<string> tags)
		{
			var cmd = CreateCommand<IAssetDbRecordRemoveTagsCmd>();
			cmd.Tags = tags;
			cmd.SysTagClassId = systemTagClassId;

			foreach (var dbObject in SelectedDbObjects)
			{
				cmd.Records.Add(dbObject.Record);
			}

			CommandSequence.Execute(cmd);
		}

		public void RemoveTagsFromItems(string systemTagClassId, IList<string> tags, IList<IDbObject> records)
		{
			var cmd = CreateCommand<IAssetDbRecordRemoveTagsCmd>();
			cmd.Tags = tags;
			cmd.SysTagClassId = systemTagClassId;

			foreach (var dbObject in records)
			{
				cmd.Records.Add(dbObject.Record);
			}

			CommandSequence.Execute(cmd);
		}

		#endregion

		/// <summary>
		/// Sync the list to the view. Note that it uses a diff 
		/// based algorithm (but performs well only if changes are done at tail of the list)
		/// </summary>
		/// <param name="immediate">Whether the view is updated immediately.</param>
		private void SyncListToDbViewLocked(bool immediate)
		{
			// Holds the back end's CurrentView object's monitor during the whole sync so the list
			// is not changed while being copied; locked tells whether Enter succeeded before Exit
			// is called.
			Dbg.Traceln("SyncListToDbViewLocked(): Refreshing view");
			bool locked = false;
			var recordIds = _backEnd.CurrentView;
			try
			{
				System.Threading.Monitor.Enter(recordIds, ref locked);
				SyncListToDbView(immediate);
			}
			finally 
			{ 
				if (locked)
					System.Threading.Monitor.Exit(recordIds);
			}
		}

		/// <summary>
		/// Drops selected ids no longer in the back-end view, refreshes the inspector, takes a
		/// snapshot of the view and stamps it with a new sequence number. It then chooses a batched
		/// reset, an immediate differential update or a dispatched differential update.
		/// </summary>
		public void SyncListToDbView(bool immediate)
		{
			// ********** remove selection that are not in the current view
			var indexSelectedOld = new List<int>();
			int i = 0;
			foreach(uint id in _selectionModel.SelectedItems)
			{
				if (!_backEnd.CurrentView.Contains(id))
					indexSelectedOld.Add(i);
				++i;
			}
			// Removal uses the collected indices, so the selection is edited only after
			// enumeration ends.
			_selectionModel.SelectedItems.RemoveItemsAt(indexSelectedOld);
			if (indexSelectedOld.Count > 0)
				_selectionModel.TriggerSelectionChangeEnded();
			//********************************

			var dbObjects = SelectedDbObjects;
			_inspectorModel.Assets = dbObjects.OfType<Object>().ToList();

			var srcList = new List<uint>(_backEnd.CurrentView);
			// The counter is static, so sequence numbers grow across all instances; any batch or
			// update carrying an older number than this model's current one is discarded.
			_currentSyncSequenceNum = _syncSequenceCounter;
			_syncSequenceCounter++;

			// When events are firing at a high rate from database then the change between previous sync
			// to the database and this can be too big. In that case it is better to reset the entire list
			// and never do differential result
			bool isBigListChange = _backEnd.NeedViewReset || Math.Abs(srcList.Count - _currentUiViewItemCount) > 1000;

			_currentUiViewItemCount = srcList.Count;
			//
			if (isBigListChange)
			{
				DispatchViewReset(srcList, _currentSyncSequenceNum);
				return;
			}
			if (immediate)
			{
				DifferentialViewUpdate(_currentSyncSequenceNum, srcList);
				return;
			}

			DispatchViewUpdates(srcList, _currentSyncSequenceNum);
		}


		uint _currentSyncSequenceNum;
		int _currentUiViewItemCount;
		static uint _syncSequenceCounter;

		/// <summary>
		/// A <c>PropertyChanged</c> handler which handles the <c>CurrentView</c> property change. This is
		/// used to receive a change when the current view is changed in the <see cref="MediaBrowserBackEnd"/>
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		internal void OnBackEndPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// CurrentView changes start a refresh; any other back-end property is forwarded to the
			// UI thread under the same name.
			if (args.PropertyName == "CurrentView")
			{
				// Property changed is a view 
				RefreshView(_isViewUpdateImmediate);
			}
			else
				SendNotifyPropertyChanged(args.PropertyName);
		}
		/// <summary>
		/// True only during UpdateViewImmediate.
		/// </summary>
		bool _isViewUpdateImmediate;
		#endregion
		#region Notification

		Dispatcher _uiDispatcher;
		public Dispatcher UiDispatcher
		{
			// Most view syncs and forwarded notifications do nothing while this is null;
			// SaveOptions then saves synchronously instead of deferring.
			private get { return _uiDispatcher; }
			set { _uiDispatcher = value; }
		}

		public void NotifyPropertyChanged(string info)
		{
			OnPropertyChanged(info);
		}

		/// <summary>
		/// Always asynchronous at Normal priority, and dropped silently when no dispatcher is set.
		/// </summary>
		private void SendNotifyPropertyChanged(string propName)
		{
			if (_uiDispatcher!=null)
				_uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(NotifyPropertyChanged), propName);
		}
		#endregion

		private MediaBrowserBackEnd _backEnd;

		private bool _isActive;
		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (_isActive != value)
				{
					// On deactivation this model's hash code is recorded in a static field, which
					// HasActiveLibraryModelChanged compares against.
					_isActive = value;

					if (!value)
						_lastDeactivatedLibraryModelHashCode = GetHashCode();

					NotifyPropertyChanged("IsActive");
				}
			}
		}

		/// <summary>
		/// Clears the UI list synchronously in every case: off the UI thread it blocks on a
		/// Send-priority Invoke, so callers can rely on the list being empty afterwards.
		/// </summary>
		private void ResetView()
		{
			// If we are not on the UI thread use the dispatcher to dispatch the call. This makes it possible to 
			// dispatch sync refresh operations to a background thread or directly to the UI thread depending on
			// whether the caller wants to be synchronous or just invoke an async refresh
			if (_uiDispatcher != null && !(_uiDispatcher.CheckAccess()))
				_uiDispatcher.Invoke(DispatcherPriority.Send, (Action)(() => _uiViewDbRecordIds.Clear()));
			else
				_uiViewDbRecordIds.Clear();
		}

		System.Threading.Timer _refreshTimer;

		/// <summary>
		/// Immediate requests cancel any pending timer and sync on the UI thread now. Otherwise a
		/// one-shot 200 ms timer is started if none runs, so a burst of changes within that window
		/// results in a single sync.
		/// </summary>
		private void RefreshView(bool immediate)
		{
			if (!IsUpdateViewEnabled)
				return;

			if (immediate)
			{
				KillRefreshTimer();
				if (_uiDispatcher != null)
				{
					if (_uiDispatcher.CheckAccess())

						SyncListToDbViewLocked(immediate);
					else
						_uiDispatcher.Invoke(new Action<bool>(SyncListToDbViewLocked), immediate);
				}
				else
					SyncListToDbViewLocked(immediate);
				return;
			}

			if (_refreshTimer == null)
				_refreshTimer = new System.Threading.Timer(OnRefreshTimerElapsed, null, 200, System.Threading.Timeout.Infinite);
			else
				return;
		}

		/// <summary>
		/// Runs on a thread-pool thread: clears the timer so the next request can start a new one,
		/// then posts the sync to the dispatcher.
		/// </summary>
		void OnRefreshTimerElapsed(object state)
		{
			KillRefreshTimer();
			DispatchSync();
		}

		void KillRefreshTimer()
		{
			if (_refreshTimer != null)
			{
				_refreshTimer.Dispose();
				_refreshTimer = null;
			}
		}

		/// <summary>
		/// Posts at ApplicationIdle, so the sync waits until the UI has handled higher-priority
		/// work.
		/// </summary>
		void DispatchSync()
		{
			if (_uiDispatcher != null)
				_uiDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action<bool>(SyncListToDbViewLocked), false);
		}
				
		static int _lastDeactivatedLibraryModelHashCode = 0;

		/// <summary>
		/// True unless this model is the one most recently deactivated; e.g. after model A is
		/// deactivated, A reports false and any other model reports true.
		/// </summary>
		public bool HasActiveLibraryModelChanged
		{
			get
			{
				bool changed = !(_lastDeactivatedLibraryModelHashCode == GetHashCode());
				return changed;
			}
		}

		/// <summary>
		/// Clears the UI list and refills it in batches of 5000. The first batch is added
		/// synchronously and the rest at idle priority. E.g. 12000 ids give ranges 0–4999 (sync),
		/// 5000–9999 and 10000–11999. Without a dispatcher nothing happens.
		/// </summary>
		private void DispatchViewReset(List<uint> srcList, uint requestSequenceNum)
		{
			if (_uiDispatcher == null)
				return;

			ResetView();

			const int BatchSize = 5000;
			for (int gBatchStart = 0; gBatchStart < srcList.Count; gBatchStart += BatchSize)
			{
				int gBatchEnd = Math.Min(gBatchStart + BatchSize, srcList.Count) - 1;
				if (gBatchStart == 0)
				{
					_uiDispatcher.Invoke(DispatcherPriority.Send, new Action<uint, List<uint>, int, int>(ProcessViewUpdateBatch), requestSequenceNum, srcList, gBatchStart, gBatchEnd);
				}
				else
				{
					_uiDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action<uint, List<uint>, int, int>(ProcessViewUpdateBatch), requestSequenceNum, srcList, gBatchStart, gBatchEnd);
				}
			}
			// Queued after the batches at the same priority, so it runs once they are added: it
			// clears the reset request, applies any pending selection and notifies the UI.
			_uiDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
			{
				_backEnd.NeedViewReset = false;
				SetTriggeredSelection();
				SendNotifyPropertyChanged("AssetRecordView");
				HandleDirtyActiveItem();
			}));
		}

		/// <summary>
		/// Processes a view update batch.
		/// </summary>
		/// <param name="requestSequenceNum">The request sequence num.</param>
		/// <param name="addedItems">The added items.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		private void ProcessViewUpdateBatch(uint requestSequenceNum, List<uint> addedItems, int start, int end)
		{
			// A newer sync has started since this batch was queued, so adding it would mix two
			// view snapshots.
			if (_currentSyncSequenceNum > requestSequenceNum)
			{
				// This is an old process request ignore
				return;
			}
			using(new GBMess(6u, 31u, "_uiViewDbRecordIds.AddRange"))
				_uiViewDbRecordIds.AddRange(addedItems.GetRange(start, end - start + 1));
		}

		/// <summary>
		/// Dispatches the view updates.
		/// </summary>
		/// <param name="srcList">The CurrentView list at time of requesting the sync.</param>
		/// <param name="requestSequenceNum">The request sequence number.</param>
		private void DispatchViewUpdates(IList<uint> srcList, uint requestSequenceNum)
		{
			_uiDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action<uint, IList<uint>>(DifferentialViewUpdate), requestSequenceNum, srcList);
		}

		/// <summary>
		/// Does a differential update between the <see cref="_uiViewDbRecordIds"/> and the current view assuming that 
		/// <see cref="_uiViewDbRecordIds"/> is a proper subset.
		/// </summary>
		/// <param name="requestSequenceNum">The request sequence num.</param>
		/// <param name="srcList">A list which represents the <c>CurrentView</c> from the data model at request time</param>
		private void DifferentialViewUpdate(uint requestSequenceNum, IList<uint> srcList)
		{
			// A newer sync has started since this update was queued, so it is dropped.
			if (_currentSyncSequenceNum > requestSequenceNum)
			{
				// This is an old update request. Ignore it
				return;
			}

			// Sorted copies of the UI list and the snapshot are merge-walked to find whether they
			// share any id; with no id in common a diff is useless and the list is simply
			// replaced.
			var tt = new List<uint>(_uiViewDbRecordIds);
			var ss = new List<uint>(srcList);
			
			tt.Sort();
			ss.Sort();

			bool needViewUpdate = true;
			using (var enumTarget = ss.GetEnumerator())
			using (var enumSource = tt.GetEnumerator())
			{
				if (enumTarget.MoveNext() && enumSource.MoveNext())
				{
					bool more = true;
					while (more)
					{
						if (enumTarget.Current == enumSource.Current)
						{
							needViewUpdate = false;
							break;
						}
						if (enumTarget.Current < enumSource.Current)
							more = enumTarget.MoveNext();
						else
							more = enumSource.MoveNext();
					}
				}
			}

			if (needViewUpdate)
			{
				_uiViewDbRecordIds.Clear();
				_uiViewDbRecordIds.AddRange(srcList);
			}
			else
			{
				// Add the missing items. Try to find an optimal order by checking whether removed items 
				// are in lower in list than added (the most likely case)
				bool isRemoved = srcList.Count < _uiViewDbRecordIds.Count;
				bool isAdded = srcList.Count > _uiViewDbRecordIds.Count;
				// The source: Track through the list of items in the backend current view while doing the update
				int src = 0;
				// The target: The processed list which will be dispatched to UI. This list hold the state of the data
				// It should take into account that possibly the source could be added in between the processed items if
				// the UI is allowed to do animations during sycn.
				int tgt = 0;
				while (src < srcList.Count)
				{
					uint srcId = srcList[src];

					// Reached the end of the UI list with source items left, so the rest is
					// appended in one AddRange.
					if (tgt >= _uiViewDbRecordIds.Count)
					{
						// Batch add items since they are lowest in target
						var remainingItems = new List<uint>(srcList.Count - src+1);
						for (int i = src; i < srcList.Count; ++i)
							remainingItems.Add(srcList[i]);
						_uiViewDbRecordIds.AddRange(remainingItems);
						// Set processed list count to reflect new range
						tgt = _uiViewDbRecordIds.Count;
						break;
					}

					if (srcId == _uiViewDbRecordIds[tgt])
					{
						// Items are equal. No need to do anything
						src++;
						tgt++;

						continue;
					}

					if (isRemoved)
					{
						// This is the most common case that there are items removed from view. The items removed are most likely to exist at the lower part of the list. 
						// Hence we begin deleting items until item comparison function passes
						_uiViewDbRecordIds.RemoveAt(tgt);
						continue;
					}

					// E.g. UI [1,2] and source [1,5,2]: 5 is inserted before 2, then 2 matches.
					if (isAdded) 
					{
						// This is more or less the same as update but we also allow for purely adding items into the bottom of the
						// list (by eventually adding items at the end of the target list)
						_uiViewDbRecordIds.Insert(tgt, srcId);
						src++;
						tgt++;

						continue;
					}

					if (srcId != _uiViewDbRecordIds[tgt])
					{
						// There are just differences in the lower order media property columns. We essentially insert/update every item until they
						// are identical
						_uiViewDbRecordIds[tgt] = srcId;
						src++;
						tgt++;

						continue;
					}
				}

				// Strip away remaining items in processed list
				_uiViewDbRecordIds.RemoveRange(tgt, _uiViewDbRecordIds.Count-tgt);
			}

			// Reset needReset flag
			_backEnd.NeedViewReset = false;

			SetTriggeredSelection();
			SendNotifyPropertyChanged("AssetRecordView");
			HandleDirtyActiveItem();
		}

		/// <summary>
		/// Sends ActiveRecordDirty at most once per view sync after the active record changed, then
		/// clears the flag.
		/// </summary>
		private void HandleDirtyActiveItem()
		{
			if (!_activeRecordDirty)
				return;
			SendNotifyPropertyChanged("ActiveRecordDirty");
			_activeRecordDirty = false;
		}

		bool _activeRecordDirty;

		#region Events
		private void RaiseRecordChanged(AssetDbChangedEventArgs e)
		{
			if (RecordChanged != null)
				RecordChanged(this, e);
		}

		private void RaiseItemToolsChanged()
		{
			if (ItemToolsChanged != null)
				ItemToolsChanged(this, new EventArgs());
		}

		/// <summary>
		/// Runs on the back end's thread. A changed record that is the active item marks it dirty
		/// for the next sync; the event is forwarded to the UI thread, or dropped when no
		/// dispatcher is set.
		/// </summary>
		internal void OnRecordChanged(object sender, AssetDbChangedEventArgs e)
		{
			if (e.Action == AssetDbChangedAction.RecordChanged)
			{
				// Invalidate cache
				if (_selectionModel != null && e.RecordIds.Contains(_selectionModel.ActiveItem))
				{
					_activeRecordDirty = true;
				}
			}

			if (RecordChanged != null && _uiDispatcher != null)
				_uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<AssetDbChangedEventArgs>(RaiseRecordChanged), e);
		}
		#endregion


		/// <summary>
		/// Raised on the calling thread, not through the dispatcher.
		/// </summary>
		public void ExecuteChangeCaption(uint recordId)
		{
			var handler = ChangeCaption;
			if (handler != null)
				handler(this, new BrowserItemEventArgs(recordId));
		}

		/// <summary>
		/// An empty selection also clears the current item. The selection is saved into the current
		/// preset unless options are being read, so presets reopen with the same selection.
		/// </summary>
		private void OnSelectedItemsChanged(object sender, EventArgs e)
		{
			var dbObjects = SelectedDbObjects;
			if (dbObjects.Count == 0)
				_selectionModel.CurrentItem = DbRecord.InvalidId;

			_inspectorModel.Assets = dbObjects.ToList<object>();
			UpdateSceneStatus();

			if (UseStoredSettings && !_readingOptions)
			{
				_presets.SaveCurrentSelectionToPreset(CurrentViewFilterPreset.Name, this);			
				SaveOptions(LibraryOptionsBlock.CurrentPreset);
			}

			if (BrowserSelectionChanged != null)
				BrowserSelectionChanged(this, new BrowserSelectionChangedEventArgs(dbObjects));
		}

		private void OnSelectionChangeEnded(object sender, EventArgs e)
		{
			if (SelectionChangeEnded != null)
				SelectionChangeEnded(this, new BrowserSelectionChangedEventArgs(SelectedDbObjects));
		}

		/// <summary>
		/// Keeps the current preset's active item in step with the selection model so switching
		/// back restores it.
		/// </summary>
		private void OnSelectionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				case "ActiveItem":
					_presets.CurrentPreset.ActiveItem = _selectionModel.ActiveItem;
					break;
			}
		}

		#region Filtering and Sorting
		/// <summary>
		/// Every filter change updates scene status, schedules a view refresh and queues a preset
		/// save; a master record change also tells the UI that scenes view state may have changed.
		/// </summary>
		private void OnFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ScenesViewMasterRecordId")
			{
				SendNotifyPropertyChanged("IsScenesViewActive");
			}

			UpdateSceneStatus();
			UpdateView(false);
			SaveOptions(LibraryOptionsBlock.CurrentPreset);
		}
		#endregion

		#region View Filter Presets

		public IViewFilterPresetInfo CurrentViewFilterPreset
		{
			get { return _presets.CurrentPreset; }
			private set { _presets.CurrentPreset = value as ViewFilterPresetInfo; }
		}

		public string CurrentViewFilterPresetLabel
		{
			get { return CurrentViewFilterPreset.Label; }
		}

		/// <summary>
		/// Only labels are saved here, through the PresetLabels block.
		/// </summary>
		public void SetCurrentViewFilterPreset(string label, string categoryIcon)
		{
			_presets.CurrentPreset.Label = label;
			_presets.CurrentPreset.IconGeometryResourceKey = categoryIcon;
			SaveOptions(LibraryOptionsBlock.PresetLabels);
			NotifyPropertyChanged("CurrentViewFilterPresetLabel");
		}

		public void SetCurrentViewFilterPreset(string label, string categoryIcon, string category)
		{
			_presets.CurrentPreset.Category = category;
			SetCurrentViewFilterPreset(label, categoryIcon);
		}

		public ObservableCollection<ViewFilterPresetInfo> ViewFilterPresets { get { return _presets.SortedPresets; } }

		public void AddViewFilterPreset(string presetName)
		{
			_presets.AddPreset(presetName, this);
			SaveOptions(LibraryOptionsBlock.PresetLabels | LibraryOptionsBlock.AllPresets);
			NotifyPropertyChanged("ViewFilterPresets");
		}

		public string FindPresetByLabel(string presetLabel)
		{
			return _presets.FindPresetByLabel(presetLabel);
		}

		public bool PresetExists(string presetName)
		{
			return _presets.PresetExists(presetName);
		}

		/// <summary>
		/// View updates are paused while the preset is applied so intermediate states do not start
		/// syncs. Old display and sort values are captured so that notifications below fire only
		/// for values that changed. When the view settings changed, the list is cleared first and
		/// refilled with one immediate reset at the end.
		/// </summary>
		public void SwitchViewFilterPreset(string presetName)
		{
			using (GBMess mess = new GBMess(6u, 31u, "SwitchViewFilterPreset"))
			{
				// Disable view updates
				bool updateViewWasEnabled = IsUpdateViewEnabled;
				IsUpdateViewEnabled = false;

				double oldSize = ItemDisplaySize;
				double oldMin = ItemDisplayMinSize;
				double oldMax = ItemDisplayMaxSize;
				ItemDisplayStyle oldStyle = ItemDisplay;
				ItemDisplayOptions oldOptions = ItemDisplayOptions;
				BrowserSortKey oldSortKey = SortKey;
				ListSortDirection oldSortOrder = SortOrder;
				BrowserSortKey oldGroupKey = GroupKey;
				ListSortDirection oldGroupOrder = GroupOrder;

				bool newPresetSelected;
				bool viewSettingsChanged;

				// Reports whether a different preset is selected and whether its view settings
				// differ; the steps below depend on both.
				_presets.SwitchToPreset(presetName, this, out newPresetSelected, out viewSettingsChanged);

				if (viewSettingsChanged)
				{
					ResetView();
				}

				if (newPresetSelected)
				{
					MakePresetCurrent(presetName);
				}

				if (viewSettingsChanged)
				{
					// Notify changes
					if (ItemDisplay != oldStyle)
						OnPropertyChanged("ItemDisplay");

					if (!DoubleUtil.AreClose(ItemDisplayMinSize, oldMin))
						OnPropertyChanged("ItemDisplayMinSize");

					if (!DoubleUtil.AreClose(ItemDisplayMaxSize, oldMax))
						OnPropertyChanged("ItemDisplayMaxSize");

					if (!DoubleUtil.AreClose(ItemDisplaySize, oldSize))
						OnPropertyChanged("ItemDisplaySize");

					if (ItemDisplayOptions != oldOptions)
						NotifyPropertyChanged("ItemDisplayOptions");

					if (SortKey != oldSortKey)
						NotifyPropertyChanged("SortKey");

					if (SortOrder != oldSortOrder)
						NotifyPropertyChanged("SortOrder");

					if (GroupKey != oldGroupKey)
						NotifyPropertyChanged("GroupKey");

					if (GroupOrder != oldGroupOrder)
						NotifyPropertyChanged("GroupOrder");
				}

				if (newPresetSelected)
				{
					NotifyPropertyChanged("ViewFilterPresets");
				}

				// Resume view updates
				IsUpdateViewEnabled = updateViewWasEnabled;

				if (viewSettingsChanged)
				{
					UpdateViewImmediate(true);
				}
			}
		}

		/// <summary>
		/// Does nothing when the presets report no neighbour in the requested direction.
		/// </summary>
		public void SwitchViewFilterPreset(bool bForward)
		{
			string adjacentPreset = _presets.AdjacentPreset(bForward);
			if (string.IsNullOrEmpty(adjacentPreset))
				return;

			SwitchViewFilterPreset(adjacentPreset);
		}

		/// <summary>
		/// After a successful delete, switches to the preset the presets object chose in its place,
		/// if any, then saves labels and all presets.
		/// </summary>
		public void DeleteViewFilterPreset(string presetName)
		{
			string newPresetSelectedName;

			bool deleted = _presets.DeletePreset(presetName, out newPresetSelectedName);
			if (!deleted)
				return;

			if (!string.IsNullOrEmpty(newPresetSelectedName))
			{
				SwitchViewFilterPreset(newPresetSelectedName);
			}

			SaveOptions(LibraryOptionsBlock.PresetLabels | LibraryOptionsBlock.AllPresets);
		}

		/// <summary>
		/// Copies the preset's filter, view settings, active item and selection into the live
		/// model, then reconfigures the back end. An unknown name does nothing. The active preset
		/// name is written at once rather than through the deferred SaveOptions.
		/// </summary>
		private void MakePresetCurrent(string presetName)
		{
			var newPreset = _presets.PresetByName(presetName);

			if (newPreset != null)
			{
				CurrentViewFilterPreset = newPreset;
				CurrentViewFilter.CopyFrom(newPreset.Filter);
				_currentViewSettings.CopyFrom(newPreset.View);
				_selectionModel.SetCurrentItemActivate(newPreset.ActiveItem);
				_selectionModel.SetSelectedItems(newPreset.Selection);
				_selectionModel.TriggerSelectionChangeEnded();

				UpdateSceneStatus();

				ConfigBackEndFromCurrentViewFilter();

				// Since settings were changed, save them immediately.
				if (_useSettings && !_readingOptions)
				{
					_presets.SaveActiveFilterPresetToSettings(_settingsCategory);
				}

				NotifyPropertyChanged("CurrentViewFilterPreset");
			}
		}

		#endregion

		#region Scenes View
		bool _canShowScenes = false;
		public bool CanShowScenesFromSelection
		{
			get { return _canShowScenes; }
			set
			{
				if (_canShowScenes != value)
				{
					_canShowScenes = value;
					OnPropertyChanged("CanShowScenesFromSelection");
				}
			}
		}


		/// <summary>
		/// Scenes view is on exactly when the filter has a master record id; the setter works only
		/// by setting or clearing that id.
		/// </summary>
		public bool IsScenesViewActive
		{
			get
			{
				return CurrentViewFilter.ScenesViewMasterRecordId != DbRecord.InvalidId;
			}
			set
			{
				bool scenesActive = IsScenesViewActive;
				if (value)
				{
					if (!scenesActive)
					{
						// Entering into scenes view change the selection based on the selection when this mode was activated
						if (_triggerSelectItemPattern == null)
							SelectFirstItemOnNextViewChange();
						if (SelectedRecords.Count > 0)
							CurrentViewFilter.ScenesViewMasterRecordId = SelectedRecords[0];
						OnPropertyChanged("IsScenesViewActive");
						SaveOptions(LibraryOptionsBlock.AllPresets);
					}
				}
				else
				{
					if (scenesActive)
					{
						var masterRecordId = CurrentViewFilter.ScenesViewMasterRecordId;
						CurrentViewFilter.ScenesViewMasterRecordId = DbRecord.InvalidId;
						OnPropertyChanged("IsScenesViewActive");
						// On leaving, the master record is queued for selection after the next
						// view sync, so the user lands back on the video that was drilled into.
						_triggerSelectItem = masterRecordId;
						SaveOptions(LibraryOptionsBlock.AllPresets);
					}
				}
			}
		}

		DbSubClipKeyPattern _triggerSelectItemPattern = null;

		/// <summary>
		/// Applies at most one queued selection after a view sync, in this priority: a sub-clip
		/// pattern, then the first item, then a specific record. A pattern gets a single lookup and
		/// is discarded even when no record matches.
		/// </summary>
		void SetTriggeredSelection()
		{
			if (_triggerSelectItemPattern != null)
			{
				uint recordId;
				var query = PublicInterface.Get<IAssetDbQuery>();
				if (query.FindRecord(_triggerSelectItemPattern, out recordId))
				{
					_selectionModel.SetSelectedItem(recordId);
					_selectionModel.SetCurrentItemActivate(recordId);
					_selectionModel.TriggerSelectionChangeEnded();
					_triggerSelectItemPattern = null;
				}
				_triggerSelectItemPattern = null;

			}
			else if (_triggerSelectFirstItem)
			{
				_triggerSelectFirstItem = false;
				if (this.AssetRecordView.Count > 0)
				{
					_selectionModel.SetSelectedItem(this.AssetRecordView[0]);
					_selectionModel.SetCurrentItemActivate(this.AssetRecordView[0]);
					_selectionModel.TriggerSelectionChangeEnded();
				}
			}
			else if (_triggerSelectItem != DbRecord.InvalidId)
			{
				_selectionModel.SetSelectedItem(_triggerSelectItem);
				_selectionModel.SetCurrentItemActivate(_triggerSelectItem);
				_selectionModel.TriggerSelectionChangeEnded();
				_triggerSelectItem = DbRecord.InvalidId;
			}
		}

		/// <summary>
		/// Clears the other selection triggers so only the sub-clip pattern decides what gets
		/// selected after the scenes view sync.
		/// </summary>
		internal void ActivateScenesView(DbSubClipKeyPattern subClipPattern)
		{
			_triggerSelectItemPattern = subClipPattern;
			_triggerSelectItem = DbRecord.InvalidId;
			_triggerSelectFirstItem = false;
			IsScenesViewActive = true;
		}

		/// <summary>
		/// Sets or clears the scene flag on the master record, has the back end rebuild its
		/// sub-clips, and refreshes immediately while scenes view is showing.
		/// </summary>
		internal void UpdateSceneInformation(DbRecord masterRecord, bool hasScenes)
		{
			if (hasScenes)
				masterRecord.StatusFlags |= DbRecordStatusFlags.HasSceneInformation;
			else
				masterRecord.StatusFlags &= ~DbRecordStatusFlags.HasSceneInformation;

			// Always fire an update. This causes the view to refresh and change visuals
			_backEnd.CreateSubClips(masterRecord);
			UpdateSceneStatus();
			if (IsScenesViewActive)
				UpdateDbViewImmediate();
		}

		/// <summary>
		/// Marshals itself onto the UI thread when called from another thread. Scenes view can
		/// always be left. Entering needs exactly one selected, resolvable record that is not a
		/// sub-record and whose type is Video.
		/// </summary>
		public void UpdateSceneStatus()
		{
			if (this.UiDispatcher != null && !this.UiDispatcher.CheckAccess())
			{
				this.UiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateSceneStatus));
				return;
			}

			if (this.IsScenesViewActive)
			{
				// Always allow exiting scenes view
				CanShowScenesFromSelection = true;
			}
			else if (this.SelectedRecords.Count != 1 || this.SelectedDbObjects.Count != 1)
			{
				// No records or multiple records selected. Disallow for now.
				CanShowScenesFromSelection = false;
			}
			else
			{
				var selected = this.SelectedDbObjects;
				// We cannot drill into multiple videos and cannot possible drill into already drilled record
				CanShowScenesFromSelection = !(selected[0].Record is DbSubRecord) && selected[0].Record.AssetType == _videoAssetType;
			}
		}
		#endregion

		#region Features management

		IPixieHelper _isFeatureEnabled;
		/// <summary>
		/// Fetched from the public interface on first use and cached.
		/// </summary>
		public IPixieHelper IsFeatureEnabled
		{
			get { return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>()); }
		}
		#endregion

	}


}
