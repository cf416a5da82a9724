using System.Collections.Generic;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Model of a player whose display mode can be switched among the allowed ones.
    /// </summary>
    public interface IPlaybackSwitcherModel
    {
        PlaybackDisplayMode PlaybackDisplayMode { get; set; }
        IEnumerable<PlaybackDisplayMode> AllowedDisplayModes { get; set; }
    }
}
