/*
 * Selects the main track, the active tracks or all tracks, with explicit values 0 to 2.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public enum TrackSelector
    {
        MainTrack = 0,
        ActiveTracks = 1,
        All = 2,
    }
}
