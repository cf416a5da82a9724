/*
 * Holds the timeline's bindable UI state (track header, surround panel, tool and edit modes, audio
 * levels and features) and derives the effective edit mode. It also computes trim points from each
 * track's trim selection, raises one event per inserted clip, and manages master volume with mute
 * and simulate modes. Most setters notify only on an actual change, and volume changes reach the
 * sequence as SetMasterVolume edit actions. Trim point lists pair a record time with a flag that
 * is true for the start side of a selection and false for the end side. A guard flag lets
 * UpdateVolume copy the sequence's volume into Volume without sending an edit back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, IVolumeOperator
    {
        #region public properties
        /// <summary>
        /// OnGetMarkInMarkOut function is called by TimelineModel to get the MarkIn/MarkOut from MTS.
        /// MTS should connect this function to the TimelineModel.GetMarkInMarkOut
        /// </summary>
        private void OnGetMarkInMarkOut(
            out MTime markIn, out MTime markOut, out SourceCategories sourceCategory)
        {
            // Out parameters must be assigned on every path, so these defaults are set first and
            // are what callers get when no handler is attached.
            markIn = MTime.Unassigned;
            markOut = MTime.Unassigned;
            sourceCategory = SourceCategories.AV;
            
            // When GetMarkInMarkOut is attached, its out values replace the defaults.
            if (GetMarkInMarkOut != null)
            {
                GetMarkInMarkOut(out markIn, out markOut, out sourceCategory);
            }
        }
        public bool IsTrackHeaderExpanded
        {
            get
            {
                return _isTrackHeaderExpanded;
            }
            set
            {
                if (_isTrackHeaderExpanded != value)
                {
                    _isTrackHeaderExpanded = value;
                    OnPropertyChanged("IsTrackHeaderExpanded");
                }
            }
        }
        /// <summary>
        /// The Peak values of each track.
        /// </summary>
        public Dictionary<int, float[]> PeakList
        {
            get
            {
                return _peakList;
            }
            set
            {
                // Unlike the guarded setters, this one notifies on every assignment, including
                // when the same dictionary instance is assigned again.
                _peakList = value;
                OnPropertyChanged("PeakList");
            }
        }
        /// <summary>
        /// Activate or deactivate surround panel.
        /// Use property binding to mute HID events.
        /// </summary>
        public bool IsSurroundPanelActivated
        {
            get
            {
                return _isSurroundPanelActivated;
            }
            set
            {
                _isSurroundPanelActivated = value;
                OnPropertyChanged("IsSurroundPanelActivated");
            }
        }
        /// <summary>
        /// The index of current surround track.
        /// </summary>
        public uint SurroundPanelTrackIndex
        {
            get
            {
                return _surroundPanelTrackIndex;
            }
            private set
            {
                // Private setter: the index follows SurroundTrackData and is updated when that
                // object is assigned or reports a TrackIndex change.
                _surroundPanelTrackIndex = value;
                OnPropertyChanged("SurroundPanelTrackIndex");
            }
        }
        /// <summary>
        /// Surround track data.
        /// </summary>
        public ISurroundTrackData SurroundTrackData
        {
            get
            {
                return _surroundTrackData;
            }
            set
            {
                // Unregister monitoring parameters from the track which is no longer referenced
                if (_surroundTrackData != null)
                {
                    _surroundTrackData.PropertyChanged -= OnSurroundTrackDataPropertyChanged;
                }

                _surroundTrackData = value;

                // Register track source
                if (_surroundTrackData != null)
                {
                    _surroundTrackData.PropertyChanged += OnSurroundTrackDataPropertyChanged;
                    // Assigning null leaves SurroundPanelTrackIndex at its previous value.
                    SurroundPanelTrackIndex = _surroundTrackData.TrackIndex;
                }

                OnPropertyChanged("SurroundTrackData");
            }
        }
        protected void OnSurroundTrackDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only TrackIndex is mirrored; other property names are ignored.
            switch (e.PropertyName)
            {
                case "TrackIndex":
                    SurroundPanelTrackIndex = _surroundTrackData.TrackIndex;
                    break;
                default:
                    break;
            }
        }
        public override SequenceEditMode EditMode
        {
            get
            {
                // Maps the tool and modifier flags to a mode, using the _Trim variant when
                // IsStaticTrimMode is set. With the smart tool, AltMode gives Alternate and
                // otherwise Smart. With the Overwrite tool, no AltMode and no InsMode gives
                // Overwrite and any flag gives Ripple; the Insert tool is the reverse. For
                // example, Insert with InsMode and static trim gives Overwrite_Trim.
                switch (SmartEditingMode)
                {
                    case SmartButtonModes.SmartEditing:
                        if (AltMode)
                        {
                            return IsStaticTrimMode ? SequenceEditMode.Alternate_Trim : SequenceEditMode.Alternate;
                        }

                        return IsStaticTrimMode ? SequenceEditMode.Smart_Trim : SequenceEditMode.Smart;
                    case SmartButtonModes.Overwrite:
                        if (!AltMode && !InsMode)
                        {
                            return IsStaticTrimMode ? SequenceEditMode.Overwrite_Trim : SequenceEditMode.Overwrite;
                        }

                        return IsStaticTrimMode ? SequenceEditMode.Ripple_Trim : SequenceEditMode.Ripple;
                    case SmartButtonModes.Insert:
                        if (!AltMode && !InsMode)
                        {
                            return IsStaticTrimMode ? SequenceEditMode.Ripple_Trim : SequenceEditMode.Ripple;
                        }

                        return IsStaticTrimMode ? SequenceEditMode.Overwrite_Trim : SequenceEditMode.Overwrite;
                }
                
                // Any other tool value falls back to plain Smart, whatever the trim flag is.
                return SequenceEditMode.Smart;
            }
        }

        /// <summary>
        /// Indicates the current tool. 
        /// It determines whether to trim mode or extend mode should be activated when mouse down, while ADD EDIT TOOL exclusively uses extend mode.
        /// </summary>
        public SmartButtonModes SmartEditingMode
        {
            get
            {
                return _smartEditingMode;
            }
            set
            {
                // SmartEditingMode never be SmartButtonModes.Undefined because it means no selected tool. 
                if (value == SmartButtonModes.Undefined || _smartEditingMode == value)
                    return;
            
                _smartEditingMode = value;
                OnPropertyChanged("SmartEditingMode");
            }
        }

        /// <summary>
        /// The state of storyline legend.
        /// </summary>
        public bool IsStorylineActive
        {
            get
            {
                return _isStorylineActive;
            }
            set
            {
                if (_isStorylineActive != value)
                {
                    _isStorylineActive = value;
                    OnPropertyChanged("IsStorylineActive");
                }
            }
        }

        /// <summary>
        /// The master audio levels
        /// </summary>
        public AudioMeterLevels MasterAudioLevels
        {
            get
            {
                return _masterAudioLevels;
            }
            set
            {
                _masterAudioLevels = value;
                OnPropertyChanged("MasterAudioLevels");
            }
        }
        /// <summary>
        /// these features define the allowable actions in the timeline
        /// </summary>
        public TimelineFeatures Features
        {
            get
            {
                return _features;
            }
            set
            {
                if (_features != value)
                {
                    _features = value;
                    OnPropertyChanged("Features");
                }
            }
        }
        protected override void OnIsScrubbingChanged(bool isScrubbing)
        {
            // Starting to scrub clears every timeline edit mode; stopping restores nothing.
            if (isScrubbing)
            {
                // set all the edit modes off
                TimelineEditModes = TimelineEditModes.none;
            }
        }
        public TimelineEditModes TimelineEditModes
        {
            get
            {
                return _timelineEditModes;
            }
            set
            {
                if (_timelineEditModes != value)
                {
                    _timelineEditModes = value;
                    OnPropertyChanged("TimelineEditModes");
                }
            }
        }
        public bool IsAutoScrolling
        {
            get
            {
                return _isAutoScrolling;
            }
            set
            {
                if (_isAutoScrolling != value)
                {
                    _isAutoScrolling = value;
                    OnPropertyChanged("IsAutoScrolling");
                }
            }
        }
        /// <summary>
        /// Returns up to two points from the track's trim selection, one for the start side (true)
        /// and one for the end side (false), or an empty list when the track has no selection. On
        /// the start side, Gap uses the start clip's end, Fade its fade-in time, and other non-None
        /// types its rec in. On the end side, Fade uses the fade-out time, Gap the end clip's rec
        /// in, and others that clip's end.
        /// </summary>
        public List<KeyValuePair<double, bool>> GetTrimPoints(ITrack track)
        {
            var result = new List<KeyValuePair<double, bool>>();
            uint startClip;
            uint endClip;
            TrimType startTrimType;
            TrimType endTrimType;

            if (track.Trim_GetSelection(out startClip, out startTrimType, out endClip, out endTrimType))
            {
                if (startTrimType == TrimType.Gap)
                {
                    // The end of the start clip; for example, rec in 100 and duration 40 give the
                    // point 140, flagged true.
                    result.Add(new KeyValuePair<double, bool>(track.GetRecIn(startClip) + track.GetDuration(startClip), true));
                }
                else if (startTrimType == TrimType.Fade)
                {
                    result.Add(new KeyValuePair<double, bool>(track.GetRecFadeIn(startClip), true));
                }
                else if (startTrimType != TrimType.None)
                {
                    result.Add(new KeyValuePair<double, bool>(track.GetRecIn(startClip), true));
                }
                if (endTrimType == TrimType.Fade)
                {
                    result.Add(new KeyValuePair<double, bool>(track.GetRecFadeOut(endClip), false));
                }
                else if (endTrimType == TrimType.Gap)
                {
                    // For Gap the end side uses the end clip's start, while the start side uses
                    // the start clip's end.
                    result.Add(new KeyValuePair<double, bool>(track.GetRecIn(endClip), false));
                }
                else if (endTrimType != TrimType.None)
                {
                    result.Add(new KeyValuePair<double, bool>(track.GetRecIn(endClip) + track.GetDuration(endClip), false));
                }
            }

            return result;
        }
        public double CurrentTrimPointPosition
        {
            get
            {
                // Collects points from every track; when there are none, the current scrubber time
                // is returned instead.
                var possibleTrimPoints = GetTrimPoints();
                if (possibleTrimPoints.Count == 0)
                {
                    return ScrubberTime;
                }
                else // more than 1 choice - choose the closest

                {
                    if (possibleTrimPoints.Count > 1)
                    {
                        // Sorting by distance to ScrubberTime puts the nearest point at index 0;
                        // for example, scrubber 100 with points 80 and 130 yields 80. List.Sort is
                        // unstable, so the winner of an equal-distance tie is not fixed.
                        possibleTrimPoints.Sort((a, b) => Math.Abs(ScrubberTime - a).CompareTo(Math.Abs(ScrubberTime - b)));
                    }
                    return possibleTrimPoints[0];
                }
            }
        }
        /// <summary>
        /// Flattens the record times of every track's trim points in track order and drops the
        /// start/end flags.
        /// </summary>
        private List<double> GetTrimPoints()
        {
            var possibleTrimPoints = new List<double>();
            uint count = Sequence.GetTrackCount();
            for (uint i = 0; i < count; i++)
            {
                var track = Sequence.GetTrack(i);
                possibleTrimPoints.AddRange(GetTrimPoints(track).Select(trimPoint => trimPoint.Key));
            }
            return possibleTrimPoints;
        }
        /// <summary>
        /// this is used by the live preview managed extension
        /// </summary>
        public int GetTrimPointsCount()
        {
            // Rebuilds the full list across all tracks on each call just to count it.
            return GetTrimPoints().Count;
        }
        /// <summary>
        /// Reads the selection the same way as GetTrimPoints(track), but only Gap sides produce
        /// points; Fade, None and other types add nothing.
        /// </summary>
        public List<KeyValuePair<double, bool>> GetGapTrimPoints(ITrack track)
        {
            var result = new List<KeyValuePair<double, bool>>();
            uint startClip;
            uint endClip;
            TrimType startTrimType;
            TrimType endTrimType;

            if (track.Trim_GetSelection(out startClip, out startTrimType, out endClip, out endTrimType))
            {
                if (startTrimType == TrimType.Gap)
                {
                    result.Add(new KeyValuePair<double, bool>(track.GetRecIn(startClip) + track.GetDuration(startClip), true));
                }
                if (endTrimType == TrimType.Gap)
                {
                    result.Add(new KeyValuePair<double, bool>(track.GetRecIn(endClip), false));
                }
            }

            return result;
        }

        private TimelineInsertMenuItemHandler _insertMenu;

        public event TimelineInsertMenuItemHandler InsertMenu
        {
            // Handlers are kept in the _insertMenu delegate field, which OnInsertMenu invokes directly.
            add { _insertMenu = (TimelineInsertMenuItemHandler)Delegate.Combine(_insertMenu, value); }
            remove { _insertMenu = (TimelineInsertMenuItemHandler)Delegate.Remove(_insertMenu, value); }
        }

        /// <summary>
        /// Calls each subscribed handler in subscription order with the object; does nothing when
        /// there are no subscribers.
        /// </summary>
        public void OnInsertMenu(IDbObject obj)
        {
            if (_insertMenu != null)
            {
                _insertMenu(obj);
            }
        }

        public void ShowEditClipErrorMessage()
        {
            // Throws when no IErrorHandler is registered instead of skipping the message.
            var errorHandler = PublicInterface.Get<IErrorHandler>();
            if (errorHandler == null)
            {
                throw new InvalidOperationException("IErrorHandler implementation is not found");
            }

            // Caption and message are looked up by resource key, and the error is shown modally
            // over the application's main window.
            var caption = StringTranslator.GetString("MECNS.BasicTimelineControl.ErrorCaption");
            var message = StringTranslator.GetString("MECNS.BasicTimelineControl.TrackMonitoringVideo");
            errorHandler.ReportModalError(Application.Current.MainWindow, "MovieEditor", message, caption);
        }



        /// <summary>
        /// Pending inserted ids are consumed once: the list is passed on and then cleared, whether
        /// or not any event was raised.
        /// </summary>
        private void ProcessInsertedClips()
        {
            if (_insertedClips == null)
                return;

            ProcessInsertedClipsCore(_insertedClips);
            _insertedClips = null;
        }

        private void ProcessInsertedClipsCore(IList<ID> objs)
        {
            // Without a document or a ClipInserted handler nothing is raised, and the caller still clears
            // the pending list.
            if (Document == null)
                return;

            if (ClipInserted == null)
                return;

            bool isInsertionStart = true;
            
            foreach (var objId in _insertedClips)
            {
                // An id the document cannot return ends the loop, so later ids raise no events.
                var snapshot = Document.GetObject(objId);
                if (snapshot == null)
                    break;

                // Non-clip objects are passed over. Each clip object raises one event, and only the
                // first one carries the insertion-start flag.
                if (snapshot.Is<IBaseClip>())
                {
                    uint trackIndex, clipIndex;

                    // A clip the sequence cannot locate raises no event but still clears the
                    // insertion-start flag for the clips after it.
                    if (Sequence.GetTrackAndIndex(objId, out trackIndex, out clipIndex))
                    {
                        var eventArgs = new ClipInsertedEventArgs(
                            IsDocumentSimulating, isInsertionStart, objId, trackIndex, clipIndex);
                        ClipInserted(this, eventArgs);
                        // A handler that sets Handled stops the remaining clips from being
                        // reported.
                        if (eventArgs.Handled)
                            break;
                    }
                    isInsertionStart = false;
                }
            }
        }

        /// <summary>
        /// Acts only on the insertion-start clip. With auto-scrolling off, the view moves when the
        /// clip's start lies outside VisibleStartTime to VisibleStartTime + VisibleTimespan. For a
        /// non-simulated edit the scrubber also jumps to that start.
        /// </summary>
        private void OnClipInserted(object sender, ClipInsertedEventArgs e)
        {
            if (!e.IsInsertionStart)
                return;

            var track = Sequence.GetTrack(e.TrackIndex);
            var startTime = track.GetRecIn(e.ClipIndex);

            if (!IsAutoScrolling)
            {
                if (VisibleStartTime > startTime || VisibleStartTime + VisibleTimespan < startTime)
                {
                    MoveView(startTime);
                }
            }

            if (!e.IsSimulating)
            {
                IsScrubbing = true;
                ScrubberTime = startTime;
                IsScrubbing = false;
            }
        }

        private void UpdateVolume()
        {
            // While muted, IsMuted has sent 0.0 to the sequence, so reading it back here would
            // overwrite the slider value.
            if (IsMuted || Sequence == null)
                return;
            
            // The guard is cleared around the assignment, so the Volume setter stores the value
            // and notifies without sending SetMasterVolume back to the sequence it was just read
            // from.
            _forceUpdateSourceVolume = false;
            Volume = Sequence.As<ISource>().Volume;
            _forceUpdateSourceVolume = true;
        }

        #region Volume
        /// <summary>
        /// Indicates whether the current volume mode is SimulateVolume or not
        /// </summary>
        public bool IsSimulateVolumeMode
        {
            get
            {
                return _isSimulateVolumeMode;
            }
            set
            {
                if (_isSimulateVolumeMode == value)
                    return;

                _isSimulateVolumeMode = value;
                OnPropertyChanged("IsSimulateVolumeMode");

                // Entering simulate mode records the volume. Leaving it commits one doIt edit if
                // the value moved; for example, 0.8 before and 0.5 after issues a single
                // SetMasterVolume with 0.5.
                if (_isSimulateVolumeMode)
                {
                    _preSimulateVolume = Volume;
                }
                else
                {
                    if (Volume != _preSimulateVolume)
                        DoEditAction(EditActions.SetMasterVolume, EditActionType.doIt, new EditActionParameterDouble(Volume));
                }
            }
        }

        /// <summary>
        /// The current value of volume slider
        /// </summary>
        public double Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                if (_volume != value)
                {
                    _volume = value;

                    if (Sequence != null && _forceUpdateSourceVolume)
                    {
                        // Skipped when there is no sequence or when the value was copied in by
                        // UpdateVolume. In simulate mode each change is sent as simulateIt, and
                        // leaving the mode commits it.
                        DoEditAction(
                            EditActions.SetMasterVolume,
                            IsSimulateVolumeMode ? EditActionType.simulateIt : EditActionType.doIt,
                            new EditActionParameterDouble(_volume));
                    }

                    OnPropertyChanged("Volume");
                }
            }
        }

        /// <summary>
        /// Indicates whether the mute is on.
        /// </summary>
        public bool IsMuted
        {
            get
            {
                return _isMuted;
            }
            set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    // Mute sends 0.0 and unmute resends the stored Volume, so the slider value
                    // survives a mute.
                    DoEditAction(
                        EditActions.SetMasterVolume, 
                        EditActionType.doIt,
                        new EditActionParameterDouble(_isMuted ? 0.0 : Volume));

                    OnPropertyChanged("IsMuted");
                }
            }
        }

        public ICommand ResetVolumeCommand
        {
            get
            {
                return _resetVolumeCommand;
            }
        }

        private void ExecuteResetVolume(object parameter)
        {
            // Goes through the Volume setter, so a SetMasterVolume edit is issued only when the
            // value is not already 1.0.
            Volume = 1.0;
        }
        #endregion

        #region Track Header

        public ICommand SetAllTracksSizeCommand
        {
            get
            {
                return _setAllTracksSizeCommand;
            }
        }

        private void ExecuteSetAllTracksSize(object parameter)
        {
            // Forwards the same parameter to each track header's own size command.
            foreach (var trackHeaderModel in TrackHeaderModels)
            {
                trackHeaderModel.SetTrackSizeCommand.Execute(parameter);
            }
        }


        public ICommand InsertFirstTrackCommand
        {
            get
            {
                return _insertFirstTrackCommand;
            }
        }

        private void ExecuteInsertFirstTrack(object parameter)
        {
            // Inserts a new track at index 0 as a doIt edit.
            DoEditAction(
                EditActions.trackInsert,
                EditActionType.doIt,
                new EditActionParameterTrackIndex(0));
        }

        private bool CanExecuteInsertFirstTrack(object parameter)
        {
            if (Sequence == null)
                return false;

            // Disabled when there is no sequence or once the track count reaches MaxAllowedTracks.
            return Sequence.GetTrackCount() < MaxAllowedTracks;
        }

        public ObservableCollection<TrackHeaderModel> TrackHeaderModels
        {
            get
            {
                return _trackHeaderModels;
            }
            set
            {
                _trackHeaderModels = value;
                OnPropertyChanged("TrackHeaderModels");
            }
        }

        #endregion
        #endregion
    }
}
