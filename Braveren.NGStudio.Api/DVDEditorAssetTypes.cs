/*
 * Asset type name strings for the DVD editor; DVDMenu has the same value as
 * TitleEditorAssetTypes.Menu and DragDropFormats.DVDMenu.
 */
namespace Braveren.NGStudio.Api
{
    public static class DVDEditorAssetTypes
    {
        public static readonly string DVDProject = "DVDProject";
        public static readonly string DVDMenu = "DVDMenu";
        public static readonly string MenuButton = "MenuButton";

        public static readonly string DVDProjectBundleAssetName = "DVDProjectBundle";
    }
}
