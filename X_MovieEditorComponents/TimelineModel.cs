/*
 * Keeps the timeline's visible window and scrubber inside valid ranges and scrolls the view to
 * positions the editor needs to show. Setting VisibleTimespan clamps it, recomputes the visible
 * end and then re-applies VisibleStartTime, so the start is always clamped against the current
 * span. A track change re-runs those clamps and stores a track index, which the next view refresh
 * hands to ScrollToTrackIndex exactly once. Ranging the scrubber also pushes the clamped position
 * into the marker list, and frame-rate or video-format changes keep the marker list's frame rate
 * in step. MoveView scrolls only when a position lies outside the window, then centres it or puts
 * it at the right edge.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Data model for the timeline.
    /// </summary>
    public partial class TimelineModel : SequenceModel, ITimelineModel, IVolumeOperator, IResolutionSettings
    {
        #region Constants and fields...

        /// <summary>
        /// Lower bound for VisibleTimespan: a requested span of 0 or less, or 0.2, is stored as 1.
        /// </summary>
        public const double MINTIME = 1;
        /// <summary>
        /// Caps the end of the visible window: the span may not exceed this value minus
        /// VisibleStartTime, so with a start of 86000 a request for 1000 becomes 400.
        /// </summary>
        public const double MAXTIMELINEZOOMOUT = 86400;
        private const string TIMELINEMETADATATAG = "TimelineMetadata";

        /// <summary>
        /// Window into the timeline shown by the view; the setters below keep start and span
        /// consistent with each other and with the timeline bounds.
        /// </summary>
        private double _visibleStartTime;
        private double _visibleTimespan;
        private double _navigatorStartTime;
        private double _navigatorTimeSpan;
        private double _timelineVisibleEnd;

        private ModelCommand _lockTrack;
        private ModelCommand _toggleVideo;
        private ModelCommand _toggleAudio;
        private ModelCommand _selectAllCommand;
        private ModelCommand _clearSelectionCommand;
        private ModelCommand _sliceCommand;
        private ModelCommand _deleteSelectedClipsCommand;
        private ModelCommand _resolutionCommand;
        private ModelCommand _toggleMarkerCommand;
        private ModelCommand _prevMarkerCommand;
        private ModelCommand _nextMarkerCommand;
        private ModelCommand _toggleMarkerPanelCommand;
        private ModelCommand _toggleTrimModeCommand;
        private ModelCommand _toggleVolumeKeyFrameModeCommand;
        private ModelCommand _disbandCommand;
        private ModelCommand _toggleMagneticCommand;
        private ModelCommand _toggleDynamicTransitionCommand;
        private ModelCommand _toggleTrackExpanderCommand;
        private ModelCommand _zoomInCommand;
        private ModelCommand _zoomOutCommand;
        private ModelCommand _fitSequencetoWindowCommand;
        private ModelCommand _showEveryFrameCommand;
        private ModelCommand _zoomSecondsCommand;
        private ModelCommand _trim10LeftCommand;
        private ModelCommand _trim10RightCommand;
        private ModelCommand _trimLeftCommand;
        private ModelCommand _trimRightCommand;
        private ModelCommand _forwardOneFrameCommand;
        private ModelCommand _backwardOneFrameCommand;
        private ModelCommand _forward10FramesCommand;
        private ModelCommand _backward10FramesCommand;
        private ModelCommand _gotoNextEditCommand;
        private ModelCommand _gotoNextGapCommand;
        private ModelCommand _gotoPreviousEditCommand;
        private ModelCommand _gotoPreviousGapCommand;
        private ModelCommand _gotoHomeCommand;
        private ModelCommand _gotoEndCommand;
        private ModelCommand _scrollLeftCommand;
        private ModelCommand _scrollRightCommand;
        private ModelCommand _altModeToggleCommand;
        private ModelCommand _insModeToggleCommand;
        private ModelCommand _tabToNextTrimPointCommand;
        private ModelCommand _tabToPreviousTrimPointCommand;
        private ModelCommand _findSourceCommand;
        private ModelCommand _resetVolumeCommand;
        private readonly ModelCommand _setAllTracksSizeCommand;
        private readonly ModelCommand _insertFirstTrackCommand;

        private double _insertScrubberTime;
        private bool _isInsertMode;
        private bool _isInsertAllowed;
        private bool _isTransitionInsertMode;
        private bool _altMode;
        private bool _insMode;
        private bool _controlMode;
        private bool _shiftMode;
        private ID[] _insertedClips;
        private ZoomCalculator _zoomCalculator;
        private ObservableCollection<TrackHeaderModel> _trackHeaderModels;
        private IPlayer _timelinePlayer;
        private bool _prevIsVolumeKeyFrameMode;
        private bool _isTrimModeAllowed;
        private bool _isLeavingTrimMode;
        private bool _isVolumeKeyFrameMode;
        private bool _isAudioScrubbing;
        private ModelCommand _audioScrubbingToggleCommand;
        private double _selectionRectStartTime;
        private double _selectionRectEndTime;
        private double _selectionRectTopPercent;
        private double _selectionRectBottomPercent;
        private bool _selectionRectVisible;
        private bool _isTrackHeaderExpanded;
        private Dictionary<int, float[]> _peakList;
        private bool _isSurroundPanelActivated;
        private uint _surroundPanelTrackIndex;
        private ISurroundTrackData _surroundTrackData;
        private bool _isStorylineActive;
        private TimelineFeatures _features;
        private TimelineEditModes _timelineEditModes;
        private bool _isAutoScrolling;
        private double _volume;
        private double _preSimulateVolume;
        private bool _isSimulateVolumeMode;
        private bool _isMuted;

        private bool _isLogarithmicalZoomStepEnabled = true;
        private bool _isRulerEnabled = true;
        private readonly MarkerList _markers = new MarkerList();
        private bool _magneticMode = true;
        private bool _isMagneticToolMode = true;
        private bool _isDynamicTransitionToolMode = true;
        private SmartButtonModes _smartEditingMode = SmartButtonModes.SmartEditing;
        private AudioMeterLevels _masterAudioLevels = new AudioMeterLevels(new double[1]);
        private bool _forceUpdateSourceVolume = true;

        #endregion

        #region Events...

        public event SelectionChangedHandler SelectionChanged;

        public event Action<uint, uint> FocusChanged;

        public event EventHandler<ClipInsertedEventArgs> ClipInserted;

        public event Action<uint> TransitionInserted;

        #endregion

        /// <summary>
        /// Starts with a 120-unit span and a visible end equal to the minimum timeline length; the
        /// span field is set directly, so the clamping in the VisibleTimespan setter is not applied
        /// here.
        /// </summary>
        public TimelineModel()
        {
            _visibleTimespan = 120;
            _timelineVisibleEnd = SequenceModel.MinTimelineLength;

            // Commands built with a second delegate pair the action with an availability check;
            // the others get only the action.
            _lockTrack = new ModelCommand(ExecuteLockTrack, CanExecuteLockTrack);
            _toggleVideo = new ModelCommand(ExecuteToggleVideo);
            _toggleAudio = new ModelCommand(ExecuteToggleAudio);

            _selectAllCommand = new ModelCommand(ExecuteSelectAll);
            _clearSelectionCommand = new ModelCommand(ExecuteClearSelection);
            _sliceCommand = new ModelCommand(ExecuteSlice);
            _deleteSelectedClipsCommand = new ModelCommand(ExecuteDeleteSelectedClips);
            _resolutionCommand = new ModelCommand(ExecuteResolution);

            _toggleMarkerCommand = new ModelCommand(ExecuteToggleMarker);
            _prevMarkerCommand = new ModelCommand(ExecutePrevMarker);
            _nextMarkerCommand = new ModelCommand(ExecuteNextMarker);
            _toggleMarkerPanelCommand = new ModelCommand(ExecuteToggleMarkerPanel);

            _toggleTrimModeCommand = new ModelCommand(ExecuteToggleTrimModeCommand, CanExecuteToggleTrimModeCommand);
            _toggleVolumeKeyFrameModeCommand = new ModelCommand(ExecuteToggleVolumeKeyFrameMode, CanExecuteToggleVolumeKeyFrameMode);
            _disbandCommand = new ModelCommand(ExecuteDisband); 
            _toggleMagneticCommand = new ModelCommand(ExecuteToggleMagnetic);
            _toggleDynamicTransitionCommand = new ModelCommand(ExecuteDynamicTransition, CanExecuteDynamicTransition);
            _toggleTrackExpanderCommand = new ModelCommand(ExecuteToggleTrackExpander);
            _audioScrubbingToggleCommand = new ModelCommand(ExecuteAudioScrubbingToggle);

            _zoomInCommand = new ModelCommand(ExecuteZoomIn);
            _zoomOutCommand = new ModelCommand(ExecuteZoomOut);
            _zoomSecondsCommand = new ModelCommand(ExecuteZoomSeconds);
            _fitSequencetoWindowCommand = new ModelCommand(ExecuteFitSequencetoWindow);
            _showEveryFrameCommand = new ModelCommand(ExecuteShowEveryFrame);

            _trim10LeftCommand = new ModelCommand(ExecuteTrim10Left);
            _trim10RightCommand = new ModelCommand(ExecuteTrim10Right);
            _trimLeftCommand = new ModelCommand(ExecuteTrimLeft);
            _trimRightCommand = new ModelCommand(ExecuteTrimRight);
            _forwardOneFrameCommand = new ModelCommand(ExecuteForwardOneFrame);
            _backwardOneFrameCommand = new ModelCommand(ExecuteBackwardOneFrame);
            _forward10FramesCommand = new ModelCommand(ExecuteForward10Frames);
            _backward10FramesCommand = new ModelCommand(ExecuteBackward10Frames);
            _gotoNextEditCommand = new ModelCommand(ExecuteGotoNextEdit);
            _gotoNextGapCommand = new ModelCommand(ExecuteGotoNextGap);
            _gotoPreviousEditCommand = new ModelCommand(ExecuteGotoPreviousEdit);
            _gotoPreviousGapCommand = new ModelCommand(ExecuteGotoPreviousGap);
            _gotoHomeCommand = new ModelCommand(ExecuteGotoHome);
            _gotoEndCommand = new ModelCommand(ExecuteGotoEnd);
            _scrollLeftCommand = new ModelCommand(ExecuteScrollLeft);
            _scrollRightCommand = new ModelCommand(ExecuteScrollRight);

            _altModeToggleCommand = new ModelCommand(ExecuteAltModeToggle);
            _insModeToggleCommand = new ModelCommand(ExecuteInsModeToggle);
            _tabToNextTrimPointCommand = new ModelCommand(ExecuteTabToNextTrimPoint);
            _tabToPreviousTrimPointCommand = new ModelCommand(ExecuteTabToPreviousTrimPoint);

            _findSourceCommand = new ModelCommand(ExecuteFindSource);

            _resetVolumeCommand = new ModelCommand(ExecuteResetVolume);

            _setAllTracksSizeCommand = new ModelCommand(ExecuteSetAllTracksSize);

            _insertFirstTrackCommand = new ModelCommand(ExecuteInsertFirstTrack, CanExecuteInsertFirstTrack);

            // Marker edits and marker property changes on the owned list are routed back into this
            // model.
            _markers.ModifyMarker += Marker_ModifyMarker;
            _markers.DeleteMarker += Marker_DeleteMarker;
            _markers.PropertyChanged += OnMarkersPropertyChanged;

            _zoomCalculator = new ZoomCalculator(Double.NegativeInfinity, Double.PositiveInfinity, 0);

            // The model listens to its own event, so raising ClipInserted also runs
            // OnClipInserted.
            ClipInserted += OnClipInserted;
        }

        /// <summary>
        /// The base notification runs first; a frame-rate or video-format change then copies
        /// FrameRate into the marker list, but only when it differs, so no redundant marker update
        /// is made.
        /// </summary>
        protected override void OnPropertyChanged(string PropName)
        {
            base.OnPropertyChanged(PropName);
            switch (PropName)
            { 
                case "FrameRate":
                case "VideoFormat":
                    if(_markers.FrameRate != FrameRate)
                        _markers.FrameRate = FrameRate;
                break;
            }
        }

        #region Protected Methods...

        /// <summary>
        /// Track additions and removals can change the timeline length, so the window and scrubber
        /// are re-clamped after the base handling. An added track becomes the pending scroll
        /// target, a removed track makes the main track the target, and any other change type
        /// leaves a pending target untouched.
        /// </summary>
        protected override bool OnTrackChange(ListElementChangeInfo changeInfo)
        {
            bool bRet = base.OnTrackChange(changeInfo);

            RangeVisibleTimes();

            switch (changeInfo.ChangeType)
            {
                case ListElementChangeType.Added:
                    _scrollToTrackIndexOnRefresh = (int)changeInfo.NewIndex;
                    break;
                case ListElementChangeType.Removed:
                    _scrollToTrackIndexOnRefresh = (int)Sequence.GetMainTrackIndex();
                    break;
            }

            return bRet;
        }

        #endregion

        #region Implementation of IModel
        /// <summary>
        /// A scroll target stored by OnTrackChange is applied after the base refresh and reset to
        /// -1, so it scrolls once and later refreshes do not scroll again.
        /// </summary>
        public override void OnRefreshView(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            base.OnRefreshView(changeInfos, viewChangeState, bForceRefresh);

                    if (_scrollToTrackIndexOnRefresh >= 0)
                    {
                ScrollToTrackIndex = _scrollToTrackIndexOnRefresh;
                _scrollToTrackIndexOnRefresh = -1;
                    }
        }

        /// <summary>
        /// -1 means no pending scroll.
        /// </summary>
        private int _scrollToTrackIndexOnRefresh = -1;
        #endregion

        #region Public properties, methods...
        public IPlayer TimelinePlayer
        {
            get { return _timelinePlayer; }
            set { _timelinePlayer = value; OnPropertyChanged("TimelinePlayer"); }
        }

        /// <summary>
        /// The setter clamps the value before storing it. With TimelineLength 300, VisibleTimespan
        /// 120 and TimelineStart 0, a value of 250 becomes min(180, 250) = 180 and a value of -5
        /// becomes 0. When the timeline is no longer than the span, only the lower bound applies. A
        /// notification is raised only when the stored value changes.
        /// </summary>
        public double VisibleStartTime
        {
            get { return _visibleStartTime; }
            set
            {
                double visibleStartTime;

                if (TimelineLength > VisibleTimespan)
                {
                    visibleStartTime = Math.Min(TimelineLength - VisibleTimespan, Math.Max(TimelineStart, value));
                }
                else
                {
                    visibleStartTime = Math.Max(TimelineStart, value);
                }

                if (_visibleStartTime != visibleStartTime)
                {
                    _visibleStartTime = visibleStartTime;
                    OnPropertyChanged("VisibleStartTime");
                }
            }
        }

        /// <summary>
        /// Clamps the span between MINTIME and the room left before MAXTIMELINEZOOMOUT. After
        /// storing it, the visible end is updated and VisibleStartTime is reassigned to itself,
        /// because the start setter reads VisibleTimespan and must re-clamp against the new span.
        /// The span notification is raised only after the start has been adjusted.
        /// </summary>
        public double VisibleTimespan
        {
            get { return _visibleTimespan; }
            set
            {
                double visibleTimespan = Math.Min(TimelineModel.MAXTIMELINEZOOMOUT - VisibleStartTime, Math.Max(TimelineModel.MINTIME, value));
                if (_visibleTimespan != visibleTimespan)
                {
                    _visibleTimespan = visibleTimespan;
                    UpdateTimelineVisibleEnd();
                    VisibleStartTime = VisibleStartTime;
                    OnPropertyChanged("VisibleTimespan");
                }
            }
        }

        /// <summary>
        /// The timeline end reported to callers is never shorter than the visible end, so the view
        /// can extend past the last clip.
        /// </summary>
        protected override double GetTimelineEnd()
        {
            return Math.Max(base.GetTimelineEnd(), TimelineVisibleEnd);
        }

        /// <summary>
        /// The span is ranged first because the start clamp depends on it. Each self-assignment
        /// runs its setter's clamping logic.
        /// </summary>
        private void RangeVisibleTimes()
        {
            VisibleTimespan = VisibleTimespan;
            VisibleStartTime = VisibleStartTime;
            ScrubberTime = ScrubberTime; // We have to do this to range the scubber and markers again.
        }

        /// <summary>
        /// Centres the position in the view when it is outside the visible window.
        /// </summary>
        public void MoveView(MTime position)
        {
            MoveView(position, true);
        }

        /// <summary>
        /// Brings an off-screen scrubber into view with the scrubber at the right edge rather than
        /// in the centre.
        /// </summary>
        public void ScrollView()
        {
            MoveView(ScrubberTime,false);
        }

        /// <summary>
        /// Unassigned or infinite positions are ignored. The view scrolls only when the position
        /// lies past the visible end but before TimelineEnd, or at or after TimelineStart but
        /// before the visible start. A position beyond TimelineEnd, or exactly on the window edges,
        /// causes no scroll. With start 0, span 120 and position 200, centring gives a start of 140
        /// and right-edge placement gives 80; the VisibleStartTime setter then clamps the result.
        /// </summary>
        protected void MoveView(MTime position, bool setToCenter)
        {
            if (position.IsAssigned && position < MTime.PInfinity && position > MTime.MInfinity)
            {
                if ((((position < TimelineEnd) && (position > (VisibleStartTime + VisibleTimespan)))
                        || ((position >= TimelineStart) && (position < VisibleStartTime))))
                {
                    // Marks the view state as scrolling before the start time changes.
                    ScrollState = ViewChangeStates.scrolling | ViewChangeStates.scrolling;

                    if (setToCenter)
                    {
                        VisibleStartTime = position - (VisibleTimespan / 2);
                    }
                    else
                    {
                        VisibleStartTime = position - VisibleTimespan;
                    }
                }
            }
        }

        /// <summary>
        /// Clamps to TimelineStart through TimelineEnd only once a track structure exists; with
        /// TimelineEnd 300, a value of 500 becomes 300. Math.Max is applied last, so if the end
        /// were below the start the result would be TimelineStart. The base class then ranges the
        /// value further, and that final value becomes the marker list's player position.
        /// </summary>
        protected override double OnRangeScrubberTime(double value)
        {
            double _scrubberTime = value;
            if (TrackStructure != null)
            {
                _scrubberTime = Math.Max(Math.Min(value, TimelineEnd), TimelineStart);
            }

            double rangedScrubberTime = base.OnRangeScrubberTime(_scrubberTime);

            _markers.PlayerPos = new MTime(rangedScrubberTime);

            return rangedScrubberTime;
        }

        /// <summary>
        /// IsScrubbing is true only while the scrubber moves by the offset and the view re-centres
        /// on it. Listeners can use it to tell scrubbing from other scrubber changes.
        /// </summary>
        public void Scrub(MTime diffTime)
        {
            IsScrubbing = true;
            ScrubberTime += diffTime;
            MoveView(ScrubberTime, true);
            IsScrubbing = false;
        }
        #endregion



        /// <summary>
        /// After a nested editor closes, the tracks are scanned in index order, and UInt32.MaxValue
        /// marks a track with no selected clip. The record-in of the first selected clip found is
        /// brought into view and reported as an exclusive selection, and the scan stops at that
        /// track.
        /// </summary>
        protected override void OnMyNestedEditorClosed(IEditorModel editor, ModelShuttingDownEventArgs e)
        {
            base.OnMyNestedEditorClosed(editor, e);

            uint countTracks = Sequence.GetTrackCount();

            for (uint trackIndex = 0; trackIndex < countTracks; ++trackIndex)
            {
                uint clipIndex = GetFirstSelectedClipIndex(trackIndex);

                if (clipIndex != UInt32.MaxValue)
                {
                    ITrack track = Sequence.GetTrack(trackIndex);
                    MTime recIn = track.GetRecIn(clipIndex);

                    MoveView(recIn);

                    if (SelectionChanged != null)
                    {
                        SelectionChanged(SelectionType.Exclusive, trackIndex, recIn);
                    }
                    break;
                }
            }
        }

        #region override

        /// <summary>
        /// On the story track, while the storyline is active, a storyline navigation model is
        /// returned that shares this document, sequence and edited objects. Any other track gets a
        /// navigator model that points back to this timeline and starts with its current navigator
        /// window. A new instance is created on each call.
        /// </summary>
        protected override IModel GetContextNavigationModel(uint trackIndex, uint clipIndex)
        {
            if (IsStorylineActive && Sequence.GetStoryTrackIndex() == trackIndex)
            {
                IStorylineNavigationModel storylineNavigationModel = ClassTypeImplementingInterface.CreateInstance<IStorylineNavigationModel>();
                storylineNavigationModel.Document = Document;
                storylineNavigationModel.Sequence = Sequence;
                storylineNavigationModel.SetActiveObject(ObjectsToEdit);
                return storylineNavigationModel;
            }
            else
            {
                INavigatorModel navigatorModel = ClassTypeImplementingInterface.CreateInstance<INavigatorModel>();
                navigatorModel.TimelineModel = this;
                navigatorModel.NavigatorStartTime = NavigatorStartTime;
                navigatorModel.NavigatorTimespan = NavigatorTimespan;

                return navigatorModel;
            }
        }
        #endregion
    }
}
