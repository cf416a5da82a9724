/*
 * Implements the timeline's navigation, zoom and edit actions. The navigation commands move the
 * scrubber or the visible window: scrolling changes VisibleStartTime, while zooming goes through a
 * shared zoom calculator and ends in SetViewRange, which checks bounds and raises change
 * notifications. The edit actions (slice, disband, effect, speed, correction and transition
 * handlers) share one pattern: a cancel request reports success, a sequence command is created and
 * configured, and ExecuteCommand runs it with flags for simulation and test-only runs. The insert
 * handlers also update the insert-mode flags that the view reads while a drag is in progress.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.EditorComponents.Util;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, ICommandSequenceHolder, IResolutionSettings, INestedObjectEditorHost, IVolumeOperator
    {
        #region Goto Home/End
        /// <summary>
        /// Jumps to TimelineStart with IsScrubbing raised only for the jump, the same pattern
        /// GotoEnd uses; MoveView then scrolls so that the new scrubber time is in view.
        /// </summary>
        void ExecuteGotoHome(object parameter)
        {
            IsScrubbing = true;
            ScrubberTime = TimelineStart;
            MoveView(ScrubberTime);
            IsScrubbing = false;
        }

        public ICommand GotoEndCommand
        {
            get { return _gotoEndCommand; }
        }

        void ExecuteGotoEnd(object parameter)
        {
            // A SequenceEnd of zero or less, as in an empty sequence, leaves the scrubber and view
            // unchanged.
            if (SequenceEnd > 0)
            {
                IsScrubbing = true;
                ScrubberTime = SequenceEnd;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        }
        #endregion

        #region Scroll Left/Right
        public ICommand ScrollLeftCommand
        {
            get { return _scrollLeftCommand; }
        }
        /// <summary>
        /// Steps one twentieth of the visible span, so a 40 s window moves its start back by 2 s;
        /// the zoom level stays the same.
        /// </summary>
        void ExecuteScrollLeft(object parameter)
        {
            // Scroll to the left 5% of viewing timespan
            VisibleStartTime -= (VisibleTimespan / 20);
        }

        public ICommand ScrollRightCommand
        {
            get { return _scrollRightCommand; }
        }
        void ExecuteScrollRight(object parameter)
        {
            // Scroll to the right 5% of viewing timespan
            VisibleStartTime += (VisibleTimespan / 20);
        }
        #endregion

        #region AltModeToggle command
        public ICommand AltModeToggleCommand
        {
            get { return _altModeToggleCommand; }
        }
        void ExecuteAltModeToggle(object parameter)
        {
            AltMode = !AltMode;
        }
        #endregion

        #region InsModeToggle command
        public ICommand InsModeToggleCommand
        {
            get { return _insModeToggleCommand; }
        }
        void ExecuteInsModeToggle(object parameter)
        {
            InsMode = !InsMode;
        }

        #endregion
        #region TabToNextTrimPoint command

        public ICommand TabToNextTrimPointCommand
        {
            get { return _tabToNextTrimPointCommand; }
        }
        void ExecuteTabToNextTrimPoint(object parameter)
        {
            if (IsTrimMode)
            {
                // Both tab commands send the same edit action and differ only in the boolean: true
                // here and false for the previous point. Outside trim mode the key does nothing.
                OnEditAction(EditActions.clipTrimNextMonitorPosition, EditActionType.doIt, new EditActionParameterBool(true));
            }
        }
        #endregion
         #region TabToPreviousTrimPoint command

        public ICommand TabToPreviousTrimPointCommand
        {
            get { return _tabToPreviousTrimPointCommand; }
        }
        void ExecuteTabToPreviousTrimPoint(object parameter)
        {
            if (IsTrimMode)
            {
                OnEditAction(EditActions.clipTrimNextMonitorPosition, EditActionType.doIt, new EditActionParameterBool(false));
            }
        }
        #endregion

        #region ZoomSeconds command
        public ICommand ZoomSecondsCommand
        {
            get { return _zoomSecondsCommand; }
        }

        /// <summary>
        /// The parameter is a string giving the wanted visible span in seconds, turned into a
        /// relative factor: "10" with a 40 s span gives Zoom(0.25). A null or non-numeric parameter
        /// is ignored.
        /// </summary>
        void ExecuteZoomSeconds(object parameter)
        {
            double parseResult;
            if (double.TryParse(parameter as string, out parseResult))
            {
                Zoom(parseResult / VisibleTimespan);
            }
        }


        /// <summary>
        /// Zooms timeline Control editor around the current position with the given factor.
        /// </summary>
        /// <param name="fact">The zoom factor.</param>
        public void Zoom(double fact)
        {
            //set anchor to ScrubberTime, if ScrubberTime is visible; otherwise use Center
            bool keepAnchorAtScrubberTime = this.ScrubberTime >= this.VisibleStartTime &&
                                           this.ScrubberTime <= this.VisibleStartTime + this.VisibleTimespan;
            // The anchor is the scrubber when it lies within [VisibleStartTime, VisibleStartTime +
            // VisibleTimespan], bounds included; otherwise it is the middle of the window. With
            // start 100, span 20 and the scrubber at 150, the anchor is 110.
            this.Zoom(fact, keepAnchorAtScrubberTime ? this.ScrubberTime : this.VisibleStartTime + this.VisibleTimespan / 2);
        }

        /// <summary>
        /// Zooms timeline Control editor around the given anchor with the given factor.
        /// </summary>
        /// <param name="fact">The zoom factor.</param>
        /// <param name="anchorPosition"></param>
        /// <param name="bForceKeepAnchor">forces zoom-event that does not center to current player position</param>
        public void Zoom(double fact, MTime anchorPosition, bool bForceKeepAnchor = false)
        {
            // The view is tagged as zooming before any change, so that listeners of ScrollState
            // can tell the following VisibleStartTime or VisibleTimespan notifications apart from
            // a scroll.
            ScrollState = ViewChangeStates.zooming | ViewChangeStates.notspecified;

            //the anchor is forced into [VisibleStartTime; VisibleStartTime+TimelineLength[
            //because the zoom calculations do not respect the anchor otherwise
            anchorPosition = (MTime) Math.Max(this.VisibleStartTime, Math.Min(this.VisibleStartTime + this.VisibleTimespan, anchorPosition));

            //set the boundaries
            _zoomCalculator.SetBoundaries(this.TimelineStart, MAXTIMELINEZOOMOUT, MINTIME);

            // The calculator gets the current window, the clamped anchor and the force flag. It
            // then computes the new range within TimelineStart, MAXTIMELINEZOOMOUT and a minimum
            // span of MINTIME.
            _zoomCalculator.PrepareZoom(this.VisibleStartTime, this.VisibleTimespan, anchorPosition, bForceKeepAnchor);

            double newStart, newTimespan;
            // If the calculator refuses the factor, or SetViewRange rejects its result, the view
            // keeps its old range.
            if (_zoomCalculator.ZoomByFactor(fact, out newStart, out newTimespan))
            {
                this.SetViewRange(newStart, newTimespan);
            }
        }

        public bool SetViewRange(double visibleStartTime, double visibleTimespan)
        {
            // The second and fourth tests both reject a window whose end, start + span, exceeds
            // MAXTIMELINEZOOMOUT. With TimelineStart 0 and MAXTIMELINEZOOMOUT 100, a start of 90
            // with a span of 20 is refused. Spans below MINTIME and starts before TimelineStart
            // are refused as well.
            if (visibleTimespan < MINTIME ||
                visibleTimespan > MAXTIMELINEZOOMOUT - visibleStartTime||
                visibleStartTime < TimelineStart ||
                visibleStartTime > MAXTIMELINEZOOMOUT - visibleTimespan)
            {
                return false;
            }

            // The changes are recorded before the backing fields are written, because afterwards
            // the properties would already return the new values.
            bool startChanged = VisibleStartTime != visibleStartTime;
            bool timespanChanged = VisibleTimespan != visibleTimespan;

            // The backing fields are written directly rather than through the properties. Both
            // values are in place before the first notification fires, so a handler never sees a
            // new start paired with the old span.
            _visibleStartTime = visibleStartTime;
            _visibleTimespan = visibleTimespan;

            //fire PropertyChanged event
            if (startChanged) { OnPropertyChanged("VisibleStartTime"); }
            if (timespanChanged) { OnPropertyChanged("VisibleTimespan"); }

            return true;
        }

        /// <summary>
        /// Spezifies if a logarithmic step size for manual zoom features is enabled.
        /// </summary>
        public bool IsLogarithmicalZoomStepEnabled
        {
            get
            {
                return _isLogarithmicalZoomStepEnabled;
            }
            set
            {
                // The change notification is raised on every set, even when the value is
                // unchanged.
                _isLogarithmicalZoomStepEnabled = value;
                OnPropertyChanged("IsLogarithmicalZoomStepEnabled");
            }
        }

        /// Zoom In command
        public ICommand ZoomInCommand
        {
            get { return _zoomInCommand; }
        }

        private void ExecuteZoomIn(object parameter)
        {
            // A factor of 0.5 halves the visible span (zoom in) and 2.0 in ExecuteZoomOut doubles
            // it, unless the logarithmic step changes them.
            ExecuteZoomStep(0.5);
        }

        /// <summary>
        /// Zoom Out Command
        /// </summary>
        public ICommand ZoomOutCommand
        {
            get { return _zoomOutCommand; }
        }

        private void ExecuteZoomOut(object parameter)
        {
            ExecuteZoomStep(2.0);
        }

        /// <summary>
        /// Utility to execute zoom in an out operations using a consitently shared definition of the step size.
        /// </summary>
        /// <param name="factor"></param>
        private void ExecuteZoomStep(double factor)
        {
            // In logarithmic mode the plain step is turned into a span difference. For a 40 s span
            // and factor 0.5 the difference is -20 s. ZoomCalculator.CalcLogViewportSizeDiff
            // corrects that difference using the timeline length and the zoom limits, and the
            // result is turned back into a factor relative to the current span.
            if (IsLogarithmicalZoomStepEnabled)
            {
                //calculate proposed new timespan
                var viewportSizeDiff = VisibleTimespan * (factor - 1.0);

                //use it to calculate the logarithmic size of the proposed new viewport size difference
                var correctedViewportSizeDiff = ZoomCalculator.CalcLogViewportSizeDiff(
                    VisibleTimespan, viewportSizeDiff, TimelineLength, MINTIME, MAXTIMELINEZOOMOUT);

                //update the zoom factor which will finally be used for the zoom execution below
                factor = (VisibleTimespan + correctedViewportSizeDiff) / VisibleTimespan;
            }

            // In both modes the final factor goes to Zoom(double), so the scrubber-or-centre
            // anchor rule applies.
            this.Zoom(factor);
        }

        public ICommand FindSourceCommand
        {
            get { return _findSourceCommand; }
        }

        private void ExecuteFindSource(object parameter)
        {
            // Without a sequence there is nothing to search, and the command does nothing.
            if (Sequence == null)
                return;

            //get first selected clip
            uint trackCount = Sequence.GetTrackCount();
            // Tracks are scanned in index order and clips in index order within each track. Only
            // the first selected clip found is used, so with several selected clips the one on the
            // lowest track index wins.
            for (uint trackIndex = 0; trackIndex < trackCount; trackIndex++)
            {
                ITrack track = Sequence.GetTrack(trackIndex);
                uint clipCount = track.GetClipCount();
                for (uint clipIndex = 0; clipIndex < clipCount; clipIndex++)
                {
                    if (track.IsSelected(clipIndex))
                    {
                        // Navigates to the clip's media GUID, passing the clip's scene offset so
                        // the found source can be placed at the matching position.
                        OnNavigateToDbGuid(SequenceHelper.GetClipMediaGuid(track, clipIndex), SequenceHelper.GetSceneOffset(track, clipIndex));
                        return;
                    }
                }
            }
        }

        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            ICommandInfo info = e.CustomCommandInfo;
            //delegate to Specialized Method

            if (info.CommandType == typeof(ISequenceInsertCommand))
            {
                // Only successful insert commands that actually ran (Execute or QueryAndExecute)
                // are recorded. Failed runs and other execution modes leave the last recorded
                // inserted clips unchanged.
                if (info.Success && (info.ExecutionMode == CommandExecutionMode.Execute ||
                                     info.ExecutionMode == CommandExecutionMode.QueryAndExecute))
                {
                    OnSequenceSourceInserted(info as ISequenceInsertCommandInfo);
                }
            }
        }

        /// <summary>
        /// Keeps the inserted clips from the most recent successful insert, replacing any earlier
        /// value.
        /// </summary>
        private void OnSequenceSourceInserted(ISequenceInsertCommandInfo info)
        {
            //copy info into local variables
            _insertedClips = info.InsertedClips;
        }
        #endregion

        #region Slice
        /// <summary>
        /// Performs the Slice EditAction.
        /// </summary>
        /// <see cref="EditActionType"/>
        private IEditActionResult DoEditAction_slice(EditActionType actionType, bool testOnly)
        {
            // Cancel reports success without building a command, so buttons and menus stay
            // enabled.
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult; // We always want to enable buttons and menus

            IEditActionResult result = EditActionResultBase.ErrorResult;
            ISequenceSliceCommand sliceCmd = CreateCommand<ISequenceSliceCommand>();
            sliceCmd.SetSequence(GetSequence());
            sliceCmd.SetEditMode(EditMode);
            //Quantize to fullframe before we slice
            MTime sliceTime = new MTime(ScrubberTime);
            // The scrubber time is aligned to the video frame length, so the cut lands on the
            // frame grid rather than between frames.
            sliceTime = sliceTime.Align(VideoFormat.FrameLength); //Quantize
            sliceCmd.SetPosition(sliceTime);

            // ExecuteCommand receives whether this is a simulation and whether the run is
            // test-only. Its boolean result becomes CanDo.
            result.CanDo = ExecuteCommand(sliceCmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }
        #endregion

        #region Disband
        /// <summary>
        /// Performs the Disband EditAction.
        /// </summary>
        /// <see cref="EditActionType"/>
        private IEditActionResult DoEditAction_disband(EditActionType actionType, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;
            // When the _pixie feature check for mDisband fails, the error result is returned
            // before any command is created.
            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.mDisband)) return result;

            ISequenceDisbandSelectedCommand cmd = CreateCommand<ISequenceDisbandSelectedCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }
        #endregion

        #region Track Effectss

        #region Delete Effect
        /// <summary>
        /// Performs the DeleteEffect EditAction.
        /// Parameter must be a EditActionParameterEffectDelete.
        /// </summary>
        /// <see cref="EditActionType"/>
        /// <see cref="EditActionParameterEffectDelete"/>
        private IEditActionResult DoEditAction_effectDelete(EditActionType actionType,
                                                            EditActionParameterBase parameter, bool testOnly)
        {
            // Cancel reports success at once, like the other edit handlers.
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult; // We always want to enable buttons and menus

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // The parameter is expected to be an EditActionParameterEffectDelete. It supplies the
            // track, the position and an optional clip index.
            EditActionParameterEffectDelete effectDelParam = parameter as EditActionParameterEffectDelete;
            ResDebug.wPrintf(RD.User, RD.EditAction, "DoEditAction_effectDelete: actionType: " + actionType.ToString() + "\n");

            IRemoveTrackEffectCommand cmd = CreateCommand<IRemoveTrackEffectCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);
            cmd.TrackIndex = effectDelParam.TrackIndex;
            cmd.Position = effectDelParam.Pos;
            // The clip index is set only when the parameter carries one; otherwise the command is
            // left with just the track and position.
            if (effectDelParam.ClipIndex != null)
            {
                cmd.ClipIndex = (uint)effectDelParam.ClipIndex;
            }

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }
        #endregion

        #region EdiActionDeleteCorrection

        private IEditActionResult DoEditAction_deleteAllCorrections(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult; // We always want to enable buttons and menus

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // The clip is identified by the ID stored on the track at the given clip index. Unlike
            // the other handlers, this command is not given the sequence or the edit mode.
            EditActionParameterTrackClipIndex param = parameter as EditActionParameterTrackClipIndex;
            ITrack track = Sequence.GetTrack(param.TrackIndex);

            IResetSourceCorrectionsCommand cmd = CreateCommand<IResetSourceCorrectionsCommand>();
            cmd.SourceId = track.GetClipId(param.ClipIndex);

            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }

        #endregion

        #region Add Effect

        /// <summary>
        /// Performs the AddEffect EditAction.
        /// Parameter must be a EditActionParameterDataObject.
        /// Parameter data must contain operators or compositions.
        /// </summary>
        /// <see cref="EditActionType"/>
        /// <see cref="EditActionParameterEffectAdd"/>
        private IEditActionResult DoEditAction_effectAdd(EditActionType actionType, EditActionParameterBase parameter,
            bool testOnly)
        {
            // Cancel clears both insert flags, except on test-only runs, where no view state may
            // change.
            if (actionType == EditActionType.cancel)
            {
                if (!testOnly)
                {
                    IsInsertMode = false;
                    IsInsertAllowed = false;
                }
                return EditActionResultBase.SuccessResult; // We always want to enable buttons and menus
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;
            var effectAddParam = parameter as EditActionParameterEffectAdd;

            // On a protected track the success result is replaced by a locked-track error carrying
            // the effectAdd action.
            if (Sequence.IsTrackProtected(effectAddParam.TrackIndex))
            {
                result = new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.effectAdd);
            }

            bool bExecute = false;
            // The dropped data must contain a list of database objects. If it does not, no command
            // is built and only the insert flags are updated below.
            var assets = DataObjectHelper.GetData(effectAddParam.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (assets != null)
            {
                IAddTrackEffectCommand addTrackEffectCommand = CreateCommand<IAddTrackEffectCommand>();
                addTrackEffectCommand.SetSequence(GetSequence());
                addTrackEffectCommand.SetEditMode(EditMode);
                addTrackEffectCommand.TrackIndex = effectAddParam.TrackIndex;

                // When a drop time is given, the clip under that time on the target track is
                // looked up. CanDo becomes true only if the range [start, end) is not empty, and
                // the first clip in that range becomes the target. Real runs also move the insert
                // scrubber to the drop time.
                if (effectAddParam.ToTime != null)
                {
                    var position = new MTime((double)effectAddParam.ToTime);
                    uint start;
                    uint end;
                    Sequence.GetRange(effectAddParam.TrackIndex, position, position, out start, out end);

                    if (!testOnly)
                    {
                        InsertScrubberTime = position;
                    }

                    result.CanDo = (end - start != 0);
                    addTrackEffectCommand.ClipIndex = start;
                }
                // A request without a drop time counts as a direct execution and never enters
                // insert mode.
                bExecute = (effectAddParam.ToTime == null);


                // Each asset adds one insert entry. A plain effect record adds its engine, effect
                // and UI GUIDs with preset 0. A preset record uses the first element of its
                // SubIdPath as the preset ID and its parent record for the GUIDs. An effect
                // composition is added by its record GUID, and other assets are skipped.
                if (result.CanDo)
                {
                    foreach (IDbObject asset in assets)
                    {
                        int presetId = 0;

                        var rec = asset.Record as DbFxRecord;
                        if (rec == null)
                        {
                            // Is this a preset?
                            var record = asset.Record as DbSubRecord;
                            if (record != null)
                            {
                                // Get the preset id
                                if (record.SubIdPath.Length > 0)
                                {
                                    presetId = record.SubIdPath[0];
                                }
                                rec = record.SuperRecord as DbFxRecord;
                            }
                        }
                        if (rec != null)
                        {
                            addTrackEffectCommand.AddInsertInfo(new OperatorId(rec.EngineGuid, rec.EffectGuid, rec.UIGuid),
                                presetId);
                        }
                        else if (asset.Record.AssetType == _effectCompositionAssetType)
                        {
                            addTrackEffectCommand.AddInsertInfo(asset.Record.Guid);
                        }
                    }
                }


                // A simulation runs the command test-only. Other action types pass the caller's
                // testOnly through, and the simulation flag is false on that branch.
                if (actionType == EditActionType.simulateIt)
                {
                    result.CanDo = addTrackEffectCommand != null && ExecuteCommand(addTrackEffectCommand, false, true);
                }
                else
                {
                    result.CanDo = addTrackEffectCommand != null &&
                                   ExecuteCommand(addTrackEffectCommand, (actionType == EditActionType.simulateIt), testOnly);
                }
            }

            // Insert mode is on only while simulating a drop that has a target time. Inserting is
            // allowed only while in insert mode and the last run succeeded.
            if (!testOnly)
            {
                IsInsertMode = !bExecute && (actionType == EditActionType.simulateIt);
                IsInsertAllowed = IsInsertMode && result.CanDo;
            }
            return result;
        }
        #endregion

        #region Speed Effect
        private IEditActionResult DoEditAction_clipSpeedDelete(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.cancel)
                return EditActionResultBase.SuccessResult; // We always want to enable buttons and menus

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterTrackClipIndex param = parameter as EditActionParameterTrackClipIndex;

            IClipSpeedDeleteCommand cmd = CreateCommand<IClipSpeedDeleteCommand>();
            cmd.TrackIndex = param.TrackIndex;
            cmd.ClipIndex = param.ClipIndex;
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);
            
            result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            return result;
        }
        #endregion

        #endregion

        #region Transition Insert

        /// <summary>
        /// Performs the TransitionInsert EditAction.
        /// Parameter must be an EditActionParameterClipInsert.
        /// Parameter data must contain a list of DbTransitionFxRecords.
        /// </summary>
        /// <see cref="EditActionType"/>
        /// <see cref="EditActionParameterClipInsert"/>
        private IEditActionResult DoEditAction_transitionInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.SuccessResult;

            var param = parameter as EditActionParameterClipInsert;
            var frameLength = (double)VideoFormat.FrameLength;
            // The drop time is aligned to the frame length, so the transition starts on a frame
            // boundary.
            var time = new MTime(param.ToTime).Align(frameLength);

            var cmd = CreateCommand<ISequenceInsertTransitionCommand>();

            //get transition data
            IList<IDbObject> dataList;
            IDataObject dataObject = param.Data as IDataObject;
            
            // Data that is not an IDataObject ends the action with an error before any view state
            // changes.
            if(dataObject == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            dataList = DataObjectHelper.GetData(dataObject, DragDropFormats.DbObjectList) as IList<IDbObject>;
            
            int presetId = 0;
            DbFxRecord fxRecord = null;
            // Only the first object whose asset type is the transition type is used. A plain
            // effect record is taken as it is. A preset record supplies its parent effect record
            // and the first element of its SubIdPath as the preset ID. If that object is neither
            // kind, the search stops with no record.
            if (dataList != null)
            {
                foreach (IDbObject dbO in dataList)
                {
                    if (dbO.Record.AssetType == _transitionAssetType)
                    {
                        fxRecord = dbO.Record as DbFxRecord;

                        if (fxRecord != null)
                            break;
                        //if not root record a preset is dropped
                        DbSubRecord subRecord = dbO.Record as DbSubRecord;

                        if (subRecord == null)
                            break;

                        fxRecord = subRecord.SuperRecord as DbFxRecord;
                        presetId = subRecord.SubIdPath[0];
                        break;
                    }
                }
            }
            
            // Without an effect record the action fails, and the insert flags are left as they
            // were.
            if (fxRecord == null)
                return EditActionResultBase.ErrorResult;

            cmd.SetSequence(GetSequence());
            cmd.Position = time;
            cmd.DbRecordGuid = fxRecord.Guid; // dbrecord
            cmd.PresetID = presetId;
            cmd.TrackIndex = param.ToTrackIndex; //use the track index instead clip index -> same consequences for SetClip (isSelection)
            cmd.CheckSelection = param.CheckSelection;
            cmd.SnapFrames = this.MagneticFrames;
            cmd.SetEditMode(EditMode);

            // The project's default transition duration is aligned to the frame length. If the
            // project settings are missing, or the aligned value is zero or negative, one second
            // aligned to the frame length is used instead.
            var defaultDuration = MTime.Zero;

            if (ProjectSettings != null)
            {
                defaultDuration = new MTime(ProjectSettings.DefaultTransitionsDuration).Align(frameLength);
            }
            
            if (defaultDuration <= MTime.Zero)
            {
                defaultDuration = new MTime(1.0).Align(frameLength);
            }

            cmd.DefaultDuration = defaultDuration; 

            cmd.SwitchInOut = false;

            string insertClipHint = (string)DataObjectHelper.GetData(dataObject, DragDropFormats.InsertClipHint);
            // A transition is sized dynamically only in dynamic transition tool mode and when the
            // drop data does not carry the "UseDefaultDuration" hint.
            cmd.IsDynamic = insertClipHint != "UseDefaultDuration" && IsDynamicTransitionToolMode;

            // The track count is checked first, so the protection query runs only for an existing
            // track. A drop below the last track skips this check.
            if (param.ToTrackIndex < Sequence.GetTrackCount() && Sequence.IsTrackProtected(param.ToTrackIndex) )
            {
                result = new EditActionTransitionInsertMessageError(EditActionErrorTypes.LockedTrackError);
            }


            // On real runs, both simulation (dragging) and execution set the insert scrubber to
            // the drop time and turn scrubbing on. Transition insert mode follows insert mode,
            // which is on only while simulating.
            if (!testOnly)
            {
                IsInsertMode = actionType == EditActionType.simulateIt;
                IsTransitionInsertMode = IsInsertMode;
                IsScrubbing = true;
                InsertScrubberTime = param.ToTime;
            }

            // The command runs only while the result is still a success; a locked-track error
            // keeps its CanDo without running the command.
            if (result.CanDo)
            {
                result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.simulateIt, testOnly);
            }

            // TransitionInserted receives the effect record ID only after a successful doIt. Any
            // action other than simulation then clears the allowed flag and scrubbing, which ends
            // the drag state.
            if (!testOnly)
            {
                IsInsertAllowed = result.CanDo;
                if (actionType == EditActionType.doIt)
                {
                    if (IsInsertAllowed && TransitionInserted != null)
                        TransitionInserted.Invoke(fxRecord.Id);
                }

                if (actionType != EditActionType.simulateIt)
                {
                    IsInsertAllowed = false;
                    IsScrubbing = false;
                }
            }
            return result;
        }
        #endregion
    }
}
