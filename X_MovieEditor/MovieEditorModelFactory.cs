/*
 * Builds the movie editor's static commands, ranks how well the editor fits a given piece of data,
 * and creates or reuses the editor model. One editor model is kept in static state as the single
 * model. Create sets it, a ShuttingDown handler clears it, and RefreshCurrentEditor copies into
 * MovieCommand.State whether that model is the desktop's current editor. The constructor fills
 * every static command field and hooks the desktop, so the command properties stay null until a
 * factory is constructed, and each later construction replaces them. The five recent-file commands
 * share DisplayRecent and LoadRecent, indexed by slot number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Microsoft.Win32;
using ICommand = System.Windows.Input.ICommand;

namespace MovieEditorNS
{
    struct SnapshotDetails
    {
        public SnapshotDetails(string fileName, double pos)
        {
            FileName = fileName;
            Position = pos;
        }
        public string FileName;
        public double Position;
    }

    public class MovieEditorModelFactory : IEditorModelFactory
    {
        // Commands - not necessarily applicable to every sequence
        static ModelCommand _importProjectsCommand;
        /// <summary>
        /// Its State is true only while the single model is the desktop's current editor;
        /// RefreshCurrentEditor keeps it in step.
        /// </summary>
        static StateModelCommand _MovieCommand;

        /// <summary>
        /// The one editor model that Create reuses and MovieCommandExec activates; null when none
        /// exists, and reset by OnSingleEditorModelShuttingDown.
        /// </summary>
        static IEditorModel _SingleEditorModel;

        public static ModelCommand ImportProjectsCommand { get { return _importProjectsCommand; } }
        public static StateModelCommand MovieCommand { get { return _MovieCommand; } }

        /// <summary>
        /// Movies the command exec.
        /// </summary>
        /// <param name="param">The param.</param>
        static void MovieCommandExec(object param)
        {
            // Brings the stored model back to the front instead of opening a second one; only when
            // none is stored does it open a new editor with an empty collection and the Movie
            // hint. Nothing happens without a desktop service.
            IDesktop desktop = PublicInterface.Get<IDesktop>();

            if (desktop != null)
            {
                if (null != _SingleEditorModel)
                {
                    /// Avoid building sequence command... if we go to a window that is already running 
                    GBMess msg = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Activate MovieEditor");
                    desktop.ActivateEditor(_SingleEditorModel);
                    GBMess.DisposeOnIdle(msg);
                }
                else
                    desktop.OpenNewEditor(new Collection<IDbObject>(), "Movie", false, null,false,null);
            }
        }
        static void ImportProjectsCommandExec(Object param)
        {
            IFolderSettingsInspectorControlPanelModel folderSettings = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            IProjectImporter importer = PublicInterface.Get<IProjectImporter>();
            // Both the folder settings and the importer service are required; if either is missing
            // the command does nothing and no dialog is shown.
            if (folderSettings != null && importer != null)
            {
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = "STX Files (*.stx)|*.stx";

                // Registry.GetValue returns null when the key is missing and the default 0 when
                // the File1 value is missing, so each test below checks for a string. Three
                // recent-file-list keys are tried in turn and the first string found wins.
                var defaultProjectX = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Pinnacle Systems\\Studio 15\\Recent File List", "File1", 0);
                if (null == defaultProjectX || !(defaultProjectX is string))
                {
                    defaultProjectX = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Pinnacle Systems\\Studio 14\\Recent File List", "File1", 0);
                }
                if (null == defaultProjectX || !(defaultProjectX is string))
                {
                    defaultProjectX = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Pinnacle Systems\\Studio 12\\Recent File List", "File1", 0);
                }

                // A string from the registry preselects that file in the dialog and opens its
                // folder; otherwise the dialog starts in the movie documents folder.
                if (defaultProjectX != null && defaultProjectX is string)
                {
                    dlg.FileName = (string)defaultProjectX;
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                }
                else
                {
                    // set the initial directory as the folder that contains the movie projects
                    dlg.InitialDirectory = folderSettings.MovieDocumentsFolder;
                }

                // get the focused element in the importer UI and restore it after the dialog box is closed
                // This is a workaround for a WPF bug that loses focus state when a non WPF dialog box is used. Refer to TIPS 4573225 for more information
                IInputElement focusedElement = System.Windows.Input.Keyboard.FocusedElement;
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                System.Windows.Input.Keyboard.Focus(focusedElement);

                // process the result
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    String stxFileName = dlg.FileName;
                    // Example: choosing C:\Old\Trip.stx gives the name Trip, so the target is Trip
                    // plus the extended project extension inside the movie documents folder.
                    string name = System.IO.Path.GetFileNameWithoutExtension(stxFileName);

                    // Create the document path. AutonameFile renames the file in case that the stx has the same name as any existing Movie Project.
                    // Normally the import operation overwrites the destination file without warning.
                    string destFile = System.IO.Path.Combine(folderSettings.MovieDocumentsFolder, name + ProjectFileTypes.ProjectFileTypeExtended);

                    // Warn user, if destfile exists and offer to overwrite or not.
                    // If no is chosen the targetfilename is being autorenamed
                    if (System.IO.File.Exists(destFile))
                    {
                        String caption = StringTranslator.GetString("MNS.ProjectOImportCaption");
                        String messageText = StringTranslator.GetString("MNS.ProjectOImportMessage");
                        MessageBoxResult dlgres = BraverenMessageBox.Show(System.Windows.Application.Current.MainWindow,
                            String.Format(messageText, System.IO.Path.GetFileName(destFile)), 
                            caption, MessageBoxButton.YesNo);
                        // Yes leaves destFile as it is, so the import overwrites the existing
                        // project; only No switches to a renamed path built with the ({0})
                        // pattern.
                        if (dlgres == MessageBoxResult.No)
                        {
                            destFile = FileUtil.AutonameFile(destFile, @"({0})");
                        }
                    }


                    // On success the imported project opens in the movie editor. On failure, one
                    // translated error string serves as both the caption and the message.
                    if (importer.Import(stxFileName, destFile))
                    {
                        EditorHelper.FireMovieEditor(destFile);
                    }
                    else
                    {
                        string caption = StringTranslator.GetString("MNS.ProjectOImportError");
                        string messageText = StringTranslator.GetString("MNS.ProjectOImportError");
                        BraverenMessageBox.Show(System.Windows.Application.Current.MainWindow, 
                            messageText, 
                            caption, System.Windows.MessageBoxButton.OK);
                    }
                }
            }
        }
        /// <summary>
        /// Runs once for the stored model: it unsubscribes itself, clears the static reference and
        /// refreshes, which sets MovieCommand.State to false.
        /// </summary>
        static void OnSingleEditorModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            (sender as IEditorModel).ShuttingDown -= OnSingleEditorModelShuttingDown;
            _SingleEditorModel = null;
            RefreshCurrentEditor();
        }

        /// <summary>
        /// Stores the model, updates the command state, and subscribes to ShuttingDown so the
        /// reference is dropped when the model shuts down. Passing null only clears the field and
        /// does not refresh.
        /// </summary>
        void SetSingleModel(IEditorModel em)
        {
            _SingleEditorModel = em;
            if (null != _SingleEditorModel)
            {
                RefreshCurrentEditor();
                _SingleEditorModel.ShuttingDown += OnSingleEditorModelShuttingDown;
            }
        }
        /// <summary>
        /// Only a change to the desktop's CurrentEditor property triggers a refresh; other property
        /// names are ignored.
        /// </summary>
        void OnDesktopPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentEditor")
            {
                RefreshCurrentEditor();
            }
        }
        /// <summary>
        /// Needs _MovieCommand to have been created by the constructor. When the stored model is
        /// the current editor, State becomes true. When a desktop exists but another editor is
        /// current, a stored MovieEditorModel gets SuspendClosed set and State becomes false. With
        /// no stored model or no desktop, State is simply false.
        /// </summary>
        static void RefreshCurrentEditor()
        {
            if (null != _SingleEditorModel)
            {
                IDesktop desktop = PublicInterface.Get<IDesktop>();
                if (null != desktop)
                {
                    if ((_SingleEditorModel == desktop.CurrentEditor))
                    {
                        _MovieCommand.State = true;
                        return;
                    }
                    else
                    {
                        /// Suspend close allows for this not to be closed..., but odd cases might occur
                        if (_SingleEditorModel is MovieEditorModel)
                            (_SingleEditorModel as MovieEditorModel).SuspendClosed = true;
                    }
                }
            }
            _MovieCommand.State = false;
        }

        static ModelCommand _newCommand;
        /// <summary>
        /// Gets the new command.
        /// </summary>
        /// <value>The new command.</value>
        public static ICommand NewCommand { get { return _newCommand; } }
        /// <summary>
        /// Unlike MovieCommandExec, asks the desktop for a new editor with an empty collection and
        /// the Movie hint without first checking for the stored model.
        /// </summary>
        void ExecuteNew(object parameter)
        {
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            desktop.OpenNewEditor(new Collection<IDbObject>(), "Movie", false, null, false, null);
        }

        static ModelCommand _recent1Command;
        static ModelCommand _recent2Command;
        static ModelCommand _recent3Command;
        static ModelCommand _recent4Command;
        static ModelCommand _recent5Command;
        /// <summary>
        /// Gets the recent1 command.
        /// </summary>
        /// <value>The recent1 command.</value>
        public static ICommand Recent1Command { get { return _recent1Command; } }
        /// <summary>
        /// Gets the recent2 command.
        /// </summary>
        /// <value>The recent2 command.</value>
        public static ICommand Recent2Command { get { return _recent2Command; } }
        /// <summary>
        /// Gets the recent3 command.
        /// </summary>
        /// <value>The recent3 command.</value>
        public static ICommand Recent3Command { get { return _recent3Command; } }
        /// <summary>
        /// Gets the recent4 command.
        /// </summary>
        /// <value>The recent4 command.</value>
        public static ICommand Recent4Command { get { return _recent4Command; } }
        /// <summary>
        /// Gets the recent5 command.
        /// </summary>
        /// <value>The recent5 command.</value>
        public static ICommand Recent5Command { get { return _recent5Command; } }
        /// <summary>
        /// ShowRecent1 to ShowRecent5 are the can-execute checks of the recent commands. Each
        /// passes its slot number, and the command parameter treated as a MenuItem, to
        /// DisplayRecent.
        /// </summary>
        bool ShowRecent1(Object param)
        {
            return DisplayRecent(1, param as MenuItem);
        }
        bool ShowRecent2(Object param)
        {
            return DisplayRecent(2, param as MenuItem);
        }
        bool ShowRecent3(Object param)
        {
            return DisplayRecent(3, param as MenuItem);
        }
        bool ShowRecent4(Object param)
        {
            return DisplayRecent(4, param as MenuItem);
        }
        bool ShowRecent5(Object param)
        {
            return DisplayRecent(5, param as MenuItem);
        }
        /// <summary>
        /// A slot is available when its number is at most the stored RecentNum count. Example: with
        /// RecentNum 3, slots 1 to 3 return true and slots 4 and 5 return false. Without settings
        /// the count stays 0, so every slot returns false and settings is never read.
        /// </summary>
        bool DisplayRecent(uint Recent, MenuItem mi)
        {
            uint recentNum = 0;
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                recentNum = settings.ReadSettingUInt("Movie", "RecentNum", 0);
            }
            if (recentNum >= Recent)
            {
                string key = "Recent" + Recent.ToString();
                var recentFile = settings.ReadSettingString("Movie", key, String.Empty);
                // The menu item is updated only when it exists and the stored path is not empty,
                // but the slot still reports true in either case. The item is made visible here
                // and never hidden.
                if (mi != null && !String.IsNullOrEmpty(recentFile))
                {
                    string recentName = System.IO.Path.GetFileName(recentFile);
                    // The leading underscore makes the slot digit the menu access key. Example:
                    // slot 2 holding C:\Projects\Trip.ext is shown as _2 Trip.ext.
                    mi.Header = String.Format("_{0} {1}", Recent, recentName);
                    mi.Visibility = System.Windows.Visibility.Visible;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each ExecuteRecent method loads the settings key for its slot, the same Recent1 to
        /// Recent5 key that DisplayRecent reads.
        /// </summary>
        void ExecuteRecent1(object parameter)
        {
            LoadRecent("Recent1");
        }
        void ExecuteRecent2(object parameter)
        {
            LoadRecent("Recent2");
        }
        void ExecuteRecent3(object parameter)
        {
            LoadRecent("Recent3");
        }
        void ExecuteRecent4(object parameter)
        {
            LoadRecent("Recent4");
        }
        void ExecuteRecent5(object parameter)
        {
            LoadRecent("Recent5");
        }
        /// <summary>
        /// Opens the stored path through EditorHelper.FireEditor if the file still exists;
        /// otherwise it shows a not-found box whose text is the stored path. Without settings
        /// nothing happens.
        /// </summary>
        void LoadRecent(string key)
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                var recentFile = settings.ReadSettingString("Movie", key, String.Empty);
                if (System.IO.File.Exists(recentFile))
                {
                    EditorHelper.FireEditor(recentFile);
                }
                else
                {
                    string caption = StringTranslator.GetString("MNS.ProjectNotFound");
                    string messageText = recentFile;
                    BraverenMessageBox.Show(System.Windows.Application.Current.MainWindow, 
                        messageText, 
                        caption, MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// Named Constructor
        /// </summary>
        public MovieEditorModelFactory()
        {
            // Each construction replaces all eight static command fields. The new, recent and
            // can-execute handlers are bound to this instance, while MovieCommandExec and
            // ImportProjectsCommandExec are static.
            _MovieCommand = new StateModelCommand(MovieCommandExec);
            _importProjectsCommand = new ModelCommand(new ModelCommandExecute(ImportProjectsCommandExec));

            _newCommand = new ModelCommand(ExecuteNew);
            _recent1Command = new ModelCommand(ExecuteRecent1, ShowRecent1);
            _recent2Command = new ModelCommand(ExecuteRecent2, ShowRecent2);
            _recent3Command = new ModelCommand(ExecuteRecent3, ShowRecent3);
            _recent4Command = new ModelCommand(ExecuteRecent4, ShowRecent4);
            _recent5Command = new ModelCommand(ExecuteRecent5, ShowRecent5);
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (null != desktop)
            {
                // This subscription keeps MovieCommand.State in step when the desktop switches
                // editors, through OnDesktopPropertyChanged.
                desktop.PropertyChanged += OnDesktopPropertyChanged;

                var ph = PublicInterface.Get<IPixieHandler>();
                IFolderSettingsInspectorControlPanelModel fsip = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
                string initialDynamicProjectDirectory = fsip.MovieDocumentsFolder;
                // The filter string has the form label|*extension: the translated project label,
                // then the extended project extension. The filter opens in the movie documents
                // folder.
                string dynamicProjectTypeNameLabel = StringTranslator.GetString("MNS.FilterASM") + "|*" + ProjectFileTypes.ProjectFileTypeExtended;
                desktop.RegisterEditorOpenFileFilter(dynamicProjectTypeNameLabel, initialDynamicProjectDirectory, typeof(IMovieEditorModel));


                // Only the WorkStation SKU also registers a filter for DVD projects, starting in
                // the DVD documents folder and linked to IDVDEditorModel.
                if (ph.SKU == PixieSKUCode.WorkStation)
                {
                    initialDynamicProjectDirectory = fsip.DvdDocumentsFolder;
                    dynamicProjectTypeNameLabel = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.ProjectTypeLabel") + "|*" + ProjectFileTypes.DVDFileTypeExtended;

                    desktop.RegisterEditorOpenFileFilter(dynamicProjectTypeNameLabel, initialDynamicProjectDirectory, typeof(IDVDEditorModel));
                }

            }
        }
        /// <summary>
        /// Creates the specified object data.
        /// </summary>
        /// <param name="objData">The object data.</param>
        /// <param name="Hint">The hint.</param>
        /// <param name="ParentCommandSequence">The parent command sequence.</param>
        /// <returns></returns>
        public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
        {
            // A stored MovieEditorModel is reused unless the data is ObjectsInDocument, in which
            // case a separate model is built. A new model is also built when nothing is stored, or
            // when the stored model is not a MovieEditorModel; in that case the other model is
            // saved and closed first, and if that fails Create returns null.
            MovieEditorModel me = _SingleEditorModel as MovieEditorModel;
            if (me == null || objData is ObjectsInDocument)
            {
                // New sequence editor
                me = new MovieEditorModel();
                if (null != _SingleEditorModel && !(objData is ObjectsInDocument))
                {
                    if (!_SingleEditorModel.SaveAndClose(true))
                        return null;
                    _SingleEditorModel = null;
                }

                // Only models that were not built for ObjectsInDocument data are initialized and
                // shown full size here; an ObjectsInDocument model skips both steps.
                if (!(objData is ObjectsInDocument))
                {
                    IDesktop desktop = PublicInterface.Get<IDesktop>();
                    if (desktop != null)
                    {
                        me.Initialize(new MVCInfo());
                        desktop.ShowFullsizedEditorView(me, false);
                    }
                }
            }
            else
            {
                // A reused model is saved first, and if saving fails Create returns null with
                // nothing changed. List data goes straight to the reused model and skips the new
                // command sequence below.
                if (!me.Save(true))
                    return null;

                if (objData is IList<IDbObject> || objData is IList<object>)
                {
                    // Current editor wants us to handle the sequence (no new editor instance)
                    me.objData = objData;
                    return me;
                }
            }

            // Every path that reaches this line gets a new command sequence under the parent,
            // including a reused model that receives a path or an id.
            me.CreateCommandSequence("MovieEditor Sequence", ParentCommandSequence);

            // For a path whose document class is a DVD project, the path is converted to a
            // sequence project and the result of SaveAsSequenceProject replaces objData. Other
            // paths pass through unchanged.
            string strProjPath = objData as string;
            if (false == string.IsNullOrWhiteSpace(strProjPath))
            {
                IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();

                string docClass;
                docMgr.QueryDocumentClass(strProjPath, out docClass);
                if (docClass == ProjectFileTypes.DVDProjectFileType)
                {
                    IConvertDVDToSequence cdts = PublicInterface.Get<IConvertDVDToSequence>();
                    objData = cdts.SaveAsSequenceProject(strProjPath);
                }
            }

            // Display the given data
            me.objData = objData;

            // The first model created becomes the stored one. While another model is stored, extra
            // ObjectsInDocument models are not tracked.
            if (null == _SingleEditorModel)
            {
                SetSingleModel(me);
            }
            return me;
        }

        /// <summary>
        /// Gets the name of the editor.
        /// </summary>
        /// <value>The name of the editor.</value>
        public string EditorName
        {
            get
            {
                return StringTranslator.GetString("MovieEditor.MovieEditorName");
            }
        }

        /// <summary>
        /// Determines whether [is supported asset type] [the specified file rec].
        /// </summary>
        /// <param name="fileRec">The file rec.</param>
        /// <returns></returns>
        bool IsSupportedAssetType(DbFileRecord fileRec)
        {
            // Checks, allowing a null record, that the record's asset type is the MovieProject
            // type registered by MovieEditorRegistration.RegisterProjectType.
            if (fileRec != null && fileRec.AssetType == AssetDbHelper.GetTypeId("MovieProject"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Determines whether this editor should open the given data
        /// </summary>
        /// <param name="objData">IList of IDbObjects</param>
        /// <returns>0 - Not supported, 2 - Supported if no other editor is running, 3 - Supported</returns>
        public EditorModelRanking GetRanking(object objData, string Hint)
        {
            // Checks run in order and the first one that decides wins: a compact:sendTo hint
            // always refuses, then lists are checked, then paths, then document ids, then
            // ObjectsInDocument. Anything else is MisMatch.
            if (!String.IsNullOrEmpty(Hint) && Hint == "compact:sendTo")
            {
                return EditorModelRanking.MisMatch;
            }

            // A plain IDbObject list is used directly. A general object list counts only when it
            // has more than one element and its first element is itself an IDbObject list.
            IList<IDbObject> objs = null;
            if (objData is IList<IDbObject>)
            {
                objs = objData as IList<IDbObject>;
            }
            else if (objData is IList<object>)
            {
                var objsList = objData as IList<object>;
                if (objsList.Count > 1)
                {
                    if (objsList[0] is IList<IDbObject>)
                    {
                        objs = objsList[0] as IList<IDbObject>;
                    }
                }
            }

            if (null != objs)
            {
                // An empty list means a new blank project: PerfectMatch, or GoodMatch when the
                // hint mentions Movie.
                if (objs.Count == 0)
                {
                    if (!String.IsNullOrEmpty(Hint) && Hint.Contains("Movie"))
                        return EditorModelRanking.GoodMatch;
                    return EditorModelRanking.PerfectMatch;
                }
                // The first object whose file record, or whose sub-record's parent file record, is
                // a movie project decides: PerfectMatch for a single object, GoodMatch among
                // several. If none matches, the list data falls through to MisMatch.
                foreach (IDbObject obj in objs)
                {
                    DbFileRecord fileRec = obj.Record as DbFileRecord;
                    if (null != fileRec)
                    {
                        if (IsSupportedAssetType(fileRec))
                        {
                            return objs.Count == 1 ? EditorModelRanking.PerfectMatch : EditorModelRanking.GoodMatch;
                        }
                    }
                    else
                    {
                        DbSubRecord subRecord = obj.Record as DbSubRecord;
                        if (null != subRecord)
                        {
                            if (IsSupportedAssetType(subRecord.SuperRecord as DbFileRecord))
                                return objs.Count == 1 ? EditorModelRanking.PerfectMatch : EditorModelRanking.GoodMatch;
                        }
                    }
                }
            }
            if (objData is string)
            {
                // For a path, a Movie hint gives GoodMatch without looking at the file. A File
                // hint asks the document manager: sequence projects rank GoodMatch and DVD
                // projects rank PerfectMatch, which Create later converts.
                if (!String.IsNullOrEmpty(Hint))
                {
                    if (Hint.Contains("Movie"))
                        return EditorModelRanking.GoodMatch;
                    if (Hint == "File")
                    {
                        string path = objData as string;
                        IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
                        string docClass;
                        docMgr.QueryDocumentClass(path, out docClass);
                        if (docClass == ProjectFileTypes.SequenceProjectFileType)
                            return EditorModelRanking.GoodMatch;
                        else if (docClass == ProjectFileTypes.DVDProjectFileType)
                            return EditorModelRanking.PerfectMatch;
                    }
                }
            }
            // Only a boxed uint passes this test, so HasValue is always true here. The document's
            // root object must be a sequence, or the id is refused.
            if (objData is uint?)
            {
                uint? id = objData as uint?;
                if (id.HasValue)
                {
                    IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
                    IDocument doc = dm.GetDocument((uint)id);
                    var seq = doc.GetObject(doc.RootObjectId).As<ISequence>();
                    if (seq == null)
                    {
                        return EditorModelRanking.MisMatch;
                    }
                }
                return EditorModelRanking.GoodMatch;
            }
            // Only the first object of the dropped set is examined. If the data carries an effect
            // or the hint mentions Effects, a sequence ranks PerfectMatch; otherwise it ranks
            // GoodMatch. Anything that is not a sequence falls through to MisMatch.
            if (objData is ObjectsInDocument) // the sequencePropertiesViewer for example returns this one as a dragDropData
            {
                ObjectsInDocument oid = objData as ObjectsInDocument;
                var o = oid.Document.GetObject(oid.AllObjects[0]);
                var seq = o.As<ISequence>();
                if (seq != null)
                {
                    if (!(objData as IObjectsInDocument).ContainsEffect && ((null == Hint) || !Hint.Contains("Effects")))
                    {
                        return EditorModelRanking.GoodMatch;
                    }
                    else
                    {
                        return EditorModelRanking.PerfectMatch;
                    } 
                }
            }

            return EditorModelRanking.MisMatch;
        }

        /// <summary>
        /// This Editor is never opened when data is added.
        /// </summary>
        /// <param name="objData"></param>
        /// <param name="Hint"></param>
        /// <returns></returns>
        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            return false;
        }

        public bool CanOpenFromContextMenu(object objData, string Hint)
        {
            // Always offered from the context menu, whatever the data or hint.
            return true;
        }

        /// <summary>
        /// Gets the name of the data that this (and only this) editor can open
        /// </summary>
        /// <value>The name of the data.</value>
        public string DataName
        {
            get
            {
                return StringTranslator.GetString("MovieEditor.Movie");
            }
        }
    }
}
