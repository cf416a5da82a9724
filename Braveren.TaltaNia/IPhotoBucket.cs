/*
 * Snapshot of a photo bucket that holds a transition effect and a default duration.
 */
namespace Braveren.TaltaNia
{
    public interface IPhotoBucket : IObjectSnapshot
    {
        IEffect Transition { get; }
        MTime DefaultDuration { get; }
    }
}
