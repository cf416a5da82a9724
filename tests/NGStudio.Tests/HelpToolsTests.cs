namespace NGStudio.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Braveren.AppFramework;
    using Braveren.NGStudio.HelpTools;
    using Braveren.TaltaNia.AssetWatcherService;
    using Xunit;

    /// <summary>
    /// The help tools (part 030): the first-time usage's watch folders on the asset watcher service
    /// as the program's start joins it, with the program's settings. The dialogs and the commands
    /// that reach them by name need WPF (the model's commands look up the control panel's and the
    /// help tools' commands in WPF's command registry), so the model's steps are called directly.
    /// </summary>
    public class HelpToolsTests : IDisposable
    {
        private const FolderWatcherOptions User = FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess;

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ISettings _settings = new Braveren.AppFramework.WPF.Settings(null, null);
        private readonly IFolderWatcher _watcher;
        private readonly FirstTimeUsageModel _model = new FirstTimeUsageModel();

        public HelpToolsTests()
        {
            PublicInterface.Publish<ISettings>(_settings);
            _host.Start(TestSetup.ExtendersOf(TestSetup.Engine, TestSetup.AssetWatcher));
            _watcher = (IFolderWatcher)PublicInterface.Get<IAssetWatcherService>().GetWatcherByName("watchfolders");
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
            PublicInterface.Revoke(_settings);
        }

        private void Call(string step, params object[] args)
        {
            typeof(FirstTimeUsageModel).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_model, args);
        }

        /// <summary>
        /// The user's media folder as the settings expand its symbolic path, with backslashes.
        /// </summary>
        private static string Folder(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder).Replace('/', '\\');
        }

        [Fact]
        public void FirstTimeUsageWatchesTheUsersMediaFoldersAndCountsThemChosenWhileAllAreWatched()
        {
            // Mono has no public media folders: the settings expand ?{AllVideo} to none.
            _model.UsePublicMedia = false;
            Call("SetWatchFolderSettings", false);
            Assert.Equal(new[]
            {
                new WatchFolder(Folder(Environment.SpecialFolder.MyVideos), FolderWatcherOptions.Recursive | User),
                new WatchFolder(Folder(Environment.SpecialFolder.MyMusic), User),
                new WatchFolder(Folder(Environment.SpecialFolder.MyPictures), FolderWatcherOptions.Recursive | User),
            }, _watcher.Folders);

            // Unticking removes none; read back, the group is chosen while all its folders are watched.
            _model.UseCurrentUserMedia = false;
            Call("SetWatchFolderSettings", false);
            Assert.Equal(3, _watcher.Folders.Count());
            Call("GetWatchFolderSettings");
            Assert.True(_model.UseCurrentUserMedia);
            _watcher.RemoveFolder(Folder(Environment.SpecialFolder.MyMusic));
            Call("GetWatchFolderSettings");
            Assert.False(_model.UseCurrentUserMedia);
        }
    }
}
