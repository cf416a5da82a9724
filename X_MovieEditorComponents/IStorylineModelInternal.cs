/*
 * Declares the internal contract of the storyline model, extending its public model and edit
 * actions with what the view needs: track data, visible range, keyboard modifier flags, per-index
 * queries and drag-and-drop checks. Items are addressed by storyline index, which maps to and from
 * clip index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface IStorylineModelInternal : IStorylineModel, IEditActions
    {
        event Action<IList<uint>> RefreshItems;

        /// <summary>
        /// Set-only, so callers can hand the model a Dispatcher but cannot read it back through
        /// this interface.
        /// </summary>
        Dispatcher UIDispatcher { set; }

        ITrackViewStructure TrackStructure { get; }
        ITrack Track { get; }

        uint ClipsCount { get; }

        StorylineChangeInfo ChangeData { get; }

        bool IsContextMenuDisabled { get; }

        bool IsProtected { get; }

        bool IsMediaPresent { get; }

        bool IsStaticTrimMode { get; }

        uint VisibleStartIndex { get; set; }
        uint VisibleCenterIndex { get; set; }
        uint VisibleEndIndex { get; set; }

        MTime VisibleStartTime { get; set; }
        MTime VisibleEndTime { get; set; }

        bool KeyboardModeAlt { get; set; }
        bool KeyboardModeControl { get; set; }
        bool KeyboardModeShift { get; set; }
        bool KeyboardModeIns { get; set; }

        uint FocusedIndex { get; }

        /// <summary>
        /// A storyline index can address a gap as well as a clip, so callers check this before
        /// treating an index as a clip.
        /// </summary>
        bool IsGap(uint storylineIndex);
        
        bool IsSelected(uint storylineIndex);
        
        MTime GetStart(uint storylineIndex);
        MTime GetDuration(uint storylineIndex);
        
        uint GetClosestStorylineIndex(MTime position);

        uint StorylineIndexToClipIndex(uint storylineIndex);
        uint ClipIndexToStorylineIndex(uint clipIndex);

        bool IsLogicalDragMode { get; set; }

        bool IsAnimated { get; }

        bool IsInsertAllowed { get; }

        uint InsertStorylineIndex { get; }

        bool IsReplaceMode { get; }

        /// <summary>
        /// Returns whether the drop is allowed and reports through action which
        /// StorylineDragDropAction kind would apply.
        /// </summary>
        bool CanDoDrop(System.Windows.IDataObject dataObject, bool bSwitchDragDropMode, out StorylineDragDropAction action);
        
        bool CanDoDrag(StorylineDropZoneInfo dragInfo);

        void DoDragDrop(System.Windows.IDataObject dataObject, EditActionType actionType, StorylineDropZoneInfo dropInfo);
    }
}
