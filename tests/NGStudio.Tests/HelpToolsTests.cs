namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using Braveren.AppFramework;
    using Braveren.NGStudio.HelpTools;
    using Braveren.TaltaNia.AssetWatcherService;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// The help tools (part 030): the first-time usage's watch folders on the asset watcher service
    /// as the program's start joins it, and the rules of the smart message check. The dialogs and
    /// the commands that reach them by name need WPF, so the model's steps are called directly.
    /// </summary>
    public class HelpToolsTests : IDisposable
    {
        private const FolderWatcherOptions User = FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess;
        private const FolderWatcherOptions Public = User | FolderWatcherOptions.NotifyAllUsers;

        /// <summary>
        /// The settings' symbolic paths as Windows expands them (with forward slashes).
        /// </summary>
        private class SymbolicPaths : RealProxy
        {
            private static readonly Dictionary<string, string> Paths = new Dictionary<string, string>
            {
                { "?{UserVideo}", "C:/Users/ann/Videos" }, { "?{UserMusic}", "C:/Users/ann/Music" }, { "?{UserPictures}", "C:/Users/ann/Pictures" },
                { "?{AllVideo}", "C:/Users/Public/Videos" }, { "?{AllMusic}", "C:/Users/Public/Music" }, { "?{AllPictures}", "C:/Users/Public/Pictures" },
            };

            public SymbolicPaths() : base(typeof(ISettings)) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (call.MethodName != "ExpandSymbolicPath")
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(Paths[(string)call.GetArg(0)], null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ISettings _settings = (ISettings)new SymbolicPaths().GetTransparentProxy();
        private readonly IFolderWatcher _watcher;
        private readonly FirstTimeUsageModel _model = new FirstTimeUsageModel();

        public HelpToolsTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.Engine, TestSetup.AssetWatcher));
            PublicInterface.Publish<ISettings>(_settings);
            _watcher = (IFolderWatcher)PublicInterface.Get<IAssetWatcherService>().GetWatcherByName("watchfolders");
        }

        public void Dispose()
        {
            PublicInterface.Revoke(_settings);
            _host.ShutDown();
        }

        private void Call(string step, params object[] args)
        {
            typeof(FirstTimeUsageModel).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_model, args);
        }

        private static object CallStatic(Type type, string method, params object[] args)
        {
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void FirstTimeUsageWatchesTheUsersAndThePublicMediaFoldersAndReadsTheChoiceBack()
        {
            Call("SetWatchFolderSettings", false);

            Assert.Equal(new[]
            {
                new WatchFolder(@"C:\Users\ann\Videos", FolderWatcherOptions.Recursive | User),
                new WatchFolder(@"C:\Users\ann\Music", User),
                new WatchFolder(@"C:\Users\ann\Pictures", FolderWatcherOptions.Recursive | User),
                new WatchFolder(@"C:\Users\Public\Videos", FolderWatcherOptions.Recursive | Public),
                new WatchFolder(@"C:\Users\Public\Pictures", FolderWatcherOptions.Recursive | Public),
                new WatchFolder(@"C:\Users\Public\Music", Public),
            }, _watcher.Folders);
            _model.UseCurrentUserMedia = _model.UsePublicMedia = false;
            Call("GetWatchFolderSettings");
            Assert.True(_model.UseCurrentUserMedia);
            Assert.True(_model.UsePublicMedia);
        }

        [Fact]
        public void AGroupCountsAsChosenOnlyWhileAllItsFoldersAreWatchedAndUntickingRemovesNone()
        {
            _model.UsePublicMedia = false;
            Call("SetWatchFolderSettings", false);
            Assert.Equal(3, _watcher.Folders.Count());

            _model.UseCurrentUserMedia = false;
            _model.UsePublicMedia = true;
            Call("SetWatchFolderSettings", false);
            Assert.Equal(6, _watcher.Folders.Count());

            _watcher.RemoveFolder(@"C:\Users\ann\Music");
            _model.UseCurrentUserMedia = true;
            Call("GetWatchFolderSettings");
            Assert.False(_model.UseCurrentUserMedia);
            Assert.True(_model.UsePublicMedia);
        }

        [Fact]
        public void AMessageCheckIsRefusedWhileABackgroundCheckIsPending()
        {
            FieldInfo pending = typeof(SmartMessageManager).GetField("_bkg_check_active", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo forced = typeof(SmartMessageManager).GetField("_force_message_check", BindingFlags.NonPublic | BindingFlags.Static);
            pending.SetValue(null, true);
            try
            {
                Assert.Equal("NoCheck", CallStatic(typeof(SmartMessageManager), "DoSmartMessageCheck", true, true, false, false).ToString());
                Assert.False((bool)forced.GetValue(null));
            }
            finally
            {
                pending.SetValue(null, false);
            }
        }

        [Fact]
        public void PendingReliabilityDataNeedsWorkTimeAndStaysWhenNoMessagesCouldBeLoaded()
        {
            const string key = @"Software\Braveren\Studio 2\MTBF";
            using (RegistryKey mtbf = Registry.CurrentUser.CreateSubKey(key))
            {
                object[] data = { 0, 0 };
                mtbf.SetValue("NextReportWorktime", 0);
                mtbf.SetValue("NextReportCrashes", 2);
                Assert.False((bool)CallStatic(typeof(MTBFTools), "GetMTBFData", data));
                Assert.Equal(new object[] { 0, 2 }, data);

                mtbf.SetValue("NextReportWorktime", 90);
                Assert.True((bool)CallStatic(typeof(MTBFTools), "GetMTBFData", data));

                FieldInfo manager = typeof(SmartMessageManager).GetField("_MyCSmartMessageManager", BindingFlags.NonPublic | BindingFlags.Static);
                manager.SetValue(null, new Braveren.SmartMessage.CSmartMessageManager());
                Assert.Equal(0u, CallStatic(typeof(SmartMessageManager), "LoadSmartMessages"));
                SmartMessageManager.Shutdown();
                Assert.Equal(90, mtbf.GetValue("NextReportWorktime"));
                Assert.Equal(2, mtbf.GetValue("NextReportCrashes"));
                mtbf.DeleteValue("NextReportWorktime");
                mtbf.DeleteValue("NextReportCrashes");
            }
        }
    }
}
