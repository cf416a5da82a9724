/*
 * Keeps one track's surround panner values (position, LFE and focus) at the timeline scrubber in
 * step with the panner key frames of the clip there, in both directions. Handlers on the timeline
 * model reload the values from the track when the sequence or frame rate changes or a view refresh
 * touches the panel track. Scrubber moves only retarget the time where key frames are written.
 * Setting a value pushes a committed or simulated key-frame edit through the timeline model, and a
 * refresh flag keeps reloads from echoing back as edits. Key-frame navigation searches clip by
 * clip and reports the found time through MoveView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class SurroundTrackDataModel : Model, ISurroundTrackData
    {
        /// <summary>
        /// Raised by the key-frame navigation methods with the track time of the key frame found,
        /// converted back from clip-relative time; the model itself never sets the scrubber.
        /// </summary>
        public event Action<MTime> MoveView;

        #region Constructor

        /// <summary>
        /// TrackIndex is set before TimelineModel because that setter immediately reloads values
        /// from the track, which reads TrackIndex; the panner starts at 0.5, 0.0, the same default
        /// RefreshPosition uses when no clip covers the scrubber.
        /// </summary>
        public SurroundTrackDataModel(ITimelineModel timelineModel, UInt32 trackIndex, Func<MTime, double> getKeyFrameSnapRange)
        {
            this.TrackIndex = trackIndex;
            _getKeyframeSnapRange = getKeyFrameSnapRange;
            _pannerPosition = new Point(0.5, 0.0);
            this.TimelineModel = timelineModel;
        }

        #endregion

        #region Properties

        public ITimelineModel TimelineModel
        {
            get { return _timelineModel; }

            // Switching models moves the PropertyChanged and ViewRefreshEvent handlers from the
            // old model to the new one, so the old model stops driving this instance; a null model
            // leaves nothing subscribed and skips the reload.
            set
            {
                if (_timelineModel != value)
                {
                    if ( _timelineModel != null )
                    {
                        _timelineModel.PropertyChanged -= OnTimelineModelPropertyChanged;
                        _timelineModel.ViewRefreshEvent -= OnTimelineModelRefresh;
                    }
                    _timelineModel = value;
                    if (_timelineModel != null)
                    {
                        _timelineModel.PropertyChanged += OnTimelineModelPropertyChanged;
                        _timelineModel.ViewRefreshEvent += OnTimelineModelRefresh;
                    }
                    OnTimelineModelChanged();
                    OnPropertyChanged("TimelineModel");
                }
            }
        }

        public UInt32 TrackIndex
        {
            get { return _trackIndex; }

            set
            {
                if (_trackIndex != value)
                {
                    _trackIndex = value;
                    OnPropertyChanged("TrackIndex");
                }
            }
        }

        /// <summary>
        /// Reads through the timeline model without a null check, so a timeline model must be set
        /// before any key-frame method runs.
        /// </summary>
        protected ISequence Sequence
        {
            get
            {
                return _timelineModel.Sequence;
            }
        }

        /// <summary>
        /// Null when there is no sequence or the track index is past the last track;
        /// RefreshPosition checks for this, but the key-frame methods call Track directly.
        /// </summary>
        protected ITrack Track
        {
            get
            {
                if ((Sequence != null) && (TrackIndex >= 0) && TrackIndex < Sequence.GetTrackCount())
                {
                    return Sequence.GetTrack(TrackIndex);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// One frame of the video format, used as the tolerance for treating a time as lying on a
        /// key frame and for skipping the key under the playhead while navigating.
        /// </summary>
        protected double FrameLength            // seconds
        {
            get
            {
                return (double)_timelineModel.VideoFormat.FrameLength;
            }
        }

        public bool IsSimulationMode
        {
            get { return _isSimulationMode; }

            // Entering simulation snapshots the current values and freezes the insert time at the
            // scrubber; while simulating, RefreshPosition stops overwriting the values and
            // scrubber moves no longer retarget the insert time. On leaving, one committed key
            // frame is written at that frozen time only if a value changed; LFE is compared with a
            // tolerance, position and focus exactly.
            set
            {
                if (_isSimulationMode != value)
                {
                    _isSimulationMode = value;
                    OnPropertyChanged("IsSimulationMode");
                    if (_isSimulationMode)
                    {
                        // On simulation mode recorder initial position
                        _initialPannerPosition = PannerPosition;
                        _initialLFE = LFE;
                        _initialFocus = Focus;
                        _keyFrameInsertTime = TimelineModel.ScrubberTime;
                    }
                    else
                    {
                        if ( _initialPannerPosition != PannerPosition || !DoubleUtil.AreClose( _initialLFE, LFE) || _initialFocus != Focus)
                        {
                            this.SetKeyFrame(_keyFrameInsertTime);  // add a key frame on the position where simulation start
                        }
                    }
                }
            }
        }

        public Point PannerPosition
        {
            get { return _pannerPosition; }

            // A change made outside a refresh writes a key frame at the insert time, so dragging
            // the panner edits the track directly; values loaded by RefreshPosition skip this so
            // what was just read is not written back.
            set
            {
                if (_pannerPosition != value)
                {
                    _pannerPosition = value;
                    OnPropertyChanged("PannerPosition");

                    if ( !_isRefreshingDataValues )
                    {
                        SetKeyFrame(_keyFrameInsertTime);
                    }
                }
            }
        }

        public double LFE
        {
            get { return _lfe; }
            set
            {
                if (_lfe != value)
                {
                    _lfe = value;
                    OnPropertyChanged("LFE");
                    if ( !_isRefreshingDataValues )
                    {
                        SetKeyFrame(_keyFrameInsertTime);
                    }
                }
            }
        }

        public UInt32 Focus
        {
            get { return _focus; }
            // Unlike position and LFE, a focus change goes through SetFocus, which sends a
            // SetFocus edit with the add-key flag off.
            set
            {
                if (_focus != value)
                {
                    _focus = value;
                    OnPropertyChanged("Focus");

                    if (!_isRefreshingDataValues)
                    {
                        SetFocus(_keyFrameInsertTime);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the delegate first so a handler removed between the null check and the call
        /// cannot cause a null invocation.
        /// </summary>
        protected void RaiseMoveView( MTime time )
        {
            Action<MTime> moveView = MoveView;
            if ( moveView != null)
            {
                moveView(time);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs after every model swap: aligns the insert time with the new model's scrubber and
        /// loads the values at that time.
        /// </summary>
        private void OnTimelineModelChanged()
        {
            if (_timelineModel != null)
            {
                _keyFrameInsertTime = TimelineModel.ScrubberTime;
                RefreshPosition(TimelineModel.ScrubberTime);
            }
        }

        /// <summary>
        /// Sequence or frame-rate changes can alter which clip and values lie under the scrubber,
        /// so they trigger a reload; scrubber moves only update the insert time and do not reload.
        /// </summary>
        protected virtual void OnTimelineModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            switch ( e.PropertyName )
            {
                case "Sequence":
                case "FrameRate":
                    RefreshPosition(TimelineModel.ScrubberTime);
                    break;

                case "ScrubberTime":    if ( !IsSimulationMode )
                        {
                            _keyFrameInsertTime = TimelineModel.ScrubberTime;
                        }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reloads only when the panel track index reported by the timeline model is within the
        /// sequence's track count and that track is among the changed objects; any other refresh
        /// leaves the current values in place.
        /// </summary>
        protected virtual void OnTimelineModelRefresh(IList< ObjectChangedInfo > changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // Query the track index. We always want to make sure the track has not been removed.
            if (TimelineModel != null && 
                TimelineModel.Sequence != null && 
                TimelineModel.SurroundPanelTrackIndex < TimelineModel.Sequence.GetTrackCount())
            {

                if (RefreshDetection.IsTrackInChangedInfos(TimelineModel.Sequence, changeInfos, TimelineModel.SurroundPanelTrackIndex))
                {
                    RefreshPosition(TimelineModel.ScrubberTime);
                    return;
                }
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Does nothing without a track or while simulating, so live simulated values are not
        /// replaced. The range from the position to just above it selects the clips under the
        /// scrubber; with none, the values fall back to 0.5, 0.0, LFE 0 and focus 0.
        /// </summary>
        public void RefreshPosition( MTime position )   // seconds
        {

            if (null == Track)
            {
                return;
            }

            if ( !IsSimulationMode )
            {
                UInt32 startClipIndex;
                UInt32 endClipIndex;
                Track.GetRange(position, new MTime((double)position).VariedUp(), out startClipIndex, out endClipIndex);

                double x = 0.5;
                double y = 0.0;
                double lfe = 0.0;
                uint focus = 0;
                double otherValue = 0.0;
                if ((endClipIndex - startClipIndex) > 0)
                {
                    IPannerKeyFrameList pannerKeys = Track.GetPannerKeys(startClipIndex);
                    if (pannerKeys != null)
                    {
                        // Converts track time to the clip's source time: a clip placed at 10 s on
                        // the track with mark-in 2 s, read at track time 12 s, gives 12 - 10 + 2 =
                        // 4 s into the clip.
                        var ClipPosition = position - Track.GetRecIn(startClipIndex) + Track.GetMarkIn(startClipIndex);
                        pannerKeys.GetValues(ClipPosition, ref x, ref y, ref lfe, ref otherValue);
                        focus = pannerKeys.GetFocus();
                    }
                }
                // The flag stays set across all three assignments so their setters raise change
                // notifications but write no key frames.
                _isRefreshingDataValues = true;
                PannerPosition = new Point(x, y);
                LFE = lfe;
                Focus = focus;
                _isRefreshingDataValues = false;
            }
        }

        /// <summary>
        /// Only the first clip covering the time is addressed; the edit is simulated in simulation
        /// mode and committed otherwise, and carries the current position, LFE and focus.
        /// </summary>
        void SetFocus(double timePosition) // seconds
        {
            UInt32 startClipIndex;
            UInt32 endClipIndex;
            Track.GetRange(timePosition, new MTime(timePosition).VariedUp(), out startClipIndex, out endClipIndex);
            
            if ((endClipIndex - startClipIndex) > 0)
            {
                // position is in reference to the track
                double p = (double)(timePosition - Track.GetRecIn(startClipIndex) + Track.GetMarkIn(startClipIndex));

                TimelineModel.DoEditAction(EditActions.panKeyFrame,
                    IsSimulationMode ? EditActionType.simulateIt : EditActionType.doIt,
                    new EditActionParameterPanKeyFrame(
                        ViewKeyFrameListAction.SetFocus,
                        new MTime(p),
                        new MTime(0.0),
                        0.0,
                        TrackIndex,
                        startClipIndex,
                        PannerPosition.X,
                        PannerPosition.Y,
                        LFE,
                        Focus,
                        _getKeyframeSnapRange(timePosition),
                        false));   // Don't add key frame
                         
            }
        }


        /// <summary>
        /// Deletes when a key frame lies within one frame of the time, otherwise writes one there
        /// with the current values.
        /// </summary>
        public void ToggleKeyFrame(double timePosition)     // seconds
        {
            if (IsOverKeyFrame(timePosition))
            {
                DeleteKeyFrame(timePosition);
            }
            else
            {
                SetKeyFrame(timePosition);
            }
        }

        /// <summary>
        /// Outside simulation the edit is always committed. In simulation it is simulated only when
        /// a key already sits at the time; if none does, a committed edit with the add-key flag set
        /// creates it, and later changes at that time are then simulated.
        /// </summary>
        public void SetKeyFrame(double timePosition) // seconds
        {
            UInt32 startClipIndex;
            UInt32 endClipIndex;
            Track.GetRange(timePosition, new MTime(timePosition).VariedUp(), out startClipIndex, out endClipIndex);
            if ((endClipIndex - startClipIndex) > 0)
            {
                // position is in reference to the track
                double p = (double)(timePosition - Track.GetRecIn(startClipIndex) + Track.GetMarkIn(startClipIndex));

                EditActionType editActionType = IsOverKeyFrame(timePosition) && IsSimulationMode ? EditActionType.simulateIt : EditActionType.doIt;
                bool addKey = !IsOverKeyFrame(timePosition);
                TimelineModel.DoEditAction(EditActions.panKeyFrame, editActionType, 
                    new EditActionParameterPanKeyFrame(
                        ViewKeyFrameListAction.AddKey,
                        new MTime(p),
                        new MTime(0.0),
                        0.0,
                        TrackIndex,
                        startClipIndex,
                        PannerPosition.X,
                        PannerPosition.Y,
                        LFE,
                        Focus,
                        _getKeyframeSnapRange(timePosition),
                        addKey));
            }
        }

        /// <summary>
        /// Finds the clip through SequenceHelper rather than Track.GetRange and removes only the
        /// nearest key within one frame, passing that key's own clip-relative position.
        /// </summary>
        public void DeleteKeyFrame(double timePosition) // seconds
        {
            UInt32 clipIndex;
            bool found = SequenceHelper.GetClipIndexFromTime(timePosition, Sequence, TrackIndex, out clipIndex);
            if (!found)
            {
                return;
            }

            IPannerKeyFrameList pannerKeyFrameList = SequenceHelper.GetPannerKeyFrameList(Sequence, TrackIndex, clipIndex);
            if (pannerKeyFrameList != null && pannerKeyFrameList.Count > 0)
            {
                IKeyFrame foundKeyFrame = null;
                if (IsOverKeyFrame(timePosition, out foundKeyFrame))
                {
                    TimelineModel.DoEditAction(EditActions.panKeyFrame,
                        IsSimulationMode ? EditActionType.simulateIt : EditActionType.doIt,
                        new EditActionParameterPanKeyFrame(
                            ViewKeyFrameListAction.DeleteKey,
                            foundKeyFrame.Position,
                            new MTime(0.0),
                            0.0,
                            TrackIndex,
                            clipIndex,
                            PannerPosition.X,
                            PannerPosition.Y,
                            LFE,
                            Focus,
                            _getKeyframeSnapRange(timePosition),
                            false));   // Don't add key
                }
            }
        }

        /// <summary>
        /// Clears the key frames of the first clip covering the time; position and panner
        /// coordinates are sent as zero.
        /// </summary>
        public void DeleteAllKeyFrames(double timePosition) // seconds
        {
            UInt32 startClipIndex;
            UInt32 endClipIndex;
            Track.GetRange(timePosition, new MTime(timePosition).VariedUp(), out startClipIndex, out endClipIndex);
            if ((endClipIndex - startClipIndex) > 0)
            {
                TimelineModel.DoEditAction(EditActions.panKeyFrame, 
                    IsSimulationMode ? EditActionType.simulateIt : EditActionType.doIt,
                    new EditActionParameterPanKeyFrame(
                        ViewKeyFrameListAction.DeleteAllKeys,
                        new MTime(0.0),
                        new MTime(0.0),
                        0.0,
                        TrackIndex,
                        startClipIndex,
                        0.0,
                        0.0,
                        LFE,
                        Focus,
                        _getKeyframeSnapRange(timePosition),
                        false));   // Don't add key frame
                
            }
        }

        /// <summary>
        /// Both navigation entry points return silently when no clip lies at the time; otherwise
        /// the search walks clips toward the start or end until a key is found.
        /// </summary>
        public void MoveToLeftKeyFrame( double timePosition )       // seconds
        {
            UInt32 clipIndex;
            bool found = SequenceHelper.GetClipIndexFromTime(timePosition, Sequence, TrackIndex, out clipIndex);
            if (!found)
            {
                return;
            }

            MoveToPreviousKeyFrame(timePosition, clipIndex);
        }

        public void MoveToRightKeyFrame(double timePosition)       // seconds
        {
            UInt32 clipIndex;
            bool found = SequenceHelper.GetClipIndexFromTime(timePosition, Sequence, TrackIndex, out clipIndex);
            if (!found)
            {
                return;
            }

            MoveToNextKeyFrame(timePosition, clipIndex);
        }

        // Check if over a KeyFrame (for active state)
        public bool IsOverKeyFrame(double timePosition) // seconds
        {
            IKeyFrame foundKeyFrame = null;
            return IsOverKeyFrame(timePosition, out foundKeyFrame);
        }

        /// <summary>
        /// The test time is made clip-relative and matched against the nearest key; the distance
        /// must be strictly under one frame. At 25 fps a frame is 0.04 s, so a key at 4.00 s
        /// matches 4.03 s but not 4.04 s.
        /// </summary>
        public bool IsOverKeyFrame(double timePosition, out IKeyFrame outkeyframe)
        {
            outkeyframe = null;

            UInt32 clipIndex;
            bool found = SequenceHelper.GetClipIndexFromTime(timePosition, Sequence, TrackIndex, out clipIndex);
            if (!found)
            {
                return false;
            }

            IPannerKeyFrameList keyFrameList = SequenceHelper.GetPannerKeyFrameList(Sequence, TrackIndex, clipIndex);
            if (keyFrameList != null && keyFrameList.Count > 0)
            {
                MTime testTime = (MTime)timePosition - Track.GetRecIn(clipIndex) + Track.GetMarkIn(clipIndex);
                IKeyFrame nearestKeyFrame = GetNearestKeyframe((double)testTime, keyFrameList);
                if (nearestKeyFrame != null && Math.Abs(testTime - nearestKeyFrame.Position) < FrameLength)
                {
                    outkeyframe = nearestKeyFrame;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns NaN for an empty list; the callers here only pass non-empty lists.
        /// </summary>
        private double GetNearestKeyframeDistance( double time, IPannerKeyFrameList list )
        {
            IKeyFrame found = GetNearestKeyframe(time, list);
            if ( found != null )
            {
                return (double) Math.Abs(found.Position - (MTime)time);
            }
            return double.NaN;
        }

        /// <summary>
        /// Linear scan over all keys; on equal distances the earlier key in list order is kept
        /// because the comparison is strict.
        /// </summary>
        private IKeyFrame GetNearestKeyframe( double time, IPannerKeyFrameList list )
        {
            IKeyFrame foundKeyFrame = null;
            MTime min = MTime.Unassigned;

            foreach (var keyFrame in list)
            {
                MTime delta = (MTime)Math.Abs(keyFrame.Position - (MTime)time);
                if (min.IsUnassigned || delta < min)
                {
                    min = delta;
                    foundKeyFrame = keyFrame;
                }
            }
            return foundKeyFrame;
        }

        /// <summary>
        /// Keys no further before the position than the nearest key's distance are skipped, so the
        /// key under the playhead is not returned again. With keys at 1.0, 2.0 and 3.0 s, position
        /// 2.01 s and a 0.04 s frame, the threshold is 0.01, so 2.0 is skipped and the result is
        /// 1.0. If the nearest key is a frame or more away the threshold is 0 and any earlier key
        /// qualifies.
        /// </summary>
        private bool MoveToPreviousKeyFrame(double timePosition, uint clipIndex)
        {
            IPannerKeyFrameList PannerKeys = SequenceHelper.GetPannerKeyFrameList(this.Sequence, this.TrackIndex, clipIndex);
            MTime ClipPosition = (MTime)timePosition - Track.GetRecIn(clipIndex) + Track.GetMarkIn(clipIndex);

            if (PannerKeys != null && PannerKeys.Count > 0)
            {

                double nearestKeyframeDistance = GetNearestKeyframeDistance((double)ClipPosition, PannerKeys);
                if (nearestKeyframeDistance == MTime.Unassigned || nearestKeyframeDistance >= FrameLength)
                {
                    nearestKeyframeDistance = 0.0;
                }

                MTime lastpos = MTime.Unassigned;
                // The loop stops at the first key after the position, which yields the latest
                // qualifying earlier key when keys are listed by ascending position.
                foreach (IKeyFrame keyframe in PannerKeys)
                {
                    if ( keyframe.Position > ClipPosition && lastpos.IsAssigned )
                    {
                        RaiseMoveView(lastpos + Track.GetRecIn(clipIndex) - Track.GetMarkIn(clipIndex));
                        return true;
                    }

                    if ((ClipPosition - keyframe.Position) > (MTime)nearestKeyframeDistance)
                    {
                        lastpos = keyframe.Position;
                    }
                }

                if (lastpos.IsAssigned)
                {
                    RaiseMoveView(lastpos + Track.GetRecIn(clipIndex) - Track.GetMarkIn(clipIndex));
                    return true;
                }
            }

            // With no match in this clip, the same track time is tried against the previous clip,
            // stopping after clip 0.
            if (clipIndex > 0)
            {
                return MoveToPreviousKeyFrame(timePosition, clipIndex-1);
            }
            return false;
        }

        /// <summary>
        /// Mirrors the previous-key search: the first key more than the threshold after the
        /// position wins, and its clip time is converted back to track time for MoveView.
        /// </summary>
        private bool MoveToNextKeyFrame(double timePosition, uint clipIndex)
        {
            IPannerKeyFrameList keyFrameList = SequenceHelper.GetPannerKeyFrameList(Sequence, TrackIndex, clipIndex);
            if (keyFrameList != null && keyFrameList.Count > 0)
            {
                MTime clipPosition = ((MTime)timePosition - Track.GetRecIn(clipIndex)) + Track.GetMarkIn(clipIndex);

                double nearestKeyframeDistance = GetNearestKeyframeDistance((double)clipPosition, keyFrameList);
                if ((nearestKeyframeDistance == MTime.Unassigned) || (nearestKeyframeDistance >= FrameLength))
                {
                    nearestKeyframeDistance = 0.0;
                }

                foreach(IKeyFrame keyFrame in keyFrameList)
                {
                    if ((keyFrame.Position - clipPosition) > nearestKeyframeDistance)
                    {
                        RaiseMoveView(keyFrame.Position + Track.GetRecIn(clipIndex) - Track.GetMarkIn(clipIndex));
                        return true;
                    }
                }
            }
            // Continues into the following clip with the same track time until the last clip on
            // the track has been searched.
            ++clipIndex ;
            UInt32 clipCount = Track.GetClipCount();
            if ((clipCount - clipIndex) > 0)
            {
                return MoveToNextKeyFrame(timePosition, clipIndex);
            }
            return false;
        }


        #endregion


        #region Member Data

        /// <summary>
        /// Called with a time in seconds; its result is the snap range sent with every key-frame
        /// edit action.
        /// </summary>
        Func<MTime, double> _getKeyframeSnapRange;

        ITimelineModel _timelineModel;

        UInt32 _trackIndex;

        Point _pannerPosition;   // screen coordinates in range [0,1]
        UInt32 _focus;           // screen coordinate in range [0,1] 
        double _lfe;             // screen coordinates in range [0,1]
        bool _isSimulationMode;
        /// <summary>
        /// Set only inside RefreshPosition, to stop the value setters from writing key frames.
        /// </summary>
        bool _isRefreshingDataValues;

        /// <summary>
        /// Target of every key frame written by the value setters; it follows the scrubber outside
        /// simulation and stays fixed while simulating.
        /// </summary>
        double _keyFrameInsertTime = 0.0;   // Time when the the last user simulation was performed

        // Used to check if we need to record a ketframe on closing when recording simulation.
        Point _initialPannerPosition;
        double _initialLFE;
        UInt32 _initialFocus;
        #endregion
    }
}
