/*
 * Holds the export settings in a ValuePropertyBag named ExportSettings: target file name, video
 * and audio target folders, autonaming, four post-export trigger flags and the last export result.
 * The constructor works out default folders and builds the bag. The video folder comes from the
 * user's Videos folder through SHGetFolderPath and the audio folder from the Music folder. Either
 * one falls back to the root of the system drive when FileUtil rejects it. After the bag is
 * assigned to PropertyBag, both folder settings are checked again. Each property reads its bag
 * entry by a string id, and the setters raise PropertyChanged only when the value changes.
 * TempFilePath is kept outside the bag.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Braveren.NGStudio.EditorComponents.Export.ExportControlPanel
{
    /// <summary>
    /// Export PaneBase
    /// </summary>
    public class ExportControlPanelModel : InspectorControlPanelModel, IExportControlPanelModel
    {
        #region dll imports
        /// <summary>
        /// The shell API returns an HRESULT, which is 0 on success, and writes the folder into the
        /// StringBuilder. The buffer must hold at least MAX_PATH (260) characters, and the folder
        /// argument is a CSIDL value.
        /// </summary>
        [DllImport("shfolder.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetFolderPath(IntPtr owner, int folder, IntPtr token, int flags, System.Text.StringBuilder path);
        #endregion

        #region IExportPaneModel members

        /// <summary>
        /// public property
        /// </summary>
        public override Guid Id
        {
            // A fixed GUID that identifies this panel model.
            get { return _guid; }
        }
        #endregion

        #region Properties 

        public bool EnableAutonaming
        {
            get
            {
                // Returns false when the bag has no entry for this id, for example before
                // PropertyBag is assigned.
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_enableAutonamingId);
                return (null == v) ? false : v.Value;
            }

            set
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_enableAutonamingId);
                // The setter expects the entry to exist and compares first, so writing the current
                // value raises no event.
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("EnableAutonaming");
                }
            }
        }

        /// <summary>
        /// Uses the same read-default-false and compare-then-notify pattern as EnableAutonaming, as
        /// do the other three trigger flags.
        /// </summary>
        public bool TriggerAddToDatabase
        {
            get
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerAddToDatabaseId);
                return (null == v) ? false : v.Value;
            }

            set
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerAddToDatabaseId);
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("TriggerAddToDatabase");
                }
            }
        }

        public bool TriggerOpenResultFolder
        {
            get
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerOpenResultFolderId);
                return (null == v) ? false : v.Value;
            }

            set
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerOpenResultFolderId);
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("TriggerOpenResultFolder");
                }
            }
        }

        public bool TriggerPCShutdown
        {
            get
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerPCShutdownId);
                return (null == v) ? false : v.Value;
            }

            set
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerPCShutdownId);
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("TriggerPCShutdown");
                }
            }
        }

        public bool TriggerAcousticNotification
        {
            get
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerAcousticNotificationId);
                return (null == v) ? false : v.Value;
            }

            set
            {
                ValuePropertyBool v = GetBagProperty<ValuePropertyBool>(_traggerAcousticNotificationId);
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("TriggerAcousticNotification");
                }
            }
        }

        public string TargetFilePath
        {
            get
            {
                // A missing entry yields an empty string rather than null; the bag's default is
                // Default.dat.
                ValuePropertyString v = GetBagProperty<ValuePropertyString>(_targetFilePathId);

                if (null != v)
                {
                    return v.Value;
                }
                return string.Empty;
            }
            set
            {
                ValuePropertyString v = GetBagProperty<ValuePropertyString>(_targetFilePathId);
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("TargetFilePath");
                }
            }
        }


        /// <summary>
        /// Kept only in this field, so it is not part of ExportSettings and starts as null.
        /// </summary>
        private string _tempFilePath = null;

        public string TempFilePath
        {
            get
            {
                return _tempFilePath;
            }
            set
            {
                if (_tempFilePath != value)
                {
                    _tempFilePath = value;
                    OnPropertyChanged("TempFilePath");
                }
            }
        }

        /// <summary>
        /// Its default is the video folder computed in the constructor.
        /// </summary>
        public string TargetVideoFolderPath
        {
            get
            {
                ValuePropertyString v = GetBagProperty<ValuePropertyString>(_targetVideoFolderPathId);

                if (null != v)
                {
                    return v.Value;
                }
                return string.Empty;
            }
            set
            {
                ValuePropertyString v = GetBagProperty<ValuePropertyString>(_targetVideoFolderPathId);
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("TargetVideoFolderPath");
                }
            }
        }

        public string TargetAudioFolderPath
        {
            get
            {
                ValuePropertyString v = GetBagProperty<ValuePropertyString>(_targetAudioFolderPathId);

                if (null != v)
                {
                    return v.Value;
                }
                return string.Empty;
            }
            set
            {
                ValuePropertyString v = GetBagProperty<ValuePropertyString>(_targetAudioFolderPathId);
                if (v.Value != value)
                {
                    v.Value = value;
                    OnPropertyChanged("TargetAudioFolderPath");
                }
            }
        }

        public ExportResult LastExportResult
        {
            get
            {
                // The bag stores an item index, which is cast straight to ExportResult. Index i
                // must therefore equal the enum's numeric value, and the constructor adds one item
                // per enum value in ascending order.
                ValuePropertyItemList v = GetBagProperty<ValuePropertyItemList>(_lastExportResultId);
                if (null != v)
                {
                    return (ExportResult)v.SelectedItem;
                }
                // With no bag entry, the result defaults to ExportResult.File.
                return ExportResult.File;
            }
            set
            {
                ValuePropertyItemList v = GetBagProperty<ValuePropertyItemList>(_lastExportResultId);
                // The comparison and the write use the enum's integer value as the item index.
                if (v.SelectedItem != (int)value)
                {
                    v.SelectedItem = (int)value;
                    OnPropertyChanged("LastExportResult");
                }
            }
        }

        #endregion

        #region private data
        /// <summary>
        /// Lookup keys for the bag entries; each must match the id passed to AddProperty in the
        /// constructor.
        /// </summary>
        private readonly string _lastExportResultId = "last_export_result";
        private readonly string _targetFilePathId = "target_file_path";
        private readonly string _targetVideoFolderPathId = "target_video_folder_path";
        private readonly string _targetAudioFolderPathId = "target_audio_folder_path";
        private readonly string _enableAutonamingId = "enable_autonaming_id";
        private readonly string _traggerAcousticNotificationId = "trigger_acoustic_notification";
        private readonly string _traggerPCShutdownId = "trigger_pc_shutdown";
        private readonly string _traggerOpenResultFolderId = "trigger_open_result_folder";
        private readonly string _traggerAddToDatabaseId = "trigger_add_to_database";
        private readonly Guid _guid = new Guid("{C169F325-6368-4B56-8A5A-D83F22D1CDC1}");
        #endregion

        #region IModel members

        /// <summary>
        /// Gets a string that represents the description of the object
        /// </summary>
        public string Description
        {
            get
            {
                return "Export control panel";
            }
        }     
        #endregion

        #region Create

        public ExportControlPanelModel()
        {
            /// The default video path goes onto the 1st internal hard drive            
            string systemFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // 600 characters is more than the MAX_PATH buffer SHGetFolderPath needs.
            StringBuilder userVideoPath = new StringBuilder(600);
            // Despite its name, this receives the user's Videos folder.
            string myDocumentsPath = string.Empty;
            // SpecialFolder values are the shell CSIDL numbers, so the cast gives CSIDL_MYVIDEO;
            // flags 0 asks for the current path rather than the default one.
            int retVal = SHGetFolderPath(IntPtr.Zero, (int)Environment.SpecialFolder.MyVideos, IntPtr.Zero, 0, userVideoPath);
            // If the call fails, the path stays empty and the fallback below decides it.
            if (0 == retVal)
            {
                myDocumentsPath = userVideoPath.ToString();
            }

            // If FileUtil.IsDrivePathValid rejects it, the root of the system folder's drive is
            // used; for example, C:\Windows\system32 gives C:\.
            if (!FileUtil.IsDrivePathValid(myDocumentsPath))
            {
                myDocumentsPath = Path.GetPathRoot(systemFolderPath);
            }

            /// The default audio path goes onto the 1st internal hard drive
            string myMusicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            // The Music folder gets the same system-drive-root fallback as the video folder.
            if (!FileUtil.IsDrivePathValid(myMusicPath))
            {
                myMusicPath = Path.GetPathRoot(systemFolderPath);
            }
            ValuePropertyBag exportSettings = new ValuePropertyBag();
            exportSettings.Name = "ExportSettings";
            // Default target file name Default.dat; the later constructor arguments are
            // framework-specific.
            exportSettings.AddProperty(new ValuePropertyString(_targetFilePathId, "Traget File Name","Hint", "Default.dat", true, true, false, false, "defaultfolderpath"));       
            exportSettings.AddProperty(new ValuePropertyBool(_enableAutonamingId, "Autonaming Id", "Hint", false, true));
            exportSettings.AddProperty(new ValuePropertyBool(_traggerAcousticNotificationId, "Trigger acoustic notification", "Hint", false, true));
            exportSettings.AddProperty(new ValuePropertyBool(_traggerAddToDatabaseId, "Trigger add to database", "Hint", false, true));
            exportSettings.AddProperty(new ValuePropertyBool(_traggerOpenResultFolderId, "Trigger aopen result folder", false, true));
            exportSettings.AddProperty(new ValuePropertyBool(_traggerPCShutdownId, "Trigger PC shutdown", "Hint", false, true));
            exportSettings.AddProperty(new ValuePropertyString(_targetVideoFolderPathId, "Traget Video Folder Directory", "Hint", myDocumentsPath, true, true, false, false, "defaultfolderpath"));
            exportSettings.AddProperty(new ValuePropertyString(_targetAudioFolderPathId, "Traget Audio Folder Directory", "Hint", myMusicPath, true, true, false, false, "defaultfolderpath"));

            ValuePropertyItemList lastExportResult = new ValuePropertyItemList(_lastExportResultId, "Export Result", "Hint", true, true);
            // Enum.GetValues returns the values in ascending order, so item positions line up with
            // ExportResult values when these run from 0 without gaps.
            foreach (ExportResult res in System.Enum.GetValues(typeof(ExportResult)))
            {
                // Each item gets the enum member's display string from its type converter.
                lastExportResult.AddItem(TypeDescriptor.GetConverter(res).ConvertToString(res));
            }
            lastExportResult.SelectedItem = 0; // defaults to ExportResult.File
            exportSettings.AddProperty(lastExportResult);
            // The property getters only find their entries from this point on, so the checks below
            // must come after it.
            PropertyBag = exportSettings;

            /// We need to check whether the paths are really existing
            try
            {
                // Resets an empty, relative or missing folder to the computed default; the setter
                // raises PropertyChanged only when the value actually differs. An IOException
                // during these checks is swallowed and the values are left as they are.
                if (string.IsNullOrEmpty(TargetVideoFolderPath) || !Path.IsPathRooted(TargetVideoFolderPath) || !Directory.Exists(TargetVideoFolderPath))
                {
                    TargetVideoFolderPath = myDocumentsPath;
                }

                if (string.IsNullOrEmpty(TargetAudioFolderPath) || !Path.IsPathRooted(TargetAudioFolderPath) || !Directory.Exists(TargetAudioFolderPath))
                {
                    TargetAudioFolderPath = myMusicPath;
                }
            }
            catch (System.IO.IOException)
            { 
            } 
        }
        #endregion
        public override bool Shutdown()
        {
            // Applies pending changes before the base shutdown and returns the base result.
            ApplyChanges();

            return base.Shutdown();
        }
    }
}
