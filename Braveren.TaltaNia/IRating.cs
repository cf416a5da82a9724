/*
 * Exposes a single unsigned rating value, the type that ITaggable.Rating returns.
 */
namespace Braveren.TaltaNia
{
    public interface IRating
    {
        uint Rating { get; }
    }
}
