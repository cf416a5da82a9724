namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents.MediaBrowser;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Xunit;

    /// <summary>
    /// The media library (part 024) on the engine stand-in's asset database, with the command
    /// registry, the asset watcher service (its import) and the licence handler as the program's start
    /// joins them.
    /// </summary>
    [Collection("Engine")]
    public class MediaBrowserTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = TestSetup.NewFolder("library");
        private readonly IAssetDb _db;
        private readonly List<MediaLibraryModel> _libraries = new List<MediaLibraryModel>();
        private ISettings _settings;

        public MediaBrowserTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.TaltaNia.AssetWatcherService.AssetWatcherServiceRegistration,"));
            _db = PublicInterface.Get<IAssetDb>();
            // As PixieHandlerRegistration starts the licence handler (the rest of its Init needs
            // WPF); with no licence every feature is off.
            PixieHandlerRegistration.StartHandler();
        }

        public void Dispose()
        {
            // The libraries' back ends shut down as the libraries shut them down (a library's own
            // Shutdown first unregisters it from WPF's test automation, which doesn't load here): the
            // last takes the shared back end off the database, whose listeners the next start drops.
            foreach (MediaLibraryModel library in _libraries)
                Assert.True(library.FindModel(BackEndType).Shutdown());
            PublicInterface.Revoke<IPixieHandler>(PixieHandler.Instance);
            PublicInterface.Revoke<IPixieHelper>(PixieHelper.Instance);
            TestSetup.ShutDown(_host);
            Directory.Delete(_folder, true);
            if (_settings != null)
                PublicInterface.Revoke(_settings);
        }

        private DbFileRecord AddPicture(string name)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, name);
            DbFileRecord record = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture"), path);
            Assert.True(_db.AddRecord(record));
            return record;
        }

        private MediaLibraryModel NewLibrary()
        {
            MediaLibraryModel library = new MediaLibraryModel();
            _libraries.Add(library);
            library.CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Library", true, null);
            library.IsUpdateViewEnabled = true;
            library.UpdateViewImmediate(true);
            return library;
        }

        [Fact]
        public void TheLibraryListsTheAssetsAndTagsAndRatesTheSelectedOnes()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();

            Assert.Equal(new[] { beach.Id, dive.Id }, View(library));

            library.SelectedRecords = new List<uint> { dive.Id };
            library.AddTagsToSelectedItems(new List<string> { "Sea" });
            library.ApplyRatingToSelectedItems(4);

            DbRecord tagged = library.GetDbObject(dive.Id).Record;
            Assert.Equal(new[] { "Sea" }, tagged.Tags.ToArray());
            Assert.Equal(4, tagged.Rating);
            Assert.Empty(library.GetDbObject(beach.Id).Record.Tags);
            Assert.Contains("Sea", PublicInterface.Get<IAssetDbQuery>().Tags);
        }

        /// <summary>
        /// The library's inspector at the detail its view sets (AssetInspectorViewControl.OnLoaded)
        /// shows the selected item's properties; its rating, edited there, rates the item.
        /// </summary>
        [Fact]
        public void TheInspectorShowsTheSelectedItemAndRatesIt()
        {
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            library.InspectorModel.Detail = AssetInspectorLevelOfDetail.Essentials;

            library.SelectedRecords = new List<uint> { dive.Id };
            ValuePropertyBag bag = library.InspectorModel.PropertyBag;
            Assert.Equal("dive.jpg", bag.GetProperty<ValuePropertyString>("Title").Value);
            ValuePropertyInt rating = bag.GetProperty<ValuePropertyInt>("Rating");
            Assert.True(rating.Enabled);

            rating.Value = 3;
            Assert.Equal(3, library.GetDbObject(dive.Id).Record.Rating);
        }

        /// <summary>
        /// The records of the view that the library's (internal) back end queried, in the order of
        /// their ids; the shown view copies it through the UI dispatcher.
        /// </summary>
        private static uint[] View(MediaLibraryModel library)
        {
            library.UpdateViewImmediate(true);
            return CurrentView(library);
        }

        /// <summary>
        /// The records of the back end's view as they stand, without a query.
        /// </summary>
        private static uint[] CurrentView(MediaLibraryModel library)
        {
            IModel backEnd = library.FindModel(BackEndType);
            return ((List<uint>)BackEndType.GetProperty("CurrentView").GetValue(backEnd)).OrderBy(id => id).ToArray();
        }

        /// <summary>
        /// A record that the database gets after a library turns its view updates on and before
        /// its first query (RichLibraryModel.IsActive runs one after the other on the UI thread,
        /// while the watch folders' scan thread imports at the start) is inserted into its view.
        /// </summary>
        [Fact]
        public void ARecordAddedBeforeTheLibrarysFirstQueryIsListed()
        {
            MediaLibraryModel library = new MediaLibraryModel();
            _libraries.Add(library);
            library.IsUpdateViewEnabled = true;
            DbFileRecord beach = AddPicture("beach.jpg");

            Assert.Equal(new[] { beach.Id }, CurrentView(library));
        }

        private static readonly Type BackEndType = typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.MediaBrowserBackEnd", true);

        [Fact]
        public void SearchingListsTheRecordsWhoseNameTagOrCollectionHoldsTheWord()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            DbFileRecord trip = AddPicture("trip.jpg");
            DbFileRecord sea = AddPicture("sea.jpg");
            MediaLibraryModel library = NewLibrary();
            library.SelectedRecords = new List<uint> { dive.Id };
            library.AddTagsToSelectedItems(new List<string> { "Beachball" });
            DbRecord collected = library.GetDbObject(trip.Id).Record;
            collected.GetSystemTagList(SystemTagsClass.Collection).Add("Beach days");
            _db.UpdateRecord(collected);

            library.CurrentViewFilter.SearchPattern = "beach";
            Assert.Equal(new[] { beach.Id, dive.Id, trip.Id }, View(library));
            library.CurrentViewFilter.SearchPattern = "";
            Assert.Equal(new[] { beach.Id, dive.Id, trip.Id, sea.Id }, View(library));
        }

        private static MTime ClipIn(MediaLibraryModel library, uint scene)
        {
            MTime clipIn, clipOut;
            Assert.True(library.GetSubRecordClipInOut((DbSubRecord)library.GetDbObject(scene).Record, out clipIn, out clipOut));
            return clipIn;
        }

        /// <summary>
        /// The headers of an AVI file of one video stream (no frames), which name its frame count
        /// and frame length.
        /// </summary>
        private static byte[] Avi(int frames, int microsecondsPerFrame)
        {
            MemoryStream bytes = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(bytes);
            Action<string, int[]> chunk = (id, fields) => { writer.Write(id.ToCharArray()); foreach (int field in fields) writer.Write(field); };
            chunk("RIFF", new[] { 4 + 12 + 64 + 12 + 64 + 48 });
            chunk("AVI LIST", new[] { 4 + 64 + 12 + 64 + 48 });
            chunk("hdrlavih", new[] { 56, microsecondsPerFrame, 0, 0, 0, frames, 0, 1, 0, 64, 48, 0, 0, 0, 0 });
            chunk("LIST", new[] { 4 + 64 + 48 });
            chunk("strlstrh", new[] { 56 });
            chunk("vids", new[] { 0, 0, 0, 0, microsecondsPerFrame, 1000000, 0, frames, 0, 0, 0, 0, 0 });
            chunk("strf", new[] { 40, 40, 64, 48, 1 | 24 << 16, 0, 0, 0, 0, 0, 0 });
            return bytes.ToArray();
        }

        [Fact]
        public void ScenesDetectedByIntervalInAnImportedVideoShowInTheScenesViewAndCanBeSplitAndCombined()
        {
            // Thirty seconds of 25 frames a second, imported as the watch folders and the import
            // commands import a file.
            string path = Path.Combine(_folder, "dive.avi");
            File.WriteAllBytes(path, Avi(750, 40000));
            DbFileRecord video = null;
            Assert.True(PublicInterface.Get<Braveren.TaltaNia.AssetWatcherService.IAssetDbImport>().ImportFile(path, false, ref video));
            Assert.Equal(30.0, (double)video.Duration, 6);
            Assert.Equal(0.04, (double)video.FrameLength, 6);
            MediaLibraryModel library = NewLibrary();
            // The model behind the scene detection window (internal to the library), as its item
            // action makes it.
            Type detectionType = typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.SceneDetectionModel", true);
            object detection = Activator.CreateInstance(detectionType, library, (IList<IDbObject>)new List<IDbObject> { library.GetDbObject(video.Id) });
            detectionType.GetProperty("DetectionType").SetValue(detection, SceneDetectionType.Interval);
            detectionType.GetProperty("TimeIntervalSeconds").SetValue(detection, 10.0);
            Call(detection, "DetectScenes");
            Assert.Equal("AllSucceeded", detectionType.GetProperty("DetectionEndedWithReason").GetValue(detection).ToString());

            library.SelectedRecords = new List<uint> { video.Id };
            library.IsScenesViewActive = true;
            uint[] scenes = View(library);
            Assert.Equal(new[] { 0.0, 10.0, 20.0 }, scenes.Select(id => (double)ClipIn(library, id)).ToArray());

            IAssetDbSplitSubClipCmd split = library.CreateCommand<IAssetDbSplitSubClipCmd>();
            split.Record = library.GetDbObject(scenes[1]).Record;
            split.SplitTime = 15;
            library.CommandSequence.Execute(split);
            Assert.Equal(15.0, (double)ClipIn(library, split.NewRecord.Id));
            Assert.Equal(4, View(library).Length);

            IAssetDbCombineSubClipsCmd combine = library.CreateCommand<IAssetDbCombineSubClipsCmd>();
            combine.Records.Add(library.GetDbObject(scenes[1]).Record);
            combine.Records.Add(split.NewRecord);
            library.CommandSequence.Execute(combine);
            Assert.Equal(scenes, View(library));
            MTime clipIn, clipOut;
            library.GetSubRecordClipInOut((DbSubRecord)library.GetDbObject(scenes[1]).Record, out clipIn, out clipOut);
            Assert.Equal(20.0, (double)clipOut);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method).Invoke(target, args);
        }

        [Fact]
        public void TheRelinkModelTakesAMovedFileAndFindsTheFilesMovedWithIt()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            string moved = Path.Combine(_folder, "moved");
            Directory.CreateDirectory(moved);
            File.Move(beach.FullPath, Path.Combine(moved, "beach.jpg"));
            File.Move(dive.FullPath, Path.Combine(moved, "dive.jpg"));
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            // The model behind the relink dialogs (internal to the library).
            object relink = Activator.CreateInstance(typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.RelinkMissingMediaModel", true), true);
            Call(relink, "AddMissingMedia", (object)new[] { query.GetDbObject(beach.Id), query.GetDbObject(dive.Id) });

            Assert.False((bool)Call(relink, "RelinkMedia", beach, Path.Combine(_folder, "beach.mp4")));
            Assert.True((bool)Call(relink, "RelinkMedia", beach, Path.Combine(moved, "beach.jpg")));

            IDictionary<DbRecord, string> relinked = (IDictionary<DbRecord, string>)relink.GetType().GetProperty("RelinkedMediaObjects").GetValue(relink);
            Assert.Equal(new[] { Path.Combine(moved, "beach.jpg"), Path.Combine(moved, "dive.jpg") }, relinked.Values.OrderBy(p => p).ToArray());
            Assert.False((bool)Call(relink, "Contains", dive));
        }

        [Fact]
        public void DeletingItemsWithTheirFilesRemovesRecordsAndFiles()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            // The model behind the delete dialog (internal to the library), as its item action joins it.
            object delete = Activator.CreateInstance(typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.DeleteItemsModel", true),
                (IList<IDbObject>)new List<IDbObject> { library.GetDbObject(dive.Id) });
            ((CommandEnabledModel)delete).CommandSequence = library.CommandSequence;
            delete.GetType().GetProperty("DeleteFiles").SetValue(delete, true);

            Assert.True((bool)Call(delete, "ApplyChanges"));
            Assert.False(File.Exists(dive.FullPath));
            Assert.Null(PublicInterface.Get<IAssetDbQuery>().GetDbObject(dive.Id));
            Assert.NotNull(PublicInterface.Get<IAssetDbQuery>().GetDbObject(beach.Id));
        }

        [Fact]
        public void ATagNameIsTrimmedAndMustBeNeitherEmptyNorTooLong()
        {
            string name = "  Sea ";
            Assert.Equal(TagValidationResult.Ok, Tag.ValidateTagName(ref name));
            Assert.Equal("Sea", name);
            name = "   ";
            Assert.Equal(TagValidationResult.EmptyName, Tag.ValidateTagName(ref name));
            name = new string('x', Tag.MaxLength + 1);
            Assert.Equal(TagValidationResult.TooLongName, Tag.ValidateTagName(ref name));
        }

        /// <summary>
        /// The library shows a whole category (NavigationModel.InitFilterFromCategory, also as the
        /// library starts): a tree of the category, built and read as the navigation builds it,
        /// drops its selection, and the preset takes the category's label without an icon, in the
        /// program's settings, which refuse an empty string.
        /// </summary>
        [Fact]
        public void ShowingAWholeCategoryClearsItsTreesSelectionAndLabelsThePreset()
        {
            MediaLibraryModel library = NewStoredLibrary();
            GroupTreeModel tree = NewTree(library);
            tree.RootNode.IsSelected = true;

            tree.ClearSelection();
            library.SetCurrentViewFilterPreset("All media", null, "AllMedia");

            Assert.Empty(tree.SelectedGroups);
            Assert.Equal("All media", library.CurrentViewFilterPresetLabel);
        }

        /// <summary>
        /// A library that keeps its state in the settings, published as the program's start
        /// publishes them (revoked as the test ends).
        /// </summary>
        private MediaLibraryModel NewStoredLibrary()
        {
            _settings = MemorySettings.Create();
            PublicInterface.Publish<ISettings>(_settings);
            MediaLibraryModel library = NewLibrary();
            // A category of its own: the group trees keep the settings published as the first was
            // made, with what other tests' trees stored in them.
            library.SettingsCategory = "MediaLibrary2" + Path.GetFileName(_folder);
            library.UseStoredSettings = true;
            return library;
        }

        /// <summary>
        /// The library's tree of pictures, built and read as the navigation builds it
        /// (NavigationModel.AddCategory, InitFromSettings).
        /// </summary>
        private static GroupTreeModel NewTree(MediaLibraryModel library, string type = "Picture", bool isFileBased = true)
        {
            // Windows' shell, which names the special folders, is not here: no folder is special,
            // so a node shows its own name.
            FieldInfo specialFolders = typeof(FilePathHelper).GetField("_specialFolders", BindingFlags.NonPublic | BindingFlags.Static);
            specialFolders.SetValue(null, Activator.CreateInstance(specialFolders.FieldType));
            GroupTreeModel tree = new GroupTreeModel(library, type);
            tree.IsTreeTrimmed = true;
            tree.Filter = new CustomFilterDescription(new AssetTypeSet(type, PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(type)), null);
            tree.IsFileBased = isFileBased;
            tree.Initialize(new MVCInfo());
            tree.InitFromLibrarySettings(library.CurrentViewFilterPreset.Name);
            return tree;
        }

        /// <summary>
        /// Grouped by rating, the tree has a node of each rating; checking one (as its check box
        /// does) shows just the items of that rating, not those rated above or below it.
        /// </summary>
        [Fact]
        public void SelectingARatingNodeOfTheGroupTreeShowsJustThatRatingsItems()
        {
            AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            DbFileRecord sea = AddPicture("sea.jpg");
            MediaLibraryModel library = NewStoredLibrary();
            library.SelectedRecords = new List<uint> { dive.Id };
            library.ApplyRatingToSelectedItems(2);
            library.SelectedRecords = new List<uint> { sea.Id };
            library.ApplyRatingToSelectedItems(4);
            GroupTreeModel tree = NewTree(library);

            tree.GroupKey = BrowserSortKey.Rating;
            Assert.Equal(new[] { "0", "2", "4" }, tree.RootNode.Children.Select(node => node.Name).ToArray());
            ((GroupTreeNode)tree.RootNode.Children[1]).IsSelected = true;

            Assert.Equal(new[] { dive.Id }, View(library));
        }

        /// <summary>
        /// Grouping by creation date is stored, and the tree of the library's next start reads it
        /// back; a day of it shows just the items created that day.
        /// </summary>
        [Fact]
        public void TheGroupTreeKeepsTheCreationDateGroupingOverARestart()
        {
            AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewStoredLibrary();
            DbRecord created = library.GetDbObject(dive.Id).Record;
            created.CreationTime = new DateTime(2024, 3, 15, 9, 0, 0);
            _db.UpdateRecord(created);
            NewTree(library).GroupKey = BrowserSortKey.CreationDate;

            GroupTreeModel restarted = NewTree(library);
            Assert.Equal(BrowserSortKey.CreationDate, restarted.GroupKey);
            restarted.SelectGroup("2024/03/15");

            Assert.Equal(new[] { dive.Id }, View(library));
        }

        /// <summary>
        /// A folder tree shows the folders that hold the items, the common path above them left
        /// out; the tree of records without files (effects) shows their effect groups, marked to
        /// come before folders.
        /// </summary>
        [Fact]
        public void TheFolderTreeShowsTheItemsFoldersAndTheEffectsTreeTheirGroups()
        {
            uint picture = PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture");
            foreach (string path in new[] { "C:/Users/me/Pictures/Holiday/beach.jpg", "C:/Users/me/Pictures/Work/desk.jpg" })
                Assert.True(_db.AddRecord(new DbFileRecord(picture, path)));
            DbFxRecord fade = new DbFxRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Transition"), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), "Fade");
            fade.DisplayGroupName = "Flip";
            Assert.True(_db.AddRecord(fade));
            MediaLibraryModel library = NewStoredLibrary();

            Assert.Equal(new[] { "Holiday", "Work" }, NewTree(library).RootNode.Children.Select(node => node.Name).ToArray());
            Assert.Equal(new[] { "*Flip" }, NewTree(library, "Transition", false).RootNode.Children.Select(node => node.Name).ToArray());
        }

        /// <summary>
        /// A search is kept in the history as the search box is left, and picking it from the
        /// history (as the box's menu does) shows its items again.
        /// </summary>
        [Fact]
        public void ARecentSearchCanBePickedAgainFromTheHistory()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            library.CurrentViewFilter.SearchPattern = "beach";
            library.AddCurrentSearchPatternToHistory();
            library.CurrentViewFilter.SearchPattern = "";

            library.CurrentViewFilter.SearchPattern = library.SearchPatternHistory.Single();

            Assert.Equal(new[] { beach.Id }, View(library));
        }

        /// <summary>
        /// An offline item's menu (GetRegisteredActions, as ActionMenuBuilder fills it) keeps the
        /// file actions that apply to an item not in use: Find missing file... and Delete.
        /// </summary>
        [Fact]
        public void AnOfflineItemsMenuOffersFindMissingFileAndDelete()
        {
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            // As 023's registration publishes the relink action's linked tooltip, and 024's
            // RichLibraryView registers the file actions.
            ClassTypeImplementingInterface.Publish<ILinkedToolTip>(Type.GetType("Braveren.NGStudio.EditorComponents.Util.LinkedToolTipHolder, X_EditorComponentsUtil", true));
            Type actionsType = typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.FileOperationItemActions", true);
            actionsType.GetMethod("RegisterActions").Invoke(Activator.CreateInstance(actionsType), new object[] { library });
            DbRecord offline = library.GetDbObject(dive.Id).Record;
            offline.StatusFlags |= DbRecordStatusFlags.Offline;
            _db.UpdateRecord(offline);
            library.SelectedRecords = new List<uint> { dive.Id };

            string[] labels = library.GetRegisteredActions(dive.Id).Select(action => action.Label).ToArray();

            Assert.Equal(new[] { StringTranslator.GetString("relinkMediaString"), StringTranslator.GetString("deleteSelectedString") }, labels);
        }

        /// <summary>
        /// The inspector at Standard detail, at which Show info's view (AssetInspectorViewFactory's
        /// Expert view) shows it, shows the selected item's comment, path and size.
        /// </summary>
        [Fact]
        public void TheInspectorAtShowInfosDetailShowsTheItemsCommentPathAndSize()
        {
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            DbRecord commented = library.GetDbObject(dive.Id).Record;
            commented.Comment = "reef";
            _db.UpdateRecord(commented);
            library.SelectedRecords = new List<uint> { dive.Id };

            library.InspectorModel.Detail = AssetInspectorLevelOfDetail.Standard;

            ValuePropertyBag bag = library.InspectorModel.PropertyBag;
            Assert.Equal("reef", bag.GetProperty<ValuePropertyString>("Comment").Value);
            Assert.Equal(dive.FullPath, bag.GetProperty<ValuePropertyLabel>("Path").Value);
            Assert.Equal(dive.FileSize.ToString(), bag.GetProperty<ValuePropertyLabel>("Size").Value);
        }

        /// <summary>
        /// Sorted by the Creation time column (its header sets the column's key), the items are
        /// listed by the time they were created; grouped by creation date, a day's items follow the
        /// chosen order (descending: the day's 20:00 item before its 10:00 one).
        /// </summary>
        [Fact]
        public void TheCreationTimeColumnSortsTheItemsByTheirCreationTimeWithinTheirDay()
        {
            DbFileRecord morning = AddPicture("beach.jpg");
            DbFileRecord evening = AddPicture("dive.jpg");
            DbFileRecord older = AddPicture("reef.jpg");
            MediaLibraryModel library = NewLibrary();
            foreach (DbFileRecord record in new[] { morning, evening, older })
            {
                DbRecord created = library.GetDbObject(record.Id).Record;
                created.CreationTime = record == older ? new DateTime(2020, 1, 1) : new DateTime(2024, 3, 15, record == morning ? 10 : 20, 0, 0);
                _db.UpdateRecord(created);
            }
            Func<List<uint>> listed = () => (List<uint>)BackEndType.GetProperty("CurrentView").GetValue(library.FindModel(BackEndType));

            library.SortKey = new CreationTimeColumnModel().SortKey;
            library.UpdateViewImmediate(true);
            Assert.Equal(new[] { older.Id, morning.Id, evening.Id }, listed());

            library.GroupKey = BrowserSortKey.CreationDate;
            library.SortOrder = System.ComponentModel.ListSortDirection.Descending;
            library.UpdateViewImmediate(true);
            Assert.Equal(new[] { older.Id, evening.Id, morning.Id }, listed());
        }

        /// <summary>
        /// A word in double quotes is searched for as it stands, even where it is an operator
        /// (SearchExpressionParser): "and" lists the items whose name holds it.
        /// </summary>
        [Fact]
        public void AQuotedOperatorWordIsSearchedForAsAWord()
        {
            DbFileRecord sand = AddPicture("sand.jpg");
            AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();

            library.CurrentViewFilter.SearchPattern = "\"and\"";

            Assert.Equal(new[] { sand.Id }, View(library));
        }

        /// <summary>
        /// Copying a filter (as a preset is switched to) takes its tag group's conjunction, though
        /// the group names the same tags: any of Sea and Reef lists both items again.
        /// </summary>
        [Fact]
        public void CopyingAFilterTakesItsTagMatchModeForTheSameTags()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            library.SelectedRecords = new List<uint> { beach.Id };
            library.AddTagsToSelectedItems(new List<string> { "Sea" });
            library.SelectedRecords = new List<uint> { dive.Id };
            library.AddTagsToSelectedItems(new List<string> { "Reef" });
            AssetFilter anyTag = new AssetFilter();
            anyTag.SetTags(new List<string> { "Sea", "Reef" }, TagFilterMode.Any);
            library.CurrentViewFilter.SetTags(new List<string> { "Sea", "Reef" }, TagFilterMode.All);
            Assert.Empty(View(library));

            library.CurrentViewFilter.CopyFrom(anyTag);

            Assert.Equal(new[] { beach.Id, dive.Id }, View(library));
        }

        /// <summary>
        /// The tag panel highlights a tag (as hovering an item that carries it does) and takes the
        /// highlight off again.
        /// </summary>
        [Fact]
        public void ATagIsHighlightedAndUnhighlighted()
        {
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            library.SelectedRecords = new List<uint> { dive.Id };
            library.AddTagsToSelectedItems(new List<string> { "Sea" });
            TagEditorModel tags = new TagEditorModel();
            tags.Initialize();

            tags.HighlightTag.Execute("Sea");
            Assert.Equal(new[] { "Sea" }, tags.HighlightedTags.ToArray());
            tags.UnhighlightTag.Execute("Sea");
            Assert.Empty(tags.HighlightedTags);
        }
    }
}
