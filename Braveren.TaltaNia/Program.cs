/*
 * A program snapshot bounded by start and end bucket references.
 */
namespace Braveren.TaltaNia
{
    public interface IProgram : IObjectSnapshot
    {
        BucketReference Start { get; }
        BucketReference End { get; }
    }
}
