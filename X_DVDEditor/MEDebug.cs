/*
 * Holds six static, non-readonly on/off switches named after editor panels, each starting as true,
 * so any code may change them.
 */
namespace Braveren.NGStudio.Editors.DVDEditorNS
{
    static class MEDebug
    {
        public static bool BrowserOn = true;
        public static bool PlayerOn = true;
        public static bool StorylineOn = true;
        public static bool TimelineOn = true;
        public static bool ToolBarOn = true;
        public static bool NavigatorOn = true;
    }
}
