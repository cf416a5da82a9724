using System.Collections.Generic;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The storyline of a sequence as a navigation model of a nested editor (context navigation):
    /// it shows the sequence's story track and the objects being edited.
    /// </summary>
    public interface IStorylineNavigationModel : IContextNavigationModel
    {
        IDocument Document { get; set; }
        ISequence Sequence { get; set; }
        void SetActiveObject(IObjectsInDocument editedObjects);
    }

    /// <summary>
    /// What changed in the storyline's items since the last refresh: storyline indexes removed,
    /// added and moved (old, new). With IsTrackChanged the lists are empty and everything is new.
    /// </summary>
    public class StorylineChangeInfo
    {
        public StorylineChangeInfo()
        {
            RemovedIndexes = new List<uint>();
            AddedIndexes = new List<uint>();
            IndexChanges = new List<KeyValuePair<uint, uint>>();
        }

        public bool IsTrackChanged { get; set; }
        public IList<uint> RemovedIndexes { get; private set; }
        public IList<uint> AddedIndexes { get; private set; }
        public IList<KeyValuePair<uint, uint>> IndexChanges { get; private set; }
    }

    /// <summary>
    /// A story item with its index in the storyline.
    /// </summary>
    internal class StoryItemInfo
    {
        public StoryItemInfo(uint storylineIndex, IStoryItem item)
        {
            StorylineIndex = storylineIndex;
            Item = item;
        }

        public uint StorylineIndex { get; private set; }
        public IStoryItem Item { get; private set; }
    }

    /// <summary>
    /// Where a drag over the storyline would drop: at (or, IsOverClip, onto) a storyline index,
    /// and whether it tries to replace the clip there.
    /// </summary>
    public struct StorylineDropZoneInfo
    {
        public StorylineDropZoneInfo(uint storylineClipIndex, bool isOverClip, bool isTryToReplace)
        {
            StorylineClipIndex = storylineClipIndex;
            IsOverClip = isOverClip;
            IsTryToReplace = isTryToReplace;
        }

        public static readonly StorylineDropZoneInfo Invalid = new StorylineDropZoneInfo(uint.MaxValue, false, false);

        public uint StorylineClipIndex;
        public bool IsOverClip;
        public bool IsTryToReplace;
    }

    /// <summary>
    /// Selects the storyline items from start to end (or only start), focusing one of them.
    /// </summary>
    public class EditActionStorylineSelectionSetParameter : EditActionParameterBase
    {
        public EditActionStorylineSelectionSetParameter(uint startIndex, uint endIndex)
            : this(startIndex, endIndex, startIndex, SelectionType.Exclusive)
        {
        }

        public EditActionStorylineSelectionSetParameter(uint startIndex, uint? endIndex, uint focusedIndex, SelectionType selectionType)
        {
            StorylineStartIndex = startIndex;
            StorylineEndIndex = endIndex;
            FocusedIndex = focusedIndex;
            SelectionType = selectionType;
        }

        public uint StorylineStartIndex { get; private set; }
        public uint? StorylineEndIndex { get; private set; }
        public uint FocusedIndex { get; private set; }
        public SelectionType SelectionType { get; private set; }
    }

    /// <summary>
    /// Moves the selected storyline items to a storyline index.
    /// </summary>
    public class EditActionStorylineSelectionMoveParameter : EditActionParameterBase
    {
        public EditActionStorylineSelectionMoveParameter(uint destinationIndex)
        {
            DestinationStorylineIndex = destinationIndex;
        }

        public uint DestinationStorylineIndex { get; private set; }
    }

    /// <summary>
    /// Inserts the dragged media at a storyline index, or replaces the clip there.
    /// </summary>
    public class EditActionStorylineSourceInsertParameter : EditActionParameterBase
    {
        public EditActionStorylineSourceInsertParameter(uint insertIndex, IDataObject data, bool replace, bool isDrop)
        {
            InsertStorylineIndex = insertIndex;
            Data = data;
            Replace = replace;
        }

        public uint InsertStorylineIndex { get; private set; }
        public IDataObject Data { get; private set; }
        public bool Replace { get; private set; }
    }

    /// <summary>
    /// Adds the dragged filter to the item at a storyline index (uint.MaxValue: the selection).
    /// </summary>
    public class EditActionStorylineAddFilterParameter : EditActionParameterBase
    {
        public EditActionStorylineAddFilterParameter(uint insertIndex, IDataObject data)
        {
            InsertStorylineIndex = insertIndex;
            Data = data;
        }

        public uint InsertStorylineIndex { get; private set; }
        public IDataObject Data { get; private set; }
    }
}

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.TaltaNia.Commands.Sequence;

    /// <summary>
    /// Hands an insert info of any kind to the storyline insert command's matching overload.
    /// </summary>
    internal static class InsertInfoExtensions
    {
        public static bool AddInsertInfo(this IStorylineSourceInsertCommand command, InsertInfo info)
        {
            if (info is RecordInsertInfo)
                return command.AddInsertInfo((RecordInsertInfo)info);
            if (info is SceneInsertInfo)
                return command.AddInsertInfo((SceneInsertInfo)info);
            if (info is IDInsertInfo)
                return command.AddInsertInfo((IDInsertInfo)info);
            return false;
        }
    }
}
