/*
 * Adds a bool-returning OnStartPlayback event and setting of left and right nested players to
 * transport and playback switching.
 */
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using System;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface ITrimEditorTransportModel : ITransportModel, IPlaybackSwitcherModel
    {
        event Func<bool> OnStartPlayback;
        void SetNestedPlayers(IPlayer leftPlayer, IPlayer rightPlayer);
    }
}
