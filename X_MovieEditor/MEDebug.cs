using Braveren.AppFramework;

namespace MovieEditorNS
{
    /// <summary>
    /// Static class grouping all debug flags for the <see cref="MovieEditorModel"/> and its children.
    /// </summary>
    internal static class MEDebug
    {
        /// <summary>
        /// Debugs the browser.
        /// </summary>
        public static bool BrowserOn = true;
        /// <summary>
        /// Debugs the player.
        /// </summary>
        public static bool PlayerOn = true;
        /// <summary>
        /// Debugs the storyline.
        /// </summary>
        public static bool StorylineOn = true;
        /// <summary>
        /// Debugs the timeline.
        /// </summary>
        
        public static bool TimelineOn = true;
        /// <summary>
        /// Debugs the toolbar.
        /// </summary>
        public static bool ToolBarOn = true;
        /// <summary>
        /// Debugs the navigator.
        /// </summary>
        public static bool NavigatorOn = true;
    }
}
