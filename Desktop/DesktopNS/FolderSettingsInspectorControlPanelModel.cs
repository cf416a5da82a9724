using System;
using System.IO;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.TaltaNia;

namespace DesktopNS
{
    /// <summary>
    /// Settings page of the folders that the editors open and save their documents in, that the
    /// runtime renders into and that the archive/restore unpacks projects into. New documents are
    /// kept in the temp documents folder until they are saved; the editors clear it at shutdown.
    /// </summary>
    public class FolderSettingsInspectorControlPanelModel : InspectorControlPanelModel, IFolderSettingsInspectorControlPanelModel
    {
        private static readonly string _movieDocumentsFolderId = "MovieDocumentsFolder";
        private static readonly string _dvdDocumentsFolderId = "DvdDocumentsFolder";
        private static readonly string _titleFilesFolderId = "TitleFilesFolder";
        private static readonly string _menuFilesFolderId = "MenuFilesFolder";
        private static readonly string _renderFilesFolderId = "RenderFilesFolder";
        private static readonly string _restoreProjectFolderId = "RestoreProjectFolder";
        private static readonly Guid _guid = new Guid("{CBA54F00-FBD4-46F1-928D-203A6F5AD926}");

        private readonly string _defaultDocumentsFolder;
        private readonly string _tempDocumentsFolder;

        public FolderSettingsInspectorControlPanelModel()
        {
            // The project documents folder, as the import page's default project folder.
            _defaultDocumentsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringTranslator.GetString("Desktop.DocumentsBraverenPath"));
            // Ends with a separator: the movie editor compares the folder of a file with
            // Path.GetDirectoryName of this folder.
            _tempDocumentsFolder = Path.Combine(Path.GetTempPath(), "NGStudio") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(_tempDocumentsFolder);

            ValuePropertyBag bag = new ValuePropertyBag("Folders");
            AddFolder(bag, _movieDocumentsFolderId, _defaultDocumentsFolder);
            AddFolder(bag, _dvdDocumentsFolderId, _defaultDocumentsFolder);
            AddFolder(bag, _titleFilesFolderId, _defaultDocumentsFolder);
            AddFolder(bag, _menuFilesFolderId, _defaultDocumentsFolder);
            AddFolder(bag, _renderFilesFolderId, Path.Combine(_tempDocumentsFolder, "Render"));
            AddFolder(bag, _restoreProjectFolderId, _defaultDocumentsFolder);
            // Assigning the bag reads the stored folders over the defaults.
            PropertyBag = bag;
            TellRuntime();
        }

        private static void AddFolder(ValuePropertyBag bag, string id, string defaultFolder)
        {
            string displayName = StringTranslator.GetString("Desktop.ControlPanel.Folders." + id);
            bag.AddProperty(new ValuePropertyString(id, displayName, displayName, defaultFolder, true, true, false, false, "defaultfolderpath"));
        }

        private string GetFolder(string id)
        {
            return GetBagProperty<ValuePropertyString>(id).Value;
        }

        private void SetFolder(string id, string value)
        {
            GetBagProperty<ValuePropertyString>(id).Value = value;
        }

        /// <summary>
        /// The runtime renders into RenderFilesFolder: it is told the stored folder at the start
        /// and the folder of every applied change.
        /// </summary>
        private void TellRuntime()
        {
            IRuntime runtime = PublicInterface.Get<IRuntime>();
            if (runtime != null)
            {
                runtime.RenderPath = RenderFilesFolder;
            }
        }

        public override Guid Id
        {
            get { return _guid; }
        }

        public string Description
        {
            get { return "Folder Settings Control Panel Model"; }
        }

        public override void OnClose(bool apply)
        {
            if (apply)
            {
                TellRuntime();
            }
        }

        #region IFolderSettingsInspectorControlPanelModel

        /// <summary>
        /// The runtime's render files, which it keeps in RenderFilesFolder.
        /// </summary>
        public void DeleteRenderFiles()
        {
            IRuntime runtime = PublicInterface.Get<IRuntime>();
            if (runtime != null)
            {
                runtime.DeleteRenderFiles();
            }
        }

        public string TempDocumentsFolder
        {
            get { return _tempDocumentsFolder; }
        }

        public string DefaultDocumentsFolder
        {
            get { return _defaultDocumentsFolder; }
        }

        public string MovieDocumentsFolder
        {
            get { return GetFolder(_movieDocumentsFolderId); }
            set { SetFolder(_movieDocumentsFolderId, value); }
        }

        /// <summary>
        /// With the movie project's extension: the movie editor names a new movie with it as it is,
        /// while the title and menu names get their extension from the title editor.
        /// </summary>
        public string MovieDocumentDefaultName
        {
            get { return StringTranslator.GetString("Desktop.NewMovieName") + ProjectFileTypes.ProjectFileTypeExtended; }
        }

        public string DvdDocumentsFolder
        {
            get { return GetFolder(_dvdDocumentsFolderId); }
            set { SetFolder(_dvdDocumentsFolderId, value); }
        }

        public string TitleFilesFolder
        {
            get { return GetFolder(_titleFilesFolderId); }
            set { SetFolder(_titleFilesFolderId, value); }
        }

        public string TitleFileDefaultName
        {
            get { return StringTranslator.GetString("Desktop.NewTitleName"); }
        }

        public string RenderFilesFolder
        {
            get { return GetFolder(_renderFilesFolderId); }
            set { SetFolder(_renderFilesFolderId, value); }
        }

        public string MenuFilesFolder
        {
            get { return GetFolder(_menuFilesFolderId); }
            set { SetFolder(_menuFilesFolderId, value); }
        }

        public string MenuFileDefaultName
        {
            get { return StringTranslator.GetString("Desktop.NewMenuName"); }
        }

        public string RestoreProjectFolder
        {
            get { return GetFolder(_restoreProjectFolderId); }
            set { SetFolder(_restoreProjectFolderId, value); }
        }

        /// <summary>
        /// Stores the folders, as the page's Apply does.
        /// </summary>
        public void SaveChanges()
        {
            ApplyChanges();
        }

        #endregion
    }
}
