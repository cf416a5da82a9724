using System;
using System.Windows.Media;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Base of the disc editor's component models (menu list, chapter list, menu overlay, tool
    /// bar). The DVD editor model nests them and hands them the project's document; a model
    /// follows the document's changes on the thread it was made on, and reaches the project, its
    /// movie bucket and the editor through it. Menus are coloured by their menu sequence.
    /// </summary>
    public abstract class BaseDVDEditorModel : CommandEnabledModel, IBaseDVDEditorComponentsModel
    {
        /// <summary>
        /// The colours (RGB) of the menu sequences, in turn.
        /// </summary>
        private static readonly int[] SequenceColors = { 0x3C8DDC, 0xE07B22, 0x4CAF50, 0xC0392B, 0x8E44AD, 0xD4AC0D };

        private readonly Dispatcher _appDispatcher = Dispatcher.CurrentDispatcher;
        private IDocument _document;

        // This is the external string that describes the derived class (logging and debug output).
        public abstract String Description { get; }

        // Updates the derived model from the current state of the Document.
        protected abstract void ForceDocumentUpdate();
        // Called right after the document has been set (also with null).
        public abstract void OnDocumentSet();
        // Called after a document has been set, to initialise the model from it.
        public abstract void InitializeModel();

        /// <summary>
        /// The dispatcher of the thread the model was made on (the UI thread).
        /// </summary>
        protected Dispatcher AppDispatcher
        {
            get { return _appDispatcher; }
        }

        /// <summary>
        /// The DVD project's document; the model follows its changes while it is set.
        /// </summary>
        public IDocument Document
        {
            get { return _document; }
            set
            {
                UnHookDocumentChanges();
                _document = value;
                OnDocumentSet();
                if (_document != null)
                {
                    _document.Changed += OnDocumentChanged;
                    InitializeModel();
                }
            }
        }

        public void UnHookDocumentChanges()
        {
            if (_document != null)
            {
                _document.Changed -= OnDocumentChanged;
            }
        }

        public void HookDocumentChanges()
        {
            UnHookDocumentChanges();
            if (_document != null)
            {
                _document.Changed += OnDocumentChanged;
                ForceDocumentUpdate();
            }
        }

        /// <summary>
        /// Changes can arrive off the model's thread; they are handled on it, ahead of other work.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            IDocument document = sender as IDocument;
            if (document == null)
            {
                return;
            }
            if (_appDispatcher.CheckAccess())
            {
                OnDocumentChangedUIThread(document, e);
            }
            else
            {
                _appDispatcher.BeginInvoke(DispatcherPriority.Send, new Action<IDocument, DocumentChangedEventArgs>(OnDocumentChangedUIThread), document, e);
            }
        }

        // Overridden to follow the document's changes on the UI thread.
        public virtual void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
        {
        }

        /// <summary>
        /// The DVD project: the root object of the document.
        /// </summary>
        public IDVDProject Project
        {
            get
            {
                if (_document == null)
                {
                    return null;
                }
                IObjectSnapshot root = _document.GetObject(_document.RootObjectId);
                return root == null ? null : root.As<IDVDProject>();
            }
        }

        /// <summary>
        /// The bucket of the project's movie (its first one).
        /// </summary>
        public IDVDBucket Bucket
        {
            get
            {
                IDVDProject project = Project;
                return project != null && project.BucketCount > 0 ? project.GetBucket(0) : null;
            }
        }

        public ID BucketId
        {
            get
            {
                IDVDBucket bucket = Bucket;
                return bucket == null ? null : bucket.ObjectId;
            }
        }

        /// <summary>
        /// The buttons of the selected menu as the player renders them; the editor sets it.
        /// </summary>
        public IDVDMenuInfo DVDMenuInfo { get; set; }

        /// <summary>
        /// The DVD editor this model is nested in.
        /// </summary>
        public IDVDEditorModel EditorModel
        {
            get { return FindParentModel(typeof(IDVDEditorModel)) as IDVDEditorModel; }
        }

        /// <summary>
        /// The colour of a menu sequence; grey for none (uint.MaxValue).
        /// </summary>
        protected static Color GetColor(uint menuSequenceIndex)
        {
            if (menuSequenceIndex == uint.MaxValue)
            {
                return Colors.Gray;
            }
            int rgb = SequenceColors[menuSequenceIndex % SequenceColors.Length];
            return Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }

        /// <summary>
        /// The colour of a menu sequence's selected items: a lighter tint of it.
        /// </summary>
        protected static Color GetSelectedColor(uint menuSequenceIndex)
        {
            Color color = GetColor(menuSequenceIndex);
            return Color.FromRgb((byte)((color.R + 255) / 2), (byte)((color.G + 255) / 2), (byte)((color.B + 255) / 2));
        }

        protected static Brush GetBrush(uint menuSequenceIndex)
        {
            return new SolidColorBrush(GetColor(menuSequenceIndex));
        }

        protected static Brush GetUnlinkedBrush()
        {
            return new SolidColorBrush(Colors.Gray);
        }

        /// <summary>
        /// Leaves the document: it no longer follows its changes.
        /// </summary>
        public override bool Shutdown()
        {
            UnHookDocumentChanges();
            _document = null;
            return base.Shutdown();
        }
    }
}
