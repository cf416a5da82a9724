using Braveren.AppFramework;
using System;

// A transition token describes a user gesture, that is, a drag or cut that is occuring on
//  the designated track at the designated location.
namespace Braveren.TaltaNia
{
    /// <summary>
    /// Read-only description of the user gesture on one track, starting at RecIn and lasting
    /// Duration.
    /// </summary>
    [CSharpGenerator.TransactableInterface("{78C5148D-1CBC-43b7-BF60-B5155651C359}")]
    public interface ITransitionToken
    {
        UInt32 TrackIndex { get; }

        MTime RecIn { get; }

        MTime Duration { get; }

        SequenceEditMode Mode { get; }

        Boolean StaticBehaviour { get; }

        UInt32 Snap { get; }

        Int32 Type { get; }
    }
}
