/*
 * Tests run the watch folder editor's model against the asset watcher service, with statistics and
 * settings published before the host starts, because the folder watchers read them. Each test gets
 * its own folder, and Dispose shuts down the model and host, revokes the settings and deletes that
 * folder. Folders are added as the Add button does (CanAddFolder, then Folders, then
 * ApplyChanges), and the tests check what the watcher and the asset database then hold. The
 * "Engine" collection keeps these tests from running in parallel with others in that collection.
 */
namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.NGStudio.EditorComponents.WatchFolderEditor;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.AssetWatcherService;
    using Xunit;

    /// <summary>
    /// The watch folder editor (part 034), the control panel page of the watch folders, on the
    /// asset watcher service and the engine stand-in as the program's start joins them.
    /// </summary>
    [Collection("Engine")]
    public class WatchFolderEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = TestSetup.NewFolder("editor");
        /// <summary>
        /// Lets a test wait until the service reports a given activity for a given file.
        /// </summary>
        private readonly WatcherActivities _activities;
        private readonly IFolderWatcher _watcher;
        private readonly WatchFolderEditorModel _model = new WatchFolderEditorModel();
        // The watch folders keep their folders in the settings (the program's, which keep nothing here).
        private readonly ISettings _settings = new Braveren.AppFramework.WPF.Settings(null, null);

        public WatchFolderEditorTests()
        {
            // The statistics the desktop publishes (its window needs WPF), which the folder watchers read.
            PublicInterface.Publish<IStatistics>(new DesktopNS.Statistics());
            PublicInterface.Publish<ISettings>(_settings);
            _host.Start(TestSetup.ExtendersOf(TestSetup.Engine, TestSetup.AssetWatcher));
            IAssetWatcherService service = PublicInterface.Get<IAssetWatcherService>();
            _activities = new WatcherActivities(service);
            // The editor's folders end up on this watcher, which the tests read back after
            // applying.
            _watcher = (IFolderWatcher)service.GetWatcherByName("watchfolders");
            // Runs after the host has started, so the service is there when the model looks for
            // it.
            _model.Initialize();
        }

        public void Dispose()
        {
            _model.Shutdown();
            TestSetup.ShutDown(_host);
            PublicInterface.Revoke(_settings);
            Directory.Delete(_folder, true);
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
        public void AFolderAddedAndAppliedIsWatchedWithItsSubfoldersAndItsMediaImported()
        {
            string beach = Path.Combine(_folder, "beach.jpg");
            File.WriteAllText(beach, "beach");

            Assert.True(AddAndApply(_folder));

            Assert.False(_model.HasUnsavedChanges);
            Assert.Equal(new[] { new WatchFolder(_folder, FolderWatcherOptions.WatchAllMediaFiles | FolderWatcherOptions.Recursive) }, _watcher.Folders);
            _activities.WaitFor(AssetWatcherActivity.AssetAdded, beach);
        }

        [Fact]
        public void AFolderInTheListOrBelowOneIsRefusedAndTheRefusalIsTold()
        {
            Assert.True(AddAndApply(_folder));
            string clips = Path.Combine(_folder, "clips");

            Assert.False(_model.CanAddFolder(clips));
            Assert.Equal(WatchFolderEditorModel.Error.CantAddFolder, _model.Status);
            // ErrorDetail holds the refused path, here the subfolder.
            Assert.Equal(clips, _model.ErrorDetail);
            // A trailing separator names the same folder and is refused too.
            Assert.False(_model.CanAddFolder(_folder + Path.DirectorySeparatorChar));
            // A sibling whose name only starts with the watched path is accepted, and acceptance
            // resets Status to None.
            Assert.True(_model.CanAddFolder(_folder + "2"));
            Assert.Equal(WatchFolderEditorModel.Error.None, _model.Status);
        }

        [Fact]
        public void ARemovedFolderIsNoLongerWatchedAndItsMediaLeavesTheLibrary()
        {
            string beach = Path.Combine(_folder, "beach.jpg");
            File.WriteAllText(beach, "beach");
            AddAndApply(_folder);
            _activities.WaitFor(AssetWatcherActivity.AssetAdded, beach);
            _model.Folders.Clear();
            // Cancelling drops the unapplied clear, so the one applied folder comes back.
            Assert.True(_model.CancelChanges());
            Assert.Single(_model.Folders);
            Assert.False(_model.HasUnsavedChanges);

            bool runningWhenStarting = false;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The handler records IsRemoveRunning as the removal starts, which must already be
            // true.
            _model.RemoveDbItemsStarting += (sender, e) => runningWhenStarting = _model.IsRemoveRunning;
            // Removal runs in the background, so the test waits for progress to reach 100.
            _model.Progress += (sender, e) => { if (e.Progress >= 100.0) done.Set(); };
            _model.Folders.Remove(_model.Folders[0]);
            Assert.True(_model.ApplyChanges());

            Assert.Empty(_watcher.Folders);
            Assert.True(runningWhenStarting);
            // Gives the background removal up to ten seconds.
            Assert.True(done.Wait(10000));
            Assert.False(_model.IsRemoveRunning);
            uint id;
            // The imported image's record is gone from the asset database once the removal ends.
            Assert.False(PublicInterface.Get<IAssetDbQuery>().FindRecord(new DbFileRecordKeyPattern(beach), out id));
        }
    }
}
