/*
 * Builds and drives the navigation side of a media browser: it keeps the main categories
 * (AllMedia, Projects, CreativeElements, Collections and an AllGroups slot), builds the group
 * trees of the first three from asset types and the library's custom filters, and turns the
 * selected category into one combined filter on the library model. The constructor wires the
 * library model and category table, CreateCategoryTrees must then run before trees exist, and
 * InitFromSettings restores expand states, selected category and group keys per view preset.
 * Selecting a category, changing a group key or expanding a category writes state back to
 * settings, except while settings are being read. Tree events and library property changes feed
 * back into selection and the current preset label.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser {
  /// <summary>
  /// Exposes per-category labels, group keys and expand flags as bindable properties whose change
  /// names are built from the GroupCategory names, so renaming an enum value or a property breaks
  /// notification.
  /// </summary>
  public class NavigationModel : INotifyPropertyChanged {
    public event EventHandler TreeModelsUpdated;
    public enum GroupCategory { None, AllMedia, Projects, CreativeElements, Collections, AllGroups };
    /// <summary>
    /// Flat list of every tree created by AddCategory across all categories; FindTree, event wiring
    /// and shutdown work on this list, not on the per-category lists.
    /// </summary>
    private List<GroupTreeModel> _treeModels = new List<GroupTreeModel>();
    private IMediaLibraryModel _libraryModel;
    private RichLibraryModel _richLibModel;
    /// <summary>
    /// Keyed lookup for every category except None; indexers on it throw KeyNotFoundException for
    /// None, so callers filter None out first.
    /// </summary>
    private Dictionary<GroupCategory, GroupCategoryInfo> _groupCategories;
    /// <summary>
    /// Only AllMedia, Projects and CreativeElements, in that order; SetGroupKey walks this list, so
    /// Collections and AllGroups never receive a group key.
    /// </summary>
    private List<GroupCategoryInfo> _groupCategoriesInfo;
    private GroupCategory _selectedMainCategory;
    private bool _createProjectEnabled = true;

    /// <summary>
    /// Per-category record: a display label, the name of the bindable group-key property to notify,
    /// the category name passed to the library preset, its trees and its expand state.
    /// </summary>
    private class GroupCategoryInfo {
      public string CategoryLabel;
      public string GroupKeyPropName;
      public string Category;
      public List<GroupTreeModel> GroupTreeModels;
      public bool IsExpanded;
      public GroupCategoryInfo(string label, string propName, string category) {
        CategoryLabel = label;
        GroupKeyPropName = propName;
        Category = category;
        GroupTreeModels = new List<GroupTreeModel>();
      }
    }

    /// <summary>
    /// Backed by a static field, so every NavigationModel instance reads and replaces the same
    /// last-added record.
    /// </summary>
    public LastAddedRecordInfo LastAddedRecordInfo {
      get { return _lastAddedRecordInfo; }
      set {
        if (_lastAddedRecordInfo != value) {
          _lastAddedRecordInfo = value;
          NotifyPropertyChanged("LastAddedRecordInfo");
        }
      }
    }
    /// <summary>
    /// Setting the rich model also assigns LibraryModel, which hooks the library events; a null
    /// value throws here when reading LibraryModel.
    /// </summary>
    public RichLibraryModel RichLibraryModel {
      set {
        _richLibModel = value;
        LibraryModel = _richLibModel.LibraryModel;
      }
    }
    /// <summary>
    /// Installs handlers on the new model; there is no getter, so the model is only reachable
    /// through _libraryModel.
    /// </summary>
    public IMediaLibraryModel LibraryModel {
      set {
        _libraryModel = value;
        InstallHandlers();
      }
    }

    public bool CreateProjectEnabled {
      get {
        return _createProjectEnabled;
      }
      set {
        if (_createProjectEnabled != value) {
          _createProjectEnabled = value;
          NotifyPropertyChanged("CreateProjectEnabled");
        }
      }
    }

    /// <summary>
    /// Installs event handlers needed by NavigationModel
    /// </summary>
    public void InstallHandlers() {
      // Unsubscribing first from the same model means a repeated install leaves exactly one
      // subscription per event instead of two.
      ReleaseHandlers();
      _libraryModel.CurrentViewFilter.PropertyChanged += OnLibraryFilterPropertyChanged;
      _libraryModel.PropertyChanged += OnLibraryPropertyChanged;
    }

    /// <summary>
    /// Releases event handlers installed by NavigationModel
    /// </summary>
    public void ReleaseHandlers() {
      // Removes handlers from the current _libraryModel only; removing a handler that was never
      // added is a no-op for .NET events.
      _libraryModel.CurrentViewFilter.PropertyChanged -= OnLibraryFilterPropertyChanged;
      _libraryModel.PropertyChanged -= OnLibraryPropertyChanged;
    }

    public string AllMediaLabel {
      get {
        return GetCategoryLabel(GroupCategory.AllMedia);
      }
    }
    public string ProjectsLabel {
      get {
        return GetCategoryLabel(GroupCategory.Projects);
      }
    }
    public string CollectionsLabel {
      get {
        return GetCategoryLabel(GroupCategory.Collections);
      }
    }
    public string CreativeElementsLabel {
      get {
        return GetCategoryLabel(GroupCategory.CreativeElements);
      }
    }

    /// <summary>
    /// None is refused here, so ClearMainCategory is the only way back to no selection; a real
    /// change writes settings and rebuilds the library filter before notifying.
    /// </summary>
    public GroupCategory SelectedMainCategory {
      get {
        return _selectedMainCategory;
      }
      set {
        if (_selectedMainCategory != value && value != GroupCategory.None) {
          _selectedMainCategory = value;
          SwitchCategory(_selectedMainCategory);
          NotifyPropertyChanged("SelectedMainCategory");
        }
      }
    }

    /// <summary>
    /// AllGroups has no trees, so this getter always falls back to FileName, while the setter still
    /// applies the key to all three tree-based categories.
    /// </summary>
    public BrowserSortKey AllCategoriesGroupKey {
      get {
        return GetGroupKey(GroupCategory.AllGroups);
      }
      set {
        SetGroupKey(GroupCategory.AllGroups, value);
      }
    }

    public BrowserSortKey AllMediaGroupKey {
      get {
        return GetGroupKey(GroupCategory.AllMedia);
      }
      set {
        SetGroupKey(GroupCategory.AllMedia, value);
      }
    }

    public BrowserSortKey ProjectsGroupKey {
      get {
        return GetGroupKey(GroupCategory.Projects);
      }
      set {
        SetGroupKey(GroupCategory.Projects, value);
      }
    }

    public BrowserSortKey CreativeElementsGroupKey {
      get {
        return GetGroupKey(GroupCategory.CreativeElements);
      }
      set {
        SetGroupKey(GroupCategory.CreativeElements, value);
      }
    }

    public bool IsAllMediaExpanded {
      get {
        return GetIsExpanded(GroupCategory.AllMedia);
      }
      set {
        SetIsExpanded(GroupCategory.AllMedia, value);
      }
    }

    public bool IsProjectsExpanded {
      get {
        return GetIsExpanded(GroupCategory.Projects);
      }
      set {
        SetIsExpanded(GroupCategory.Projects, value);
      }
    }

    public bool IsCollectionsExpanded {
      get {
        return GetIsExpanded(GroupCategory.Collections);
      }
      set {
        SetIsExpanded(GroupCategory.Collections, value);
      }
    }

    public bool IsCreativeElementsExpanded {
      get {
        return GetIsExpanded(GroupCategory.CreativeElements);
      }
      set {
        SetIsExpanded(GroupCategory.CreativeElements, value);
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Change names that are null or empty are dropped, which is what happens for the Collections
    /// and AllGroups entries whose GroupKeyPropName is empty.
    /// </summary>
    private void NotifyPropertyChanged(string propName) {
      if (PropertyChanged != null && !String.IsNullOrEmpty(propName))
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

    /// <summary>
    /// True for the duration of InitFromSettings; WriteToSettings checks it so restoring state does
    /// not write the same state back.
    /// </summary>
    private bool _isReadingSettings;

    /// <summary>
    /// Trees are not built here; callers run CreateCategoryTrees afterwards, and until then every
    /// category reports FileName as its group key.
    /// </summary>
    public NavigationModel(RichLibraryModel richLibModel) {
      RichLibraryModel = richLibModel;
      CreateMainCategories();
    }

    /// <summary>
    /// Rebuilds the category table with translated labels; each label notification goes out as e.g.
    /// "AllMediaLabel", matching the label properties above.
    /// </summary>
    public void CreateMainCategories() {
      _groupCategories = new Dictionary<GroupCategory, GroupCategoryInfo>();

      // Initializing main categories Label, Key and Category 
      var allMediaCategory = new GroupCategoryInfo(StringTranslator.GetString("NavigationPanel.allMediaCategoryString"), "AllMediaGroupKey", "AllMedia");
      _groupCategories.Add(GroupCategory.AllMedia, allMediaCategory);
      NotifyCategoryLabelChanged(GroupCategory.AllMedia);
      var projectsCategory = new GroupCategoryInfo(StringTranslator.GetString("NavigationPanel.projectsCategoryString"), "ProjectsGroupKey", "Projects");
      _groupCategories.Add(GroupCategory.Projects, projectsCategory);
      NotifyCategoryLabelChanged(GroupCategory.Projects);
      var creativeElementsCategory = new GroupCategoryInfo(StringTranslator.GetString("NavigationPanel.creativeElementsCategoryString"), "CreativeElementsGroupKey", "CreativeElements");
      _groupCategories.Add(GroupCategory.CreativeElements, creativeElementsCategory);
      NotifyCategoryLabelChanged(GroupCategory.CreativeElements);
      var collectionsCategory = new GroupCategoryInfo(StringTranslator.GetString("NavigationPanel.collectionsCategoryString"), "", "Collections");
      _groupCategories.Add(GroupCategory.Collections, collectionsCategory);
      NotifyCategoryLabelChanged(GroupCategory.Collections);
      // Placeholder with no label, property or category name; it exists so AllGroups lookups and
      // the expand-state loops over the enum find an entry.
      var allGroupsCategory = new GroupCategoryInfo("", "", "");
      _groupCategories.Add(GroupCategory.AllGroups, allGroupsCategory);
      NotifyCategoryLabelChanged(GroupCategory.AllGroups);

      _groupCategoriesInfo = new List<GroupCategoryInfo>();
      _groupCategoriesInfo.Add(allMediaCategory);
      _groupCategoriesInfo.Add(projectsCategory);
      _groupCategoriesInfo.Add(creativeElementsCategory);
    }

    #region category group tree model creation

    /// <summary>
    /// Shuts down and forgets all existing trees before rebuilding, so handlers from the previous
    /// set do not fire on this model again.
    /// </summary>
    public void CreateCategoryTrees() {
      ShutdownGroupTrees();
      _treeModels = new List<GroupTreeModel>();

      // Initializing GroupModels for each main category
      // AllMedia category is composed of 4 group trees, one for each media: Picture, Video, Audio, MissingMedia
      List<GroupTreeModel> allMediaTrees = GetGroupTreeModels(GroupCategory.AllMedia);
      // Clearing the category's list in place keeps the same list instance referenced by the
      // category info.
      allMediaTrees.Clear();
      allMediaTrees.Add(AddCategory("Picture", "Picture", true));
      allMediaTrees.Add(AddCategory("Video", "Video", true));
      // Audio is built by hand so that records carrying the Offline flag are excluded from it.
      var audioFilter = new CustomFilterDescription(new AssetTypeSet("Audio", _assetTypeRegistry.GetTypeIdByName("Audio")), null);
      audioFilter.ExcludedRecordFlags = DbRecordStatusFlags.Offline;
      allMediaTrees.Add(AddCategory(audioFilter, "Audio", true));
      // Matches all file asset types that carry the Offline flag; HideIfEmpty keeps this tree out
      // of view while nothing is offline.
      var missingMediaGroup = AddCategory(new CustomFilterDescription(_libraryModel.FileAssetTypes, DbRecordStatusFlags.Offline, null), "MissingMedia", true);
      missingMediaGroup.HideIfEmpty = true;
      allMediaTrees.Add(missingMediaGroup);

      // "Projects" category is composed of one group tree for each asset type
      List<GroupTreeModel> projectsTrees = GetGroupTreeModels(GroupCategory.Projects);
      projectsTrees.Clear();

      // Each custom filter whose hints name Projects as parent becomes one tree, named after its
      // first asset type; copying the filter keeps the library's own instance out of the tree.
      foreach (CustomFilterDescription customFilter in _libraryModel.CustomFilters) {
        // Filter only the asset types belonging to "Projects" custom filters
        if (customFilter.UiHints != null && customFilter.UiHints.ParentGroup == CustomFilterUiHints.MainGroup.Projects) {
          var newCustomFilter = new CustomFilterDescription(customFilter.AssetTypes, customFilter.RecordFlags, customFilter.UiHints);
          var groupName = _assetTypeRegistry.GetTypeNameById(customFilter.AssetTypes.First());
          GroupTreeModel group = AddCategory(newCustomFilter, groupName, _assetTypeRegistry.IsFileAsset(customFilter.AssetTypes.First()));
          projectsTrees.Add(group);
        }
      }

      // "CreatviElements" category is composed of one group tree for each asset type combination
      List<GroupTreeModel> creativeElementsTrees = GetGroupTreeModels(GroupCategory.CreativeElements);
      creativeElementsTrees.Clear();
      foreach (CustomFilterDescription customFilter in _libraryModel.CustomFilters) {
        // Filter only the asset types belonging to "CreativeElements" custom filters
        if (customFilter.UiHints != null && customFilter.UiHints.ParentGroup == CustomFilterUiHints.MainGroup.CreativeElements) {
          // The tree name is all type names joined without separators, prefixed "CE"; for types
          // named "Title" and "Effect" it becomes "CETitleEffect".
          var groupName = String.Join("", customFilter.AssetTypes.Select(assetId => _assetTypeRegistry.GetTypeNameById(assetId)).ToArray());
          var newCustomFilter = new CustomFilterDescription(customFilter.AssetTypes, customFilter.RecordFlags, customFilter.UiHints);
          GroupTreeModel categoryTree = AddCategory(newCustomFilter, "CE" + groupName, _assetTypeRegistry.IsFileAsset(customFilter.AssetTypes.First()));
          creativeElementsTrees.Add(categoryTree);
        }
      }

      // Listeners are told once, after all three categories are rebuilt, not per tree.
      if (TreeModelsUpdated != null) {
        TreeModelsUpdated(this, new EventArgs());
      }
      
    }

    /// <summary>
    /// Resolves the type name to an id, builds a single-type filter and ends in the filter overload
    /// below.
    /// </summary>
    private GroupTreeModel AddCategory(string assetType, string name, bool isFileBased) {
      return AddCategory(_assetTypeRegistry.GetTypeIdByName(assetType), name, isFileBased);
    }

    private GroupTreeModel AddCategory(uint assetTypeId, string name, bool isFileBased) {
      var categoryFilter = new CustomFilterDescription(new AssetTypeSet(name, assetTypeId), null);
      return AddCategory(categoryFilter, name, isFileBased);
    }

    /// <summary>
    /// Every tree is trimmed, initialised, and registered through AddGroupTreeModel so its events
    /// reach this model.
    /// </summary>
    private GroupTreeModel AddCategory(CustomFilterDescription filter, string name, bool isFileBased) {
      var treeModel = new GroupTreeModel(_libraryModel, name);
      treeModel.IsTreeTrimmed = true;
      treeModel.Filter = filter;
      treeModel.IsFileBased = isFileBased;
      // Asset DB changes raised on other threads (a watch folder scan) are queued to this, the UI, thread.
      treeModel.UiDispatcher = Dispatcher.CurrentDispatcher;
      treeModel.Initialize(new MVCInfo());
      AddGroupTreeModel(treeModel);
      return treeModel;
    }

    #endregion
    #region Accessors

    /// <summary>
    /// Sets the field directly because the SelectedMainCategory setter refuses None; SwitchCategory
    /// then records "none" in settings and leaves the library filter as it is.
    /// </summary>
    public void ClearMainCategory() {
      _selectedMainCategory = GroupCategory.None;
      NotifyPropertyChanged("SelectedMainCategory");
      SwitchCategory(GroupCategory.None);
    }

    #region GroupKey

    /// <summary>
    /// Returns the live list, not a copy, so callers that clear or add to it change the category's
    /// trees; None yields null.
    /// </summary>
    public List<GroupTreeModel> GetGroupTreeModels(GroupCategory category) {
      GroupCategoryInfo categoryInfo;
      if (_groupCategories.TryGetValue(category, out categoryInfo)) {
        return categoryInfo.GroupTreeModels;
      }
      return null;
    }

    /// <summary>
    /// Matches on the filter's UiHints label, so trees built from single-type filters without hints
    /// are never found here.
    /// </summary>
    private GroupTreeModel GetGroupTreeModel(GroupCategory category, string label) {
      var treeModelList = GetGroupTreeModels(category);
      if (treeModelList != null && treeModelList.Count > 0) {
        foreach (var treeModel in treeModelList) {
          if (treeModel.Filter != null && treeModel.Filter.UiHints != null && treeModel.Filter.UiHints.Label == label) {
            return treeModel;
          }
        }
      }
      return null;
    }

    public BrowserSortKey GetGroupKey(GroupCategory category) {
      List<GroupTreeModel> groupTreeModelList = _groupCategories[category].GroupTreeModels;
      // A category with no trees, such as Collections, AllGroups or any category before
      // CreateCategoryTrees, reports FileName.
      if (groupTreeModelList.Count > 0) {
        // Reading the key from the first tree alone is enough because SetGroupKey keeps all trees
        // on the same key. A category with no trees reports FileName.
        return groupTreeModelList[0].GroupKey;
      }
      return BrowserSortKey.FileName;
    }

    /// <summary>
    /// None is ignored; any other key is applied to every tree of AllMedia, Projects and
    /// CreativeElements whatever category is passed, and both the key property and the category
    /// name are notified for each.
    /// </summary>
    public void SetGroupKey(GroupCategory category, BrowserSortKey newGroupKey) {
      if (newGroupKey != BrowserSortKey.None) {
        foreach (var categoryInfo in _groupCategoriesInfo) {
          foreach (var groupTreeModel in categoryInfo.GroupTreeModels) {          
            if (groupTreeModel.GroupKey != newGroupKey) {
              groupTreeModel.GroupKey = newGroupKey;
            }
          }

          NotifyPropertyChanged(categoryInfo.GroupKeyPropName);
          NotifyPropertyChanged(categoryInfo.Category);
        }
        // since the group tree model are recreated on each category switch, when the same category is selected, the filter needs to be initialized manually if the group key is changed
        if (SelectedMainCategory != GroupCategory.None) {
          // Reapplying the filter for the selected category pushes the new key to the library
          // model, since the setter path of SelectedMainCategory does nothing when the category is
          // unchanged.
          InitFilterFromCategory(SelectedMainCategory);
        }
      }
    }

    #endregion

    #region IsExpanded

    public bool GetIsExpanded(GroupCategory category) {
      return _groupCategories[category].IsExpanded;
    }

    /// <summary>
    /// Only a real change writes settings and notifies, so repeated sets with the same value cost
    /// nothing.
    /// </summary>
    public void SetIsExpanded(GroupCategory category, bool newValue) {
      if (GetIsExpanded(category) != newValue) {
        _groupCategories[category].IsExpanded = newValue;
        WriteToSettings();
        NotifyIsExpandedChanged(category);
      }
    }

    #endregion

    #region Category Label

    // Methods to get and set the label of a main category
    private string GetCategoryLabel(GroupCategory category) {
      return _groupCategories[category].CategoryLabel;
    }

    /// <summary>
    /// Re-raises the derived label property name after changing it.
    /// </summary>
    private void SetCategoryLabel(GroupCategory category, string label) {
      _groupCategories[category].CategoryLabel = label;

      // Notify SettingChange of the label
      NotifyCategoryLabelChanged(category);
    }

    #endregion

    private void NotifyCategoryLabelChanged(GroupCategory category) {
      // Builds names like "ProjectsLabel"; for AllGroups the name "AllGroupsLabel" has no matching
      // property, so binders simply ignore it.
      NotifyPropertyChanged(Enum.GetName(typeof(GroupCategory), category) + "Label");
    }

    private void NotifyIsExpandedChanged(GroupCategory category) {
      // Produces names like "IsCollectionsExpanded", which must match the expand properties above.
      NotifyPropertyChanged("Is" + Enum.GetName(typeof(GroupCategory), category) + "Expanded");
    }
    #endregion
    #region Top level access

    /// <summary>
    /// Adds to the flat list and hooks item-added, group-deleted and property-changed events;
    /// ShutdownGroupTrees is the matching unhook.
    /// </summary>
    public void AddGroupTreeModel(GroupTreeModel treeModel) {
      _treeModels.Add(treeModel);
      treeModel.ItemAdded += OnGroupTreeItemAdded;
      treeModel.GroupDeleted += OnGroupTreeGroupDeleted;
      treeModel.PropertyChanged += OnGroupTreePropertyChanged;
    }

    /// <summary>
    /// Returns the first tree with that name, or null; names are not forced to be unique.
    /// </summary>
    public GroupTreeModel FindTree(string treeName) {
      return _treeModels.Find(tree => tree.Name == treeName);
    }

    #endregion Top level access

    #region Settings

    /// <summary>
    /// Static fields are shared by all instances; the settings and asset type registry services are
    /// looked up once when the type is first used.
    /// </summary>
    private static LastAddedRecordInfo _lastAddedRecordInfo;
    private static Braveren.AppFramework.ISettings _settings = PublicInterface.Get<Braveren.AppFramework.ISettings>();
    private static IAssetTypeRegistry _assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
    /// <summary>
    /// Stored as the expand list when no category is expanded, so it can be told apart from a
    /// missing setting, which reads back as "&lt;default&gt;".
    /// </summary>
    private const string SETTINGS_EMPTYNODELIST = "<empty>";
    private const string SETTINGS_EMPTYCATEGORYLIST = "none";

    /// <summary>
    /// Does nothing without a library model or for None. Collections selects all collections; every
    /// other category merges its trees' filters into one filter on the library.
    /// </summary>
    public void InitFilterFromCategory(GroupCategory category) {
      if (_libraryModel == null || category == GroupCategory.None) {
        return;
      }

      if (category == GroupCategory.Collections) {
        _richLibModel.SelectAllCollections();
        UpdateCurrentCollectionName(StringTranslator.GetString("groupNameCollectionsString"), StringTranslator.GetString("navHeaderCategoryAllString"), _groupCategories[category].Category);
      }
      else {
        // group together all GroupTrees and merge the custom filters of the selected groups in Tree in a new CategoryFilter
        bool updateView = _libraryModel.IsUpdateViewEnabled;
        // View updates are held off while filter and group key change, then one immediate update
        // runs only if updates were enabled on entry.
        _libraryModel.IsUpdateViewEnabled = false;
        var allTypes = new AssetTypeSet();
        // These two stay zero, so the combined filter's own flags add nothing; per-type flags
        // travel in the two dictionaries instead.
        DbRecordStatusFlags requiredStates = 0, excludedStates = 0;
        var assetTypeRequiredStatusFlags = new Dictionary<uint, DbRecordStatusFlags>();
        var assetTypeExcludedStatusFlags = new Dictionary<uint, DbRecordStatusFlags>();
        foreach (GroupTreeModel treeModel in _groupCategories[category].GroupTreeModels) {
          // MissingMedia is left out of the merge, so its Offline requirement does not enter the
          // category's combined filter.
          if (treeModel.Name == "MissingMedia") {
            continue;
          }
          // Clearing each tree's selection means the whole category, not a previously chosen
          // group, drives the view.
          treeModel.ClearSelection();

          allTypes.UnionWith(treeModel.Filter.AssetTypes);
          // Flags are OR-ed per asset type: if tree A requires R1 on type 1 and tree B requires R2
          // on types 1 and 2, type 1 gets R1|R2 and type 2 gets R2; excluded flags merge the same
          // way.
          foreach (var assetType in treeModel.Filter.AssetTypes) {
            if (assetTypeRequiredStatusFlags.ContainsKey(assetType)) {
              assetTypeRequiredStatusFlags[assetType] |= treeModel.Filter.RecordFlags;
            }
            else {
              assetTypeRequiredStatusFlags.Add(assetType, treeModel.Filter.RecordFlags);
            }
            if (assetTypeExcludedStatusFlags.ContainsKey(assetType)) {
              assetTypeExcludedStatusFlags[assetType] |= treeModel.Filter.ExcludedRecordFlags;
            }
            else {
              assetTypeExcludedStatusFlags.Add(assetType, treeModel.Filter.ExcludedRecordFlags);
            }
          }
        }
        var combinedFilter = new CustomFilterDescription(allTypes, requiredStates, null);
        combinedFilter.ExcludedRecordFlags = excludedStates;
        combinedFilter.AssetTypeExcludedStatusFlags = assetTypeExcludedStatusFlags;
        combinedFilter.AssetTypeRequiredStatusFlags = assetTypeRequiredStatusFlags;

        GroupDbHelper.InitFilterFromDescription(_libraryModel, combinedFilter);
        // The category's group key is read from its first tree, so an empty category groups by
        // FileName.
        _libraryModel.GroupKey = GetGroupKey(category);
        if (updateView) {
          _libraryModel.IsUpdateViewEnabled = true;
          _libraryModel.UpdateDbViewImmediate();
        }

        // The preset label is just the category label because no group name is passed.
        UpdateCurrentSelectionLabel(_groupCategories[category].CategoryLabel, null, null, _groupCategories[category].Category);
      }
    }

    /// <summary>
    /// Restores per-preset state in three steps: each tree reads its own settings, then expand
    /// states, then the selected category; write-back is suppressed throughout.
    /// </summary>
    public void InitFromSettings(string presetName) {
      using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, "NavigationModel.InitFromSettings()")) {
        _isReadingSettings = true;

        // read init settings from GroupTrees
        foreach (var treeModel in _treeModels) {
          // Trees read under the library's current preset name, not the presetName argument, so
          // the two can differ.
          treeModel.InitFromLibrarySettings(_libraryModel.CurrentViewFilterPreset.Name);
        }

        using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, "init expand states")) {
          // read expand settings of main categories
          string expandedMainCategories = _settings.ReadSettingString(_libraryModel.SettingsCategory, 
            presetName + "_ExpandedMainCategories", "<default>");
          // A missing setting expands every category; the "<default>" marker is the fallback
          // passed to the read.
          if (expandedMainCategories == "<default>") {
            SetAllCategoryExpandStates(true);
          } else if (expandedMainCategories == SETTINGS_EMPTYNODELIST) {
            SetAllCategoryExpandStates(false);
          }
          else {
            // A stored value such as "AllMedia;Projects" expands exactly those two and collapses
            // the rest, AllGroups included.
            string[] expandedMainCategoryArray = expandedMainCategories.Split(';');
            foreach (GroupCategory category in Enum.GetValues(typeof(GroupCategory))) {
              if (category != GroupCategory.None) {
                _groupCategories[category].IsExpanded = expandedMainCategoryArray.Contains(Enum.GetName(typeof(GroupCategory), category));
                NotifyIsExpandedChanged(category);
              }
            }
          }
        }

        using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, "init selection")) {
          // read selected main category and group by settings
          string selectedMainCategoryName = _settings.ReadSettingString(_libraryModel.SettingsCategory,
            presetName + "_SelectedMainCategory", Enum.GetName(typeof(GroupCategory), GroupCategory.AllMedia));
          // "none" restores the no-selection state; any other value must parse as a GroupCategory
          // name or Enum.Parse throws.
          if (selectedMainCategoryName == SETTINGS_EMPTYCATEGORYLIST) {
            ClearMainCategory();
          }
          else {
            GroupCategory selectedMainCategory = (GroupCategory)Enum.Parse(typeof(GroupCategory), selectedMainCategoryName);
            // When the stored category is already selected the setter would do nothing, so the
            // filter is reapplied directly.
            if (SelectedMainCategory == selectedMainCategory) {
              InitFilterFromCategory(SelectedMainCategory);
            }
            else {
              SelectedMainCategory = selectedMainCategory;
            }
          }

          // If the library filter names a collection, the preset label is switched to it after the
          // category is applied.
          SelectCurrentCollectionName();
        }

        // Cleared before the notifications below so any handler reacting to them can write
        // settings again.
        _isReadingSettings = false;

        using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, "notify group by settings")) {
          // notify group by settings changed
          foreach (var categoryInfo in _groupCategories.Values) {
            // Raises each group-key property name so bound controls reread keys that restored
            // trees may have changed; empty names are dropped.
            NotifyPropertyChanged(categoryInfo.GroupKeyPropName);
          }
        }
      }
    }
    /// <summary>
    /// Detaches and shuts down the trees, then drops the library handlers.
    /// </summary>
    public void Shutdown() {
      ShutdownGroupTrees();
      ReleaseHandlers();
    }

    private void ShutdownGroupTrees() {
      foreach (var treeModel in _treeModels) {
        treeModel.ItemAdded -= OnGroupTreeItemAdded;
        treeModel.GroupDeleted -= OnGroupTreeGroupDeleted;
        treeModel.PropertyChanged -= OnGroupTreePropertyChanged;
        treeModel.Shutdown();
      }
    }

    /// <summary>
    /// Goes through SetIsExpanded, so each change notifies and, outside settings reading, writes
    /// settings once per changed category.
    /// </summary>
    private void SetAllCategoryExpandStates(bool state) {
      foreach (GroupCategory category in Enum.GetValues(typeof(GroupCategory))) {
        if (category != GroupCategory.None) {
          SetIsExpanded(category, state);
        }
      }
    }

    #region event handlers
    /// <summary>
    /// Records the new record's id, name, group path, tree name and the local time; the
    /// LastAddedRecordInfo setter notifies when the instance differs.
    /// </summary>
    private void OnGroupTreeItemAdded(object sender, GroupTreeItemAddedEventArgs e) {
      var lastAddedRecordInfo = new LastAddedRecordInfo() {
        RecordId = e.Record.Id, 
        Name = e.Record.DisplayName,
        GroupPath = e.GroupPath,
        DateAdded = DateTime.Now,
        TreeModelName = e.TreeModel.Name
      };
      LastAddedRecordInfo = lastAddedRecordInfo;
    }

    /// <summary>
    /// If the removed group was the selected one, the view falls back to AllMedia; when AllMedia is
    /// already selected the setter leaves everything as is.
    /// </summary>
    private void OnGroupTreeGroupDeleted(object sender, GroupTreeGroupDeletedEventArgs e) {
      if (e.IsGroupSelected) {
        SelectedMainCategory = GroupCategory.AllMedia;
      }
    }

    private void OnGroupTreePropertyChanged(object sender, PropertyChangedEventArgs e) {
      var treeModel = sender as GroupTreeModel;
      // A tree that becomes hidden while its root node is selected moves the selection to
      // AllMedia; a sender that is not a GroupTreeModel throws here.
      if (e.PropertyName == "IsHidden" && treeModel.IsHidden && treeModel.RootNode.IsSelected) {
        SelectedMainCategory = GroupCategory.AllMedia;
      }
    }
    #endregion

    /// Write the current state to the settings file
    public void WriteToSettings() {
      // Skipped during InitFromSettings so restoring state does not overwrite it mid-read.
      if (_isReadingSettings) {
        return;
      }

      // create a list of the state to write to settings
      List<string> expandedStateList = new List<string>();
      foreach (GroupCategory category in Enum.GetValues(typeof(GroupCategory))) {
        if (category != GroupCategory.None && GetIsExpanded(category)) {
          expandedStateList.Add(Enum.GetName(typeof(GroupCategory), category));
        }
      }

      // if the list is empty, write an empty node instead
      string settingsString = expandedStateList.Count > 0 ? String.Join(";", expandedStateList.ToArray()) : SETTINGS_EMPTYNODELIST;
      _settings.WriteSettingString(_libraryModel.SettingsCategory, _libraryModel.CurrentViewFilterPreset.Name + "_ExpandedMainCategories", settingsString, false);

      // write settings of the selected category
      var selectedCategory = SelectedMainCategory;
      // Keys are prefixed with the current preset name, so each view preset keeps its own
      // navigation state.
      _settings.WriteSettingString(_libraryModel.SettingsCategory, _libraryModel.CurrentViewFilterPreset.Name + "_SelectedMainCategory", selectedCategory != GroupCategory.None ? Enum.GetName(typeof(GroupCategory), selectedCategory) : SETTINGS_EMPTYCATEGORYLIST);
      
      // Notify that settings changed
      _settings.WriteSettingBool(_libraryModel.SettingsCategory, _libraryModel.CurrentViewFilterPreset.Name + "_NavSettings", true);
    }

    #endregion

    /// <summary>
    /// Takes the text between the first pair of double quotes in the first collections pattern that
    /// has one: collections:"Holiday" splits into "collections:", "Holiday" and "", giving
    /// "Holiday"; null when no pattern has a quote.
    /// </summary>
    public string GetCurrentCollectionName() {
      foreach (string pattern in _libraryModel.CurrentViewFilter.GetNamedPatterns("collections:")) {
        string[] parts = pattern.Split('"');
        if (parts.Length > 1) {
          return parts[1];
        }
      }

      return null;
    }

    /// <summary>
    /// Leaves the preset label unchanged when no collection name is found.
    /// </summary>
    public void SelectCurrentCollectionName() {
      string collectionName = GetCurrentCollectionName();
      if (!String.IsNullOrEmpty(collectionName)) {
        UpdateCurrentCollectionName(StringTranslator.GetString("groupNameCollectionsString"), collectionName, "Collections");
      }
    }

    public string FindPresetByCategory(GroupCategory category) {
      // Looks the preset up by the bare category label, the same label InitFilterFromCategory
      // gives it.
      return _libraryModel.FindPresetByLabel(CreatePresetLabel(_groupCategories[category].CategoryLabel, null));
    }


    public void UpdateCurrentCollectionName(string categoryName, string groupName, string category) {
      UpdateCurrentSelectionLabel(categoryName, groupName, "Skin02_CollectionsMultiple_Geometry", category);
    }

    /// <summary>
    /// All selection labels funnel through here into the library's current view preset.
    /// </summary>
    public void UpdateCurrentSelectionLabel(string categoryName, string groupName, string categoryIcon = null, string category = "None") {
      _libraryModel.SetCurrentViewFilterPreset(CreatePresetLabel(categoryName, groupName), categoryIcon, category);
    }

    /// <summary>
    /// "Projects" with "Video" gives "Projects: Video"; a null or empty group name gives just
    /// "Projects".
    /// </summary>
    public string CreatePresetLabel(string categoryName, string groupName) {
      string presetLabel;

      if (String.IsNullOrEmpty(groupName)) {
        presetLabel = categoryName;
      }
      else {
        presetLabel = categoryName + ": " + groupName;
      }

      return presetLabel;
    }

    #region event handlers
    /// <summary>
    /// When the named patterns now hold a collection, the label switches to that collection and
    /// every tree's selection is cleared so no group looks active alongside it.
    /// </summary>
    private void OnLibraryFilterPropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "NamedPatterns") {
        string collectionName = GetCurrentCollectionName();
        if (!String.IsNullOrEmpty(collectionName)) {
          UpdateCurrentCollectionName(StringTranslator.GetString("groupNameCollectionsString"), collectionName, "Collections");
          ClearGroupTreeSelection();
        }
      }
    }

    private void OnLibraryPropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Ignored until trees exist, so preset changes before CreateCategoryTrees do not run
      // InitFromSettings.
      if (_treeModels == null || _treeModels.Count == 0) {
        return;
      }

      // switch GroupTree selection based on search results category
      if (e.PropertyName == "CurrentViewFilterPreset") {
        // A preset change reloads the whole navigation state saved for that preset.
        InitFromSettings(_libraryModel.CurrentViewFilterPreset.Name);
      }
    }
    #endregion event handler


    /// <summary>
    /// Settings are written before the filter changes, so the stored selection already reflects the
    /// new category.
    /// </summary>
    private void SwitchCategory(GroupCategory category) {
      WriteToSettings();
      InitFilterFromCategory(category);
    }

    private void ClearGroupTreeSelection() {
      foreach (var treeModel in _treeModels) {
        treeModel.ClearSelection();
      }
    }

    /// <summary>
    /// Does nothing when no tree has the recorded tree name.
    /// </summary>
    public void NavigateToLastAddedItem() {
      var treeModel = _treeModels.Find(t => t.Name == LastAddedRecordInfo.TreeModelName);
      if (treeModel == null) {
        return;
      }

      // clear tree selection
      ClearGroupTreeSelection();
      // Selects the group that received the item, then expands the first category holding that
      // tree.
      treeModel.SelectGroup(LastAddedRecordInfo.GroupPath);
      foreach(var categoryItem in _groupCategories) {
        if (categoryItem.Value.GroupTreeModels.Contains(treeModel)) {
          SetIsExpanded(categoryItem.Key, true);
          break;
        }
      }

      // wait for trees to finish updating and then select newly added item
      Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action<uint>(_libraryModel.SingleSelect), LastAddedRecordInfo.RecordId);
    }

    /// <summary>
    /// One-way switch: nothing in this class sets CreateProjectEnabled back to true.
    /// </summary>
    public void DisableCreateProject() {
      CreateProjectEnabled = false;
    }

  }
}
