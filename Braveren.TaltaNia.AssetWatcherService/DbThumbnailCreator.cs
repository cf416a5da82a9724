/*
 * Requests 64x64 thumbnails for records newly added to the asset database so that the thumbnail
 * cache renders them and stores them in the database. New record IDs arrive through the
 * AssetDbChanged event and go into a locked FIFO queue. A single lowest-priority background thread
 * drains that queue, blocking on _resumeEvent whenever _running is false. A timer pauses the work
 * while the user is active and resumes it after a quiet period. Records still flagged Pending are
 * re-queued after a 20 second wait until none remain.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;


namespace Braveren.TaltaNia.AssetWatcherService
{
    // very simple dummy ICacheDataTarget implementation used in DbThumbnailCreator
    // to simply request cache images but not using them right away - the cache
    // will update the image in the database. This saves DB queries to simply
    // discard the image data returned when requesting a thumbnail using IImageSource.
    class DummyThumbnail : ICacheDataTarget
    {
        /// <summary>
        /// Returns no hints; the target's only job is to accept whatever the cache hands back.
        /// </summary>
        public CacheItemCreationHints CreationHints
        {
            get { return 0; }
        }

        public bool NotifyNewRequest(ICacheRequest request)
        {
            return true;
        }

        public bool Create(ICacheRequest request, Byte[] pixels, Object bufferDesc)
        {
            return true;
        }

        public bool Create(ICacheRequest request, IntPtr pixels, Object bufferDesc)
        {
            return true;
        }

    }

    public class DbThumbnailCreator : IDbThumbnailCreator, IPublicInterface
    {
        static DbThumbnailCreator _instance;
        /// <summary>
        /// Created lazily on first access; the constructor resolves its interfaces at that moment.
        /// </summary>
        static internal DbThumbnailCreator Instance
        {
            get {
                if (_instance == null) {
                    _instance = new DbThumbnailCreator();
                }
                return _instance;
            }
        }


        /// <summary>
        /// Also used as the timer period and as the recent-activity threshold in
        /// OnUserActivityTimerTick.
        /// </summary>
        const int ACTIVITY_HOLDOFF_TIME_MS = 1000;      // min. time between activity checks
        const int ACTIVITY_RESUME_TIME_MS  = 20000;     // time to wait until next check after suspending
        const int PENDING_ITEMS_HOLDOFF_TIME_MS = 20000; // time to wait to check on whether image now exists in DB

        private int _initialDelaySec;
        private Thread _creatorThread = null;

        private readonly AutoResetEvent _resumeEvent   = new AutoResetEvent(false);
        private readonly AutoResetEvent _shutDownEvent = new AutoResetEvent(false);
        private IAssetDbQuery _assetDbQuery;
        private ICache _thumbnailCache;
        private DummyThumbnail _dummyThumbnail;

        /// <summary>
        /// The event handler and the worker thread share this queue, so every Enqueue and Dequeue
        /// happens under a lock on it.
        /// </summary>
        private Queue<uint> _newRecordsQueue = new Queue<uint>(); // FIFO for new record IDs

        private bool _alive;
        /// <summary>
        /// When false, the worker blocks on _resumeEvent, both between passes and between items.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Set and cleared only by the timer tick; while true, newly added records queue up without
        /// waking the worker.
        /// </summary>
        private bool _suspendedByUserActivity;
        private System.Threading.Timer _userActivityTimer;
        IStatistics _statistics;

        
        private DbThumbnailCreator()
        {
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            _thumbnailCache = Caches.ThumbnailCache;
            _dummyThumbnail = new DummyThumbnail();
            _statistics = PublicInterface.Get<IStatistics>();
        }

        public void Start(int initialDelaySec)
        {
            _initialDelaySec = initialDelaySec;
            _running = false;
            // A fresh queue drops any IDs left over from an earlier run.
            _newRecordsQueue = new Queue<uint>();

            _assetDbQuery.AssetDbChanged += new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);

            // A second Start while the thread exists reuses it, but it still subscribes the
            // handler again and replaces the timer.
            if (_creatorThread == null) {
                _creatorThread = new Thread(OnThreadStart);
                _creatorThread.IsBackground = true;
                _creatorThread.Priority = ThreadPriority.Lowest;
                // Alive before the thread starts, which ends as soon as it finds itself not alive.
                _alive = true;
                _creatorThread.Start();
            }

            _userActivityTimer = new System.Threading.Timer(OnUserActivityTimerTick, null, 
                ACTIVITY_HOLDOFF_TIME_MS, ACTIVITY_HOLDOFF_TIME_MS);
        }

        public void Suspend()
        {
            _running = false;
        }

        private void Resume()
        {
            _running = true;
            _resumeEvent.Set();
        }

        public void ShutDown()
        {
            if (_creatorThread == null) {
                return;
            }
            _alive = false;
            _shutDownEvent.Set();
            // The worker may be blocked on _resumeEvent; waking it lets it see _alive is false and
            // leave its loop.
            if (!_running) {
                this.Resume();
            }
            // Waits at most 5 seconds; the thread reference is cleared even if the thread has not
            // ended.
            _creatorThread.Join(5000);
            _creatorThread = null;

            _assetDbQuery.AssetDbChanged -= new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);
        }
        
        public String Description
        {
            get
            {
                return "DbThumbnailCreator";
            }
        }


        private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            // Only additions matter; updates and removals are ignored.
            if (e.Action != AssetDbChangedAction.RecordAdded) {
                return;
            }
            lock (_newRecordsQueue) {
                foreach (UInt32 recordId in e.RecordIds) {
                    _newRecordsQueue.Enqueue(recordId);
                }
            }
            // Wakes the worker for new records unless user activity paused it; the timer will
            // resume it later.
            if (!_running && !_suspendedByUserActivity) {
                this.Resume();
            }
        }

        private void OnThreadStart()
        {
            Dbg.Traceln("thread started (waiting)");

            while (_alive) {

                if (!_running) { _resumeEvent.WaitOne(); }

                Dbg.Traceln("Sleeping " + _initialDelaySec + " seconds");
                // Doubles as an interruptible delay: with Start(0) it returns at once, and a
                // shutdown signal ends a longer delay early.
                _shutDownEvent.WaitOne(_initialDelaySec * 1000, false);
                DateTime tod = DateTime.Now;

                // If the query service is not running, the IDs stay queued for the next pass.
                if (_assetDbQuery.IsRunning) {
                    this.RequestThumbnails();
                }
                TimeSpan elapsed = DateTime.Now.Subtract(tod);
                Dbg.Traceln(((int)elapsed.TotalSeconds) + " seconds for all thumbnail requests");

                // Every pass ends suspended, so the next added record or a timer resume starts a
                // new pass.
                this.Suspend();
            }

            Dbg.Traceln("shutting down");
        }

       
        private void RequestThumbnails()
        {
            Dbg.Traceln("Requesting thumbnails; queue currently holds " + _newRecordsQueue.Count + " DB entries");

            List<UInt32> pending = null;
            do { 
                pending = WorkDownQueue();
                if (!_alive) {
                    return;
                }
                // For example, 3 records still Pending cause a 20 second sleep, then go back on
                // the queue for another pass. This repeats until a pass leaves none pending.
                if (pending.Count > 0) {
                    Dbg.Traceln(string.Format("{0} pending items. Waiting {1} seconds...", pending.Count, PENDING_ITEMS_HOLDOFF_TIME_MS/1000.0));
                    Thread.Sleep(PENDING_ITEMS_HOLDOFF_TIME_MS);
                    lock (_newRecordsQueue) {
                        foreach (UInt32 recordId in pending) {
                            _newRecordsQueue.Enqueue(recordId);
                        }
                    }
                }

            } while (pending.Count > 0); 
        }

        private List<UInt32> WorkDownQueue()
        {
            List<UInt32> pending = new List<UInt32>();

            int count = 0;
            UInt32 recordId;
            // Items are dequeued one at a time so the event handler can keep adding IDs while a
            // thumbnail renders.
            while (_newRecordsQueue.Count > 0) {
                lock (_newRecordsQueue) { // dequeue now because it takes a while to wait for thumbnail render
                    recordId = _newRecordsQueue.Dequeue();
                }
                // A pause for user activity takes effect here, mid-queue; the record already
                // dequeued is handled after the resume.
                if (!_running) { _resumeEvent.WaitOne(); }
                if (!_alive) {
                    break;
                }

                // IDs with no matching object are dropped without retry.
                IDbObject dbObject = _assetDbQuery.GetDbObject(recordId);
                if (dbObject != null) {
                    DbRecord r = dbObject.Record;
                    if ((r.StatusFlags & DbRecordStatusFlags.Pending) != 0) {
                        // entry is just being set up ... postpone
                        pending.Add(r.Id);
                    }
                    else if ((dbObject.Record.StatusFlags & 
                        (DbRecordStatusFlags.Offline | DbRecordStatusFlags.Deleted)) == 0) {
                        // Note: it seems that when the service gets a new record via the gateway,
                        // the thumbnail request is issued before the thumbnail is known to
                        // the gateway - ergo, the thumbnail is rendered twice.
                        ImageParameters imgParms = new ImageParameters();
                        imgParms.Width = 64;
                        imgParms.Height = 64;
                        // A failed request is neither counted nor retried.
                        try {
                            // The dummy target discards the returned pixels. NoMemCaching is
                            // passed so that the memory cache does not keep this image.
                            dbObject.GetImage(_dummyThumbnail, imgParms, ThumbnailRequestOptions.NoMemCaching, null);
                            ++count;
                        }
                        catch (Exception) {
                        }
                    }
                }
                if ((count % 100) == 0) {
                    Dbg.Traceln((count) + " thumbnails requested ...");
                }
            }
            // Holds the IDs that were still Pending, for RequestThumbnails to retry.
            return pending;
        }


        /// <summary>
        /// Hysteresis: a last-activity value below 1000 suspends and one above 20000 resumes. A
        /// value in between, such as 5000, leaves the current state unchanged.
        /// </summary>
        private void OnUserActivityTimerTick(Object state)
        {
            double lastActivity = _statistics.GetLastActivity(ActivityType.UserActivity);
            if (lastActivity < ACTIVITY_HOLDOFF_TIME_MS) {    // activity happened
                if (!_suspendedByUserActivity) {
                    Dbg.Traceln(String.Format("Suspending due to user activity ({0})", lastActivity));
                    _suspendedByUserActivity = true; 
                    this.Suspend();
                }
            }
            else if (lastActivity > ACTIVITY_RESUME_TIME_MS &&
                     _suspendedByUserActivity) {
                Dbg.Traceln(String.Format("Resuming due to user inactivity ({0})", lastActivity));
                _suspendedByUserActivity = false;
                // Resumes even with an empty queue; the worker then runs an empty pass and
                // suspends again.
                this.Resume();
            }
        }

    }


    partial class Dbg
    {
        /// <summary>
        /// Prefixes every trace line with the class name and ends it with a newline.
        /// </summary>
        static public void Traceln(String msg)
        {
            ResDebug.wPrintf(6u, 20u, "DbThumbnailCreator: " + msg + "\n");
        }
    }

}
