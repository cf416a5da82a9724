/*
 * Read-only view of one clip in a sequence. It gives the clip's sequence model, sequence, track
 * and clip object, its track and clip indexes, and flags for selection, corrections, effects,
 * speed and the left and right transitions.
 */
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface ISequenceClipModel
  {
    SequenceModel SequenceModel { get; }
    ISequence Sequence { get; }
    ITrack Track { get; }
    IBaseClip BaseClip { get; }

    uint TrackIndex { get; }
    uint ClipIndex { get; }

    bool IsSelected { get; }
    bool IsCorrectionsAssigned { get; }
    bool IsEffectAssigned { get; }
    bool IsSpeedAssigned { get; }
    bool IsLeftTransitionAssigned { get; }
    bool IsRightTransitionAssigned { get; }
  }
}
