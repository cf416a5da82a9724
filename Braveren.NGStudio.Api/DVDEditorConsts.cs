/*
 * Chapter limit for the DVD editor, a static readonly field rather than a constant.
 */
namespace Braveren.NGStudio.Api
{
    public static class DVDEditorConsts
    {
        public static readonly int MaxNumberOfChapters = 99;
    }
}
