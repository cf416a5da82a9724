/*
 * Stores the timeline's per-sequence view state and provides the handlers behind its toolbar and
 * keyboard commands. CreateMetaDataBag packs the scrubber time, the visible range and four
 * tool-mode flags into one property bag. StoreMetadata writes that bag as XML onto a sequence
 * through a set-metadata command, and OnSequenceMetaDataRestore reads the same tag back or applies
 * defaults. The navigator timespan and the visible range feed TimelineVisibleEnd, which in turn
 * resets the timeline start and end. The Execute/CanExecute pairs turn commands into edit actions
 * on the main track, tool-mode flips, trims of the current trim points, or scrubber moves wrapped
 * between IsScrubbing true and false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.ElromexTools;
using Pinnacle = Braveren.TaltaNia;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Extension to SequenceModel with persistent timeline metadata and tool mode properties along with editing and navigation behavior
    /// </summary>
    public partial class TimelineModel : SequenceModel, ITimelineModel
    {
        /// <summary>
        /// Start time of navigator analysis
        /// </summary>
        /// <value>Double with time in seconds</value>
        public double NavigatorStartTime
        {
            get
            {
                return _navigatorStartTime;
            }
            set
            {
                // Only stores the value; TimelineVisibleEnd is recomputed when NavigatorTimespan
                // changes, not here, so when changing both, set the start first or the new end
                // uses the old start.
                if (_navigatorStartTime != value)
                {
                    _navigatorStartTime = value;
                }
            }
        }

        /// <summary>
        /// Timespan for navigator
        /// </summary>
        /// <value>Double with time in seconds</value>
        public double NavigatorTimespan
        {
            get
            {
                return _navigatorTimeSpan;
            }
            set
            {
                // Equal values are ignored; a real change recomputes TimelineVisibleEnd from the
                // current NavigatorStartTime.
                if (_navigatorTimeSpan != value)
                {
                    _navigatorTimeSpan = value;
                    UpdateTimelineVisibleEnd();
                }
            }
        }

        /// <summary>
        /// Gets or sets TimelineNavigator VisibleRegion
        /// </summary>
        /// <value>Double with time in seconds</value>
        protected double TimelineVisibleEnd
        {
            get
            {
                return _timelineVisibleEnd;
            }

            set
            {
                // The field is stored before SetTimelineStartEnd runs, and the range is refreshed
                // only on an actual change, keeping TimelineStart and passing GetTimelineEnd() as
                // the new end.
                if (_timelineVisibleEnd != value)
                {
                    _timelineVisibleEnd = value;
                    SetTimelineStartEnd(TimelineStart, GetTimelineEnd());
                }
            }
        }

        /// <summary>
        /// Updates timeline navigator visible end
        /// </summary>
        private void UpdateTimelineVisibleEnd()
        {
            // The visible end is the larger of the navigator's end and the view's end. Example:
            // navigator 10 + 30 = 40 and view 0 + 120 = 120, so TimelineVisibleEnd becomes 120;
            // with a navigator of 100 + 60 = 160 it becomes 160.
            double visibleEnd = NavigatorStartTime + NavigatorTimespan;
            double maxVisibleEnd = VisibleStartTime + VisibleTimespan;

            TimelineVisibleEnd = Math.Max(visibleEnd, maxVisibleEnd);
        }

        /// <summary>
        /// Restore metadata on sequence changed
        /// </summary>
        protected override void OnSequenceMetaDataRestore()
        {
            // Looks up the sequence in the document; when it is not found nothing is restored, but
            // markers are still refreshed at the end.
            Pinnacle.IObjectSnapshot sequenceSnapshot = this.Document.GetObject(Sequence.ObjectId);
            if (sequenceSnapshot != null)
            {
                string xml = sequenceSnapshot.GetMetadata(TIMELINEMETADATATAG);
                // Metadata under TIMELINEMETADATATAG is what StoreMetadata writes; the property
                // names read below must match the names created in CreateMetaDataBag.
                if (xml != null)
                {
                    // The stored XML is merged into a bag built from the current values, then each
                    // entry is read back by name and cast to its property type.
                    AppFramework.ValuePropertyBag psb = CreateMetaDataBag();
                    psb.XMLMerge(xml);

                    VisibleStartTime = (psb.GetProperty("VisibleStartTime") as AppFramework.ValuePropertyDouble).Value;
                    VisibleTimespan = (psb.GetProperty("VisibleTimespan") as AppFramework.ValuePropertyDouble).Value;
                    // ScrubberTime is set between IsScrubbing true and false, the same bracket the
                    // navigation commands use around scrubber moves.
                    IsScrubbing = true;
                    ScrubberTime = (psb.GetProperty("ScrubberTime") as AppFramework.ValuePropertyDouble).Value;
                    IsScrubbing = false;

                    IsMagneticToolMode = (psb.GetProperty("IsMagneticToolMode") as AppFramework.ValuePropertyBool).Value;
                    IsVolumeKeyFrameMode = (psb.GetProperty("IsVolumeKeyFrameMode") as AppFramework.ValuePropertyBool).Value;
                    IsAudioScrubbing = (psb.GetProperty("IsAudioScrubbing") as AppFramework.ValuePropertyBool).Value;
                    IsDynamicTransitionToolMode = (psb.GetProperty("IsDynamicTransitionToolMode") as AppFramework.ValuePropertyBool).Value;
                }
                else
                {
                    // With no stored metadata the defaults are a 0 to 120 view, the visible end at
                    // MinTimelineLength, the scrubber at 0, magnetic mode on, and audio scrubbing
                    // and dynamic transitions off; IsVolumeKeyFrameMode is left as it is.
                    IsMagneticToolMode = true;
                    IsAudioScrubbing = false;
                    IsDynamicTransitionToolMode = false;
                    VisibleStartTime = 0;
                    VisibleTimespan = 120;
                    TimelineVisibleEnd = MinTimelineLength;
                    IsScrubbing = true;
                    ScrubberTime = 0;
                    IsScrubbing = false;
                }
            }
            // Runs on every path, including when the sequence snapshot was not found.
            Marker_Update();
        }

        /// <summary>
        /// Create metadata propertybag
        /// </summary>
        /// <returns></returns>
        private AppFramework.ValuePropertyBag CreateMetaDataBag()
        {
            // The bag is filled from the current state, so one builder serves both as the payload
            // StoreMetadata writes and as the starting bag the restore merges stored XML into.
            AppFramework.ValuePropertyDouble pScrubberTime = new AppFramework.ValuePropertyDouble("ScrubberTime", "", 0, double.MaxValue, 0, 0.01);
            pScrubberTime.Value = ScrubberTime;

            AppFramework.ValuePropertyDouble pVisibleStartTime = new AppFramework.ValuePropertyDouble("VisibleStartTime", "", 0, double.MaxValue, 0, 0.01);
            pVisibleStartTime.Value = VisibleStartTime;

            AppFramework.ValuePropertyDouble pVisibleTimeSpan = new AppFramework.ValuePropertyDouble("VisibleTimespan", "", 0, double.MaxValue, 0, 0.01);
            pVisibleTimeSpan.Value = VisibleTimespan;

            //track items below
            AppFramework.ValuePropertyBool pIsMagneticToolMode = new AppFramework.ValuePropertyBool("IsMagneticToolMode", "");
            pIsMagneticToolMode.Value = IsMagneticToolMode;

            AppFramework.ValuePropertyBool pIsVolumeKeyFrameMode = new AppFramework.ValuePropertyBool("IsVolumeKeyFrameMode", "");
            pIsVolumeKeyFrameMode.Value = IsVolumeKeyFrameMode;

            AppFramework.ValuePropertyBool pIsAudioScrubbing = new AppFramework.ValuePropertyBool("IsAudioScrubbing", "");
            pIsAudioScrubbing.Value = IsAudioScrubbing;

            AppFramework.ValuePropertyBool pIsDynamicTransitionToolMode = new AppFramework.ValuePropertyBool("IsDynamicTransitionToolMode", "");
            pIsDynamicTransitionToolMode.Value = IsDynamicTransitionToolMode;

            // ExportSettings is added with an empty value and is not filled from any timeline
            // property.
            AppFramework.ValuePropertyString pExportSettings = new AppFramework.ValuePropertyString("ExportSettings", "Export Settings", "Hint", "");

            // The inner bag named TimelineModel holds the eight values, and the outer bag carries
            // TIMELINEMETADATATAG, the tag the restore looks up.
            AppFramework.ValuePropertyBag psbTimelineData = new AppFramework.ValuePropertyBag("TimelineModel");
            psbTimelineData.AddProperty(pScrubberTime);
            psbTimelineData.AddProperty(pVisibleStartTime);
            psbTimelineData.AddProperty(pVisibleTimeSpan);
            psbTimelineData.AddProperty(pExportSettings);
            psbTimelineData.AddProperty(pIsMagneticToolMode);
            psbTimelineData.AddProperty(pIsVolumeKeyFrameMode);
            psbTimelineData.AddProperty(pIsAudioScrubbing);
            psbTimelineData.AddProperty(pIsDynamicTransitionToolMode);

            AppFramework.ValuePropertyBag psbMetaData = new AppFramework.ValuePropertyBag(TIMELINEMETADATATAG);
            // The inner bag is nested with Add rather than AddProperty, so the timeline values sit
            // one level below the tagged root.
            psbMetaData.Add(psbTimelineData);
            return psbMetaData;
        }

        /// <summary>
        /// Store sequence metadata
        /// </summary>
        public void SequenceMetaDataStore()
        {
            // Writes the current view state onto the sequence this model is showing.
            StoreMetadata(this.Sequence);
        }

        /// <summary>
        /// Store sequence metadata
        /// </summary>
        public void StoreMetadata(Pinnacle.ISequence sequence)
        {
            // Snapshots the current model state, not anything read from the given sequence, and
            // attaches it as XML to that sequence's object id through a set-metadata command.
            AppFramework.ValuePropertyBag psbMetaData = CreateMetaDataBag();

            Pinnacle.Commands.IObjectSetMetadataCommand cmd = CreateCommand<Pinnacle.Commands.IObjectSetMetadataCommand>();
            cmd.Metadata = psbMetaData.XMLValueTree;
            cmd.SetObject(sequence.ObjectId);

            // Logs the full XML payload before the command runs.
            AppFramework.ResDebug.wPrintf(RD.User, RD.EditAction, "TimelineModel::StoreMetadata(" + psbMetaData.XMLValueTree + ")\n");

            // Exceptions from executing the command end here, so callers get no result telling
            // whether the metadata was written.
            try
            {
                CommandSequence.Execute(cmd);
            }
            catch
            {
            }
        }


        #region IResolutionSettings Members
        bool _resolutionEditMode = false;
        /// <summary>
        /// Notifies listeners only when the value actually changes; ExecuteResolution flips it.
        /// </summary>
        public bool ResolutionEditMode
        {
            get
            {
                return _resolutionEditMode;
            }
            set
            {
                if (value != _resolutionEditMode)
                {
                    _resolutionEditMode = value;
                    OnPropertyChanged("ResolutionEditMode");
                }
            }
        }

        #endregion

        #region ILayeredTimeline Members

        int _scrollToTrackIndex = -1;
        /// <summary>
        /// Works as a one-shot request: the index is published, then reset to -1 with a second
        /// notification. Because of the reset, asking for the same track twice still raises a
        /// change, and a listener must read the index during the first notification, since
        /// afterwards it reads -1.
        /// </summary>
        public int ScrollToTrackIndex
        {
            get
            {
                return _scrollToTrackIndex;
            }
            set
            {
                _scrollToTrackIndex = value;
                //force to get notification of property changed
                OnPropertyChanged("ScrollToTrackIndex");
                _scrollToTrackIndex = -1;
                OnPropertyChanged("ScrollToTrackIndex");
            }
        }

        string _toolTipTrackInfo;
        /// <summary>
        /// Raises a notification on every set, even when the text is unchanged.
        /// </summary>
        public string ToolTipTrackInfo
        {
            get
            {
                return _toolTipTrackInfo;
            }
            set
            {
                _toolTipTrackInfo = value;
                OnPropertyChanged("ToolTipTrackInfo");
            }
        }

        #endregion

        #region ITimelineController Members

        public ICommand LockTrackCommand
        {
            get { return _lockTrack; }
        }

        private void ExecuteLockTrack(object parameter)
        {
            // Toggles protection of the main track only, whatever parameter the command receives.
            DoEditAction(EditActions.trackIsProtectedToggle, EditActionType.doIt, new EditActionParameterTrackIndex(Sequence.GetMainTrackIndex()));
        }

        private bool CanExecuteLockTrack(object parameter)
        {
            // Raises the feature's change notification on every query before reading the flag, so
            // bindings to that feature refresh whenever command availability is checked.
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PIXIE_FEATURE_CLIP_LOCK_UI.ToString());
            return IsFeatureEnabled[(PixieFeatureenum.PIXIE_FEATURE_CLIP_LOCK_UI).ToString()];
        }

        public ICommand ToggleVideoCommand
        {
            get { return _toggleVideo; }
        }

        private void ExecuteToggleVideo(object parameter)
        {
            // Flips only the video part of the main track's source categories: AV becomes Audio,
            // Video becomes None, Audio becomes AV, and None becomes Video.
            uint mainTrackIndex = Sequence.GetMainTrackIndex();
            Pinnacle.SourceCategories sourceCategories = Sequence.GetTrackSourceCategories(mainTrackIndex);
            if (sourceCategories == Pinnacle.SourceCategories.AV)
                sourceCategories = Pinnacle.SourceCategories.Audio;
            else if (sourceCategories == Pinnacle.SourceCategories.Video)
                sourceCategories = Pinnacle.SourceCategories.None;
            else if (sourceCategories == Pinnacle.SourceCategories.Audio)
                sourceCategories = Pinnacle.SourceCategories.AV;
            else // kSourceCategory_None
                sourceCategories = Pinnacle.SourceCategories.Video;

            DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(sourceCategories, mainTrackIndex));
        }

        public ICommand ToggleAudioCommand
        {
            get { return _toggleAudio; }
        }

        private void ExecuteToggleAudio(object parameter)
        {
            // Mirror of ExecuteToggleVideo for audio: AV becomes Video, Audio becomes None, Video
            // becomes AV, and None becomes Audio.
            uint mainTrackIndex = Sequence.GetMainTrackIndex();
            Pinnacle.SourceCategories sourceCategories = Sequence.GetTrackSourceCategories(mainTrackIndex);
            if (sourceCategories == Pinnacle.SourceCategories.AV)
                sourceCategories = Pinnacle.SourceCategories.Video;
            else if (sourceCategories == Pinnacle.SourceCategories.Audio)
                sourceCategories = Pinnacle.SourceCategories.None;
            else if (sourceCategories == Pinnacle.SourceCategories.Video)
                sourceCategories = Pinnacle.SourceCategories.AV;
            else // kSourceCategory_None
                sourceCategories = Pinnacle.SourceCategories.Audio;

            DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(sourceCategories, mainTrackIndex));
        }

        public ICommand SelectAllCommand
        {
            get { return _selectAllCommand; }
        }

        private void ExecuteSelectAll(object parameter)
        {
            // Select-all, clear-selection, slice, delete and disband go through OnEditAction with
            // a null parameter, unlike the track commands, which call DoEditAction with a track
            // parameter.
            OnEditAction(EditActions.selectAllClips, EditActionType.doIt, null);
        }

        public ICommand ClearSelectionCommand
        {
            get { return _clearSelectionCommand; }
        }

        private void ExecuteClearSelection(object parameter)
        {
            OnEditAction(EditActions.clearClipSelection, EditActionType.doIt, null);
        }

        public ICommand SliceCommand
        {
            get { return _sliceCommand; }
        }

        private void ExecuteSlice(object parameter)
        {
            OnEditAction(EditActions.slice, EditActionType.doIt, null);
        }

        public ICommand DeleteSelectedClipsCommand
        {
            get { return _deleteSelectedClipsCommand; }
        }

        private void ExecuteDeleteSelectedClips(object parameter)
        {
            OnEditAction(EditActions.clipDelete, EditActionType.doIt, null);
        }

        public ICommand DisbandCommand
        {
            get { return _disbandCommand; }
        }

        private void ExecuteDisband(object parameter)
        {
            OnEditAction(EditActions.disband, EditActionType.doIt, null);
        }

        public ICommand ResolutionCommand
        {
            get { return _resolutionCommand; }
        }

        private void ExecuteResolution(object parameter)
        {
            // Flips the mode through the property so listeners get the change notification.
            this.ResolutionEditMode = !this.ResolutionEditMode;
        }

        #endregion

        #region INestedObjectEditorHost Members



        public string HostName
        {
            get { return "Timeline"; }
        }

        public bool DoFocusOnTimeline
        {
            // Set-only and stores nothing: any assignment just raises DoFocusOnTimeline so bound
            // views can react.
            set
            {
                this.OnPropertyChanged("DoFocusOnTimeline");
            }
        }

        /// <summary>
        /// Call OpenEditor
        /// </summary>
        /// <param name="objData">IObjectInDocument - EG ClipStart/ClipEnd</param>
        /// <param name="hint">hint</param>
        /// <returns>Success or not</returns>
        public bool OpenObjectEditor(object objData, string hint)
        {
            // Only objects that belong to this model's document and carry an object id are
            // accepted; the id is then located in the sequence as a track and segment index, and
            // the editor is opened there with the given hint. Any other input, or an id not found
            // in the sequence, returns false without opening anything.
            Pinnacle.IObjectsInDocument obj = objData as Pinnacle.IObjectsInDocument;

            if (obj != null &&
                obj.Document.DocumentId == Document.DocumentId &&
                obj.ObjectID != null)
            {
                uint trackIndex;
                uint segmentIndex;
                if (Sequence.GetTrackAndIndex(obj.ObjectID, out trackIndex, out segmentIndex))
                {
                    OpenEditor(trackIndex, segmentIndex, null, hint);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region IEditActions Members

        public Pinnacle.MTime GetSuggestedDuration()
        {
            Pinnacle.MTime rangeIn;
            Pinnacle.MTime rangeOut;

            // Uses the sequence's selected range and returns its length when positive; for
            // example, in at 5 and out at 8 gives 3. No range, or a zero or negative length,
            // yields MTime.Unassigned.
            if (this.Sequence.GetSelectedRange(out rangeIn, out rangeOut))
            {
                Pinnacle.MTime rangeDuration = rangeOut - rangeIn;
                if (rangeDuration > Pinnacle.MTime.Zero)
                {
                    return rangeDuration;
                }
            }
            return Pinnacle.MTime.Unassigned;
        }

        public bool InsertNewObject(object objData)
        {
            // Without a sequence nothing is inserted and false is returned.
            Pinnacle.ISequence sequence = this.Sequence;
            if (sequence != null)
            {
                // Three input shapes are accepted, and each becomes a clip insert on the main
                // track at the scrubber time: a WPF DataObject used as is, a list of asset
                // database objects, or a list of object ids. The checks run in that order, so if
                // an input matched more than one, the last match wins.
                System.Windows.DataObject dataObj = objData as System.Windows.DataObject;
                EditActionParameterBase paramBase = null;
                if (dataObj != null)
                {
                    paramBase = new EditActionParameterClipInsert(sequence.GetMainTrackIndex(), dataObj, this.ScrubberTime, false, false, false);
                }

                System.Collections.Generic.IList<Pinnacle.AssetDb.IDbObject> dbObjectList = objData as System.Collections.Generic.IList<Pinnacle.AssetDb.IDbObject>;
                if (dbObjectList != null)
                {
                    DataObject insertDataObject = new DataObject();
                    // Database objects are wrapped with the hint UseSourceMarkInMarkOut, while
                    // object ids get an empty hint.
                    insertDataObject.SetData(DragDropFormats.DbObjectList, dbObjectList);
                    insertDataObject.SetData(DragDropFormats.InsertClipHint, "UseSourceMarkInMarkOut");
                    paramBase = new EditActionParameterClipInsert(sequence.GetMainTrackIndex(), insertDataObject, this.ScrubberTime, false, false, false);
                }

                IList<Pinnacle.ID> objIdList = objData as System.Collections.Generic.IList<Pinnacle.ID>;
                if (objIdList != null)
                {
                    DataObject insertDataObject = new DataObject();
                    insertDataObject.SetData(DragDropFormats.ObjectIdList, objIdList);
                    insertDataObject.SetData(DragDropFormats.InsertClipHint, string.Empty);
                    paramBase = new EditActionParameterClipInsert(sequence.GetMainTrackIndex(), insertDataObject, this.ScrubberTime, false, false, false);
                }

                // Unrecognised input leaves paramBase null and returns false; otherwise the CanDo
                // of the handled edit action is returned.
                if (paramBase != null)
                {
                    return DoEditActionHandleErrors(EditActions.clipInsert, EditActionType.doIt, paramBase).CanDo;
                }
            }
            return false;
        }

        #endregion

        #region ITimelineController Members


        public ICommand ToggleMarkerCommand
        {
            get { return _toggleMarkerCommand; }
        }

        private void ExecuteToggleMarker(object parameter)
        {
            ToggleMarkers();
        }

        public ICommand PrevMarkerCommand
        {
            get { return _prevMarkerCommand; }
        }

        private void ExecutePrevMarker(object parameter)
        {
            // Moves to the previous marker; ExecuteNextMarker mirrors it with GoToNext.
            _markers.GoToPrevious();
        }

        public ICommand NextMarkerCommand
        {
            get { return _nextMarkerCommand; }
        }

        private void ExecuteNextMarker(object parameter)
        {
            _markers.GoToNext();
        }

        public ICommand ToggleMarkerPanelCommand
        {
            get { return _toggleMarkerPanelCommand; }
        }

        private void ExecuteToggleMarkerPanel(object parameter)
        {
            // Flips the marker list panel only when the marker viewer feature is enabled;
            // otherwise the command does nothing.
            if (IsFeatureEnabled[(PixieFeatureenum.PIXIE_FEATURE_MARKER_VIEWER).ToString()])
                _markers.Properties.IsListPanelActivated = !_markers.Properties.IsListPanelActivated;
        }

        #endregion

        #region Markers

        private void ToggleMarkers()
        {
            // Acts as a toggle at the playhead: deletes the marker there if one exists, otherwise
            // adds one.
            if (_markers.Properties.IsMarkerUnderPlayhead)
                Marker_Delete();
            else
                Marker_Add();
        }

           #endregion

        #region ITimelineController Members

        public ICommand ToggleVolumeKeyFrameModeCommand
        {
            get { return _toggleVolumeKeyFrameModeCommand; }
        }

        private void ExecuteToggleVolumeKeyFrameMode(object parameter)
        {
            // Tool-mode commands flip their property directly; the new value is persisted only
            // when StoreMetadata later snapshots it.
            IsVolumeKeyFrameMode = !IsVolumeKeyFrameMode;
        }

        private bool CanExecuteToggleVolumeKeyFrameMode(object parameter)
        {
            // As with the other CanExecute methods, the feature notification is raised on each
            // query before the flag is read.
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PIXIE_FEATURE_AF_TOOLMODE.ToString());
            return IsFeatureEnabled[(PixieFeatureenum.PIXIE_FEATURE_AF_TOOLMODE).ToString()];
        }

        public ICommand ToggleMagneticModeCommand
        {
            get { return _toggleMagneticCommand; }
        }

        private void ExecuteToggleMagnetic(object parameter)
        {
            IsMagneticToolMode = !IsMagneticToolMode;
        }

        public ICommand ToggleDynamicTransitionModeCommand
        {
            get { return _toggleDynamicTransitionCommand; }
        }

        private void ExecuteDynamicTransition(object parameter)
        {
            IsDynamicTransitionToolMode = !IsDynamicTransitionToolMode;
        }

        private bool CanExecuteDynamicTransition(object parameter)
        {
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PIXIE_FEATURE_AF_TRANSITIONS.ToString());
            return IsFeatureEnabled[(PixieFeatureenum.PIXIE_FEATURE_AF_TRANSITIONS).ToString()];
        }
        #endregion

        #region TimelineController Members

        public ICommand ToggleTrackExpanderCommand
        {
            get { return _toggleTrackExpanderCommand; }
        }

        private void ExecuteToggleTrackExpander(object parameter)
        {
            // The flag is flipped first and the branch tests the new value. Expanding saves the
            // current volume-keyframe mode and forces it on; collapsing restores the saved mode
            // and closes the surround panel.
            IsTrackHeaderExpanded = !IsTrackHeaderExpanded;
            if (IsTrackHeaderExpanded)
            {
                this._prevIsVolumeKeyFrameMode = this.IsVolumeKeyFrameMode;
                this.IsVolumeKeyFrameMode = true;
            }
            else
            {
                this.IsVolumeKeyFrameMode = this._prevIsVolumeKeyFrameMode;
                this.IsSurroundPanelActivated = false;
            }
        }

        public ICommand FitSequencetoWindowCommand
        {
            get { return _fitSequencetoWindowCommand; }
        }

        private void ExecuteFitSequencetoWindow(object parameter)
        {
            // Sets ScrollState to zoomingEnd before the visible range changes.
            ScrollState = ViewChangeStates.zoomingEnd;
            VisibleStartTime = TimelineStart;
            // Shows TimelineStart through SequenceEnd; for example, start 0 and end 95 gives a 95
            // span. When SequenceEnd is 0 or less, TimelineEnd is used as the span instead.
            if (SequenceEnd > 0)
            {
                VisibleTimespan = (SequenceEnd - TimelineStart);
            }
            else
            {
                VisibleTimespan = TimelineEnd;
            }
        }

        public ICommand ShowEveryFrameCommand
        {
            get { return _showEveryFrameCommand; }
        }

        private void ExecuteShowEveryFrame(object parameter)
        {
            // Passes the reciprocal of the visible span to Zoom; for example, a span of 120 passes
            // about 0.00833.
            Zoom(1 / VisibleTimespan);
        }

        public ICommand ToggleTrimModeCommand
        {
            get { return _toggleTrimModeCommand; }
        }

        private void ExecuteToggleTrimModeCommand(object parameter)
        {
            // Cannot do this inside the state machine because we need to stick an event into the scrub handler
            if (!IsTrimMode)
            {
                // Entering trim mode sets a trim point at the scrubber time, with uint.MaxValue as
                // the track argument.
                bool shiftKeyDown = (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) ||
                        System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift));

                // isDynamicMode is true only when project settings exist and IsDynamicTrimMode is
                // off.
                bool isDynamicMode = (ProjectSettings != null && !ProjectSettings.IsDynamicTrimMode);

                // Exclusive when exactly one of shift and isDynamicMode is true, Add otherwise.
                // Example: settings with dynamic trim on and no shift give false XOR false, so
                // Add, and pressing shift makes it Exclusive. With dynamic trim off, the meaning
                // of shift is reversed.
                Pinnacle.TrimSelectType selectType = (shiftKeyDown ^ isDynamicMode) ?
                    Pinnacle.TrimSelectType.Exclusive : Pinnacle.TrimSelectType.Add;

                DoEditAction(EditActions.setTrimPoint, EditActionType.doIt, new EditActionParameterSetTrimPoint(this.ScrubberTime, uint.MaxValue, false, false, selectType));
            }
            else
            {
                // _isLeavingTrimMode is true only while clearTrimPoints runs, so code reacting to
                // that edit action can tell it comes from leaving trim mode.
                _isLeavingTrimMode = true;
                DoEditAction(EditActions.clearTrimPoints, EditActionType.doIt);
                _isLeavingTrimMode = false;
            }
        }

        private bool CanExecuteToggleTrimModeCommand(object parameter)
        {
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PIXIE_FEATURE_TRIM_INOUT.ToString());
            return IsFeatureEnabled[(PixieFeatureenum.PIXIE_FEATURE_TRIM_INOUT).ToString()];
        }


        public ICommand Trim10LeftCommand
        {
            get { return _trim10LeftCommand; }
        }

        private void ExecuteTrim10Left(object parameter)
        {
            // Does nothing outside trim mode; inside it, with at least one trim point, trims ten
            // frames backward. Example: a frame length of 0.04 moves the trim points by -0.4.
            if (!IsTrimMode)
                return;
            if (GetTrimPointsCount() > 0)
            {
                DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(-VideoFormat.FrameLength * 10, null, null, null, true));
            }
        }

        public ICommand Trim10RightCommand
        {
            get { return _trim10RightCommand; }
        }

        private void ExecuteTrim10Right(object parameter)
        {
            // Same as ExecuteTrim10Left but with a positive offset of ten frame lengths.
            if (!IsTrimMode)
                return;
            if (GetTrimPointsCount() > 0)
            {
                DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(VideoFormat.FrameLength * 10, null, null, null, true));
            }
        }

        public ICommand TrimLeftCommand
        {
            get { return _trimLeftCommand; }
        }

        private void ExecuteTrimLeft(object parameter)
        {
            // Outside trim mode this steps to the previous marker instead of trimming; inside it,
            // it trims one frame back when trim points exist.
            if (!IsTrimMode)
            {
                _markers.GoToPrevious();
                return;
            }
            if (GetTrimPointsCount() > 0)
            {
                DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(-VideoFormat.FrameLength, null, null, null, true));
            }
        }

        public ICommand TrimRightCommand
        {
            get { return _trimRightCommand; }
        }

        private void ExecuteTrimRight(object parameter)
        {
            // Counterpart of ExecuteTrimLeft: next marker outside trim mode, one-frame forward
            // trim inside it.
            if (!IsTrimMode)
            {
                _markers.GoToNext();
                return;
            }
            if (GetTrimPointsCount() > 0)
            {
                DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(VideoFormat.FrameLength, null, null, null, true));
            }
        }

        public ICommand ForwardOneFrameCommand
        {
            get { return _forwardOneFrameCommand; }
        }

        private void ExecuteForwardOneFrame(object parameter)
        {
            // In trim mode the trim points move one frame and ScrollView runs; with no trim points
            // nothing happens.
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(VideoFormat.FrameLength, null, null, null, true));
                    ScrollView();
                }
            }
            else
            {
                // Otherwise the scrubber advances by one frame, for example 2.00 + 0.04 = 2.04,
                // and MoveView gets the new time; this method applies no range check.
                IsScrubbing = true;
                ScrubberTime += VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        }

        public ICommand BackwardOneFrameCommand
        {
            get { return _backwardOneFrameCommand; }
        }

        private void ExecuteBackwardOneFrame(object parameter)
        {
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(-VideoFormat.FrameLength, null, null, null, true));
                    ScrollView();
                }
            }
            else
            {
                // Steps back one frame length with no lower bound applied in this method; for
                // example, 0.02 - 0.04 hands -0.02 to the ScrubberTime setter.
                IsScrubbing = true;
                ScrubberTime -= VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        }

        public ICommand Forward10FramesCommand
        {
            get { return _forward10FramesCommand; }
        }

        private void ExecuteForward10Frames(object parameter)
        {
            // Ten-frame version of ExecuteForwardOneFrame: it trims +10 frames in trim mode,
            // otherwise it moves the scrubber by 10 frame lengths, for example 0.4 for a 0.04
            // frame.
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(VideoFormat.FrameLength * 10, null, null, null, true));
                    ScrollView();
                }
            }
            else
            {
                IsScrubbing = true;
                ScrubberTime += 10 * VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        }

        public ICommand Backward10FramesCommand
        {
            get { return _backward10FramesCommand; }
        }

        private void ExecuteBackward10Frames(object parameter)
        {
            // Mirror of ExecuteForward10Frames with negative offsets in both branches.
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.clipTrim, EditActionType.doIt, new EditActionParameterTrim(-VideoFormat.FrameLength * 10, null, null, null, true));
                    ScrollView();
                }
            }
            else
            {
                IsScrubbing = true;
                ScrubberTime -= 10 * VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        }

        public ICommand GotoNextEditCommand
        {
            get { return _gotoNextEditCommand; }
        }

        private void ExecuteGotoNextEdit(object parameter)
        {
            // Finds the next non-gap boundary on the main track after the scrubber; an unassigned
            // result means there is none, and the scrubber goes to the end instead.
            Pinnacle.MTime time = Sequence.SnapToNonGap(new Pinnacle.MTime(ScrubberTime), Pinnacle.TrackSelector.MainTrack,
                    true);   // next edit

            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = (double)time;
                MoveView(ScrubberTime);
                IsScrubbing = false; // This drives the player, so do that after setting boundary time
            }
            else
            {
                this.ExecuteGotoEnd(parameter);
            }
        }

        public ICommand GotoNextGapCommand
        {
            get { return _gotoNextGapCommand; }
        }

        private void ExecuteGotoNextGap(object parameter)
        {
            // Searches forward for a gap on the main track; unlike edit navigation, MoveView is
            // not called, so only the scrubber moves. If no gap is found, it falls back to
            // ExecuteGotoEnd.
            Pinnacle.MTime time = Sequence.SnapToGap(new Pinnacle.MTime(ScrubberTime), Pinnacle.TrackSelector.MainTrack, true);
            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = (double)time;
                IsScrubbing = false;
            }
            else
            {
                this.ExecuteGotoEnd(parameter);
            }
        }

        public ICommand GotoPreviousEditCommand
        {
            get { return _gotoPreviousEditCommand; }
        }

        private void ExecuteGotoPreviousEdit(object parameter)
        {
            // Searches backward for a non-gap boundary and falls back to ExecuteGotoHome when none
            // exists.
            Pinnacle.MTime time = Sequence.SnapToNonGap(new Pinnacle.MTime(ScrubberTime), Pinnacle.TrackSelector.MainTrack, false);
            // previous edit

            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = (double)time;
                MoveView(ScrubberTime);
                IsScrubbing = false; // This drives the player, so do that after setting boundary time
            }
            else
            {
                this.ExecuteGotoHome(parameter);
            }
        }

        public ICommand GotoPreviousGapCommand
        {
            get { return _gotoPreviousGapCommand; }
        }

        private void ExecuteGotoPreviousGap(object parameter)
        {
            // Backward gap search, with ExecuteGotoHome as the fallback and, like the forward gap
            // command, no MoveView call.
            Pinnacle.MTime time = Sequence.SnapToGap(new Pinnacle.MTime(ScrubberTime), Pinnacle.TrackSelector.MainTrack, false);

            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = (double)time;
                IsScrubbing = false;
            }
            else
            {
                this.ExecuteGotoHome(parameter);
            }
        }

        public ICommand GotoHomeCommand
        {
            // Exposes the home command; ExecuteGotoHome is also called directly as the fallback of
            // both backward navigation commands.
            get { return _gotoHomeCommand; }
        }
        #endregion
    }
}
