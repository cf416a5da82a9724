using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.LocalizationTools;


namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Delegate for timeline transition edit method call
    /// </summary>
    /// <param name="data">parametrized with type IObjectsInDocument (transition)</param>
    public delegate void TimelineTranstionEditEventHandler(object data);

    /// <summary>
    /// Represents the interface to the timeline view model.
    /// </summary>
    public interface ITimelineModel : IModel, IEditActions, ICommandSequenceHolder, INestedObjectEditorHost
    {
        /// <summary>
        /// Event that fires after a clip has been inserted in the sequence
        /// </summary>
        event EventHandler<ClipInsertedEventArgs> ClipInserted;

        /// <summary>
        /// Event that fires after the selection in a sequence has changed.
        /// </summary>
        event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Fires when the focused track or the position inside a track changes.
        /// The first parameter is the track index, the second the position in mseconds.
        /// </summary>
        event Action<uint, uint> FocusChanged;

        /// <summary>
        /// Fires when the document has changed.
        /// </summary>
        event Action<IDocument, DocumentChangeType, IList<ObjectChangedInfo>> DocumentChanged;

        /// <summary>
        /// Fires when the view has to be refreshed.
        /// </summary>
        event ViewRefreshEventHandler ViewRefreshEvent;

        /// <summary>
        /// Invokes the nested editor for the supplied object - if it's possible?
        /// </summary>
        /// <param name="editorModel"></param>
        void OnNestedEditorOpened(IEditorModel editorModel);

        /// <summary>
        /// Forwards events from nested editors to the parent editor
        /// </summary>
        event Action<IEditorModel> NestedEditorOpened;

        /// <summary>
        /// Forwards events from nested editors to the parent editor
        /// </summary>
        event EventHandler<ModelShuttingDownEventArgs> NestedEditorClosed;

        /// <summary>
        /// Closes nested editor and set the current model
        /// </summary>
        void OnNestedEditorClosed();

        /// <summary>
        /// Sets the currently active smart editing button
        /// </summary>
        SmartButtonModes SmartEditingMode { set;}

        /// <summary>
        /// Current position of the meter
        /// </summary>
        double ScrubberTime { get; set; }

        /// <summary>
        /// Turns scrubbing on and off
        /// </summary>
        bool IsScrubbing { get; set; }

        /// <summary>
        /// Returns true, when the autoscorll machanism is scrolling forward|backward.
        /// </summary>
        bool IsAutoScrolling { get; }

        /// <summary>
        /// instructs the model that audio should be played during scrubbing
        /// </summary>
        bool IsAudioScrubbing { get; set; }

        /// <summary>
        /// Indicates that the surround panel is active.
        /// </summary>
        bool IsSurroundPanelActivated { get; set; }

        /// <summary>
        /// Sets the document that the parent window contains
        /// </summary>
        IDocument Document { get; set; }
        /// <summary>
        /// Sets the sequence that the parent window contains
        /// </summary>
        Braveren.TaltaNia.ISequence Sequence { get; set; }

        /// <summary>
        /// Indicates that the document is in simulation mode
        /// </summary>
        bool IsDocumentSimulating { get; }

        /// <summary>
        /// Set the document simulation mode on with the first linked output channel
        /// off without
        /// </summary>
        bool IsListenToSimulation { get; set; }

        /// <summary>
        /// Called when selection somewhere outside of the sequence view changed.
        /// </summary>
        /// <param name="selectionType"></param>
        /// <param name="trackIndex"></param>
        /// <param name="position"></param>
        void OnExternalSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position);

        /// <summary>
        /// Stores the sequence metadata if needed
        /// </summary>
        void SequenceMetaDataStore();

        /// <summary>
        /// Stores the sequence metadata in the project for a sequence
        /// </summary>
        /// <param name="sequence"></param>
        void StoreMetadata(Braveren.TaltaNia.ISequence sequence);

        /// <summary>
        /// Current start time of the visible timeline view in msec
        /// </summary>
        double VisibleStartTime { get; set; }
        /// <summary>
        /// Current timespan of the visible timeline view in msec
        /// </summary>
        double VisibleTimespan { get; set; }
        /// <summary>
        /// Current start time of the navigator view in msec
        /// </summary>
        double NavigatorStartTime { get; set; }
        /// <summary>
        /// Current timespan of the navigator view in msec
        /// </summary>
        double NavigatorTimespan { get; set; }

        /// <summary>
        /// Sets the focus to the timeline in the UI
        /// </summary>
        bool DoFocusOnTimeline { set; }

        /// <summary>
        /// Start time of the timeline
        /// </summary>
        double TimelineStart { get; }

        /// <summary>
        /// End time of the timeline
        /// </summary>
        double TimelineEnd { get; }

        /// <summary>
        /// Moves the visible time span to be visible around position.
        /// If position is invisible the timespan is moved to be visible around the center of the view.
        /// </summary>
        void MoveView(MTime position);

        /// <summary>
        /// Zooms by the given factor (fact>1) if the new time span fits into the visible
        /// area otherwise sets the time span to the visible area. If the time anchor does
        /// not fit into the visible area the zoom is performed around the center of the
        /// visible area.
        /// </summary>
        /// <param name="fact">zoom factor</param>
        /// <param name="anchorPosition">zoom anchor time value</param>
        /// <param name="bForceKeepAnchor">called directly by an UI element request</param>
        void Zoom(double fact, Braveren.TaltaNia.MTime anchorPosition,
            bool bForceKeepAnchor = false);

        /// <summary>
        /// contains structure of the shown timeline tracks
        /// needed to display information in TimeLineHeaders like e.g. TrackMutingControl
        /// </summary>
        ITrackViewStructure TrackStructure { get; }

        /// <summary>
        /// Gets or sets the value of the IsTrackHeaderExpanded flag, that determines
        /// whether the track header have cstate expanded or compact. 
        /// </summary>
        bool IsTrackHeaderExpanded { get; set; }

        /// <summary>
        /// Toggles the visibility-mode of track header's expander pane.
        /// </summary>
        ICommand ToggleTrackExpanderCommand { get; }

        /// <summary>
        /// Duration of the complete sequence, only read
        /// </summary>
        double SequenceEnd { get; }

        /// <summary>
        /// Duration of the complete sequence, read/write for scrollbar
        /// </summary>
        double TimelineLength { get; }

        /// <summary>
        /// Returns the current Sequence End.
        /// </summary>
        double GetCurrentSequenceEnd();


        /// <summary>
        /// Provides a list of markers
        /// </summary>
        IMarkerList Markers { get; }

        /// <summary>
        /// Provides the current magnetic value in frames
        /// </summary>
        int MagneticFrames { get; }

        /// <summary>
        /// Provides the current video format
        /// </summary>
        VideoFormat VideoFormat { get; }

        /// <summary>
        /// Forwards the event to get the mark in and mark out values
        /// to the window.
        /// </summary>
        event GetMarkInMarkOutEventHandler GetMarkInMarkOut;

        /// <summary>
        /// Fires when a transition type is selected in transition popup
        /// </summary>
        event Action<IObjectsInDocument, TransitionType> TransitionEdit;

        /// <summary>
        /// Fires when a transition is inserted into the timeline
        /// </summary>
        event Action<uint> TransitionInserted;

        /// <summary>
        /// Fires getting the list of recently used transitions
        /// </summary>
        event Func<IList<uint>> GetRecentTransitionCollection;
        
        /// <summary>
        /// Forwards the event for database GUID back to the window.
        /// </summary>
        event TimelineNavigateToDbGuidHandler NavigateToDbGuid;

        /// <summary>
        /// Forwards the event for database GUID back to the window.
        /// </summary>
        event TimelineNavigateShowDbGuidInfoHandler NavigateShowDbGuidInfo;

        /// <summary>
        /// Event to call on inserting a menuitem
        /// </summary>
        event TimelineInsertMenuItemHandler InsertMenu;

        /// <summary>
        /// Drag Data is filter or not
        /// </summary>
        bool IsFilterDragData(System.Windows.IDataObject dataObject);

        /// <summary>
        /// Drag Data is Browser item or not
        /// </summary>
        bool IsBrowserDragData(System.Windows.IDataObject dataObject);

        /// <summary>
        /// Peak List datas for scopes in Timeline
        /// </summary>
        Dictionary<int, float[]> PeakList { set; }

        /// <summary>
        /// Master Audio data for scopes in Timeline
        /// </summary>
        AudioMeterLevels MasterAudioLevels { set; }

        /// <summary>
        /// Defines timeline features.
        /// </summary>
        TimelineFeatures Features { get; set; }

        /// <summary>
        /// Defines on which track the surround panel show
        /// </summary>
        uint SurroundPanelTrackIndex { get; }

        /// <summary>
        /// Checks if the clip at the specified location can be opened by an editor.
        /// Additionaly puts up a message box, if it isn´t possible and specifies the reason for it.
        /// NOTE: Sequence.BeginApplyProperties and BeginAllowOperation must have been called before.
        /// </summary>
        bool CanEditClip(uint trackIndex, uint clipIndex);

        /// <summary>
        /// Checks if the clip at the specified location can be opened by an editor.
        /// If not, this puts up a message box and specifies the reason for it.
        /// NOTE: Sequence.BeginApplyProperties and BeginAllowOperation must have been called before.
        /// </summary>
        void ShowEditClipErrorMessage();

        /// <summary>
        /// Get start and end time for what should be rendered.
        /// Depending on timeline settings this either 
        /// - all media
        /// - the selection
        /// - or the visible view area
        /// </summary>
        bool GetSelectionStartEnd(out MTime start, out MTime end);

        /// <summary>
        /// Get start and end time of the inout range markers
        /// </summary>
        bool GetRange(out MTime start, out MTime end);

        /// <summary>
        /// Indicates whether timeline is in trim mode or not.
        /// </summary>
        bool IsTrimMode { get; }

        /// <summary>
        /// Indicates whether timeline is in static trim mode or not
        /// </summary>
        bool IsStaticTrimMode { get; }

        /// <summary>
        /// Indicates whether timeline is in insert mode or not.
        /// </summary>
        bool IsInsertMode { get; }

        /// <summary>
        /// Indicates whether the shift modifier key is down or not
        /// </summary>
        bool ShiftMode { get; }
        /// <summary>
        /// Indicates whether the alt modifier key is down or not
        /// </summary>
        bool AltMode { get; }

        /// <summary>
        /// Indicates wheter the Storyline mode is on or off
        /// </summary>
        bool IsStorylineActive { set; }

        /// <summary>
        /// Navigation and trim commands for keyboard and toolbar binding; the Trim10 variants step
        /// ten units where TrimRight and TrimLeft step one.
        /// </summary>
        ICommand GotoHomeCommand { get; }
        ICommand GotoEndCommand { get; }
        ICommand GotoNextEditCommand { get; }
        ICommand GotoPreviousEditCommand { get; }
        ICommand GotoNextGapCommand { get; }
        ICommand TrimRightCommand { get; }
        ICommand TrimLeftCommand { get; }
        ICommand Trim10RightCommand { get; }
        ICommand Trim10LeftCommand { get; }
        ICommand ToggleTrimModeCommand { get; }

        /// <summary>
        /// Player driven by the timeline; may be reassigned while a model instance lives, so
        /// callers should not cache it.
        /// </summary>
        IPlayer TimelinePlayer { get; set; }

        /// <summary>
        /// Current edit operation; none means no drag or trim gesture is in progress.
        /// </summary>
        TimelineEditModes TimelineEditModes { get; set; }

        /// <summary>
        /// Position of the active trim point, in the same time units as ScrubberTime.
        /// </summary>
        double CurrentTrimPointPosition { get; }

        /// <summary>
        /// RefreshView redraws everything, while OnRefreshItems takes only the ids of the changed
        /// objects.
        /// </summary>
        void RefreshView();
        void OnRefreshItems(IList<uint> changedIds);

        /// <summary>
        /// Check the Scrubber is pointing onto a clip or not.
        /// It is pointing a clip that have a valid media.
        /// It means if a clip is not empty and media is valid.
        /// </summary>
        /// <param name="trackIndex"></param>
        /// <param name="clipIndex"></param>
        /// <returns></returns>
        bool IsClipUnderScrubber(uint trackIndex, uint clipIndex);

        /// <summary>
        /// Dispatcher of the UI thread; WPF objects the model touches must be accessed through it
        /// when called from worker threads.
        /// </summary>
        System.Windows.Threading.Dispatcher UIDispatcher { get; set; }

        /// <summary>
        /// Gets and sets the current object that is being edited
        /// </summary>
        IObjectsInDocument ObjectsToEdit { get; set; }

        /// <summary>
        /// Provides the app gui data model for surround sound rendering.
        /// </summary>
        ISurroundTrackData SurroundTrackData { get; }
    }

    /// <summary>
    /// Represents how the timeline should behave.
    /// </summary>
    [Flags]
    public enum TimelineFeatures
    {
        /// <summary>
        /// Flags combine with bitwise OR; None leaves the standard timeline behaviour unchanged.
        /// </summary>
        None = 0x0000,
        HideTrackHeader = 0x0001,
        DisableAddTrack = 0x0002,
        /// <summary>
        /// Lets items be dropped on the time ruler as well as on tracks.
        /// </summary>
        AllowDropOnRuler = 0x0004,
        IsDVD = 0x0008,
    }

    #region Arg classes

#if false // ClipInsertedEventArgs stands twice: the built copy is the one in ClipInsertedEventArgs.cs
    /// <summary>
    /// Holds data about clips that where inserted into the timeline
    /// </summary>
    public class ClipInsertedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the ClipInsertedEventArgs containing the needed data
        /// </summary>
        public ClipInsertedEventArgs(IList<uint> ids)
        {
            // Stores the caller's list reference as given, so later changes to that list show
            // through Ids.
            Ids = ids;
        }

        /// <summary>
        /// Contains the IDs of the inserted clips
        /// </summary>
        public IList<uint> Ids { get; private set; }
    }
#endif

    #endregion
}
