using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetWatcherService
{
    public class AssetWatchersRegistration : ExtenderRegistration
    {
        IAssetWatcherService _watcherService;

        // Recursive watch with subfolder tracking, used for the default sound effects folder
        private const FolderWatcherOptions DefaultSoundEffectFolderOptions = (FolderWatcherOptions)7;

        /// <summary>
        /// Names of the interfaces that must be registered before Init runs; Init fetches some of
        /// them through PublicInterface.
        /// </summary>
        static string[] dependon =
        {
        "IAssetTypeRegistry",
        "IAssetWatcherService",
        "IOperatorManager",
        "IEffectManager",
        "ISystem",
        "ISettings",        // The folder watcher reads the list of folders from the settings on startup
        "IStringTranslator",
        "IStatistics",      // The folder watchers read the user activity before each import
        };

        static string[] publish =        // registrations we supply
        {
        };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            _watcherService = PublicInterface.Get<IAssetWatcherService>();

            // Create and add a watcher to provide DB import thread
            _watcherService.AddWatcher(new DbEntryWatcher());

            // Create and add a watcher to watch new assets in the default asset folder
            IFolderWatcher assetWatcher = new FolderWatcher();
            assetWatcher.ReadFoldersFromStorage();
            _watcherService.AddWatcher(assetWatcher);

            // Create and add a watcher to watch new sound effects in the default folder
            SoundEffectWatcher seWatcher = new SoundEffectWatcher();
            seWatcher.ReadFoldersFromStorage();
            List<WatchFolder> watchedFolders = new List<WatchFolder>(seWatcher.Folders);
            if (watchedFolders.Count == 0)
            {
                string defSeFolder = "";
                // Missing key returns null and a missing value returns the " " default; a
                // non-string value skips this block, so the watcher then runs with no folders.
                object regValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Braveren\\Content", "Main Path", " ");
                if (regValue != null && regValue is string)
                {
                    defSeFolder = (string)regValue;
                    defSeFolder += "\\Sound Effects";
                    // A main path already ending in a backslash would give a doubled separator
                    // before "Sound Effects"; this collapses it to one.
                    defSeFolder = defSeFolder.Replace("\\\\Sound Effects", "\\Sound Effects");
                    seWatcher.AddFolder(defSeFolder, DefaultSoundEffectFolderOptions);
                    // Written back only when a default was added, so later startups read the
                    // folder from the settings and skip the registry lookup.
                    seWatcher.WriteFoldersToStorage();
                }
            }
            // Runs after the default folder may have been added, so that folder is included in the
            // paths handed over.
            SoundEffectWatcher.AddSEDirs(new List<WatchFolder>(seWatcher.Folders).ConvertAll(f => f.Path));
            _watcherService.AddWatcher(seWatcher);

            // Create and add a watcher to watch plug-in registry changes
            EffectWatcher fxWatcher = new EffectWatcher();
            _watcherService.AddWatcher(fxWatcher);

            return Error.NoError;
        }

        public override Error ShutDown()
        {
            return Error.NoError;
        }
    }
}
