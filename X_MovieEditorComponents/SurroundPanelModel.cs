/*
 * Exposes keyframe commands and button visibility for the surround panel, each acting on the
 * timeline's surround track data at the current scrubber time. The constructor subscribes to the
 * timeline's PropertyChanged, and changes of the scrubber time or the surround track data trigger
 * Refresh. Refresh repositions the data and raises the two visibility properties again. Shutdown
 * removes that subscription. Every command is disabled while the track data is missing or is not a
 * SurroundTrackDataModel.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The surround panel of a movie editor: it edits the surround keyframes of the timeline's
    /// surround track (the timeline's SurroundTrackData) at the scrubber's position.
    /// </summary>
    public class SurroundPanelModel : Model, ISurroundPanelModel
    {
        private readonly ITimelineModel _timelineModel;
        private readonly ModelCommand _moveToLeftKeyFrame;
        private readonly ModelCommand _moveToRightKeyFrame;
        private readonly ModelCommand _deleteAllKeyFrames;
        private readonly ModelCommand _setKeyFrame;
        private readonly ModelCommand _deleteKeyFrame;
        private readonly ModelCommand _toggleKeyFrame;

        public SurroundPanelModel(ITimelineModel timelineModel)
        {
            _timelineModel = timelineModel;
            // Each command reads Data and Position when it runs, not when it is built, so it
            // follows the timeline's current track data and scrubber; the can-execute checks keep
            // a null Data from being used.
            _moveToLeftKeyFrame = new ModelCommand(p => Data.MoveToLeftKeyFrame(Position), p => Data != null);
            _moveToRightKeyFrame = new ModelCommand(p => Data.MoveToRightKeyFrame(Position), p => Data != null);
            _deleteAllKeyFrames = new ModelCommand(p => Data.DeleteAllKeyFrames(Position), p => Data != null);
            _setKeyFrame = new ModelCommand(p => Data.SetKeyFrame(Position), p => Data != null);
            // Deleting is offered only when the scrubber sits on an existing keyframe, the same
            // test as IsDeleteKeyFrameButtonVisible.
            _deleteKeyFrame = new ModelCommand(p => Data.DeleteKeyFrame(Position), p => Data != null && Data.IsOverKeyFrame(Position));
            _toggleKeyFrame = new ModelCommand(p => Data.ToggleKeyFrame(Position), p => Data != null);
            if (_timelineModel != null)
                _timelineModel.PropertyChanged += OnTimelinePropertyChanged;
        }

        private SurroundTrackDataModel Data
        {
            // Null when there is no timeline or its SurroundTrackData is of another type, and that
            // disables every command.
            get { return _timelineModel != null ? _timelineModel.SurroundTrackData as SurroundTrackDataModel : null; }
        }

        private double Position
        {
            // There is no null check on the timeline here; the commands use Position only after
            // Data is non-null, which requires a timeline.
            get { return _timelineModel.ScrubberTime; }
        }

        public ICommand MoveToLeftKeyFrame { get { return _moveToLeftKeyFrame; } }
        public ICommand MoveToRightKeyFrame { get { return _moveToRightKeyFrame; } }
        public ICommand DeleteAllKeyFrames { get { return _deleteAllKeyFrames; } }
        public ICommand SetKeyFrame { get { return _setKeyFrame; } }
        public ICommand DeleteKeyFrame { get { return _deleteKeyFrame; } }
        public ICommand ToggleKeyFrame { get { return _toggleKeyFrame; } }

        public bool IsDeleteKeyFrameButtonVisible
        {
            get { return Data != null && Data.IsOverKeyFrame(Position); }
        }

        /// <summary>
        /// With track data present, exactly one of the add and delete buttons is visible at any
        /// position; without track data, neither is.
        /// </summary>
        public bool IsAddKeyFrameButtonVisible
        {
            get { return Data != null && !Data.IsOverKeyFrame(Position); }
        }

        /// <summary>
        /// Set by the panel while a change of the selection must not be committed yet.
        /// </summary>
        public bool IsSelectionChangeCommitDisabled { get; set; }

        /// <summary>
        /// A change of the panner starts (true: the values are previewed) or ends (the keyframe
        /// is written).
        /// </summary>
        public void UpdateSurroundTrackData(bool isStartAction)
        {
            if (Data != null)
                Data.IsSimulationMode = isStartAction;
        }

        public void Refresh()
        {
            if (Data != null)
                Data.RefreshPosition(_timelineModel.ScrubberTime);
            // Raised after repositioning so that the panel re-evaluates which of the two buttons
            // to show at the new scrubber time.
            OnPropertyChanged("IsDeleteKeyFrameButtonVisible");
            OnPropertyChanged("IsAddKeyFrameButtonVisible");
        }

        private void OnTimelinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScrubberTime":
                case "SurroundTrackData":
                    Refresh();
                    break;
            }
        }

        public override bool Shutdown()
        {
            // Unsubscribing means the timeline's event no longer holds a reference to this model.
            if (_timelineModel != null)
                _timelineModel.PropertyChanged -= OnTimelinePropertyChanged;
            return base.Shutdown();
        }
    }
}
