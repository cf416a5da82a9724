/*
 * Header control for one timeline track. It shows and edits the track's name, lock state, video
 * and audio switches, main and story status, track volume and the volume keyframe at the scrubber,
 * and it adds filters dropped on it to the track. Track edits go to SequenceModel.DoEditAction:
 * with simulateIt while a drag or knob turn is in progress, then with doIt or cancel when it ends.
 * Bound properties are re-announced only while the header overlaps its ScrollViewer's viewport, so
 * off-screen headers skip model queries until scrolled back in. The knob handlers and the
 * KeyFrameLevel/TrackLevel setters share _forceUpdating and _isSimulationMode, which decide
 * whether a setter writes to the model and in which mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.AppFramework.WPF.Controls.AudioControls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class BasicTrackHeaderControl : BasicControl
    {
        private IPixieHandler _pixie;
        /// <summary>
        /// Guards OnLoaded and OnUnloaded so the scroll and drag-cancel handlers are attached once
        /// per load and detached once per unload, even if WPF raises Loaded more than once.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Nearest ancestor ScrollViewer, used to compute IsVisibleInScrollViewer. When the header
        /// sits in no ScrollViewer this stays null, visibility is never recomputed and the property
        /// keeps its default of true.
        /// </summary>
        private ScrollViewer _scrollviewer;
        /// <summary>
        /// Converter taken from the "VolumeMapper" resource. Its ConvertBack of 0.0 yields the
        /// default volume level; when it is null, GetDefaultVolumeLevel returns 0.0.
        /// </summary>
        private ValuePropertyDoubleConverter _vdc;
        /// <summary>
        /// Ancestor timeline, found in OnLoaded. GetKeyFrameSnapRange uses it to turn clip times
        /// into x positions and returns 0 while it is null.
        /// </summary>
        private BasicTimelineControl _timelineControl;
        private readonly ModelCommand _setMainTrackCommand;
        private readonly ModelCommand _setStoryTrackCommand;
        private readonly ModelCommand _editTrackNameCommand;
        private readonly ModelCommand _switchLockStateCommand;
        private readonly ModelCommand _setAllTracksLockStateCommand;
        private readonly ModelCommand _switchVideoStateCommand;
        private readonly ModelCommand _setAllTracksVideoStateCommand;
        private readonly ModelCommand _switchAudioStateCommand;
        private readonly ModelCommand _setAllTracksAudioStateCommand;
        private readonly ModelCommand _storeTrackMetadataCommand;
        private readonly ModelCommand _openSurroundSoundControlCommand;
        private readonly DropManager _dropManager;
        /// <summary>
        /// True while a filter drag over the header has an effectAdd simulation pending.
        /// OnTrackHeaderCancelDrag sends cancel only when this is set, so a cancel is never sent
        /// without a preceding simulation.
        /// </summary>
        private bool _isTrackEffectSimulating;
        /// <summary>
        /// Mouse Y relative to the timeline and header height, both captured when the resize thumb
        /// starts; Thumb_DragDelta derives the new height from the total mouse travel since then,
        /// not from step-by-step deltas.
        /// </summary>
        private double dragStartY = 0;
        private double dragStartHeight = 0;
        private bool _isAudioMixerEnabled;
        /// <summary>
        /// True between a knob's StartChanging and StopChanging; the level setters then send
        /// simulateIt instead of doIt.
        /// </summary>
        private bool _isSimulationMode;
        /// <summary>
        /// True while the user operates a knob. It makes the KeyFrameLevel and TrackLevel setters
        /// push their value to the model, and it makes UpdateKeyFrameLevel stop reading from the
        /// model, so the knob is not overwritten in the middle of a drag.
        /// </summary>
        private bool _forceUpdating;
        /// <summary>
        /// Scrubber time captured when the keyframe knob starts changing. Every AdjustKey and
        /// AddKey of that gesture uses this time, even if the scrubber moves meanwhile.
        /// </summary>
        private double _keyFrameInsertTime;
        /// <summary>
        /// Keyframe knob value at the start of a turn. It is compared against the final value on
        /// stop, and a single click adds a key with this value.
        /// </summary>
        private double _keyFrameCurrentValue;
        /// <summary>
        /// Track knob value at the start of a turn, compared on stop to decide whether to commit.
        /// </summary>
        private double _trackCurrentValue;
        /// <summary>
        /// One surround model per header, created in SetSurroundDataModel. The SurroundDataModel
        /// setter moves the MoveView subscription whenever it is replaced.
        /// </summary>
        private SurroundTrackDataModel _surroundDataModel;

        /// <summary>
        /// Defaults to true. Its change callback re-announces the track and sequence properties
        /// when the header scrolls back into view.
        /// </summary>
        public static readonly DependencyProperty IsVisibleInScrollViewerProperty =
            DependencyProperty.Register("IsVisibleInScrollViewer", typeof(bool), typeof(BasicTrackHeaderControl),
                new PropertyMetadata(true, OnIsVisibleInScrollViewerChanged));
        /// <summary>
        /// Read-only key: only this class can set IsMySurroundPanelActive, through the private
        /// setter that uses the key.
        /// </summary>
        private static readonly DependencyPropertyKey IsMySurroundPanelActivePropertyKey =
          DependencyProperty.RegisterReadOnly("IsMySurroundPanelActive", typeof(bool), typeof(BasicTrackHeaderControl), new PropertyMetadata(false));
        public static readonly DependencyProperty IsMySurroundPanelActiveProperty = IsMySurroundPanelActivePropertyKey.DependencyProperty;

        /// <summary>
        /// Filled from the sequence on refresh. Renames go through EditTrackNameCommand, not
        /// through this property.
        /// </summary>
        public static readonly DependencyProperty TrackNameProperty =
            DependencyProperty.Register("TrackName", typeof(string), typeof(BasicTrackHeaderControl));

        public static readonly DependencyProperty IsTrackNameEditModeProperty =
            DependencyProperty.Register("IsTrackNameEditMode", typeof(bool), typeof(BasicTrackHeaderControl));

        /// <summary>
        /// Volume keyframe value at the scrubber. The constructor replaces 1.0 with the default
        /// level when the VolumeMapper resource exists.
        /// </summary>
        private double _keyFrameLevel = 1.0;
        /// <summary>
        /// Changes smaller than this are ignored by both level setters and by the knob stop
        /// handlers. The constructor replaces 0.01 with one hundredth of the keyframe knob's range;
        /// for a range of 0 to 2 that gives 0.02.
        /// </summary>
        private readonly double _keyFrameLevelError = 0.01;
        private double _trackLevel = 1.0;
        /// <summary>
        /// A single zero peak, so the meter has a value before the first PeakList update arrives.
        /// </summary>
        private AudioMeterLevels _audioLevels = new AudioMeterLevels(new[] { 0.0 });
        private bool _isKeyFrameFaderKnobPresent = true;

        public BasicTrackHeaderControl()
        {
            _pixie = PublicInterface.Get<IPixieHandler>();
            IsWantRefreshHandler = true;

            // The command fields are readonly and therefore must be built here. They are built
            // before InitializeComponent, so the command properties already return them while the
            // XAML is loaded.
            _setMainTrackCommand = new ModelCommand(ExecuteSetMainTrack, CanExecuteSetMainTrack);
            _setStoryTrackCommand = new ModelCommand(ExecuteSetStoryTrack, CanExecuteSetStoryTrack);
            _editTrackNameCommand = new ModelCommand(ExecuteEditTrackName);
            _switchLockStateCommand = new ModelCommand(ExecuteSwitchLockState, CanExecuteSwitchLockState);
            _setAllTracksLockStateCommand = new ModelCommand(ExecuteSetAllTracksLockState, CanExecuteSetAllTracksLockState);
            _switchVideoStateCommand = new ModelCommand(ExecuteSwitchVideoState);
            _setAllTracksVideoStateCommand = new ModelCommand(ExecuteSetAllTracksVideoState);
            _switchAudioStateCommand = new ModelCommand(ExecuteSwitchAudioState);
            _setAllTracksAudioStateCommand = new ModelCommand(ExecuteSetAllTracksAudioState);
            _storeTrackMetadataCommand = new ModelCommand(ExecuteStoreTrackMetadata);
            _openSurroundSoundControlCommand = new ModelCommand(ExecuteOpenSurroundSoundControl);

            InitializeComponent();
            // Loaded and Unloaded attach and detach the handlers on the ScrollViewer and the drag
            // manager.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // A filter dropped on the header is added to the track.
            _dropManager = new DropManager(this);
            _dropManager.CanDrop += OnTrackHeaderCanDrop;
            _dropManager.DragOver += OnTrackHeaderDragOver;
            _dropManager.Dropped += OnTrackHeaderDropped;
            _dropManager.DragLeave += OnTrackHeaderDragLeave;
            // The drop manager marks every drag it sees handled; one that is no filter goes on to
            // the header tree, which moves and copies tracks.
            DragEventHandler passOn = (s, e) => e.Handled = e.Handled && SequenceModel.IsFilterDragData(e.Data);
            // The true argument makes passOn run even for events the drop manager already marked
            // handled. Only that lets it reset Handled to false for data that is not a filter.
            AddHandler(DragEnterEvent, passOn, true);
            AddHandler(DragOverEvent, passOn, true);
            AddHandler(DropEvent, passOn, true);

            // Resources.Contains checks only this control's own dictionary, while FindResource
            // would also search ancestors. Without the resource, both levels stay at 1.0 and _vdc
            // stays null.
            if (Resources.Contains("VolumeMapper"))
            {
                _vdc = FindResource("VolumeMapper") as ValuePropertyDoubleConverter;
                KeyFrameLevel = GetDefaultVolumeLevel();
                TrackLevel = GetDefaultVolumeLevel();
            }
            // Must run after InitializeComponent, because the named keyFrameFaderKnob exists only
            // from then on.
            _keyFrameLevelError = (keyFrameFaderKnob.Maximum - keyFrameFaderKnob.Minimum) / 100;
        }

        /// <summary>
        /// Null when the sequence model does not implement IFeatureService; the lock commands are
        /// then always enabled.
        /// </summary>
        public IFeatureService FeatureServiceHelper
        {
            get { return SequenceModel as IFeatureService; }
        }

        #region EventHandlers

        /// <summary>
        /// Runs once per load. It hooks scrolling, finds the timeline for snap-range math, listens
        /// to QueryContinueDrag so Escape or a cancelled drag ends a pending filter preview, and
        /// computes the first visibility.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                _loaded = true;
                _scrollviewer = VisualTree.FindAssignableParent<ScrollViewer>(this);
                if (_scrollviewer != null)
                {
                    _scrollviewer.ScrollChanged += OnScrollChanged;
                }
                _timelineControl = VisualTree.FindAssignableParent<BasicTimelineControl>(this);
                DragManager.QueryContinueDrag += OnDragManagerQueryContinueDrag;
                UpdateIsVisibleInScrollViewer();
            }
        }

        /// <summary>
        /// Undoes OnLoaded's subscriptions. _timelineControl is kept, and OnLoaded looks it up
        /// again on the next load.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_loaded)
            {
                if (_scrollviewer != null)
                {
                    _scrollviewer.ScrollChanged -= OnScrollChanged;
                }
                _scrollviewer = null;
                DragManager.QueryContinueDrag -= OnDragManagerQueryContinueDrag;
                _loaded = false;
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateIsVisibleInScrollViewer();
        }

        /// <summary>
        /// p is the header's top-left corner in viewport coordinates. The header counts as visible
        /// while any part overlaps: p.Y from -ActualHeight up to ViewportHeight. For a 60-high
        /// header, p.Y = -50 leaves 10 units showing, so it is visible; p.Y = -70 makes it hidden.
        /// IsVisible must also be true.
        /// </summary>
        private void UpdateIsVisibleInScrollViewer()
        {
            if (_scrollviewer != null)
            {
                var p = TranslatePoint(new Point(0, 0), _scrollviewer);
                IsVisibleInScrollViewer = IsVisible && -p.Y <= ActualHeight && p.Y <= _scrollviewer.ViewportHeight;
            }
        }

        public bool IsVisibleInScrollViewer
        {
            get { return (bool)GetValue(IsVisibleInScrollViewerProperty); }
            set { SetValue(IsVisibleInScrollViewerProperty, value); }
        }

        /// <summary>
        /// Acts only on the change to visible, re-announcing the properties that
        /// RefreshTrackProperties and RefreshSequenceProperties skipped while the header was
        /// off-screen.
        /// </summary>
        private static void OnIsVisibleInScrollViewerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ths = d as BasicTrackHeaderControl;
            if (ths.IsVisibleInScrollViewer)
            {
                ths.RefreshTrackProperties();
                ths.RefreshSequenceProperties();
            }
        }

        /// <summary>
        /// True only while the mouse is strictly inside the header's bounds. Drag-leave and
        /// can-drop use it to ignore events raised while the pointer merely crosses child elements.
        /// </summary>
        private bool IsInsideDragArea()
        {
            Point mousePos = MouseUtil.GetPosition(this);
            return mousePos.X > 0 && mousePos.Y > 0 && mousePos.X < ActualWidth - 0 && mousePos.Y < ActualHeight - 0;
        }

        /// <summary>
        /// Handles filter data only, so other drags are left to passOn and the header tree. The
        /// drop is refused when the source allows neither copy nor move, or when the mouse is
        /// outside. Otherwise drop feedback is shown and this header becomes the related target.
        /// </summary>
        private void OnTrackHeaderCanDrop(object sender, DropEventArgs e)
        {
            if (SequenceModel.IsFilterDragData(e.DragEventArgs.Data))
            {
                if ((e.DragEventArgs.AllowedEffects & DragDropEffects.Copy) == 0 && (e.DragEventArgs.AllowedEffects & DragDropEffects.Move) == 0)
                {
                    e.DragEventArgs.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                if (!IsInsideDragArea())
                {
                    e.DragEventArgs.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                _dropManager.IsShowingDropFeedback = true;
                e.DragEventArgs.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                e.RelatedTarget = this;
            }
        }
        /// <summary>
        /// Each drag-over sends another effectAdd simulateIt for this track and the dragged data,
        /// so the model keeps showing a preview. The flag records that a cancel is owed if the drag
        /// ends elsewhere.
        /// </summary>
        private void OnTrackHeaderDragOver(object sender, DropEventArgs e)
        {
            if (SequenceModel.IsFilterDragData(e.DragEventArgs.Data))
            {
                _isTrackEffectSimulating = true;
                SequenceModel.DoEditAction(EditActions.effectAdd, EditActionType.simulateIt, new EditActionParameterEffectAdd(TrackStructure.TrackIndex, e.DragEventArgs.Data));
                _dropManager.IsShowingDropFeedback = true;
                e.DragEventArgs.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Commits the filter with doIt. The flag is cleared first, so no cancel follows the
        /// commit.
        /// </summary>
        private void OnTrackHeaderDropped(object sender, DropEventArgs e)
        {
            if (SequenceModel.IsFilterDragData(e.DragEventArgs.Data))
            {
                _isTrackEffectSimulating = false;
                SequenceModel.DoEditAction(EditActions.effectAdd, EditActionType.doIt, new EditActionParameterEffectAdd(TrackStructure.TrackIndex, e.DragEventArgs.Data));
                _dropManager.IsShowingDropFeedback = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// DragLeave also fires when the pointer moves onto a child element. The simulation is
        /// cancelled only when the pointer has really left the header's area.
        /// </summary>
        private void OnTrackHeaderDragLeave(object sender, DropEventArgs e)
        {
            if (!IsInsideDragArea())
            {
                OnTrackHeaderCancelDrag();
            }
        }

        /// <summary>
        /// Sends cancel only while a simulation is pending and then clears the flag, so repeated
        /// calls from DragLeave and QueryContinueDrag send a single cancel.
        /// </summary>
        private void OnTrackHeaderCancelDrag()
        {
            if (_isTrackEffectSimulating)
            {
                SequenceModel.DoEditAction(EditActions.effectAdd, EditActionType.cancel);
                _isTrackEffectSimulating = false;
                _dropManager.IsShowingDropFeedback = false;
            }
        }

        /// <summary>
        /// Escape or a cancel action anywhere in the drag ends this header's pending filter
        /// preview.
        /// </summary>
        private void OnDragManagerQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed || e.Action == DragAction.Cancel)
            {
                OnTrackHeaderCancelDrag();
            }
        }
        #endregion

        #region Commands

        public ICommand StoreTrackMetadataCommand
        {
            get { return _storeTrackMetadataCommand; }
        }

        private void ExecuteStoreTrackMetadata(object parameter)
        {
            // Stores the track's property-bag XML tree as track metadata with doIt.
            SequenceModel.DoEditAction(EditActions.trackMetadataStore, EditActionType.doIt, new EditActionParameterTrackMetadataStore(TrackStructure.TrackIndex, TrackStructure.PropertyBag.XMLValueTree));
        }

        /// <summary>
        /// A new TrackStructure needs a surround model and fresh values for all track-bound
        /// properties.
        /// </summary>
        protected override void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnTrackStructureChanged(e);
            SetSurroundDataModel();
            RefreshTrackProperties();
        }

        /// <summary>
        /// Reacts to timeline model changes by name. Most work is done only when the header is
        /// visible or expanded, which keeps off-screen headers cheap.
        /// </summary>
        protected override void OnSequenceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PeakList":
                    // Peaks are converted only for visible headers in the expanded layout, where
                    // the meter is shown.
                    if (IsVisibleInScrollViewer && TlModel.IsTrackHeaderExpanded)
                    {
                        GenerateAudioLevels();
                    }
                    break;
                case "IsTrackHeaderExpanded":
                case "ScrubberTime":
                    if (TlModel.IsTrackHeaderExpanded)
                    {
                        // Same test as the SurroundPanelTrackIndex case: the panel is open and
                        // shows this header's track index.
                        IsMySurroundPanelActive = (TrackStructure != null) && TlModel.IsSurroundPanelActivated && (TlModel.SurroundPanelTrackIndex == TrackStructure.TrackIndex);
                        // The surround position follows the scrubber while this header is visible
                        // and expanded, or while its own surround panel is open, even off-screen.
                        if ((SurroundDataModel != null) && ((TlModel.IsTrackHeaderExpanded && IsVisibleInScrollViewer) || IsMySurroundPanelActive))
                        {
                            SurroundDataModel.RefreshPosition((MTime)SequenceModel.ScrubberTime);
                        }

                        if (IsVisibleInScrollViewer)
                        {
                            UpdateKeyFrameLevel();
                            UpdateIsAudioMixerEnabled();
                        }
                    }
                   
                    // Raised on every IsTrackHeaderExpanded or ScrubberTime change, also when
                    // collapsed, so bindings to this control's IsTrackHeaderExpanded follow the
                    // model.
                    OnPropertyChanged("IsTrackHeaderExpanded");
                    break;
                case "Sequence":
                    if (IsDataValid)
                    {
                        UpdateTrackLevel();
                        // Assigned to the field, not to the setter, so no keyframe edit is sent
                        // and the error threshold cannot block the reset.
                        _keyFrameLevel = GetDefaultVolumeLevel();
                        OnPropertyChanged("KeyFrameLevel");
                    }
                    break;
                case "SurroundPanelTrackIndex":
                case "IsSurroundPanelActivated":
                    IsMySurroundPanelActive = (TrackStructure != null) && TlModel.IsSurroundPanelActivated && (TlModel.SurroundPanelTrackIndex == TrackStructure.TrackIndex);
                    break;
            }
        }

        /// <summary>
        /// Finds the peaks for the node of the track's volume, then copies the float array into
        /// doubles for the meter. A missing entry leaves the previous AudioLevels unchanged.
        /// </summary>
        private void GenerateAudioLevels()
        {
            ITrack track = Track;
            if (track == null)
                return;

            var id = track.GetVolumeID();
            var nodeId = Sequence.GetNodeIdentifier(id, IdentifierType.Main);
            float[] peakList;
            if (TlModel.PeakList.ContainsKey((int)nodeId) && TlModel.PeakList.TryGetValue((int)nodeId, out peakList))
            {
                double[] peakValues = new double[peakList.Length];
                for (int i = 0; i < peakList.Length; i++)
                {
                    peakValues[i] = peakList[i];
                }
                AudioLevels = new AudioMeterLevels(peakValues);
            }
        }

        /// <summary>
        /// Re-announces every track-bound property, but only while the header is visible. TrackName
        /// becomes empty when the track index is no longer valid. Level values are re-read from the
        /// model at the end.
        /// </summary>
        private void RefreshTrackProperties()
        {
            if (IsVisibleInScrollViewer)
            {
                TrackName = (IsDataValid) ? Sequence.GetTrackName(TrackStructure.TrackIndex) : "";
                OnPropertyChanged("IsTrackLocked");
                OnPropertyChanged("IsVideoEnabled");
                OnPropertyChanged("IsAudioEnabled");
                OnPropertyChanged("IsEffectAssigned");
                OnPropertyChanged("TrackLevel");
                OnPropertyChanged("IsTrackHeaderExpanded");
                OnPropertyChanged("IsMainTrack");
                OnPropertyChanged("IsStoryTrack");
                UpdateKeyFrameLevel();
                UpdateTrackLevel();
                // Keeps the surround model pointed at the current timeline model after it changes.
                if (SurroundDataModel != null && TlModel != null)
                {
                    SurroundDataModel.TimelineModel = TlModel;
                }
                UpdateIsAudioMixerEnabled();
            }
        }

        /// <summary>
        /// Re-announces the properties that depend on the sequence as a whole, such as which track
        /// is main or story and the sub-track levels.
        /// </summary>
        private void RefreshSequenceProperties()
        {
            if (IsVisibleInScrollViewer)
            {
                OnPropertyChanged("IsMainTrack");
                OnPropertyChanged("IsStoryTrack");
                OnPropertyChanged("IsNarratorTrack");
                OnPropertyChanged("IsNextTrackSubTrack");
                OnPropertyChanged("IsSubTrack");
                UpdateIsAudioMixerEnabled();
            }
        }

        /// <summary>
        /// True when a next track exists and has a non-zero sub level. With three tracks and this
        /// at index 2, 2 + 1 &lt; 3 fails, so it returns false.
        /// </summary>
        public bool IsNextTrackSubTrack
        {
            get { return (Sequence != null && TrackStructure != null && TrackStructure.TrackIndex + 1 < Sequence.GetTrackCount() && Sequence.GetTrackSubLevel(TrackStructure.TrackIndex + 1) != 0); }
        }

        public bool IsSubTrack
        {
            get { return (Sequence != null && TrackStructure != null && Sequence.GetTrackSubLevel(TrackStructure.TrackIndex) != 0); }
        }

        /// <summary>
        /// False when the sequence model is not a TimelineModel.
        /// </summary>
        public bool IsTrackHeaderExpanded
        {
            get
            {
                return TlModel != null && TlModel.IsTrackHeaderExpanded;
            }
        }

        public bool IsMySurroundPanelActive
        {
            get { return (bool)GetValue(BasicTrackHeaderControl.IsMySurroundPanelActiveProperty); }
            private set { SetValue(BasicTrackHeaderControl.IsMySurroundPanelActivePropertyKey, value); }
        }

        public string TrackName
        {
            get { return (string)GetValue(TrackNameProperty); }
            set { SetValue(TrackNameProperty, value); }
        }

        public bool IsTrackNameEditMode
        {
            get { return (bool)GetValue(IsTrackNameEditModeProperty); }
            set { SetValue(IsTrackNameEditModeProperty, value); }
        }

        public ICommand EditTrackNameCommand
        {
            get { return _editTrackNameCommand; }
        }

        /// <summary>
        /// The parameter is the edited text, taken through ToString; null is ignored. Nothing is
        /// sent when the name is unchanged. An empty name is replaced with the translated default
        /// name before renaming.
        /// </summary>
        private void ExecuteEditTrackName(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            var str = parameter.ToString();
            if (Sequence != null && SequenceModel != null && Sequence.GetTrackName(TrackStructure.TrackIndex) != str)
            {
                if (string.IsNullOrEmpty(str))
                {
                    str = StringTranslator.GetString("MECNS.NewTrackName");
                }
                SequenceModel.DoEditAction(EditActions.trackEditName, EditActionType.doIt, new EditActionParameterName(str, TrackStructure.TrackIndex));
            }
        }

        public ICommand SwitchLockStateCommand
        {
            get { return _switchLockStateCommand; }
        }

        /// <summary>
        /// Only Ctrl without other modifiers takes the first branch, because Modifiers is compared
        /// for equality; Ctrl+Shift toggles just this track. The all-tracks branch sets every track
        /// to the inverse of this track's lock state.
        /// </summary>
        private void ExecuteSwitchLockState(object paramter)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                SequenceModel.DoEditAction(EditActions.trackProtectAll, EditActionType.doIt, new EditActionParameterBool(!IsTrackLocked));
            }
            else
            {
                SequenceModel.DoEditAction(EditActions.trackIsProtectedToggle, EditActionType.doIt, new EditActionParameterTrackIndex(TrackStructure.TrackIndex));
            }
        }

        /// <summary>
        /// Raises the feature's change notification before reading it, then disables the command
        /// only when a feature service exists and the editing feature is off.
        /// </summary>
        private bool CanExecuteSwitchLockState(object parameter)
        {
            if (FeatureServiceHelper != null)
            {
                FeatureServiceHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.NeoEditingEnabled
                                                                                          .ToString());
                if (!FeatureServiceHelper.IsFeatureEnabled[PixieFeatureenum.NeoEditingEnabled.ToString()])
                    return false;
            }
            return true;
        }

        public ICommand SetAllTracksLockStateCommand
        {
            get { return _setAllTracksLockStateCommand; }
        }

        /// <summary>
        /// The parameter is parsed from its ToString, so both a bool true and the string "True"
        /// work. Anything unparsable is ignored.
        /// </summary>
        private void ExecuteSetAllTracksLockState(object parameter)
        {
            bool value;
            if (parameter == null || !bool.TryParse(parameter.ToString(), out value))
            {
                return;
            }
            SequenceModel.DoEditAction(EditActions.trackProtectAll, EditActionType.doIt, new EditActionParameterBool(value));
        }

        /// <summary>
        /// Same feature check as CanExecuteSwitchLockState.
        /// </summary>
        private bool CanExecuteSetAllTracksLockState(object parameter)
        {
            if (FeatureServiceHelper != null)
            {
                FeatureServiceHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.NeoEditingEnabled
                                                                                          .ToString());
                if (!FeatureServiceHelper.IsFeatureEnabled[PixieFeatureenum.NeoEditingEnabled.ToString()])
                    return false;
            }
            return true;
        }

        public ICommand SwitchVideoStateCommand
        {
            get { return _switchVideoStateCommand; }
        }

        /// <summary>
        /// Flips only the video part of the source categories and keeps audio: AV→Audio,
        /// Video→None, Audio→AV, and any other value→Video. The Ctrl branch ignores this result.
        /// </summary>
        private void ExecuteSwitchVideoState(object paramter)
        {
            if (IsDataValid)
            {
                var categories = Sequence.GetTrackSourceCategories(TrackStructure.TrackIndex);
                switch (categories)
                {
                    case SourceCategories.AV:
                        categories = SourceCategories.Audio;
                        break;

                    case SourceCategories.Video:
                        categories = SourceCategories.None;
                        break;

                    case SourceCategories.Audio:
                        categories = SourceCategories.AV;
                        break;

                    default:
                        categories = SourceCategories.Video;
                        break;
                }
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Passes the track count instead of a track index, in the same form
                    // ExecuteSetAllTracksVideoState uses, with the inverse of this track's video
                    // state.
                    SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(SourceCategories.Video, Sequence.GetTrackCount(), !IsVideoEnabled));
                }
                else
                {
                    SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(categories, TrackStructure.TrackIndex));
                }

            }
        }

        public ICommand SetAllTracksVideoStateCommand
        {
            get { return _setAllTracksVideoStateCommand; }
        }

        /// <summary>
        /// Sets the video state of all tracks to the parsed value; unparsable parameters are
        /// ignored.
        /// </summary>
        private void ExecuteSetAllTracksVideoState(object parameter)
        {
            bool value;
            if (parameter == null || !bool.TryParse(parameter.ToString(), out value))
            {
                return;
            }
            SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(SourceCategories.Video, Sequence.GetTrackCount(), value));
        }

        public ICommand SwitchAudioStateCommand
        {
            get { return _switchAudioStateCommand; }
        }

        /// <summary>
        /// Flips only the audio part and keeps video: AV→Video, Video→AV, Audio→None, and any other
        /// value→Audio. Ctrl applies the inverse of this track's audio state to all tracks instead.
        /// </summary>
        private void ExecuteSwitchAudioState(object paramter)
        {
            if (IsDataValid)
            {
                var categories = Sequence.GetTrackSourceCategories(TrackStructure.TrackIndex);
                switch (categories)
                {
                    case SourceCategories.AV:
                        categories = SourceCategories.Video;
                        break;

                    case SourceCategories.Video:
                        categories = SourceCategories.AV;
                        break;

                    case SourceCategories.Audio:
                        categories = SourceCategories.None;
                        break;

                    default:
                        categories = SourceCategories.Audio;
                        break;
                }
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(SourceCategories.Audio, Sequence.GetTrackCount(), !IsAudioEnabled));
                }
                else
                {
                    SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(categories, TrackStructure.TrackIndex));
                }
            }
        }

        public ICommand SetAllTracksAudioStateCommand
        {
            get { return _setAllTracksAudioStateCommand; }
        }

        /// <summary>
        /// Sets the audio state of all tracks to the parsed value; unparsable parameters are
        /// ignored.
        /// </summary>
        private void ExecuteSetAllTracksAudioState(object parameter)
        {
            bool value;
            if (parameter == null || !bool.TryParse(parameter.ToString(), out value))
            {
                return;
            }
            SequenceModel.DoEditAction(EditActions.trackSourceSet, EditActionType.doIt, new EditActionParameterTrackSourceSet(SourceCategories.Audio, Sequence.GetTrackCount(), value));
        }

        private bool IsDataValid
        {
            // Besides the null checks, TrackIndex must be below the current track count, so a
            // header whose index lies past the end reads as invalid.
            get { return SequenceModel != null && TrackStructure != null && Sequence != null && TrackStructure.TrackIndex < Sequence.GetTrackCount(); }
        }

        public bool IsTrackLocked
        {
            get
            {
                if (!IsDataValid)
                {
                    return false;
                }

                return Sequence.IsTrackProtected(TrackStructure.TrackIndex);
            }
        }

        /// <summary>
        /// True for AV and Video categories; false when the data is invalid.
        /// </summary>
        public bool IsVideoEnabled
        {
            get
            {
                if (IsDataValid)
                {
                    var categories = Sequence.GetTrackSourceCategories(TrackStructure.TrackIndex);
                    if (categories == SourceCategories.AV || categories == SourceCategories.Video)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsNarratorTrack
        {
            get
            {
                if (!IsDataValid)
                {
                    return false;
                }

                return Sequence.IsTrackNarrator(TrackStructure.TrackIndex);
            }
        }
        /// <summary>
        /// Null when SequenceModel is not a TimelineModel.
        /// </summary>
        private TimelineModel TlModel
        {
            get { return SequenceModel as TimelineModel; }
        }
        /// <summary>
        /// True for AV and Audio categories; false when the data is invalid.
        /// </summary>
        public bool IsAudioEnabled
        {
            get
            {
                if (IsDataValid)
                {
                    var categories = Sequence.GetTrackSourceCategories(TrackStructure.TrackIndex);
                    if (categories == SourceCategories.AV || categories == SourceCategories.Audio)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// On a new model, the surround model is re-pointed and command availability is re-queried.
        /// Properties are refreshed even when the model became null.
        /// </summary>
        protected override void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnSequenceModelChanged(e);
            if (SequenceModel != null)
            {
                SetSurroundDataModel();
                RefreshFeatures();
            }
            RefreshTrackProperties();
            RefreshSequenceProperties();
        }

        /// <summary>
        /// Reuses an existing surround model and only re-points it to the current timeline model. A
        /// new one is created only when a TrackStructure exists, and it gets GetKeyFrameSnapRange
        /// as its snap callback.
        /// </summary>
        private void SetSurroundDataModel()
        {
            if (SurroundDataModel != null)
            {
                SurroundDataModel.TimelineModel = TlModel;
            }
            else if (TrackStructure != null)
            {
                SurroundDataModel = new SurroundTrackDataModel(TlModel, TrackStructure.TrackIndex, GetKeyFrameSnapRange);
            }
        }

        /// <summary>
        /// Makes WPF re-query the lock commands, whose CanExecute reads the editing feature flag.
        /// </summary>
        private void RefreshFeatures()
        {
            _switchLockStateCommand.OnCanExecuteChanged();
            _setAllTracksLockStateCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Works only for a visible, active track. Track properties are skipped while the document
        /// is simulating or when the change info does not touch this track. IsEffectAssigned is
        /// re-announced on every such refresh.
        /// </summary>
        public override void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            if (Sequence != null && TrackStructure != null
                && IsVisibleInScrollViewer && TrackStructure.IsActive)
            {
                if (!SequenceModel.IsDocumentSimulating && RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure, false))
                {
                    RefreshTrackProperties();
                }

                if (RefreshDetection.IsSequenceInChangedInfos(Sequence, changeInfos))
                {
                    RefreshSequenceProperties();
                }

                OnPropertyChanged("IsEffectAssigned");
            }
        }

        /// <summary>
        /// Applies the height locally, then stores the track's property-bag XML with the given
        /// action type: simulateIt during the drag, doIt at the end.
        /// </summary>
        private void SetHeight(double value, EditActionType actionType)
        {
            Height = value;
            SequenceModel.DoEditAction(EditActions.trackMetadataStore, actionType, new EditActionParameterTrackMetadataStore(TrackStructure.TrackIndex, TrackStructure.PropertyBag.XMLValueTree));
        }
 
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // The mouse is measured against the ancestor timeline, whose frame does not move while
            // this header changes height.
            FrameworkElement rootElement = VisualTree.FindAssignableParent<BasicTimelineControl>(e.OriginalSource as DependencyObject);
            if (rootElement != null)
                dragStartY = Mouse.GetPosition(rootElement).Y;

            dragStartHeight = ActualHeight;
            e.Handled = true;
        }

        /// <summary>
        /// New height is the start height plus total mouse travel, at least 1. Example: start 80,
        /// mouse 25 lower gives 105. Without a timeline ancestor, it adds the thumb's
        /// VerticalChange to the current Height.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            FrameworkElement rootElement = VisualTree.FindAssignableParent<BasicTimelineControl>(e.OriginalSource as DependencyObject);
            if (rootElement != null)
            {
                double dragY = Mouse.GetPosition(rootElement).Y;
                double dragDelta = dragY - dragStartY;
                SetHeight(Math.Max(dragStartHeight + dragDelta, 1), EditActionType.simulateIt);
            }
            else
            {
                SetHeight(Math.Max(Height + e.VerticalChange, 1), EditActionType.simulateIt);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Commits the final height with doIt.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SetHeight(Height, EditActionType.doIt);
            e.Handled = true;
        }

        public bool IsMainTrack
        {
            get
            {
                return TrackStructure != null && Sequence != null && TrackStructure.TrackIndex == Sequence.GetMainTrackIndex();
            }
        }

        public bool IsStoryTrack
        {
            get
            {
                return TrackStructure != null && Sequence != null && TrackStructure.TrackIndex == Sequence.GetStoryTrackIndex();
            }
        }

        #region SetMainTrackCommand

        public ICommand SetMainTrackCommand
        {
            get { return _setMainTrackCommand; }
        }

        private void ExecuteSetMainTrack(object parameter)
        {
            SequenceModel.DoEditAction(EditActions.setMainTrack, EditActionType.doIt, new EditActionParameterTrackIndex(TrackStructure.TrackIndex));
        }

        /// <summary>
        /// Disabled while this track already is the main track.
        /// </summary>
        private bool CanExecuteSetMainTrack(object parameter)
        {
            return !IsMainTrack;
        }

        #endregion

        #region SetStoryTrackCommand

        public ICommand SetStoryTrackCommand
        {
            get { return _setStoryTrackCommand; }
        }

        private void ExecuteSetStoryTrack(object parameter)
        {
            SequenceModel.DoEditAction(EditActions.SetStoryTrack, EditActionType.doIt, new EditActionParameterTrackIndex(TrackStructure.TrackIndex));
        }

        /// <summary>
        /// Disabled while this track already is the story track.
        /// </summary>
        private bool CanExecuteSetStoryTrack(object parameter)
        {
            return !IsStoryTrack;
        }

        #endregion

        public bool IsEffectAssigned
        {
            get
            {
                // True when the track exposes a non-null effects object.
                return this.Track != null && this.Track.Effects != null;
            }
        }

        /// <summary>
        /// Looks at the clip range from the scrubber time to one video frame later; when the frame
        /// length is unassigned, that range has zero width. The first clip in the range decides. A
        /// locked track never enables the mixer.
        /// </summary>
        private void UpdateIsAudioMixerEnabled()
        {
            if (Track == null || SequenceModel == null || Sequence == null || TrackStructure == null)
            {
                return;
            }

            // The mixer is shown only if the clip under the scrubber carries audio.
            bool isAudioMixerEnabled = false;
            uint startClipIndex;
            uint pastEndClipIndex;
            double videoFrameLength = 0;
            var videoFrameLengthTime = SequenceModel.VideoFormat.FrameLength;

            if (videoFrameLengthTime.IsAssigned)
            {
                videoFrameLength = (double)SequenceModel.VideoFormat.FrameLength;
            }
            Sequence.GetRange(TrackStructure.TrackIndex, SequenceModel.ScrubberTime, SequenceModel.ScrubberTime + videoFrameLength, out startClipIndex, out pastEndClipIndex);
            // The clip indices are unsigned, so the range holds a clip only when past-end exceeds
            // start.
            if (pastEndClipIndex - startClipIndex > 0 && Track != null)
            {
                var clip = Track.GetClip(startClipIndex).As<IBaseClip>();
                if (clip != null)
                {
                    var categoriesInt = clip.As<ICategories>();
                    if (categoriesInt != null)
                    {
                        var categories = categoriesInt.Categories;
                        if ((categories & SourceCategories.Audio) == SourceCategories.Audio)
                        {
                            isAudioMixerEnabled = true;
                        }
                    }
                }
            }
            IsAudioMixerEnabled = isAudioMixerEnabled && !Sequence.IsTrackProtected(TrackStructure.TrackIndex);
        }

        public bool IsAudioMixerEnabled
        {
            get { return _isAudioMixerEnabled; }
            set
            {
                if (_isAudioMixerEnabled != value)
                {
                    _isAudioMixerEnabled = value;
                    OnPropertyChanged("IsAudioMixerEnabled");
                }
            }
        }

        /// <summary>
        /// Raises a change on every set, even when the same instance is assigned again.
        /// </summary>
        public AudioMeterLevels AudioLevels
        {
            get { return _audioLevels; }
            set
            {
                _audioLevels = value;
                OnPropertyChanged("AudioLevels");
            }
        }

        /// <summary>
        /// Moves the MoveView subscription from the old model to the new one, so only the current
        /// surround model can move the scrubber.
        /// </summary>
        public SurroundTrackDataModel SurroundDataModel
        {
            get
            {
                return _surroundDataModel;
            }
            set
            {
                if (_surroundDataModel != value)
                {
                    if (_surroundDataModel != null)
                    {
                        _surroundDataModel.MoveView -= OnSurroundDataModelMoveView;
                    }
                    _surroundDataModel = value;
                    if (_surroundDataModel != null)
                    {
                        _surroundDataModel.MoveView += OnSurroundDataModelMoveView;
                    }
                    OnPropertyChanged("SurroundDataModel");
                }
            }
        }

        /// <summary>
        /// Sets the scrubber with IsScrubbing raised around the assignment, then scrolls the view
        /// to the new scrubber time.
        /// </summary>
        private void OnSurroundDataModelMoveView(MTime position)
        {
            TlModel.IsScrubbing = true;
            TlModel.ScrubberTime = position;
            TlModel.IsScrubbing = false;
            TlModel.MoveView(TlModel.ScrubberTime);
        }

        #region OpenSurroundSoundControlCommand

        public ICommand OpenSurroundSoundControlCommand
        {
            get { return _openSurroundSoundControlCommand; }
        }

        /// <summary>
        /// Hands this header's surround model to the timeline and opens the panel. The resulting
        /// IsSurroundPanelActivated change makes IsMySurroundPanelActive true for the header whose
        /// index matches.
        /// </summary>
        private void ExecuteOpenSurroundSoundControl(object parameter)
        {
            TlModel.SurroundTrackData = SurroundDataModel;
            TlModel.IsSurroundPanelActivated = true;
        }

        #endregion

        /// <summary>
        /// Accepts a value that differs by more than the threshold, or any value once a knob
        /// gesture has ended (forced, not simulating), so the final value commits even when it is
        /// close. With threshold 0.02, 1.00→1.01 is ignored outside that case. While forced, the
        /// value is written as AdjustKey at the captured insert time.
        /// </summary>
        public double KeyFrameLevel
        {
            get { return _keyFrameLevel; }
            set
            {
                if (Math.Abs(value - _keyFrameLevel) > _keyFrameLevelError || (_forceUpdating && !_isSimulationMode))
                {
                    _keyFrameLevel = value;
                    if (_forceUpdating)
                    {
                        DoFadeKeyframeAction(EditActions.volumeKeyFrame, ViewKeyFrameListAction.AdjustKey, _isSimulationMode ? EditActionType.simulateIt : EditActionType.doIt, _keyFrameInsertTime, 0, _keyFrameLevel);
                    }
                    OnPropertyChanged("KeyFrameLevel");
                }
            }
        }

        /// <summary>
        /// Reads the track level from the sequence into the field, bypassing the setter so no edit
        /// is sent.
        /// </summary>
        private void UpdateTrackLevel()
        {
            if (!IsDataValid)
            {
                return;
            }

            _trackLevel = Sequence.GetTrackLevel(TrackStructure.TrackIndex);
            OnPropertyChanged("TrackLevel");
        }

        /// <summary>
        /// Skipped while a knob is held. Reads the keyframe value of the first clip at the
        /// scrubber, converting sequence time to clip source time: scrubber − rec-in + mark-in.
        /// Scrubber 12 s, rec-in 10 s, mark-in 3 s gives 5 s. No clip keeps the level; a clip
        /// without fader keys gives the default.
        /// </summary>
        private void UpdateKeyFrameLevel()
        {
            if (SequenceModel == null || Track == null || Sequence == null)
                return;

            if (!_forceUpdating)
            {
                uint startIndex, pastIndex;
                Track.GetRange(SequenceModel.ScrubberTime, new MTime(SequenceModel.ScrubberTime).VariedUp(), out startIndex, out pastIndex);
                if ((pastIndex - startIndex) > 0)
                {
                    IFaderKeyFrameList keyFrames = Track.GetFaderKeys(startIndex);
                    double resultVal = GetDefaultVolumeLevel();
                    if (keyFrames != null)
                    {
                        resultVal = keyFrames.GetValue(SequenceModel.ScrubberTime - Track.GetRecIn(startIndex) + Track.GetMarkIn(startIndex));
                    }
                    KeyFrameLevel = resultVal;
                }
            }
        }

        /// <summary>
        /// Turns an on-screen tolerance into time. The volume height from AudioHeightConverter,
        /// divided by 14 and clamped to 3–5 x units, is scaled by the clip's seconds per x unit. A
        /// 4 s clip spanning 200 units with ratio 5 gives 0.1 s. Returns 0 without a timeline or a
        /// double result.
        /// </summary>
        private double GetKeyFrameSnapRange(MTime keyFrameTime)
        {
            double snapRange = 0;
            uint startIndex, pastIndex;
            Track.GetRange(keyFrameTime, new MTime(keyFrameTime).VariedUp(), out startIndex, out pastIndex);
            var convVolume = new AudioHeightConverter();
            var paramVolume = new object[] { ActualHeight, false, true };
            object volumeResult = convVolume.Convert(paramVolume, null, null, null);
            if ((volumeResult is double) && _timelineControl !=  null)
            {
                double volume = (double)volumeResult;

                double snapRatio = Math.Min(5, Math.Max(3, volume / 7 / 2));
                MTime startTime = Track.GetRecIn(startIndex);
                MTime duration = Track.GetDuration(startIndex);
                double startX = _timelineControl.GetXFromTime(startTime.Seconds);
                double endX = _timelineControl.GetXFromTime(startTime.Seconds + duration.Seconds);
                snapRange = new MTime(snapRatio * duration.Seconds / (endX - startX));
            }
            return snapRange;
        }

        /// <summary>
        /// Converts the time position to clip source time, as UpdateKeyFrameLevel does, and sends
        /// the keyframe edit with the clip index and snap range. When no clip is at that time,
        /// nothing is sent.
        /// </summary>
        private void DoFadeKeyframeAction(EditActions editAction, ViewKeyFrameListAction keyFrameListAction, EditActionType actionType, double timePosition, double shift, double value)
        {
            uint startIndex, pastIndex;
            Track.GetRange(timePosition, new MTime(timePosition).VariedUp(), out startIndex, out pastIndex);
            if ((pastIndex - startIndex) > 0)
            {
                double sequenceTime = timePosition - Track.GetRecIn(startIndex) + Track.GetMarkIn(startIndex);
                double snapRange = GetKeyFrameSnapRange(timePosition);
                SequenceModel.DoEditAction(editAction, actionType, new EditActionParameterVolumeKeyFrame(keyFrameListAction, new MTime(sequenceTime), shift, value, TrackStructure.TrackIndex, startIndex, snapRange));
            }
        }

        /// <summary>
        /// Start of a track knob turn: records the start value and enters forced simulation, so the
        /// TrackLevel setter sends simulateIt.
        /// </summary>
        private void trackLevelKnob_OnStartChanging()
        {
            _trackCurrentValue = trackLevelKnob.Value;
            _forceUpdating = true;
            _isSimulationMode = true;
        }

        /// <summary>
        /// Simulation ends before the set, so TrackLevel commits with doIt. This happens only when
        /// the knob moved by more than the threshold since the start.
        /// </summary>
        private void trackLevelKnob_OnStopChanging()
        {
            _isSimulationMode = false;
            if (Math.Abs(_trackCurrentValue - trackLevelKnob.Value) > _keyFrameLevelError)
                TrackLevel = trackLevelKnob.Value;
            _forceUpdating = false;
        }

        /// <summary>
        /// A mouse-up also ends forced updating, so the setters stop writing to the model.
        /// </summary>
        private void trackLevelKnob_OnMouseUp(object sender, AudioComboMouseButtonEventArgs e)
        {
            _forceUpdating = false;
            _isSimulationMode = false;
        }

        /// <summary>
        /// Start of a keyframe knob turn: captures the scrubber time and start value, then enters
        /// forced simulation.
        /// </summary>
        private void keyFrameFaderKnob_OnStartChanging()
        {
            _keyFrameInsertTime = SequenceModel.ScrubberTime;
            _keyFrameCurrentValue = keyFrameFaderKnob.Value;
            _forceUpdating = true;
            _isSimulationMode = true;
        }

        /// <summary>
        /// Same order as the track knob: leave simulation, commit with doIt if the knob moved
        /// beyond the threshold, then stop forcing.
        /// </summary>
        private void keyFrameFaderKnob_OnStopChanging()
        {
            _isSimulationMode = false;
            if (Math.Abs(_keyFrameCurrentValue - keyFrameFaderKnob.Value) > _keyFrameLevelError)
                KeyFrameLevel = keyFrameFaderKnob.Value;
            _forceUpdating = false;
        }

        /// <summary>
        /// A mouse-up on the knob part also leaves the knob's editing state; any mouse-up clears
        /// both flags.
        /// </summary>
        private void keyFrameFaderKnob_OnMouseUp(object sender, AudioComboMouseButtonEventArgs e)
        {
            if (e.ClickedArea == AudioComboKnobClickedArea.MidiKnob)
                keyFrameFaderKnob.SetEditingState(false);
            _forceUpdating = false;
            _isSimulationMode = false;
        }

        /// <summary>
        /// A single click on the knob part adds a key with the time and value captured at the last
        /// start of change. A double click resets to the default level inside a start/stop pair,
        /// like a user turn, and marks the event handled.
        /// </summary>
        private void keyFrameFaderKnob_Click(object sender, AudioComboMouseButtonEventArgs e)
        {
            if (e.ClickedArea == AudioComboKnobClickedArea.MidiKnob)
            {              
                if (e.ClickCount == 1)
                {
                    DoFadeKeyframeAction(EditActions.volumeKeyFrame, ViewKeyFrameListAction.AddKey, EditActionType.doIt, _keyFrameInsertTime, 0, _keyFrameCurrentValue);
                }
                else
                {
                    keyFrameFaderKnob.StartChangingInvoke();
                    keyFrameFaderKnob.Value = GetDefaultVolumeLevel();
                    keyFrameFaderKnob.StopChangingInvoke();
                    e.Handled = true;
                }
            }
        }

       /// <summary>
       /// Same acceptance rule as KeyFrameLevel. While forced, it sends a trackLevel edit with
       /// simulateIt during the turn and doIt once simulation has ended.
       /// </summary>
       public double TrackLevel
        {
            get { return _trackLevel; }
            set
            {
                if (Math.Abs(value - _trackLevel) > _keyFrameLevelError || (_forceUpdating && !_isSimulationMode))
                {
                    _trackLevel = value;
                    if (_forceUpdating)
                    {
                        SequenceModel.DoEditAction(EditActions.trackLevel, _isSimulationMode ? EditActionType.simulateIt : EditActionType.doIt, new EditActionParameterTrackLevel(TrackStructure.TrackIndex, value));
                    }
                    OnPropertyChanged("TrackLevel");
                }
            }
        }

        public bool IsKeyFrameFaderKnobPresent
        {
            get { return _isKeyFrameFaderKnobPresent; }
            set
            {
                if (_isKeyFrameFaderKnobPresent != value)
                {
                    _isKeyFrameFaderKnobPresent = value;
                    OnPropertyChanged("IsKeyFrameFaderKnobPresent");
                }
            }
        }

        /// <summary>
        /// A double click on the knob part resets the track level to the default inside a
        /// start/stop pair and leaves the knob's editing state.
        /// </summary>
        private void trackLevelKnob_Click(object sender, AudioComboMouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && e.ClickedArea == AudioComboKnobClickedArea.MidiKnob)
            {
                trackLevelKnob.StartChangingInvoke();
                trackLevelKnob.Value = GetDefaultVolumeLevel();
                trackLevelKnob.SetEditingState(false);
                trackLevelKnob.StopChangingInvoke();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The default level is whatever the volume converter maps back from 0.0; without the
        /// converter it is 0.0.
        /// </summary>
        private double GetDefaultVolumeLevel()
        {
            if (_vdc == null)
                return 0.0;
            else
                return Convert.ToDouble(_vdc.ConvertBack(0.0, null, null, null));
        }

        /// <summary>
        /// A single click starts name editing only on the main track.
        /// </summary>
        private void TrackNameEditTextControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && IsMainTrack)
                TrackNameEditTextControl.IsInEditMode = true;
        }
        #endregion
    }
}
