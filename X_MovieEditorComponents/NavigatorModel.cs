using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The navigator of a timeline: an overview strip of the whole movie (NavigatorStartTime,
    /// NavigatorTimespan) on which the timeline's visible window is shown and moved. The navigator,
    /// scrubber and time range views show it.
    /// </summary>
    public class NavigatorModel : Model, INavigatorModel
    {
        private ITimelineModel _timelineModel;
        private double _navigatorStartTime;
        private double _navigatorTimespan;
        private bool _isEditorMode;

        public ITimelineModel TimelineModel
        {
            get { return _timelineModel; }
            set
            {
                if (_timelineModel == value)
                    return;
                if (_timelineModel != null)
                    _timelineModel.PropertyChanged -= OnTimelinePropertyChanged;
                _timelineModel = value;
                if (_timelineModel != null)
                    _timelineModel.PropertyChanged += OnTimelinePropertyChanged;
                OnPropertyChanged("TimelineModel");
            }
        }

        /// <summary>
        /// True while the navigator belongs to an editor (not to a nested context navigation).
        /// </summary>
        public bool IsEditorMode
        {
            get { return _isEditorMode; }
            set
            {
                _isEditorMode = value;
                OnPropertyChanged("IsEditorMode");
            }
        }

        public double NavigatorStartTime
        {
            get { return _navigatorStartTime; }
            set
            {
                _navigatorStartTime = value;
                OnPropertyChanged("NavigatorStartTime");
            }
        }

        public double NavigatorTimespan
        {
            get { return _navigatorTimespan; }
            set
            {
                _navigatorTimespan = value;
                OnPropertyChanged("NavigatorTimespan");
            }
        }

        /// <summary>
        /// Shows the whole movie in the timeline: its visible window becomes the navigator's span.
        /// </summary>
        public void ZoomEntireMovie(bool immediate)
        {
            if (_timelineModel == null)
                return;
            _timelineModel.VisibleStartTime = _navigatorStartTime;
            _timelineModel.VisibleTimespan = _navigatorTimespan > 0 ? _navigatorTimespan : _timelineModel.TimelineLength;
        }

        private void OnTimelinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "VisibleStartTime":
                case "VisibleTimespan":
                case "ScrubberTime":
                    OnPropertyChanged(e.PropertyName);
                    break;
            }
        }
    }
}
