/*
 * Holds a result string, a failure string and a nested variations result.
 */
namespace SYTALOR
{
    public interface IResultKeeper
    {
        string Result { get; }
        string ResultFailed { get; }
        IResultKeeper VariationsResult { get; }
    }
}
