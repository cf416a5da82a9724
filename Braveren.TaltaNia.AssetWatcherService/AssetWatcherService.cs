/*
 * Holds the set of asset watchers and starts and stops them as a group. Every change builds a new
 * watcher list and swaps in the reference rather than modifying the list, so any method that
 * copies _watchers iterates a list no one changes. Start waits for the asset database: it attaches
 * to DbStarted, and if the database already runs it launches a background thread that calls Start
 * on each watcher in turn and then sets _isRunning. Stop cancels that thread by clearing
 * _watcherServiceThread, which the thread checks under the same lock before each watcher. The
 * registration class builds the database access and the service in Init, starts the service in
 * PostInit, and in ShutDown stops it, shuts it down and detaches the database access.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

using Braveren.TaltaNia.AssetDb;

using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetWatcherService
{
    #region AssetWatcherService

    internal class AssetWatcherService : IAssetWatcherService, IPublicInterface
    {

        public AssetWatcherService(AssetWatcherDBAccess dbAccess)
        {
            _watchers = new List<IAssetWatcher>();
            _dbAccess = dbAccess;

            PublicEvent.Attach<ControlBackgroundActivity>(new ControlBackgroundActivity(OnControlBackgroundActivity));
        }

        #region IAssetWatcherService Members

        public string Description { get { return "AssetWatcherService"; } }
        public event EventHandler<AssetWatcherActivityEventArgs> WatcherActivity;

        public AssetWatcherConflictCallback ConflictCallback { 
            get { return _dbAccess.ConflictCallback; } 
            set { _dbAccess.ConflictCallback = value; } 
        }

        /// <summary>
        /// Stops first, then swaps in an empty list before calling Remove, so concurrent readers
        /// see either the old set or none.
        /// </summary>
        public void Clear()
        {
            if (_isRunning)
                Stop();

            List<IAssetWatcher> watchers = _watchers;
            _watchers = new List<IAssetWatcher>();
            foreach (IAssetWatcher w in watchers)
                w.Remove();
        }

        public void AddWatcher(IAssetWatcher watcher)
        {
            // A new list with the watcher appended replaces the reference, and the old list stays
            // intact for anyone still iterating it.
            List<IAssetWatcher> watchers = _watchers;
            List<IAssetWatcher> nw = new List<IAssetWatcher>();
            nw.InsertRange(0, watchers);
            nw.Add(watcher);
            _watchers = nw;

            // The watcher receives the shared database access before its Activity is forwarded; a
            // watcher added while the service runs is not started here.
            watcher.Connect(_dbAccess);
            watcher.Activity += new EventHandler<AssetWatcherActivityEventArgs>(OnWatcherActivity);
        }

        public bool RemoveWatcher(IAssetWatcher watcher)
        {
            List<IAssetWatcher> watchers = _watchers;
            List<IAssetWatcher> nw = new List<IAssetWatcher>();
            nw.InsertRange(0, watchers);

            // Only a watcher that is actually in the list is stopped, removed and detached;
            // otherwise the list is left as it was and false is returned.
            if (nw.Remove(watcher))
            {
                _watchers = nw;
                watcher.Stop();
                watcher.Remove();
                watcher.Activity -= new EventHandler<AssetWatcherActivityEventArgs>(OnWatcherActivity);
                return true;
            }

            return false;
        }

        public bool RemoveWatcher(int index)
        {
            List<IAssetWatcher> watchers = _watchers;
            List<IAssetWatcher> nw = new List<IAssetWatcher>();
            nw.InsertRange(0, watchers);

            // An index outside 0..Count-1 returns false with no change.
            if ((index >= 0) && (index < nw.Count))
            {
                IAssetWatcher watcher = nw[index];
                nw.RemoveAt(index);
                _watchers = nw;
                watcher.Stop();
                watcher.Remove();
                return true;
            }

            return false;
        }

        public int WatcherCount()
        {
            List<IAssetWatcher> watchers = _watchers;
            return watchers.Count;
        }

        public IEnumerable<IAssetWatcher> Watchers
        {
            get
            {
                // The snapshot is taken when enumeration begins, not when the property is read.
                List<IAssetWatcher> watchers = _watchers;
                foreach (IAssetWatcher w in watchers)
                    yield return w;
            }
        }

        public bool Start()
        {
            return Start(AssetWatcherStartupMode.Normal);
        }

        public bool Start(AssetWatcherStartupMode mode)
        {
            ResDebug.wPrintf (6u, 20u, "AssetWatcherService.Start(" + mode.ToString() + "\n");

            // IsRunning becomes true only after the startup thread has started every watcher, so a
            // Start during startup falls through; the IsAlive check in StartServiceThread then
            // keeps a second thread from launching.
            if (IsRunning)
                return true;

            _startupMode = mode;
            // Attaching before checking IsDbRunning means a session that completes in between
            // still triggers startup; when both paths fire, StartServiceThread allows at most one
            // live thread.
            _dbAccess.DbStarted += new EventHandler(OnDbStarted);

            if (_dbAccess.IsDbRunning)
                StartServiceThread();

            return true;
        }

        public bool Stop()
        {
            ResDebug.wPrintf (6u, 20u, "AssetWatcherService.Stop()\n");

            // Clearing the field under the lock makes the startup thread quit before its next
            // watcher; because startup holds the lock while a watcher starts, this waits for that
            // Start call to return.
            lock (this) {
                _watcherServiceThread = null;
            }

            List<IAssetWatcher> watchers = _watchers;
            
            foreach (IAssetWatcher w in watchers)
            {
                // Each watcher is stopped separately, so a throwing watcher is logged and the rest
                // still stop.
                try { w.Stop(); }
                catch (Exception) {
                    ResDebug.wPrintf (6u, 20u, "AssetWatcherService.Stop(): watcher Stop() failed\n");
                }
            }

            _isRunning = false;
            _dbAccess.DbStarted -= new EventHandler(OnDbStarted);

            return true;
        }

        public void Shutdown()
        {
            ResDebug.wPrintf (6u, 20u, "AssetWatcherService.Shutdown()\n");

            // Nothing is stopped here; the registration's ShutDown calls Stop first.
            List<IAssetWatcher> watchers = _watchers;

            foreach (IAssetWatcher w in watchers)
            {
                try { w.Shutdown(); }
                catch (Exception) {
                    ResDebug.wPrintf (6u, 20u, "AssetWatcherService.Shutdown(): watcher shutdown failed\n");
                }
            }

        }

        public bool IsRunning { get { return _isRunning; } }
        #endregion

        private void OnWatcherActivity(object sender, AssetWatcherActivityEventArgs e)
        {
            if (WatcherActivity != null)
                WatcherActivity(this, e);
        }

        private void OnDbStarted(object sender, EventArgs e)
        {
            StartServiceThread();
        }

        private void StartServiceThread()
        {
            lock (this) {
                // When Stop has cleared the field, a still-running old thread no longer counts; a
                // new thread starts and the old one exits at its next identity check.
                if (_watcherServiceThread != null && _watcherServiceThread.IsAlive)
                    return;

                _watcherServiceThread = new Thread(new ThreadStart(WatcherServiceStart));
                _watcherServiceThread.Name = "watcher service startup";
                // As a background thread it does not keep the process alive, and it takes the
                // caller's UI culture.
                _watcherServiceThread.IsBackground = true;
                _watcherServiceThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                _watcherServiceThread.Start();

                // Once the thread has launched, the DbStarted subscription is dropped, so a later
                // session start does not restart watchers unless Start is called again.
                _dbAccess.DbStarted -= new EventHandler(OnDbStarted);
            }
        }

        private void WatcherServiceStart()
        {
            List<IAssetWatcher> watchers = _watchers;

            foreach (IAssetWatcher w in watchers)
            {
                lock (this) {
                    // Stops starting watchers if Stop cleared the field or a newer thread replaced
                    // this one.
                    if (Thread.CurrentThread != _watcherServiceThread)
                        return;
                    try { w.Start(_startupMode); }
                    catch (Exception) {
                        ResDebug.wPrintf (6u, 20u, "AssetWatcherService.WatcherServiceStart(): watcher init failed\n");
                    }
                }
            }

            lock (this) {
                // Only the current startup thread marks the service running, so a cancelled thread
                // cannot.
                if (Thread.CurrentThread == _watcherServiceThread)
                    _isRunning = true;
            }
        }

        public IAssetWatcher GetWatcherByName(string name)
        {
            List<IAssetWatcher> watchers = _watchers;

            foreach (IAssetWatcher w in watchers)
            {
                if (w.Name == name)
                    return w;
            }

            return null;
        }

        /// <summary>
        /// Suspend maps to Stop, and resume maps to Start in Normal mode.
        /// </summary>
        private void OnControlBackgroundActivity(bool suspend, object hint)
        {
            if (suspend)
                Stop();
            else
                Start();
        }

        #region Fields
        private bool _isRunning = false;
        private List<IAssetWatcher> _watchers;
        private AssetWatcherDBAccess _dbAccess;
        private Thread _watcherServiceThread;
        private AssetWatcherStartupMode _startupMode;
        #endregion
    }

    #endregion

    public class AssetWatcherServiceRegistration : AppFramework.ExtenderRegistration
    {
        /// <summary>
        /// Hands out the static arrays directly; they name the interfaces this extender needs and
        /// the ones it publishes.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            // The same database access instance is shared by the service and the published
            // AssetDbImport.
            _dbAccess = new AssetWatcherDBAccess();

            _serviceInstance = new AssetWatcherService(_dbAccess);
            PublicInterface.Publish<IAssetWatcherService>(_serviceInstance);
            PublicInterface.Publish<IAssetDbImport>(new AssetDbImport(_dbAccess));

            return Error.NoError;
        }

        /// <summary>
        /// Every extender has added its watchers by now: the service starts them.
        /// </summary>
        public override Error PostInit()
        {
            _serviceInstance.Start();
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            // Stop halts startup and the watchers, Shutdown then calls each watcher's Shutdown,
            // and only after that is the database-change handler detached.
            _serviceInstance.Stop();
            _serviceInstance.Shutdown();
            _dbAccess.Shutdown();

            return Error.NoError;
        }

        #region Fields
        private static string[] dependon = new string[] {"IAssetDb", "IMediaManager", "IAssetTypeRegistry"};
        private static string[] publish = new string[] { "IAssetWatcherService", "IAssetDbImport" };
        private IAssetWatcherService _serviceInstance;
        private AssetWatcherDBAccess _dbAccess;        
        #endregion
    }
}
