// Stand-in for the native media engine, which is outside this code: its document manager's project
// files, and the commands that save a document and set an object's metadata (part 004's
// ISaveDocumentCommand and IObjectSetMetadataCommand), as the movie editor uses them. The engine's
// file formats are not in this code: the stand-in writes a document as its class name and its
// state (for a movie: all its document holds, MovieState; for a DVD project: its movie's and its
// menus, chapters and links; for a title: its format and scene), reads back what it wrote, and
// answers for other files that they hold no document. A document saved (not as a temporary copy)
// is no longer modified; a file that can't be written is a failed save. The save command puts a
// saved project into the library as a record of the project type it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Documents;

namespace EngineStandIn
{
    /// <summary>
    /// What a project file holds: the document's class and its state.
    /// </summary>
    [Serializable]
    public class SavedDocument
    {
        public const string SequenceClass = "CNGSequence";  // the engine's class of a movie document
        public const string DVDClass = "CDVDProject";       // and of a DVD project
        public const string TitleClass = "CTitle";          // and of a title

        public string DocumentClass;
        public MovieState Movie;
        public DVDProjectState DVD;
        public TitleState Title;

        /// <summary>
        /// The document in the file; null for a file the stand-in did not write.
        /// </summary>
        internal static SavedDocument Read(string filePath)
        {
            try
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    return new BinaryFormatter().Deserialize(stream) as SavedDocument;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SerializationException)
            {
                return null;
            }
        }
    }

    public partial class DocumentManager
    {
        public bool SaveDocument(uint documentId, string filePath, bool move, bool overwrite, bool isTemporary)
        {
            if (GetDocument(documentId) is EffectCompositionDocument)
                return ((EffectCompositionDocument)GetDocument(documentId)).Save(filePath, overwrite);
            DVDProjectDocument disc = GetDocument(documentId) as DVDProjectDocument;
            SequenceDocument document = disc != null ? disc.Movie : GetDocument(documentId) as SequenceDocument;
            TitleDocument title = GetDocument(documentId) as TitleDocument;
            if ((document == null && title == null) || (File.Exists(filePath) && !overwrite))
                return false;
            SavedDocument saved = title != null ? new SavedDocument { DocumentClass = SavedDocument.TitleClass, Title = title.Titler.Save() } : new SavedDocument
            {
                DocumentClass = disc != null ? SavedDocument.DVDClass : SavedDocument.SequenceClass,
                DVD = disc != null ? disc.State : null,
                Movie = document.GetMovieState(),
            };
            try
            {
                using (FileStream stream = File.Create(filePath))
                {
                    new BinaryFormatter().Serialize(stream, saved);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            if (!isTemporary)
                foreach (EngineDocument kept in new EngineDocument[] { document, title }.Where(d => d != null))
                    kept.Saved();
            if (disc != null && !isTemporary)
                disc.Saved();
            return true;
        }

        /// <summary>
        /// A movie, DVD project or title saved by SaveDocument opens as a new document (a DVD
        /// project's movie is a new movie document); other files open none (uint.MaxValue).
        /// </summary>
        public uint OpenDocument(string filePath, bool bRecover)
        {
            SavedDocument saved = SavedDocument.Read(filePath);
            if (saved != null && saved.Title != null)
                return Add(id => new TitleDocument(id, filePath, Titler.Load(saved.Title))).DocumentId;
            if (saved == null || (saved.DocumentClass != SavedDocument.SequenceClass && saved.DocumentClass != SavedDocument.DVDClass))
                return uint.MaxValue;
            SequenceDocument movie = Add(id => new SequenceDocument(id, saved.Movie, filePath));
            return saved.DVD == null ? movie.DocumentId : Add(id => new DVDProjectDocument(id, movie, filePath, saved.DVD)).DocumentId;
        }

        /// <summary>
        /// A new movie document, a copy of the movie.
        /// </summary>
        internal static SequenceDocument NewMovie(SequenceDocument movie, string name)
        {
            MovieState state = movie.GetMovieState();
            return Add(id => new SequenceDocument(id, state, name));
        }

        public bool QueryDocumentClass(string filePath, out string type)
        {
            SavedDocument saved = SavedDocument.Read(filePath);
            type = saved == null ? null : saved.DocumentClass;
            return type != null;
        }
    }

    /// <summary>
    /// What the document commands share: they run once, as the command sequence asks.
    /// </summary>
    [Serializable]
    public abstract class DocumentCommand : EngineCommand
    {
        public static void Register()
        {
            Register(typeof(SaveDocumentCommand), typeof(ObjectSetMetadataCommand));
        }

        protected static DocumentManager Documents
        {
            get { return PublicInterface.Get<IDocumentManager>() as DocumentManager; }
        }
    }

    /// <summary>
    /// Saves a document into its file; a saved file is not taken back on undo.
    /// </summary>
    [Serializable]
    public class SaveDocumentCommand : DocumentCommand, ISaveDocumentCommand
    {
        private uint _documentId;
        private string _filePath;
        private bool _overwrite;
        private uint _projectType;

        public override Type CommandType { get { return typeof(ISaveDocumentCommand); } }
        public uint DocumentId { set { _documentId = value; } }
        public string FilePath { set { _filePath = value; } }
        public bool Overwrite { set { _overwrite = value; } }
        public uint ProjectAssetTypeId { set { _projectType = value; } }
        public bool ImportDocumentFile { set { } }

        public override bool CanDo()
        {
            return Documents != null && !string.IsNullOrEmpty(_filePath);
        }

        /// <summary>
        /// A project saved with its asset type joins the library as a record of that type, unless
        /// the library holds its file already.
        /// </summary>
        public override void Do()
        {
            Success = Documents.SaveDocument(_documentId, _filePath, false, _overwrite, false);
            uint recordId;
            if (Success && _projectType != 0 && !PublicInterface.Get<IAssetDbQuery>().FindRecord(new DbFileRecordKeyPattern(_filePath), out recordId))
                PublicInterface.Get<IAssetDb>().AddRecord(new DbFileRecord(_projectType, _filePath));
        }

        public override void Undo() { }
        public override void Redo() { }
    }

    /// <summary>
    /// Sets an object's metadata: an XML tree, kept under the name of its root bag (its ID).
    /// Undo puts back what was kept under that name before.
    /// </summary>
    [Serializable]
    public class ObjectSetMetadataCommand : DocumentCommand, IObjectSetMetadataCommand
    {
        private ObjectIdentifier _object;
        private string _metadata;
        private string _before;

        public override Type CommandType { get { return typeof(IObjectSetMetadataCommand); } }
        public string Metadata { set { _metadata = value; } }

        public bool SetObject(ID clipId)
        {
            _object = clipId as ObjectIdentifier;
            return _object != null;
        }

        private SequenceDocument Document
        {
            get { return _object == null || Documents == null ? null : Documents.GetDocument(_object.DocumentId) as SequenceDocument; }
        }

        private StandInObject Target
        {
            get { return Document == null ? null : Document.GetObject(_object) as StandInObject; }
        }

        private string Tag
        {
            get
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(_metadata);
                XmlElement root = xml.DocumentElement;
                return root.HasAttribute("ID") ? root.GetAttribute("ID") : root.Name;
            }
        }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        public override bool CanDo()
        {
            return Target != null && !string.IsNullOrEmpty(_metadata);
        }

        public override void Do()
        {
            _before = Target.GetMetadata(Tag);
            Set(_metadata);
            Success = true;
        }

        public override void Undo() { Set(_before); }
        public override void Redo() { Set(_metadata); }

        private void Set(string metadata)
        {
            Target.SetMetadata(Tag, metadata);
            Document.OnChanged(DocumentChangeType.Metadata, _object);
        }
    }
}
