/*
 * Lists test outcomes; Success is zero and so is the default.
 */
namespace SYTALOR
{
    public enum TestResult
    {
        Success,
        Error,
        Skipped
    }
}
