/*
 * Keeps the asset database's effect records in step with an effect manager and the folders it
 * loads operators from. Start maps operator categories to asset type IDs, hooks the manager's
 * events and runs directory initialization on a background thread. Operator changes reported
 * during that run are queued and replayed once a priority group reports it is initialized, which
 * is also when file system watchers are installed. File events collect in a shared path list and,
 * after a holdoff timer, are merged into one UpdateDirectory call per outermost folder. Each
 * operator change becomes an add, update or delete of a DbFxRecord, plus one sub-record per
 * preset, with sub-records for vanished presets removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using System.Threading;
using System.Timers;

namespace Braveren.TaltaNia.AssetWatcherService
{
    public class EffectWatcher
        : IEffectWatcher
    {
        public event EventHandler<AssetWatcherActivityEventArgs> Activity;
        public string Name { get; set; }
        /// <summary>
        /// Asset type names registered in the constructor and looked up again by name in Start to
        /// fill _assetTypeDict.
        /// </summary>
        private string SoundStageID = "SoundStage";
        private string SoundStageExtID = "SoundStageExtUi";
        /// <summary>
        /// Suffix added to an operator's display name when it has an exclusive presenter; the
        /// constructor replaces it with its translation when a translator exists.
        /// </summary>
        private string NoPreset = "NoPreset";
        // filesystem watcher
        private List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        /// <summary>
        /// Timer to count holdoff/suspend. timer list
        /// </summary>
        private List<System.Timers.Timer> _suspensionTimerList = new List<System.Timers.Timer>();
        /// <summary>
        /// Number of suspension timers still running, changed only through Interlocked; fast
        /// updates stay on while it is above zero.
        /// </summary>
        private long _suspensionTimerCount = 0;
        readonly double UpdateHoldOff = ResDebug.Is_wPrintf_User_Level_Active(201, 30) ? 500 : 30000; // 500ms in debug, 30sec normal
        /// <summary>
        /// While true, Update arms the update timer with a 1 ms interval instead of UpdateHoldOff.
        /// </summary>
        private bool SuspendHoldOff = false;
        // monitoring update timer
        private System.Timers.Timer UpdateTimer = null;
        /// <summary>
        /// Set for the length of one OnUpdateTimer run; a timer tick arriving meanwhile only sets
        /// bReUpdate, and the running pass restarts the timer when it ends.
        /// </summary>
        private bool bUpdating = false;
        private bool bReUpdate = false;
        /// <summary>
        /// Raw file paths from watcher events, waiting for OnUpdateTimer; both sides lock on this
        /// list.
        /// </summary>
        private List<string> UpdatePathes = new List<string>();

        public EffectWatcher()
        {
            // The two type names registered here must exist before Start, which resolves them to
            // IDs with GetTypeIdByName.
            Name = "EffectWatcher"; // IAssetWatcher

            // register non-DB asset/clip types
            IAssetTypeRegistry reg = PublicInterface.Get<IAssetTypeRegistry>();
            reg.RegisterAssetType(SoundStageID, AssetTypeOption.Transient | AssetTypeOption.Fixed);
            reg.RegisterAssetType(SoundStageExtID, AssetTypeOption.Fixed);

            IStringTranslator StrTrans = PublicInterface.Get<IStringTranslator>();
            if (StrTrans != null)
            {
                // "Effect_" is passed as the translator's second argument; if no translator is
                // available the untranslated text stays in use.
                NoPreset = StrTrans.Translate(NoPreset, "Effect_");
            }
        }

        // IAssetWatcher
        public void Connect(IAssetWatcherDBAccess dbAccess)
        {
            // Every database read and write in this class goes through this object, so Connect
            // must come before any change event is handled.
            _dbAccess = dbAccess;
        }

        // IAssetWatcher
        public void Start(AssetWatcherStartupMode startupMode)
        {
            ResDebug.wPrintf(201, 20, "EffectWatcher.Start.\n");

            // Rebuilt on each Start; MakeEffectAssetType returns uint.MaxValue for any category
            // missing here, and such operators are skipped.
            _assetTypeDict = new Dictionary<OperatorCategory, uint>();
            IAssetTypeRegistry typereg = PublicInterface.Get<IAssetTypeRegistry>();
            _assetTypeDict.Add(OperatorCategory.Filter, typereg.GetTypeIdByName("Filter"));
            _assetTypeDict.Add(OperatorCategory.Transition, typereg.GetTypeIdByName("Transition"));
            _assetTypeDict.Add(OperatorCategory.Title, typereg.GetTypeIdByName("Title"));
            _assetTypeDict.Add(OperatorCategory.DVDMenu, typereg.GetTypeIdByName("DVDMenu"));
            _assetTypeDict.Add(OperatorCategory.Montage, typereg.GetTypeIdByName("Montage"));
            _assetTypeDict.Add(OperatorCategory.TitleLook, typereg.GetTypeIdByName("TitleLook"));
            _assetTypeDict.Add(OperatorCategory.TitleMotion, typereg.GetTypeIdByName("TitleMotion"));
            _assetTypeDict.Add(OperatorCategory.MenuButton, typereg.GetTypeIdByName("MenuButton"));
            _assetTypeDict.Add(OperatorCategory.SmartMovie, typereg.GetTypeIdByName("SmartMovie"));
            _assetTypeDict.Add(OperatorCategory.SoundStage, typereg.GetTypeIdByName(SoundStageID));
            _assetTypeDict.Add(OperatorCategory.SoundStageExtUi, typereg.GetTypeIdByName(SoundStageExtID));

            // Create only once. It's a singleton.
            // It must be created in the calling UI thread.
            if (_effman == null)
            {
                // On a later Start after Shutdown, _effman is null again, so the manager is
                // fetched and its events subscribed anew; if it is missing, Start returns without
                // starting watchers or reporting WatcherStarted.
                _effman = PublicInterface.Get<IEffectManager>();
                if (_effman == null)
                {
                    ResDebug.wPrintf(201, 20, "EffectWatcher.Start !!! No effect manager.\n");
                    return;
                }

                _effman.PostPrioGroupInitialized += new OperatorManagerPrioGroupInitializedHandler(OnEffectManagerPrioGroupInitialized);
                _effman.Changed += new OperatorManagerChangedEventHandler(OnEffectManagerChanged);
            }

            // OEM restrictions
            bool bSettingsOEM = true;
            ISettings setting = PublicInterface.Get<ISettings>();
            // The stored value is read before it is overwritten, so the comparison below still
            // sees the old value: a flip between OEM and non-OEM mode forces a full rebuild once.
            bSettingsOEM = setting.ReadSettingBool("PluginManager", "OEM", true);
            if (bSettingsOEM != AssetOEMRestrictions.InOEMMode)
            {
                setting.WriteSettingBool("PluginManager", "OEM", AssetOEMRestrictions.InOEMMode);
            }

            // Example: a normal startup where the stored flag is true but InOEMMode is now false
            // gives true, so the initialization thread runs with a manager reset and
            // re-enumeration.
            _bInitForceRebuild = startupMode == AssetWatcherStartupMode.ForceRebuild || bSettingsOEM != AssetOEMRestrictions.InOEMMode;

            // A new initialization thread starts on the first Start or on any forced rebuild;
            // otherwise the existing directories are watched directly, provided the content group
            // is already initialized.
            if (_bInitForceRebuild || _InitializationThread == null)
            {
                _InitializationThread = new Thread(new ThreadStart(ThreadedInit));
                _InitializationThread.Priority = ThreadPriority.Normal;
                _InitializationThread.IsBackground = true;
                _InitializationThread.Name = "EffectWatcher Init";
                // The new thread copies the caller's apartment state and UI culture, so work done
                // on it behaves as it would on the calling thread.
                _InitializationThread.SetApartmentState(Thread.CurrentThread.GetApartmentState());
                _InitializationThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                _InitializationThread.Start();
            }
            else
            {
                // Install watchers if already initialized, else it is done in OnEffectManagerPrioGroupInitialized.
                if (_effman.IsPrioGroupInitialized(OperatorLoadingPriority.Content))
                {
                    lock (_watchers)
                    {
                        foreach (string path in _effman.Directories)
                        {
                            // Each directory entry is split into the folder to watch and its last
                            // component, used as the watcher filter; for example
                            // "D:\Effects\*.dll" gives folder "D:\Effects" and filter "*.dll".
                            FileSystemWatcher watcher = InstallFSWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
                            if (watcher != null)
                            {
                                _watchers.Add(watcher);
                            }
                        }
                    }
                }
            }

            NotifyActivity(AssetWatcherActivity.WatcherStarted, "");
        }

        // IAssetWatcher
        public void Stop()
        {
            // Only disposes the file watchers; event subscriptions and the initialization thread
            // are left alone.
            StopWatchers();
        }

        // IAssetWatcher
        public void Shutdown()
        {
            ResDebug.wPrintf(201, 20, "EffectWatcher.Shutdown.\n");
            Stop();

            // Shutdown stops the watchers first, so no new file events reach Update while the
            // thread and manager are torn down.
            if (_InitializationThread != null && _InitializationThread.IsAlive)
            {
                _InitializationThread.Abort(); 
                ResDebug.wPrintf(201, 20, "EffectWatcher.Shutdown. !!! Killing initialization thread !!!\n");
            }

            if (_effman != null)
            {
                _effman.PostPrioGroupInitialized -= OnEffectManagerPrioGroupInitialized;
                _effman.Changed -= OnEffectManagerChanged;
            }
            // Clearing the field makes the next Start fetch the manager and subscribe to its
            // events again.
            _effman = null;
        }

        // IAssetWatcher
        public void Remove()
        {
            // Behaves the same as Stop.
            Stop();
        }

        private IAssetWatcherDBAccess _dbAccess;
        private Thread _InitializationThread = null;
        private bool _bInitForceRebuild = false;
        private IEffectManager _effman = null;
        private Dictionary<OperatorCategory, uint> _assetTypeDict = null;

        /// <summary>
        /// Holds the _watchers lock while disposing, so watcher installs from Start or
        /// OnEffectManagerPrioGroupInitialized cannot interleave; the list is empty afterwards.
        /// </summary>
        private void StopWatchers()
        {
            lock (_watchers)
            {
                foreach (FileSystemWatcher watcher in _watchers)
                {
                    StopWatcher(watcher);
                }
                _watchers.Clear();
            }
        }

        /// <summary>
        /// Returns null when the folder does not exist or the watcher cannot be set up; callers add
        /// only non-null results to _watchers.
        /// </summary>
        private FileSystemWatcher InstallFSWatcher(string folder, string files)
        {
            ResDebug.wPrintf(201, 20, "EffectWatcher.InstallFSWatcher(" + folder + " " + files + ").\n");
            FileSystemWatcher watcher = null;
            if (!Directory.Exists(folder))
            {
                ResDebug.wPrintf(201, 20, string.Format("EffectWatcher.InstallFSWatcher: invalid path: {0}\n", folder));
                return null;
            }

            try
            {
                watcher = new FileSystemWatcher();
                watcher.Path = folder;
                // Only file name and last-write changes are reported, including those in
                // subfolders; all three event kinds go to OnFSChanged and end in Update.
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                watcher.Filter = files;

                watcher.Created += new FileSystemEventHandler(OnFSChanged);
                watcher.Deleted += new FileSystemEventHandler(OnFSChanged);
                watcher.Changed += new FileSystemEventHandler(OnFSChanged);
                watcher.IncludeSubdirectories = true;

                watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                ResDebug.wPrintf(201, 20, "EffectWatcher.InstallFSWatcher: caught exception" + e.Message + "\n");
                return null;
            }

            return watcher;
        }

        private void StopWatcher(FileSystemWatcher watcher)
        {
            if (watcher == null)
            {
                return;
            }

            // Events are switched off before disposal, so the handler is not called during
            // teardown.
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
            watcher = null;
        }

        private void OnFSChanged(object sender, FileSystemEventArgs e)
        {
            // Runs on a thread-pool thread for each file event; the path is queued, and the effect
            // manager is not called here.
            Update(e.FullPath);
        }

        private void NotifyActivity(AssetWatcherActivity a, string description)
        {
            // Raised on the calling thread; Start and ThreadedInit use it to report startup and
            // the end of the initial update.
            if (Activity != null)
                Activity(this, new AssetWatcherActivityEventArgs(this, a, description));
        }

        /// <summary>
        /// timer to count suspension/ restart timers.
        /// </summary>
        public void SuspendWatcherHoldoff(uint suspensionTimeInMilliseconds)
        {
            // Each call adds its own one-shot timer, so overlapping suspensions add up: calls with
            // 5000 ms and 2000 ms at the same moment keep fast updates on until the 5000 ms timer
            // fires.
            System.Timers.Timer supensTimer = new System.Timers.Timer();
            supensTimer.AutoReset = false;
            supensTimer.Interval = suspensionTimeInMilliseconds;
            supensTimer.Elapsed += new ElapsedEventHandler(OnSuspensionTimer);
            if (_suspensionTimerList != null)
            {
                lock (_suspensionTimerList)
                {
                    // The list keeps each timer referenced until its own Elapsed handler removes
                    // it again.
                    _suspensionTimerList.Add(supensTimer);
                }
            }
            // Passing false sets SuspendHoldOff to true, switching Update to the 1 ms interval.
            SetHoldOff(false);
            Interlocked.Increment(ref _suspensionTimerCount);
            supensTimer.Start();
        }

        /// <summary>
        /// react on timer elapsed and if no timer counting restart watcher
        /// </summary>
        private void OnSuspensionTimer(object source, ElapsedEventArgs e)
        {
            // Only the tick that brings the count to zero restores the normal holdoff; earlier
            // ticks leave fast mode on.
            long newCount = Interlocked.Decrement(ref _suspensionTimerCount);
            if (newCount == 0)
            {
                SetHoldOff(true);
            }
            if (_suspensionTimerList != null)
            {
                lock (_suspensionTimerList)
                {
                    for (int i = 0; i < _suspensionTimerList.Count; i++)
                    {
                        // Finds the timer that raised this event by reference and drops it from
                        // the list.
                        if (_suspensionTimerList[i].Equals(source))
                        {
                            _suspensionTimerList.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// disable further updates.
        /// </summary>
        private void SetHoldOff(bool enable)
        {
            // The parameter is inverted: SetHoldOff(true) turns the normal holdoff back on, and
            // SetHoldOff(false) switches Update to fast mode.
            SuspendHoldOff = !enable;
        }

        private void Update(string path)
        {
            // The timer is created lazily on the first event and reused afterwards; AutoReset is
            // false, so each Start gives at most one Elapsed.
            lock (UpdatePathes) // lock until some work is done in OnUpdateTimer
            {
                ResDebug.wPrintf(201, 20, "EffectWatcher.Update " + path + ".\n");
                UpdatePathes.Add(path);

                if (UpdateTimer == null)
                {
                    UpdateTimer = new System.Timers.Timer();
                    UpdateTimer.AutoReset = false;
                    UpdateTimer.Interval = UpdateHoldOff;
                    UpdateTimer.Elapsed += OnUpdateTimer;
                }
                if (UpdateTimer != null)
                {
                    // The interval is chosen per event, so switching suspension on or off affects
                    // the next event that arrives, not a countdown already under way.
                    if (SuspendHoldOff)
                    {
                        UpdateTimer.Interval = 1; // update fast once
                    }
                    else
                    {
                        UpdateTimer.Interval = UpdateHoldOff; // in ms
                    }
                }
                UpdateTimer.Start();
            }
        }

        private void OnUpdateTimer(object source, ElapsedEventArgs e)
        {
            ResDebug.wPrintf(201, 20, "EffectWatcher.OnUpdateTimer.\n");
            // Guards against overlapping runs: a tick arriving during a pass is folded into one
            // follow-up run started at the end of that pass.
            if (bUpdating)
            {
                bReUpdate = true;
                return;
            }
            // While initialization has not started or is still running, the queued paths are kept
            // and the timer is re-armed, so they are handled on a later tick.
            if (_InitializationThread == null || _InitializationThread.IsAlive)
            {
                // do not update effect here is already done in initialisation thread. timer will be restarted
                ResDebug.wPrintf(201, 20, "EffectWatcher.OnUpdateTimer already in update run -> restarting.\n");
                UpdateTimer.Start();
                return;
            }
            bUpdating = true;
            bReUpdate = false;
            List<string> Pathes = new List<string>();

            lock (UpdatePathes)
            {
                // A run can find the list empty when an earlier pass already took the paths; it
                // clears bUpdating and stops without re-arming the timer.
                if (UpdatePathes.Count == 0)
                {
                    ResDebug.wPrintf(201, 20, "EffectWatcher.OnUpdateTimer UpdatePathes empty -> exit.\n");
                    bUpdating = false;
                    return;
                }
                for (int i = 0; i < UpdatePathes.Count; i++)
                {
                    // Each file path becomes its upper-cased folder with a trailing backslash,
                    // with duplicates dropped; for example "c:\fx\a.dll" and "C:\FX\b.dll" both
                    // give "C:\FX\".
                    string updpath = Path.GetDirectoryName(UpdatePathes[i]) + '\\';
                    updpath = updpath.ToUpper();
                    if (!Pathes.Contains(updpath))
                    {
                        ResDebug.wPrintf(201, 20, "EffectWatcher.OnUpdateTimer add UpdatePathes " + updpath + ".\n");
                        Pathes.Add(updpath);
                    }
                }
                UpdatePathes.Clear();
            }

            // Blanks any entry that contains another entry as a substring, so only the outer
            // folder is passed on; for example "C:\FX\" and "C:\FX\SUB\" leave just "C:\FX\".
            for (int i = 0; i < Pathes.Count; i++)
            {
                for (int j = i + 1; j < Pathes.Count; j++)
                {
                    if (Pathes[i] != "" && Pathes[j].Contains(Pathes[i]))
                    {
                        Pathes[j] = "";
                    }
                    else if (Pathes[j] != "" && Pathes[i].Contains(Pathes[j]))
                    {
                        // Once entry i is blanked it can no longer cover later entries, so the
                        // inner loop stops.
                        Pathes[i] = "";
                        break;
                    }

                }
            }
            for (int i = 0; i < Pathes.Count; i++)
            {
                if (Pathes[i] != "")
                {
                    ResDebug.wPrintf(201, 20, "EffectWatcher.OnUpdateTimer calling effect manager with " + Pathes[i] + ".\n");
                    _effman.UpdateDirectory(Pathes[i]);
                }
            }
            // bReUpdate is copied before bUpdating is cleared, so a tick that arrived during this
            // pass leads to one more run.
            bool bReupd = bReUpdate;
            bUpdating = false;
            ResDebug.wPrintf(201, 20, "EffectWatcher.OnUpdateTimer finished.\n");
            if (bReupd)
            {
                UpdateTimer.Start();
            }
        }

        private void ThreadedInit()
        {
            // The queue is created and _systemprioinit set before any directory is initialized, so
            // Changed events raised by the calls below are queued in OnEffectManagerChanged.
            _systempriochanges = new List<ActionAndDesc>();
            _systemprioinit = true;
            if (_bInitForceRebuild)
            {
                // On a forced rebuild the manager is fetched again and reset before its
                // directories are initialized and its operators enumerated again.
                ResetRTManager();
                _effman.InitializeDirectories(_effman.Directories);
                _effman.ReEnumerateOperators();
            }
            else
            {
                _effman.InitializeDirectories(_effman.Directories);
            }

            // Also ends the thread, which lets OnUpdateTimer begin passing queued file paths to
            // the manager.
            NotifyActivity(AssetWatcherActivity.InitialUpdateCompleted, "");
        }

        private void OnEffectManagerPrioGroupInitialized(object sender, Braveren.TaltaNia.OperatorLoadingPriority prio, List<string> directories, ref bool bContinue)
        {
            ResDebug.wPrintf(201, 20, "EffectWatcher.OnEffectManagerInitialized.\n");

            // Install watchers to each directory the effect manager owns
            lock (_watchers)
            {
                // Watches the directories passed with this event; the bContinue flag is left
                // unchanged.
                foreach (string path in directories)
                {
                    FileSystemWatcher watcher = InstallFSWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
                    if (watcher != null)
                    {
                        _watchers.Add(watcher);
                    }
                }
            }

            // The flag is cleared before the replay, so the replayed calls to
            // OnEffectManagerChanged are handled instead of being queued again.
            _systemprioinit = false;
            if (_systempriochanges != null && !_systemprioinit)
            {
                for (int i = 0; i < _systempriochanges.Count; i++)
                {
                    OnEffectManagerChanged(sender, _systempriochanges[i].action, _systempriochanges[i].desc);
                }
                _systempriochanges.Clear();
                // Once the queue is null, later group events install watchers only, and further
                // changes are handled as they come.
                _systempriochanges = null;
            }
        }

        private void ResetDB()
        {
            ResDebug.wPrintf(201, 20, "EffectWatcher.resetDB.\n");
            if (_dbAccess == null)
            {
                return;
            }
            // Fetches every effect record and removes each one by a key built from its engine,
            // effect and UI GUIDs; objects whose record is not a DbFxRecord are left alone.
            IEnumerable<IDbObject> iEnum = _dbAccess.GetDbObjects(new DbFxRecordKeyPattern());
            if (iEnum == null)
            {
                return;
            }
            foreach (IDbObject iDB in iEnum)
            {
                if (iDB != null)
                {
                    if (iDB.Record is DbFxRecord)
                    {
                        DbFxRecord fxOldToDelete = iDB.Record as DbFxRecord;
                        _dbAccess.RemoveRecord(new DbFxRecordKeyPattern(fxOldToDelete.EngineGuid, fxOldToDelete.EffectGuid, fxOldToDelete.UIGuid));
                    }
                }
            }

        }

        private void ResetRTManager()
        {
            // Replaces _effman with the instance PublicInterface returns now; a null result makes
            // the following calls in ThreadedInit fail.
            _effman = PublicInterface.Get<IEffectManager>();
            if (_effman == null)
            {
                ResDebug.wPrintf(201, 20, "EffectWatcher.ResetDB !!! No effect manager.\n");
                return;
            }
            _effman.Reset();
        }

        private bool _systemprioinit = false;
        private List<ActionAndDesc> _systempriochanges = null;

        /// <summary>
        /// Changes arriving while initialization is running are stored in order and replayed from
        /// OnEffectManagerPrioGroupInitialized.
        /// </summary>
        private void OnEffectManagerChanged(object sender, OperatorChangedAction action, IOperatorTypeDescription iEDT)
        {
            if (_systempriochanges != null && _systemprioinit)
            {
                _systempriochanges.Add(new ActionAndDesc(action, iEDT));
                return;
            }

            // ResetAll clears all effect records from the database and does nothing else.
            if (action == OperatorChangedAction.ResetAll)
            {
                ResetDB();
                return;
            }

            // Stays 0 for Delete, where the record built below serves only for the display name in
            // log output and the DBAction call.
            uint AssetType = 0;
            DbFxRecord fxRecord;
            bool internalPriority = false;
            if (action != OperatorChangedAction.Delete)
            {
                //ignore Resolve Generation
                if (iEDT.Host != "" && iEDT.Host != "Studio")
                {
                    ResDebug.wPrintf(201, 20, "EffectWatcher.OnEffectManagerChanged " + iEDT.name + " Wrong host (" + iEDT.Host + ") -> skipped.\n");
                    return;
                }
                AssetType = MakeEffectAssetType(iEDT);
                if (AssetType == uint.MaxValue)
                {
                    ResDebug.wPrintf(201, 20, "EffectWatcher.OnEffectManagerChanged " + iEDT.name + " unknown asset type (" + iEDT.Category.ToString() + ") -> skipped.\n");
                    return;
                }
                ResDebug.wPrintf(201, 20, "EffectWatcher.OnEffectManagerChanged " + iEDT.name + " " + action.ToString() + ".\n");

                fxRecord = new DbFxRecord(AssetType, iEDT.ID.Engine, iEDT.ID.Operator, iEDT.ID.UI, iEDT.name);
                fxRecord.DisplayGroupName = iEDT.group;
                // The group path uses '/' in the database; for example "Color;Warm" is stored as
                // "Color/Warm".
                fxRecord.DisplayGroupName = fxRecord.DisplayGroupName.Replace(';', '/');
                fxRecord.DisplayOrder = iEDT.order;
                fxRecord.TypeFlags = MakeEffectTypeFlags(iEDT);
                fxRecord.ModificationTime = iEDT.TimeStamp;
                fxRecord.CreationTime = iEDT.CreationTime;
                if (string.IsNullOrEmpty(iEDT.name))
                {
                    fxRecord.StatusFlags |= DbRecordStatusFlags.Hidden;
                    fxRecord.DisplayName = "internal operator";
                    // Carries the hidden state over to every preset sub-record written below.
                    internalPriority = true;
                }
                // An operator without an exclusive presenter gets the ExclusivePresenter flag on
                // its own record; one with an exclusive presenter gets the translated NoPreset
                // text in parentheses after its name.
                if (string.IsNullOrEmpty(iEDT.ExclusivePresenterName))
                {
                    fxRecord.StatusFlags |= DbRecordStatusFlags.ExclusivePresenter;
                }
                else
                {
                    fxRecord.DisplayName = fxRecord.DisplayName + " (" + NoPreset + ")";
                }
                foreach (string tag in iEDT.SystemTags)
                {
                    fxRecord.GetSystemTagList(SystemTagsClass.SysCollection).Add(tag);
                }
                if (_effman != null && _effman.IsLocked(iEDT.ID))
                {
                    fxRecord.StatusFlags |= DbRecordStatusFlags.ContentLocked;
                }
            }
            else // Delete operator
            {
                fxRecord = new DbFxRecord(AssetType, iEDT.ID.Engine, iEDT.ID.Operator, iEDT.ID.UI, iEDT.name);
            }

            if (action != OperatorChangedAction.Delete)
            {
                OperatorId operatorID = iEDT.ID;
                // OEM-restricted operators are never added or updated, but deletes still go
                // through.
                if (AssetOEMRestrictions.OperatorIsOEMRestricted(new OperatorId(operatorID.Engine, iEDT.ID.Operator, iEDT.ID.UI)) == true)
                    return;
            }

            IDbObject iDBObj = _dbAccess.GetDbObject(new DbFxRecordKeyPattern(iEDT.ID.Engine, iEDT.ID.Operator, iEDT.ID.UI));
            // When the main record is not written (an Add or Update that is not newer, or a Delete
            // with nothing stored), the presets are left untouched.
            if (DBAction(iDBObj, fxRecord, action) == false)
            {
                return;
            }

            if (iDBObj == null)
            {
                // After an Add, the object is read again so the new record's Guid is available as
                // the parent of the preset sub-records.
                iDBObj = _dbAccess.GetDbObject(new DbFxRecordKeyPattern(iEDT.ID.Engine, iEDT.ID.Operator, iEDT.ID.UI));
                if (iDBObj == null)
                {
                    return;
                }
            }

            IList<IOperatorPreset> presets = null;
            IOperatorEditorDescription iEDesc = _effman.GetEditorDescription(iEDT.ID);
            // Presets are taken only from a valid, non-empty editor description.
            if (iEDesc != null && iEDesc.IsValid && iEDesc.IsEmpty == false)
            {
                presets = iEDesc.Presets;
            }
            if (presets == null)
            {
                // An empty list means every existing preset sub-record is treated as removed.
                presets = new List<IOperatorPreset>(); // dummy, will be handled below
            }

            IEnumerable<IDbObject> iDBEnum = _dbAccess.GetSubDbObjects(iDBObj);
            // First pass: each stored sub-record is matched to a preset by the first element of
            // its SubIdPath; unmatched ones are deleted and matched ones are refreshed with the
            // action passed in.
            foreach (IDbObject IDBsObj in iDBEnum)
            {
                DbSubRecord subRecord = IDBsObj.Record as DbSubRecord;

                IOperatorPreset presetFound = null;
                foreach (IOperatorPreset pres in presets)
                {
                    if (subRecord.SubIdPath[0] == pres.PresetID)
                    {
                        presetFound = pres;
                        break;
                    }
                }

                // Sub-records of both sound stage categories are deleted even when their preset
                // still exists, so the second pass creates them anew.
                if (presetFound == null || iEDT.Category == OperatorCategory.SoundStage || iEDT.Category == OperatorCategory.SoundStageExtUi)
                {
                    // remove removed preset, Soundstone always removes 
                    DBAction(IDBsObj, subRecord, OperatorChangedAction.Delete);
                }
                else
                {
                    // The preset named as exclusive presenter is shown under the bare operator
                    // name; every other preset is shown as "name (preset)".
                    if (iEDT.ExclusivePresenterName == presetFound.PresetName)
                    {
                        subRecord.StatusFlags |= DbRecordStatusFlags.ExclusivePresenter;
                        subRecord.DisplayName = iEDT.name;
                    }
                    else
                    {
                        subRecord.DisplayName = iEDT.name + " (" + presetFound.PresetName + ")";
                    }
                    subRecord.DisplayGroupName = presetFound.Group;
                    subRecord.ModificationTime = iEDT.TimeStamp;
                    subRecord.CreationTime = iEDT.CreationTime;
                    if (internalPriority)
                    {
                        subRecord.StatusFlags |= DbRecordStatusFlags.Hidden;
                    }
                    foreach (string tag in iEDT.SystemTags)
                    {
                        subRecord.GetSystemTagList(SystemTagsClass.SysCollection).Add(tag);
                    }
                    DBAction(IDBsObj, subRecord, action);
                }
            }

            // add presets that are not yet in the DB
            iDBEnum = _dbAccess.GetSubDbObjects(iDBObj);
            foreach (IOperatorPreset pres in presets)
            {
                IOperatorPreset presetFound = null;
                foreach (IDbObject IDBsObj in iDBEnum)
                {
                    DbSubRecord subRecord = IDBsObj.Record as DbSubRecord;
                    if (subRecord.SubIdPath[0] == pres.PresetID)
                    {
                        presetFound = pres;
                        break;
                    }
                }
                if (presetFound == null)
                {
                    // A new sub-record inherits the operator's asset type and is linked to the
                    // parent record's Guid, with the preset ID as its only SubIdPath element.
                    DbSubRecord subRecord = new DbSubRecord(fxRecord.AssetType, iDBObj.Record.Guid, new int[] { pres.PresetID });
                    if (iEDT.ExclusivePresenterName == pres.PresetName)
                    {
                        subRecord.StatusFlags |= DbRecordStatusFlags.ExclusivePresenter;
                        subRecord.DisplayName = iEDT.name;
                    }
                    else
                    {
                        subRecord.DisplayName = iEDT.name + " (" + pres.PresetName + ")";
                    }
                    subRecord.DisplayGroupName = pres.Group;
                    subRecord.ModificationTime = iEDT.TimeStamp;
                    subRecord.CreationTime = iEDT.CreationTime;
                    if (internalPriority)
                    {
                        subRecord.StatusFlags |= DbRecordStatusFlags.Hidden;
                    }
                    // The content lock of the operator record is copied to presets that are added
                    // new; refreshed sub-records do not get this copy.
                    if ((fxRecord.StatusFlags & DbRecordStatusFlags.ContentLocked) == DbRecordStatusFlags.ContentLocked)
                    {
                        subRecord.StatusFlags |= DbRecordStatusFlags.ContentLocked;
                    }
                    foreach (string tag in iEDT.SystemTags)
                    {
                        subRecord.GetSystemTagList(SystemTagsClass.SysCollection).Add(tag);
                    }
                    // No existing object is passed, so DBAction adds the sub-record with the New
                    // flag.
                    DBAction(null, subRecord, OperatorChangedAction.Add);
                }
            }
        }

        private DbEffectTypeFlags MakeEffectTypeFlags(IOperatorTypeDescription iEDT)
        {
            DbEffectTypeFlags TypeCat = (DbEffectTypeFlags)0;
            // Usages other than Source, Filter and Transition contribute no usage flag.
            switch (iEDT.Usage)
            {
                case OperatorUsage.Source:
                    TypeCat = DbEffectTypeFlags.UseAsSource;
                    break;
                case OperatorUsage.Filter:
                    TypeCat = DbEffectTypeFlags.UseAsFilter;
                    break;
                case OperatorUsage.Transition:
                    TypeCat = DbEffectTypeFlags.UseAsTransition;
                    break;
            }

            // Example: a Filter operator supporting both video and audio gives UseAsFilter | Video
            // | Audio.
            TypeCat |=  ((iEDT.SupportedSourceCategories & SourceCategories.Video) == SourceCategories.Video ? DbEffectTypeFlags.Video : (DbEffectTypeFlags)0) |
                        ((iEDT.SupportedSourceCategories & SourceCategories.Audio) == SourceCategories.Audio ? DbEffectTypeFlags.Audio : (DbEffectTypeFlags)0);
            // The DreamGlow flag needs both audio support and an exact match of all three IDs with
            // DreamGlowID.
            if ((iEDT.SupportedSourceCategories & SourceCategories.Audio) == SourceCategories.Audio && iEDT.ID == DreamGlowID)
            {
                TypeCat |= DbEffectTypeFlags.DreamGlow;
            }
            return TypeCat;
        }

        private uint MakeEffectAssetType(IOperatorTypeDescription iEDT)
        {
            // Relies on Start having filled _assetTypeDict; uint.MaxValue marks an unknown
            // category and makes OnEffectManagerChanged skip the operator.
            if (_assetTypeDict.ContainsKey(iEDT.Category) == true)
            {
                return _assetTypeDict[iEDT.Category];
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// Returns false when nothing was written, meaning the stored record is at least as new or
        /// a Delete found nothing; actions outside Add, Update and Delete write nothing and return
        /// true.
        /// </summary>
        private bool DBAction(IDbObject iDBObj, DbRecord fxRecord, OperatorChangedAction Action)
        {
            switch (Action)
            {
                case OperatorChangedAction.Add:
                    if (iDBObj != null)
                    {
                        ResDebug.wPrintf(201, 20, "EffectWatcher.DBAction Add " + fxRecord.DisplayName + " already exists");
                        // Only a strictly later modification time replaces the stored record; for
                        // equal times the record is skipped.
                        if (fxRecord.ModificationTime > iDBObj.Record.ModificationTime)
                        {
                            ResDebug.wPrintf(201, 20, " and is older -> update.\n");
                            // Guid and Id are copied from the stored record so UpdateRecord
                            // overwrites it instead of creating a second entry, and the New flag
                            // is set again.
                            fxRecord.Guid = iDBObj.Record.Guid;
                            fxRecord.Id = iDBObj.Record.Id;
                            fxRecord.StatusFlags |= DbRecordStatusFlags.New;
                            _dbAccess.UpdateRecord(fxRecord);
                        }
                        else
                        {
                            ResDebug.wPrintf(201, 20, " and is newer -> skip.\n");
                            return false;
                        }
                    }
                    else
                    {
                        ResDebug.wPrintf(201, 20, "EffectWatcher.DBAction Add " + fxRecord.DisplayName + " .\n");
                        fxRecord.StatusFlags |= DbRecordStatusFlags.New;
                        _dbAccess.AddRecord(fxRecord);
                    }
                    break;
                case OperatorChangedAction.Update:
                    if (iDBObj == null)
                    {
                        // not in DB, so add it as new one
                        ResDebug.wPrintf(201, 20, "EffectWatcher.DBAction Update " + fxRecord.DisplayName + " is missing -> Add.\n");
                        // An Update for a record not yet stored adds it without setting the New
                        // flag, unlike Add.
                        _dbAccess.AddRecord(fxRecord);
                    }
                    else if (fxRecord.ModificationTime > iDBObj.Record.ModificationTime)
                    {
                        ResDebug.wPrintf(201, 20, "EffectWatcher.DBAction Update " + fxRecord.DisplayName + ".\n");
                        fxRecord.Guid = iDBObj.Record.Guid;
                        fxRecord.Id = iDBObj.Record.Id;
                        fxRecord.StatusFlags |= DbRecordStatusFlags.New;
                        _dbAccess.UpdateRecord(fxRecord);
                    }
                    else
                    {
                        ResDebug.wPrintf(201, 20, "EffectWatcher.DBAction Update " + fxRecord.DisplayName + " is newer -> Skip.\n");
                        return false;
                    }
                    break;
                case OperatorChangedAction.Delete:
                    if (iDBObj != null)
                    {
                        ResDebug.wPrintf(201, 20, "EffectWatcher.DBAction Delete " + fxRecord.DisplayName + ".\n");
                        // Removes by the stored record's Id, so the record passed in only supplies
                        // the name written to the log.
                        _dbAccess.RemoveRecord(iDBObj.Record.Id);
                    }
                    else
                    {
                        ResDebug.wPrintf(201, 20, "EffectWatcher.DBAction Delete " + fxRecord.DisplayName + " is missing -> Skip.\n");
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Operator identity that MakeEffectTypeFlags compares against to set the DreamGlow flag.
        /// </summary>
        readonly OperatorId DreamGlowID = new OperatorId(new Guid("35E7CE00-4872-11d0-90C3-0000E8CE8250"), new Guid("2DC23B55-DCF2-4107-B7FE-6B30452AA741"), new Guid("2DC23B55-DCF2-4107-B7FE-6B30452AA741"));

        /// <summary>
        /// One queued change event, replayed later with the same action and description.
        /// </summary>
        private struct ActionAndDesc
        {
            public OperatorChangedAction action;
            public IOperatorTypeDescription desc;

            public ActionAndDesc(OperatorChangedAction Action, IOperatorTypeDescription Desc)
            {
                action = Action;
                desc = Desc;
            }
        }
    }
}
