/*
 * Keeps a registry of editor model factories and tracks the editor models created through it.
 * GetEditorModel asks each registered factory for a ranking and creates the model with the
 * top-ranked one. It then subscribes to that model's PropertyChanged and ShuttingDown events and
 * adds it to the static M_OpenedEditors list. Those handlers, and GetEditorModel itself, call
 * RefreshOpenedEditors, which drops editors that have a parent model and writes the file paths of
 * top-level document editors to the settings under "Editors". RestoreEditors later reads those
 * paths, together with the active editor stored by SaveActiveEditor, to reopen and reactivate
 * editors.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;

using System.Collections.ObjectModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.ElromexTools 
{
    public class EditorModelManager : Braveren.AppFramework.ExtenderRegistration, IEditorModelManager
    {
        public string Description
        {
            get
            {
                return "Editors models manager";
            }
        }

        public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return ExtenderRegistration.Error.NoError;
        }

        public override Braveren.AppFramework.ExtenderRegistration.Error Init()
        {
            // The published manager is a new instance, not the object running Init; _editors
            // belongs to that new instance, while M_OpenedEditors is static and shared.
            EditorModelManager manager = new EditorModelManager();
            PublicInterface.Publish((IEditorModelManager)manager);
            return Braveren.AppFramework.ExtenderRegistration.Error.NoError;
        }

        public override Braveren.AppFramework.ExtenderRegistration.Error ShutDown()
        {
            return base.ShutDown();
        }

        /// <summary>
        /// Factories in registration order; RegisterEditorModel does not check for duplicates, so
        /// one factory may appear more than once.
        /// </summary>
        private List<IEditorModelFactory> _editors = new List<IEditorModelFactory>();

        /// <summary>
        /// Matches the exact runtime type only, so a factory whose type derives from factoryType is
        /// not found; returns the first match or null.
        /// </summary>
        public IEditorModelFactory FindEditorFactory(Type factoryType)
        {
            foreach (IEditorModelFactory factory in _editors)
            {
                if (factory.GetType() == factoryType) return factory;
            }
            return null;
        }

        private void OnEditorPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only these three properties change whether an editor counts as a child, counts as a
            // document editor, or which path gets stored.
            if (e.PropertyName == "ParentModel" || e.PropertyName == "CurrentObject" || e.PropertyName == "FilePath")
            {
                Braveren.NGStudio.Api.IDesktop desktop = Braveren.AppFramework.PublicInterface.Get<Braveren.NGStudio.Api.IDesktop>();
                // The stored file list is rewritten when the path changed, or while a desktop
                // exists and is not closing; other changes during closing only drop child editors.
                RefreshOpenedEditors((e.PropertyName == "FilePath") || (desktop != null && !desktop.IsDesktopClosing));

                // When the editor last passed to SaveActiveEditor gets a new path, the stored
                // active editor is updated to it.
                if (sender == _CurrentActiveEditor && e.PropertyName == "FilePath")
                {
                    SaveActiveEditor(sender as IEditorModel);
                }
            }
        }

        /// <summary>
        /// Unsubscribing and removal happen only when a desktop is published; while it is closing
        /// the settings are not rewritten, so the list stored before closing remains for
        /// RestoreEditors.
        /// </summary>
        private void OnEditorShuttingDown(object sender, Braveren.AppFramework.WPF.ModelShuttingDownEventArgs e)
        {
            IEditorModel editorModel = sender as IEditorModel;

            Braveren.NGStudio.Api.IDesktop desktop = Braveren.AppFramework.PublicInterface.Get<Braveren.NGStudio.Api.IDesktop>();
            if (desktop != null)
            {
                RemoveEditor(editorModel, true);
                RefreshOpenedEditors(!desktop.IsDesktopClosing);
            }

            // Done whether or not a desktop exists, so a closed model is no longer treated as the
            // active editor.
            if (_CurrentActiveEditor == sender)
            {
                _CurrentActiveEditor = null;
            }
        }


        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates compare equal by
        /// target and method; with bRemove false the model stays listed but no longer reports to
        /// this manager.
        /// </summary>
        private void RemoveEditor(IEditorModel em, bool bRemove)
        {
            lock (M_OpenedEditors)
            {
                em.ShuttingDown -= new ModelShuttingDownEventHandler(OnEditorShuttingDown);
                em.PropertyChanged -= new PropertyChangedEventHandler(OnEditorPropertyChanged);
                if (bRemove && M_OpenedEditors.Contains(em))
                {
                    M_OpenedEditors.Remove(em);
                }
            }
        }

        /// <summary>
        /// Snapshots under the lock and removes child editors afterwards, since removing inside the
        /// foreach would invalidate the enumeration. Example: A has a ParentModel, B holds a
        /// document at "a.doc", C holds a document with no path: A is removed and, with
        /// UpdateOpenedDocuments true, the stored list becomes just "a.doc". A parentless editor
        /// whose object is not an IDocument is neither removed nor stored.
        /// </summary>
        private void RefreshOpenedEditors(bool UpdateOpenedDocuments)
        {
            Collection<IEditorModel> editorsToRemove = new Collection<IEditorModel>();
            Collection<IEditorModel> mainEditors = new Collection<IEditorModel>();
            lock (EditorModelManager.M_OpenedEditors)
            {
                foreach (IEditorModel iem in EditorModelManager.M_OpenedEditors)
                {
                    if (iem.ParentModel != null)
                    {
                        editorsToRemove.Add(iem);
                    }
                    else if (iem.CurrentObject is IDocument)
                    {
                        mainEditors.Add(iem);
                    }
                }
            }

            // remove editors which have a parent
            foreach (IEditorModel em in editorsToRemove)
            {
                RemoveEditor(em, true);
            }

            {// don't UpdateOpenedDocuments when not desired.
                if (UpdateOpenedDocuments)
                {
                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        Collection<String> editorFiles = new Collection<string>();
                        foreach (IEditorModel em in mainEditors)
                        {
                            IDocument document = em.CurrentObject as IDocument;
                            if (document != null)
                            {
                                if (string.IsNullOrEmpty(em.FilePath) == false)
                                {
                                    editorFiles.Add(em.FilePath);
                                }
                            }
                        }
                        // The whole list is replaced each time, so no document editors means an
                        // empty list is stored.
                        settings.WriteObjectBin("Editors", "OpenedEditors", editorFiles);
                    }
                }
            }
        }


        /// <summary>
        /// Static, so shared by every instance; each access in this class locks on it.
        /// </summary>
        public static Collection<IEditorModel> M_OpenedEditors = new Collection<IEditorModel>();
        bool _RecoveryMode;

        public Boolean IsRecoveryMode
        { get { return _RecoveryMode; } }

        /// <summary>
        /// IsRecoveryMode is true only during this call; the finally block clears it even if
        /// opening an editor throws. Returns true when an editor was activated, false when settings
        /// or a desktop are missing or nothing could be activated.
        /// </summary>
        public Boolean RestoreEditors(Boolean bRecoveryMode)
        {
            try
            {
                _RecoveryMode = bRecoveryMode;

                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    IDesktop desktop = PublicInterface.Get<Braveren.NGStudio.Api.IDesktop>();
                    if (desktop != null)
                    {
                        IEditorModel CurrentEditor=desktop.CurrentEditor;

                        Collection<string> openEditors = new Collection<string>();
                        string editorName = "";
                        string editorFile = "";
                        // Read failures are swallowed, leaving the empty defaults, so an
                        // unreadable entry just means nothing is restored.
                        try
                        {
                            editorName = settings.ReadSettingString("Editors", "ActiveEditorName", "");
                            editorFile = settings.ReadSettingString("Editors", "ActiveEditorFile", "");
                            openEditors = settings.ReadObjectBin<Collection<string>>("Editors",
                                                                                "OpenedEditors",
                                                                                new Collection<string>());
                        }
                        catch
                        {
                        }

                        IEditorModel activeEditor = null;
                        IEditorModel tempEditor = null;
                        foreach (string editor in openEditors)
                        {
                            // Paths whose file no longer exists are skipped.
                            if (string.IsNullOrEmpty(editor) == false && System.IO.File.Exists(editor))
                            {
                                using (GBMess resRestoreEditorTimingLogMess = new GBMess(Braveren.AppFramework.DebugUser.Perf.Misc.AppStart, "Restore Editor for " + editor))
                                {
                                    tempEditor = desktop.OpenNewEditor(editor, "File", false, null, false, null);
                                }
                                // Becomes active when the path equals the stored active file and
                                // either no type name was stored or it matches; if that path is
                                // listed twice, the last opened wins.
                                if (tempEditor != null && !string.IsNullOrEmpty(editorFile) && editor == editorFile)
                                {
                                    // could possibly retrieve this from the Model now that it is an API call
                                    if (string.IsNullOrEmpty(editorName) || (editorName == tempEditor.GetType().FullName))
                                    {
                                        activeEditor = tempEditor;
                                    }
                                }
                            }
                        }

                        if (activeEditor != null)
                        {
                            desktop.ActivateEditor(activeEditor);
                            return true;
                        }
                        else
                        {
                            // Nothing matched, so the editor current before restoring, if any, is
                            // reactivated.
                            if (CurrentEditor != null)
                            {
                                desktop.ActivateEditor(CurrentEditor);
                                return true;
                            }
                        }
                    }
                }
            }
            finally
            {
                _RecoveryMode = false;
            }
            return false;
        }

        IEditorModel _CurrentActiveEditor = null;
        /// <summary>
        /// Remembers em even when it has no path, so OnEditorPropertyChanged can re-save it once a
        /// path is set.
        /// </summary>
        public void SaveActiveEditor(IEditorModel em)
        {
            string editorFile = "";

            if (em != null)
            {
                editorFile = em.FilePath;
            }

            _CurrentActiveEditor = em;

            ISettings settings = PublicInterface.Get<ISettings>();
            // The settings refuse an empty string: an editor without a file (a new one, or none)
            // leaves the last stored editor that had one.
            if (settings != null && !string.IsNullOrEmpty(editorFile))
            {
                settings.WriteSettingString("Editors", "ActiveEditorName", em != null ? em.GetType().FullName : "");
                settings.WriteSettingString("Editors", "ActiveEditorFile", editorFile);
            }
        }

        /// <summary>
        /// Writes empty values to the three keys RestoreEditors reads: active name, active file and
        /// opened-file list.
        /// </summary>
        public void ResetStoredEditors()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                settings.WriteSettingString("Editors", "ActiveEditorName", "");
                settings.WriteSettingString("Editors", "ActiveEditorFile", "");
                settings.WriteObjectBin("Editors",
                                        "OpenedEditors",
                                        new Collection<string>());
            }
        }

        /// <summary>
        /// Returns null when no factory ranks the data above MisMatch; the settings are refreshed
        /// even when the factory returned null, and Contains keeps the model listed only once.
        /// </summary>
        public IEditorModel GetEditorModel(object objData, string hint, ICommandSequence ParentCommandSequence)
        {
            IList<IEditorModelFactory> sortedMatchingEditors = GetMatchingEditors(objData, hint);
            if (sortedMatchingEditors == null || sortedMatchingEditors.Count == 0)
            {
                return null;
            }

            IEditorModel editorModel = null;
            // create model with the highest ranking editor
            using (GBMess resEditorCreateModelTimingLogMess = new GBMess(Braveren.AppFramework.DebugUser.Perf.Misc.OpenEditor, "Create Model (via " + sortedMatchingEditors[0].ToString() + ")"))
            {
                editorModel = sortedMatchingEditors[0].Create(objData, hint, ParentCommandSequence);
            }

            if (editorModel != null)
            {
                lock (M_OpenedEditors)
                {
                    editorModel.ShuttingDown += new Braveren.AppFramework.WPF.ModelShuttingDownEventHandler(OnEditorShuttingDown);
                    editorModel.PropertyChanged += new PropertyChangedEventHandler(OnEditorPropertyChanged);
                    if (M_OpenedEditors.Contains(editorModel) == false)
                    {
                        M_OpenedEditors.Add(editorModel);
                    }
                }
            }

            RefreshOpenedEditors(true);
            return editorModel;
        }

        /// <summary>
        /// Pairs a factory with its ranking so the list can be sorted, then mapped back to
        /// factories.
        /// </summary>
        private struct EditorRanking
        {
            public IEditorModelFactory EditorModel;
            public Braveren.NGStudio.Api.EditorModelRanking Ranking;
            public EditorRanking(IEditorModelFactory e, Braveren.NGStudio.Api.EditorModelRanking r)
            {
                EditorModel=e;
                Ranking = r;
            }
        }
        /// <summary>
        /// MisMatch factories are dropped. Subtracting in reverse order sorts highest first: with
        /// values 3 and 1, comparing (1, 3) gives 2, so 1 goes after 3. List.Sort is not stable, so
        /// equal rankings come back in any order. An empty list is returned, never null.
        /// </summary>
        public IList<IEditorModelFactory> GetMatchingEditors(object objData, string hint)
        {
            List<EditorRanking> matchingEditors = new List<EditorRanking>();
            Braveren.NGStudio.Api.EditorModelRanking ranking;
            foreach (IEditorModelFactory em in _editors)
            {
                ranking = em.GetRanking(objData, hint);
                if (ranking != Braveren.NGStudio.Api.EditorModelRanking.MisMatch)
                {
                    matchingEditors.Add(new EditorRanking(em,ranking));
                }
            }

            matchingEditors.Sort(
                delegate(EditorRanking e1, EditorRanking e2)
                {
                    return (int)e2.Ranking - (int)e1.Ranking;
                });
            return matchingEditors.ConvertAll<IEditorModelFactory>(
                delegate(EditorRanking e)
                {
                    return e.EditorModel;
                });
        }

        /// <summary>
        /// Null is rejected with false; anything else is appended, even a factory already present.
        /// </summary>
        public bool RegisterEditorModel(IEditorModelFactory editor)
        {
            if (editor != null)
            {
                _editors.Add(editor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes one occurrence per call, so a factory registered twice needs two calls.
        /// </summary>
        public bool UnregisterEditorModel(IEditorModelFactory editor)
        {
            if (_editors.Contains(editor))
            {
                _editors.Remove(editor);
                return true;
            }
            return false;
        }


		public IEditorModel FindRootEditor(IModel model)
		{
			return CommandEnabledModel.FindRootEditor(model);
		}

        /// <summary>
        /// Returned by GetDependencies: no dependencies, and the interface name under which Init
        /// publishes the manager.
        /// </summary>
        private static string[] dependon = new string[]
		{
		};
        private static string[] publish = new string[]
		{ "IEditorModelManager"
		};

    }

    /// <summary>
    /// Section and level values passed to ResDebug.wPrintf by the font-name code in this namespace.
    /// </summary>
    internal static class RD
    {

        /// <summary>
        /// Resource Debug section
        /// </summary>
        public static uint User = 804;

        /// <summary>
        /// Critical Error
        /// </summary>
        public static uint CriticalError = 0;

        /// <summary>
        /// Error
        /// </summary>
        public static uint Error = 1;

        /// <summary>
        /// Warning
        /// </summary>
        public static uint Warning = 2;

        /// <summary>
        /// Informational
        /// </summary>
        public static uint Info = 3;

        /// <summary>
        /// Performance output
        /// </summary>
        public static uint Perf = 4;

    }
}
