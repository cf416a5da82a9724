/*
 * Keeps the importer's settings page as a property bag of folder paths and item-list choices, and
 * exposes each entry as a typed property that reads and writes the bag by its string id. The
 * constructor builds every entry with defaults taken from the user's shell folders, attaches two
 * change handlers, and assigns the finished bag to PropertyBag. The handlers keep tooltips on the
 * folder entries current and show each subfolder text entry only when its type list sits at index
 * 1. After the bag is in place, the constructor replaces unusable video, audio and image folders,
 * publishes the instance and sets _isCreated. OnActivate adds tooltips once, ResetTargetSettings
 * restores most target entries, and Shutdown applies changes before the base shutdown.
 */
using System;
using System.IO;
using System.Text;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.Api.CyriRel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.NGStudio.ElromexTools;
using Desktop;

using SHFolder;

namespace DesktopNS
{
    /// <summary>
    /// Builds on InspectorControlPanelModel for GetBagProperty, PropertyBag, OnPropertyChanged,
    /// ApplyChanges and Shutdown; the path and list properties below are only views over the bag
    /// and keep no values of their own.
    /// </summary>
    internal class ImporterControlPanelModel : InspectorControlPanelModel, IImporterControlPanelModel
    {
        // Model members
        private static string ValuePropertyHeaderId = "ValuePropertyHeader";
        /// <summary>
        /// Ids of the header label and description text added at the top of the page; both are
        /// display-only entries with no typed accessor.
        /// </summary>
        private static string ValuePropertyTextId = "ValuePropertyText";

        /// <summary>
        /// Bag ids for every setting. Typed properties, change handlers, Activate and ResetSetting
        /// all look entries up by these exact strings, so each one must match the id passed to the
        /// matching constructor call.
        /// </summary>
        private static readonly string _targetVideoPathId = "target_video_path";
        private static readonly string _targetAudioPathId = "target_audio_path";
        private static readonly string _targetImagePathId = "target_image_path";
        private static readonly string _targetProjectPathId = "target_procect_path";
        private static readonly string _targetVideoSubfolderPathId = "target_video_subfolder_path";
        private static readonly string _targetAudioSubfolderPathId = "target_audio_subfolder_path";
        private static readonly string _targetImageSubfolderPathId = "target_image_subfolder_path";
        private static readonly string _targetProjectSubfolderPathId = "target_procect_subfolder_path";
        private static readonly string _targetVideoSubfolderTypeId = "target_video_subfolder_type";
        private static readonly string _targetAudioSubfolderTypeId = "target_audio_subfolder_type";
        private static readonly string _targetImageSubfolderTypeId = "target_image_subfolder_type";
        private static readonly string _targetProjectSubfolderTypeId = "target_procect_subfolder_type";
        private static readonly string _stopMotionImportModeId = "stopMotion_ImportMode";
        private static readonly string _sceneDetectionMethodId = "capture_scenedetect_method";
        private static readonly string _itemAssetType = "item_asset_type";
        private static readonly string _snapshotFolderId = "SnapshotFolder";
        private static readonly string _snapshotFormatId = "SnapshotFormat";
        /// <summary>
        /// Fixed identity returned by the Id override below.
        /// </summary>
        private static readonly Guid _guid = new Guid("{A1960396-AD7E-407e-ADA8-9B2133098EDD}");

        public override Guid Id
        {
            get { return _guid; }
        }


        /// <summary>
        /// The getter falls back to an empty string when the bag has no entry for the id. The
        /// setter dereferences the entry directly, so it expects the constructor's bag. The
        /// notification carries the bag id, not the property name, so listeners see
        /// "target_video_path" here rather than "TargetVideoPath".
        /// </summary>
        public string TargetVideoPath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetVideoPathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetVideoPathId);
                // Only a real change is written and announced, so assigning the current text
                // raises no event.
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetVideoPathId);
                }
            }
        }

        /// <summary>
        /// Trims before comparing, so "  Clips  " is stored as "Clips" and counts as equal to an
        /// existing "Clips", raising nothing. A null value throws from Trim before the bag is
        /// touched.
        /// </summary>
        public string TargetVideoSubfolderPath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetVideoSubfolderPathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetVideoSubfolderPathId);
                value = value.Trim();
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetVideoSubfolderPathId);
                }
            }
        }

        /// <summary>
        /// Same read, compare and notify pattern as the video folder, without trimming.
        /// </summary>
        public string TargetAudioPath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetAudioPathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetAudioPathId);
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetAudioPathId);
                }
            }
        }

        /// <summary>
        /// Trims like the video subfolder path, so a null value throws here as well.
        /// </summary>
        public string TargetAudioSubfolderPath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetAudioSubfolderPathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetAudioSubfolderPathId);
                value = value.Trim();
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetAudioSubfolderPathId);
                }
            }
        }

        /// <summary>
        /// Untrimmed folder path for images, notified under its bag id.
        /// </summary>
        public string TargetImagePath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetImagePathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetImagePathId);
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetImagePathId);
                }
            }
        }

        /// <summary>
        /// Trimmed like the other subfolder paths; whitespace-only input becomes an empty string.
        /// </summary>
        public string TargetImageSubfolderPath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetImageSubfolderPathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetImageSubfolderPathId);
                value = value.Trim();
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetImageSubfolderPathId);
                }
            }
        }

        /// <summary>
        /// Project folder path, untrimmed. The constructor's validation block does not check this
        /// one.
        /// </summary>
        public string TargetProjectPath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetProjectPathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetProjectPathId);
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetProjectPathId);
                }
            }
        }

        /// <summary>
        /// Trimmed project subfolder path, notified under its bag id.
        /// </summary>
        public string TargetProjectSubfolderPath
        {
            get { ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetProjectSubfolderPathId); return p != null ? p.Value : string.Empty; }
            set
            {
                ValuePropertyString p = base.GetBagProperty<ValuePropertyString>(_targetProjectSubfolderPathId);
                value = value.Trim();
                if (p.Value != value)
                {
                    p.Value = value;
                    OnPropertyChanged(_targetProjectSubfolderPathId);
                }
            }
        }

        /// <summary>
        /// Converts between the enum and the list index with a plain int cast. This only lines up
        /// because the constructor adds one item per Enum.GetValues entry, in value order, so the
        /// mapping holds while SubfolderType's values run 0, 1, 2 and so on. A missing entry reads
        /// as default(SubfolderType).
        /// </summary>
        public SubfolderType TargetVideoSubfolderType
        {
            get { ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetVideoSubfolderTypeId); return p != null ? (SubfolderType)p.SelectedItem : default(SubfolderType); }
            set
            {
                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetVideoSubfolderTypeId);
                if (p.SelectedItem != (int)value)
                {
                    p.SelectedItem = (int)value;
                    OnPropertyChanged(_targetVideoSubfolderTypeId);
                }

            }
        }

        /// <summary>
        /// Same cast-based mapping as the video subfolder type; the value is compared as an int
        /// before writing.
        /// </summary>
        public SubfolderType TargetImageSubfolderType
        {
            get { ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetImageSubfolderTypeId); return p != null ? (SubfolderType)p.SelectedItem : default(SubfolderType); }
            set
            {

                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetImageSubfolderTypeId);
                if (p.SelectedItem != (int)value)
                {
                    p.SelectedItem = (int)value;
                    OnPropertyChanged(_targetImageSubfolderTypeId);
                }

            }
        }

        /// <summary>
        /// Audio subfolder type, using the same index cast and change check.
        /// </summary>
        public SubfolderType TargetAudioSubfolderType
        {
            get { ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetAudioSubfolderTypeId); return p != null ? (SubfolderType)p.SelectedItem : default(SubfolderType); }
            set
            {
                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetAudioSubfolderTypeId);
                if (p.SelectedItem != (int)value)
                {
                    p.SelectedItem = (int)value;
                    OnPropertyChanged(_targetAudioSubfolderTypeId);
                }
            }
        }

        /// <summary>
        /// Project subfolder type; its list drives visibility of the project subfolder path through
        /// ItemFolderTypeChanging.
        /// </summary>
        public SubfolderType TargetProjectSubfolderType
        {
            get { ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetProjectSubfolderTypeId); return p != null ? (SubfolderType)p.SelectedItem : default(SubfolderType); }
            set
            {

                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_targetProjectSubfolderTypeId);
                if (p.SelectedItem != (int)value)
                {
                    p.SelectedItem = (int)value;
                    OnPropertyChanged(_targetProjectSubfolderTypeId);
                }

            }
        }

        /// <summary>
        /// The constructor adds this list only when _pixie reports XSSceneDetection. Without it the
        /// getter returns default(SceneDetectMethod), while the setter still expects the entry to
        /// exist.
        /// </summary>
        public SceneDetectMethod SceneDetectMethod
        {
            get { ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_sceneDetectionMethodId); return p != null ? (SceneDetectMethod)p.SelectedItem : default(SceneDetectMethod); }
            set
            {

                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_sceneDetectionMethodId);
                if (p.SelectedItem != (int)value)
                {
                    p.SelectedItem = (int)value;
                    OnPropertyChanged(_sceneDetectionMethodId);
                }
            }
        }

        /// <summary>
        /// The constructor always adds this list, so both accessors find an entry. Its index maps
        /// to ImportItemAssetType by a plain cast.
        /// </summary>
        public ImportItemAssetType ItemAssetType
        {
            get { ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_itemAssetType); return p != null ? (ImportItemAssetType)p.SelectedItem : default(ImportItemAssetType); }
            set
            {

                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_itemAssetType);
                if (p.SelectedItem != (int)value)
                {
                    p.SelectedItem = (int)value;
                    OnPropertyChanged(_itemAssetType);
                }
            }
        }
        /// <summary>
        /// Present only when _pixie reports HwStopMotion; otherwise the getter returns
        /// default(StopMotionImportMode).
        /// </summary>
        public StopMotionImportMode StopMotionImportMode
        {
            get { ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_stopMotionImportModeId); return p != null ? (StopMotionImportMode)p.SelectedItem : default(StopMotionImportMode); }
            set
            {
                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_stopMotionImportModeId);
                if (p.SelectedItem != (int)value)
                {
                    p.SelectedItem = (int)value;
                    OnPropertyChanged(_stopMotionImportModeId);
                }
            }
        }

        /// <summary>
        /// Feature query handler fetched once in the constructor. It may be null, and it is used
        /// only there to decide whether the scene detection and stop motion lists are added.
        /// </summary>
        private IPixieHandler _pixie;

        /// <summary>
        /// Reading this getter creates the snapshot folder on disk if it does not exist. The
        /// setter compares against the stored value, so assigning a value does not create the
        /// folder that was configured before.
        /// </summary>
        public string SnapshotPath
        {
            // Reads the bag entry with no null fallback, unlike the path properties above.
            get
            {
                string path = base.GetBagProperty<ValuePropertyString>(_snapshotFolderId).Value;
                // Directory.CreateDirectory also creates any missing parent folders. IO and access
                // errors are swallowed, so the path is returned even when the folder still does
                // not exist.
                if (!Directory.Exists(path))
                {
                    try { Directory.CreateDirectory(path); }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
                return path;
            }
            set
            {
                // Notifies under "TimelineSnapshotFolder", not under the bag id "SnapshotFolder",
                // so listeners must watch that name.
                if (base.GetBagProperty<ValuePropertyString>(_snapshotFolderId).Value != value)
                {
                    base.GetBagProperty<ValuePropertyString>(_snapshotFolderId).Value = value;
                    OnPropertyChanged("TimelineSnapshotFolder");
                }
            }
        }

        public string SnapshotFileDefaultName
        {
            // Localized on every read, so it follows the current string table rather than a cached
            // value.
            get { return StringTranslator.GetString("Desktop.NewSnapshotName"); }
        }

        public string SnapshotFormat
        {
            get
            {
                // The list holds raw enum names added in value order, so the selected index cast
                // back to SnapshotFormats gives the matching name. For example, index 0 yields the
                // name of the member whose value is 0. Enum.GetName returns null for an index with
                // no member of that value.
                ValuePropertyItemList p = base.GetBagProperty<ValuePropertyItemList>(_snapshotFormatId);
                string defaultValue = System.Enum.GetName(typeof(SnapshotFormats), default(SnapshotFormats));
                string value = System.Enum.GetName(typeof(SnapshotFormats), (SnapshotFormats)p.SelectedItem);
                return p != null ? value : defaultValue;
            }
        }

        /// <summary>
        /// Fixed extension for 3D snapshots; nothing in this class changes it.
        /// </summary>
        private string _shapshot3Dformat = "jps";
        public string Snapshot3DFormat
        {
            get { return _shapshot3Dformat; }
        }

        /// <summary>
        /// _isCreated stays false for the whole constructor and is passed to SetToolTip by
        /// ItemFolderChanging, so the tooltip calls made during setup differ from later edits.
        /// _isActivated limits Activate to one run.
        /// </summary>
        private bool _isCreated;
        private bool _isActivated;

        public ImporterControlPanelModel()
        {
            // Entries are collected here and the bag is assigned to PropertyBag only after all of
            // them exist. The typed properties are used only after that assignment.
            ValuePropertyBag bag = new ValuePropertyBag();
            bag.Name = "ImportSettings";

            // The result is null-checked before each use below.
            _pixie = PublicInterface.Get<IPixieHandler>();

            // Use system root, usually C: or D:, to avoid access denied issues to removable drives

            string systemRoot = Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            // Path.GetPathRoot trims the system folder to its drive root, for example
            // C:\Windows\System32 becomes C:\. That root is the fallback for every default folder
            // that fails FileUtil.IsDrivePathValid.
            systemRoot = Path.GetPathRoot(systemRoot);

            // Default video path is taken from the shell. Environment.GetFolderPath() on WPF returns with double space 
            // if user name contains double space character (K2129875).
            StringBuilder stringPath = new StringBuilder(600);
            string desktopPath = string.Empty;

            // A zero return (S_OK) means the buffer holds the path. On any other result
            // desktopPath stays empty, fails the validity check below and becomes systemRoot.
            if (SHFolder.SHFolder.SHGetFolderPath(IntPtr.Zero, // Default value
                                                14, // My Videos folder
                                                IntPtr.Zero, // Access token (current user = default)
                                                0, // Stable reference to folder = default
                                                stringPath) == 0)
            {
                desktopPath = stringPath.ToString();
            }

            desktopPath = FileUtil.IsDrivePathValid(desktopPath) ? desktopPath : systemRoot;

            // Music and picture defaults come from Environment.GetFolderPath and fall back to
            // systemRoot in the same way.
            string musicPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
            musicPath = FileUtil.IsDrivePathValid(musicPath) ? musicPath : systemRoot;

            string photoPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            photoPath = FileUtil.IsDrivePathValid(photoPath) ? photoPath : systemRoot;

            // project documents folder
            string braverenDocPath = StringTranslator.GetString("Desktop.DocumentsBraverenPath");
            // Appends the localized folder name to the user's Documents folder; the combined path
            // is validated like the others.
            braverenDocPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), braverenDocPath);
            braverenDocPath = FileUtil.IsDrivePathValid(braverenDocPath) ? braverenDocPath : systemRoot; ;

            #region setup settings page
            // setup settings page
            ValuePropertyNonSerializableLabel headerLabel = new ValuePropertyNonSerializableLabel(
                ValuePropertyHeaderId,
                string.Empty, string.Empty, string.Empty,   // name, shortName, description
                true, true, true,                     // readOnly,  userVisible, 
                typeof(Braveren.AppFramework.WPF.InspectorItemLabel).AssemblyQualifiedName);
            bag.Add(headerLabel);

            ValuePropertyNonSerializableString statusText = new ValuePropertyNonSerializableString(
                ValuePropertyTextId,
                string.Empty, string.Empty, StringTranslator.GetString("Desktop.Import.Description"),   // name, shortName, description
                true, true, true,          // readOnly, userVisible, showLabel, 
                false,                      // enableLineBreak
                typeof(global::Desktop.InspectorItemTextBlock).AssemblyQualifiedName,
                null);                      // conversionType
            bag.Add(statusText);

            string displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.VideoDirectory");
            // Each folder entry gets ItemFolderChanging as its change handler and is then passed
            // to it once directly. This sets its tooltip at construction even though no change has
            // happened, with _isCreated still false.
            ValuePropertyString textPath = new ValuePropertyString(_targetVideoPathId,
                displayName, displayName, desktopPath,
                true, true, false, false,
                "defaultfolderpath",
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.VideoSubfolderType");
            // One display string per SubfolderType value, produced by the enum's TypeConverter,
            // with index 0 selected so the list matches the cast used by the typed accessors.
            ValuePropertyItemList valueTimePath = new ValuePropertyItemList(_targetVideoSubfolderTypeId,
                displayName, displayName,
                true, true, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderTypeChanging));
            foreach (SubfolderType fst in Enum.GetValues(typeof(SubfolderType)))
                valueTimePath.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(fst).ConvertToString(fst));
            valueTimePath.SelectedItem = 0;
            bag.AddProperty(valueTimePath);

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.VideoSubfolder");
            textPath = new ValuePropertyString(_targetVideoSubfolderPathId,
                displayName, displayName, string.Empty,
                true, true, false, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            // Runs only after the subfolder path entry is in the bag, because
            // ItemFolderTypeChanging finds that entry through the list's Parent bag; calling it
            // earlier would find nothing. With index 0 selected, the path entry starts hidden.
            ItemFolderTypeChanging(valueTimePath, "SelectedItem");

            // Audio, image and project each repeat the same sequence: folder path, subfolder type
            // list, subfolder path, then a direct call to the type handler to set the initial
            // visibility.
            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.AudioDirectory");
            textPath = new ValuePropertyString(_targetAudioPathId,
                displayName, displayName, musicPath,
                true, true, false, false,
                "defaultfolderpath",
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.AudioSubfolderType");
            valueTimePath = new ValuePropertyItemList(_targetAudioSubfolderTypeId, displayName, displayName,
                true, true, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderTypeChanging));
            foreach (SubfolderType fst in Enum.GetValues(typeof(SubfolderType)))
                valueTimePath.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(fst).ConvertToString(fst));

            valueTimePath.SelectedItem = 0;
            bag.AddProperty(valueTimePath);

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.AudioSubfolder");
            textPath = new ValuePropertyString(_targetAudioSubfolderPathId,
                displayName, displayName, string.Empty,
                true, true, false, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            ItemFolderTypeChanging(valueTimePath, "SelectedItem");
            //=============================================================================
            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.ImageDirectory");
            textPath = new ValuePropertyString(_targetImagePathId,
                displayName, displayName,
                photoPath,
                true, true, false, false,
                "defaultfolderpath",
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.ImageSubfolderType");
            valueTimePath = new ValuePropertyItemList(_targetImageSubfolderTypeId,
                displayName, displayName,
                true, true, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderTypeChanging));
            foreach (SubfolderType fst in Enum.GetValues(typeof(SubfolderType)))
                valueTimePath.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(fst).ConvertToString(fst));
            valueTimePath.SelectedItem = 0;
            bag.AddProperty(valueTimePath);

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.ImageSubfolder");
            textPath = new ValuePropertyString(_targetImageSubfolderPathId,
                displayName, displayName, string.Empty,
                true, true, false, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            ItemFolderTypeChanging(valueTimePath, "SelectedItem");
            //=============================================================================

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.ProjectDirectory");
            textPath = new ValuePropertyString(_targetProjectPathId,
                displayName, displayName,
                braverenDocPath,
                true, true, false, false,
                "defaultfolderpath",
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.ProjectSubfolderType");
            valueTimePath = new ValuePropertyItemList(_targetProjectSubfolderTypeId,
                displayName, displayName,
                true, true, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderTypeChanging));
            foreach (SubfolderType fst in Enum.GetValues(typeof(SubfolderType)))
                valueTimePath.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(fst).ConvertToString(fst));
            valueTimePath.SelectedItem = 0;
            bag.AddProperty(valueTimePath);

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.ProjectSubfolder");
            textPath = new ValuePropertyString(_targetProjectSubfolderPathId,
                displayName, displayName, string.Empty,
                true, true, false, false, null,
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.AddProperty(textPath);
            ItemFolderChanging(textPath, "Value");

            ItemFolderTypeChanging(valueTimePath, "SelectedItem");
            //=============================================================================

            //display name for snapshot folder
            displayName = StringTranslator.GetString("Desktop.SnapshotBraverenPath");
            // This reuses braverenDocPath for the snapshot default. The project folder property has
            // already been built with the earlier value, so it is not affected. Unlike the other
            // defaults, this path is not passed through FileUtil.IsDrivePathValid.
            braverenDocPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), displayName);
            displayName = StringTranslator.GetString("Desktop.SnapshotProject");

            // Uses ItemFolderChanging too, which gives the snapshot folder its own tooltip key.
            ValuePropertyString folderPathValue = new ValuePropertyString(
                _snapshotFolderId,
                displayName, displayName,
                braverenDocPath,
                true, true, false, false,
                "defaultfolderpath",
                new ValuePropertyBase.ChangeEventHandler(ItemFolderChanging));
            bag.Add(folderPathValue);
            ItemFolderChanging(folderPathValue, "Value");

            //display name for snapshot format file
            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.SnapshotFormats");
            // No change handler. Items are raw enum names rather than TypeConverter strings,
            // because SnapshotFormat returns these names directly.
            ValuePropertyItemList itemFormatList = new ValuePropertyItemList(_snapshotFormatId,
                displayName, displayName, true, true,
                false, null, null);
            foreach (SnapshotFormats sfl in Enum.GetValues(typeof(SnapshotFormats)))
                itemFormatList.AddItem(System.Enum.GetName(typeof(SnapshotFormats), sfl));
            itemFormatList.SelectedItem = 0;
            bag.AddProperty(itemFormatList);

            // Added only when _pixie exists and reports the feature. Unlike the other lists, this
            // one starts at index 1.
            if (this._pixie != null && this._pixie.IsFeatureEnabled(PixieFeatureenum.XSSceneDetection))
            {
                displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.SceneDetectionMethod");
                ValuePropertyItemList ourSceneDetect = new ValuePropertyItemList(_sceneDetectionMethodId,
                                            displayName, displayName,
                                            true, true,
                                            false, null, null);
                foreach (SceneDetectMethod sfl in Enum.GetValues(typeof(SceneDetectMethod)))
                    ourSceneDetect.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(sfl).ConvertToString(sfl));
                ourSceneDetect.SelectedItem = 1;
                bag.AddProperty(ourSceneDetect);
            }

            // Added under the same kind of feature check, starting at index 0.
            if (this._pixie != null && this._pixie.IsFeatureEnabled(PixieFeatureenum.HwStopMotion))
            {
                displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.StopMotionImportMode");
                ValuePropertyItemList stopMotionImportModeValue = new ValuePropertyItemList(_stopMotionImportModeId,
                                                displayName, displayName,
                                                true, true,
                                                false, null, null);
                foreach (StopMotionImportMode sfl in Enum.GetValues(typeof(StopMotionImportMode)))
                    stopMotionImportModeValue.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(sfl).ConvertToString(sfl));
                stopMotionImportModeValue.SelectedItem = 0;
                bag.AddProperty(stopMotionImportModeValue);
            }

            displayName = StringTranslator.GetString("DesktopNS.Desktop.ControlPanel.Import.ImportItemAssetType");
            // Always added, so ItemAssetType and ResetSetting can rely on it.
            ValuePropertyItemList itemSetType = new ValuePropertyItemList(_itemAssetType,
                                            displayName, displayName,
                                            false, true,
                                            false, null, null);
            foreach (ImportItemAssetType assetType in Enum.GetValues(typeof(ImportItemAssetType)))
                itemSetType.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(assetType).ConvertToString(assetType));
            itemSetType.SelectedItem = 0;
            bag.AddProperty(itemSetType);

            #endregion setup settings page
            // From here on the typed properties resolve against this bag, which the validation
            // below depends on.
            PropertyBag = bag;

            // Replaces a video, audio or image folder that is empty, relative, missing or on an
            // invalid drive with the default computed above. For example, a value "Videos" fails
            // Path.IsPathRooted and becomes desktopPath. The setters only notify on a real change.
            // An IOException from any check skips the remaining checks.
            try
            {
                // Check initial value
                if (string.IsNullOrEmpty(TargetVideoPath) || !Path.IsPathRooted(TargetVideoPath) || 
                    !Directory.Exists(TargetVideoPath) || !FileUtil.IsDrivePathValid(TargetVideoPath))
                {
                    TargetVideoPath = desktopPath;
                }

                if (string.IsNullOrEmpty(TargetAudioPath) || !Path.IsPathRooted(TargetAudioPath) || 
                    !Directory.Exists(TargetAudioPath) || !FileUtil.IsDrivePathValid(TargetAudioPath))
                {
                    TargetAudioPath = musicPath;
                }

                if (string.IsNullOrEmpty(TargetImagePath) || !Path.IsPathRooted(TargetImagePath) || 
                    !Directory.Exists(TargetImagePath) || !FileUtil.IsDrivePathValid(TargetImagePath))
                {
                    TargetImagePath = photoPath;
                }
            }
            catch (System.IO.IOException) { }

            // Published only once every entry exists and the folders have been checked.
            PublicInterface.Publish<IImporterControlPanelModel>(this);
            // Set last, so every ItemFolderChanging call made during construction passed false and
            // later calls pass true.
            _isCreated = true;

        }

        #region InspectorControlPanelModelListener Members

        /// <summary>
        /// Runs Activate on the first call only; nothing here resets _isActivated, so later
        /// activations do nothing.
        /// </summary>
        public override void OnActivate()
        {
            if (!_isActivated)
            {
                Activate();
                _isActivated = true;
            }
        }

        /// <summary>
        /// Adds tooltips to the video, audio and image folders and the snapshot folder, skipping
        /// any the bag lacks. The project folder is left out here and gets its tooltip only from
        /// ItemFolderChanging. Both trailing flags are false here.
        /// </summary>
        private void Activate()
        {
            ValuePropertyBag businessProperties = PropertyBag;


            ValuePropertyBase property = businessProperties.GetProperty(_targetVideoPathId);
            if (property != null)
            {
                InspectorFrameHelper.SetToolTip(property, "DesktopNS.Desktop.ControlPanel.Import.VideoAudioPhotoDirectory.ToolTip", false, false);
            }

            property = businessProperties.GetProperty(_targetAudioPathId);
            if (property != null)
            {
                InspectorFrameHelper.SetToolTip(property, "DesktopNS.Desktop.ControlPanel.Import.VideoAudioPhotoDirectory.ToolTip", false, false);
            }

            property = businessProperties.GetProperty(_targetImagePathId);
            if (property != null)
            {
                InspectorFrameHelper.SetToolTip(property, "DesktopNS.Desktop.ControlPanel.Import.VideoAudioPhotoDirectory.ToolTip", false, false);
            }

            property = businessProperties.GetProperty(_snapshotFolderId);
            if (property != null)
            {
                InspectorFrameHelper.SetToolTip(property, "Desktop.SnapshotProject.ToolTip", false, false);
            }
        }

        //for red notes display name
        private void ItemFolderChanging(
            Braveren.AppFramework.ValuePropertyBase sender,
            string propertyName)
        {
            // Only changes to Value matter; calls for any other property name return at once.
            if (!propertyName.Equals("Value")) { return; }

            // Main folders share one tooltip key with the first flag true, subfolder paths use
            // another key with it false, and the snapshot folder has its own key with it true. An
            // id matching none of these sets no tooltip.
            if (sender.ID.Equals(_targetVideoPathId) ||
                sender.ID.Equals(_targetAudioPathId) ||
                sender.ID.Equals(_targetImagePathId) ||
                sender.ID.Equals(_targetProjectPathId))
            {
                InspectorFrameHelper.SetToolTip(sender, "DesktopNS.Desktop.ControlPanel.Import.VideoAudioPhotoDirectory.ToolTip", true, _isCreated);
            }

            if (sender.ID.Equals(_targetVideoSubfolderPathId) ||
                sender.ID.Equals(_targetAudioSubfolderPathId) ||
                sender.ID.Equals(_targetImageSubfolderPathId) ||
                sender.ID.Equals(_targetProjectSubfolderPathId))
            {
                InspectorFrameHelper.SetToolTip(sender, "DesktopNS.Desktop.ControlPanel.Import.AudioVideoImageSubfolder.ToolTip", false, _isCreated);
            }

            if (sender.ID.Equals(_snapshotFolderId))
            {
                InspectorFrameHelper.SetToolTip(sender, "Desktop.SnapshotProject.ToolTip", true, _isCreated);
            }
        }

        private void ItemFolderTypeChanging(
            Braveren.AppFramework.ValuePropertyBase sender,
            string propertyName)
        {
            // Ignores names other than SelectedItem, senders that are not item lists, and lists
            // whose Parent is not a ValuePropertyBag.
            if (!propertyName.Equals("SelectedItem")) { return; }

            ValuePropertyItemList valueListProp = sender as ValuePropertyItemList;
            if (valueListProp == null) { return; }

            ValuePropertyBag bagParent = valueListProp.Parent as ValuePropertyBag;
            if (bagParent == null) { return; }

            ValuePropertyBase timeBase = null;
            // Pairs each subfolder type list with its subfolder path entry by id; the snapshot
            // format and other lists have no pair.
            if (sender.ID.Equals(_targetVideoSubfolderTypeId))
            {
                timeBase = bagParent.GetProperty(_targetVideoSubfolderPathId);
            }
            else if (sender.ID.Equals(_targetAudioSubfolderTypeId))
            {
                timeBase = bagParent.GetProperty(_targetAudioSubfolderPathId);
            }
            else if (sender.ID.Equals(_targetImageSubfolderTypeId))
            {
                timeBase = bagParent.GetProperty(_targetImageSubfolderPathId);
            }
            else if (sender.ID.Equals(_targetProjectSubfolderTypeId))
            {
                timeBase = bagParent.GetProperty(_targetProjectSubfolderPathId);
            }

            // The path is visible only at index 1, the second SubfolderType value in value order;
            // index 0 or 2 hides it. A sender with no pair leaves timeBase null and changes
            // nothing.
            if (timeBase != null)
                timeBase.Visible = (1 == valueListProp.SelectedItem);
        }

        /// <summary>
        /// Resets one entry by id. Strings return to DefaultValue, item lists to index 0, and any
        /// other entry type through ResetValueToDefault. Each branch notifies with the bag id, and
        /// an id missing from the bag does nothing and raises no event.
        /// </summary>
        private void ResetSetting(string nameSetting)
        {
            ValuePropertyBase property = PropertyBag.GetProperty(nameSetting);
            ValuePropertyString propertyString = property as ValuePropertyString;
            if (propertyString != null)
            {
                propertyString.Value = propertyString.DefaultValue;
                OnPropertyChanged(nameSetting);
                return;
            }
            ValuePropertyItemList itemListProperty = property as ValuePropertyItemList;
            if (itemListProperty != null)
            {
                itemListProperty.SelectedItem = 0;
                OnPropertyChanged(nameSetting);
                return;
            }
            if (property != null)
            {
                property.ResetValueToDefault();
                OnPropertyChanged(nameSetting);
            }
        }

        /// <summary>
        /// Covers the audio, image and video folders, subfolder paths and types, plus the asset
        /// type. It leaves the project entries, snapshot settings, scene detection and stop motion
        /// unchanged. Each reset raises two notifications, one with the bag id from ResetSetting
        /// and one with the typed property name, so bindings on either name refresh.
        /// </summary>
        public void ResetTargetSettings()
        {
            ResetSetting(_targetAudioPathId);
            OnPropertyChanged("TargetAudioPath");
            ResetSetting(_targetAudioSubfolderPathId);
            OnPropertyChanged("TargetAudioSubfolderPath");
            ResetSetting(_targetAudioSubfolderTypeId);
            OnPropertyChanged("TargetAudioSubfolderType");

            ResetSetting(_targetImagePathId);
            OnPropertyChanged("TargetImagePath");
            ResetSetting(_targetImageSubfolderPathId);
            OnPropertyChanged("TargetImageSubfolderPath");
            ResetSetting(_targetImageSubfolderTypeId);
            OnPropertyChanged("TargetImageSubfolderType");

            ResetSetting(_targetVideoPathId);
            OnPropertyChanged("TargetVideoPath");
            ResetSetting(_targetVideoSubfolderPathId);
            OnPropertyChanged("TargetVideoSubfolderPath");
            ResetSetting(_targetVideoSubfolderTypeId);
            OnPropertyChanged("TargetVideoSubfolderType");

            ResetSetting(_itemAssetType);
            OnPropertyChanged("ItemAssetType");
        }

        /// <summary>
        /// Delegates to the base class ApplyChanges.
        /// </summary>
        public void SaveChanges()
        {
            ApplyChanges();
        }

        #endregion InspectorControlPanelModelListener Members

        /// <summary>
        /// Constant label, the same for every instance.
        /// </summary>
        public string Description
        {
            get { return "Import Control Panel Model"; }
        }

        /// <summary>
        /// Applies pending changes first, so they are kept before the base shutdown runs and
        /// returns its result.
        /// </summary>
        public override bool Shutdown()
        {
            SaveChanges();
            return base.Shutdown();
        }
    }
}
