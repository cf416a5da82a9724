/*
 * Lists preview resolution choices; None is the zero default.
 */
namespace Braveren.TaltaNia
{
    public enum PreviewResolutionOption
    {
        None,
        Low,
        High,
    }
}
