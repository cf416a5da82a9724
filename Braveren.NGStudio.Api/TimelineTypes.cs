using System;
using System.Collections.Generic;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Called when the selection in a sequence has changed.
    /// </summary>
    public delegate void SelectionChangedHandler(SelectionType selectionType, uint trackIndex, MTime position);

    /// <summary>
    /// Called when a menu item is inserted into the timeline.
    /// </summary>
    public delegate void TimelineInsertMenuItemHandler(IDbObject obj);

    /// <summary>
    /// Called to show the info of a database object.
    /// </summary>
    public delegate void TimelineNavigateShowDbGuidInfoHandler(Guid guid, MTime offset);

    /// <summary>
    /// Called to navigate to a database object.
    /// </summary>
    public delegate void TimelineNavigateToDbGuidHandler(Guid guid, MTime offset);

    /// <summary>
    /// Called when the view has to be refreshed.
    /// </summary>
    public delegate void ViewRefreshEventHandler(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh);

    /// <summary>
    /// The smart editing buttons.
    /// </summary>
    public enum SmartButtonModes
    {
        /// <summary>
        /// Undefined means no smart editing button is active.
        /// </summary>
        Undefined,
        SmartEditing,
        Insert,
        Overwrite
    }

    /// <summary>
    /// The current edit operation of the timeline.
    /// </summary>
    public enum TimelineEditModes
    {
        /// <summary>
        /// Lowercase names; renaming them changes their string form.
        /// </summary>
        none,
        clipAdjusting,
        clipMoving,
        fadeAdjusting,
        clipTrimming,
        clipSelecting,
        trimPointSelecting,
        // The trim tools (the movie editor sets the player's seek monitor by them) and the
        // storyboard mode, which the movie editor turns back to none.
        TrimLeft,
        TrimRight,
        Slip,
        Slide,
        TrimSlip,
        Storyboard
    }

    /// <summary>
    /// The kinds of view changes.
    /// </summary>
    public enum ViewChangeStates
    {
        /// <summary>
        /// Start, ongoing and End values mark each phase of a scroll, zoom or simulation.
        /// </summary>
        notspecified,
        document,
        documentSimulating,
        documentSimulateStart,
        documentSimulateEnd,
        scrollingStart,
        scrolling,
        scrollingEnd,
        zoomingStart,
        zooming,
        zoomingEnd,
        changeViewSize,
        changeVisible,
        changeProperty,
        /// <summary>
        /// refreshall asks for a full redraw.
        /// </summary>
        refreshall,
        // Finer states of the timeline's own views (clips, waveforms, trim handles, storyline thumbnails)
        Initiated, UpdateMedia, UpdateComplete, ComplexChanged, ClipsSelectionChanged,
        TrimAreaChanged, TrimPositionsChanged, TrimTypeChanged,
        WFDataRetrieved, WFDataScaled, WFDataScrolled,
        eFormatChanged, ePanningChanged, eScalingChanged, eTrackResolutionChanged,
        eVerticalAxisMaximumChanged, eVerticalAxisMinimumChanged, eWaveformResolutionChanged
    }

    /// <summary>
    /// The kinds of markers.
    /// </summary>
    public enum MarkerTypes
    {
        /// <summary>
        /// Chapter markers are separate from plain markers.
        /// </summary>
        Normal,
        Chapter
    }

    /// <summary>
    /// The zoom modes.
    /// </summary>
    public enum ZoomModes
    {
        /// <summary>
        /// Fit sizes the zoom to the content; Free keeps the user's zoom.
        /// </summary>
        Free,
        Fit
    }

    /// <summary>
    /// The visible pan and zoom elements.
    /// </summary>
    [Flags]
    public enum PanZoomStates
    {
        /// <summary>
        /// AllVisible is 0x3, both bits set, although it is declared before its parts.
        /// </summary>
        AllVisible          = ZoomMenuVisible | ZoomSliderVisible,
        None                = 0x0,
        ZoomMenuVisible     = 0x1,
        ZoomSliderVisible   = 0x2,
        ToFit               = 0x4       // the content is zoomed to fit the view (montage editor)
    }
}
