// Stand-in for the native media engine, which is outside this code: its titles. A title document
// holds one title, its root object (of type Title) with the titler (Titler.cs) that the title
// editor works on; each change of the title is the document's. It opens from a title record of the library (the
// engine's content has one title, the blank default title, which the library holds once the
// content is loaded), from a title project in the library and from a title file the document
// manager wrote (DocumentFiles.cs). A title put into a movie keeps its own titler, made from its
// record, which the movie's project file keeps; a disc menu's page has the titler of its buttons
// (DVDProjectDocument.cs). Titles.Of finds the titler of an object, as the player opens it.
// Nothing is rendered.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    /// <summary>
    /// A title as its file keeps it: the video format it is shown in, and its scene (with the id
    /// of the scene object).
    /// </summary>
    [Serializable]
    public class TitleState
    {
        public VideoFormat Format;
        public int SceneId;
        public Titler.State Scene;
    }

    public class TitleDocument : EngineDocument
    {
        /// <summary>
        /// The UI id of the engine's default title (the one the title editor's New Title inserts).
        /// </summary>
        public static readonly Guid DefaultTitle = new Guid("{44c41490-277e-be61-a36c-790b4e764b5d}");
        private const double DefaultDuration = 5.0;

        private readonly string _name;

        public TitleDocument(uint documentId, string name, Titler titler)
            : base(documentId)
        {
            _name = name;
            Titler = titler;
            RootObject = new TitleSource(this, new ObjectIdentifier(documentId, 1));
            titler.Modified += () => Report(DocumentChangeType.Modified, new List<ObjectChangedInfo> { Change(RootObjectId, ObjectChangeType.Modified) }, null);
        }

        /// <summary>
        /// The engine's content holds its default title (blank, with the library's title name):
        /// the library has it once the content's operators are loaded, also after the library's
        /// effects were rebuilt (a record that is there stays).
        /// </summary>
        public static void HoldDefaultTitle()
        {
            PublicInterface.Get<IEffectManager>().PrioGroupInitialized += (object sender, OperatorLoadingPriority prio, List<string> directories, ref bool bContinue) =>
            {
                if (prio != OperatorLoadingPriority.Content)
                    return;
                DbFxRecord record = new DbFxRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Title"), DefaultTitle, DefaultTitle, DefaultTitle, "Title");
                record.Guid = DefaultTitle;
                record.Duration = new MTime(DefaultDuration);
                record.FrameLength = new MTime(0.04);
                PublicInterface.Get<IAssetDb>().AddRecord(record);
            };
        }

        /// <summary>
        /// A new title document of a title record (a title, or a saved title project); null for
        /// other records.
        /// </summary>
        internal static TitleDocument Open(Guid dbRecord)
        {
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord);
            Titler titler = item == null ? null : TitlerOf(item.Record);
            return titler == null ? null : DocumentManager.Add(id => new TitleDocument(id, item.Record.DisplayName, titler));
        }

        /// <summary>
        /// A new titler of a title record: a title of the engine's content starts blank, a title
        /// project is read from its file; null for other records.
        /// </summary>
        internal static Titler TitlerOf(DbRecord record)
        {
            string type = PublicInterface.Get<IAssetTypeRegistry>().GetTypeNameById(record.AssetType);
            DbFileRecord file = record as DbFileRecord;
            if (type == "Title")
                return new Titler(1920, 1080, record.Duration.IsAssigned && record.Duration > 0 ? (double)record.Duration : DefaultDuration);
            SavedDocument saved = type == "TitleProject" && file != null ? SavedDocument.Read(file.FullPath) : null;
            return saved == null || saved.Title == null ? null : Titler.Load(saved.Title);
        }

        internal Titler Titler { get; private set; }
        public override string Name { get { return _name; } }
        public override string FileName { get { return _name; } }

        /// <summary>
        /// Its titler takes no more commands.
        /// </summary>
        internal void Close()
        {
            Titler.ReleaseIMGInstance();
        }
    }

    /// <summary>
    /// A title document's root object: the title.
    /// </summary>
    public class TitleSource : EngineObject<TitleDocument>, IObjectSnapshot
    {
        public TitleSource(TitleDocument document, ID id) : base(document, id) { }

        internal Titler Titler { get { return Document.Titler; } }
        public override string Name { get { return Document.Name; } }
        public new ObjectType ObjectType { get { return ObjectType.Title; } }
    }

    /// <summary>
    /// The titlers of the objects that are titles.
    /// </summary>
    public static class Titles
    {
        private static readonly Dictionary<ID, Titler> _clips = new Dictionary<ID, Titler>();

        /// <summary>
        /// The titler of the object: a title document's title, a disc menu's page, or a title in a
        /// movie (made from its record when first asked for; its changes are the movie's); null
        /// for other objects.
        /// </summary>
        public static Titler Of(ID id)
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument document = documents == null || id == null ? null : documents.GetDocument(id);
            IObjectSnapshot obj = document == null ? null : document.GetObject(id);
            if (obj is TitleSource)
                return ((TitleSource)obj).Titler;
            if (obj is StandInDVDMenuPage)
                return ((StandInDVDMenuPage)obj).Titler;
            StandInClip clip = obj as StandInClip;
            DbRecord record = clip == null || clip.ObjectType != ObjectType.Title ? null : MediaInfo.RecordOf(clip.MediaGuid);
            if (record == null)
                return null;
            lock (_clips)
            {
                Titler titler = Kept(id);
                if (titler == null && (titler = TitleDocument.TitlerOf(record)) != null)
                    Keep(clip.Document, id, titler);
                return titler;
            }
        }

        /// <summary>
        /// The titler kept for the title in a movie; null while it has none.
        /// </summary>
        internal static Titler Kept(ID id)
        {
            lock (_clips)
            {
                Titler titler;
                return _clips.TryGetValue(id, out titler) ? titler : null;
            }
        }

        /// <summary>
        /// Keeps the titler for the title in the movie (as its project file held it); its changes
        /// are the movie's.
        /// </summary>
        internal static void Keep(SequenceDocument movie, ID id, Titler titler)
        {
            lock (_clips)
            {
                _clips[id] = titler;
            }
            titler.Modified += () => movie.OnChanged(DocumentChangeType.Modified, id);
        }
    }
}
