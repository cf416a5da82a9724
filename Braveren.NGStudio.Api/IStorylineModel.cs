using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Model of the storyline, the clip-by-clip view of a sequence's story track. It follows the
    /// timeline model: the editor hands it the same document, sequence and scrubber time.
    /// </summary>
    public interface IStorylineModel : IModel
    {
        IDocument Document { get; set; }
        ISequence Sequence { set; }

        /// <summary>
        /// The timeline model that carries out the edit actions of the storyline.
        /// </summary>
        IEditActions EditingHandler { set; }

        bool IsActive { get; set; }
        bool IsListenToSimulation { set; }
        SmartButtonModes SmartEditingMode { set; }

        /// <summary>
        /// Scrubber position in msec; InsertScrubberTime is where a drop would insert.
        /// </summary>
        double ScrubberTime { set; }
        double InsertScrubberTime { get; }
        bool IsDragDropMode { get; }

        void MoveView(MTime position);
        void RefreshView();
        void OnRefreshItems(IList<uint> changedIds);
        void OnExternalSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position);
        void OnNestedEditorOpened(IEditorModel editorModel);
        void OnNestedEditorClosed();

        event SelectionChangedHandler SelectionChanged;
        event GetMarkInMarkOutEventHandler GetMarkInMarkOut;
        event Action<IEditorModel> NestedEditorOpened;
        event EventHandler<ModelShuttingDownEventArgs> NestedEditorClosed;
        event TimelineNavigateToDbGuidHandler NavigateToDbGuid;
        event TimelineNavigateShowDbGuidInfoHandler NavigateShowDbGuidInfo;
        event Action<IObjectsInDocument, TransitionType> TransitionEdit;
        event Func<IList<uint>> GetRecentTransitionCollection;
    }
}
