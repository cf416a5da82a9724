/*
 * Pairs a base clip with the marked in, duration and out times.
 */
namespace Braveren.TaltaNia
{
    public interface IClip : IObjectSnapshot, IQueryInterface
    {
        IBaseClip BaseClip { get; }
        MTime MarkIn { get; }
        MTime MarkDuration { get; }
        MTime MarkOut { get; }
    }
}
