/*
 * Content that IPlayer.SetPlayee accepts: a start and end range, boundary and preview modes,
 * source categories with routings, and video or audio source info at a position.
 */
namespace Braveren.TaltaNia
{
    public interface IPlayee
    {
        bool IsNullPlayee { get; }
        MTime Start { get; }
        MTime End { get; }
        bool SetBoundaryMode(PlayeeBoundaryMode mode);
        bool SetPreviewAdjustMode(bool active);

        SourceCategories Categories { get; }
        Routings GetRoutings(SourceCategories categories);
        bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info);
        bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info);

        bool Has3DContent();
    }
}
