using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
    // Sequence edits that the movie editor's timeline and storyline create by their type
    // (CreateCommand<T>) and run on the sequence's selection, range or one clip.

    /// <summary>
    /// Clears the clip selection of the sequence.
    /// </summary>
    public interface ISequenceSelectionClearCommand : ISequenceEditCommand, ICommand
    {
    }

    /// <summary>
    /// Deletes the selected clips.
    /// </summary>
    public interface ISequenceDeleteSelectedCommand : ISequenceEditCommand, ICommand
    {
    }

    /// <summary>
    /// Splits the selected nested clips (montages, sub-sequences) back into their parts.
    /// </summary>
    public interface ISequenceDisbandSelectedCommand : ISequenceEditCommand, ICommand
    {
    }

    /// <summary>
    /// Removes the transitions of the selected clips.
    /// </summary>
    public interface ISequenceRemoveTransitionCommand : ISequenceEditCommand, ICommand
    {
    }

    /// <summary>
    /// Deletes the marked range and closes the gap (ripple delete).
    /// </summary>
    public interface ISequenceDeleteRangeCommand : ISequenceEditCommand, ICommand
    {
    }

    /// <summary>
    /// Lifts the marked range out, leaving a gap.
    /// </summary>
    public interface ISequenceClearRangeCommand : ISequenceEditCommand, ICommand
    {
    }

    /// <summary>
    /// Closes the gaps inside the marked range.
    /// </summary>
    public interface ISequenceDeleteRangeGapsCommand : ISequenceEditCommand, ICommand
    {
    }

    /// <summary>
    /// What an insert command inserts: a library record, a scene of a record or a document object.
    /// </summary>
    [Serializable]
    public abstract class InsertInfo
    {
    }

    /// <summary>
    /// Base of the speed edits on one clip.
    /// </summary>
    public interface IClipSpeedCommand : ISequenceEditCommand, ICommand
    {
        uint TrackIndex { set; }
        uint ClipIndex { set; }
    }

    /// <summary>
    /// Removes the clip's speed effect.
    /// </summary>
    public interface IClipSpeedDeleteCommand : IClipSpeedCommand
    {
    }

    /// <summary>
    /// Sets the clip's speed (1.0 is normal, negative plays backwards) around an anchor.
    /// </summary>
    public interface IClipSpeedSetSpeedCommand : IClipSpeedCommand
    {
        double Speed { set; }
        MTime AnchorPosition { set; }
    }

    /// <summary>
    /// Sets how the speed is applied (constant or stretch).
    /// </summary>
    public interface IClipSpeedSetModeCommand : IClipSpeedCommand
    {
        SpeedMode Mode { set; }
    }

    /// <summary>
    /// Sets the speed options of the clip.
    /// </summary>
    public interface IClipSpeedSetOptionsCommand : IClipSpeedCommand
    {
        bool Reverse { set; }
        bool Smooth { set; }
        bool HoldPitch { set; }
    }

    /// <summary>
    /// Applies a whole speed effect (speed, mode and options) in one step.
    /// </summary>
    public interface IClipSpeedApplyEffectCommand : IClipSpeedSetSpeedCommand, IClipSpeedSetModeCommand, IClipSpeedSetOptionsCommand
    {
    }
}

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Sets the edited properties (and the duration) of an effect, e.g. a transition after its
    /// parameter editor was closed with OK.
    /// </summary>
    public interface IEffectPropertySetCommand : ICommand
    {
        ID EffectId { set; }
        MTime EffectDuration { set; }
        void SetNewProp(IOperatorProperty property);
    }
}

namespace Braveren.TaltaNia
{
    public partial class RecordInsertInfo : Commands.Sequence.InsertInfo
    {
    }

    public partial class SceneInsertInfo : Commands.Sequence.InsertInfo
    {
    }

    public partial class IDInsertInfo : Commands.Sequence.InsertInfo
    {
    }

    /// <summary>
    /// A track effect command inserts one effect per asset: an effect (with its preset) or an
    /// effect composition from the library.
    /// </summary>
    public partial interface IAddTrackEffectCommand
    {
        void AddInsertInfo(OperatorId operatorId, int presetId);
        void AddInsertInfo(Guid dbEffectCompositionGuid);
    }
}
