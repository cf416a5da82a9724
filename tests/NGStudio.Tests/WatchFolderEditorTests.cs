namespace NGStudio.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.NGStudio.EditorComponents.WatchFolderEditor;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.AssetWatcherService;
    using Xunit;

    /// <summary>
    /// The desktop publishes the statistics the folder watchers read; it is not started here:
    /// nobody has been active for a long time.
    /// </summary>
    internal class IdleStatistics : IStatistics
    {
        public string Description { get { return "IdleStatistics"; } }
        public double GetLastActivity(ActivityType type) { return double.MaxValue; }
        public MemoryInfo GetMemoryInfo() { throw new NotSupportedException(); }
        public double QueryUptime() { throw new NotSupportedException(); }
        public void GetMouseStatistics(out double distance, out int movesPerSecond) { throw new NotSupportedException(); }
        public void ReportUptimeActivity(ActivityType type) { throw new NotSupportedException(); }
        public void FlushCacheRequest(object hint) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The watch folder editor (part 034), the control panel page of the watch folders, on the
    /// asset watcher service and the engine stand-in as the program's start joins them.
    /// </summary>
    [Collection("Engine")]
    public class WatchFolderEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "editor-" + Guid.NewGuid().ToString("N"));
        private readonly BlockingCollection<AssetWatcherActivityEventArgs> _activities = new BlockingCollection<AssetWatcherActivityEventArgs>();
        private readonly IFolderWatcher _watcher;
        private readonly WatchFolderEditorModel _model = new WatchFolderEditorModel();

        public WatchFolderEditorTests()
        {
            Directory.CreateDirectory(_folder);
            PublicInterface.Publish<IStatistics>(new IdleStatistics());
            _host.Start(Extenders.TypeNames.Where(n => n.StartsWith("EngineStandIn.") || n.StartsWith("Braveren.TaltaNia.AssetWatcherService.")));
            IAssetWatcherService service = PublicInterface.Get<IAssetWatcherService>();
            service.WatcherActivity += (sender, e) => _activities.Add(e);
            _watcher = (IFolderWatcher)service.GetWatcherByName("watchfolders");
            _model.Initialize();
        }

        public void Dispose()
        {
            _model.Shutdown();
            _host.ShutDown();
            Directory.Delete(_folder, true);
        }

        private void WaitFor(AssetWatcherActivity activity, string path)
        {
            AssetWatcherActivityEventArgs e;
            do
                Assert.True(_activities.TryTake(out e, 10000), activity + " " + path + " was not reported");
            while (e.Activity != activity || e.AssetDescription != path);
        }

        /// <summary>
        /// Adds the folder as the editor's Add button does (all media), and applies.
        /// </summary>
        private bool AddAndApply(string folder)
        {
            Assert.True(_model.CanAddFolder(folder));
            _model.Folders.Add(new UiWatchFolder(new WatchFolder(folder, FolderWatcherOptions.WatchAllMediaFiles), _model));
            Assert.True(_model.HasUnsavedChanges);
            return _model.ApplyChanges();
        }

        [Fact]
        public void A_folder_added_and_applied_is_watched_with_its_subfolders_and_its_media_imported()
        {
            string beach = Path.Combine(_folder, "beach.jpg");
            File.WriteAllText(beach, "beach");

            Assert.True(AddAndApply(_folder));

            Assert.False(_model.HasUnsavedChanges);
            Assert.Equal(new[] { new WatchFolder(_folder, FolderWatcherOptions.WatchAllMediaFiles | FolderWatcherOptions.Recursive) }, _watcher.Folders);
            WaitFor(AssetWatcherActivity.AssetAdded, beach);
        }

        [Fact]
        public void A_folder_in_the_list_or_below_one_is_refused_and_the_refusal_is_told()
        {
            Assert.True(AddAndApply(_folder));
            string clips = Path.Combine(_folder, "clips");

            Assert.False(_model.CanAddFolder(clips));
            Assert.Equal(WatchFolderEditorModel.Error.CantAddFolder, _model.Status);
            Assert.Equal(clips, _model.ErrorDetail);
            Assert.False(_model.CanAddFolder(_folder + Path.DirectorySeparatorChar));
            Assert.True(_model.CanAddFolder(_folder + "2"));
            Assert.Equal(WatchFolderEditorModel.Error.None, _model.Status);
        }

        [Fact]
        public void A_removed_folder_is_no_longer_watched_and_its_media_leaves_the_library()
        {
            string beach = Path.Combine(_folder, "beach.jpg");
            File.WriteAllText(beach, "beach");
            AddAndApply(_folder);
            WaitFor(AssetWatcherActivity.AssetAdded, beach);
            _model.Folders.Clear();
            Assert.True(_model.CancelChanges());
            Assert.Single(_model.Folders);
            Assert.False(_model.HasUnsavedChanges);

            bool runningWhenStarting = false;
            ManualResetEventSlim done = new ManualResetEventSlim();
            _model.RemoveDbItemsStarting += (sender, e) => runningWhenStarting = _model.IsRemoveRunning;
            _model.Progress += (sender, e) => { if (e.Progress >= 100.0) done.Set(); };
            _model.Folders.Remove(_model.Folders[0]);
            Assert.True(_model.ApplyChanges());

            Assert.Empty(_watcher.Folders);
            Assert.True(runningWhenStarting);
            Assert.True(done.Wait(10000));
            Assert.False(_model.IsRemoveRunning);
            uint id;
            Assert.False(PublicInterface.Get<IAssetDbQuery>().FindRecord(new DbFileRecordKeyPattern(beach), out id));
        }
    }
}
