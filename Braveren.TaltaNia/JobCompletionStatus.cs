/*
 * Lists how a job ended; None is the zero default.
 */
namespace Braveren.TaltaNia
{
    public enum JobCompletionStatus
    {
        None,
        Succeeded,
        Aborted,
        Failed,
    }
}
