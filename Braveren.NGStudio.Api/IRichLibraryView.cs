using System;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// View of the rich (full size) library that an editor embeds.
    /// </summary>
    public interface IRichLibraryView
    {
        BrowserLayoutParts VisibleParts { set; }

        /// <summary>
        /// Raised before a library item starts to play; handlers may change the play mode.
        /// </summary>
        event EventHandler<BrowserItemPlayEventArgs> ItemPlayStarting;
    }
}
