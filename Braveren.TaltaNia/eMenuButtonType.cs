/*
 * Lists menu button roles; None is the zero default.
 */
namespace Braveren.TaltaNia
{
    public enum eMenuButtonType
    {
        None,
        Regular,
        Prev,
        Next,
        Root,
    }
}
