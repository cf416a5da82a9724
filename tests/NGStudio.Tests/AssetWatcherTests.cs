/*
 * Runs the asset watcher, asset database and effect services inside a host of started extenders,
 * then checks what they do with a temporary watch folder and with records added directly. Each
 * test gets its own folder, in-memory settings and host; the constructor publishes the shared
 * services before the host starts and resolves the interfaces afterwards, and Dispose undoes this
 * in reverse. Tests that need file events call WatchFolder first, then create or delete files and
 * wait on reported watcher activities. Results are read back through the query interface by file
 * path or by asset type.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.AssetWatcherService;
    using Xunit;

    /// <summary>
    /// The asset watcher service (parts 020, 031, 001, 017), started with the engine stand-in as
    /// the program's start joins them, on a watch folder made for the test.
    /// </summary>
    [Collection("Engine")]
    public class AssetWatcherTests : IDisposable
    {
        /// <summary>
        /// A new host per test; Dispose shuts it down before the folder it watched is deleted.
        /// </summary>
        private readonly ExtenderHost _host = new ExtenderHost();
        /// <summary>
        /// A fresh folder per test, deleted with its contents in Dispose, so files never carry over
        /// between tests.
        /// </summary>
        private readonly string _folder = TestSetup.NewFolder("watcher");
        private readonly WatcherActivities _activities;
        private readonly IAssetWatcherService _service;
        private readonly IAssetDbImport _importer;
        private readonly IAssetDbQuery _query;
        /// <summary>
        /// In-memory settings, published in the constructor and revoked in Dispose so the next test
        /// can publish its own.
        /// </summary>
        private readonly ISettings _settings = MemorySettings.Create();

        public AssetWatcherTests()
        {
            // Both services are published before the host starts the extenders, so an extender
            // looking them up while starting finds them.
            PublicInterface.Publish<IStatistics>(new DesktopNS.Statistics());
            PublicInterface.Publish<ISettings>(_settings);
            // Services are only looked up after Start, once the extenders have published them.
            _host.Start(TestSetup.ExtendersOf(TestSetup.Engine, TestSetup.AssetWatcher));
            _service = PublicInterface.Get<IAssetWatcherService>();
            _importer = PublicInterface.Get<IAssetDbImport>();
            _query = PublicInterface.Get<IAssetDbQuery>();
            // Built on the service, so activities are collected from the start of each test.
            _activities = new WatcherActivities(_service);
        }

        public void Dispose()
        {
            // The host goes down first, so no watcher still holds or scans the folder when it is
            // deleted below.
            TestSetup.ShutDown(_host);
            PublicInterface.Revoke(_settings);
            Directory.Delete(_folder, true);
        }

        private string NewFile(string name)
        {
            string path = Path.Combine(_folder, name);
            // The file's content is its own name, so each created file is non-empty.
            File.WriteAllText(path, name);
            return path;
        }

        private DbFileRecord Record(string path)
        {
            uint id;
            // Looks the record up by its path key; a path with no record gives null, which later
            // asserts turn into a failure.
            return _query.FindRecord(new DbFileRecordKeyPattern(path), out id) ? (DbFileRecord)_query.GetDbObject(id).Record : null;
        }

        /// <summary>
        /// Adds the folder to the watch folders and starts watching again, as the watch folder
        /// settings do, once the service has started its watchers.
        /// </summary>
        private void WatchFolder()
        {
            // Polls every 20 ms for up to 10 seconds; if the service never runs, the loop ends
            // anyway and the AddFolder assert below reports the failure.
            for (DateTime end = DateTime.Now.AddSeconds(10); !_service.IsRunning && DateTime.Now < end; )
                System.Threading.Thread.Sleep(20);
            IFolderWatcher watcher = (IFolderWatcher)_service.GetWatcherByName("watchfolders");
            // Watches subfolders too and accepts every media kind; AddFolder must report no error.
            Assert.Equal(FolderWatcherError.None, watcher.AddFolder(_folder, FolderWatcherOptions.Recursive | FolderWatcherOptions.WatchAllMediaFiles));
            // Adding the folder alone is not enough: the watcher is restarted so the new folder is
            // scanned and watched.
            watcher.Start(AssetWatcherStartupMode.Normal);
        }

        [Fact]
        public void MediaFilesOfAWatchFolderAreImportedIntoTheAssetDbAndReported()
        {
            ConcurrentQueue<ImportFileStage> stages = new ConcurrentQueue<ImportFileStage>();
            // Subscribed before the folder is watched, so no stage of either import is missed.
            _importer.ImportStatusChanged += (sender, e) => stages.Enqueue(e.Stage);
            string beach = NewFile("beach.jpg");

            WatchFolder();
            // beach.jpg exists before watching and is found by the start scan; dive.mp4 is created
            // afterwards and comes in as a live change.
            _activities.WaitFor(AssetWatcherActivity.AssetAdded, beach);
            string dive = NewFile("dive.mp4");
            _activities.WaitFor(AssetWatcherActivity.AssetAdded, dive);

            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            Assert.Equal(types.GetTypeIdByName("Picture"), Record(beach).AssetType);
            Assert.Equal(types.GetTypeIdByName("Video"), Record(dive).AssetType);
            // The video's import is complete: neither the Pending nor the ContentUpdated flag is
            // left.
            Assert.Equal(DbRecordStatusFlags.None, Record(dive).StatusFlags & (DbRecordStatusFlags.Pending | DbRecordStatusFlags.ContentUpdated));
            // Distinct keeps the order in which each stage first appears, so this checks both the
            // set of stages and their first order across the two imports.
            Assert.Equal(new[] { ImportFileStage.CheckingChanges, ImportFileStage.Adding, ImportFileStage.Updating, ImportFileStage.Finished },
                stages.Distinct().ToArray());
            Assert.Equal(AssetDbImportCheckResult.DbEntryExists | AssetDbImportCheckResult.FileExists, _importer.IsFileAlreadyImported(dive, false));
        }

        [Fact]
        public void AFileThatVanishesKeepsItsRecordOffline()
        {
            WatchFolder();
            string beach = NewFile("beach.jpg");
            _activities.WaitFor(AssetWatcherActivity.AssetAdded, beach);

            // Deleting the file is reported as a removal followed by an update of the same path,
            // and the record stays.
            File.Delete(beach);
            _activities.WaitFor(AssetWatcherActivity.AssetRemoved, beach);
            _activities.WaitFor(AssetWatcherActivity.AssetUpdated, beach);
            // The kept record is marked Offline instead of being removed.
            Assert.Equal(DbRecordStatusFlags.Offline, Record(beach).StatusFlags & DbRecordStatusFlags.Offline);
            // The record exists but the file does not, so FileExists is missing from the result.
            Assert.Equal(AssetDbImportCheckResult.DbEntryExists, _importer.IsFileAlreadyImported(beach, false));
            DbFileRecord record = null;
            // Importing a missing file fails; record is passed by ref and stays as it was.
            Assert.False(_importer.ImportFile(beach, false, ref record));

            // The file comes back as it was: its record is online again, and so reported.
            BlockingCollection<AssetDbChangedEventArgs> online = new BlockingCollection<AssetDbChangedEventArgs>();
            // Subscribed before the file comes back, so the Online change cannot be missed.
            _query.AssetDbChanged += (sender, e) => { if (e.Action == AssetDbChangedAction.Online) online.Add(e); };
            string kept = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllText(kept, "beach.jpg");
            // The returned file gets the record's modification time, so it matches the stored
            // record and is taken as the same file coming back.
            File.SetLastWriteTime(kept, Record(beach).ModificationTime);
            File.Move(kept, beach);
            // With the file back the same import now succeeds and fills record through the ref
            // parameter.
            Assert.True(_importer.ImportFile(beach, false, ref record));
            AssetDbChangedEventArgs change;
            // Waits up to 10 seconds for the change; it must name exactly the returned record.
            Assert.True(online.TryTake(out change, 10000));
            Assert.Equal(new[] { record.Id }, change.RecordIds.ToArray());
            Assert.Equal(DbRecordStatusFlags.None, Record(beach).StatusFlags & DbRecordStatusFlags.Offline);
        }

        /// <summary>
        /// Keeps the description of the thumbnail pixels it is given.
        /// </summary>
        private class ThumbnailTarget : ICacheDataTarget
        {
            /// <summary>
            /// Stays null until a thumbnail arrives through the pointer overload; the byte-array
            /// overload refuses the data.
            /// </summary>
            public ThumbnailBufferDescription Description;
            public CacheItemCreationHints CreationHints { get { return CacheItemCreationHints.PreferDataAsPointer; } }
            public bool NotifyNewRequest(ICacheRequest request) { return true; }
            public bool Create(ICacheRequest request, IntPtr buffer, object bufferDesc) { Description = (ThumbnailBufferDescription)bufferDesc; return true; }
            public bool Create(ICacheRequest request, byte[] buffer, object bufferDesc) { return false; }
        }

        [Fact]
        public void AFolderAddedAndStartedReportsEachFileEventOnce()
        {
            ConcurrentQueue<string> removed = new ConcurrentQueue<string>();
            // Collects every removal reported, so a duplicate event would show up as a second
            // entry.
            _service.WatcherActivity += (sender, e) => { if (e.Activity == AssetWatcherActivity.AssetRemoved) removed.Enqueue(e.AssetDescription); };
            WatchFolder();
            string beach = NewFile("beach.jpg");
            _activities.WaitFor(AssetWatcherActivity.AssetAdded, beach);

            File.Delete(beach);
            _activities.WaitFor(AssetWatcherActivity.AssetUpdated, beach);
            // The one-second pause gives a late duplicate removal time to arrive before the queue
            // is compared.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(new[] { beach }, removed.ToArray());
        }

        [Fact]
        public void TheThumbnailCreatorHasTheThumbnailOfANewPictureMadeFromItsFile()
        {
            // The picture is 200 by 100 pixels, a 2:1 ratio, and is added to the database
            // directly, not through the watcher.
            string beach = Path.Combine(_folder, "beach.png");
            using (System.Drawing.Bitmap picture = new System.Drawing.Bitmap(200, 100))
                picture.Save(beach, System.Drawing.Imaging.ImageFormat.Png);
            DbFileRecord record = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture"), beach);
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));

            // The creator asks for the 64 x 64 thumbnail of each new record; once it has, the
            // thumbnail is there without being made again.
            ImageParameters size = new ImageParameters { Width = 64, Height = 64 };
            ThumbnailTarget cached = new ThumbnailTarget();
            // Up to 100 tries 100 ms apart; GetCachedOnly only reads the cache, so the test never
            // makes the 64 x 64 thumbnail itself.
            for (int wait = 0; wait < 100 && cached.Description == null; wait++)
            {
                System.Threading.Thread.Sleep(100);
                _query.GetDbObject(record.Id).GetImage(cached, size, ThumbnailRequestOptions.GetCachedOnly, null);
            }
            // A 2:1 picture fitted into 64 x 64 gives 64 x 32 pixels at 32 bits each; if no
            // thumbnail came, Description is null and this line throws.
            Assert.Equal(new[] { 64, 32, 32 }, new[] { cached.Description.PixelWidth, cached.Description.PixelHeight, cached.Description.BitsPerPixel });

            ThumbnailTarget large = new ThumbnailTarget();
            // With no options the request may create the image, so a 100 x 100 request yields 100
            // x 50 and is expected complete on return.
            ICacheRequest request = _query.GetDbObject(record.Id).GetImage(large, new ImageParameters { Width = 100, Height = 100 }, ThumbnailRequestOptions.None, null);
            Assert.Equal(CacheRequestState.Complete, request.State);
            Assert.Equal(new[] { 100, 50 }, new[] { large.Description.PixelWidth, large.Description.PixelHeight });
        }

        [Fact]
        public void OnlySupportedMediaOfTheWatchedKindsAreImported()
        {
            string notes = NewFile("notes.txt");
            string song = NewFile("song.wav");
            string clip = NewFile("clip.mp4");

            // Support depends on the kinds asked for: text is never media, wav counts only with
            // audio and mp4 only with video.
            Assert.False(_importer.IsSupportedMediaFile(notes, FolderWatcherOptions.WatchAllMediaFiles));
            Assert.False(_importer.IsSupportedMediaFile(song, FolderWatcherOptions.WatchPictureFiles | FolderWatcherOptions.WatchVideoFiles));
            Assert.True(_importer.IsSupportedMediaFile(song, FolderWatcherOptions.WatchAudioFiles));
            Assert.False(_importer.IsSupportedMediaFile(clip, FolderWatcherOptions.WatchPictureFiles));
            Assert.True(_importer.IsSupportedMediaFile(clip, FolderWatcherOptions.WatchVideoFiles));
            DbFileRecord record = null;
            // An unsupported file is not imported and leaves no record.
            Assert.False(_importer.ImportFile(notes, false, ref record));
            Assert.Null(Record(notes));
        }

        [Fact]
        public void TheEffectWatcherMakesOneRecordOfEachOperatorCategoryAndHidesTheUnnamedOne()
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            string[] kinds = { "Montage", "SoundStage", "SoundStageExtUi", "Filter", "Transition", "TitleLook", "TitleMotion" };
            // Finds every record of a type through a query on the DataType field, keeping only
            // effect records.
            Func<string, DbFxRecord[]> records = kind => _query.Query("<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + types.GetTypeIdByName(kind) + "</SELECT>")
                .Select(id => _query.GetDbObject(id).Record).OfType<DbFxRecord>().ToArray();
            // Waits up to 10 seconds until each kind has at least one effect record.
            for (DateTime end = DateTime.Now.AddSeconds(10); kinds.Any(k => records(k).Length == 0) && DateTime.Now < end; )
                System.Threading.Thread.Sleep(20);

            // A sequence of seven ones against the seven counts: each kind has exactly one record.
            Assert.Equal(kinds.Select(k => 1), kinds.Select(k => records(k).Length));
            // The unnamed operator gets a fixed display name and is hidden; the Montage record
            // shows the hidden flag is not set on all.
            DbFxRecord outside = records("SoundStageExtUi")[0];
            Assert.Equal("internal operator", outside.DisplayName);
            Assert.Equal(DbRecordStatusFlags.Hidden, outside.StatusFlags & DbRecordStatusFlags.Hidden);
            Assert.Equal(DbRecordStatusFlags.None, records("Montage")[0].StatusFlags & DbRecordStatusFlags.Hidden);
        }

        [Fact]
        public void ARescanReportsOnlyTheDrivesThatAreStillMissing()
        {
            BlockingCollection<AssetWatcherError> scans = new BlockingCollection<AssetWatcherError>();
            // Keeps the error of each completed scan by the database entry watcher; the blocking
            // collection allows waits with a timeout.
            _service.WatcherActivity += (sender, e) => { if (e.Source is DbEntryWatcher && e.Activity == AssetWatcherActivity.InitialUpdateCompleted) scans.Add(e.Error); };
            IDbEntryWatcher watcher = (IDbEntryWatcher)_service.GetWatcherByName("DbEntryWatcher");
            // A record on a drive the test expects to be absent, so the scan should report a
            // missing root path.
            DbFileRecord away = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture"), @"Z:\Holiday\beach.jpg");
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(away));
            watcher.UpdateDbRecordStatus();
            AssetWatcherError error;
            // Earlier scan results are skipped until RootPathsMissing arrives; every take must
            // succeed within 10 seconds or the test fails.
            do
                Assert.True(scans.TryTake(out error, 10000));
            while (error != AssetWatcherError.RootPathsMissing);

            // Once the library holds nothing on that drive, a rescan reports no drive missing.
            Assert.True(PublicInterface.Get<IAssetDb>().RemoveRecord(away.Id));
            // With the record gone, scans are drained until one reports no error.
            watcher.UpdateDbRecordStatus();
            do
                Assert.True(scans.TryTake(out error, 10000), "the drive is still reported missing");
            while (error != AssetWatcherError.None);
        }

        [Fact]
        public void ASoundStageEffectThatChangesDropsTheStoredPresetsItNoLongerHas()
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            uint soundStage = types.GetTypeIdByName("SoundStage");
            // Gives the first effect record of a type, or null while none is filed.
            Func<uint, DbRecord> effect = type => _query.Query("<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + type + "</SELECT>")
                .Select(id => _query.GetDbObject(id).Record).FirstOrDefault(r => r is DbFxRecord);
            // The music operators are the last that the effect library announces at its start.
            for (DateTime end = DateTime.Now.AddSeconds(10); effect(types.GetTypeIdByName("SoundStageExtUi")) == null && DateTime.Now < end; )
                System.Threading.Thread.Sleep(20);

            // The stored effect is older than the engine's, and keeps a preset the engine no longer has.
            DbRecord stored = effect(soundStage);
            // Set to a fixed early time, so the engine's operator is newer than the stored record.
            stored.ModificationTime = new DateTime(2000, 1, 1);
            Assert.True(PublicInterface.Get<IAssetDb>().UpdateRecord(stored));
            // A sub record under the stored effect's Guid stands for a preset the engine does not
            // list.
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(new DbSubRecord(soundStage, stored.Guid, new[] { 7 })));

            // Re-enumeration replaces the older record and drops its sub records, which the two
            // asserts below check.
            PublicInterface.Get<IEffectManager>().ReEnumerateOperators();
            Assert.True(effect(soundStage).ModificationTime > stored.ModificationTime);
            Assert.Empty(_query.FindSubRecords(stored.Id));
        }

        [Fact]
        public void TheUnlicensedLibraryPutsNoOEMRestrictionOnEffectsAndSoundEffects()
        {
            // Without OEM mode, neither a sound file nor a random operator id nor a media file is
            // restricted.
            Assert.False(AssetOEMRestrictions.InOEMMode);
            Assert.False(AssetOEMRestrictions.SoundEffectIsOEMRestricted(Path.Combine(_folder, "Thunder.wav")));
            Assert.False(AssetOEMRestrictions.OperatorIsOEMRestricted(new Braveren.TaltaNia.OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid())));
            Assert.False(_importer.IsMediaFileFeatureLocked(NewFile("dive.mp4")));
        }
    }
}
