/*
 * Lists boundary modes: None, Auto or IgnoreClipInOut.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public enum PlayeeBoundaryMode
    {
        None,
        Auto,
        IgnoreClipInOut
    }
}
