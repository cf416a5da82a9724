namespace Braveren.TaltaNia
{
    /// <summary>
    /// A transition (fade in or fade out) of a clip on a track.
    /// </summary>
    public interface ITransition : IObjectSnapshot
    {
    }
}
