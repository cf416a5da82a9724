using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal enum DetectionEndedReason
    {
        NotEnded,
        AllSucceeded,
        Canceled,
        Failed
    }

    /// <summary>
    /// Runs the scene detection of the scene detection window: it has the engine's video scene
    /// detector analyse each video (by content, date and time, or time interval), then tells the
    /// library model whether the video now has scenes, so that its sub-clips are rebuilt.
    /// DetectScenes and RemoveScenes run on a worker thread; DetectionEnded is raised on
    /// UiDispatcher when one is set.
    /// </summary>
    internal class SceneDetectionModel
    {
        /// <summary>
        /// The system tag that marks a record whose scenes are to be detected right after import.
        /// </summary>
        internal const string AutoSceneDetectTag = "systag:sys:AutoSceneDetect";

        private readonly MediaLibraryModel _libraryModel;
        private readonly IList<IDbObject> _dbObjects;
        private readonly ManualResetEvent _jobDone = new ManualResetEvent(false);
        private IVideoSceneDetector _detector;
        private JobCompletionStatus _jobStatus;
        private volatile bool _isCanceled;
        private volatile bool _isDetectionRunning;

        public event EventHandler<DetectionEndedEventArgs> DetectionEnded;

        public SceneDetectionModel(MediaLibraryModel libraryModel, IList<IDbObject> dbObjects)
            : this(libraryModel, dbObjects, false)
        {
        }

        public SceneDetectionModel(MediaLibraryModel libraryModel, IList<IDbObject> dbObjects, bool isAutoDetecting)
        {
            _libraryModel = libraryModel;
            _dbObjects = dbObjects ?? new List<IDbObject>();
            IsAutoDetecting = isAutoDetecting;
            DetectionType = SceneDetectionType.Content;
            DetectionEndedWithReason = DetectionEndedReason.NotEnded;
        }

        public SceneDetectionType DetectionType { get; set; }

        public double TimeIntervalSeconds { get; set; }

        public double TimeIntervalFrameRate { get; set; }

        public bool IsAutoDetecting { get; private set; }

        public bool IsDetectionRunning { get { return _isDetectionRunning; } }

        public DetectionEndedReason DetectionEndedWithReason { get; private set; }

        public Dispatcher UiDispatcher { get; set; }

        /// <summary>
        /// The scenes view shows the scenes of one video.
        /// </summary>
        public bool IsScenesViewAvailable
        {
            get { return _libraryModel != null && _dbObjects.Count == 1; }
        }

        public static bool IsMarkedForAutoSceneDetect(DbRecord record)
        {
            return record != null && record.Tags.Contains(AutoSceneDetectTag);
        }

        /// <summary>
        /// Detects the scenes of every video. Ends with Failed when the engine has no scene
        /// detector or a video cannot be analysed, with Canceled after CancelDetection.
        /// </summary>
        public void DetectScenes()
        {
            Run(record => Detect(record));
        }

        /// <summary>
        /// Drops the scenes of every video.
        /// </summary>
        public void RemoveScenes()
        {
            Run(record => { UpdateSceneInformation(record, false); return true; });
        }

        public void CancelDetection()
        {
            _isCanceled = true;
            _jobDone.Set();
        }

        /// <summary>
        /// Shows the scenes of the (single) video in the library.
        /// </summary>
        public void EnterScenesView()
        {
            if (!IsScenesViewAvailable)
                return;
            _libraryModel.ActivateScenesView(new DbSubClipKeyPattern { SuperRecordId = _dbObjects[0].Record.Id });
        }

        public void Shutdown()
        {
            CancelDetection();
            DetectionEnded = null;
        }

        private void Run(Func<DbRecord, bool> work)
        {
            _isDetectionRunning = true;
            DetectionEndedReason reason = DetectionEndedReason.AllSucceeded;
            try
            {
                foreach (IDbObject dbObject in _dbObjects)
                {
                    if (_isCanceled)
                        break;
                    if (dbObject == null || dbObject.Record == null || !work(dbObject.Record))
                        reason = DetectionEndedReason.Failed;
                }
            }
            finally
            {
                _isDetectionRunning = false;
            }
            EndDetection(_isCanceled ? DetectionEndedReason.Canceled : reason);
        }

        private bool Detect(DbRecord record)
        {
            IVideoSceneDetector detector = GetDetector();
            if (detector == null || !detector.SetContent(record.Guid))
                return false;

            detector.SceneType = DetectionType == SceneDetectionType.None ? SceneDetectionType.Content : DetectionType;
            if (detector.SceneType == SceneDetectionType.Interval)
                detector.TimeInterval = TimeIntervalSeconds;

            _jobDone.Reset();
            _jobStatus = JobCompletionStatus.None;
            if (!detector.Analyze())
                return false;
            _jobDone.WaitOne();
            if (_isCanceled || _jobStatus != JobCompletionStatus.Succeeded)
                return false;

            UpdateSceneInformation(record, detector.SceneList.Count > 1);
            return true;
        }

        private IVideoSceneDetector GetDetector()
        {
            if (_detector == null)
            {
                IContentAnalysisService service = PublicInterface.Get<IContentAnalysisService>();
                _detector = service == null ? null : service.GetAnalyzer(ContentAnalyzerIdentifier.VideoSceneDetector) as IVideoSceneDetector;
                if (_detector != null)
                    _detector.JobEvents += OnJobEvents;
            }
            return _detector;
        }

        private void OnJobEvents(object sender, JobEventArgs e)
        {
            if (e.ProgressionState == JobProgressionState.Completed)
            {
                _jobStatus = e.CompletionStatus;
                _jobDone.Set();
            }
        }

        private void UpdateSceneInformation(DbRecord record, bool hasScenes)
        {
            if (UiDispatcher != null && !UiDispatcher.CheckAccess())
                UiDispatcher.Invoke(DispatcherPriority.Send, new Action(() => _libraryModel.UpdateSceneInformation(record, hasScenes)));
            else
                _libraryModel.UpdateSceneInformation(record, hasScenes);
        }

        private void EndDetection(DetectionEndedReason reason)
        {
            DetectionEndedWithReason = reason;
            EventHandler<DetectionEndedEventArgs> handler = DetectionEnded;
            if (handler == null)
                return;
            if (UiDispatcher != null && !UiDispatcher.CheckAccess())
                UiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => handler(this, new DetectionEndedEventArgs(reason))));
            else
                handler(this, new DetectionEndedEventArgs(reason));
        }
    }
}
