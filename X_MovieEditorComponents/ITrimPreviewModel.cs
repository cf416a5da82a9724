/*
 * Extends the generic preview with trim state: track index, monitor position, trim type and
 * object, trimmed time, and a read-only trimmed frame count.
 */
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface ITrimPreviewModel : IGenericPreviewModel
    {
        bool IsOverTrimPoint { get; }
        uint TrackIndex { get; set; }
        MTime TrimMonitorPosition { get; set; }
        TrimType TrimType { get; set; }
        ID TrimObjectId { get; set; }
        MTime TrimmedTime { get; set; }
        int TrimmedFrames { get; }
    }
}
