/*
 * Holds the DVD editor's settings path name as a static readonly string.
 */
namespace Braveren.NGStudio.Api
{
    public static class DVDEditorSettings
    {
        public static readonly string Path = "DVDEditor";
    }
}
