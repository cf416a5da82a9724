/*
 * Tracks a chain of full-sized editor models as one main document plus a stack of sub-documents,
 * held in observable collections for binding. SetRootEditor rebuilds the chain from a root model,
 * following the first nested editor model at each level, and subscribes to the root's nested-model
 * events. Later additions are appended when one of their ancestors already has a document, and
 * removals drop the matching document. Only the newest sub-document stays visible. IsActive
 * forwards to that sub-document, or to the main document, and shutting-down editors pass activity
 * back down the chain.
 */
namespace DesktopNS
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;

    public class EditorLine : INotifyPropertyChanged
    {
        public ObservableCollection<EditorLineDocument> _MainDocument = new ObservableCollection<EditorLineDocument>();
        public ObservableCollection<EditorLineDocument> _SubDocuments = new ObservableCollection<EditorLineDocument>();

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<EditorLineDocument> MainDocument
        {
            get
            {
                return _MainDocument;
            }
        }

        public ObservableCollection<EditorLineDocument> SubDocuments
        {
            get
            {
                return _SubDocuments;
            }
        }

        /// <summary>
        /// Returns the model of the newest sub-document, then falls back to the main document, and
        /// returns null when the line is empty.
        /// </summary>
        public IEditorModel LastModalEditor
        {
            get
            {
                if(SubDocuments.Count > 0)
                    return SubDocuments[SubDocuments.Count - 1].Model;

                if(MainDocument.Count > 0)
                    return MainDocument[0].Model;

                return null;
            }
        }

        /// <summary>
        /// A model that is not a full-sized editor gets no document of its own, but the recursion
        /// still continues into its nested models. The break means only the first nested editor at
        /// each level is followed.
        /// </summary>
        private void AppendEditor(IModel model)
        {
            if(model is IEditorModel && (model as IEditorModel).IsFullsized)
            {
                EditorLineDocument elDoc = new EditorLineDocument();
                elDoc.Model = model as IEditorModel;
                elDoc.Model.ShuttingDown += Model_ShuttingDown;

                // MainDocument never holds more than one document: only the first full-sized
                // editor goes there, and every later one is pushed onto SubDocuments.
                if(MainDocument.Count == 0)
                {
                    elDoc.MarkVisible = Visibility.Collapsed;//Product owner's decision
                    MainDocument.Add(elDoc);
                }
                else
                {
                    // Example: with main A and sub-documents [B], appending C makes C's second
                    // marker visible because B exists. It then deactivates A, and deactivates and
                    // hides B, leaving C as the only visible sub-document.
                    elDoc.Mark2Visible = SubDocuments.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    MainDocument[0].IsActive = false;
                    SubDocuments.Add(elDoc);
                    for(int i = 0; i < SubDocuments.Count - 1; i++)
                    {
                        SubDocuments[i].IsActive = false;
                        SubDocuments[i].IsVisible = false;
                    }
                }
            }

            foreach(IModel model_ in model.NestedModels)
            {
                if(model_ is IEditorModel)
                {
                    AppendEditor(model_);
                    break;
                }
            }
        }


        public void StartMemLeaksDetection(object sender)
        {
            if(sender is IEditorModel)
            {
                IDesktop desk = Braveren.AppFramework.PublicInterface.Get<IDesktop>();
                if(desk != null)
                {
                    desk.CheckFromMemoryLeaks(sender.GetType().Name);
                }
            }
        }

        /// <summary>
        /// The handler unsubscribes itself, so each model is handled once. With two or more
        /// sub-documents, the second-to-last is activated. Otherwise the main document is activated
        /// unless its model is the one shutting down.
        /// </summary>
        private void Model_ShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            (sender as IModel).ShuttingDown -= Model_ShuttingDown;
            if(SubDocuments.Count > 1)
            {
                SubDocuments[SubDocuments.Count - 2].IsActive = true;
            }
            else if(MainDocument.Count > 0)
            {
                MainDocument[0].IsActive = !(MainDocument[0].Model == sender);
            }

            IDeveloperTools developerTools = Braveren.AppFramework.PublicInterface.Get<IDeveloperTools>();
            // In developer mode, the closing editor's type name is passed to the desktop service's
            // memory-leak check.
            if(developerTools != null && developerTools.Developermode)
                StartMemLeaksDetection(sender);
        }

        private IEditorModel _Root;
        public IEditorModel Root
        {
            get
            {
                return _Root;
            }
            set
            {
                if(_Root != null)
                {
                    _Root.NestedModelAdded -= OnNestedModelAdded;
                    _Root.NestedModelRemoved -= OnNestedModelRemoved;
                }

                _Root = value;

                if(_Root != null)
                {
                    _Root.NestedModelAdded += OnNestedModelAdded;
                    _Root.NestedModelRemoved += OnNestedModelRemoved;
                }
            }
        }

        /// <summary>
        /// Clearing Root first detaches the old root's nested-model handlers before the collections
        /// are emptied. The new root is attached only after AppendEditor has built the chain, so
        /// passing null clears the line and leaves no root.
        /// </summary>
        public void SetRootEditor(IEditorModel model)
        {
            Root = null;

            if(MainDocument.Count > 0)
            {
                MainDocument[0].Model = null;
                MainDocument.Clear();
            }

            for(int i = 0; i < SubDocuments.Count; i++)
            {
                SubDocuments[i].Model = null;
            }
            SubDocuments.Clear();

            if(model != null)
            {
                AppendEditor(model);
            }

            Root = model;  //root editor can be nullable.
        }

        private void OnNestedModelAdded(IModel model)
        {
            if(model is IEditorModel)
            {
                bool present = false;
                bool nested = false;
                // Index 0 stands for the main document and index i for SubDocuments[i - 1], so the
                // loop runs up to Count inclusive. A missing main document is skipped.
                for(int i = 0; i <= SubDocuments.Count; i++)
                {
                    EditorLineDocument doc = i == 0 ? (MainDocument.Count > 0 ? MainDocument[0] : null) : SubDocuments[i - 1];

                    if(doc == null)
                        continue;

                    if(doc.Model == model)
                    {
                        present = true;
                        break;
                    }
                    if(!nested)
                    {
                        // Walks up the parent chain looking for a document's model. Once any
                        // document has been found to be an ancestor, the walk is skipped for the
                        // remaining documents.
                        for(IModel nestModel = model.ParentModel; nestModel != null; nestModel = nestModel.ParentModel)
                        {
                            if(doc.Model == nestModel)
                            {
                                nested = true;
                                break;
                            }
                        }
                    }
                }

                // A model is appended only when it has no document yet and one of its ancestors
                // already has one. It is then marked active.
                if(!present)
                {
                    if(nested)
                    {
                        AppendEditor(model);
                        (model as IEditorModel).IsActive = true;
                    }
                }
            }
        }

        private void OnNestedModelRemoved(IModel model)
        {
            // Removing the main editor clears only MainDocument; any existing sub-documents
            // remain.
            if(MainDocument.Count > 0 && MainDocument[0].Model == model)
            {
                MainDocument[0].Model = null;
                MainDocument.Clear();
            }
            else
            {
                foreach(EditorLineDocument doc in SubDocuments)
                {
                    if(doc.Model == model)
                    {
                        doc.Model = null;
                        // The break after Remove is required, because continuing the foreach over
                        // the modified collection would throw.
                        SubDocuments.Remove(doc);
                        // The sub-document that is now newest is shown again, and its second
                        // marker is shown when at least two sub-documents remain.
                        if(SubDocuments.Count > 0)
                        {
                            if(SubDocuments.Count > 1) 
                                SubDocuments[SubDocuments.Count - 1].Mark2Visible = Visibility.Visible;
                            SubDocuments[SubDocuments.Count - 1].IsVisible = true;
                        }
                        break;
                    }
                }
            }
        }

        private bool _IsActive;
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                if(_IsActive != value)
                {
                    _IsActive = value;
                    OnPropertyChanged("IsActive");
                    // Activity is forwarded to the newest sub-document if there is one, otherwise
                    // to the main document. PropertyChanged fires only when the value actually
                    // changes.
                    if(SubDocuments.Count > 0)
                    {
                        SubDocuments[SubDocuments.Count - 1].IsActive = value;
                    }
                    else if(MainDocument.Count > 0)
                    {
                        MainDocument[0].IsActive = value;
                    }
                }
            }
        }

        private Action<EditorLine> _OnActivate;
        /// <summary>
        /// Invokes the OnActivate subscribers with this line; nothing happens when none are
        /// registered.
        /// </summary>
        public void Activate()
        {
            if(_OnActivate != null)
            {
                _OnActivate(this);
            }
        }

        public event Action<EditorLine> OnActivate
        {
            add
            {
                _OnActivate += value;
            }
            remove
            {
                _OnActivate -= value;
            }
        }
    }
}
