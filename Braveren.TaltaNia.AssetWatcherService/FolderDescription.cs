/*
 * Pairs a watched folder path with its watcher options; Recursive reports whether the Recursive
 * flag is set.
 */
namespace Braveren.TaltaNia.AssetWatcherService
{
    struct FolderDescription
    {
        public FolderDescription(string folder, FolderWatcherOptions options)
        {
            Folder = folder;
            Options = options;
        }
        public bool Recursive { get { return (Options & FolderWatcherOptions.Recursive) != 0; } }
        public string Folder;
        public FolderWatcherOptions Options;
    }   
}
