/*
 * Eight public static flags, each starting true and writable at run time, named after editor parts
 * such as the browser, toolbar, pan-zoom view and player.
 */
namespace TitleEditorNS
{
    internal static class TitleEditorDebug
    {
        public static bool BrowserOn = true;
        public static bool BottomBarOn = true;
        public static bool UpperLibOn = true;
        public static bool LayerListOn = true;
        public static bool ToolBarOn = true;
        public static bool AttributesPanelOn = true;
        public static bool PanZoomOn = true;
        public static bool PlayerOn = true;
    }
}
