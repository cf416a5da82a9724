using System;

using Braveren.AppFramework;

using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The command to add an Effect to one of the Effect Lists of a clip's source.
    /// </summary>
    public interface IAddClipEffectCommand : ICommand
    {
        /// <summary>
        /// ID of the source whose Effect List is to be affected.
        /// </summary>
        ID SourceId { set; }

        /// <summary>
        /// Indicates the type of Effect List to modify.
        /// </summary>
        EffectUsage ListType { set; }

        /// <summary>
        /// The operator of the new effect.
        /// </summary>
        OperatorId EffectId { set; }

        /// <summary>
        /// The preset the new effect starts with.
        /// </summary>
        Int32 PresetId { set; }

        /// <summary>
        /// The position of the new effect in the list.
        /// </summary>
        Int32 Position { set; }
    }

    /// <summary>
    /// The command to remove an Effect from one of the Effect Lists of a clip's source.
    /// </summary>
    public interface IRemoveClipEffectCommand : ICommand
    {
        ID SourceId { set; }
        EffectUsage ListType { set; }

        /// <summary>
        /// The position of the effect to be removed.
        /// </summary>
        Int32 Position { set; }
    }

    /// <summary>
    /// The command to add an Effect to the Effect List of a clip on a track.
    /// </summary>
    public partial interface IAddTrackEffectCommand : ISequenceEditCommand, ITrackEffectBaseCommand, ICommand
    {
        OperatorId EffectId { set; }
        Int32 PresetId { set; }
        Int32 Position { set; }
    }

    /// <summary>
    /// The command to add the effects of a stored Effect List (an asset of the asset database) to
    /// the Effect List of a clip on a track.
    /// </summary>
    public interface IAddTrackEffectListCommand : ISequenceEditCommand, ITrackEffectBaseCommand, ICommand
    {
        Guid EffectListGuid { set; }
        Int32 Position { set; }
    }

    /// <summary>
    /// The command to remove an Effect from the Effect List of a clip on a track.
    /// </summary>
    public interface IRemoveTrackEffectCommand : ISequenceEditCommand, ITrackEffectBaseCommand, ICommand
    {
        Int32 Position { set; }
    }
}
