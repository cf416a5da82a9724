/*
 * One storyline item: its start, its duration, an ID and a clip index.
 */
namespace Braveren.TaltaNia
{
    public interface IStoryItem
    {
        MTime Start { get; }
        MTime Duration { get; }
        uint Id { get; }
        uint ClipIndex { get; }
    }
}
