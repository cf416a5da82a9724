/*
 * Defines the view model behind a timeline track header, a tree view that ignores left clicks, and
 * the parameter objects handed to SequenceModel.DoEditAction. The header model shows the track's
 * name, height and add and remove state, and reads them from an ISequence reached through a
 * SequenceModel plus an ITrackViewStructure. It listens to both sources and refreshes only while
 * visible in the scroll viewer. Its commands turn user actions into DoEditAction calls that carry
 * the track index, and the parameter classes hold fixed values for those calls. A SequenceModel
 * must be assigned after construction before any command that edits the sequence runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Keeps its displayed state in sync through three inputs: the SequenceModel's ViewRefreshEvent
    /// and PropertyChanged, the track structure's ChangeEvent, and the IsVisibleInScrollViewer
    /// flag. Each refresh path is skipped while the header is hidden, and becoming visible again
    /// catches up.
    /// </summary>
    public class TrackHeaderModel : Model
    {
        private readonly ModelCommand _editTrackNameCommand;
        private readonly ModelCommand _editCommand;
        private readonly ModelCommand _enterEditTrackNameModeCommand;
        private readonly ModelCommand _removeTrackCommand;
        private readonly ModelCommand _insertTrackAboveCommand;
        private readonly ModelCommand _insertTrackBelowCommand;
        private readonly ModelCommand _storeTrackMetadataCommand;
        private readonly ModelCommand _setTrackSizeCommand;

        /// <summary>
        /// When null, the Sequence getter falls back to SequenceModel.Sequence, so an explicit
        /// assignment takes precedence over the bound model.
        /// </summary>
        private ISequence _sequence;
        public ISequence Sequence
        {
            // For example, with no explicit sequence and a SequenceModel whose Sequence is S, this
            // returns S; once a sequence T is assigned, it returns T even if the model later
            // changes.
            get
            {
                // attempt to get the sequence property from the bound sequence
                // model if there wasn't a sequence property set
                if (SequenceModel != null && _sequence == null)
                {
                    return SequenceModel.Sequence;
                }

                return _sequence;
            }
            set
            {
                _sequence = value;
                OnPropertyChanged("Sequence");
            }
        }

        private SequenceModel _sequenceModel;
        /// <summary>
        /// The setter does nothing when given the same instance, which keeps event subscriptions
        /// single and avoids redundant refreshes.
        /// </summary>
        public SequenceModel SequenceModel
        {
            get
            {
                return _sequenceModel;
            }
            set
            {
                if (_sequenceModel != value)
                {
                    // Unsubscribe from the old model first so it stops calling back into this
                    // header after being replaced.
                    if (_sequenceModel != null)
                    {
                        _sequenceModel.PropertyChanged -= OnSequenceModelPropertyChanged;
                        DetachRefreshHandler(_sequenceModel);
                    }

                    _sequenceModel = value;
                    OnPropertyChanged("SequenceModel");

                    // Refresh runs after the new model is stored, so Sequence and IsDataValid
                    // already see it, and before the handlers are attached, so the refresh itself
                    // is not reentered by those events.
                    OnSequenceModelChanged();

                    if (_sequenceModel != null)
                    {
                        _sequenceModel.PropertyChanged += OnSequenceModelPropertyChanged;
                        AttachRefreshHandler(_sequenceModel);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing both properties through their setters removes this model's handlers from the
        /// sequence model's events and the track structure's ChangeEvent, so those sources stop
        /// calling into it.
        /// </summary>
        public override bool Shutdown()
        {
            SequenceModel = null;
            TrackStructure = null;

            return base.Shutdown();
        }

        /// <summary>
        /// When the model becomes null, features are not refreshed, but the property refreshes
        /// still run; if visible, IsDataValid is then false, so TrackName becomes empty and
        /// CanAddTrack becomes false.
        /// </summary>
        private void OnSequenceModelChanged()
        {
            if (SequenceModel != null)
            {
                RefreshFeatures();
            }

            RefreshTrackProperties();
            RefreshSequenceProperties();
        }

        protected virtual void OnSequenceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void RefreshFeatures()
        {
        }

        /// <summary>
        /// Starts true so a new header refreshes right away; while false, Refresh,
        /// RefreshTrackProperties and RefreshSequenceProperties all skip their work.
        /// </summary>
        private bool _isVisibleInScrollViewer = true;
        public bool IsVisibleInScrollViewer
        {
            get
            {
                return _isVisibleInScrollViewer;
            }
            set
            {
                if(_isVisibleInScrollViewer != value)
                {
                    _isVisibleInScrollViewer = value;
                    // Turning visible re-reads everything because any ViewRefreshEvent that
                    // arrived while hidden was dropped; the refresh runs before the property
                    // change is raised.
                    if (_isVisibleInScrollViewer)
                    {
                        RefreshTrackProperties();
                        RefreshSequenceProperties();
                    }
                    OnPropertyChanged("IsVisibleInScrollViewer");
                }
            }
        }

        /// <summary>
        /// refreshes the track properties if the view is visible
        /// </summary>
        protected virtual void RefreshTrackProperties()
        {
            // UpdateCanAddTrack runs here as well as in RefreshSequenceProperties because adding
            // or removing a track changes the count it compares against the limit.
            if(IsVisibleInScrollViewer)
            {
                UpdateCanAddTrack();

                // IsDataValid guards the index, so a track structure whose index has fallen past
                // the end yields an empty name; for example, TrackIndex 3 in a sequence of 3
                // tracks gives "".
                TrackName = IsDataValid ? Sequence.GetTrackName(TrackStructure.TrackIndex) : "";

                OnPropertyChanged("IsMainTrack");
            }
        }

        /// <summary>
        /// refreshes the sequence properties if the view is visible
        /// </summary>
        protected virtual void RefreshSequenceProperties()
        {
            if(IsVisibleInScrollViewer)
            {
                // The remove command's CanExecute depends on the track count, so bound buttons
                // must be told to query it again whenever the sequence changes.
                _removeTrackCommand.OnCanExecuteChanged();
                UpdateCanAddTrack();

                OnPropertyChanged("IsMainTrack");
                // Height is raised here because the track's height value can change with sequence
                // edits.
                OnPropertyChanged("Height");
            }
        }

        protected void AttachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                // Removing a handler that is not attached is a no-op for .NET events, so calling
                // this twice still leaves exactly one subscription.
                model.ViewRefreshEvent -= Refresh; // ensure single subscription
                model.ViewRefreshEvent += Refresh;
            }
        }

        protected void DetachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                model.ViewRefreshEvent -= Refresh;
            }
        }

        /// <summary>
        /// Handles the sequence model's ViewRefreshEvent and filters the change list through
        /// RefreshDetection so only relevant changes cost a refresh. Nothing runs unless both
        /// Sequence and TrackStructure exist, the header is visible and the track structure is
        /// active.
        /// </summary>
        protected void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // refresh track and sequence properties if it's our workspace
            if (Sequence != null && TrackStructure != null &&
                // but only if we are visible
                IsVisibleInScrollViewer && TrackStructure.IsActive)
            {
                // do not refresh if simulation is happening otherwise scrubbing
                // in the background gets really slow
                if (!SequenceModel.IsDocumentSimulating && RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure, false))
                {
                    RefreshTrackProperties();
                }

                // The sequence check is not gated on IsDocumentSimulating, so sequence-level
                // properties still refresh during simulation while track properties do not.
                if (RefreshDetection.IsSequenceInChangedInfos(Sequence, changeInfos))
                {
                    RefreshSequenceProperties();
                }           
            }           
        }

        protected ITrackViewStructure _trackStructure;
        /// <summary>
        /// The setter has no equality check; assigning the same instance detaches and reattaches
        /// the handler, leaving one subscription, and always raises the change.
        /// </summary>
        public virtual ITrackViewStructure TrackStructure
        {
            get
            {
                return _trackStructure;
            }
            set
            {
                if (_trackStructure != null)
                {
                    _trackStructure.ChangeEvent -= OnTrackStructurePropertyChanged;
                }

                _trackStructure = value;
                if (_trackStructure != null)
                {
                    _trackStructure.ChangeEvent += OnTrackStructurePropertyChanged;
                }

                OnPropertyChanged("TrackStructure");
            }
        }

        /// <summary>
        /// Only two change names matter here, because both can alter the value Height reads from
        /// the property bag; every other name is ignored.
        /// </summary>
        private void OnTrackStructurePropertyChanged(ITrackViewStructure sender, string propertyName)
        {
            switch (propertyName)
            {
                case "IsActive":
                    // Height is raised only when the structure becomes active, not when it becomes
                    // inactive.
                    if (_trackStructure.IsActive)
                    {
                        OnPropertyChanged("Height");
                    }

                    break;
                case "PropertyBag":
                    OnPropertyChanged("Height");

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// determines if the add track button should be visible
        /// </summary>
        private bool _canAddTrack;
        public bool CanAddTrack
        {
            get
            {
                return _canAddTrack;
            }
            private set
            {
                // The change is raised only when the value actually flips, so repeated refreshes
                // do not spam bindings.
                if (_canAddTrack != value)
                {
                    _canAddTrack = value;
                    OnPropertyChanged("CanAddTrack");
                }
            }
        }

        private void UpdateCanAddTrack()
        {
            // True only when both the model and the sequence exist and the count is below
            // SequenceModel.MaxAllowedTracks; for example, with a limit of 10, a count of 9 gives
            // true and a count of 10 gives false.
            CanAddTrack = SequenceModel !=null && Sequence != null ? (Sequence.GetTrackCount() < SequenceModel.MaxAllowedTracks) : false;
        }

        private bool _isTrackNameEditMode;
        public bool IsTrackNameEditMode
        {
            get { return _isTrackNameEditMode; }
            // Raises the change on every assignment, even when the value is unchanged; within this
            // class it is only ever set to true, by EnterEditTrackNameModeCommand.
            set
            {
                _isTrackNameEditMode = value;
                OnPropertyChanged("IsTrackNameEditMode");
            }
        }

        private string _trackName;
        public string TrackName
        {
            get { return _trackName; }
            // Raises the change on every assignment; RefreshTrackProperties overwrites it from the
            // sequence, so a local edit persists only after ExecuteEditTrackName commits it.
            set
            {
                _trackName = value;
                OnPropertyChanged("TrackName");
            }
        }

        /// <summary>
        /// The same converter and the same parameter string are used by both the getter and the
        /// setter of Height, so a height written is read back through the same mapping.
        /// </summary>
        private ValuePropertyBagToDoubleConverter heightConverter = new ValuePropertyBagToDoubleConverter { ViewGuid = "TimelineViewGuid" };
        private double _height;
        /// <summary>
        /// Height is not cached: each read converts TrackStructure.PropertyBag afresh, so the value
        /// follows the track structure's bag rather than the private backing field.
        /// </summary>
        public double Height
        {
            get
            {
                // we need updatePropertyBag to get the height to ensure the height property bag
                // is observed in TrackStructure
                double result = (double)heightConverter.Convert(TrackStructure.PropertyBag, typeof(double), "TrackHeight;45;40;500",
                    null);
                return result;
            }
            set
            {
                // Writing replaces the track structure's PropertyBag with one produced by
                // ConvertBack from the new height, then raises Height for bindings on this model.
                TrackStructure.PropertyBag = (ValuePropertyBag)heightConverter.ConvertBack(value, typeof(double), "TrackHeight;45;40;500",
                    null);
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// The commands are built before TrackStructure is assigned, and only the remove command
        /// has a CanExecute predicate, so every other command always reports that it can run.
        /// SequenceModel is not set here.
        /// </summary>
        public TrackHeaderModel(ITrackViewStructure track)
        {
            _editTrackNameCommand = new ModelCommand(ExecuteEditTrackName, null);
            _editCommand = new ModelCommand(ExecuteEdit, null);
            _enterEditTrackNameModeCommand = new ModelCommand(ExecuteEnterEditTrackNameMode, null);
            _insertTrackAboveCommand = new ModelCommand(ExecuteInsertTrackAbove, null);
            _insertTrackBelowCommand = new ModelCommand(ExecuteInsertTrackBelow, null);
            _removeTrackCommand = new ModelCommand(ExecuteRemoveTrack, CanExecuteRemoveTrack);
            _storeTrackMetadataCommand = new ModelCommand(ExecuteStoreTrackMetadata, null);
            _setTrackSizeCommand = new ModelCommand(ExecuteSetTrackSize, null);

            TrackStructure = track;           
        }

        public bool IsMainTrack
        {
           
            get
            {
                // False when either the track structure or the sequence is missing; otherwise it
                // compares this track's index with the sequence's main-track index.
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

        private bool IsDataValid
        {
            get
            {
                // Used to decide whether the sequence may be asked for this track's name; the
                // index comparison rejects a track structure left pointing past the current track
                // count.
                return SequenceModel != null && TrackStructure != null && Sequence != null && (TrackStructure.TrackIndex < Sequence.GetTrackCount());
            }
        }

        public ICommand EditTrackNameCommand
        {
            get { return _editTrackNameCommand; }
        }

        public ICommand EditCommand
        {
            get { return _editCommand; }
        }

        /// <summary>
        /// Runs the command given as parameter with the current track name. The name edit box
        /// runs it with EditTrackNameCommand after the edited text has reached TrackName.
        /// </summary>
        private void ExecuteEdit(object parameter)
        {
            ICommand command = parameter as ICommand;
            // A parameter that is not an ICommand, including null, is silently ignored.
            if (command != null)
                command.Execute(TrackName);
        }

        private void ExecuteEditTrackName(object parameter)
        {
            // A null parameter is ignored; any other object is turned into text with ToString.
            if (parameter == null)
                return;

            string newName = parameter.ToString();
            // The comparison uses the raw text before substitution, so an unchanged name issues no
            // edit action and therefore no undo step.
            if (Sequence != null && SequenceModel != null && Sequence.GetTrackName(TrackStructure.TrackIndex) != newName)
            {
                // An empty name is replaced with the translated default track name rather than
                // stored empty.
                if (string.IsNullOrEmpty(newName))
                {
                    newName = StringTranslator.GetString("MECNS.NewTrackName");
                }

                // The new name is not written to TrackName here; it returns through the sequence
                // model's refresh, which reads it from the sequence.
                SequenceModel.DoEditAction(EditActions.trackEditName, EditActionType.doIt, new EditActionParameterName(newName, TrackStructure.TrackIndex));
            }
        }

        public ICommand EnterEditTrackNameModeCommand
        {
            get { return _enterEditTrackNameModeCommand; }
        }

        private void ExecuteEnterEditTrackNameMode(object parameter)
        {
            IsTrackNameEditMode = true;
        }

        /// <param name="value">new height in pixel</param>
        private void SetHeight(double value, EditActionType actionType)
        {
            // Height must be assigned first so that PropertyBag.XMLValueTree, read in the next
            // statement, already contains the new height.
            Height = value;

            // The action type is passed through, so callers choose how the metadata store is
            // recorded as an edit action.
            SequenceModel.DoEditAction(
                EditActions.trackMetadataStore, 
                actionType, 
                new EditActionParameterTrackMetadataStore(TrackStructure.TrackIndex, TrackStructure.PropertyBag.XMLValueTree));
        }

        public ICommand SetTrackSizeCommand
        {
            get { return _setTrackSizeCommand; }
        }

        private void ExecuteSetTrackSize(object parameter)
        {
            double value;
            // Only a string that parses as a double is applied; any other parameter, including a
            // non-string, makes the cast yield null and the parse fail, so nothing happens. For
            // example, "60" calls SetHeight(60, doIt).
            if (double.TryParse(parameter as string, out value))
            {
                SetHeight(value, EditActionType.doIt);
            }
        }

        /// <param name="trackIndex">The 0-based index of the track above which the new track should be inserted.</param>
        private void InsertTrackCore(uint trackIndex)
        {
            // All insertions go through one edit action with a single target index, and the above
            // and below variants differ only in the index they pass.
            SequenceModel.DoEditAction(EditActions.trackInsert, EditActionType.doIt, new EditActionParameterTrackIndex(trackIndex));
        }

        public ICommand InsertTrackAboveCommand
        {
            get { return _insertTrackAboveCommand; }
        }

        private void ExecuteInsertTrackAbove(object parameter)
        {
            // the track on which the button was clicked
            InsertTrackCore(TrackStructure.TrackIndex);
        }

        public ICommand InsertTrackBelowCommand
        {
            get { return _insertTrackBelowCommand; }
        }

        private void ExecuteInsertTrackBelow(object parameter)
        {
            // inserted track index is going to be clicked track + 1
            InsertTrackCore(TrackStructure.TrackIndex + 1);
        }

        public ICommand RemoveTrackCommand
        {
            get { return _removeTrackCommand; }
        }

        /// <summary>
        /// Deletes the track this header belongs to, identified only by its current index.
        /// </summary>
        private void ExecuteRemoveTrack(object parameter)
        {
            SequenceModel.DoEditAction(EditActions.trackDelete, EditActionType.doIt, new EditActionParameterTrackIndex(TrackStructure.TrackIndex));
        }

        /// <summary>
        /// Keeps at least one track: with one track this returns false, with two or more it returns
        /// true, and it is false whenever no sequence is available.
        /// </summary>
        private bool CanExecuteRemoveTrack(object parameter)
        {
            if (Sequence == null)
            {
                return false;
            }

            return (Sequence.GetTrackCount() > 1);
        }

        public ICommand StoreTrackMetadataCommand
        {
            get { return _storeTrackMetadataCommand; }
        }

        /// <summary>
        /// Stores the track's current property bag as XML through the same edit action that
        /// SetHeight uses, always with the doIt action type and without changing the height.
        /// </summary>
        private void ExecuteStoreTrackMetadata(object parameter)
        {
            SequenceModel.DoEditAction(EditActions.trackMetadataStore, EditActionType.doIt, new EditActionParameterTrackMetadataStore(TrackStructure.TrackIndex, TrackStructure.PropertyBag.XMLValueTree));
        }
    }

    /// <summary>
    /// A tree view item that does not pass left button presses on to the base class, so the default
    /// click handling of TreeViewItem, including selection, does not run.
    /// </summary>
    public class PassiveTreeViewItem : System.Windows.Controls.TreeViewItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // do nothing to avoid orange selection
        }

        /// <summary>
        /// Returning this type for child containers makes nested levels behave the same way as the
        /// top level.
        /// </summary>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new PassiveTreeViewItem();
        }
    }

    /// <summary>
    /// Produces PassiveTreeViewItem containers for its top-level items, so no level of the tree
    /// reacts to left clicks.
    /// </summary>
    public class PassiveTreeView : System.Windows.Controls.TreeView
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new PassiveTreeViewItem();
        }
    }

    /// <summary>
    /// Holds a single time value for an edit action; EditActionParameterTrim builds on it.
    /// </summary>
    public class EditActionParameterTime : EditActionParameterBase
    {
        private double _time;
        public EditActionParameterTime(double time)
        {
            _time = time;
        }
        public double Time
        {
            get { return _time; }
        }
    }

    /// <summary>
    /// Each nullable value stays null when null is passed, so an edit action can tell an omitted
    /// value apart from a given one.
    /// </summary>
    public class EditActionParameterTrim : EditActionParameterTime
    {
        private bool? _fadeArea;
        private double? _focusTime;
        private uint? _trackIndex;
        private bool _magneticOff;

        /// <summary>
        /// This constructor leaves MagneticOff at false.
        /// </summary>
        public EditActionParameterTrim(double time, bool? fadeArea, double? focusTime, uint? trackIndex) : base(time)
        {
            _fadeArea = fadeArea;
            _focusTime = focusTime;
            _trackIndex = trackIndex;
        }

        public EditActionParameterTrim(double time, bool? fadeArea, double? focusTime, uint? trackIndex, bool magneticOff)
            : base(time)
        {
            _fadeArea = fadeArea;
            _focusTime = focusTime;
            _trackIndex = trackIndex;
            _magneticOff = magneticOff;
        }

        public bool? FadeArea
        {
            get { return _fadeArea; }
        }

        public double? FocusTime
        {
            get { return _focusTime; }
        }

        public uint? TrackIndex
        {
            get { return _trackIndex; }
        }

        public bool MagneticOff
        {
            get { return _magneticOff; }
        }
    }

    public class EditActionParameterBool : EditActionParameterBase
    {
        private bool _value;
        public EditActionParameterBool(bool value)
        {
            _value = value;
        }

        public bool Value
        {
            get { return _value; }
        }
    }

    public class EditActionParameterDouble : EditActionParameterBase
    {
        private double _value;
        public EditActionParameterDouble(double value)
        {
            _value = value;
        }

        public double Value
        {
            get { return _value; }
        }
    }

    public class EditActionParameterVideoFormat : EditActionParameterBase
    {
        private VideoFormat _videoFormat;
        public EditActionParameterVideoFormat(VideoFormat videoFormat)
        {
            _videoFormat = videoFormat;
        }

        public VideoFormat VideoFormat
        {
            get { return _videoFormat; }
        }
    }

    /// <summary>
    /// Holds the data and target for a clip insertion; note that the track index comes first in
    /// every constructor, before the data and the time.
    /// </summary>
    public class EditActionParameterClipInsert : EditActionParameterBase
    {
        private object _data;
        private uint _toTrackIndex;
        private double _toTime;
        private bool _insertTrack;
        private bool _forcescrubbing;
        private bool _replace;
        /// <summary>
        /// Defaults to true, so the six-argument constructor, which does not set it, yields
        /// UseMagnetic true.
        /// </summary>
        private bool _useMagnetic = true;
        /// <summary>
        /// Only the eight-argument constructor sets this; the other two leave it false.
        /// </summary>
        private bool _checkSelection;

        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime, bool insertTrack, bool forcescrubbing, bool replace)
        {
            _toTime = toTime;
            _data = data;
            _toTrackIndex = toTrackIndex;
            _insertTrack = insertTrack;
            _forcescrubbing = forcescrubbing;
            _replace = replace;
        }

        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime, bool insertTrack, bool forcescrubbing, bool replace, bool useMagnetic)
        {
            _toTime = toTime;
            _data = data;
            _toTrackIndex = toTrackIndex;
            _insertTrack = insertTrack;
            _forcescrubbing = forcescrubbing;
            _replace = replace;
            _useMagnetic = useMagnetic;
        }

        /// <summary>
        /// Chains to the seven-argument constructor and then adds the selection flag.
        /// </summary>
        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime, bool insertTrack, bool forcescrubbing, bool replace, bool useMagnetic, bool checkSelection)
            : this(toTrackIndex, data, toTime, insertTrack, forcescrubbing, replace, useMagnetic)
        {
            _checkSelection = checkSelection;           
        }

        public object Data
        {
            get { return _data; }
        }

        public uint ToTrackIndex
        {
            get { return _toTrackIndex; }
        }

        public double ToTime
        {
            get { return _toTime; }
        }

        public bool InsertTrack
        {
            get { return _insertTrack; }
        }

        public bool ForceScrubbing
        {
            get { return _forcescrubbing; }
        }

        public bool Replace
        {
            get { return _replace; }
        }

        public bool UseMagnetic
        {
            get { return _useMagnetic; }
        }

        public bool CheckSelection
        {
            get { return _checkSelection; }
        }

    }

    /// <summary>
    /// Describes a clip move between positions and tracks, given as source and target track indices
    /// and times.
    /// </summary>
    public class EditActionParameterClipMove : EditActionParameterBase
    {
        private double _toTime;
        private double _fromTime;
        private uint _fromTrackIndex;
        private uint _toTrackIndex;
        private bool _noMove;
        private bool _useMagnetic;

        /// <summary>
        /// This constructor leaves UseMagnetic false; unlike in EditActionParameterClipInsert, no
        /// initializer gives it a true default.
        /// </summary>
        public EditActionParameterClipMove(uint fromTrackIndex, uint toTrackIndex, double fromTime, double toTime, bool noMove)
        {
            _toTime = toTime;
            _fromTime = fromTime;
            _fromTrackIndex = fromTrackIndex;
            _toTrackIndex = toTrackIndex;
            _noMove = noMove;
        }

        public EditActionParameterClipMove(uint fromTrackIndex, uint toTrackIndex, double fromTime, double toTime, bool noMove, bool useMagnetic)
            : this(fromTrackIndex, toTrackIndex, fromTime, toTime, noMove)
        {
            _useMagnetic = useMagnetic;          
        }

        public double FromTime
        {
            get { return _fromTime; }
        }

        public uint FromTrackIndex
        {
            get { return _fromTrackIndex; }
        }

        public uint ToTrackIndex
        {
            get { return _toTrackIndex; }
        }

        public double ToTime
        {
            get { return _toTime; }
        }

        public bool NoMove
        {
            get { return _noMove; }
        }

        public bool UseMagnetic
        {
            get { return _useMagnetic; }
        }
    }

    public class EditActionParameterTrackIndex : EditActionParameterBase
    {
        private uint _trackIndex;
        public EditActionParameterTrackIndex(uint trackIndex)
        {
            _trackIndex = trackIndex;
        }

        public uint TrackIndex
        {
            get { return _trackIndex; }
        }
    }

    /// <summary>
    /// The constructor takes the clip index first and the track index second, which callers must
    /// match.
    /// </summary>
    public class EditActionParameterTrackClipIndex : EditActionParameterTrackIndex
    {
        private uint _clipIndex;
        public EditActionParameterTrackClipIndex(uint clipIndex, uint trackIndex)
            : base(trackIndex)
        {
            _clipIndex = clipIndex;
        }

        public uint ClipIndex
        {
            get { return _clipIndex; }
        }
    }

    /// <summary>
    /// The constructor takes the track index before the clip index and swaps them when passing both
    /// to the base constructor, which expects the clip index first.
    /// </summary>
    public class EditActionParameterSelectIndex : EditActionParameterTrackClipIndex
    {
        private SelectionType _selectionType;

        public EditActionParameterSelectIndex(uint trackIndex, uint clipIndex, SelectionType selectionType)
            : base(clipIndex, trackIndex)
        {
            _selectionType = selectionType;
        }

        public SelectionType SelectionType
        {
            get { return _selectionType; }
        }
    }

    /// <summary>
    /// Describes a range selection spanning a start and end track and a start and end time; the
    /// values are stored as given.
    /// </summary>
    public class EditActionParameterSelect : EditActionParameterBase
    {
        private uint _startTrack;
        private uint _endTrack;
        private double _startTime;
        private double _endTime;
        private SelectionType _selectionType;

        public EditActionParameterSelect(uint startTrack, uint endTrack, double startTime, double endTime, SelectionType selectionType)
        {
            _endTime = endTime;
            _startTime = startTime;
            _endTrack = endTrack;
            _startTrack = startTrack;
            _selectionType = selectionType;
        }

        public double StartTime
        {
            get { return _startTime; }
        }

        public double EndTime
        {
            get { return _endTime; }
        }

        public uint StartTrack
        {
            get { return _startTrack; }
        }

        public uint EndTrack
        {
            get { return _endTrack; }
        }

        public SelectionType SelectionType
        {
            get { return _selectionType; }
        }
    }

    /// <summary>
    /// Uses signed int indices, unlike the uint track indices of the other parameter classes.
    /// </summary>
    public class EditActionParameterTrackMove : EditActionParameterBase
    {
        private int _fromTrackIndex;
        private int _toTrackIndex;
        private bool _copy;

        public EditActionParameterTrackMove(int fromTrackIndex, int toTrackIndex, bool copy)
        {
            _fromTrackIndex = fromTrackIndex;
            _toTrackIndex = toTrackIndex;
            _copy = copy;
        }

        public int FromTrackIndex
        {
            get { return _fromTrackIndex; }
        }

        public int ToTrackIndex
        {
            get { return _toTrackIndex; }
        }

        public bool Copy
        {
            get { return _copy; }
        }
    }

    /// <summary>
    /// Carries two parallel lists of indices; the lists are stored as passed, not copied.
    /// </summary>
    public class EditActionParameterTrackClipIndexList : EditActionParameterBase
    {
        private IList<uint> _clipIndices;
        private IList<uint> _trackIndices;

        public EditActionParameterTrackClipIndexList(IList<uint> trackIndices, IList<uint> clipIndices)
        {
            _trackIndices = trackIndices;
            _clipIndices = clipIndices;
        }

        public IList<uint> ClipIndices
        {
            get { return _clipIndices; }
        }

        public IList<uint> TrackIndices
        {
            get { return _trackIndices; }
        }
    }

    public class EditActionParameterTrackTime : EditActionParameterTrackIndex
    {
        private MTime _time;

        public EditActionParameterTrackTime(MTime time, uint trackIndex) : base(trackIndex)
        {
            _time = time;
        }

        public MTime Time
        {
            get { return _time; }
        }
    }
    
    /// <summary>
    /// Used by ExecuteEditTrackName to carry the new name together with the index of the track
    /// being renamed.
    /// </summary>
    public class EditActionParameterName : EditActionParameterTrackIndex
    {
        private string _name;
        public EditActionParameterName(string name, uint trackIndex) : base(trackIndex)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    public class EditActionParameterTrackSourceSet : EditActionParameterTrackIndex
    {
        private SourceCategories _categories;
        private bool _toggle;

        /// <summary>
        /// This constructor leaves Toggle false.
        /// </summary>
        public EditActionParameterTrackSourceSet(SourceCategories categories, uint trackIndex)
            : base(trackIndex)
        {
            _categories = categories;
        }

        public EditActionParameterTrackSourceSet(SourceCategories categories, uint trackIndex, bool toggle)
            : base(trackIndex)
        {
            _categories = categories;
            _toggle = toggle;
        }

        public SourceCategories Categories
        {
            get { return _categories; }
        }

        public bool Toggle
        {
            get { return _toggle; }
        }
    }

    public class EditActionParameterClipRouting : EditActionParameterTrackClipIndex
    {
        private SourceCategories _categories;
        /// <summary>
        /// Takes the clip index before the track index, matching the order of its base constructor.
        /// </summary>
        public EditActionParameterClipRouting(SourceCategories categories, uint clipIndex, uint trackIndex)
            : base(clipIndex, trackIndex)
        {
            _categories = categories;
        }

        public SourceCategories Categories
        {
            get { return _categories; }
        }
    }

    /// <summary>
    /// Carries its own trim time alongside the inherited track index; it does not derive from
    /// EditActionParameterTime.
    /// </summary>
    public class EditActionParameterSetTrimPoint : EditActionParameterTrackIndex
    {
        private double _time;
        private bool _fadeArea;
        private bool _both;
        private TrimSelectType? _selectType;

        /// <summary>
        /// Chains to the four-argument constructor and then sets a non-null select type.
        /// </summary>
        public EditActionParameterSetTrimPoint(double time, uint trackIndex, bool fadeArea, bool both, TrimSelectType selectType)
            : this(time, trackIndex, fadeArea, both)
        {
            _selectType = selectType;
        }

        public EditActionParameterSetTrimPoint(double time, uint trackIndex, bool fadeArea, bool both)
            : base(trackIndex)
        {
            _time = time;
            _fadeArea = fadeArea;
            _both = both;
            // With this constructor SelectType stays null, so an edit action can tell that no
            // select type was given.
            _selectType = null;
        }

        public double Time
        {
            get { return _time; }
        }

        public bool FadeArea
        {
            get { return _fadeArea; }
        }

        public bool Both
        {
            get { return _both; }
        }

        public TrimSelectType? SelectType
        {
            get { return _selectType; }
        }
    }

    public class EditActionParameterTrackLevel : EditActionParameterTrackIndex
    {
        private double _level;
        public EditActionParameterTrackLevel(uint toTrackIndex, double level)
            : base(toTrackIndex)
        {
            _level = level;
        }

        public double Level
        {
            get { return _level; }
        }
    }

    /// <summary>
    /// Carries the track index and the XML text of the track's property bag, as built in SetHeight
    /// and ExecuteStoreTrackMetadata.
    /// </summary>
    public class EditActionParameterTrackMetadataStore : EditActionParameterTrackIndex
    {
        private string _metadata;
        public EditActionParameterTrackMetadataStore(uint trackIndex, string metadata)
            : base(trackIndex)
        {
            _metadata = metadata;
        }

        public string Metadata
        {
            get { return _metadata; }
        }
    }

    public class EditActionParameterEffectAdd : EditActionParameterTrackIndex
    {
        private double? _toTime;
        private System.Windows.IDataObject _data;

        /// <summary>
        /// This constructor leaves ToTime null, so no target time is given.
        /// </summary>
        public EditActionParameterEffectAdd(uint toTrackIndex, System.Windows.IDataObject data)
            : base(toTrackIndex)
        {
            _data = data;
        }

        /// <summary>
        /// Chains to the two-argument constructor for the track index and data, then sets the time.
        /// </summary>
        public EditActionParameterEffectAdd(uint toTrackIndex, double toTime, System.Windows.IDataObject data)
            : this(toTrackIndex, data)
        {
            _toTime = toTime;
        }

        public double? ToTime
        {
            get { return _toTime; }
        }

        public System.Windows.IDataObject Data
        {
            get { return _data; }
        }
    }

    /// <summary>
    /// deletes the selected effect
    /// </summary>
    /// <param name="trackIndex">in undoMode this track should have been selected</param>
    /// <param name="pos">helper for restoring selection during undo</param>
    public class EditActionParameterEffectDelete : EditActionParameterTrackIndex
    {
        private int _pos;
        private uint? _clipIndex;

        public EditActionParameterEffectDelete(uint trackIndex, int pos)
            : base(trackIndex)
        {
            _pos = pos;
        }

        /// <summary>
        /// Chains to the two-argument constructor and adds the clip index, which otherwise stays
        /// null.
        /// </summary>
        public EditActionParameterEffectDelete(uint trackIndex, uint clipIndex, int pos)
            : this(trackIndex, pos)
        {
            _pos = pos;
            _clipIndex = clipIndex;
        }

        /// <summary>
        /// Helper for restoring sequence selection after undo - actually an index to already selected item for multi selection support
        /// </summary>
        public int Pos
        {
            get { return _pos; }
        }

        public uint? ClipIndex
        {
            get { return _clipIndex; }
        }
    }

    public class EditActionParameterClipAdjust : EditActionParameterTrackIndex
    {
        private double _positon;
        private double _shift;
        private bool _both;

        /// <summary>
        /// The shift comes before the position in the constructor arguments, the reverse of the
        /// order the fields are declared in.
        /// </summary>
        public EditActionParameterClipAdjust(double shift, double position, uint trackIndex, bool both)
            : base(trackIndex)
        {
            _positon = position;
            _shift = shift;
            _both = both;
        }

        public double Position
        {
            get { return _positon; }
        }

        public double Shift
        {
            get { return _shift; }
        }

        public bool Both
        {
            get { return _both; }
        }
    }

    /// <summary>
    /// Holds a start and end value exactly as passed to the constructor.
    /// </summary>
    public class EditActionParameterRangeSet : EditActionParameterBase
    {
        private double _start;
        private double _end;
        public EditActionParameterRangeSet(double start, double end)
        {
            _start = start;
            _end = end;
        }

        public double Start
        {
            get { return _start; }
        }

        public double End
        {
            get { return _end; }
        }
    }

    /// <summary>
    /// Describes a keyframe action on a clip's volume, with times given as MTime values.
    /// </summary>
    public class EditActionParameterVolumeKeyFrame : EditActionParameterTrackClipIndex
    {
        private ViewKeyFrameListAction _action;
        private MTime _position;
        private MTime _shift;
        private MTime _snapRange;
        private double _value;

        /// <summary>
        /// Passes the clip index before the track index to the base constructor, while its own
        /// argument list takes the track index first.
        /// </summary>
        public EditActionParameterVolumeKeyFrame(ViewKeyFrameListAction action, MTime position, MTime shift, double value, uint trackIndex, uint clipIndex, MTime snapRange)
            : base(clipIndex, trackIndex)
        {
            _action = action;
            _position = position;
            _value = value;
            _shift = shift;
            _snapRange = snapRange;
        }

        public ViewKeyFrameListAction Action
        {
            get { return _action; }
        }
        public MTime Position
        {
            get { return _position; }
        }
        public double Value
        {
            get { return _value; }
        }
        public MTime Shift
        {
            get { return _shift; }
        }

        public MTime SnapRange
        {
            get { return _snapRange; }
        }
    }

    /// <summary>
    /// Extends the volume keyframe data with positional and focus values, passing the shared fields
    /// through to the base constructor unchanged.
    /// </summary>
    public class EditActionParameterPanKeyFrame : EditActionParameterVolumeKeyFrame
    {
        private double _xPos;
        private double _yPos;
        private double _lFE;
        private uint _focus;
        private bool _bForceKeyframe;

        public EditActionParameterPanKeyFrame(ViewKeyFrameListAction action, MTime position, MTime shift, double value, uint trackIndex, uint clipIndex, double xPos, double yPos, double lFE, uint focus, MTime snapRange, bool bForceKeyframe)
            : base(action, position, shift, value, trackIndex, clipIndex, snapRange)
        {
            _xPos = xPos;
            _yPos = yPos;
            _lFE = lFE;
            _focus = focus;
            _bForceKeyframe = bForceKeyframe;
        }

        public double XPos
        {
            get { return _xPos; }
        }

        public double YPos
        {
            get { return _yPos; }
        }

        public double LFE
        {
            get { return _lFE; }
        }

        public uint Focus
        {
            get { return _focus; }
        }

        /// <summary>
        /// Reports whether a keyframe should be forced, exactly as passed to the constructor.
        /// </summary>
        public bool bForceKeyframe
        {
            get { return _bForceKeyframe; }
        }
    }
}
