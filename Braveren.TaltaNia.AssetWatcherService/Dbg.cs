/*
 * Adds a "FolderWatcher: " prefix and a newline to each message, then passes it to
 * ResDebug.wPrintf.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;
using Braveren.Pixie;

namespace Braveren.TaltaNia.AssetWatcherService
{
    partial class Dbg
    {
        internal static void FWTrace(string msg)
        {
            ResDebug.wPrintf(6u, 20u, "FolderWatcher: " + msg + "\n");
        }



    }
}
