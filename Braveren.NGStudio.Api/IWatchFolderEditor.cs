/*
 * Watch folder editor contract that applies or cancels pending edits.
 */
namespace Braveren.NGStudio.Api
{
    public interface IWatchFolderEditor
    {
        void ApplyChanges();
        void CancelChanges();
    }
}
