using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Braveren.AppFramework;
using Braveren.TaltaNia.AssetWatcherService;
using Xunit;

// The framework's services are process-wide (PublicInterface, the command registry and the
// sequence manager), so the tests run one at a time (the runner under Mono reads this from
// xunit.runner.json).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NGStudio.Tests
{
    /// <summary>
    /// The set-up the tests share: the program's extenders, started as its start joins them, and a
    /// temporary folder.
    /// </summary>
    internal static class TestSetup
    {
        // The beginnings of the type names in NGStudio's list of extenders.
        public const string Engine = "EngineStandIn.";
        public const string CommandFramework = "Braveren.TaltaNia.Registration,";
        public const string AssetWatcher = "Braveren.TaltaNia.AssetWatcherService.";

        /// <summary>
        /// The extenders of the program's list whose type names begin with one of the prefixes.
        /// </summary>
        public static IEnumerable<string> ExtendersOf(params string[] prefixes)
        {
            return Extenders.TypeNames.Where(n => prefixes.Any(p => n.StartsWith(p)));
        }

        /// <summary>
        /// Shuts the host down once the asset watcher service's start thread has ended and then the
        /// effect watcher's start thread, which the first makes: the watcher's Shutdown aborts that
        /// thread while it runs, and Mono 6.8 now and then ends the test host on that abort. Throws
        /// when either thread is still alive after ten seconds.
        /// </summary>
        public static void ShutDown(ExtenderHost host)
        {
            IAssetWatcherService service = PublicInterface.Get<IAssetWatcherService>();
            Join(service, "_watcherServiceThread");
            Join(service == null ? null : service.GetWatcherByName("EffectWatcher"), "_InitializationThread");
            host.ShutDown();
        }

        private static void Join(object owner, string field)
        {
            Thread thread = owner == null ? null : (Thread)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
            if (thread != null && !thread.Join(10000))
                throw new TimeoutException(thread.Name + " is still running");
        }

        /// <summary>
        /// A new empty folder in the temporary folder, its name beginning with the given one.
        /// </summary>
        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// The activities the asset watcher service reports, kept until a test waits for them.
    /// </summary>
    internal class WatcherActivities
    {
        private readonly BlockingCollection<AssetWatcherActivityEventArgs> _activities = new BlockingCollection<AssetWatcherActivityEventArgs>();

        public WatcherActivities(IAssetWatcherService service)
        {
            service.WatcherActivity += (sender, e) => _activities.Add(e);
        }

        /// <summary>
        /// Waits for the watchers to report the activity for the file.
        /// </summary>
        public void WaitFor(AssetWatcherActivity activity, string path)
        {
            AssetWatcherActivityEventArgs e;
            do
                Assert.True(_activities.TryTake(out e, 10000), activity + " " + path + " was not reported");
            while (e.Activity != activity || e.AssetDescription != path);
        }
    }
}
