/*
 * View model for a first-run screen. Its two checkboxes choose whether the user's own media
 * folders and the public media folders are added to the "watchfolders" asset watcher. Its commands
 * forward to commands registered elsewhere: the guided tour, the online training, the importer,
 * and the control panel's "Watch folders" page. SetWatchFolderSettings writes the checkbox choices
 * into the watcher. GetWatchFolderSettings reads the watcher's folders back into the checkboxes.
 * StartStudio applies the choices, starts the watcher, loads a sample movie and records in
 * settings that the first-run screen has been passed.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;


using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetWatcherService;
using System.Windows;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.HelpTools
{
    /// <summary>
    /// "Controller logic" for FirstTimeUsageControl.
    /// </summary>
    public class FirstTimeUsageModel : Model
    {
        #region ModelProperty definitions

        #region UsePublicMedia

        /// <summary>
        /// Checked by default, so a first run watches the public folders unless the user opts out.
        /// </summary>
        private bool _usePublicMedia = true;

        public bool UsePublicMedia
        {
            get
            {
                return _usePublicMedia;
            }
            set
            {
                // Notifies only on a real change, so GetWatchFolderSettings can assign the same
                // value again without raising PropertyChanged.
                if (_usePublicMedia != value)
                {
                    _usePublicMedia = value;
                    OnPropertyChanged("UsePublicMedia");
                }
            }
        }

        #endregion UsePublicMedia

        #region UseCurrentUserMedia

        private bool _useCurrentUserMedia = true;

        public bool UseCurrentUserMedia
        {
            get
            {
                return _useCurrentUserMedia;
            }
            set
            {
                if (_useCurrentUserMedia != value)
                {
                    _useCurrentUserMedia = value;
                    OnPropertyChanged("UseCurrentUserMedia");
                }
            }
        }

        #endregion UseCurrentUserMedia

        #endregion ModelProperty definitions

        #region public interface

        #region ModelCommands
        public ModelCommand SetCustomWatchFolder { get; private set; }
        public ModelCommand StartImporter { get; private set; }
        public ModelCommand StartGuidedTour { get; private set; }
        public ModelCommand StartGuidedTourOnline { get; private set; }
        public ModelCommand StartStudio { get; private set; }
        #endregion ModelCommands

        /// <summary>
        /// Each command wraps one private Execute method, and its parameter is ignored by all of
        /// them.
        /// </summary>
        public FirstTimeUsageModel()
        {

            SetCustomWatchFolder = new ModelCommand(new ModelCommandExecute(ExecuteSetCustomWatchFolder));
            StartImporter = new ModelCommand(new ModelCommandExecute(ExecuteStartImporter));
            StartGuidedTour = new ModelCommand(new ModelCommandExecute(ExecuteStartGuidedTour));
            StartGuidedTourOnline = new ModelCommand(new ModelCommandExecute(ExecuteStartGuidedTourOnline));
            StartStudio = new ModelCommand(new ModelCommandExecute(ExecuteStartStudio));
        }

        private void ExecuteStartGuidedTour(object parameter)
        {
            // Resolves the command by name at run time. If no such command is active, the click
            // does nothing.
            System.Windows.Input.ICommand myCmd = Braveren.AppFramework.WPF.CommandRegistry.GetActiveModelCommand("HelpTools.ShowGuidedTour");

            if (myCmd != null)
            {
                myCmd.Execute(null);
            }
        }
        private void ExecuteStartGuidedTourOnline(object parameter)
        {
            System.Windows.Input.ICommand myCmd = Braveren.AppFramework.WPF.CommandRegistry.GetActiveModelCommand("HelpTools.ShowOnlineTraining");

            if (myCmd != null)
            {
                myCmd.Execute(null);
            }
        }


        /// <summary>
        /// The current choices are written to the watcher without starting it. The control panel
        /// then opens on its "Watch folders" page. Afterwards the checkboxes are refreshed from the
        /// watcher's folder list, so they reflect whatever the user left there.
        /// </summary>
        private void ExecuteSetCustomWatchFolder(object parameter)
        {
            SetWatchFolderSettings(false);

            ICommand myCmd = CommandRegistry.GetActiveModelCommand("ControlPanel.ShowControlPanel");

            if (myCmd != null)
            {
                myCmd.Execute("Watch folders");
            }

            GetWatchFolderSettings();
        }

        private void ExecuteStartImporter(object parameter)
        {
            DoStartImporter();
        }

        private void ExecuteStartStudio(object parameter)
        {
            ISettings pSettings;
            pSettings = PublicInterface.Get<ISettings>();

            IProjectSettingsInspectorControlPanelModel myCmd = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            // passCount starts at 0 on every call, so the value written below is always 1.
            uint passCount = 0;
            myCmd.IsHighDefinition = false;
            myCmd.ApplyChanges();

            // Unlike ExecuteSetCustomWatchFolder, this call passes true, so the watcher is
            // restarted after its folders are saved.
            SetWatchFolderSettings(true);

            System.Windows.Input.ICommand myCmdHelpTools = Braveren.AppFramework.WPF.CommandRegistry.GetActiveModelCommand("HelpTools.ShowLoadSampleMovie");
            if (myCmdHelpTools != null)
            {
                myCmdHelpTools.Execute("The-Sky-is-the-Limit.Movie.AXP");
            }

            System.Windows.Input.ICommand myCmdHelpToolsSmartCheck = Braveren.AppFramework.WPF.CommandRegistry.GetActiveModelCommand("HelpTools.AutoSmartMessageCheck");
            if (myCmdHelpToolsSmartCheck != null)
            {
                myCmdHelpToolsSmartCheck.Execute(null);
            }

            if (pSettings != null)
            {
                pSettings.WriteSettingUInt("Desktop", "FTUAgain", ++passCount);
            }
        }

        private void DoStartImporter()
        {
            // Runs the importer through its remote command name, and only if that command reports
            // it can execute.
            RemoteModelCommand importerCommand = new RemoteModelCommand();
            importerCommand.RemoteCommandName = "Import.General";

            if (importerCommand.CanExecute(null))
            {
                importerCommand.Execute(null);
            }
        }

        private void SetWatchFolderSettings(bool bStartWatcher)
        {
            IAssetWatcherService watcherService = PublicInterface.Get<IAssetWatcherService>();
            ISettings pSettings = Braveren.AppFramework.PublicInterface.Get<ISettings>();

            // Everything below applies only to the watcher named "watchfolders". If there is no
            // such watcher, the method changes nothing.
            Braveren.TaltaNia.AssetWatcherService.IFolderWatcher watcher = watcherService.Watchers.OfType<IFolderWatcher>()
                .Where(w => w.Name == "watchfolders").FirstOrDefault();

            if (watcher != null)
            {
                watcher.TrackedEvents = FolderWatcherEvents.All;

                List<System.Tuple<string, FolderWatcherOptions>> lstPaths = new List<System.Tuple<string, FolderWatcherOptions>>();

                // Video and picture folders are watched recursively. Music folders use None
                // instead of Recursive, so only their top level is watched.
                if (UseCurrentUserMedia)
                {
                    lstPaths.Add(new System.Tuple<string, FolderWatcherOptions>
                            (RestoreSymbolicPath(pSettings, "?{UserVideo}"),
                            FolderWatcherOptions.Recursive | FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess));

                    lstPaths.Add(new System.Tuple<string, FolderWatcherOptions>
                            (RestoreSymbolicPath(pSettings, "?{UserMusic}"),
                            FolderWatcherOptions.None | FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess));

                    lstPaths.Add(new System.Tuple<string, FolderWatcherOptions>
                            (RestoreSymbolicPath(pSettings, "?{UserPictures}"),
                            FolderWatcherOptions.Recursive | FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess));
                }

                // The public folders carry NotifyAllUsers in addition to the flags used for the
                // user's own folders.
                if (UsePublicMedia)
                {
                    lstPaths.Add(new System.Tuple<string, FolderWatcherOptions>
                            ((RestoreSymbolicPath(pSettings, "?{AllVideo}")),
                            FolderWatcherOptions.Recursive | FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess | FolderWatcherOptions.NotifyAllUsers));

                    lstPaths.Add(new System.Tuple<string, FolderWatcherOptions>
                            ((RestoreSymbolicPath(pSettings, "?{AllPictures}")),
                            FolderWatcherOptions.Recursive | FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess | FolderWatcherOptions.NotifyAllUsers));

                    lstPaths.Add(new System.Tuple<string, FolderWatcherOptions>
                            ((RestoreSymbolicPath(pSettings, "?{AllMusic}")),
                            FolderWatcherOptions.None | FolderWatcherOptions.NotifyHomeDescendants | FolderWatcherOptions.NotifyOtherProcess | FolderWatcherOptions.NotifyAllUsers));
                }

                // Adds a folder only if no existing folder has exactly the same path string, so
                // repeated calls add no duplicates. Unchecking a box does not remove folders that
                // are already present.
                foreach (var s in lstPaths.Where(nf => watcher.Folders.Where(f => f.Path == nf.Item1).Count() == 0))
                {
                    watcher.AddFolder(s.Item1, s.Item2);
                }

                // The folder list is saved, then the watcher is stopped. It is started again only
                // when bStartWatcher is true.
                watcher.WriteFoldersToStorage();
                watcher.Stop();

                if (bStartWatcher)
                {
                    watcher.Start(Braveren.TaltaNia.AssetWatcherService.AssetWatcherStartupMode.Normal);
                }
            }
        }

        /// <summary>
        /// Returns false when the symbolic path cannot be expanded. Otherwise it turns forward
        /// slashes into backslashes so the result can be compared with stored folder paths, for
        /// example "C:/Media/Video" becomes "C:\Media\Video".
        /// </summary>
        private static bool RestoreSymbolicPath(ISettings settings, string symPath, out string dir)
        {
            dir = settings.ExpandSymbolicPath(symPath);

            if (dir == null)
            {
                return false;
            }

            dir = dir.Replace('/', '\\');

            return true;
        }

        /// <summary>
        /// Same expansion as above, but it returns null instead of false when the path cannot be
        /// expanded.
        /// </summary>
        private static string RestoreSymbolicPath(ISettings settings, string symPath)
        {
            string dir = settings.ExpandSymbolicPath(symPath);
            if (dir != null)
            {
                dir = dir.Replace('/', '\\');
            }
            return dir;
        }

        private void GetWatchFolderSettings()
        {
            IAssetWatcherService watcherService = PublicInterface.Get<IAssetWatcherService>();
            ISettings pSettings = Braveren.AppFramework.PublicInterface.Get<ISettings>();
            bool bUserVideoAvailable = false;
            bool bUserMusicAvailable = false;
            bool bUserPicturesAvailable = false;
            bool bPublicVideoAvailable = false;
            bool bPublicMusicAvailable = false;
            bool bPublicPicturesAvailable = false;

            Braveren.TaltaNia.AssetWatcherService.IFolderWatcher watcher = watcherService.Watchers.OfType<IFolderWatcher>()
                .Where(w => w.Name == "watchfolders").FirstOrDefault();

            if (watcher != null)
            {
                watcher.TrackedEvents = FolderWatcherEvents.All;

                // All six symbolic paths are expanded again for each watched folder. A flag is set
                // when the folder's path is exactly equal to one of them.
                foreach (Braveren.TaltaNia.AssetWatcherService.WatchFolder folder in watcher.Folders)
                {
                    string dir;
                    if (RestoreSymbolicPath(pSettings, "?{UserVideo}", out dir))
                    {
                        if (folder.Path == dir) bUserVideoAvailable = true;
                    }

                    if (RestoreSymbolicPath(pSettings, "?{UserPictures}", out dir))
                    {
                        if (folder.Path == dir) bUserPicturesAvailable = true;
                    }
                    if (RestoreSymbolicPath(pSettings, "?{UserMusic}", out dir))
                    {
                        if (folder.Path == dir) bUserMusicAvailable = true;
                    }

                    if (RestoreSymbolicPath(pSettings, "?{AllVideo}", out dir))
                    {
                        if (folder.Path == dir) bPublicVideoAvailable = true;
                    }
                    if (RestoreSymbolicPath(pSettings, "?{AllMusic}", out dir))
                    {
                        if (folder.Path == dir) bPublicMusicAvailable = true;
                    }

                    if (RestoreSymbolicPath(pSettings, "?{AllPictures}", out dir))
                    {
                        if (folder.Path == dir) bPublicPicturesAvailable = true;
                    }
                }

                // A checkbox is checked only when all three of its folders are watched. For
                // example, if user video and pictures are watched but user music is not,
                // UseCurrentUserMedia becomes false. If the watcher is missing, both checkboxes
                // keep their values.
                UseCurrentUserMedia = (bUserVideoAvailable && bUserMusicAvailable && bUserPicturesAvailable) ? true : false;
                UsePublicMedia = (bPublicVideoAvailable && bPublicMusicAvailable && bPublicPicturesAvailable) ? true : false;
            }
        }
        #endregion
    }
}
