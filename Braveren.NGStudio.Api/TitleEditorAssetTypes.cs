/*
 * Asset type names and file type suffixes for the title and menu editors.
 */
namespace Braveren.NGStudio.Api
{
    public static class TitleEditorAssetTypes
    {
        public static readonly string TitleProject = "TitleProject";
        public static readonly string Title = "Title";
        public static readonly string TitleMotion = "TitleMotion";
        public static readonly string TitleLook = "TitleLook";
        /// <summary>
        /// Ends in ".AXP", which ProjectFileTypes.IsProjectFileType matches because its test
        /// ignores case.
        /// </summary>
        public static readonly string TitleFileType = ".Title.AXP";
        public static readonly string MenuProject = "MenuProject";
        public static readonly string Menu = "DVDMenu";
        public static readonly string MenuFileType = ".Menu.AXP";
    }
}
