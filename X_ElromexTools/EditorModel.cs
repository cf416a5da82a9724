/*
 * Base model for editors that hold nested models, track activation, a file path and a current
 * object, and own an undo/redo command sequence. Saving walks the nested editors, optionally after
 * a prompt whose "don't save" answer undoes every recorded command. Shutdown closes nested models
 * last to first and lets ShuttingDown handlers veto the close. It then detaches the context
 * navigator, drops the command sequence and removes the editor from its parent. The event args
 * tell handlers whether the close came from CancelAndClose.
 */
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using SaveDialogNS;

namespace Braveren.NGStudio.ElromexTools
{
    public class EditorModel : CommandEnabledModel, IEditorModel, IModel, INotifyPropertyChanged, ICommandSequenceHolder
    {
        #region Nested Types

        public class EditorModelShuttingDownEventArgs : ModelShuttingDownEventArgs
        {
            /// <summary>
            /// A ShuttingDown handler sets this to veto the close; Shutdown then clears the
            /// shutting-down flag and returns false.
            /// </summary>
            public bool bCancelShutdown;

            public bool bCancelAndClose { get; internal set; }
        }

        #endregion

        #region Fields

        string _Name;
        bool _IsActive;
        object _CurrentObject;
        /// <summary>
        /// True when this editor owns the current context navigator, so that navigator is shut down
        /// when it is replaced or when the editor closes.
        /// </summary>
        bool _bShutdownContextNavigatorOnClose;
        bool _bCancelAndClose;
        IModel _contextNavigationModel;
        bool _IsShuttingDown;
        /// <summary>
        /// Shared by all editors and incremented on each sequence creation, so every sequence name
        /// gets a distinct numeric suffix.
        /// </summary>
        static long _instance;
        IPixieHelper _isFeatureEnabled;
        bool _IsFullsized = true;
        string _FilePath = "";

        #endregion

        #region Constructor

        public EditorModel()
        {
            _Name = "";
            _FilePath = "";
        }

        #endregion

        #region Properties

        public virtual string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public virtual bool IsFullsized
        {
            get { return _IsFullsized; }
            set { _IsFullsized = value; }
        }

        public virtual bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (_IsActive != value)
                {
                    _IsActive = value;
                    OnPropertyChanged("IsActive");

                    // Pass the activation state on to the nested editors
                    foreach (IModel nestedModel in NestedModels)
                    {
                        // A nested editor that is already shutting down is never reactivated, even
                        // when this editor becomes active.
                        IEditorModel editor = nestedModel as IEditorModel;
                        if (editor != null)
                            editor.IsActive = value && !editor.IsShuttingDown;
                    }
                }
            }
        }

        public virtual string FilePath
        {
            get { return _FilePath; }
            set
            {
                if (_FilePath != value)
                {
                    _FilePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        public virtual bool Dirty
        {
            // Always true here, so Save(bool) always goes on to ExecuteSaveLogic unless a subclass
            // overrides this.
            get { return true; }
        }

        public virtual object objData { get; set; }

        public virtual object CurrentObject
        {
            get { return _CurrentObject; }
            set
            {
                if (_CurrentObject != value)
                {
                    _CurrentObject = value;
                    OnPropertyChanged("CurrentObject");
                }
            }
        }

        public virtual IModel ContextNavigationModel
        {
            get { return _contextNavigationModel; }
            protected set
            {
                // Moves the EditingObjectChanged subscription from the old navigator to the new
                // one; assigning null, as Shutdown does, only unsubscribes.
                IContextNavigationModel oldModel = _contextNavigationModel as IContextNavigationModel;
                if (oldModel != null)
                    oldModel.EditingObjectChanged -= OnEditingObjectChanged;

                _contextNavigationModel = value;

                IContextNavigationModel newModel = _contextNavigationModel as IContextNavigationModel;
                if (newModel != null)
                    newModel.EditingObjectChanged += OnEditingObjectChanged;
            }
        }

        public bool IsShuttingDown
        {
            get { return _IsShuttingDown; }
        }

        protected ICommandSequence ParentCommandSequence { get; set; }

        public IPixieHelper IsFeatureEnabled
        {
            get { return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>()); }
        }

        #endregion

        #region Methods

        public virtual void Deactivate()
        {
            IsActive = false;
        }

        public virtual void SetContextNavigationModel(IModel ContextModel, bool bShutdownOnEditorClose)
        {
            // An owned navigator is shut down and detached before it is replaced. A navigator that
            // is not owned is left running.
            if (ContextNavigationModel != null && _bShutdownContextNavigatorOnClose)
            {
                ContextNavigationModel.Shutdown();
                RemoveNestedModel(ContextNavigationModel);
            }

            ContextNavigationModel = ContextModel;
            _bShutdownContextNavigatorOnClose = bShutdownOnEditorClose;

            // Registering an owned navigator as a nested model lets Shutdown close it together
            // with the nested editors.
            if (_bShutdownContextNavigatorOnClose)
                AddNestedModel(ContextNavigationModel);
        }

        protected virtual void OnEditingObjectChanged(IContextNavigationModel sender, object _objData, string hint)
        {
        }

        public override bool Shutdown()
        {
            // Shut down the nested models, last one first
            while (NestedModels.Count > 0)
            {
                // Each nested model must leave NestedModels when it shuts down, as this Shutdown
                // does through RemoveNestedModel. A nested editor that refuses aborts the whole
                // close, but a refusing non-editor model does not.
                IModel nestedModel = NestedModels[NestedModels.Count - 1];
                bool closed = nestedModel.Shutdown();

                if (nestedModel is IEditorModel && !closed)
                    return false;
            }

            EditorModelShuttingDownEventArgs args = new EditorModelShuttingDownEventArgs();
            args.bCancelShutdown = false;
            args.bCancelAndClose = _bCancelAndClose;

            // Set before raising the event so handlers already see IsShuttingDown as true.
            _IsShuttingDown = true;
            RaiseShuttingDownEvent(args);

            if (args.bCancelShutdown)
            {
                _IsShuttingDown = false;
                return false;
            }

            ContextNavigationModel = null;

            if (CommandSequence != null)
                CommandSequence.ResetRedo();
            CommandSequence = null;

            // Removal from the parent takes this editor out of the parent's NestedModels, which
            // lets the parent's own Shutdown loop move on.
            if (ParentModel != null)
                ParentModel.RemoveNestedModel(this);

            return true;
        }

        public virtual bool Save()
        {
            // Saves nested editors in order, skips other nested models and stops at the first
            // editor that fails; with no nested editors it returns true.
            foreach (IModel nestedModel in NestedModels)
            {
                IEditorModel editor = nestedModel as IEditorModel;
                if (editor != null && !editor.Save())
                    return false;
            }

            return true;
        }

        public virtual bool Save(bool bAskToSave)
        {
            if (!Dirty)
                return true;

            return ExecuteSaveLogic(bAskToSave);
        }

        protected bool ExecuteSaveLogic(bool bAskToSave)
        {
            // With a prompt, Cancel returns false without saving, Don't Save undoes every recorded
            // command and reports success, and Save falls through to the nested saves.
            if (bAskToSave)
            {
                SaveDialog dialog = new SaveDialog(bAskToSave, Name, false);
                dialog.ShowDialog();

                if (dialog.WasCanceled)
                    return false;

                if (!dialog.DoSave)
                {
                    UndoAll();
                    return true;
                }
            }

            return Save();
        }

        public virtual void CreateCommandSequence(string strCommandSeqName, ICommandSequence _ParentCommandSequence)
        {
            ParentCommandSequence = _ParentCommandSequence;

            if (ParentCommandSequence != null)
            {
                // Example: name "Trim" with a parent and _instance at 3 gives "SubSequence Edit
                // (Trim) 3" and leaves _instance at 4.
                CommandSequence = ParentCommandSequence.CreateCommandSubSequence("SubSequence Edit (" + strCommandSeqName + ") " + _instance++);
                return;
            }

            ICommandSequenceManager manager = PublicInterface.Get<ICommandSequenceManager>();
            // A top-level sequence is created through the sequence manager, and its notifications
            // are dispatched on the application's UI thread.
            CommandSequence = manager.CreateCommandSequence(strCommandSeqName + " " + _instance++,
                                                            true,
                                                            new WPFCommandNotificationDispatcher(Application.Current.Dispatcher));
        }

        public void AddNestedEditorModel(IEditorModel editor)
        {
            AddNestedModel(editor);
        }

        void UndoAll()
        {
            if (CommandSequence != null && CommandSequence.UndoCount > 0)
                CommandSequence.UndoAll();
        }

        public virtual bool SaveAndClose(bool bAskToSave)
        {
            // Cleared so ShuttingDown handlers see a normal close. The editor shuts down only if
            // saving succeeded or the user chose not to save.
            _bCancelAndClose = false;

            if (Save(bAskToSave))
            {
                Shutdown();
                return true;
            }

            return false;
        }

        public virtual void CancelAndClose()
        {
            // Set before Shutdown so its event args report bCancelAndClose. All changes are undone
            // without any prompt.
            _bCancelAndClose = true;
            UndoAll();
            Shutdown();
        }

        public virtual void SaveDefaultOpenFolder(string newFolder)
        {
        }

        public virtual bool IsUpdateAllowed(DocumentChangedEventArgs changes)
        {
            return false;
        }

        #endregion
    }
}
