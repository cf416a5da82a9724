using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
  /// <summary>
  /// Connects the tag editor component to the media library model.
  /// </summary>
  public class LibraryCollectionsConnector
  {
    private IMediaLibraryModel _libraryModel;
    private RichLibraryModel _richLibModel;
    private TagEditorModel _tagEditorModel;
    private DispatcherTimer _highlightTimer;
    private IMediaImportTracker _importTracker;
    private IAssetDbQuery _assetDbQuery;
    /// <summary>
    /// Compared by exact string equality in UpdateSelectionFromFilter, and tested there before the
    /// general '*' check, because this pattern also contains '*'.
    /// </summary>
    private string _notTaggedPattern = "not collection:*";


    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="taggingModel">The tagging component model.</param>
    /// <param name="richLibModel">The library model.</param>
    public LibraryCollectionsConnector(TagEditorModel taggingModel, RichLibraryModel richLibModel)
    {
      _tagEditorModel = taggingModel;
      _richLibModel = richLibModel;
      _libraryModel = richLibModel.LibraryModel;
  
      // Keep the tag model in sync with the library model.
      _tagEditorModel.Filter = _libraryModel.CurrentViewFilter;
      _tagEditorModel.Initialize();

      // Subscribes to FilterSelectionModel.SelectionChanged, so from here on tag filter selection
      // changes refilter the library view.
      IsTrackingSelectionChanges = true;

      // Watch for events coming from the tagging view.
      _tagEditorModel.PropertyChanged += OnTagEditorPropertyChanged;
      _tagEditorModel.AddTagExecuted += OnAddTagExecuted;
      _tagEditorModel.DeleteTagsExecuted += OnDeleteTagsExecuted;

      // Give the tagging model a reference to the library model.
      _tagEditorModel.LibraryModel = _libraryModel;

      // Watch for events coming from the library view.
      _libraryModel.PropertyChanged += OnLibraryPropertyChanged;
      _libraryModel.BrowserSelectionChanged += OnBrowserSelectionChanged;

      // The add action is registered only when this feature is enabled, but the remove action
      // below is always registered.
      if (_libraryModel.IsFeatureEnabled[PixieFeatureenum.collectionsARasSceneLabels.ToString()])
      {
          // Register item action for collections
          ItemAction itemAction = _libraryModel.RegisterDynamicItemAction(_libraryModel.AllAssetTypes, "AddToCollection", "", OnItemCreateAddToCollectionActions, 110);
          itemAction.IsAvailableInScenesView = true;
      }

      // Register item action to remove the item from one or more collections
      ItemAction itemActionRemoveFromCollections = _libraryModel.RegisterDynamicItemAction(_libraryModel.AllAssetTypes, "RemoveCollection", "", OnRemoveFromOpenCollectionsCreateItem, 111);

      // The tracker may be absent. Then import handling never runs, and Shutdown makes the same
      // null check before unsubscribing.
      _importTracker = PublicInterface.Get<IMediaImportTracker>();
      if (_importTracker != null)
      {
        _importTracker.ImportJobEnded += OnImportJobEnded;
      }
      _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
    }


    /// <summary>
    /// Sets whether the library connector should track tag filter selection changes.
    /// </summary>
    public bool IsTrackingSelectionChanges
    {
      set
      {
        if (value)
        {
          // Removing before adding keeps at most one subscription even when true is set
          // repeatedly. Removing a handler that is not attached has no effect.
          _tagEditorModel.FilterSelectionModel.SelectionChanged -= OnTagEditorSelectionChanged;
          _tagEditorModel.FilterSelectionModel.SelectionChanged += OnTagEditorSelectionChanged;
        }
        else
        {
          _tagEditorModel.FilterSelectionModel.SelectionChanged -= OnTagEditorSelectionChanged;
        }
      }
    }


    /// <summary>
    /// Disconnect from events.
    /// </summary>
    public void Shutdown()
    {
      // No longer watch for events coming from the tagging view.
      IsTrackingSelectionChanges = false; 
      // Mirrors the subscriptions made in the constructor.
      _tagEditorModel.PropertyChanged -= OnTagEditorPropertyChanged;
      _tagEditorModel.AddTagExecuted -= OnAddTagExecuted;
      _tagEditorModel.DeleteTagsExecuted -= OnDeleteTagsExecuted;

      // No longer watch for events coming from the library view.
      _libraryModel.PropertyChanged -= OnLibraryPropertyChanged;
      _libraryModel.BrowserSelectionChanged -= OnBrowserSelectionChanged;

      // No longer watch for events coming from the media importer.
      if (_importTracker != null)
      {
        _importTracker.ImportJobEnded -= OnImportJobEnded;
      }
    }


    /// <summary>
    /// Dialog menu when no tag is specified
    /// </summary>
    /// <param name="dbObject"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    List<ItemAction> OnItemCreateNewCollectionActions(IDbObject dbObject, ItemAction action)
    {
      List<ItemAction> actions = new List<ItemAction>();

      ItemAction item = new ItemAction() 
      {   ActionCallback = this.OnItemNewCollectionAction,
          Label = StringTranslator.GetString("createNewCollectionMenuString")
      };
      actions.Add(item);
      return actions;
    }


    /// <summary>
    /// List of add to collection items
    /// </summary>
    /// <param name="dbObject"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    List<ItemAction> OnItemCreateAddToCollectionActions(IDbObject dbObject, ItemAction action)
    {
      // Menu layout: "create new" first, then up to five recent collections, then a "--"
      // separator, then the remaining collections in the order GetSystemTags returns them. All
      // labels use the same add-to-collection text before '|'.
      List<ItemAction> actions = new List<ItemAction>();
        
      ILinkedToolTip helpInfo = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
      helpInfo.LinkedTooltipContent = StringTranslator.GetString("addToCollectionString");
      helpInfo.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");
      helpInfo.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_08_2.Link");

      ItemAction item = new ItemAction()
      {
          ActionCallback = this.OnItemNewCollectionAction,
          Label = StringTranslator.GetString("addToCollectionString") + "|" + StringTranslator.GetString("createNewCollectionMenuString"),
          LinkedTooltipInfoHolder = helpInfo
      };
      actions.Add(item);

      // lastest 5 collection to the top
      List<string> recentlyAddedCollections = new List<string>();
      int count = 0;

        // GetRecentlyAddedSystemTags() return tag order by creation date.
        foreach (string tag in _assetDbQuery.GetRecentlyAddedSystemTags(SystemTagsClass.Collection))
        {
            // The count is incremented before the test, so exactly the first five names are kept
            // and the sixth causes the break.
            if (++count > 5) { break; }
            recentlyAddedCollections.Add(tag);
        }
        int countNewCollections = 0;
        // Recent names are picked before filtering. Example: if the item is already in two of the
        // five newest collections, only three appear here. Those two are not listed below either,
        // because they stay in recentlyAddedCollections.
        foreach (string collection in recentlyAddedCollections)
        {
            if (CheckAddCollectionAction(dbObject, collection))
            {
                AddCollectionAction(collection, actions);
                ++countNewCollections;
            }
        }

        // Now sorted alphabetically
        List<string> nonRecentCollections = new List<string>();
        int countNonRecentCollections = 0;
        foreach (string collection in _assetDbQuery.GetSystemTags(SystemTagsClass.Collection))
        {
            // This exclusion uses the default, case-sensitive string comparison.
            if (!recentlyAddedCollections.Contains(collection))
            {
                if (CheckAddCollectionAction(dbObject, collection))
                {
                    // add to the addToCollection item
                    nonRecentCollections.Add(collection);
                    ++countNonRecentCollections;
                }
            }
        }

        // The separator appears only when both groups are non-empty. It has no callback.
        if (countNewCollections > 0 && countNonRecentCollections > 0)
        {
            ItemAction dash = new ItemAction
            {
                Label = StringTranslator.GetString("addToCollectionString") + "|--"
            };
            actions.Add(dash);
        }

        foreach (string collection in nonRecentCollections)
        {
            AddCollectionAction(collection, actions);
        }

        return actions;
    }


    /// <summary>
    /// Handles when add to collection action item is clicked
    /// </summary>
    /// <param name="dbObject"></param>
    /// <param name="tag"></param>
    /// <param name="libraryModel"></param>
    void OnItemNewCollectionAction(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
    {
        // The (-10, -60) offset is applied in main-window coordinates, before the conversion by
        // Screen.PointToNormalizedScreen.
        Point menuPosition = Mouse.GetPosition(Application.Current.MainWindow);
        menuPosition.Offset(-10, -60);
        menuPosition = Screen.PointToNormalizedScreen(Application.Current.MainWindow, menuPosition);
        // Returns null if the dialog is cancelled. On OK it has already executed AddTag on the tag
        // model, so only applying the tag to media remains.
        string collectionName = LibraryCollectionsConnector.CreateNewCollectionDialog(StringTranslator.GetString("newCollectionWindowTitleString"), _tagEditorModel, menuPosition, null);
        if (!string.IsNullOrEmpty(collectionName))
        {
            // Applies the new collection to every selected library item, not only dbObject.
            OnItemAddToCollection(dbObject, collectionName, libraryModel);
        }
    }


    /// <summary>
    /// check if allow to add to collection
    /// </summary>
    /// <param name="dbObject"></param>
    /// <param name="collection"></param>
    /// <returns></returns>
    bool CheckAddCollectionAction(IDbObject dbObject, string collection)
    {       
        // don't allow addtocollection if already added
        if (dbObject.Record.GetSystemTags(SystemTagsClass.Collection).Contains(collection))
        {
            return false;
        }

        // Check if the current collection is one of the display ones
        if (!_assetDbQuery.GetSystemTags(SystemTagsClass.Collection).Contains(collection, StringComparer.CurrentCultureIgnoreCase))
        {
            return false;
        }
        return true;
    }
        

    /// <summary>
    /// Add to collection action item
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="actions"></param>
    void AddCollectionAction(string collection, List<ItemAction> actions)
    {
        // Tag carries the collection name. OnItemAddToCollection casts it back to string, so it
        // must stay a string.
        ItemAction item = new ItemAction()
        {
            Tag = collection,
            Label = StringTranslator.GetString("addToCollectionString") + "|" + collection,
            ActionCallback = this.OnItemAddToCollection
        };

        actions.Add(item);
    }


    /// <summary>
    /// Handles when add to collection action item is clicked
    /// </summary>
    /// <param name="dbObject"></param>
    /// <param name="collection"></param>
    /// <param name="libraryModel"></param>
    void OnItemAddToCollection(IDbObject dbObject, object collection, IMediaLibraryModel libraryModel)
    {
        List<string> tags = new List<string>();
        tags.Add((string)collection);
        // Tags all selected items in the library. The dbObject argument is not used.
        libraryModel.AddTagsToSelectedItems(SystemTagsClass.Collection, tags);
    }


    /// <summary>
    /// List of remove from collection items
    /// </summary>
    /// <param name="dbObject"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    List<ItemAction> OnRemoveFromOpenCollectionsCreateItem(IDbObject dbObject, ItemAction action)
    {
        // The action is offered only when the item has at least one collection and at least one
        // collection filter is selected. Returning null means no menu entry is shown.
        IEnumerable<string> collections = dbObject.Record.GetSystemTags(SystemTagsClass.Collection);
        int selectionCount = _tagEditorModel.FilterSelectionModel.SelectedItems.Count;

        // dont allow remove from collections if no selected filter or no collections on this item
        if (collections == null || collections.Count() == 0 || selectionCount == 0)
        {
            return null;
        }

        List<ItemAction> actions = new List<ItemAction>();
        ItemAction removeItem = new ItemAction()
        {
            AppliedAssetTypes = null,
            Label = StringTranslator.GetString((selectionCount > 1) ? "removeFromCollectionsString" : "removeFromCollectionString"),
            Tag = "RemoveFromCollections",
            ActionCallback = this.OnRemoveFromOpenCollections
        };
        actions.Add(removeItem);
        return actions;
    }


    /// <summary>
    /// Handles when remove from collection action item is clicked
    /// </summary>
    /// <param name="dbObject"></param>
    /// <param name="tag"></param>
    /// <param name="libraryModel"></param>
    void OnRemoveFromOpenCollections(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
    {
        List<string> collectionToremove = new List<string>();
        // Removes the collections selected in the filter panel, not the item's own list.
        // SelectedItems must hold Tag instances, or the cast throws.
        foreach (Tag var in _tagEditorModel.FilterSelectionModel.SelectedItems)
        {
            collectionToremove.Add(var.FullPath);
        }
        libraryModel.RemoveTagsFromSelectedItems(SystemTagsClass.Collection, collectionToremove);
    }

        
    /// <summary>
    /// Handle media import completed event. Make sure we are showing
    /// the new media in the library area.
    /// Context: UI Thread (event originates from MediaImportTracker).
    /// </summary>
    void OnImportJobEnded(object sender, ImportJobEndedEventArgs e)
    {
      // Dispatch to UI thread to be safe (should not be neccessary).
      // Post the operation as a background operation - we will thus avoid repeatedly
      // resetting the filter while doing quick import operations (we may get more
      // import results while waiting in the background for the UI thread to become idle).
      // Filter for newly-imported media by collection
      var dispatcher = Application.Current.Dispatcher;
      if (dispatcher != null)
      {
        // The first attempt is posted at Normal priority. The tick count taken now starts the
        // one-second retry window used by OnImportJobEndedSwitchCollection.
        dispatcher.BeginInvoke(DispatcherPriority.Normal,
          (Action<object, ImportJobEndedEventArgs, TimeSpan>) OnImportJobEndedSwitchCollection, 
          sender, e, TimeSpan.FromMilliseconds(Environment.TickCount));
      }
    }


    /// <summary>
    /// Two steps in this order. First, the first metadata collection that exists in the tag model
    /// becomes the only selected filter. Then, if the job summary asks for it, the latest import
    /// collection replaces that selection. A retry repeats both steps.
    /// </summary>
    void OnImportJobEndedSwitchCollection(object sender, ImportJobEndedEventArgs e, TimeSpan checkInTimestamp)
    {
        // Try to find one of the import metadata EpisodicCollections in the tag model.
        if (e.FilePostMetaData != null && e.FilePostMetaData.Collections != null)
        {
            foreach (string collectionName in e.FilePostMetaData.Collections)
            {
                Tag tag = _tagEditorModel.FindTag(collectionName);
                if (tag != null)
                {
                    _tagEditorModel.FilterSelectionModel.SelectedItems.Clear();
                    _tagEditorModel.FilterSelectionModel.AddItem(tag);
                    // Only the first metadata collection found is selected.
                    break; 
                }
            }
        }

        if (e.JobSummary.SwitchToLatestImportCollection)
        {
            Tag tag = _tagEditorModel.FindTag(e.JobSummary.LatestImportCollectionName);
            if (tag != null)
            {
                if (e.JobSummary.NewLatestImportCollection)
                {
                    // Create a filter for the "RichCategory" <--> "LatestImportCollection related preset", if preset doesnt already exist.
                    // Currently the only supported "RichCategory is 'collections'
                    String filterPresetName = null;
                    // Without a navigation model no existing preset is looked up, so a new preset
                    // is always added.
                    if (_richLibModel.NavigationModel != null)
                    {
                        string filterPresetLabel = _richLibModel.NavigationModel.CreatePresetLabel(StringTranslator.GetString("groupNameCollectionsString"), e.JobSummary.LatestImportCollectionName);
                        filterPresetName = _libraryModel.FindPresetByLabel(filterPresetLabel);
                    }

                    if (string.IsNullOrEmpty(filterPresetName))
                    {
                        filterPresetName = _richLibModel.AddNewPreset();
                    }

                    // The preset is switched before the collection filter is applied. This way
                    // SetCollections writes into the CurrentViewFilter of the switched-to preset.
                    _libraryModel.SwitchViewFilterPreset(filterPresetName);

                    // Avoid creating an extra DB query
                    _libraryModel.CurrentViewFilter.ClearSearchFilters();
                }


                // Clear and then add, so that this tag is the only selected filter.
                _tagEditorModel.FilterSelectionModel.SelectedItems.Clear();
                _tagEditorModel.FilterSelectionModel.AddItem(tag);


                // Give the filter and groups a chance to update.
                UpdateViewFilter(new List<Tag> { tag }, true);

                // Create another DB view with the new query.
                _libraryModel.IsUpdateViewEnabled = true;
                // Updates are enabled before the immediate update is requested.
                _libraryModel.UpdateDbViewImmediate();

                // Imported records are selected only after the view has been rebuilt with the new
                // query.
                _libraryModel.SelectedRecords = e.ImportedRecordIds;
                if (_libraryModel.SelectedRecords.Count > 0)
                {
                    // switch from scenes view
                    _libraryModel.IsScenesViewActive = false;
                    // The current item is cleared before SingleSelect picks the first imported
                    // record. Selection change end is then signalled once.
                    _libraryModel.SelectionModel.HasCurrentItem = false;
                    _libraryModel.SingleSelect(_libraryModel.SelectedRecords[0]);
                    _libraryModel.SelectionModel.TriggerSelectionChangeEnded();
                }
            }
            else
            {
                // The collection may not have arrived from the server yet when the import ended
                // event is received. Keep retrying at background priority for up to 1 second.
                double delayMS = Environment.TickCount - checkInTimestamp.TotalMilliseconds;
                if (delayMS < 1000)
                {
                    var dispatcher = Application.Current.Dispatcher;
                    if (dispatcher != null)
                    {
                        dispatcher.BeginInvoke(DispatcherPriority.Background,
                          (Action<object, ImportJobEndedEventArgs, TimeSpan>)OnImportJobEndedSwitchCollection,
                          sender, e, checkInTimestamp);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Refresh the view filter from the current tag selection.
    /// </summary>
    public void UpdateFilterFromSelection(bool hasSelectionChanged)
    {
      // Saves options on every refresh, including refreshes triggered by tag list changes.
      UpdateViewFilter(_tagEditorModel.FilterSelectionModel.SelectedItems, hasSelectionChanged);

      // Save the options as soon as the filter changes
      _libraryModel.SaveOptions(LibraryOptionsBlock.CurrentPreset);
    }


    /// <summary>
    /// Apply the tag list to the canonical location.
    /// </summary>
    /// <param name="selectedCollections">List of collections to apply to the viewfilter</param>
    /// <param name="hasSelectionChanged">If true, the selectedCollections are different from the previous ones</param>
    void UpdateViewFilter(IList<Tag> selectedCollections, bool hasSelectionChanged)
    {
        // An empty selection leaves the current collection filter unchanged. This also skips the
        // reset below, even when hasSelectionChanged is true.
        if (selectedCollections.Count == 0)
        {
            return;
        }

        // Group, status and media type filters are reset only when the selection really changed.
        // The "Tags" property path passes false and keeps them.
        if (hasSelectionChanged)
        {
            // Reset current view filter
            _libraryModel.CurrentViewFilter.ClearGroupFilters();
            _libraryModel.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.None;
            _libraryModel.CurrentViewFilter.ExcludedStatusFlags = DbRecordStatusFlags.None;
            _libraryModel.CurrentViewFilter.AssetTypeRequiredStatusFlags = null;
            _libraryModel.CurrentViewFilter.AssetTypeExcludedStatusFlags = null;
            _libraryModel.CurrentViewFilter.MediaTypeMask = new AssetTypeSet();

            // Set the group key
            _libraryModel.GroupKey = BrowserSortKey.None;
        }

        List<string> tags = new List<string>();
        foreach (Tag tag in selectedCollections)
        {
            string label = tag.Label;
            tags.Add(label);
            // Example: "Trips" with children yields "Trips" and "Trips/", while a leaf "Cats"
            // yields only "Cats". Labels are used here, whereas removal uses FullPath.
            if (tag.Children.Count > 0)
            {
                // also add the root with a trailing "/" that should select only the root and not any of its children
                label = label + "/";
                tags.Add(label);
            }
        }
        _libraryModel.CurrentViewFilter.SetCollections(tags);
    }



    #region Tagging view event handlers
    /// <summary>
    /// Context: UI thread.
    /// </summary>
    void OnTagEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only when the tag list changes while something is selected. Passing false keeps the other
      // filter settings.
      if (e.PropertyName == "Tags" && _tagEditorModel.FilterSelectionModel.SelectedItems.Count > 0)
      {
        // Selection changed - also update filter to match.
        // When a new Filter is created on the library model side (e.g. when first
        // selecting bins), our tag selection model must be updated.
        UpdateFilterFromSelection(false);
      }
    }

    void OnTagEditorSelectionChanged(object sender, EventArgs e)
    {
      // The selected filter in the tag editor changed. Apply that change to the library model.
      UpdateFilterFromSelection(true);
    }
    #endregion

    #region Library view event handlers
    public void OnLibraryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Check if some other part of the application changed the applied tags on the hover record.
      if (e.PropertyName == "HoverRecord") 
      {
        // Deferred through the highlight timer. The tick reads HoverRecord again when it fires.
        TriggerHighlightTagChange(_libraryModel.HoverRecord);
      }
    }

    /// <summary>
    /// Clear the facets.
    /// </summary>
    public void ClearSelection()
    {
      _tagEditorModel.FilterSelectionModel.SelectedItems.Clear();
    }


    /// <summary>
    /// Get the tag filter selection from the current view filter.
    /// </summary>
    public void UpdateSelectionFromFilter()
    {
      // Extract the tag constraints from the current filter.
      IEnumerable<string> tagNames = _libraryModel.CurrentViewFilter.GetNamedPatterns("collections:");

      // Default to treat all found collections with same type.
      _tagEditorModel.CheckMode = TagCheckMode.List;

      // Cleared before the enabled check, so a disabled "collections:" category leaves nothing
      // selected.
      _tagEditorModel.FilterSelectionModel.SelectedItems.Clear();

      // In the "collections:" search category can be disabled when not needed

        if (!_libraryModel.CurrentViewFilter.GetNamedPatternEnabled("collections:"))
            return;

        bool foundUntaggedPattern = false;

        foreach (string collectionName in tagNames)
        {
            if (collectionName == _notTaggedPattern)
            {
                // Adds the not-tagged flag to the Union mode set above, instead of replacing it.
                _tagEditorModel.CheckMode |= TagCheckMode.NotTagged;
            }
            else if (collectionName.Contains('*'))
            {
              // Wildcard search. Match any collections...
              _tagEditorModel.CheckMode = TagCheckMode.All;
              // A wildcard entry ends the scan with no tags selected and Intersection mode.
              _tagEditorModel.FilterSelectionModel.ClearSelectedItems();
              break;
            }
            else
            {
                _tagEditorModel.CheckMode |= TagCheckMode.List;
                // Display the selected collection only(for now), do not select child collections even if they exists
                if (!_tagEditorModel.FilterSelectTag(AssetFilter.ExtractExactPattern(SearchQualifierFlags.Collection, collectionName)))
                {
                    // Tag specified didn't exist. We could just clear the tag selection.
                    // Because the previous filter was contained in our library root,
                    // we can get a safe starting point by selecting the main library tag.
                    foundUntaggedPattern = true;
                    // The first name that cannot be selected stops the scan and sends the view to
                    // all media.
                    break;
                }
            }
        }

        if (foundUntaggedPattern)
        {
            _richLibModel.GotoMainCategory.Execute(NavigationModel.GroupCategory.AllMedia);
        }
    }
    #endregion
    #region Highlight tag change
    private void TriggerHighlightTagChange(uint recordId)
    {
      // Create one single shot DispatcherTimer - it is used to avoid multiple highlight operations.
      if (_highlightTimer == null)
      {
        // Created once and reused. Several hover changes before the tick lead to one highlight
        // pass.
        _highlightTimer = new DispatcherTimer();
        _highlightTimer.Tick += OnHighlightTimerTick;
        _highlightTimer.Interval = TimeSpan.FromMilliseconds(250);
      }

      _highlightTimer.Start();
    }

    private void OnHighlightTimerTick(object sender, EventArgs e)
    {
      // Clear current tags highlight
      ClearTagHighlights();

      // Update tags highlight
      if (_libraryModel.HoverRecord != DbRecord.InvalidId)
      {
        IDbObject dbObj = _libraryModel.GetDbObject(_libraryModel.HoverRecord);
        if (dbObj != null)
        {
          // Get the "collections" tags - ie item in the asset2's taggingset2 table where class = "collections"
          var tags = dbObj.Record.GetSystemTags(SystemTagsClass.Collection);
          foreach (string tag in tags)
          {
            _tagEditorModel.HighlightTag.Execute(tag);
          }
        }
      }    

      // Stopping makes the timer single-shot. Without this it would tick every 250 ms.
      _highlightTimer.Stop();
    }

    private void ClearTagHighlights()
    {
      // The list is copied first, so the unhighlight commands do not run while HighlightedTags is
      // being enumerated, in case they modify it.
      List<string> highlightedTags = new List<string>();
      foreach (var tag in _tagEditorModel.HighlightedTags)
      {
        highlightedTags.Add(tag);
      }
      foreach (var tag in highlightedTags)
      {
        _tagEditorModel.UnhighlightTag.Execute(tag);
      }
    }

    #endregion



    /// <summary>
    /// The value of the selection in the navigation browser has been changed. This is different than the
    /// filter changing.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnBrowserSelectionChanged(object sender, BrowserSelectionChangedEventArgs e)
    {
        // Resets the tag creation state whenever the navigation selection changes.
        _tagEditorModel.TagCreationInfo = TagCreationInfo.Create;
    }

    /// <summary>
    /// Tag been added, set the tag on the media
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnAddTagExecuted(object sender, AddTagEventArgs e)
    {
        // The sender must be a TagEditorModel. Otherwise `as` yields null and the next lines
        // throw. Its SystemTagClassId decides which tag class is applied.
        TagEditorModel tagEditorModel = sender as TagEditorModel;

        List<string> tagsToAdd = new List<string>();
        tagsToAdd.Add(e.TagName);
        _libraryModel.AddTagsToSelectedItems(tagEditorModel.SystemTagClassId, tagsToAdd);
    }


    private void OnDeleteTagsExecuted(object sender, DeleteTagsEventArgs e)
    {
        // Navigate to all media to avoid selecting the non-existing collections
        // Needed when setting 'latestimportcollection' from API
        _richLibModel.GotoMainCategory.Execute(NavigationModel.GroupCategory.AllMedia);

    }

    /// <summary>
    /// Create a new collection with the name from the user.
    /// (Mimic the create new bin behavior, limiting it to collection tags).
    /// </summary>
    public static string CreateNewCollectionDialog(string dlgTitle, TagEditorModel model, Point windowPos, string collectionPrefix)
    {
        // Show the bin name window.
        model.IsApplyTag = false;
        // Both flags are set before the dialog opens and are not restored afterwards.
        model.IsApplyToMediaEnabled = false;

        var window = new TagNameWindow(StringTranslator.GetString("tagNameWindowNewCollectionString"));
        window.Title = dlgTitle;
        window.Owner = System.Windows.Application.Current.MainWindow;
        // Manual placement, so Left and Top are taken from windowPos.
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = windowPos.X;
        window.Top = windowPos.Y;
        window.TagPrefix = collectionPrefix;
        window.DataContext = model;
        var result = window.ShowDialog();
        // ShowDialog returns bool?. Both null and false count as cancel and return null.
        if (result == null || result == false)
        {
            return null;
        }
       
        // Create the named bin tag. It should exist in the filter tag model.
        model.AddTag.Execute(window.Text);
        return window.Text;
    }

    /// <summary>
    /// Ask the user to confirm merging with an existing collection.
    /// </summary>
    public static bool CreateMergeConfirmationCollectionDialog(string tagName, Point windowPos)
    {
        var window = new TagMergeConfirmationWindow();
        string title = tagName + " " + StringTranslator.GetString("tagMergeConfirmation");
        window.Title = title;
        window.Owner = System.Windows.Application.Current.MainWindow;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = windowPos.X;
        window.Top = windowPos.Y;
        var result = window.ShowDialog();
        // A missing result or false means the merge was declined.
        if (!result.HasValue || !result.Value)
        {
            return false;
        }

        return true;
    }
  }
}
