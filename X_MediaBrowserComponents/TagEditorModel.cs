/*
 * Keeps a list of tags in step with the asset database and serves it to a tag editor panel. The
 * panel uses the list to highlight, select, add, delete, rename and apply tags, and to filter by
 * tags. A model built with a system tag class id works only on that class's tags, and every query
 * prefixes each label with that id. Otherwise it works on the plain tag list. Activate loads the
 * full list and subscribes to AssetDbChanged. Later changes to single tags then patch the list in
 * place. Per-tag counts are queried through the UI dispatcher, and bursts of record and filter
 * changes are batched by a short timer. Settings are saved on Deactivate and Shutdown and loaded
 * only through UpdateSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.ComponentModel;
using System.Linq;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Controls.FloatingWindow;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;
using System.Windows.Threading;

using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Implements the TagEditor model.
    /// 
    /// The list of tags is updated by the AssetDbChanged signal. Counts of
    /// tagged items are updated after a short delay.
    /// </summary>
    public class TagEditorModel : CommandEnabledModel, ITagEditorModel, IFeatureService, IFloatingWindowPanelModel
    {
        #region Delegates
        private delegate void UpdateTagDelegate(AssetDbChangedEventArgs e);
        private delegate void UpdateAllTagsDelegate();
        private delegate void NoArgsDelegate();
        private delegate void TagArgDelegate(Tag tag);
        #endregion

        #region Events
        public event EventHandler<AddTagEventArgs> AddTagExecuted;
        public event EventHandler<DeleteTagsEventArgs> DeleteTagsExecuted;
        public event EventHandler TagCountsUpdated;
        #endregion

        #region Fields
        /// <summary>
        /// The live tag list shown by the panel. UpdateTagList rebuilds it from the database, and
        /// the AssetDbChanged handlers patch it; Tag objects are matched to database tags by label.
        /// </summary>
        private ObservableCollection<Tag> _tags = new ObservableCollection<Tag>();

        private TagCheckMode _checkMode = TagCheckMode.List;
        private TagFilterMode _filterMode;

        /// <summary>
        /// Batches count refreshes: it starts on the first record or filter change and fires once
        /// after 0.3 s, whatever else arrives in between.
        /// </summary>
        private DispatcherTimer _initTagCountsTimer;

        /// <summary>
        /// Captured when the model is constructed, so by default count and list updates are queued
        /// on the thread that created the model. If it is set to null, that work runs synchronously
        /// on the caller's thread instead.
        /// </summary>
        private Dispatcher _uiDispatcher = Dispatcher.CurrentDispatcher;

        private IEnumerable<IDbObject> _filteredDbObjects = new List<IDbObject>();
        private IList<IDbObject> _selectedDbObjects = new List<IDbObject>();

        private bool _isApplyToMediaEnabled;
        private bool _isTagEditorPanelActivated;
        private IPixieHelper _isFetureEnabled;
        private IAssetDbQuery _assetDbQuery;
        #endregion


        #region Properties

        public SelectionModel<Tag> ManagerSelectionModel
        {
            get { return _selectionModel; }
        }
        public SelectionModel<Tag> FilterSelectionModel
        {
            get { return _filterSelectionModel; }
        }

        public bool IsFilterActive
        {
            get { return _isFilterActive; }
            set
            {
                if (value != _isFilterActive)
                {
                    _isFilterActive = value;
                    OnPropertyChanged("IsFilterActive");
                }
            }
        }
        /// <summary>
        /// Starts true, and LoadSettings writes this field directly back to true without raising
        /// PropertyChanged.
        /// </summary>
        private bool _isFilterActive = true;

        public IEnumerable<IDbObject> FilteredDbObjects
        {
            get { return _filteredDbObjects; }
            // The setter raises HasSelectedMedia as well, because that value depends on both this
            // set and the selection.
            set
            {
                _filteredDbObjects = value;
                OnPropertyChanged("FilteredDbObjects");
                OnPropertyChanged("HasSelectedMedia");
            }
        }
        public IList<IDbObject> SelectedDbObjects
        {
            get { return _selectedDbObjects; }
            // Also raises HasSelectedMedia, which is computed from both this list and
            // FilteredDbObjects.
            set
            {
                _selectedDbObjects = value;
                OnPropertyChanged("SelectedDbObjects");
                OnPropertyChanged("HasSelectedMedia");
            }
        }
        public bool WantSimulatedMatchStats
        {
            get { return _isSimulateFilterChangeEnabled; }
            set { _isSimulateFilterChangeEnabled = value; }
        }

        public Tag HoverTag
        {
            get { return _hoverTag; }
            set { _hoverTag = value; OnPropertyChanged("HoverTag"); }
        }
        public bool IsSystemTagConfigured
        {
            // A null class id means the model edits plain tags. Any non-null id, even an empty
            // one, switches every query to the system tag form.
            get { return _systemTagClassId != null; }
        }
        public string SystemTagClassId
        {
            get { return _systemTagClassId; }
        }
        public TagCreationInfo TagCreationInfo
        {
            get { return _tagCreationInfo; }
            set
            {
                if (_tagCreationInfo != value)
                {
                    _tagCreationInfo = value;
                    OnPropertyChanged("TagCreationInfo");
                }
            }
        }
        private SelectionModel<Tag> _selectionModel;
        private SelectionModel<Tag> _filterSelectionModel;
        private TagCreationInfo _tagCreationInfo;

        private IAssetFilter _assetFilter;
        private bool _initialized;
        private string _systemTagClassId;
        private Tag _hoverTag;

        private ISettings _settings;

        private bool _hasCustomPositions;
        private TagListSortOrder _activeSortOrder;
        private bool _inUpdateSelectionFromMatches = false;
        private bool _isSimulateFilterChangeEnabled = false;

        public IAssetFilter Filter
        {
            // The filter has only a setter. Each assignment moves the PropertyChanged subscription
            // from the old filter to the new one, so a replaced filter no longer triggers
            // recounts.
            set
            {
                if (_assetFilter == value)
                    return;

                RemoveFilterHandler();
                _assetFilter = value;
                if (_assetFilter != null)
                    _assetFilter.PropertyChanged += OnAssetFilterPropertyChanged;
                // Before Initialize has run there is no tag list worth counting. Once it has, a
                // new filter changes every tag's MatchingCount, so all tags are recounted right
                // away, not on the timer.
                if (_initialized)
                    DispatchCountTags();
            }
        }

        public Dispatcher UiDispatcher
        {
            get { return _uiDispatcher; }
            set { _uiDispatcher = value; }
        }

        public ObservableCollection<Tag> Tags
        {
            get { return _tags; }
        }

        public IEnumerable<string> HighlightedTags
        {
            get
            {
                // Runs lazily, so every enumeration reads the current State flags of the tags then
                // in the list.
                foreach (Tag t in _tags)
                {
                    if ((t.State & TagState.Highlighted) != 0)
                        yield return t.Label;
                }
            }
        }
        public TagCheckMode CheckMode
        {
            get { return _checkMode; }
            set
            {
                if (_checkMode != value)
                {
                    _checkMode = value;
                    OnPropertyChanged("CheckMode");
                }
            }
        }


        public TagFilterMode FilterMode
        {
            get { return _filterMode; }
            set
            {
                if (_filterMode != value)
                {
                    _filterMode = value;
                    OnPropertyChanged("FilterMode");
                }
            }
        }

        public bool HasCustomTagSortPositions
        {
            get { return _hasCustomPositions; }
            set { _hasCustomPositions = value; }
        }

        public TagListSortOrder ActiveSortOrder
        {
            get { return _activeSortOrder; }
            set
            {
                if (_activeSortOrder != value)
                {
                    _activeSortOrder = value;
                    OnPropertyChanged("ActiveSortOrder");
                }
            }
        }

        public bool InUpdateSelectionFromMatches
        {
            get { return _inUpdateSelectionFromMatches; }
        }

        public IMediaLibraryModel LibraryModel { get; set; }
        #endregion

        #region Commands
        public ICommand ToggleIsFilterActive
        {
            get { return _toggleIsFilterActiveCmd; }
        }

        public ICommand HighlightTag
        {
            get { return _highlightTagCmd; }
        }

        public ICommand UnhighlightTag
        {
            get { return _unhighlightTagCmd; }
        }
        public ICommand ApplySelectedTags
        {
            get { return _applySelectedTagsCmd; }
        }

        public ICommand DeleteTag
        {
            get { return _deleteTagCmd; }
        }

        public ICommand DeleteSelectedTags
        {
            get { return _deleteSelectedTagsCmd; }
        }

        public ICommand AddTag
        {
            get { return _addTagCmd; }
        }

        public ICommand DeleteAllTags
        {
            get { return _deleteAllTags; }
        }



        private ModelCommand _deleteTagCmd;
        private ModelCommand _deleteSelectedTagsCmd;
        private ModelCommand _applySelectedTagsCmd;
        private ModelCommand _highlightTagCmd;
        private ModelCommand _unhighlightTagCmd;
        private ModelCommand _addTagCmd;
        private ModelCommand _toggleIsFilterActiveCmd;
        private ModelCommand _deleteAllTags;
        #endregion
        #region Handling activate of TagEditorPanel

        public bool IsApplyToMediaEnabled
        {
            get { return _isApplyToMediaEnabled; }
            set { _isApplyToMediaEnabled = value; }
        }

        public bool IsTagEditorPanelActivated
        {
            get { return _isTagEditorPanelActivated; }
            set
            {
                if (_isTagEditorPanelActivated == value)
                    return;

                _isTagEditorPanelActivated = value;
                OnPropertyChanged("IsTagEditorPanelActivated");
            }
        }

        public virtual bool IsLibraryFilteringByTagsEnabled()
        {
            // Indexes the feature helper by the string form of the enum member. The helper is
            // fetched and cached by IsFeatureEnabled on first use.
            return IsFeatureEnabled[PixieFeatureenum.pixie_tag_filtering.ToString()];
        }

        #region System tag class selection

        public bool FilterSelectTag(string tagName)
        {
            // Check if pixie_tag_filtering is off and we're trying to filter the tag list.
            if (!IsLibraryFilteringByTagsEnabled())
            {
                return false;
            }

            bool foundTag = false;
            // Compares with ==, so unlike FindTag this match is case-sensitive. Every tag with
            // that exact label is added to the filter selection, and tags already selected are
            // skipped so none is added twice.
            foreach (Tag tag in _tags)
            {
                if (tag.Label == tagName)
                {
                    if (!_filterSelectionModel.IsSelected(tag))
                    {
                        _filterSelectionModel.SelectedItems.Add(tag);
                    }
                    foundTag = true;
                }
            }
            // Also returns false when the feature is off, so a caller cannot tell that case from
            // an unknown tag name.
            return foundTag;
        }
        #endregion

        #region Tag sorting and filtering

        private bool _applyTag = true;

        #endregion


        #endregion

        public TagEditorModel()
            : this(null)
        {

        }


        /// <summary>
        /// A null id gives a model over plain tags; see IsSystemTagConfigured.
        /// </summary>
        public TagEditorModel(string systemTagClassId)
        {
            _systemTagClassId = systemTagClassId;

            _selectionModel = new SelectionModel<Tag>();
            // Both selection models are registered as nested models of this command model.
            AddNestedModel(_selectionModel);
            _filterSelectionModel = new SelectionModel<Tag>();
            AddNestedModel(_filterSelectionModel);

            // The filter selection is watched so IsFilterExists is re-raised whenever tags are
            // added to or removed from it. Shutdown detaches this handler.
            _filterSelectionModel.SelectedItems.CollectionChanged += OnFilterSelectionChanged;

            // The database query and settings services are resolved once here and reused by almost
            // every method below. LoadSettings and SaveSettings do nothing when the settings
            // service is null.
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            _settings = PublicInterface.Get<ISettings>();

            _highlightTagCmd = new ModelCommand(
                   HighlightTagExec, null);
            _unhighlightTagCmd = new ModelCommand(UnhighlightTagExec, null);
            _deleteTagCmd = new ModelCommand(DeleteTagExec, null);
            _deleteSelectedTagsCmd = new ModelCommand(DeleteSelectedTagsExec, null);
            _applySelectedTagsCmd = new ModelCommand(ApplySelectedTagsExec, null);
            _addTagCmd = new ModelCommand(AddTagExec, null);
            _toggleIsFilterActiveCmd = new ModelCommand(ToggleIsFilterActiveExec, null);
            _deleteAllTags = new ModelCommand(DeleteAllTagsExec, null);

            // As a DispatcherTimer it ticks on the dispatcher of the constructing thread, so
            // OnInitTagCountsTick runs there.
            _initTagCountsTimer = new System.Windows.Threading.DispatcherTimer();
            _initTagCountsTimer.Interval = TimeSpan.FromSeconds(0.3);
            _initTagCountsTimer.Tick += OnInitTagCountsTick;
        }

        #region IFloatingWindowPanelModel activation/deactivation support

        public void Activate()
        {
            // The list is loaded before the change handler is attached. An event raised between
            // the two steps can therefore be missed, but an event can never reach an unloaded
            // list.
            Initialize();
            _assetDbQuery.AssetDbChanged += OnAssetDbChanged;
        }

        public void UpdateSettings()
        {
            LoadSettings();
        }

        public void Deactivate()
        {
            SaveSettings();
            // Settings are written before unsubscribing. Activate re-reads the whole tag list, so
            // changes made while the panel was inactive are picked up then.
            _assetDbQuery.AssetDbChanged -= OnAssetDbChanged;
        }

        public override bool Shutdown()
        {
            // Detaches the handler added in the constructor and writes settings once more. The
            // database change handler is detached only by Deactivate.
            _filterSelectionModel.SelectedItems.CollectionChanged -= OnFilterSelectionChanged;
            SaveSettings();

            base.Shutdown();
            return true;
        }
        public void Initialize()
        {
            UpdateTagList();
            // Set after the first full load so the Filter setter knows it may start counting.
            _initialized = true;
        }
        #endregion

        #region ITagService methods

        public bool IsApplyTag
        {
            get { return _applyTag; }
            set
            {
                if (_applyTag != value)
                {
                    _applyTag = value;
                    OnPropertyChanged("IsApplyTag");
                }
            }
        }
        #endregion

        #region Helpers

        public bool HasSelectedMedia
        {
            get
            {
                // True as soon as any filtered object is also selected. Each filtered item is
                // checked against the selection with Contains, so the cost grows with both sizes.
                // Either collection being null gives false.
                if (FilteredDbObjects != null && SelectedDbObjects != null)
                {
                    foreach (IDbObject dbItem in FilteredDbObjects)
                    {
                        if (SelectedDbObjects.Contains(dbItem))
                            return true;
                    }
                }
                return false;
            }

        }

        /// <summary>
        /// Used to save a custom position for a new tag at a specific location.
        /// We need to shift the tag at the requested location (and all tags after it)
        /// up, so that we have a free position to assign to the new tag at that location.
        /// </summary>
        /// <param name="tagName">Tag name of the tag to reposition</param>
        /// <param name="anchorTag">Tag to position after</param>
        public void PositionTagAfter(string tagName, Tag anchorTag)
        {
            // The tag is found with an exact, case-sensitive label match. An unknown name leaves
            // all positions unchanged.
            Tag tag = null;

            foreach (Tag curTag in _tags)
            {
                if (curTag.Label == tagName)
                {
                    tag = curTag;
                    break;
                }
            }

            if (tag == null)
                return;

            // Example: positions are 0, 1 and 2 and the anchor is at 1, so newPosition is 2. The
            // tag at 2 moves to 3, and the named tag then takes 2. With no anchor, every tag
            // shifts up by one and the named tag gets 0.
            int newPosition = (anchorTag != null) ? anchorTag.CustomSortPosition + 1 : 0;

            foreach (Tag curTag in _tags)
            {
                // This also shifts the tag being moved if its old position was at or above
                // newPosition. That does not matter, because the next line overwrites it.
                if (curTag.CustomSortPosition >= newPosition)
                    curTag.CustomSortPosition += 1;
            }

            tag.CustomSortPosition = newPosition;
        }

        /// <summary>
        /// Rename a tag
        /// </summary>
        /// <param name="srcTagName">The name of the tag to rename.</param>
        /// <param name="targetTagName">The new name of the tag.</param>
        public void RenameTag(string srcTagName, string targetTagName)
        {
            // Only the command is sent. The local list changes later, when the database raises
            // TagRenamed and UpdateTagList handles it.
            IAssetDbRenameTagCmd renameTagCmd = CreateCommand<IAssetDbRenameTagCmd>();
            renameTagCmd.Tag = srcTagName;
            renameTagCmd.NewTag = targetTagName;
            renameTagCmd.SysTagClassId = _systemTagClassId;
            CommandSequence.Execute(renameTagCmd);
        }

        /// <summary>
        /// Renames All tags that start with "tagPrefix"
        /// Replaces tagPrefix with "replacement"
        /// </summary>
        /// <param name="srcTagPrefix">The tag prefix of all the tags to rename.</param>
        /// <param name="replacement">The new prefix of the tags.</param>
        public void RenameTags(string srcTagPrefix, string replacement)
        {
            List<string> tags;
            // The names are copied into a list before renaming begins, so the loop does not walk a
            // live collection while each rename changes the database.
            if (_systemTagClassId != null)
                tags = new List<string>(_assetDbQuery.GetSystemTags(_systemTagClassId));
            else
                tags = new List<string>(_assetDbQuery.Tags);

            foreach (string oldTag in tags)
            {
                if (oldTag.StartsWith(srcTagPrefix))
                {
                    // Example: with prefix "old/" and replacement "new/", "old/cat" becomes
                    // "new/cat". The prefix match uses StartsWith with its default comparison.
                    string targetTagName = replacement + oldTag.Substring(srcTagPrefix.Length);
                    RenameTag(oldTag, targetTagName);
                }
            }
        }

        public void CommitRecordChanges(DbRecord dbRecord)
        {
            IAssetDbCommitRecordCmd commitRecordCmd = CreateCommand<IAssetDbCommitRecordCmd>();
            commitRecordCmd.Record = dbRecord;
            CommandSequence.Execute(commitRecordCmd);
        }

        public void ApplyTagToDbObjects(string tagName, IList<IDbObject> dbObjects)
        {
            // Passing a null class id adds the tag as a plain tag, even when this model holds a
            // system class.
            ApplyTagToDbObjects(null, tagName, dbObjects);
        }

        public void ApplyTagToDbObjects(string sysTagClassId, string tagName, IList<IDbObject> dbObjects)
        {
            // All records go into one add-tags command, so a single Execute tags the whole set.
            IAssetDbRecordAddTagsCmd addTagsCmd = CreateCommand<IAssetDbRecordAddTagsCmd>();
            List<string> tags = new List<string>();
            tags.Add(tagName);
            addTagsCmd.Tags = tags;
            addTagsCmd.SysTagClassId = sysTagClassId;

            foreach (IDbObject dbObject in dbObjects)
            {
                addTagsCmd.Records.Add(dbObject.Record);
            }
            CommandSequence.Execute(addTagsCmd);
        }

        public void ReplaceTagOnDbObjects(string sysTagClassId, string oldTagName, string newTagName, IList<IDbObject> dbObjects)
        {
            IAssetDbRecordReplaceTagCmd replaceTagCmd = CreateCommand<IAssetDbRecordReplaceTagCmd>();
            replaceTagCmd.Tag = oldTagName;
            replaceTagCmd.NewTag = newTagName;
            replaceTagCmd.SysTagClassId = sysTagClassId;

            foreach (IDbObject dbObject in dbObjects)
            {
                replaceTagCmd.Records.Add(dbObject.Record);
            }
            CommandSequence.Execute(replaceTagCmd);
        }

        public void UpdateTagMatchStats(IEnumerable<IDbObject> dbObjects)
        {
            UpdateTagMatchStats(dbObjects, false);
        }

        public void UpdateRealTagMatchStats(IEnumerable<IDbObject> dbObjects)
        {
            UpdateTagMatchStats(dbObjects, true);
        }

        /// <summary>
        /// The "real" flag decides whether RealMatchClass is also written. When it is false, only
        /// MatchClass is set, and the last real result stays in RealMatchClass.
        /// </summary>
        private void UpdateTagMatchStats(IEnumerable<IDbObject> dbObjects, bool real)
        {
            // A null set clears the match state of every tag. For an empty set, itemCount is 0 and
            // the loop below gives the same result.
            if (dbObjects == null)
            {
                foreach (Tag tag in _tags)
                {
                    tag.MatchClass = TagMatchClass.None;
                    if (real)
                        tag.RealMatchClass = TagMatchClass.None;
                }
                return;
            }

            // Create a dictionary to hold the hit count of each tag
            Dictionary<string, int> tagHitCounts = new Dictionary<string, int>();

            // Count the hits for each tag on each of the supplied dbobjects
            int itemCount = 0;
            foreach (IDbObject dbObject in dbObjects)
            {
                foreach (string tag in dbObject.Record.Tags)
                {
                    int hitCount = 0;
                    // Keys are tag strings exactly as stored on each record, so counting is
                    // case-sensitive here.
                    if (tagHitCounts.TryGetValue(tag, out hitCount))
                        tagHitCounts[tag] = hitCount + 1;
                    else
                        tagHitCounts.Add(tag, 1);
                }
                ++itemCount;
            }

            // For each tag, apply the match type class
            foreach (Tag tag in _tags)
            {
                if (itemCount == 0)
                {
                    tag.MatchClass = TagMatchClass.None;
                    if (real)
                        tag.RealMatchClass = TagMatchClass.None;
                }
                else
                {
                    int matchCount = 0;
                    // A tag missing from the dictionary leaves matchCount at 0. Example with 3
                    // objects: a tag found on all 3 is All, on 1 or 2 it is Some, and on none it
                    // is None.
                    tagHitCounts.TryGetValue(tag.Label, out matchCount);
                    if (matchCount == itemCount)
                        tag.MatchClass = TagMatchClass.All;
                    else if (matchCount > 0)
                        tag.MatchClass = TagMatchClass.Some;
                    else
                        tag.MatchClass = TagMatchClass.None;

                    if (real)
                        tag.RealMatchClass = tag.MatchClass;
                }
            }
        }

        public void SelectTagsMatching(TagMatchClass matchClass)
        {
            // The flag is raised around the loop so listeners of IsManagerSelected changes can
            // read InUpdateSelectionFromMatches and tell this bulk update from a user's click.
            _inUpdateSelectionFromMatches = true;
            {
                foreach (Tag t in _tags)
                {
                    // Every tag is set, so a tag whose class differs is deselected, not just left
                    // as it was.
                    t.IsManagerSelected = (t.MatchClass == matchClass);
                }
            }
            _inUpdateSelectionFromMatches = false;
        }

        public void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            // Only add, delete and rename events change the list of tags. Every other action is
            // treated as a change to records and only schedules a timed recount.
            if (e.Action == AssetDbChangedAction.TagAdded ||
                e.Action == AssetDbChangedAction.TagDeleted ||
                e.Action == AssetDbChangedAction.TagRenamed)
            {
                // Make sure we're using the right tag list
                if (_systemTagClassId != null)
                {
                    // A system-class model accepts only events for its own class id. A plain model
                    // accepts only events with no class id. This keeps the two kinds of tag list
                    // separate.
                    if (e.TagSysClassId == null || e.TagSysClassId != _systemTagClassId)
                        return;
                }
                else
                {
                    if (e.TagSysClassId != null)
                        return;
                }
                DispatchUpdateTagList(e);
            }
            else
            {
                // Count updates, as triggered when new media is added
                DispatchCountTagsTimed();
            }
        }

        public Tag FindTag(string tagName)
        {
            foreach (Tag tag in _tags)
            {
                // Case-insensitive: "Red" and "red" find the same tag, and the first one in list
                // order wins.
                if (string.Compare(tagName, tag.Label, true) == 0)
                    return tag;
            }

            return null;
        }

        public int GetTaggedItemCount(Tag tag)
        {
            string curTagClause;
            {
                string curTag = tag.Label;
                if (_systemTagClassId != null)
                {
                    // Example: class id "c1" and label "red" give "systag:c1:red". This is the
                    // same form as ApplySystemTagClassId.
                    curTag = "systag:" + _systemTagClassId + ":" + tag.Label;
                }

                curTagClause = "<SELECT FIELD=\"Tag\" CONDITION=\"EQU\">" + AssetDbHelper.XmlEscape(curTag) + "</SELECT>";
            }

            // Unlike CountTaggedItems, this query has no Status condition, so it counts every
            // record that has the tag.
            List<uint> objects = _assetDbQuery.Query(curTagClause);
            return objects.Count;
        }

        public int GetSelectedTagsItemCount()
        {
            int total = 0;

            // Counts are summed per tag, so a record that carries two of the selected tags is
            // counted twice.
            foreach (Tag tag in _selectionModel.SelectedItems)
            {
                total += GetTaggedItemCount(tag);
            }

            return total;
        }
        #endregion

        #region Methods

        protected void ToggleIsFilterActiveExec(object paramObj)
        {
            IsFilterActive = !IsFilterActive;
        }

        protected virtual void AddTagExec(object tagObj)
        {
            // Only a string parameter is accepted. Anything else, including a Tag object, is
            // ignored without error.
            string tag = tagObj as string;
            if (tag == null)
                return;

            IAssetDbAddTagCmd addTagCmd = CreateCommand<IAssetDbAddTagCmd>();
            addTagCmd.Tag = tag;
            addTagCmd.SysTagClassId = _systemTagClassId;
            CommandSequence.Execute(addTagCmd);

            // The list itself is updated later by the TagAdded event. The notification here only
            // tells listeners the name the user entered.
            SendAddTagExecuted(tag);
        }

        protected void SendAddTagExecuted(string tag)
        {
            // Make sure someone is listening.
            if (AddTagExecuted != null && IsApplyTag)
            {
                AddTagExecuted(this, new AddTagEventArgs(tag));
            }
        }

        protected virtual void DeleteTagExec(object tagObj)
        {
            Tag tag = tagObj as Tag;
            if (tag == null)
                return;

            List<string> tags = new List<string>();
            tags.Add(tag.Label);

            DeleteTags(tags);
        }

        protected virtual void DeleteAllTagsExec(object tagObj)
        {
            // ToList runs before the delete command, so the labels are fixed before any change to
            // Tags can happen.
            var tags = Tags.Select(t => t.Label);

            DeleteTags(tags.ToList<string>());
        }

        protected virtual void DeleteSelectedTagsExec(object param)
        {
            List<string> tags = new List<string>();
            // Tags are deleted by label. The Tag objects leave the list and selections only when
            // the TagDeleted event comes back.
            foreach (Tag tag in _selectionModel.SelectedItems)
            {
                tags.Add(tag.Label);
            }

            DeleteTags(tags);

        }

        protected void DeleteTags(List<string> tags)
        {
            // List all the dbObjects before we delete the tags, so the site
            // can remove the tags from the UI.
            IList<IDbObject> taggedItems = GetTaggedItems(tags);

            IAssetDbDeleteTagsCmd deleteTagsCmd = CreateCommand<IAssetDbDeleteTagsCmd>();
            deleteTagsCmd.Tags = tags;
            // The deletion uses this model's class id, so a system-class model deletes only its
            // own class's tags.
            deleteTagsCmd.SysTagClassId = _systemTagClassId;
            CommandSequence.Execute(deleteTagsCmd);

            if (DeleteTagsExecuted != null)
                DeleteTagsExecuted(this, new DeleteTagsEventArgs(tags, taggedItems));
        }

        /// <summary>
        /// Hook for derived models. It is called after each list change with the Tag objects added
        /// and removed, and may be called with two empty lists.
        /// </summary>
        protected virtual void UpdateTagsOverride(List<Tag> addedTags, List<Tag> removedTags)
        {
        }

        protected virtual Tag CreateTag()
        {
            // Derived models can return their own Tag type. Every tag this model creates goes
            // through here.
            return new Tag(this, false);
        }

        protected virtual void LoadSettings()
        {
            if (_settings == null)
                return;

            string editorState = _settings.ReadSettingString("MediaLibrary2",
                                                             "TagEditor",
                                                             String.Empty);

            // The editor state is stored as one string under the "MediaLibrary2" section and
            // "TagEditor" key, and DictionaryString parses it.
            DictionaryString dict = new DictionaryString(editorState);

            _hasCustomPositions = dict.GetBool("HasCustomTagPositions", false);

            if (_hasCustomPositions)
            {
                IList<int> tagPositions = dict.GetIntList("CustomTagPositions", new List<int>());

                // Saved positions are matched to tags by their order in the current list, not by
                // label. Extra positions are ignored, and tags beyond the saved count keep their
                // current position.
                IEnumerator<Tag> tagIter = _tags.GetEnumerator();
                foreach (int pos in tagPositions)
                {
                    if (!tagIter.MoveNext())
                        break;

                    tagIter.Current.CustomSortPosition = pos;
                }
            }

            // The stored ints are cast straight back to the enums. Missing keys fall back to 0.
            ActiveSortOrder = (TagListSortOrder)dict.GetInt("ActiveSortOrder", 0);
            FilterMode = (TagFilterMode)dict.GetInt("FilterMode", 0);

            _isFilterActive = true;

            // Tag apply setting is stored at system level
            IsApplyTag = _settings.ReadSettingBool("MediaLibrary2", "ApplyTag", true);
        }

        protected virtual void SaveSettings()
        {
            if (_settings == null)
                return;

            DictionaryString dict = new DictionaryString();

            dict.AddBool("HasCustomTagPositions", _hasCustomPositions);

            if (_hasCustomPositions)
            {
                List<int> tagPositions = new List<int>();

                // Positions are written in the current list order, which is the order LoadSettings
                // uses when it reads them back.
                foreach (Tag tag in _tags)
                {
                    tagPositions.Add(tag.CustomSortPosition);
                }

                dict.AddList("CustomTagPositions", tagPositions);
            }

            dict.AddInt("ActiveSortOrder", (int)ActiveSortOrder);
            dict.AddInt("FilterMode", (int)FilterMode);

            _settings.WriteSettingString("MediaLibrary2",
                                         "TagEditor",
                                         dict.ToString());

            // Tag apply setting is stored at system level
            _settings.WriteSettingBool("MediaLibrary2", "ApplyTag", _applyTag);

        }


        private void RemoveFilterHandler()
        {
            if (_assetFilter != null)
            {
                _assetFilter.PropertyChanged -= OnAssetFilterPropertyChanged;
            }
        }

        private void OnAssetFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DispatchCountTagsTimed();
        }

        private bool SetTagState(object tagNameObj, TagState stateFlag, bool stateValue)
        {
            string tagName = tagNameObj as string;
            bool changed = false;

            foreach (Tag tag in _tags)
            {
                // A null or non-string parameter applies the change to every tag. A string applies
                // it to the first tag whose label matches without regard to case.
                if (tagName == null || string.Compare(tag.Label, tagName, true) == 0)
                {
                    if (((tag.State & stateFlag) != 0) != stateValue)
                    {
                        if (stateValue)
                            tag.State |= stateFlag;
                        else
                            tag.State = (TagState)((int)tag.State - (int)stateFlag);

                        changed = true;
                    }

                    // With a name given, the loop stops at the first match, even if that tag
                    // needed no change.
                    if (tagName != null)
                        break;
                }
            }

            return changed;
        }

        private bool GetTagState(string tag, TagState stateFlag)
        {
            foreach (Tag t in _tags)
            {
                if (string.Compare(t.Label, tag, true) == 0)
                    return ((t.State & stateFlag) != 0);
            }

            return false;
        }

        private void HighlightTagExec(object tagObj)
        {
            // PropertyChanged is raised only when at least one tag actually changed, so a repeated
            // highlight causes no refresh.
            if (SetTagState(tagObj, TagState.Highlighted, true))
                OnPropertyChanged("HighlightedTags");
        }

        private void UnhighlightTagExec(object tagObj)
        {
            if (SetTagState(tagObj, TagState.Highlighted, false))
                OnPropertyChanged("HighlightedTags");
        }

        private void ApplySelectedTagsExec(object libraryModelObj)
        {
            // The command parameter must be the library model holding the media selection. Any
            // other value does nothing.
            IMediaLibraryModel libraryModel = libraryModelObj as IMediaLibraryModel;
            if (libraryModel == null)
                return;
            List<string> tags = new List<string>();

            foreach (Tag tag in _selectionModel.SelectedItems)
            {
                tags.Add(tag.Label);
            }

            // A plain model adds plain tags. A system-class model uses the overload that takes the
            // class id.
            if (_systemTagClassId == null)
                libraryModel.AddTagsToSelectedItems(tags);
            else
                libraryModel.AddTagsToSelectedItems(_systemTagClassId, tags);
        }


        private void DispatchUpdateTagList(AssetDbChangedEventArgs e)
        {
            // The update is queued on the UI dispatcher because the handler may be called on
            // another thread and changes the ObservableCollection.
            if (UiDispatcher != null)
                UiDispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateTagDelegate(UpdateTagList), e);
            else
                UpdateTagList(e);
        }
        private void DispatchUpdateTagList()
        {
            if (UiDispatcher != null)
                UiDispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateAllTagsDelegate(UpdateTagList));
            else
                UpdateTagList();
        }


        private void UpdateTagList(AssetDbChangedEventArgs e)
        {
            switch (e.Action)
            {
                case AssetDbChangedAction.TagAdded:
                    {
                        // The added tag may already be listed, for example after a full reload, so
                        // a Tag is created only when FindTag misses. Its count is refreshed either
                        // way.
                        Tag tag = FindTag(e.TagName);
                        if (tag == null)
                        {
                            tag = CreateTag();
                            tag.Label = e.TagName;
                            // A new tag gets the next free custom position before it is added, so
                            // custom ordering stays complete.
                            if (_hasCustomPositions)
                                AssignCustomPositionAtEnd(tag);
                            _tags.Add(tag);
                            List<Tag> tags = new List<Tag>();
                            tags.Add(tag);
                            UpdateTagsOverride(tags, new List<Tag>());
                        }

                        DispatchCountTaggedItems(tag);
                        break;
                    }

                case AssetDbChangedAction.TagDeleted:
                    {
                        bool tagExists;
                        // The database is asked again before anything is removed. If the tag still
                        // exists, its count is only refreshed.
                        if (_systemTagClassId != null)
                        {
                            tagExists = _assetDbQuery.QuerySystemTag(_systemTagClassId, e.TagName);
                        }
                        else
                        {
                            tagExists = _assetDbQuery.QueryTag(e.TagName);
                        }

                        if (!tagExists)
                        {
                            Tag removedTag = FindAndRemoveTag(e.TagName);
                            if (removedTag != null)
                            {
                                // A removed tag is also dropped from both selection models so they
                                // hold no detached Tag objects.
                                _selectionModel.RemoveItem(removedTag);
                                _filterSelectionModel.RemoveItem(removedTag);
                                NotifyTagStateChange(removedTag);
                                List<Tag> tags = new List<Tag>();
                                tags.Add(removedTag);
                                UpdateTagsOverride(new List<Tag>(), tags);
                            }
                        }
                        else
                        {
                            Tag tag = FindTag(e.TagName);
                            if (tag != null)
                                DispatchCountTaggedItems(tag);
                        }
                        break;
                    }

                case AssetDbChangedAction.TagRenamed:
                    {
                        Tag tagOld = null, tagNew = null;

                        foreach (Tag t in _tags)
                        {
                            // The rename lookup compares case-sensitively, unlike FindTag.
                            if (string.Compare(e.OldTagName, t.Label, false) == 0)
                            {
                                tagOld = t;
                                foreach (Tag tn in _tags)
                                {
                                    if (string.Compare(e.TagName, tn.Label, false) == 0)
                                    {
                                        tagNew = tn;
                                        break;
                                    }
                                }
                                break;
                            }
                        }

                        if (tagOld != null)
                        {
                            List<Tag> addedTags = new List<Tag>();
                            List<Tag> removedTags = new List<Tag>();

                            // If the new name is already listed, the rename acts as a merge: the
                            // old entry is dropped and the existing tag is recounted.
                            if (tagNew != null)
                            {
                                removedTags.Add(FindAndRemoveTag(e.OldTagName));
                                tagOld = tagNew;
                            }
                            else
                            {
                                // Otherwise the same Tag object is relabelled, so its selection
                                // and state survive. A throwaway Tag with the old label is created
                                // only to report the removal to UpdateTagsOverride.
                                Tag removedTag = CreateTag();
                                removedTag.Label = tagOld.Label;

                                tagOld.Label = e.TagName;

                                addedTags.Add(tagOld);
                                removedTags.Add(removedTag);
                            }

                            UpdateTagsOverride(addedTags, removedTags);

                            NotifyTagStateChange(tagOld);

                            DispatchCountTaggedItems(tagOld);
                        }
                        break;
                    }
            }

            // Raised after every handled event, even when the list did not change.
            OnPropertyChanged("Tags");
        }
        private void AssignCustomPositionAtEnd(Tag tag)
        {
            // The floor of 0 means the first tag in an empty list gets position 1. The tag is not
            // in _tags yet, so its own value is not included.
            int maxSortOrder = 0;

            foreach (Tag curTag in _tags)
            {
                maxSortOrder = Math.Max(maxSortOrder, curTag.CustomSortPosition);
            }

            tag.CustomSortPosition = maxSortOrder + 1;
        }

        private void NotifyTagStateChange(Tag tag)
        {
            // Listeners need a refresh only when the tag was highlighted, because only then does
            // HighlightedTags change.
            if ((tag.State & TagState.Highlighted) != 0)
                OnPropertyChanged("HighlightedTags");
        }

        private Tag FindAndRemoveTag(string tagName)
        {
            for (int i = 0; i < _tags.Count; i++)
            {
                if (string.Compare(tagName, _tags[i].Label, true) == 0)
                {
                    Tag tag = _tags[i];
                    _tags.RemoveAt(i);
                    return tag;
                }
            }

            return null;
        }

        private void UpdateTagList()
        {
            bool changed = false;

            List<Tag> removedTags = new List<Tag>();
            List<Tag> addedTags = new List<Tag>();

            IEnumerable<string> ourTags;
            if (_systemTagClassId != null)
            {
                ourTags = _assetDbQuery.GetSystemTags(_systemTagClassId);
            }
            else
            {
                ourTags = _assetDbQuery.Tags;
            }

            // The loop runs backwards so RemoveAt does not shift entries that have not been
            // checked yet. Labels are compared without regard to case.
            for (int tagSearchIdx = _tags.Count - 1; tagSearchIdx >= 0; tagSearchIdx--)
            {
                bool ourTagFound = false;
                foreach (string serverTag in ourTags)
                {
                    if (string.Compare(serverTag, _tags[tagSearchIdx].Label, true) == 0)
                    {
                        ourTagFound = true;
                        break;
                    }
                }
                if (!ourTagFound)
                {
                    // Tags are removed from both selections before the list, so the selections
                    // never point at a tag that is no longer listed.
                    _selectionModel.SelectedItems.Remove(_tags[tagSearchIdx]);
                    _filterSelectionModel.SelectedItems.Remove(_tags[tagSearchIdx]);

                    removedTags.Add(_tags[tagSearchIdx]);
                    _tags.RemoveAt(tagSearchIdx);

                    changed = true;
                }
            }

            // Tags the database has but the list lacks are appended at the end. Plain reloads give
            // them no custom position.
            foreach (string serverTag in ourTags)
            {
                bool searchTagFound = false;
                foreach (Tag searchTag in _tags)
                {
                    if (string.Compare(searchTag.Label, serverTag, true) == 0)
                    {
                        searchTagFound = true;
                        break;
                    }
                }
                if (!searchTagFound)
                {
                    Tag newTag = CreateTag();
                    newTag.Label = serverTag;
                    _tags.Add(newTag);
                    addedTags.Add(newTag);

                    changed = true;
                }
            }

            UpdateTagsOverride(addedTags, removedTags);

            if (changed)
                OnPropertyChanged("Tags");

            // Counts are always refreshed after a full reload, whether or not the list changed.
            DispatchCountTags();
        }

        private void DispatchCountTagsTimed()
        {
            // The timer is not restarted while it is running. Example: changes at 0, 0.1 and 0.2 s
            // all lead to a single recount at about 0.3 s.
            if (!_initTagCountsTimer.IsEnabled)
                _initTagCountsTimer.Start();
        }
        private void OnInitTagCountsTick(object sender, EventArgs e)
        {
            // The timer is stopped before counting so the next change can start a new batch.
            _initTagCountsTimer.Stop();
            DispatchCountTags();
        }

        private void DispatchCountTags()
        {
            foreach (Tag tag in _tags)
            {
                DispatchCountTaggedItems(tag);
            }

            // The event is queued after every count, at the same priority, so the dispatcher runs
            // it once the counts are done. Without a dispatcher the counts run synchronously and
            // the event is not raised.
            if (UiDispatcher != null && TagCountsUpdated != null)
                UiDispatcher.BeginInvoke(DispatcherPriority.Normal,
                                         new NoArgsDelegate(() => TagCountsUpdated(this, new EventArgs())));
        }

        private void DispatchCountTaggedItems(Tag tag)
        {
            if (UiDispatcher != null)
                UiDispatcher.BeginInvoke(DispatcherPriority.Normal,
                                         new TagArgDelegate(CountTaggedItems),
                                         tag);
            else
                CountTaggedItems(tag);
        }

        private IList<IDbObject> GetTaggedItems(IList<string> tags)
        {
            IList<IDbObject> dbObjects = new List<IDbObject>();

            // A null or empty list returns an empty result without querying the database.
            if (tags != null && tags.Count > 0)
            {
                string curTagClause = "<AND>";

                // Several tags are joined under OR inside the outer AND, so a record matches if it
                // has any of them and also meets the Status condition.
                if (tags.Count > 1)
                {
                    curTagClause += "<OR>";
                    foreach (string tag in tags)
                    {
                        curTagClause += "<SELECT FIELD=\"Tag\" CONDITION=\"EQU\">"
                                                + AssetDbHelper.XmlEscape(ApplySystemTagClassId(tag))
                                                + "</SELECT>";
                    }
                    curTagClause += "</OR>";
                }
                else
                {
                    curTagClause += "<SELECT FIELD=\"Tag\" CONDITION=\"EQU\">"
                                                + AssetDbHelper.XmlEscape(ApplySystemTagClassId(tags[0]))
                                                + "</SELECT>";
                }

                // The status flag is written as lower-case hex, as the TNT condition expects here.
                // The value comes from DbRecordStatusFlags.None.
                curTagClause += "<SELECT FIELD=\"Status\" CONDITION=\"TNT\">"
                            + ((int)DbRecordStatusFlags.None).ToString("x")
                            + "</SELECT></AND>";

                // The query service is looked up again here instead of using the one cached in
                // _assetDbQuery.
                IAssetDbQuery assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
                {
                    var objectIds = assetDbQuery.Query(curTagClause);

                    foreach (uint id in objectIds)
                    {
                        // Each id is turned into its object with a separate lookup, so a large
                        // result means one call per record.
                        dbObjects.Add(assetDbQuery.GetDbObject(id));
                    }
                }
            }
            return dbObjects;
        }

        public string ApplySystemTagClassId(string tag)
        {
            string curTag = tag;
            // Plain models keep the label unchanged. For a system class, "red" in class "c1"
            // becomes "systag:c1:red".
            if (_systemTagClassId != null)
            {
                curTag = "systag:" + _systemTagClassId + ":" + tag;
            }
            return curTag;
        }

        private void CountTaggedItems(Tag tag)
        {
            if (tag == null)
                return;

            // Count is the number of records that have this tag and meet the Status condition.
            string curTagClause = "<AND><SELECT FIELD=\"Tag\" CONDITION=\"EQU\">"
                                  + AssetDbHelper.XmlEscape(ApplySystemTagClassId(tag.Label))
                                  + "</SELECT><SELECT FIELD=\"Status\" CONDITION=\"TNT\">"
                                  + ((int)DbRecordStatusFlags.None).ToString("x")
                                  + "</SELECT></AND>";

            List<uint> objects = _assetDbQuery.Query(curTagClause);
            tag.Count = objects.Count;

            // Without a filter, MatchingCount is set to 0, not to Count.
            if (_assetFilter == null)
            {
                tag.MatchingCount = 0;
                return;
            }


            // The filter's query is joined to the tag clause under AND, so MatchingCount counts
            // the tagged records that the current filter also selects.
            objects = _assetDbQuery.Query("<AND>"
                              + _assetFilter.XmlQuery
                              + curTagClause
                              + "</AND>");

            tag.MatchingCount = objects.Count;
        }

        private void OnFilterSelectionChanged(object sender, NotifyBraverenCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsFilterExists");
        }

        public bool IsFilterExists
        {
            get
            {
                // True only when at least one filter tag is selected and tag filtering is enabled.
                return _filterSelectionModel.SelectedItems.Count > 0 && IsLibraryFilteringByTagsEnabled();
            }
        }
        #endregion

        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                // The helper is resolved the first time it is needed and then reused. It is looked
                // up again only if the first lookup returned null.
                return _isFetureEnabled ?? (_isFetureEnabled = PublicInterface.Get<IPixieHelper>());
            }
        }
    }
}
