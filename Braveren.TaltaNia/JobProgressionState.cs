/*
 * Lists job progress stages, from None through Started and InProgress to Completed.
 */
namespace Braveren.TaltaNia
{
    public enum JobProgressionState
    {
        None,
        Started,
        InProgress,
        Completed,
    }
}
