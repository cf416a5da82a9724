// Stand-in for the native media engine, which is outside this code: its video scene detector. It
// analyses a video record of the asset database (AssetDb) on a worker thread and keeps the scene
// starts it finds there, under the video. Detection by time interval starts a scene at every
// interval of the video's length; the stand-in decodes no frames and reads no recording times
// (as the media manager, MediaManager.cs), so detection by content or by date and time finds the
// video's one scene. The detector reports the start and the end of each analysis to JobEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class VideoSceneDetector : IVideoSceneDetector
    {
        private readonly AssetDb _db;
        private DbRecord _video;
        private volatile bool _busy;

        public VideoSceneDetector(AssetDb db)
        {
            _db = db;
            SceneList = new List<MTime>();
        }

        public ContentAnalyzerIdentifier Id { get { return ContentAnalyzerIdentifier.VideoSceneDetector; } }
        public string Name { get { return "VideoSceneDetector"; } }
        public string Description { get { return "Video scene detection"; } }
        public ContentType Content { get { return ContentType.Video; } }
        public SceneDetectionType SceneType { get; set; }
        public MTime TimeInterval { get; set; }
        public MTime MinimumTimeInterval { get; set; }
        public bool Busy { get { return _busy; } }

        /// <summary>
        /// The scene starts found last.
        /// </summary>
        public IList<MTime> SceneList { get; private set; }

        /// <summary>
        /// Whether the video's scenes were found before (it has more than one).
        /// </summary>
        public bool IsMetadataAvailable
        {
            get
            {
                List<double> starts;
                lock (_db.Lock)
                    return _video != null && _db.SceneStarts.TryGetValue(_video.Guid, out starts) && starts.Count > 1;
            }
        }

        public event EventHandler<JobEventArgs> JobEvents;

        /// <summary>
        /// Analyses the video record of the guid (Guid.Empty: none); false when it is no video of
        /// known length.
        /// </summary>
        public bool SetContent(Guid dbObjectID)
        {
            lock (_db.Lock)
                _video = _db.Records.Values.FirstOrDefault(r => r.Guid == dbObjectID && dbObjectID != Guid.Empty);
            if (_video == null || !(_video is DbFileRecord) || !_video.Duration.IsAssigned || _video.Duration.IsInfinity || _video.Duration <= 0
                || MediaInfo.CategoriesOf(_video.AssetType) != SourceCategories.AV)
                _video = null;
            return _video != null;
        }

        /// <summary>
        /// Finds the scenes of the video on a worker thread; false when there is no video.
        /// </summary>
        public bool Analyze()
        {
            DbRecord video = _video;
            if (video == null || _busy)
                return false;
            _busy = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                Raise(new JobEventArgs(JobProgressionState.Started));
                double length = video.Duration;
                double interval = SceneType == SceneDetectionType.Interval && TimeInterval.IsAssigned ? (double)TimeInterval : 0;
                List<double> starts = new List<double> { 0 };
                for (double start = interval; interval > 0 && start < length; start += interval)
                    starts.Add(start);
                lock (_db.Lock)
                    _db.SceneStarts[video.Guid] = starts;
                SceneList = starts.Select(s => (MTime)s).ToList();
                _busy = false;
                Raise(new JobEventArgs(JobCompletionStatus.Succeeded));
            });
            return true;
        }

        public uint Uiid { get { throw new NotSupportedException(); } }
        public bool SetContent(ID objectID) { throw new NotSupportedException(); }
        public bool SetContent(string mediaFilePath) { throw new NotSupportedException(); }
        public string SceneListFilePath { get { throw new NotSupportedException(); } }
        public bool Redetect { get { throw new NotSupportedException(); } }
        public bool CanDetect { get { throw new NotSupportedException(); } }

        private void Raise(JobEventArgs e)
        {
            EventHandler<JobEventArgs> handler = JobEvents;
            if (handler != null)
                handler(this, e);
        }
    }
}
